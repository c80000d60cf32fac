/*
 * Writes a licence file for SettingsTab, then checks the lookup still gives null: writing the file
 * alone grants no licence.
 */
using Microsoft.HomeServer.HomeServerConsoleTab.Feedsource;
using Microsoft.HomeServer.HomeServerConsoleTab.Feedsource.License;
using Xunit;

namespace HomeServerConsoleTab.Feedsource.Tests
{
    public class LicenseTests
    {
        [Fact]
        public void RegisteredLicenseStaysRefused()
        {
            LicenseHelper.SetAssemblyLicense<SettingsTab>(null, "any licence text");

            Assert.Null(LicenseHelper.GetLicenseFile(typeof(SettingsTab), null));
        }
    }
}
