namespace VALRABEX.Sync.ClientServer
{
    /// <summary>
    /// Kind of a Command. CommandQuery asks for status only, so it is also the "nothing to do"
    /// answer the service gives an agent reporting its status.
    /// </summary>
    public enum CommandStatus
    {
        CommandQuery,
        CommandStart,
        CommandExit,
        CommandItemSync
    }
}
