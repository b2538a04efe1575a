/*
 * Defines the messages exchanged with the monitor service: a request naming an agent and a
 * command, a reply for one agent, and a service-wide reply listing agents and notifications.
 */
using System.Runtime.Serialization;
using System.ComponentModel;
using ServiceStack.ServiceHost;
using VALRABEX.Sync.Settings;

namespace VALRABEX.Sync.ClientServer
{
    /// <summary>
    /// Routes under /agent can carry the client id, command and trailing data in the path; a null
    /// or empty ClientId addresses the service itself rather than one agent.
    /// </summary>
    [DataContract, Description("EAServer REST Service"), RestService("/agent"),
    RestService("/agent/{ClientId}"),
    RestService("/agent/{ClientId}/{Command}"),
    RestService("/agent/{ClientId}/{Command}/{Data*}")
    ]
    public class MonitorRequest
    {
        public MonitorRequest()
        {
            // Defaults to a query, so a request built without a command, as GetAgents does, asks
            // for status.
            this.AgentCommand = new Command { Cmd=CommandStatus.CommandQuery };
        }
        [DataMember]
        public string ClientId { get; set; }
        [DataMember]
        public Command AgentCommand { get; set; }

        public override string ToString()
        {
            return string.Format("ClientId: {0} AgentCommand: {1}",this.ClientId,this.AgentCommand);
        }
    }

    public class MonitorResponse
    {
        [DataMember]
        public string ClientId { get; set; }
        [DataMember]
        public string ServerMessage { get; set; }
        [DataMember]
        public Status AgentStatus { get; set; }
    }

    public class MonitorServiceResponse
    {
        public MonitorServiceResponse()
        {
            // An empty array rather than null lets callers read RunningAgents.Length when no reply
            // arrived; ServerNotifications has no such default and stays null.
            RunningAgents = new MonitorResponse[0];
        }

        [DataMember]
        public MonitorResponse[] RunningAgents { get; set; }

        [DataMember]
        public Notification[] ServerNotifications { get; set; }

    }



 }
