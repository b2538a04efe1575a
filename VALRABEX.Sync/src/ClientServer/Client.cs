using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using ServiceStack.ServiceClient.Web;
using VALRABEX.Sync.Processor;
using VALRABEX.Sync.Settings;

namespace VALRABEX.Sync.ClientServer
{
    /// <summary>
    /// The agent side of the client/server model: runs the sync iterations of one profile, reports
    /// its Status to the service and obeys the commands the service answers with.
    /// </summary>
    public class Client
    {
        static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>How often the agent reports while it waits for the next iteration (ms).</summary>
        const int ReportInterval = 1000;

        /// <summary>The status this agent reports.</summary>
        public static Status ClientStatus = new Status { State = RunningAgentState.rasStarting, StartTime = DateTime.Now };

        /// <summary>Notifications of this process; its settings are read when the first one comes.</summary>
        public static NotificationService NService = new NotificationService();

        readonly string serviceUrl;
        readonly string clientId;

        /// <summary>
        /// address is the agent's resource on the service, "{service url}agent/{agent id}", as the
        /// service passes it with /embed. Without "/agent/" it is the service url and the process
        /// id is the agent id.
        /// </summary>
        public Client(string address)
        {
            int i = address.LastIndexOf("/agent/", StringComparison.OrdinalIgnoreCase);
            if (i < 0)
            {
                serviceUrl = address;
                clientId = "" + Process.GetCurrentProcess().Id;
            }
            else
            {
                serviceUrl = address.Substring(0, i + 1);
                clientId = Uri.UnescapeDataString(address.Substring(i + "/agent/".Length).Trim('/'));
            }
        }

        /// <summary>
        /// Runs sync iterations of the profile in dataDir until the service says CommandExit or
        /// the profile can no longer run. Between iterations it reports every second, so commands
        /// are obeyed then; an item sync is queued for the next iteration.
        /// </summary>
        public void DoClientLoop(string dataDir, string logPath)
        {
            ClientStatus.SyncId = Path.GetFileName((dataDir ?? "").TrimEnd('/', '\\'));
            ClientStatus.LogPath = logPath;
            ClientStatus.Pid = "" + Process.GetCurrentProcess().Id;
            ClientStatus.StartTime = DateTime.Now;
            ClientStatus.State = RunningAgentState.rasStarting;
            NService.RunningProfileName = ClientStatus.SyncId;
            log.Debug("Agent " + clientId + " of profile " + ClientStatus.SyncId + " reports to " + serviceUrl);
            SyncProcessor.StopIterations = false;
            Obey(SendClientStatus());

            try
            {
                RunIterations(dataDir);
            }
            finally
            {
                ClientStatus.State = RunningAgentState.rasDone;
                SendClientStatus();
            }
        }

        void RunIterations(string dataDir)
        {
            // Stopped here: exit was asked before the start, or the profile cannot be loaded.
            if (!SyncProcessor.StopIterations)
                SyncProcessor.IterationsInit(dataDir, false);
            if (SyncProcessor.StopIterations)
            {
                log.Debug("Agent does not run profile: " + dataDir);
                return;
            }
            ClientStatus.State = RunningAgentState.rasRunning;
            NService.RegisterEvent(NotificationType.AgentInitialized, ClientStatus.SyncId);

            while (!SyncProcessor.StopIterations)
            {
                SyncProcessor.IterationsStep();
                ClientStatus.Iteration = SyncProcessor.ProcessorInstance.Iteration;
                // A lite run makes one pass, as EAAgent's /once does outside the service.
                if (GlobalOptions.SharedInstance.Lite)
                    break;

                DateTime next = DateTime.Now.AddMilliseconds(GlobalOptions.SharedInstance.IterationInterval);
                do
                {
                    Obey(SendClientStatus());
                    int wait = (int)Math.Min(ReportInterval, (next - DateTime.Now).TotalMilliseconds);
                    if (!SyncProcessor.StopIterations && wait > 0)
                        Thread.Sleep(wait);
                }
                while (!SyncProcessor.StopIterations && DateTime.Now < next);
                if (SyncProcessor.StopIterations)
                    break;

                // A changed configuration reloads as SyncProcessor.DoIterations does.
                if (SyncProcessor.ProcessorInstance.SyncSettings.IsModified)
                {
                    log.Debug("Restarting agent due to changed configuration");
                    SyncProcessor.IterationsFinish();
                    SyncProcessor.IterationsInit(dataDir, false);
                }
                if (GlobalOptions.SharedInstance.IsModified)
                {
                    GlobalOptions.Reload();
                    if (!SyncProcessor.ProcessorInstance.SyncSettings.Active)
                    {
                        log.Debug("Agent is not active anymore.");
                        break;
                    }
                }
            }

            SyncProcessor.IterationsFinish();
            NService.RegisterEvent(NotificationType.AgentFinalized, ClientStatus.SyncId);
        }

        /// <summary>
        /// Sends ClientStatus to the service and returns the command it answers with, or null when
        /// the service cannot be reached.
        /// </summary>
        public Command SendClientStatus()
        {
            ClientStatus.NotificationCache = NService.NotificationCache.ToList();
            try
            {
                JsonServiceClient client = new JsonServiceClient(serviceUrl);
                return client.Send<Command>(new ClientStatusRequest { ClientId = clientId, AgentStatus = ClientStatus });
            }
            catch (Exception ex)
            {
                log.DebugFormat("Error while reporting to service {0}: {1}", serviceUrl, ex.Message);
                return null;
            }
        }

        void Obey(Command command)
        {
            if (command == null)
                return;
            switch (command.Cmd)
            {
                case CommandStatus.CommandExit:
                    log.Debug("Agent " + clientId + ": exit requested");
                    SyncProcessor.StopIterations = true;
                    break;
                case CommandStatus.CommandItemSync:
                    try
                    {
                        SyncProcessor.DoItemSync(command.CommandOption);
                    }
                    catch (Exception ex)
                    {
                        log.Debug("Item sync failed: " + command.CommandOption, ex);
                    }
                    break;
            }
        }
    }
}
