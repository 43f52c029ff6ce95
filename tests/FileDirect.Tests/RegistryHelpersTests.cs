/*
 * Writes a value under a test key in HKEY_LOCAL_MACHINE, then expects RegistryHelpers to read it
 * back and to give null for a subkey that was never created, and expects GetParent to drop the
 * last backslash-separated part of a path.
 */
using FileDirect.ViewModels.SupportClasses;
using Microsoft.Win32;
using Xunit;

namespace FileDirect.Tests
{
    public class RegistryHelpersTests
    {
        [Fact]
        public void ReadsMachineValuesAndMissingKeysGiveNull()
        {
            const string keyPath = @"SOFTWARE\FileDirectTests";
            using (var key = Registry.LocalMachine.CreateSubKey(keyPath))
                key.SetValue("InstallDir", "/opt/filedirect");

            Assert.Equal("/opt/filedirect", RegistryHelpers.GetRegistryValue(keyPath, "InstallDir"));
            Assert.Null(RegistryHelpers.GetRegistryValue(@"SOFTWARE\FileDirectTests\Missing", "InstallDir"));
            Assert.Equal(@"A\B", RegistryHelpers.GetParent(@"A\B\C"));
        }
    }
}
