namespace VALRABEX.Sync
{
    /// <summary>
    /// Win32 list-view message numbers (LVM_FIRST 0x1000 + n).
    /// </summary>
    public static class ListViewMessages
    {
        public const int LVM_SETEXTENDEDLISTVIEWSTYLE = 0x1036;
        public const int LVM_GETEXTENDEDLISTVIEWSTYLE = 0x1037;
    }
}
