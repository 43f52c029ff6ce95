/*
 * Runs LiveUpdateHelper.CheckForUpdates against local files given as file URIs. CheckAgainst puts
 * the URI in the UpdateUrl setting and checks with silent 1 so that no message box can open. In
 * finally it puts back an empty setting, so later checks ask nothing.
 */
using System;
using System.IO;
using FileDirect.Properties;
using FileDirect.ViewModels.SupportClasses;
using Xunit;

namespace FileDirect.Tests
{
    public class LiveUpdateHelperTests
    {
        private static Constants.StatusCodes CheckAgainst(string versionFile)
        {
            Settings.Default["UpdateUrl"] = new Uri(versionFile).AbsoluteUri;
            try
            {
                return new LiveUpdateHelper().CheckForUpdates(1);
            }
            finally
            {
                Settings.Default["UpdateUrl"] = "";
            }
        }

        [Fact]
        public void ComparesThePublishedVersionWithTheProgramsOwn()
        {
            var newer = Path.GetTempFileName();
            File.WriteAllText(newer, "99.0.0.0\n");
            var same = Path.GetTempFileName();
            File.WriteAllText(same, typeof(LiveUpdateHelper).Assembly.GetName().Version.ToString());
            var notAVersion = Path.GetTempFileName();
            File.WriteAllText(notAVersion, "<html>not found</html>");

            Assert.Equal(Constants.StatusCodes.InvalidVersion, CheckAgainst(newer));
            Assert.Equal(Constants.StatusCodes.Successful, CheckAgainst(same));
            // The missing file makes the download throw, while text that is no version gives the
            // same status without any exception.
            Assert.Equal(Constants.StatusCodes.ConnectionProblems, CheckAgainst(newer + ".missing"));
            Assert.Equal(Constants.StatusCodes.ConnectionProblems, CheckAgainst(notAVersion));
        }
    }
}
