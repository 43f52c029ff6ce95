using System.IO;
using System.Windows;
using FileDirect.ViewModels.SupportClasses;

namespace FileDirect {
    public partial class App : Application {
        /// <summary>
        /// The log goes into the data folder, which is made here when it is missing.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e) {
            Directory.CreateDirectory(Constants.DEFAULT_DATA_DIRECTORY);
            Constants.LogFilePath = Path.Combine(Constants.DEFAULT_DATA_DIRECTORY, "FileDirect.log");
            base.OnStartup(e);
        }
    }
}
