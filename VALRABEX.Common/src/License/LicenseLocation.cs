namespace VALRABEX.Common.License
{
    /// <summary>
    /// A place a licence file is looked for, with the scopes it may hold.
    /// </summary>
    public class LicenseLocation
    {
        public enum LLPriority { Low, Normal, High, VeryHigh }

        public enum LLType { LocalPath, Exe }

        public LicenseFile.Scope AllowedScope { get; set; }

        public string LocalPath { get; set; }

        public LLPriority LocationPriority { get; set; }

        public LLType LocationType { get; set; }
    }
}
