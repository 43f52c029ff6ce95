using System;
using System.Runtime.InteropServices;
using System.Text;

namespace FileDirect.ViewModels.SupportClasses {
    /// <summary>
    /// Reads message texts from a module's message table, such as the WinHTTP error texts in
    /// Winhttp.dll. Windows only.
    /// </summary>
    public class FormatMessageClass {
        private const uint LOAD_LIBRARY_AS_DATAFILE = 0x00000002;
        private const uint FORMAT_MESSAGE_IGNORE_INSERTS = 0x00000200;
        private const uint FORMAT_MESSAGE_FROM_HMODULE = 0x00000800;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr LoadLibraryEx(string lpFileName, IntPtr hFile, uint dwFlags);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool FreeLibrary(IntPtr hModule);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int FormatMessage(uint dwFlags, IntPtr lpSource, uint dwMessageId, uint dwLanguageId,
                                                StringBuilder lpBuffer, int nSize, IntPtr Arguments);

        /// <summary>
        /// Returns an empty string when the module can't be loaded or holds no text for the code.
        /// </summary>
        public static string GetMessage(int code, string moduleName) {
            var module = LoadLibraryEx(moduleName, IntPtr.Zero, LOAD_LIBRARY_AS_DATAFILE);
            if (module == IntPtr.Zero) return string.Empty;
            try {
                var buffer = new StringBuilder(1024);
                var length = FormatMessage(FORMAT_MESSAGE_FROM_HMODULE | FORMAT_MESSAGE_IGNORE_INSERTS, module, (uint) code, 0,
                                           buffer, buffer.Capacity, IntPtr.Zero);
                return buffer.ToString(0, length).Trim();
            }
            finally {
                FreeLibrary(module);
            }
        }
    }
}
