/*
 * Defines the master service that manages tenant sync services on this machine, with its request
 * and reply types at /master. Run checks the tenant id, and the port for commands that need one.
 * It then acts on ServerCommand: install or uninstall the tenant's service, grant a user rights on
 * it, start a one-off run, or ask the tenant's monitor service whether any agents run. Install and
 * LiteRun first reload tenant options and copy a license file into the tenant's sync data folder.
 */
using System;
using System.Linq;
using ServiceStack.ServiceInterface;
using System.Runtime.Serialization;
using System.ComponentModel;
using ServiceStack.ServiceHost;
using VALRABEX.Sync.Settings;
using VALRABEX.Common;

namespace VALRABEX.Sync.ClientServer
{
    /// <summary>
    /// UserAccount is read only by SetAccessRights; TenantPort is checked for Install, Uninstall,
    /// LiteRun and IsRunning.
    /// </summary>
    [DataContract, Description("EAServer REST Master Service"), RestService("/master")]
    public class MasterServerRequest 
    {

        [DataMember]
        public string TenantId { get; set; }
        [DataMember]
        public string TenantPort { get; set; }
        [DataMember]
        public string UserAccount { get; set; }
        [DataMember]
        public MasterServerCommand ServerCommand { get; set; }

        //Options for LiteRun command
        [DataMember]
        public string Scenarios { get; set; }
        [DataMember]
        public string Options { get; set; }
        [DataMember]
        public string MailUser { get; set; }
        [DataMember]
        public string CrmUser { get; set; }
        [DataMember]
        public string RepoId { get; set; }
        [DataMember]
        public string ModId { get; set; }
        [DataMember]
        public string ItemId { get; set; }
        [DataMember]
        public bool Office365 { get; set; }

    }


    /// <summary>
    /// Success says whether the command ran; ErrorText explains a rejection, and Output carries the
    /// LiteRun process id or the IsRunning answer as text.
    /// </summary>
    public class MasterServerResponse
    {
        [DataMember]
        public String ErrorText { get; set; }


        [DataMember]
        public bool Success { get; set; }

        [DataMember]
        public string Output { get; set; }

        
    }

    public class MasterServer : ServiceBase<MasterServerRequest>
    {
        static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Each branch returns on its own, so the first matching block handles the command, and a
        /// command matching none gets Unsupported action.
        /// </summary>
        protected override object Run(MasterServerRequest request)
        {
            MasterServerResponse response = new MasterServerResponse();
            log.Debug("Processing request: " + request.ServerCommand);

            if (string.IsNullOrEmpty(request.TenantId))
            {
                response.ErrorText = "Tenant ID required";
                response.Success = false;
                return response;
            }

            if (request.ServerCommand == MasterServerCommand.Install || request.ServerCommand == MasterServerCommand.Uninstall || 
                request.ServerCommand == MasterServerCommand.LiteRun || request.ServerCommand == MasterServerCommand.IsRunning)
            {
                // A port that fails to parse stays 0 and is rejected; the accepted range is 8000
                // to 65535 inclusive, so 7999 or abc fail while 8000 passes. SetAccessRights skips
                // this check.
                int portNumber = 0;
                int.TryParse(request.TenantPort, out portNumber);
                if (portNumber < 8000 || portNumber > 65535)
                {
                    response.ErrorText = "Tenant Port is invalid (should be >8000)";
                    response.Success = false;
                    return response;
                }
            }



            if (request.ServerCommand == MasterServerCommand.Install)
            {
                // The install runs without the shell and blocks until the installer exits, so the
                // options reload and license copy happen only afterwards.
                MonitorHostClient.InstallService(request.TenantId, request.TenantPort, false);
                // Reload options to pickup the right TenantId and endpoint Port
                VALRABEX.Sync.Settings.GlobalOptions.Reload(new string[] { "--serviceId:" + request.TenantId + ":" + request.TenantPort });
                this.DeployLicense(GlobalOptions.SharedInstance);
                response.Success = true;
                return response;
            }

            if (request.ServerCommand == MasterServerCommand.Uninstall)
            {
                MonitorHostClient.UninstallService(request.TenantId, request.TenantPort, false);
                response.Success = true;
                return response;
            }

            if (request.ServerCommand == MasterServerCommand.SetAccessRights)
            {
                if (string.IsNullOrEmpty(request.UserAccount))
                {
                    response.ErrorText = "User Account required";
                    response.Success = false;
                    return response;
                }

                // Success only means subinacl ran and finished, since its exit code is not read.
                MonitorHostClient.SetAccessRights(request.TenantId, request.UserAccount);
                response.Success = true;
                return response;
            }

            if (request.ServerCommand == MasterServerCommand.LiteRun)
            {
                // DeployLicense resolves its paths against the options ReloadWeb returns for this
                // tenant.
                GlobalOptions go = GlobalOptions.ReloadWeb(new string[] { "--serviceId:" + request.TenantId + ":" + request.TenantPort });
                this.DeployLicense(go);
                int pid = MonitorHostClient.LiteRun(request.TenantId, request.TenantPort,
                    request.Scenarios, request.Options, request.MailUser, request.CrmUser,
                    request.RepoId, request.ModId, request.ItemId, request.Office365);
                // The process id goes back as text, which MasterServerHostClient.LiteRun parses to
                // an int.
                response.Output = "" + pid;
                response.Success = true;
                return response;
            }
            if (request.ServerCommand == MasterServerCommand.IsRunning)
            {
                GlobalOptions go = GlobalOptions.ReloadWeb(new string[] { "--serviceId:" + request.TenantId + ":" + request.TenantPort });

                // A skipped or failed query comes back with an empty agent list, so the answer is
                // then False.
                MonitorServiceResponse resp = MonitorHostClient.GetAgents(go);
                if (resp != null && resp.RunningAgents.Length > 0)
                    response.Output = true.ToString();
                else
                    response.Output = false.ToString();

                log.Debug("Is "+request.TenantId + ":" + request.TenantPort + " running? " + response.Output);
                response.Success = true;
                return response;
            }

            response.ErrorText = "Unsupported action";
            response.Success = false;
            return response;
        }

        /// <summary>
        /// Looks for a license named with the ISO date 15 days ahead plus -EALicense.xml in the
        /// Licenses folder two levels above the data path, and copies it to EALicense.xml in the
        /// tenant's sync data folder.
        /// </summary>
        private void DeployLicense(GlobalOptions go)
        {
            string licenseFileName = Common.DTUtils.makeIsoDate(DateTime.Now.AddDays(15)) + "-EALicense.xml";
            string licensePath = go.ResolveDataPath(@"..\..\Licenses\" + licenseFileName);
            log.Debug("Deploy license from: " + licensePath);
            string targetLicensePath = go.ResolveSyncDataPath("EALicense.xml");
            log.Debug("Deploy licensce to: " + targetLicensePath);

            // The old target is removed first, so when no source exists for that date the tenant
            // is left with no license file.
            if (System.IO.File.Exists(targetLicensePath))
            {
                System.IO.File.Delete(targetLicensePath);
            }

            if (System.IO.File.Exists(licensePath) && !System.IO.File.Exists(targetLicensePath))
            {
                System.IO.File.Copy(licensePath, targetLicensePath);
                log.Debug("License deployed successfully");
            }
            else
            {
                log.Debug("License deployment cancelled");
            }
        }
    }


}
