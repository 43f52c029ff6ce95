using System;
using System.IO;

namespace FileDirect.ViewModels.SupportClasses {
    public class Utils {
        private static readonly object syncRoot = new object();

        /// <summary>
        /// Appends one line to Constants.LogFilePath, and nothing while that path is empty. It
        /// never throws, since most of its callers are catch blocks.
        /// </summary>
        public static void WriteLog(string message, string fileInfo) {
            if (string.IsNullOrEmpty(Constants.LogFilePath)) return;
            try {
                lock (syncRoot) {
                    File.AppendAllText(Constants.LogFilePath,
                                       DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + fileInfo + ": " + message + Environment.NewLine);
                }
            }
            catch (Exception) {
                // Logging must not break the caller.
            }
        }
    }
}
