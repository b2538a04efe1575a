/*
 * Makes calls in a form-encoded style: each request is a POST to the fixed Uri taken from Url,
 * carrying method, input_type=JSON, response_type=JSON and the JSON-serialized, escaped rest_data.
 * Unlike RestWrapper, failures are not caught, so transport errors reach the caller. InvokeRestInt
 * and InvokeRestJson parse the string reply. Filter trees are turned into SQL text by WhereParser,
 * with dates formatted through DateMaker.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VALRABEX.Common.WhereFilter;
using VALRABEX.Common.Model;

namespace VALRABEX.B.Sugar.Soap
{
    public class RestWrapperV1
    {
        public sugarsoap v1;

        String url;
        public string Url 
        {
            get 
            { 
                return url;
            }
            // Setting Url also parses it into Uri, so an invalid or relative address throws here
            // rather than at call time.
            set
            {
                url = value;
                Uri = new Uri(url);
            }
        }

        Uri Uri { get; set; }

        public string LastError { get; set; }
        public string LastRequest { get; set; }
        public string LastResponse { get; set; }

        #region Test
        public string RestWrapperTest(string input)
        {
            return "RestWrapper OK: " + input;
        }
        public JToken JString(string val)
        {
            return JToken.FromObject(val);
        }
        #endregion

        /// <summary>
        /// Escapes the value in chunks of 32766 characters so no single call to
        /// Uri.EscapeDataString exceeds that length. For example, 70000 characters give loops = 2:
        /// two full chunks and a final chunk of 4468. At an exact multiple, the last Substring is
        /// empty and adds nothing.
        /// </summary>
        private string EscapeDataString(string value)
        {
            int limit = 32766;
            StringBuilder sb = new StringBuilder();
            int loops = value.Length / limit;

            for (int i = 0; i <= loops; i++)
            {
                if (i < loops)
                {
                    sb.Append(Uri.EscapeDataString(value.Substring(limit * i, limit)));
                }
                else
                {
                    sb.Append(Uri.EscapeDataString(value.Substring(limit * i)));
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// A null rest_data serializes to the text null and is still sent. Nulls inside objects are
        /// omitted, and dates use ISO 8601.
        /// </summary>
        public string InvokeRestString(string method, object rest_data)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(string.Format("method={0}&", method));
            sb.Append(string.Format("input_type={0}&", "JSON"));
            sb.Append(string.Format("response_type={0}&", "JSON"));

            JsonSerializer serializer = new JsonSerializer();
            serializer.Converters.Add(new Newtonsoft.Json.Converters.IsoDateTimeConverter());
            serializer.NullValueHandling = NullValueHandling.Ignore;
            StringBuilder dtSb = new StringBuilder();
            using (JsonWriter jw = new JsonTextWriter(new StringWriter(dtSb)))
            {
                serializer.Serialize(jw, rest_data);
            }

            sb.Append(string.Format("rest_data={0}", EscapeDataString(dtSb.ToString())));

            WebRequest request = v1.GetUsedWebRequest(Uri);
            // A timeout of -1 makes the request wait without limit.
            request.Timeout = -1;
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded; charset=utf-8";

            ASCIIEncoding encoding = new ASCIIEncoding();
            Byte[] bytes = encoding.GetBytes(sb.ToString());
            request.ContentLength = bytes.Length;
            Stream reqstrm = request.GetRequestStream();
            reqstrm.Write(bytes, 0, bytes.Length);
            reqstrm.Flush();
            reqstrm.Close();

            LastRequest = sb.ToString();

            using (WebResponse wresp = request.GetResponse())
            {
                string result = new StreamReader(wresp.GetResponseStream()).ReadToEnd();
                LastResponse = result;
                return result;
            }
        }

        /// <summary>
        /// Any reply that is not a plain integer maps to -1.
        /// </summary>
        public int InvokeRestInt(string method, object rest_data)
        {
            string resultString = InvokeRestString(method, rest_data);
            int intOut;
            if (!Int32.TryParse(resultString, out intOut))
                intOut = -1;
            return intOut;
        }

        public JObject InvokeRestJson(string method, object rest_data)
        {
            string resultString = InvokeRestString(method, rest_data);
            // A literal "null" reply gives null. Other replies must be JSON objects, or
            // JObject.Parse throws.
            if (resultString == "null")
                return null;
            return JObject.Parse(resultString);
        }

        #region QueryConvertion V2 - String

        /// <summary>
        /// Delegates to WhereParser and passes DateMaker as the formatter for date values.
        /// </summary>
        public string MakeQuery(FilterQueryNode q)
        {
            return WhereParser.MakeQuerySQL(q, DateMaker);
        }

        public string DateMaker(DateTime dt)
        {
            return v1.SugarWrapperImpl.SugarWrapper.GetSQLDateString(dt);
        }

        #endregion
    }
}
