using System;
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
    /// the service manager's stop or on the monitor's exit command, unloading its agents.
    /// </summary>
    public class EAService : ServiceBase
    {
        static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>How often the daily summary and the licence warning are offered to NotificationService (ms).</summary>
        const int NotificationInterval = 3600000;

        NotificationService nService;
        Timer notificationTimer;

        public EAService()
        {
            ServiceName = Loc.S("$globalServiceName");
        }

        protected override void OnStart(string[] args)
        {
            StartService();
            new Thread(() => { MonitorHost.SharedInstance.ExitRequested.WaitOne(); Stop(); }) { IsBackground = true }.Start();
        }

        protected override void OnStop()
        {
            notificationTimer.Dispose();
            CProcessHost.UnloadAgents();
            log.Debug("Service stopped: " + ServiceName);
        }

        /// <summary>Runs the service in this process until the monitor's exit command.</summary>
        public void RunConsole()
        {
            StartService();
            MonitorHost.SharedInstance.ExitRequested.WaitOne();
            OnStop();
        }

        void StartService()
        {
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
