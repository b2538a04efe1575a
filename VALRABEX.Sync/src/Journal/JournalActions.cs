namespace VALRABEX.Sync.Journal
{
    /// <summary>
    /// Action column of a journal row; written and parsed back by name.
    /// </summary>
    public enum JournalActions
    {
        Unknown,
        New,
        Sync,
        Merge,
        Delete,
        Skip,
        Error,
        Relate,
        AutoCreate,
        UpdateSugar,
        UpdateSugar2,
        UpdateSugar3
    }
}
