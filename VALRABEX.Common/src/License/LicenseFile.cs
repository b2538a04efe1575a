using System;

namespace VALRABEX.Common.License
{
    /// <summary>
    /// A loaded licence: its scope and user licences. LastLoaded is the one the manager last
    /// accepted, an empty one while none is.
    /// </summary>
    public class LicenseFile
    {
        [Flags]
        public enum Scope
        {
            Local = 1,
            Global = 2,
            ServiceSite = 4,
            ServiceUser = 8,
            Instance = 16,
            Product = 32,
            Customer = 64
        }

        public class UserLicense
        {
            public string Login;
        }

        public static LicenseFile LastLoaded = new LicenseFile();

        public LicenseScope LicenseScope = LicenseScope.None;

        public UserLicense[] UserLicenses = new UserLicense[0];
    }
}
