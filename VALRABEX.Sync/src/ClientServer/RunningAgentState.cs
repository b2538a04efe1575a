namespace VALRABEX.Sync.ClientServer
{
    /// <summary>
    /// State of a sync agent as it reports it to the service.
    /// </summary>
    public enum RunningAgentState
    {
        rasStarting,
        rasRunning,
        rasDone
    }
}
