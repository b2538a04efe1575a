// Stand-in for a SugarCRM server: serves SOAP (v1, v2_1, v4_1), the FastSync REST extension and note uploads from a data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SugarCrmServer
{
    public static class Program
    {
        /// <summary>mono SugarCrmServer.exe &lt;port&gt; &lt;dataFolder&gt;: runs until killed, until stdin ends or a line "q".</summary>
        public static int Main(string[] args)
        {
            int port;
            if (args.Length < 2 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: mono SugarCrmServer.exe <port> <dataFolder>");
                return 2;
            }
            var store = new Store(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SugarCrmServer.modules.txt"), Path.GetFullPath(args[1]));
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            Console.WriteLine("listening on http://127.0.0.1:" + port + "/");
            Console.Out.Flush();
            var loop = new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext c;
                    try { c = listener.GetContext(); }
                    catch (Exception) { return; }
                    ThreadPool.QueueUserWorkItem(_ => Serve(store, c));
                }
            });
            loop.IsBackground = true;
            loop.Start();
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "q") { }
            listener.Stop();
            return 0;
        }

        static void Serve(Store store, HttpListenerContext c)
        {
            try
            {
                string path = c.Request.Url.AbsolutePath;
                byte[] body;
                int status = 200;
                string type = "text/xml; charset=utf-8";
                int upload = path.IndexOf("/upload/", StringComparison.Ordinal);
                if (c.Request.HttpMethod == "POST" && (path.EndsWith("/service/v4_1/soap.php") || path.EndsWith("/service/v2_1/soap.php") || (path.EndsWith("/soap.php") && !path.Contains("/service/"))))
                {
                    int version = path.EndsWith("/service/v4_1/soap.php") ? 4 : path.EndsWith("/service/v2_1/soap.php") ? 2 : 1;
                    body = Soap.Handle(store, version, c.Request.InputStream, out status);
                }
                else if (c.Request.HttpMethod == "POST" && path.EndsWith("/custom/service/gmsync/rest.php"))
                {
                    string form = new StreamReader(c.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    body = Encoding.UTF8.GetBytes(Rest(store, form));
                    type = "application/json; charset=utf-8";
                }
                else if (c.Request.HttpMethod == "GET" && upload >= 0)
                {
                    byte[] file;
                    try { file = store.ReadFile(Uri.UnescapeDataString(path.Substring(upload + "/upload/".Length))); }
                    catch (SugarError) { file = null; }
                    body = file ?? Encoding.UTF8.GetBytes("not found");
                    status = file == null ? 404 : 200;
                    type = file == null ? "text/plain" : "application/octet-stream";
                }
                else
                {
                    body = Encoding.UTF8.GetBytes("not found");
                    status = 404;
                    type = "text/plain";
                }
                c.Response.StatusCode = status;
                c.Response.ContentType = type;
                c.Response.ContentLength64 = body.Length;
                c.Response.OutputStream.Write(body, 0, body.Length);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                try { c.Response.StatusCode = 500; } catch (Exception) { }
            }
            finally
            {
                try { c.Response.Close(); } catch (Exception) { }
            }
        }

        /// <summary>FastSync REST: form fields method, input_type, response_type, rest_data (JSON); answers JSON.</summary>
        static string Rest(Store store, string form)
        {
            var fields = new Dictionary<string, string>();
            foreach (string pair in form.Split('&'))
            {
                int i = pair.IndexOf('=');
                if (i > 0) fields[WebUtility.UrlDecode(pair.Substring(0, i))] = WebUtility.UrlDecode(pair.Substring(i + 1));
            }
            string method, data;
            fields.TryGetValue("method", out method);
            fields.TryGetValue("rest_data", out data);
            var input = string.IsNullOrWhiteSpace(data) ? new JObject() : JToken.Parse(data);
            switch (method)
            {
                case "gmsync_version":
                    return JsonConvert.SerializeObject(new { version = "1.0" });
                case "gmsync_get_all_modified_items":
                    lock (store) return ModifiedItems(store, input).ToString(Formatting.None);
            }
            return ErrorJson(SugarError.BadCall("Method " + method + " is not answered by this server")).ToString(Formatting.None);
        }

        static JObject ErrorJson(SugarError e)
        {
            return new JObject { ["number"] = e.Number, ["name"] = e.Title, ["description"] = e.Message };
        }

        /// <summary>Per requested user and module: the records modified after "since" (echoed as updated_since_time),
        /// filtered by the module's SQL filter; deleted ones too when the module's options hold deleted=1.</summary>
        static JObject ModifiedItems(Store store, JToken input)
        {
            try { store.GetSession((string)input["session"]); }
            catch (SugarError e) { return ErrorJson(e); }
            var users = new JArray();
            foreach (var ru in (input["data"]?["users"] as JArray) ?? new JArray())
            {
                string name = (string)ru["user"];
                var u = store.Users.FirstOrDefault(x => string.Equals(x.UserName, name, StringComparison.OrdinalIgnoreCase));
                var ou = new JObject { ["user_name"] = name };
                users.Add(ou);
                if (u == null)
                {
                    ou["error"] = ErrorJson(new SugarError("10", "Invalid User", "No user named " + name));
                    continue;
                }
                ou["user_id"] = u.Id;
                var modules = new JArray();
                ou["modules"] = modules;
                foreach (var rm in (ru["modules"] as JArray) ?? new JArray())
                {
                    string since = (string)rm["since"], orderBy = (string)rm["order_by"];
                    var om = new JObject { ["module_name"] = (string)rm["name"], ["updated_since_time"] = since };
                    modules.Add(om);
                    try
                    {
                        var d = store.Module((string)rm["name"]);
                        bool withDeleted = (string)rm["options"]?["deleted"] == "1";
                        om["query_time"] = Store.Now();
                        var recs = store.Select(d, (string)rm["filter"], string.IsNullOrEmpty(orderBy) ? "date_modified" : orderBy, withDeleted ? 2 : 0)
                            .Where(r => string.IsNullOrEmpty(since) || Query.Compare(Store.Get(r, "date_modified"), since) > 0).ToList();
                        om["result_count"] = recs.Count;
                        om["entries"] = new JArray(recs.Select(r => new JObject
                        {
                            ["id"] = r["id"],
                            ["date_modified"] = Store.Get(r, "date_modified"),
                            ["name"] = store.Value(d, r, "name"),
                            ["deleted"] = Store.Get(r, "deleted") == "1" ? 1 : 0,
                        }));
                    }
                    catch (SugarError e) { om["error"] = ErrorJson(e); }
                }
            }
            return new JObject { ["users"] = users };
        }
    }
}
