using System;

namespace VALRABEX.Sync.Settings
{
    /// <summary>
    /// Bits of GlobalOptions.VerboseLevel. EWS is bit 32, which the Exchange connectors test
    /// directly to switch on EWS tracing.
    /// </summary>
    [Flags]
    public enum VerboseFlags
    {
        EventNotify = 1,
        SynchronizerMessages = 2,
        NoSynchronizerFieldValues = 4,
        NoRules = 8,
        DebugInfo = 16,
        EWS = 32,
        CRM = 64,
        WindowsApplicationLog = 128
    }
}
