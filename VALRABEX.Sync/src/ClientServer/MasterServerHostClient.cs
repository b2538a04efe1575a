/*
 * Calling side of the master service: each public method sends one MasterServerRequest to the
 * master endpoint and turns the reply into a bool or an int. All calls go through
 * CallMasterService, which does not throw on a failed send and instead returns a reply marked
 * unsuccessful.
 */
using System;
using ServiceStack.ServiceClient.Web;
using VALRABEX.Common.Locale;
using System.ServiceProcess;


namespace VALRABEX.Sync.ClientServer
{
    public class MasterServerHostClient
    {
        static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private static MasterServerResponse CallMasterService(MasterServerCommand command, string tenantId, string tenantPort, 
            string userAccount)
        {
            // Commands other than LiteRun send empty strings and false for the run options.
            return CallMasterService(command, tenantId, tenantPort, userAccount,"","","","","","","",false);
        }

        private static MasterServerResponse CallMasterService(MasterServerCommand command, string tenantId, string tenantPort,
            string userAccount, string scenarios, string options, 
            string mailUser, string crmUser, string repoId, string modId, string itemId,
            bool office365)
        {
            JsonServiceClient client = new JsonServiceClient(MasterServerHost.ServerEndpoint);

            MasterServerRequest request = new MasterServerRequest
            {
                TenantId = tenantId,
                TenantPort = tenantPort,
                UserAccount = userAccount,
                ServerCommand = command,
                Scenarios = scenarios,
                Options = options,
                MailUser = mailUser,
                CrmUser = crmUser,
                RepoId = repoId,
                ModId = modId,
                ItemId = itemId,
                Office365 = office365
            };
            // The default reply is a failure with a connection error text; it is what the caller
            // gets when Send throws, so callers see Success false instead of an exception.
            MasterServerResponse response = new MasterServerResponse();
            response.Success = false;
            response.ErrorText = "Error connecting to master server";

            try
            {
                response = client.Send<MasterServerResponse>(request);
                
            }
            catch (Exception e)
            {
                log.DebugFormat("Error while quering master server (possibly service is not running): {0}",e.Message);
            }

            // Rejected commands and connection failures alike are logged with action, tenant,
            // port, error and output.
            if (!response.Success)
            {
                log.DebugFormat("Error calling master service:Action: {4} Tenant:{0} Port: {1} \nError: {2}\nOutput:\n{3}\n", tenantId, tenantPort, response.ErrorText, response.Output, command);
            }

            return response;
        }
        
        public static bool InstallService(string tenantId, string tenantPort)
        {
            return CallMasterService(MasterServerCommand.Install, tenantId, tenantPort, "").Success;
        }

        public static bool UninstallService(string tenantId, string tenantPort)
        {
            return CallMasterService(MasterServerCommand.Uninstall, tenantId, tenantPort, "").Success;
        }


         public static bool SetAccessRights(string tenantId, string userAccount)
         {
            // The port is sent empty, which the master accepts because it does not check the port
            // for SetAccessRights.
            return CallMasterService(MasterServerCommand.SetAccessRights, tenantId, "",userAccount).Success;
         }

        public static int LiteRun(string tenantId, string tenantPort, string scenarios, string options, string mailUser, string crmUser, 
            string repoId, string modId, string itemId,
            bool office365)
        {
            // Returns the process id the master started, or 0 when the call failed or Output is
            // not an integer, e.g. the null Output of the default failure reply.
            string output = CallMasterService(MasterServerCommand.LiteRun, tenantId, tenantPort,
                "", scenarios, options, mailUser, crmUser, repoId, modId, itemId,
                office365).Output;
            int i = 0;
            if (Int32.TryParse(output, out i))
            {
                return i;
            }
            return 0;
        }

        public static bool IsRunning(string tenantId, string tenantPort)
        {
            // True only when the master answered True; a failed call, a rejected port or
            // unparsable output gives false.
            string output = CallMasterService(MasterServerCommand.IsRunning, tenantId, tenantPort, "").Output;
            bool running = false;
            if (bool.TryParse(output, out running))
            {
                return running;
            }
            return false;
        }
    }
}
