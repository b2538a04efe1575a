using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using VALRABEX.Sync.ClientServer;
using VALRABEX.Sync.Settings;

namespace VALRABEX.Sync
{
    /// <summary>
    /// (In VALRABEX.Sync, the namespace EACommand imports.) Starts lite runs of a tenant through the master server and asks whether they still run.
    /// </summary>
    public static class LiteHelper
    {
        static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public static bool IsTenantRunningOnPort(string tenantId, int port)
        {
            return MasterServerHostClient.IsRunning(tenantId, "" + port);
        }

        /// <summary>
        /// Starts a lite run of the tenant on a free port and records it in the history. Returns
        /// false with errorMessage set when there is no profile or the master server starts
        /// nothing.
        /// </summary>
        public static bool SynchronizeLite(ExchangeSugarSyncSettings ss, LiteHistory lh, string tenantId, string runType,
            string scenarios, string options, string mailUser, string crmUser,
            string repoId, string modId, string itemId, bool office365,
            out string port, out string errorMessage)
        {
            port = "";
            errorMessage = "";
            if (ss == null)
            {
                errorMessage = tenantId + ": no sync profile to run";
                return false;
            }

            string freePort = "" + FindFreePort();
            int pid = MasterServerHostClient.LiteRun(tenantId, freePort, scenarios, options, mailUser, crmUser,
                repoId, modId, itemId, office365);
            if (pid <= 0)
            {
                errorMessage = tenantId + ": lite run was not started (master server " + MasterServerHost.ServerEndpoint + ")";
                return false;
            }
            port = freePort;
            // The run's monitor answers a moment after its start: wait for it (up to 30 s), so that
            // a caller polling IsTenantRunningOnPort does not take the start for the end.
            for (int i = 0; i < 60 && !IsTenantRunningOnPort(tenantId, int.Parse(port)); i++)
                Thread.Sleep(500);
            log.Debug(tenantId + ": lite run " + runType + " started on port " + port + ", PID " + pid);

            lh.Options["Port"] = port;
            lh.Options["Pid"] = "" + pid;
            lh.Options["Type"] = runType;
            lh.Options["Profile"] = ss.GetSyncSettingsId();
            lh.Options["Scenarios"] = scenarios;
            lh.Options["Started"] = GlobalOptions.MakeIsoDateTime(DateTime.Now);
            lh.Save();
            return true;
        }

        /// <summary>A port nothing listens on now, from the system's ephemeral range (above 8000).</summary>
        static int FindFreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
