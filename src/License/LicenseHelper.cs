using System;
using System.ComponentModel;
using System.IO;
using TentacleLicense.Common.Licenses;

namespace Microsoft.HomeServer.HomeServerConsoleTab.Feedsource.License
{
    public static class LicenseHelper
    {
        /// <summary>
        /// Saves the licence text as "full name of T".lic beside T's assembly, replacing an older
        /// one, where the provider named by T's LicenseProvider attribute looks for it.
        /// </summary>
        public static void SetAssemblyLicense<T>(object instance, string license)
        {
            var type = typeof(T);
            var file = Path.Combine(Path.GetDirectoryName(type.Assembly.Location), type.FullName + ".lic");
            File.WriteAllText(file, license);
        }

        /// <summary>
        /// Asks the licence provider of the type for a licence; null when none is valid.
        /// </summary>
        public static TentacleLicenseFile GetLicenseFile(Type type, object instance)
        {
            System.ComponentModel.License license;
            if (LicenseManager.IsValid(type, instance, out license))
            {
                return license as TentacleLicenseFile;
            }

            return null;
        }
    }
}
