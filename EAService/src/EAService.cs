using System;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using log4net;
using VALRABEX.Common.Locale;
using VALRABEX.Sync;
using VALRABEX.Sync.ClientServer;
using VALRABEX.Sync.Settings;

namespace EAService
{
    /// <summary>
    /// The sync service: hosts the monitor (MonitorHost) on $globalEndpointUrl, runs an agent
    /// (CProcessHost) for each active profile and sends the service's notifications. It ends on
    /// the service manager's stop or on the monitor's exit command, unloading its agents. With
    /// Master set it hosts the master server (MasterServerHost) instead.
    /// </summary>
    public class EAService : ServiceBase
    {
        static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>How often the daily summary and the licence warning are offered to NotificationService (ms).</summary>
        const int NotificationInterval = 3600000;

        NotificationService nService;
        Timer notificationTimer;

        /// <summary>Set by /master.</summary>
        public bool Master { get; set; }

        public EAService()
        {
            ServiceName = Loc.S("$globalServiceName");
        }

        protected override void OnStart(string[] args)
        {
            StartService();
            if (!Master)
                new Thread(() => { MonitorHost.SharedInstance.ExitRequested.WaitOne(); Stop(); }) { IsBackground = true }.Start();
        }

        protected override void OnStop()
        {
            if (notificationTimer != null)
                notificationTimer.Dispose();
            CProcessHost.UnloadAgents();
            log.Debug("Service stopped: " + ServiceName);
        }

        /// <summary>Runs the service in this process until the monitor's exit command (the master server: until killed).</summary>
        public void RunConsole()
        {
            StartService();
            if (Master)
                Thread.Sleep(Timeout.Infinite);
            MonitorHost.SharedInstance.ExitRequested.WaitOne();
            OnStop();
        }

        /// <summary>
        /// A lite run (MonitorHostClient.LiteRun): one pass of each active profile by an agent
        /// restricted by agentOptions, reported by the monitor until all agents have ended.
        /// </summary>
        public void RunLite(string agentOptions)
        {
            GlobalOptions go = GlobalOptions.SharedInstance;
            if (!go.Lite)
            {
                go.Lite = true;     // read by the agents: one pass each
                go.Save();
            }
            log.Debug("Lite run of " + ServiceName + " at " + MonitorHost.ServerEndpoint + ":" + agentOptions);
            MonitorHost.Start();
            foreach (SyncFileInfo sfi in go.ActiveSyncItems)
                CProcessHost.LoadAgent(sfi.Id, agentOptions);
            while (CProcessHost.m_AgentsList.Any(p => !p.HasExited) && !MonitorHost.SharedInstance.ExitRequested.WaitOne(1000))
            {
            }
            CProcessHost.UnloadAgents();
            log.Debug("Lite run ended: " + ServiceName);
        }

        void StartService()
        {
            if (Master)
            {
                log.Debug("Starting master server at " + MasterServerHost.ServerEndpoint);
                MasterServerHost.Start();
                return;
            }
            log.Debug("Starting service " + ServiceName + " at " + MonitorHost.ServerEndpoint);
            MonitorHost.Start();
            foreach (SyncFileInfo sfi in GlobalOptions.SharedInstance.ActiveSyncItems)
                CProcessHost.LoadAgent(sfi.Id);

            nService = new NotificationService { RunningProfileName = Loc.S("$globalServiceName") };
            nService.SendServiceStarted();
            notificationTimer = new Timer(SendScheduledNotifications, null, 0, NotificationInterval);
        }

        /// <summary>NotificationService decides whether a summary or a warning is due.</summary>
        void SendScheduledNotifications(object state)
        {
            try
            {
                nService.SendDailySummary();
                nService.SendLicenseExpirationWarning();
            }
            catch (Exception ex)
            {
                log.Debug("Error sending scheduled notifications: " + ex.Message);
            }
        }
    }
}
