namespace VALRABEX.Sync
{
    /// <summary>
    /// Receives a progress or error line from an Exchange connector.
    /// </summary>
    public delegate void AdapterLogMessage(string text);
}
