using System.ComponentModel;
using System.Runtime.Serialization;
using ServiceStack.ServiceInterface;

namespace VALRABEX.Sync.ClientServer
{
    /// <summary>
    /// An agent's report of its status to the service (MonitorHost).
    /// </summary>
    [DataContract, Description("EAServer agent status report")]
    public class ClientStatusRequest
    {
        [DataMember]
        public string ClientId { get; set; }
        [DataMember]
        public Status AgentStatus { get; set; }
    }

    /// <summary>
    /// Keeps the reported status with the agent's CProcessHost and answers with the agent's next
    /// command (CommandQuery when there is none).
    /// </summary>
    public class ClientStatusService : ServiceBase<ClientStatusRequest>
    {
        static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        protected override object Run(ClientStatusRequest request)
        {
            Command command = CProcessHost.ReportStatus(request.ClientId, request.AgentStatus);
            if (command.Cmd != CommandStatus.CommandQuery)
                log.Debug("Agent " + request.ClientId + " gets: " + command);
            return command;
        }
    }
}
