namespace VALRABEX.Sync.Journal
{
    /// <summary>
    /// Kind of filter the journal viewer offers for a column.
    /// </summary>
    public enum JournalFilterType
    {
        /// <summary>Free text.</summary>
        Text,
        /// <summary>A choice among the values found in the column.</summary>
        Combo
    }
}
