// Replacement for ServiceStack v3, written from the product's callers.
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace ServiceStack.ServiceClient.Web
{
    /// <summary>Posts a request DTO as JSON to "{baseUri}/json/syncreply/{RequestTypeName}" and reads the typed reply.</summary>
    public class JsonServiceClient
    {
        public JsonServiceClient(string baseUri)
        {
            BaseUri = baseUri;
        }

        public string BaseUri { get; private set; }

        public TResponse Send<TResponse>(object request)
        {
            var web = (HttpWebRequest)WebRequest.Create(BaseUri.TrimEnd('/') + "/json/syncreply/" + Uri.EscapeDataString(request.GetType().Name));
            web.Method = "POST";
            web.ContentType = "application/json";
            web.Accept = "application/json";
            byte[] body = new UTF8Encoding(false).GetBytes(JsonConvert.SerializeObject(request));
            web.ContentLength = body.Length;
            using (Stream stream = web.GetRequestStream())
                stream.Write(body, 0, body.Length);
            try
            {
                using (var response = (HttpWebResponse)web.GetResponse())
                {
                    string text = ReadText(response);
                    return string.IsNullOrWhiteSpace(text) ? default(TResponse) : JsonConvert.DeserializeObject<TResponse>(text);
                }
            }
            catch (WebException e) when (e.Response is HttpWebResponse failed)
            {
                string message;
                using (failed)
                    message = ErrorMessage((int)failed.StatusCode, ReadText(failed));
                // A failed call throws a WebException holding the status code and error text,
                // while ServiceStack's client throws a WebServiceException.
                throw new WebException(message, e, e.Status, null);
            }
        }

        static string ReadText(HttpWebResponse response)
        {
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                return reader.ReadToEnd();
        }

        static string ErrorMessage(int statusCode, string text)
        {
            try
            {
                var error = JsonConvert.DeserializeObject<WebHost.Endpoints.Support.EndpointHandlerBase.ErrorBody>(text);
                if (error != null && error.Message != null)
                    return statusCode + " " + error.ErrorCode + ": " + error.Message;
            }
            catch (JsonException)
            {
            }
            return statusCode + ": " + text;
        }
    }
}
