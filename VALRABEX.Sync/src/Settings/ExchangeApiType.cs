/*
 * Lists the two Exchange access APIs: EWS and Microsoft Graph.
 */
using System.Xml.Serialization;

namespace VALRABEX.Sync.Settings
{
    public enum ExchangeApiType
    {
        EWS,
        Graph
    }
}
