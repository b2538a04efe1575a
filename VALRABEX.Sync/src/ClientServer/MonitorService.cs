/*
 * Executes monitor requests inside the service process. A request without a ClientId addresses the
 * service. CommandExit unloads all agents and sets MonitorHost's ExitRequested event; any other
 * command returns the current agents with their last status plus the notification cache. A request
 * with a ClientId starts, stops or item-syncs that agent through CProcessHost and returns a short
 * message.
 */
using System.Collections.Generic;
using System.Linq;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;

namespace VALRABEX.Sync.ClientServer
{
    public class MonitorService : ServiceBase<MonitorRequest>
    {
        static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        protected override object Run(MonitorRequest request)
        {
            if (string.IsNullOrEmpty(request.ClientId))
            {
                //No client Id refers to the service itself
                List<MonitorResponse> responses = new List<MonitorResponse>();
                if (request.AgentCommand.Cmd == CommandStatus.CommandExit)
                {
                    //Kill all child agents
                    CProcessHost.UnloadAgents();
                    // Agents are unloaded before the event is set; the reply then lists no agents
                    // but still carries the cached notifications.
                    MonitorHost.SharedInstance.ExitRequested.Set();
                }
                else
                {
                    //return all agents
                    foreach (CProcessHost p in CProcessHost.m_AgentsList)
                    {
                        // Each entry reports the agent's last recorded status and text, so the
                        // agents themselves are not queried here.
                        MonitorResponse resp = new MonitorResponse
                        {
                            ClientId = p.AgentId,
                            AgentStatus = p.LastStatus,
                            ServerMessage = p.LastStatusText
                        };
                        responses.Add(resp);
                    }
                }
                MonitorServiceResponse serviceResponse = new MonitorServiceResponse();
                serviceResponse.RunningAgents = responses.ToArray();
                serviceResponse.ServerNotifications = MonitorHost.SharedInstance.NotificationCache.ToArray();
                return serviceResponse;

            }
            else
            {
                MonitorResponse response = new MonitorResponse();
                string id = request.ClientId;
                
                
                response.ClientId = id;
                //Commands apply to the given Agent Id
                switch (request.AgentCommand.Cmd)
                {
                    case CommandStatus.CommandStart:
                        CProcessHost.LoadAgent(id);
                        response.ServerMessage = "Loading...";
                        break;
                    case CommandStatus.CommandExit:
                        // The agent is stopped before it is unloaded.
                        CProcessHost.StopAgent(id);
                        CProcessHost.UnloadAgent(id);
                        response.ServerMessage = "Unloading...";
                        break;
                    case CommandStatus.CommandItemSync:
                        // The command option string is passed through, and ServerMessage stays
                        // null for this command.
                        CProcessHost.DoItemSync(id, request.AgentCommand.CommandOption);
                        break;
                    default:
                        // Query and every other command for a single agent end here and are only
                        // logged.
                        response.ServerMessage = "Command not supported yet: " + request.AgentCommand.Cmd;
                        log.Debug(response.ServerMessage);
                        break;
                }
                return response;
            }
        }
    }
    

}
