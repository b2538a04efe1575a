namespace VALRABEX.Sync.Settings
{
    /// <summary>
    /// How often a scheduled item is due, counted from its last update.
    /// </summary>
    public enum ItemScheduleBasicInterval
    {
        Never,
        Auto,
        Every10Seconds,
        Every30Seconds,
        Every60Seconds,
        Every5Minutes,
        Every15Minutes,
        Every30Minutes,
        EveryHour
    }
}
