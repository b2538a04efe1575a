using System;
using VALRABEX.Sync.Settings;

namespace VALRABEX.Sync.Journal
{
    /// <summary>
    /// Raised by JournalFile after a row is written, with the row's values.
    /// </summary>
    public delegate void WriteJournalCallback(
        string scope,
        JournalActions action,
        DateTime timestamp,
        TimeSpan duration,
        string name,
        ExchangeSyncDirection direction,
        string frommod,
        string tomod,
        string fromid,
        string toid);
}
