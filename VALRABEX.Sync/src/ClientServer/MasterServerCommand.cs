namespace VALRABEX.Sync.ClientServer
{
    /// <summary>
    /// What a MasterServerRequest asks the master server to do for a tenant.
    /// </summary>
    public enum MasterServerCommand
    {
        Install,
        Uninstall,
        SetAccessRights,
        LiteRun,
        IsRunning
    }
}
