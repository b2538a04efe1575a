/*
 * Self-hosts the master service over HTTP. Start builds the host, whose Configure registers one
 * MasterServer instance. It then initialises the host and listens on the master endpoint URL from
 * the locale table, keeping the instance in a static field. MasterServerHostClient sends its
 * requests to the same ServerEndpoint.
 */
using System;
using System.Reflection;
using ServiceStack.ServiceHost;
using ServiceStack.WebHost.Endpoints;
using VALRABEX.Common.Locale;
using VALRABEX.Sync.Settings;

namespace VALRABEX.Sync.ClientServer
{
    public class MasterServerHost : ServiceStack.WebHost.Endpoints.AppHostHttpListenerBase
    {
        static string serverEndpoint;
        static MasterServerHost ServiceHost;
        public MasterServerHost()
            : base(VALRABEX.Common.Locale.Loc.S("$serviceModuleName"), 
            new Assembly[] { typeof(MasterServerHost).Assembly })
        { }

        public override void Configure(Funq.Container container)
        {
            container.Register<MasterServer>(new MasterServer());
        }

        public static string ServerEndpoint
        {
            get
            {
                return VALRABEX.Common.Locale.Loc.S("$globalMasterEndpointUrl");
            }
        }

        public static void Start()
        {
            ServiceHost = new MasterServerHost();

            // Init must run before Start so the Configure registration is in place when requests
            // arrive.
            ServiceHost.Init();
            ServiceHost.Start(ServerEndpoint);
            Console.WriteLine("Server registered at: {0}", ServerEndpoint);
        }

    }
}
