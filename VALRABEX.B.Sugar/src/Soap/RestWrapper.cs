/*
 * Sends calls to a REST endpoint and turns the replies into strings, integers or JSON objects, and
 * converts filter trees into a JSON query structure. Every call builds its address with MakeUri
 * from Url, gets its WebRequest from v1.GetUsedWebRequest, adds an oauth-token header when a token
 * is given, and records LastRequest and LastResponse on the instance. For GET, the serialized
 * arguments are flattened into a query string by the BuildHttpGetQuery overloads; for other verbs
 * they become the JSON body. Transport failures inside the response phase are returned as a JSON
 * error object, not thrown, so InvokeRestInt and InvokeRestJson see them as ordinary replies. Url
 * must be set before any call.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VALRABEX.Common;
using VALRABEX.Common.Model;

namespace VALRABEX.B.Sugar.Soap
{
    public class RestWrapper
    {
        /// <summary>
        /// Source of every WebRequest this class sends; it must be assigned before any Invoke
        /// method runs.
        /// </summary>
        public sugarsoap v1;

        String url;
        public string Url
        {
            get
            {
                return url;
            }
            set
            {
                url = value;
            }
        }

        public string LastError { get; set; }
        public string LastRequest { get; set; }
        public string LastResponse { get; set; }

        Uri MakeUri(string method)
        {
            if (!method.StartsWith("/")) method = "/" + method;
            return new Uri(Url + method);
        }

        public string InvokeRestString(string method, string oauth_token, object rest_data, string HTTP_METHOD)
        {
            return InvokeRestString(method, oauth_token, rest_data, HTTP_METHOD, false);
        }

        /// <summary>
        /// Serializes rest_data with ISO 8601 dates and null members left out, then sends it either
        /// as a query string (GET) or as an ASCII JSON body (any other verb).
        /// </summary>
        public string InvokeRestString(string method, string oauth_token, object rest_data, string HTTP_METHOD, bool base64Output)
        {
            StringBuilder sb = new StringBuilder();

            // With null rest_data the builder stays empty, so a GET gets an empty query and other
            // verbs send a zero-length body.
            if (rest_data != null)
            {
                JsonSerializer serializer = new JsonSerializer();
                serializer.Converters.Add(new Newtonsoft.Json.Converters.IsoDateTimeConverter());
                serializer.NullValueHandling = NullValueHandling.Ignore;
                using (JsonWriter jw = new JsonTextWriter(new StringWriter(sb)))
                {
                    serializer.Serialize(jw, rest_data);
                }
            }

            Byte[] bytes = null;

            // The query is always joined with "?", so an empty argument list still turns "me" into
            // "me?". BuildHttpGetQuery parses the JSON with JObject.Parse, so a GET needs
            // rest_data that serializes to a JSON object.
            if (HTTP_METHOD == "GET")
            {
                method = method + "?" + BuildHttpGetQuery(sb.ToString());
                bytes = null;
            }

            if (HTTP_METHOD != "GET")
            {
                StringBuilder sb2 = new StringBuilder();
                sb2.Append(string.Format("{0}", sb.ToString()));
                bytes = new ASCIIEncoding().GetBytes(sb2.ToString());
            }

            // The body is written before the try block, so a failure to open or write the request
            // stream reaches the caller as an exception rather than as the JSON error object.
            WebRequest request = v1.GetUsedWebRequest(MakeUri(method));
            request.Method = HTTP_METHOD;

            if (!string.IsNullOrEmpty(oauth_token))
                request.Headers.Add("oauth-token: " + ((oauth_token != null) ? oauth_token : ""));

            if (bytes != null)
            {
                request.ContentType = "Content-Type: application/json";
                request.ContentLength = bytes.Length;

                Stream reqstrm = request.GetRequestStream();
                reqstrm.Write(bytes, 0, bytes.Length);
                reqstrm.Flush();
                reqstrm.Close();
            }

            LastRequest = sb.ToString();

            try
            {
                using (WebResponse wresp = request.GetResponse())
                {
                    // The base64 branch returns the raw bytes encoded and leaves LastResponse
                    // unchanged.
                    if (base64Output)
                    {
                        using (MemoryStream m = new MemoryStream())
                        {
                            ResMgr.CopyStream(wresp.GetResponseStream(), m);
                            return Common.Util.Base64Encode(m.ToArray());
                        }
                    }
                    else
                    {
                        string result = new StreamReader(wresp.GetResponseStream()).ReadToEnd();
                        LastResponse = result;
                        // Copies the reply to TraceExtension.lastResponse as well.
                        TraceExtension.lastResponse = LastResponse;
                        return result;
                    }
                }
            }
            catch (WebException webex)
            {
                return new JObject(){
                new JProperty("number", "" + ((int)webex.Status)),
                new JProperty("description", "" + (webex.Message ?? "")),
                new JProperty("name", "" + (webex.Message ?? ""))
            }.ToString();
            }
            catch (Exception ex)
            {
                return new JObject(){
                new JProperty("number", "" + (-1)),
                new JProperty("description", "" + (ex.Message ?? "")),
                new JProperty("name", "Error Processing HTTP request")
            }.ToString();
            }

        }

        /// <summary>
        /// Sends postBytes unchanged with the given content type and verb. It follows the same
        /// header, stream and error handling as InvokeRestString, but with no serialization or GET
        /// query handling.
        /// </summary>
        public string InvokeRestUpload(string method, string oauth_token, Byte[] postBytes, string HTTP_METHOD, string contentType)
        {
            WebRequest request = v1.GetUsedWebRequest(MakeUri(method));
            request.Method = HTTP_METHOD;

            if (!string.IsNullOrEmpty(oauth_token))
                request.Headers.Add("oauth-token: " + ((oauth_token != null) ? oauth_token : ""));

            if (postBytes != null)
            {
                request.ContentType = "Content-Type: " + contentType;
                request.ContentLength = postBytes.Length;

                Stream reqstrm = request.GetRequestStream();
                reqstrm.Write(postBytes, 0, postBytes.Length);
                reqstrm.Flush();
                reqstrm.Close();
            }

            LastRequest = "<file>, " + (postBytes != null ? postBytes.Length : 0);

            try
            {
                using (WebResponse wresp = request.GetResponse())
                {
                    string result = new StreamReader(wresp.GetResponseStream()).ReadToEnd();
                    LastResponse = result;
                    return result;
                }
            }
            catch (WebException webex)
            {
                return new JObject(){
                new JProperty("number", "" + ((int)webex.Status)),
                new JProperty("description", "" + (webex.Message ?? "")),
                new JProperty("name", "" + (webex.Message ?? ""))
            }.ToString();
            }
            catch (Exception ex)
            {
                return new JObject(){
                new JProperty("number", "" + (-1)),
                new JProperty("description", "" + (ex.Message ?? "")),
                new JProperty("name", "Error Processing HTTP request")
            }.ToString();
            }

        }
        /// <summary>
        /// Produces one key=value pair, both URL-encoded. The value is the token's ToString, so a
        /// string value appears without JSON quotes and a JSON null gives an empty value.
        /// </summary>
        private static string BuildHttpGetQueryValue(JToken obj, string prefix)
        {
            return System.Web.HttpUtility.UrlEncode(prefix) + "=" + System.Web.HttpUtility.UrlEncode("" + obj);
        }

        /// <summary>
        /// Flattens an array by appending "[index]" to the prefix and recursing into nested objects
        /// and arrays. An empty array returns "".
        /// </summary>
        private static string BuildHttpGetQuery(JArray arr, string prefix)
        {
            string res = "";
            string aand = "";
            for (int i = 0; i < arr.Count; i++)
            {
                var curObj = arr[i];
                string curStr ="";
                if (curObj.Type == JTokenType.Object)
                    curStr = BuildHttpGetQuery(curObj as JObject, prefix + "[" + i + "]");
                else if (curObj.Type == JTokenType.Array)
                    curStr = BuildHttpGetQuery(curObj as JArray, prefix + "[" + i + "]");
                else
                    curStr = BuildHttpGetQueryValue(curObj, prefix + "[" + i + "]");
                res += aand + curStr;
                aand = "&";
            }
            return res;
        }

        /// <summary>
        /// Flattens an object by appending "[name]" to the prefix for each property. Unlike the top
        /// level, an empty nested result here is still joined with "&amp;".
        /// </summary>
        private static string BuildHttpGetQuery(JObject obj, string prefix)
        {
            // http://localhost:8080/sugarsoap/index.php?method=get_team_security_by_ids&input_type=JSON&response_type=JSON&team_security_ids[0]=c06673ef-722f-3351-63e0-4fce0e05988c

            string res = "";
            string aand = "";
            foreach(JProperty child in obj.Properties())
            {
                JToken curObj = child.Value;
                string curStr = "";
                if (curObj.Type == JTokenType.Object)
                    curStr = BuildHttpGetQuery(curObj as JObject, prefix + "[" + child.Name + "]");
                else if (curObj.Type == JTokenType.Array)
                    curStr = BuildHttpGetQuery(curObj as JArray, prefix + "[" + child.Name + "]");
                else
                    curStr = BuildHttpGetQueryValue(curObj, prefix + "[" + child.Name + "]");
                res += aand + curStr;
                aand = "&";
            }
            return res;
        }

        /// <summary>
        /// Turns a JSON object into a PHP-style form query. For example, {"a":{"b":[1,2]},"c":"x"}
        /// yields a[b][0]=1&amp;a[b][1]=2&amp;c=x, with the brackets percent-encoded by UrlEncode.
        /// </summary>
        public static string BuildHttpGetQuery(string reqestJsonString)
        {
            // http://localhost:8080/sugarsoap/index.php?method=get_team_security_by_ids&input_type=JSON&response_type=JSON&team_security_ids[0]=c06673ef-722f-3351-63e0-4fce0e05988c
            if (string.IsNullOrEmpty(reqestJsonString)) return "";
            JObject jo = JObject.Parse(reqestJsonString);

            string aand = "";
            string result = "";
            
            if (jo != null)
            foreach (JProperty child in jo.Properties())
            {
                string curStr="";
                JToken curObj = child.Value;
                
                if (curObj.Type == JTokenType.Object)
                    curStr= BuildHttpGetQuery(curObj as JObject, child.Name);
                else if (curObj.Type == JTokenType.Array)
                    curStr = BuildHttpGetQuery(curObj as JArray, child.Name);
                else
                    curStr = BuildHttpGetQueryValue(curObj, child.Name);
                // Top-level entries that flatten to nothing, such as an empty array, are skipped
                // so no stray "&" is added.
                if ((curStr??"").Length > 0)
                {
                    result += aand + curStr;
                    aand="&";
                }
            }
            return result;
        }

        public int InvokeRestInt(string method, string oauth_token, object rest_data)
        {
            return InvokeRestInt(method, oauth_token, rest_data, "POST");
        }

        /// <summary>
        /// Returns the reply parsed as an Int32, or -1 when it is not a plain integer. That
        /// includes the JSON error objects, so -1 cannot be told apart from a genuine -1 reply.
        /// </summary>
        public int InvokeRestInt(string method, string oauth_token, object rest_data, string HTTP_METHOD)
        {
            string resultString = InvokeRestString(method, oauth_token, rest_data, HTTP_METHOD);
            // Logs only the length of the reply, not its content.
            Console.WriteLine(method + " returned: " + (resultString ?? "").Length);
            int intOut;
            if (!Int32.TryParse(resultString, out intOut))
                intOut = -1;
            return intOut;
        }

        public JObject InvokeRestJson(string method, string oauth_token, object rest_data)
        {
            return InvokeRestJson(method, oauth_token, rest_data, "POST");
        }

        public JObject InvokeRestJson(string method, string oauth_token, object rest_data, string HTTP_METHOD)
        {
            string resultString = InvokeRestString(method, oauth_token, rest_data, HTTP_METHOD);
            Console.WriteLine(method + " returned: " + (resultString ?? "").Length);
            // A literal "null" reply maps to a null JObject. Any other reply must be a JSON
            // object, since JObject.Parse throws on arrays, scalars or non-JSON text. Error
            // replies parse as objects with number, description and name.
            if (resultString == "null")
                return null;
            return JObject.Parse(resultString);
        }

        #region Query Convertion

        /// <summary>
        /// Compares by reference against FilterQueryNode.EmptyQuery and returns null for it.
        /// Otherwise the single converted root is wrapped in a one-element array.
        /// </summary>
        public JToken MakeQueryArray(FilterQueryNode q)
        {
            if (q == FilterQueryNode.EmptyQuery)
                return null;

            return new JArray() { MakeQuery(q) };
        }

        /// <summary>
        /// Recursively maps a filter tree to JSON. AND/OR give {"$and": [...]} or {"$or": [...]},
        /// parentheses give a bare array, and EQUALS gives {field: value}. Each other comparison
        /// gives {field: {"$op": value}}, so name = 'x' AND city starts with 'Lo' becomes
        /// {"$and":[{"name":"x"},{"city":{"$starts":"Lo"}}]}.
        /// </summary>
        public JToken MakeQuery(FilterQueryNode q)
        {
            FilterQueryNodeBinary bq;

            switch (q.NodeType)
            {
                case FilterQueryNodeType.OR:
                case FilterQueryNodeType.AND:
                    JObject jo = new JObject();
                    JArray ja = new JArray();

                    if (q.NodeType == FilterQueryNodeType.OR)
                        jo["$or"] = ja;
                    else
                        jo["$and"] = ja;

                    // AND, OR and parentheses nodes are expected to be FilterQueryNodeMulti; with
                    // any other class the as-cast yields null.
                    foreach (FilterQueryNode curq in (q as FilterQueryNodeMulti).Nodes)
                    {
                        ja.Add(MakeQuery(curq));
                    }
                    return jo;

                case FilterQueryNodeType.QueryParentheses:
                    JArray jq = new JArray();

                    foreach (FilterQueryNode curq in (q as FilterQueryNodeMulti).Nodes)
                    {
                        jq.Add(MakeQuery(curq));
                    }
                    return jq;

                case FilterQueryNodeType.EQUALS:
                    // Binary operators are expected to be FilterQueryNodeBinary. The field name is
                    // Op1's value turned into a string, and the right side is converted
                    // recursively.
                    bq = q as FilterQueryNodeBinary;
                    JObject jeq = new JObject() {
                        {"" + bq.Op1.Value, MakeQuery(bq.Op2)}
                    };
                    return jeq;

                case FilterQueryNodeType.NOT_EQUALS:
                    bq = q as FilterQueryNodeBinary;
                    JObject jneq = new JObject() {
                        {"" + bq.Op1.Value, new JObject() {
                            {"$not_equals", MakeQuery(bq.Op2)}
                        }}
                    };
                    return jneq;

                case FilterQueryNodeType.GREATER_THAN:
                    bq = q as FilterQueryNodeBinary;
                    JObject jgt = new JObject() {
                        {"" + bq.Op1.Value, new JObject() {
                            {"$gt", MakeQuery(bq.Op2)}
                        }}
                    };
                    return jgt;

                case FilterQueryNodeType.LESS_THAN:
                    bq = q as FilterQueryNodeBinary;
                    JObject jlt = new JObject() {
                        {"" + bq.Op1.Value, new JObject() {
                            {"$lt", MakeQuery(bq.Op2)}
                        }}
                    };
                    return jlt;

                case FilterQueryNodeType.GREATER_THAN_EQUAL:
                    bq = q as FilterQueryNodeBinary;
                    JObject jgte = new JObject() {
                        {"" + bq.Op1.Value, new JObject() {
                            {"$gte", MakeQuery(bq.Op2)}
                        }}
                    };
                    return jgte;

                case FilterQueryNodeType.LESS_THAN_EQUAL:
                    bq = q as FilterQueryNodeBinary;
                    JObject jlte = new JObject() {
                        {"" + bq.Op1.Value, new JObject() {
                            {"$lte", MakeQuery(bq.Op2)}
                        }}
                    };
                    return jlte;

                case FilterQueryNodeType.IS_NULL:
                    bq = q as FilterQueryNodeBinary;
                    JObject jis_null = new JObject() {
                        {"" + bq.Op1.Value, new JObject() {
                            {"$is_null", MakeQuery(bq.Op2)}
                        }}
                    };
                    return jis_null;

                case FilterQueryNodeType.IS_NOT_NULL:
                    bq = q as FilterQueryNodeBinary;
                    JObject jis_not_null = new JObject() {
                        {"" + bq.Op1.Value, new JObject() {
                            {"$not_null", MakeQuery(bq.Op2)}
                        }}
                    };
                    return jis_not_null;

                case FilterQueryNodeType.IN:
                    bq = q as FilterQueryNodeBinary;
                    JObject jin = new JObject() {
                        {"" + bq.Op1.Value, new JObject() {
                            {"$in", MakeQuery(bq.Op2)}
                        }}
                    };
                    return jin;

                case FilterQueryNodeType.NOT_IN:
                    bq = q as FilterQueryNodeBinary;
                    JObject jnin = new JObject() {
                        {"" + bq.Op1.Value, new JObject() {
                            {"$not_in", MakeQuery(bq.Op2)}
                        }}
                    };
                    return jnin;

                case FilterQueryNodeType.CONTAINS:
                    bq = q as FilterQueryNodeBinary;
                    JObject jcontains = new JObject() {
                        {"" + bq.Op1.Value, new JObject() {
                            {"$contains", MakeQuery(bq.Op2)}
                        }}
                    };
                    return jcontains;

                case FilterQueryNodeType.STARTS_WITH:
                    bq = q as FilterQueryNodeBinary;
                    JObject js = new JObject() {
                        {"" + bq.Op1.Value, new JObject() {
                            {"$starts", MakeQuery(bq.Op2)}
                        }}
                    };
                    return js;

                case FilterQueryNodeType.ENDS_WITH:
                    bq = q as FilterQueryNodeBinary;
                    JObject je = new JObject() {
                        {"" + bq.Op1.Value, new JObject() {
                            {"$ends", MakeQuery(bq.Op2)}
                        }}
                    };
                    return je;

                // Leaf nodes become JSON values: STRING as text, NULL as a null token, DECIMAL by
                // a cast to JToken, and DATE as a nullable DateTime value.
                case FilterQueryNodeType.STRING:
                    return "" + q.Value;

                case FilterQueryNodeType.NULL:
                    return null;

                case FilterQueryNodeType.DECIMAL:
                    return (JToken)q.Value;

                case FilterQueryNodeType.DATE:
                    return (DateTime?)(q.Value as DateTime?);
            }

            // Node types not listed above convert to null.
            return null;
        }

        #endregion

    }
}
