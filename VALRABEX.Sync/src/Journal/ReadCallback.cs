using System.Collections.Specialized;

namespace VALRABEX.Sync.Journal
{
    /// <summary>
    /// Called for each row read from a tab-delimited file, with the row's values keyed by column name.
    /// </summary>
    public delegate void ReadCallback(StringDictionary fields);
}
