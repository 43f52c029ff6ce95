/*
 * Reads values from the local-machine registry, using the 64-bit view on 64-bit Windows and the
 * 32-bit view otherwise. GetRegistryValue opens a subkey through GetRegistryKey, reads one value
 * and disposes the key again.
 */
using Microsoft.Win32;

namespace FileDirect.ViewModels.SupportClasses {
    public class RegistryHelpers {
        public static RegistryKey GetRegistryKey() {
             return GetRegistryKey(null);
        }

        private static RegistryKey GetRegistryKey(string keyPath) {

            //.From .NET 4.0 the method is available to fetch from either the 32 or 64 bit engine
            //http://msdn.microsoft.com/en-us/library/microsoft.win32.registry.openbasekey.aspx
            var localMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine,
                                                       System.Environment.Is64BitOperatingSystem
                                                           ? RegistryView.Registry64
                                                           : RegistryView.Registry32);

            // With no path, the caller receives the open base key and must dispose it. Otherwise
            // the base key is closed and the subkey is returned, which is null if it is absent.
            if (string.IsNullOrEmpty(keyPath)) return localMachine;
            var subKey = localMachine.OpenSubKey(keyPath);
            localMachine.Dispose();
            return subKey;
        }

        public static object GetRegistryValue(string keyPath, string keyName) {
            using (var key = GetRegistryKey(keyPath))
                return key?.GetValue(keyName);
        }

        public static string GetParent(string keyPath) {
            var lastBackslash = keyPath.LastIndexOf("\\", System.StringComparison.Ordinal);

            // Returns the text before the last backslash, so A\B\C gives A\B. A path with no
            // backslash makes LastIndexOf return -1, and Substring then throws.
            return keyPath.Substring(0, lastBackslash);
        }
    }
}
