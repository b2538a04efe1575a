/*
 * Runs and talks to the monitor web service that manages sync agents. MonitorHost is a self-hosted
 * HTTP listener: Start creates the shared instance, initialises it and binds it to the configured
 * endpoint, and ProcessRequest sends each request to a ServiceStack handler, swapping in the local
 * handler subclasses. MonitorHostClient is the calling side. It sends MonitorRequest messages as
 * JSON to query, start, stop or sync agents, or to stop the whole service. It also starts the
 * service executable as a child process to launch, install, uninstall or make one-off runs. The
 * last agent query is cached under a lock, and the last started process is kept so it can be
 * killed.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceClient.Web;
using ServiceStack.WebHost.Endpoints;
using ServiceStack.WebHost.Endpoints.Extensions;
using VALRABEX.Sync.Settings;
using System.IO;
using System.Net;
using System.Diagnostics;
using System.Text;
using Funq;
using ServiceStack.WebHost.Endpoints.Support;
using VALRABEX.Common.Locale;

namespace VALRABEX.Sync.ClientServer
{
    public class MonitorHost : ServiceStack.WebHost.Endpoints.AppHostHttpListenerBase
    {
        static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public MonitorHost()
            : base(Loc.S("$serviceModuleName"), new Assembly[] { typeof(MonitorHost).Assembly })
        {
            // The cache starts empty; RegisterNotification appends to it and MonitorService copies
            // it into every service-level reply.
            NotificationCache = new List<Notification>();
        }

        public override void Configure(Funq.Container container)
        {
            // One MonitorService instance is registered, so every request is served by that same
            // object.
            container.Register<MonitorService>(new MonitorService());
        }


        static string serverEndpoint;

        /// <summary>
        /// Assigned by Start before Init and the listener start; MonitorService reads it to reach
        /// the notification cache and ExitRequested.
        /// </summary>
        public static MonitorHost SharedInstance;

        /// <summary>
        /// Looked up through Loc on each access; Start and several client calls use it as their
        /// base URL.
        /// </summary>
        public static string ServerEndpoint
        {
            get
            {
                    return Loc.S("$globalEndpointUrl");
            }
        }

        public List<Notification> NotificationCache { get; set; }

        /// <summary>Set by the exit command to the service itself (MonitorHostClient.StopServer).</summary>
        public readonly System.Threading.ManualResetEvent ExitRequested = new System.Threading.ManualResetEvent(false);


        /// <summary>
        /// Keeps only the 20 most recent notifications: the append that brings the count to 21
        /// drops index 0, the oldest, so the new item always survives.
        /// </summary>
        public void RegisterNotification(Notification n)
        {
            NotificationCache.Add(n);
            if (NotificationCache.Count > 20)
            {
                NotificationCache.RemoveAt(0);
            }
        }

        /// <summary>
        /// Order matters: the instance is stored first, Init runs the Configure registration, and
        /// only then does the listener start on ServerEndpoint.
        /// </summary>
        public static void Start()
        {
            SharedInstance = new MonitorHost();

            SharedInstance.Init();
            SharedInstance.Start(ServerEndpoint);
            Console.WriteLine("Server registered at: {0}", ServerEndpoint);
        }

        protected override void ProcessRequest(System.Net.HttpListenerContext context)
        {

            // A request with no raw URL gets no handling; the method returns without writing to or
            // closing the response.
            if (string.IsNullOrEmpty(context.Request.RawUrl))
                return;

            var operationName = context.Request.GetOperationName();

            var httpReq = new ServiceStack.WebHost.Endpoints.Extensions.HttpListenerRequestWrapper(operationName, context.Request);
            var httpRes = new ServiceStack.WebHost.Endpoints.Extensions.HttpListenerResponseWrapper(context.Response);
            System.Web.IHttpHandler handler = null;

            var restPath = RestHandler.FindMatchingRestPath(httpReq.HttpMethod, httpReq.PathInfo);

            if (restPath == null)
            {
                // Without a REST match the factory picks the handler; a JsonSyncReplyHandler is
                // replaced by JsonSyncReplyHandlerFix with the same request name, and any other
                // handler is used as returned.
                handler = ServiceStackHttpHandlerFactory.GetHandler(httpReq);
                if (handler is JsonSyncReplyHandler)
                {
                    handler = new JsonSyncReplyHandlerFix { RequestName = ((handler as JsonSyncReplyHandler).RequestName) };
                }

            }
            else
            {
                
                // Every REST match goes through RestHandlerFix, named after the route's request
                // DTO type, e.g. MonitorRequest for /agent.
                handler = new RestHandlerFix { RequestName = restPath.RequestType.Name };
            }
            
            // Only handlers implementing IServiceStackHttpHandler can run; anything else,
            // including null, falls through to the exception below.
            var serviceStackHandler = handler as IServiceStackHttpHandler;
            if (serviceStackHandler != null)
            {
                var restHandler = serviceStackHandler as RestHandler;
                if (restHandler != null)
                {
                    // The first call resolves the route for this method and path; the second reads
                    // it back, so the operation name forwarded to the handler becomes the request
                    // DTO type name.
                    restHandler.GetRestPath(httpReq.HttpMethod, httpReq.PathInfo);
                    httpReq.OperationName = operationName = restHandler.GetRestPath(null, null).RequestType.Name;
                }

                serviceStackHandler.ProcessRequest(httpReq, httpRes, operationName);
                httpRes.Close();
                return;
            }

            throw new NotImplementedException("Cannot execute handler: " + handler + " at PathInfo: " + httpReq.PathInfo);
        }
    }

    /// <summary>
    /// Every service call builds its own JsonServiceClient; a failed call is logged at debug level
    /// and reported as a null or empty reply rather than thrown.
    /// </summary>
    public class MonitorHostClient
    {
        static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType); 
        /// <summary>
        /// Result of the latest GetAgents call, successful or not; GetAgents writes it and
        /// GetLastAgentReponse reads it under LockObject.
        /// </summary>
        static MonitorServiceResponse LastResponse=null;
        static object LockObject=new object();

        /// <summary>
        /// Searches the cached reply without contacting the service, using exact, case-sensitive id
        /// matching; returns null when no query has run yet or no running agent has that id.
        /// </summary>
        public static MonitorResponse GetLastAgentReponse(string id)
        {
            lock (LockObject)
            {
                if (MonitorHostClient.LastResponse != null)
                {
                    foreach (MonitorResponse r in MonitorHostClient.LastResponse.RunningAgents)
                    {
                        if (id == r.ClientId)
                        {
                            return r;
                        }
                    }
                }
            }
            return null;
        }

        public static MonitorServiceResponse GetLastServiceResponse()
        {
            return MonitorHostClient.LastResponse;
        }

        public static MonitorServiceResponse GetAgents()
        {
            return GetAgents(VALRABEX.Sync.Settings.GlobalOptions.SharedInstance);
        }

        /// <summary>
        /// Queries the endpoint from the given options' own locale, with a null ClientId so the
        /// service answers for all agents and adds its notifications.
        /// </summary>
        public static MonitorServiceResponse GetAgents(GlobalOptions go)
        {
            JsonServiceClient client = new JsonServiceClient(go.LS.S("$globalEndpointUrl"));
            MonitorRequest request = new MonitorRequest()
            {
                ClientId= null, 
            };
            // An empty reply with a zero-length agent array, which is what gets returned and
            // cached when the call is skipped or fails.
            MonitorServiceResponse response = new MonitorServiceResponse();

            //Avoid calling the Service if it is not running
            //clientService.IsRunning doesn't seem to work properly (the process is locked by us during the call)
            //Under mono other processes are named mono-sgen, so there the call is made and fails if the service is not running

            try
            {
                // Type.GetType("Mono.Runtime") is non-null only on Mono, which short-circuits the
                // process-name check.
                if (Type.GetType("Mono.Runtime") != null || System.Diagnostics.Process.GetProcessesByName(Loc.S("$serviceModuleName")).Length > 0)
                {
                    response = client.Send<MonitorServiceResponse>(request);
                }
            }
            catch (Exception ex)
            {
                log.DebugFormat("Error while querying client (possibly service is not running): {0}", ex.Message);
            }

            // The cache is replaced even by an empty reply, so a failed query also empties what
            // GetLastAgentReponse can find.
            lock (LockObject)
            {
                MonitorHostClient.LastResponse = response;
            }
            return response;
        }


        /// <summary>
        /// Sends CommandExit for one agent to MonitorHost.ServerEndpoint and returns null if the
        /// call throws. A null or empty agentId takes the service-level path instead, which unloads
        /// every agent and signals the service to exit.
        /// </summary>
        public static MonitorResponse StopAgent(string agentId)
        {
            MonitorResponse response = null;
            JsonServiceClient client = new JsonServiceClient(MonitorHost.ServerEndpoint);
            MonitorRequest request = new MonitorRequest()
            {
                ClientId = agentId,
                AgentCommand = new Command { Cmd=CommandStatus.CommandExit}
            };
            
            try
            {
                response = client.Send<MonitorResponse>(request);
            }
            catch (Exception ex)
            {
                log.DebugFormat("Error while querying client: {0}", ex.Message);
            }
            return response;
        }

        /// <summary>
        /// Asks one agent for an item sync with the given option string, at the endpoint from the
        /// options' locale. On failure it returns null and puts the exception message in
        /// errorMessage, which otherwise stays empty.
        /// </summary>
        public static MonitorResponse DoItemSync(GlobalOptions go, string agentId, string options, out string errorMessage)
        {
            errorMessage = "";
            MonitorResponse response = null;
            JsonServiceClient client = new JsonServiceClient(go.LS.S("$globalEndpointUrl"));
            MonitorRequest request = new MonitorRequest()
            {
                ClientId = agentId,
                AgentCommand = new Command { Cmd = CommandStatus.CommandItemSync ,
                    CommandOption = options
                }
            };

            try
            {
                response = client.Send<MonitorResponse>(request);
            }
            catch (Exception ex)
            {
                log.DebugFormat("Error while querying client: {0}", ex.Message);
                errorMessage = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Sends CommandStart with the sync id in CommandOption and an empty ClientId to
        /// MonitorHost.ServerEndpoint; returns null if the call throws.
        /// </summary>
        public static MonitorResponse StartAgent(string syncId)
        {
            MonitorResponse response = null;
            JsonServiceClient client = new JsonServiceClient(MonitorHost.ServerEndpoint);
            MonitorRequest request = new MonitorRequest()
            {
                ClientId = "",
                //Start a new agent.
                AgentCommand = new Command { Cmd=CommandStatus.CommandStart, CommandOption=syncId }
            };

            try
            {
                response = client.Send<MonitorResponse>(request);
            }
            catch (Exception ex)
            {
                log.DebugFormat("Error while querying client: {0}", ex.Message);
            }
            return response;
        }

        /// <summary>
        /// The last child process started by LaunchServer, InstallService, UninstallService,
        /// SetAccessRights or LiteRun; each start overwrites it, so KillServer acts only on the
        /// latest.
        /// </summary>
        static Process startedProcess = null;

        /// <summary>
        /// Starts the service executable from the application base directory with no arguments and
        /// returns its process id, or -1 if it has already exited when checked; it does not wait
        /// for the service to listen.
        /// </summary>
        public static int LaunchServer()
        {

            startedProcess = System.Diagnostics.Process.Start(
                new ProcessStartInfo(
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Loc.S("$serviceExecutable")), ""
                )
                );

            if (startedProcess.HasExited)
                return -1;
            return startedProcess.Id;
        }

        public static MonitorResponse StopServer()
        {
            return MonitorHostClient.StopServer(MonitorHost.ServerEndpoint);
        }

        /// <summary>
        /// An empty ClientId with CommandExit makes the service unload all agents and set
        /// ExitRequested; the base URI lets a caller address one particular instance.
        /// </summary>
        public static MonitorResponse StopServer(string baseUri) 
        {
            MonitorResponse response = null;
            JsonServiceClient client = new JsonServiceClient(baseUri);
            MonitorRequest request = new MonitorRequest()
            {
                ClientId = "",
                AgentCommand = new Command { Cmd=CommandStatus.CommandExit}
            };

            try
            {
                response = client.Send<MonitorResponse>(request);
            }
            catch (Exception ex)
            {
                log.DebugFormat("Error while querying client: {0}", ex.Message);
            }
            return response;
        }

        public static void InstallService()
        {
            InstallService(Loc.S("$ServiceId"), Loc.S("$EndpointPort"), true);
        }

        /// <summary>
        /// Runs the executable with /install and one quoted serviceId argument and blocks until it
        /// exits; id T1 and port 8080 give /install "/serviceId:T1:8080". With interactive false
        /// the process starts without the shell.
        /// </summary>
        public static void InstallService(string serviceId, string endpointUrl, bool interactive)
        {
            startedProcess = System.Diagnostics.Process.Start(
                new ProcessStartInfo(
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Loc.S("$serviceExecutable")),"/install " + QuoteArgument("/serviceId:"+serviceId+":"+endpointUrl))
                { UseShellExecute=interactive}
                );
            startedProcess.WaitForExit();
        }

        public static void UninstallService()
        {
            UninstallService(Loc.S("$ServiceId"), Loc.S("$EndpointPort"), true);
        }
        public static void UninstallService(string serviceId, string endpointUrl, bool interactive)
        {
            startedProcess = System.Diagnostics.Process.Start(
                new ProcessStartInfo(
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Loc.S("$serviceExecutable")),"/uninstall " + QuoteArgument("/serviceId:"+serviceId+":"+endpointUrl))
                { UseShellExecute=interactive}
                );
            startedProcess.WaitForExit();
        }


        /// <summary>
        /// Runs subinacl from the Resource Kit folder under Program Files to grant the account
        /// rights on the Windows service named by the app short name plus serviceId, then waits for
        /// it. Quotes in the account are removed before it is quoted again as one argument.
        /// </summary>
        public static void SetAccessRights(string serviceId, string userAccount)
        {
            log.Debug("Set access rights for tenant: " + serviceId);

            startedProcess = System.Diagnostics.Process.Start(
                new ProcessStartInfo(
                    Environment.ExpandEnvironmentVariables(@"%ProgramFiles%\Windows Resource Kits\Tools\subinacl.exe"),
                    @"/service " + QuoteArgument(Loc.S("$cAppShortName") + serviceId) + " " + QuoteArgument("/grant=" + StripQuotes(userAccount))
                )
                {
                    UseShellExecute = false
                }
                );
            startedProcess.WaitForExit();
        }

        /// <summary>
        /// Removes every double quote; null and empty input come back unchanged.
        /// </summary>
        private static string StripQuotes(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            return value.Replace("\"", "");
        }

        /// <summary>
        /// Quotes a value as one Windows command-line argument. Backslashes are held back and
        /// written doubled plus one before a quote, as is before other characters, and doubled at
        /// the end because the closing quote follows. Example: a\"b becomes "a\\\"b", C:\dir\
        /// becomes "C:\dir\\", and null gives "".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            StringBuilder sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value ?? "")
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                if (c == '"')
                {
                    sb.Append('\\', backslashes * 2 + 1);
                }
                else
                {
                    sb.Append('\\', backslashes);
                }
                sb.Append(c);
                backslashes = 0;
            }
            // Trailing backslashes are doubled so the closing quote is not read as escaped.
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }

        /// <summary>
        /// Starts a one-off run for a tenant and returns its process id without waiting for it.
        /// Each optional value is added only when non-empty; scenarios, options and user names lose
        /// their quotes first, while the id values are quoted as given. Example: T1, 8080,
        /// scenarios A B and office365 give "/serviceId:T1:8080" "/scenarios:A B" /office365.
        /// </summary>
        public static int LiteRun(string serviceId, string endpointUrl, string scenarios, string options, 
            string mailUser, string crmUser,
            string repoId, string modId, string itemId,
            bool office365)
        {

            string command = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Loc.S("$serviceExecutable"));
            string parameters = QuoteArgument("/serviceId:" + serviceId + ":" + endpointUrl);
            if (!string.IsNullOrEmpty(scenarios))
            {
                parameters += " " + QuoteArgument("/scenarios:" + StripQuotes(scenarios));
            }
            if (!string.IsNullOrEmpty(options))
            {
                parameters += " " + QuoteArgument("/syncoptions:" + StripQuotes(options));
            }
            if (!string.IsNullOrEmpty(mailUser))
            {
                parameters += " " + QuoteArgument("/syncmailuser:" + StripQuotes(mailUser));
            }
            if (!string.IsNullOrEmpty(crmUser))
            {
                parameters += " " + QuoteArgument("/synccrmuser:" + StripQuotes(crmUser));
            }
            if (!string.IsNullOrEmpty(repoId))
            {
                parameters += " " + QuoteArgument("/syncrepoid:" + repoId);
            }
            if (!string.IsNullOrEmpty(modId))
            {
                parameters += " " + QuoteArgument("/syncmodid:" + modId);
            }
            if (!string.IsNullOrEmpty(itemId))
            {
                parameters += " " + QuoteArgument("/syncitemid:" + itemId);
            }
            if (office365)
            {
                parameters += " /office365";
            }
            startedProcess = System.Diagnostics.Process.Start(
                new ProcessStartInfo(command,parameters){ UseShellExecute=false});

            log.Debug(command + " " + parameters);
            log.Debug("PID: " + startedProcess.Id);

            return startedProcess.Id;
           
        }

        public static void KillServer()
        {
            // Nothing happens when no process has been started by this class.
            if (startedProcess != null)
            {
                startedProcess.Kill();
            }
        }

    }
}
