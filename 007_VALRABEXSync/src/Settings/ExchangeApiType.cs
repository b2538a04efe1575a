using System.Xml.Serialization;
using VALRABEX.Sync.Serialization;
using VALRABEX.Common.Utility;

namespace VALRABEX.Sync.Settings
{
    /// <summary>
    /// Which connection method is used for a mailbox.
    /// </summary>
    public enum ExchangeApiType
    {
        EWS,
        Graph
    }
}
