/*
 * Carries the license type, licensed user name and expiry date with a license change event. The
 * parameterless constructor leaves them at their defaults: a null user, DateTime.MinValue and the
 * enum's default value.
 */
using System;
using TentacleLicense.Common.Types;

namespace Microsoft.HomeServer.HomeServerConsoleTab.Feedsource.ListProvider
{
    public class LicenseEventArgs : EventArgs
    {
        public TentacleLicenseType LicenseType { get; set; }

        public string LicensedUser { get; set; }

        public DateTime LicenseExpiry { get; set; }

        public LicenseEventArgs() { }

        public LicenseEventArgs(TentacleLicenseType type, string user, DateTime expiry)
        {
            LicensedUser = user;
            LicenseExpiry = expiry;
            LicenseType = type;
        }
    }
}
