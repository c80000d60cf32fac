// Stand-in for the maker's licence library. The key that verifies a licence is not here, so
// its provider refuses every licence.
using System;
using System.ComponentModel;
using TentacleLicense.Common.Types;

namespace TentacleLicense.Common.Types
{
    public enum TentacleLicenseType
    {
        Trial,
        Full
    }
}

namespace TentacleLicense.Common.Licenses
{
    /// <summary>
    /// A granted licence and its details.
    /// </summary>
    public class TentacleLicenseFile : License
    {
        public TentacleLicenseType LicenseType { get; set; }

        public string LicenseUserName { get; set; }

        public DateTime LicenseExpiryDate { get; set; }

        public override string LicenseKey { get; }

        public override void Dispose()
        {
        }
    }
}

namespace TentacleLicense.Licenses
{
    /// <summary>
    /// The provider named by a licensed class's LicenseProvider attribute. It refuses every
    /// licence: null, or a LicenseException when exceptions are allowed.
    /// </summary>
    public class TentacleLicenseProvider<T> : LicenseProvider
    {
        public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
        {
            if (allowExceptions)
            {
                throw new LicenseException(type, instance, "No valid licence for " + type.FullName);
            }

            return null;
        }
    }
}

namespace TentacleLicense.Common.Interfaces
{
    /// <summary>
    /// Marks a licensed control; nothing is called through it.
    /// </summary>
    public interface ITentacleLicensedControl
    {
    }
}
