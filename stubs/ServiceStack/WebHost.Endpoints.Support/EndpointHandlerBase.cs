// Replacement for ServiceStack v3, written from the product's callers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ServiceStack.Common.Web;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;

namespace ServiceStack.WebHost.Endpoints.Support
{
    /// <summary>Builds the request DTO, runs its service and writes the response as JSON.</summary>
    public abstract class EndpointHandlerBase : IServiceStackHttpHandler, IHttpHandler
    {
        public string RequestName { get; set; }

        public EndpointAttributes HandlerAttributes { get; protected set; }

        /// <summary>The request DTO for this call, read from the body, the query string (and the path, for REST).</summary>
        protected abstract object CreateRequest(IHttpRequest httpReq, string operationName);

        public virtual object GetResponse(IHttpRequest httpReq, IHttpResponse httpRes, object request)
        {
            return ExecuteService(request, HandlerAttributes | ContentType.GetEndpointAttributes(httpReq.ResponseContentType), httpReq, httpRes);
        }

        public void ProcessRequest(IHttpRequest httpReq, IHttpResponse httpRes, string operationName)
        {
            object response;
            try
            {
                response = GetResponse(httpReq, httpRes, CreateRequest(httpReq, operationName));
            }
            catch (Exception e)
            {
                WriteError(httpRes, 500, e);
                return;
            }
            WriteJson(httpRes, response == null ? 204 : 200, response);
        }

        /// <summary>Runs the service registered for the request's type: the container's instance, else a new one.
        /// No product service restricts its endpoints, so the attributes are not checked.</summary>
        public static object ExecuteService(object request, EndpointAttributes endpointAttributes, IHttpRequest httpReq, IHttpResponse httpRes)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));
            if (!EndpointHost.ServiceTypes.TryGetValue(request.GetType(), out Type serviceType))
                throw new NotImplementedException("No service for request " + request.GetType().Name);
            object service = EndpointHost.Container.TryResolve(serviceType) ?? Activator.CreateInstance(serviceType);
            return ((IRequestRunner)service).Execute(request);
        }

        bool IHttpHandler.IsReusable => false;

        void IHttpHandler.ProcessRequest(HttpContext context)
        {
            throw new NotSupportedException("Only HttpListener hosting (AppHostHttpListenerBase) is supported");
        }

        /// <summary>A new request of the given type, filled from a JSON body if there is one.</summary>
        internal static object ReadRequest(IHttpRequest httpReq, Type requestType)
        {
            string body;
            using (var reader = new StreamReader(httpReq.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();
            object request = string.IsNullOrWhiteSpace(body) ? null : JsonConvert.DeserializeObject(body, requestType);
            return request ?? Activator.CreateInstance(requestType);
        }

        /// <summary>Sets the request's public properties named by the values (case-insensitive); other names are ignored.</summary>
        internal static void Populate(object request, IEnumerable<KeyValuePair<string, string>> values)
        {
            foreach (var pair in values)
            {
                if (pair.Key == null)
                    continue;
                PropertyInfo property = request.GetType().GetProperty(pair.Key,
                    BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (property != null && property.CanWrite)
                    property.SetValue(request, new JValue(pair.Value).ToObject(property.PropertyType));
            }
        }

        internal static void WriteJson(IHttpResponse httpRes, int statusCode, object value)
        {
            httpRes.StatusCode = statusCode;
            httpRes.ContentType = ContentType.Json + "; charset=utf-8";
            if (value == null)
                return;
            byte[] bytes = new UTF8Encoding(false).GetBytes(JsonConvert.SerializeObject(value));
            httpRes.OutputStream.Write(bytes, 0, bytes.Length);
        }

        internal static void WriteError(IHttpResponse httpRes, int statusCode, Exception e)
        {
            WriteJson(httpRes, statusCode, new ErrorBody { ErrorCode = e.GetType().Name, Message = e.Message });
        }

        /// <summary>The JSON body of a failed call.</summary>
        internal class ErrorBody
        {
            public string ErrorCode { get; set; }
            public string Message { get; set; }
        }
    }
}
