/*
 * Gathers shared values: directory paths computed once, when the class is first used, and static
 * strings that start empty and can be reassigned while the program runs.
 */
using System.IO;

namespace FileDirect.ViewModels.SupportClasses {
    public class Constants {
        public const int PROTECTED_VALUE = 1;
        /// <summary>
        /// With the default DataFolderName setting of FileDirect, this is the user's
        /// application-data folder with FileDirect appended.
        /// </summary>
        public static readonly string DEFAULT_DATA_DIRECTORY = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), Properties.Settings.Default.DataFolderName);
        public static readonly string CURRENT_DIRECTORY = System.AppDomain.CurrentDomain.BaseDirectory;
        public static readonly string TEMP_DIRECTORY = Path.GetTempPath();
        public static string DisplayVersion = "";
        public static string InstalledProductEdition = "";
        public static string LogFilePath = "";


        public enum StatusCodes {
            Successful,
            ConnectionProblems,
            InvalidVersion,
        }
    }
}
