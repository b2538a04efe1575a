using System;

namespace VALRABEX.Sync
{
    /// <summary>
    /// Win32 list-view extended style bits (LVS_EX_*).
    /// </summary>
    [Flags]
    public enum ListViewExtendedStyles
    {
        BorderSelect = 0x00008000,
        DoubleBuffer = 0x00010000
    }
}
