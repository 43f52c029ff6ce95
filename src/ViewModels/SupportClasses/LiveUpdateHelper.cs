using System;
using System.Net;

namespace FileDirect.ViewModels.SupportClasses {
    public class LiveUpdateHelper {
        private const string FILE_INFO = "LiveUpdateHelper.cs";

        /// <summary>
        /// Reads the newest version, one line such as "2.1.0.0", from the UpdateUrl setting and
        /// compares it with this program's version. An empty setting asks nothing. With silent 0
        /// an outcome other than Successful is shown to the user.
        /// </summary>
        public Constants.StatusCodes CheckForUpdates(int silent) {
            var status = Constants.StatusCodes.Successful;
            var updateUrl = Properties.Settings.Default.UpdateUrl;
            if (!string.IsNullOrEmpty(updateUrl)) {
                try {
                    using (var client = new WebClient()) {
                        Version newestVersion;
                        if (!Version.TryParse(client.DownloadString(updateUrl).Trim(), out newestVersion))
                            status = Constants.StatusCodes.ConnectionProblems;
                        else if (newestVersion > typeof(LiveUpdateHelper).Assembly.GetName().Version)
                            status = Constants.StatusCodes.InvalidVersion;
                    }
                }
                catch (Exception ex) {
                    Utils.WriteLog(ex.Message, FILE_INFO);
                    status = Constants.StatusCodes.ConnectionProblems;
                }
            }

            Utils.WriteLog("Update check: " + status, FILE_INFO);
            if (silent == 0 && status != Constants.StatusCodes.Successful)
                ShowErrorMessage(status.ToString());
            return status;
        }

        /// <summary>
        /// Kept apart from the check, so that the check runs where WPF is absent.
        /// </summary>
        private void ShowErrorMessage(string resourceKey) {
            System.Windows.MessageBox.Show((string) System.Windows.Application.Current.FindResource(resourceKey),
                                           (string) System.Windows.Application.Current.FindResource("StrErrorCaption"));
        }
    }
}
