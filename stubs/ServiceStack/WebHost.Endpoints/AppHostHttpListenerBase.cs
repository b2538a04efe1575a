// Replacement for ServiceStack v3, written from the product's callers.
using System;
using System.Net;
using System.Reflection;
using System.Threading;
using ServiceStack.ServiceHost;
using ServiceStack.WebHost.Endpoints.Extensions;
using ServiceStack.WebHost.Endpoints.Support;

namespace ServiceStack.WebHost.Endpoints
{
    /// <summary>A self-hosted service host over HttpListener. Init finds the request DTOs, their routes and
    /// services in the given assemblies and calls Configure; Start listens on a base URL.</summary>
    public abstract class AppHostHttpListenerBase
    {
        readonly Assembly[] assembliesWithServices;
        HttpListener listener;

        protected AppHostHttpListenerBase(string serviceName, params Assembly[] assembliesWithServices)
        {
            ServiceName = serviceName;
            this.assembliesWithServices = assembliesWithServices ?? new Assembly[0];
        }

        public string ServiceName { get; private set; }

        public abstract void Configure(Funq.Container container);

        public void Init()
        {
            EndpointHost.Load(assembliesWithServices);
            EndpointHost.Container = new Funq.Container();
            Configure(EndpointHost.Container);
        }

        /// <summary>Listens on urlBase (e.g. "http://localhost:8080/"), answering each request on a pool thread.</summary>
        public void Start(string urlBase)
        {
            if (!urlBase.EndsWith("/"))
                urlBase += "/";
            int hostStart = urlBase.IndexOf("://", StringComparison.Ordinal);
            int pathStart = urlBase.IndexOf('/', hostStart < 0 ? 0 : hostStart + 3);
            EndpointHost.BasePath = urlBase.Substring(pathStart).TrimEnd('/');

            listener = new HttpListener();
            listener.Prefixes.Add(urlBase);
            listener.Start();
            new Thread(Listen) { IsBackground = true, Name = ServiceName }.Start();
        }

        void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    if (!listener.IsListening)
                        return;
                    continue;
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        void Handle(HttpListenerContext context)
        {
            try
            {
                ProcessRequest(context);
            }
            catch (Exception e)
            {
                try
                {
                    EndpointHandlerBase.WriteError(new HttpListenerResponseWrapper(context.Response),
                        e is NotImplementedException ? 404 : 500, e);
                }
                catch (Exception)
                {
                    // the response was already sent
                }
            }
            finally
            {
                try { context.Response.Close(); } catch (Exception) { }
            }
        }

        /// <summary>Hands the request to the handler the path asks for.</summary>
        protected virtual void ProcessRequest(HttpListenerContext context)
        {
            if (string.IsNullOrEmpty(context.Request.RawUrl))
                return;
            string operationName = context.Request.GetOperationName();
            var httpReq = new HttpListenerRequestWrapper(operationName, context.Request);
            var httpRes = new HttpListenerResponseWrapper(context.Response);
            // Only routed paths and "/json/syncreply/{Name}" get a handler here, while
            // ServiceStack's factory also serves other formats such as XML and JSV, and its
            // metadata pages.
            var handler = ServiceStackHttpHandlerFactory.GetHandler(httpReq) as IServiceStackHttpHandler;
            if (handler == null)
                throw new NotImplementedException("No handler for " + httpReq.HttpMethod + " " + httpReq.PathInfo);
            handler.ProcessRequest(httpReq, httpRes, operationName);
            httpRes.Close();
        }
    }
}
