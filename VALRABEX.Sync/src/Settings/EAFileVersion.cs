namespace VALRABEX.Sync.Settings
{
    /// <summary>
    /// Format version written into a profile file.
    /// </summary>
    public enum EAFileVersion
    {
        V100
    }
}
