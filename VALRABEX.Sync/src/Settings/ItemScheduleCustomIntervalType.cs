namespace VALRABEX.Sync.Settings
{
    /// <summary>
    /// Basic uses one interval for every hour; Hourly picks the interval of the current hour's slot.
    /// </summary>
    public enum ItemScheduleCustomIntervalType
    {
        Basic,
        Hourly
    }
}
