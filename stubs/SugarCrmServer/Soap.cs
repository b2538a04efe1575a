// Stand-in for a SugarCRM server: the SOAP 1.1 RPC/encoded methods of soap.php (v1), service/v2_1/soap.php and service/v4_1/soap.php.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace SugarCrmServer
{
    /// <summary>An encoded struct: its WSDL type name and its fields in order.</summary>
    class S
    {
        public string Type;
        public List<KeyValuePair<string, object>> Fields = new List<KeyValuePair<string, object>>();

        public S(string type, params object[] pairs)
        {
            Type = type;
            for (int i = 0; i < pairs.Length; i += 2) Fields.Add(new KeyValuePair<string, object>((string)pairs[i], pairs[i + 1]));
        }
    }

    /// <summary>An encoded array: the qualified item type (e.g. tns:name_value, xsd:string) and the items.</summary>
    class A
    {
        public string ItemType;
        public List<object> Items;

        public A(string itemType, IEnumerable<object> items)
        {
            ItemType = itemType;
            Items = items.ToList();
        }
    }

    public class Soap
    {
        const string EnvNs = "http://schemas.xmlsoap.org/soap/envelope/";
        const string EncNs = "http://schemas.xmlsoap.org/soap/encoding/";
        const string XsiNs = "http://www.w3.org/2001/XMLSchema-instance";
        const string XsdNs = "http://www.w3.org/2001/XMLSchema";
        const string TnsNs = "http://www.sugarcrm.com/sugarcrm";
        /// <summary>
        /// A real server reports the version and edition it has installed; here get_server_version,
        /// get_sugar_flavor and get_server_info always answer with these two constants.
        /// </summary>
        public const string ServerVersion = "6.5.26";
        public const string Flavor = "CE";
        static readonly object NoReturn = new object();

        /// <summary>Result type of each v1 method whose result carries an error_value field.</summary>
        static readonly Dictionary<string, string> v1ErrorResults = new Dictionary<string, string>
        {
            { "logout", "error_value" }, { "sudo_user", "error_value" }, { "set_relationship", "error_value" }, { "relate_note_to_module", "error_value" },
            { "get_entry_list", "get_entry_list_result" }, { "get_entry", "get_entry_result" }, { "get_entries", "get_entry_result" },
            { "get_related_notes", "get_entry_result" }, { "get_entries_count", "get_entries_count_result" },
            { "set_entry", "set_entry_result" }, { "set_note_attachment", "set_entry_result" }, { "set_entries", "set_entries_result" },
            { "set_relationships", "set_relationship_list_result" }, { "get_relationships", "get_relationships_result" },
            { "get_note_attachment", "return_note_attachment" }, { "get_module_fields", "module_fields" }, { "get_available_modules", "module_list" },
        };

        readonly Store store;
        readonly int version;
        XmlElement call;
        readonly Dictionary<string, XmlElement> refs = new Dictionary<string, XmlElement>();

        Soap(Store store, int version)
        {
            this.store = store;
            this.version = version;
        }

        /// <summary>Answers one request; version is 1 (soap.php), 2 (v2_1) or 4 (v4_1). Faults come with status 500.</summary>
        public static byte[] Handle(Store store, int version, Stream input, out int status)
        {
            var soap = new Soap(store, version);
            string method = "";
            object result;
            try
            {
                var doc = new XmlDocument();
                doc.Load(input);
                foreach (XmlElement e in doc.SelectNodes("//*[@id]")) soap.refs[e.GetAttribute("id")] = e;
                var body = doc.DocumentElement.ChildNodes.OfType<XmlElement>().First(e => e.LocalName == "Body");
                soap.call = body.ChildNodes.OfType<XmlElement>().First();
                method = soap.call.LocalName;
                lock (store) result = version == 1 ? soap.CallV1(method) : soap.CallV2(method);
            }
            catch (SugarError e) { result = e; }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                result = new SugarError("1000", "Server Error", e.Message);
            }
            status = result is SugarError ? 500 : 200;
            return soap.Write(method, result);
        }

        byte[] Write(string method, object result)
        {
            var ms = new MemoryStream();
            using (var w = XmlWriter.Create(ms, new XmlWriterSettings { Encoding = new UTF8Encoding(false), CheckCharacters = false }))
            {
                w.WriteStartDocument();
                w.WriteStartElement("SOAP-ENV", "Envelope", EnvNs);
                w.WriteAttributeString("SOAP-ENV", "encodingStyle", EnvNs, EncNs);
                w.WriteAttributeString("xmlns", "xsd", null, XsdNs);
                w.WriteAttributeString("xmlns", "xsi", null, XsiNs);
                w.WriteAttributeString("xmlns", "SOAP-ENC", null, EncNs);
                w.WriteAttributeString("xmlns", "tns", null, TnsNs);
                w.WriteStartElement("SOAP-ENV", "Body", EnvNs);
                var error = result as SugarError;
                if (error != null)
                {
                    w.WriteStartElement("SOAP-ENV", "Fault", EnvNs);
                    Write(w, "faultcode", error.Number);
                    Write(w, "faultstring", error.Title);
                    Write(w, "detail", error.Message);
                    w.WriteEndElement();
                }
                else
                {
                    w.WriteStartElement("ns1", method + "Response", TnsNs);
                    if (result != NoReturn) Write(w, "return", result);
                    w.WriteEndElement();
                }
                w.WriteEndElement();
                w.WriteEndElement();
            }
            return ms.ToArray();
        }

        static void Write(XmlWriter w, string name, object v)
        {
            w.WriteStartElement(name);
            if (v is S)
            {
                var s = (S)v;
                w.WriteAttributeString("xsi", "type", XsiNs, "tns:" + s.Type);
                foreach (var f in s.Fields) Write(w, f.Key, f.Value);
            }
            else if (v is A)
            {
                var a = (A)v;
                w.WriteAttributeString("xsi", "type", XsiNs, "SOAP-ENC:Array");
                w.WriteAttributeString("SOAP-ENC", "arrayType", EncNs, a.ItemType + "[" + a.Items.Count + "]");
                foreach (var item in a.Items) Write(w, "item", item);
            }
            else if (v is int)
            {
                w.WriteAttributeString("xsi", "type", XsiNs, "xsd:int");
                w.WriteString(((int)v).ToString(CultureInfo.InvariantCulture));
            }
            else if (v is bool)
            {
                w.WriteAttributeString("xsi", "type", XsiNs, "xsd:boolean");
                w.WriteString((bool)v ? "true" : "false");
            }
            else
            {
                w.WriteAttributeString("xsi", "type", XsiNs, "xsd:string");
                w.WriteString((string)v ?? "");
            }
            w.WriteEndElement();
        }

        // ---- reading the request: parameters by local name, href references resolved ----

        XmlElement Resolve(XmlElement e)
        {
            if (e == null) return null;
            string href = e.GetAttribute("href");
            XmlElement target;
            if (href.StartsWith("#")) return refs.TryGetValue(href.Substring(1), out target) ? target : null;
            return e;
        }

        XmlElement Child(XmlElement parent, string name)
        {
            return parent == null ? null : Resolve(parent.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName == name));
        }

        static string Str(XmlElement e)
        {
            if (e == null) return null;
            string nil = e.GetAttribute("nil", XsiNs);
            return nil == "true" || nil == "1" ? null : e.InnerText;
        }

        List<XmlElement> Items(XmlElement array)
        {
            return array == null ? new List<XmlElement>() : array.ChildNodes.OfType<XmlElement>().Select(Resolve).Where(e => e != null).ToList();
        }

        List<string> Strings(XmlElement array) { return Items(array).Select(Str).ToList(); }

        List<KeyValuePair<string, string>> NameValues(XmlElement array)
        {
            return Items(array).Select(i => new KeyValuePair<string, string>(Str(Child(i, "name")), Str(Child(i, "value")) ?? ""))
                .Where(kv => !string.IsNullOrEmpty(kv.Key)).ToList();
        }

        /// <summary>link_name_to_fields_array: link names with the fields wanted from the linked records.</summary>
        List<KeyValuePair<string, List<string>>> LinkFields(XmlElement array)
        {
            return Items(array).Select(i => new KeyValuePair<string, List<string>>(Str(Child(i, "name")), Strings(Child(i, "value"))))
                .Where(kv => !string.IsNullOrEmpty(kv.Key)).ToList();
        }

        XmlElement Arg(string name) { return Child(call, name); }
        string Text(string name) { return Str(Arg(name)); }

        int Int(string name)
        {
            int v;
            return int.TryParse(Text(name), out v) ? v : Text(name) == "true" ? 1 : 0;
        }

        Session Session() { return store.GetSession(Text("session")); }

        Session TrySession()
        {
            try { return Session(); }
            catch (SugarError) { return null; }
        }

        ModuleDef Mod() { return store.Module(Text("module_name")); }

        // ---- building results ----

        static KeyValuePair<string, string> KV(string name, string value) { return new KeyValuePair<string, string>(name, value); }
        static S NV(string name, string value) { return new S("name_value", "name", name, "value", value ?? ""); }
        static A NVs(IEnumerable<KeyValuePair<string, string>> list) { return new A("tns:name_value", list.Select(kv => (object)NV(kv.Key, kv.Value))); }
        static A Strs(IEnumerable<string> list) { return new A("xsd:string", list); }
        static S Ok() { return new S("error_value", "number", "0", "name", "No Error", "description", "No Error"); }
        static S Err(SugarError e) { return new S("error_value", "number", e.Number, "name", e.Title, "description", e.Message); }

        List<KeyValuePair<string, string>> View(ModuleDef d, Dictionary<string, string> r, List<string> fields)
        {
            var names = fields != null && fields.Count > 0 ? fields
                : d.Fields.Select(f => f.Name).Concat(r.Keys).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            return names.Select(n => KV(n, store.Value(d, r, n) ?? "")).ToList();
        }

        S Entry(ModuleDef d, Dictionary<string, string> r, List<string> fields)
        {
            return new S("entry_value", "id", r["id"], "module_name", d.Name, "name_value_list", NVs(View(d, r, fields)));
        }

        /// <summary>What the server answers for an id that does not exist or is deleted.</summary>
        static S Missing(ModuleDef d, string id)
        {
            return new S("entry_value", "id", id ?? "", "module_name", d.Name, "name_value_list",
                NVs(new[] { KV("warning", "Access to this object is denied since it has been deleted or does not exist"), KV("deleted", "1") }));
        }

        A Entries(ModuleDef d, IEnumerable<Dictionary<string, string>> recs, List<string> fields)
        {
            return new A("tns:entry_value", recs.Select(r => (object)Entry(d, r, fields)));
        }

        Dictionary<string, string> Live(ModuleDef d, string id)
        {
            var r = store.Find(d, id);
            return r == null || Store.Get(r, "deleted") == "1" ? null : r;
        }

        S FieldDefinition(FieldDef f)
        {
            var options = new A("tns:name_value", (f.Options ?? "").Split('|').Where(o => o.Length > 0).Select(o =>
            {
                int i = o.IndexOf('=');
                return (object)NV(i < 0 ? o : o.Substring(0, i), i < 0 ? o : o.Substring(i + 1));
            }));
            if (version == 4)
                return new S("field", "name", f.Name, "type", f.Type, "group", "", "label", f.Label, "required", f.Required ? 1 : 0, "options", options, "default_value", "");
            return new S("field", "name", f.Name, "type", f.Type, "label", f.Label, "required", f.Required ? 1 : 0, "options", options, "default_value", "");
        }

        A FieldList(ModuleDef d, List<string> only)
        {
            return new A("tns:field", d.Fields.Where(f => only == null || only.Count == 0 || only.Contains(f.Name, StringComparer.OrdinalIgnoreCase))
                .Select(f => (object)FieldDefinition(f)));
        }

        /// <summary>relationship_list of v2_1/v4_1: per record, the linked records with the wanted fields.</summary>
        A RelationshipList(ModuleDef d, List<Dictionary<string, string>> recs, List<KeyValuePair<string, List<string>>> links)
        {
            if (links.Count == 0) return new A("tns:link_list2", new object[0]);
            return new A("tns:link_list2", recs.Select(r => (object)new S("link_list2", "link_list", new A("tns:link_name_value", links.Select(l =>
            {
                var od = store.LinkModule(d, l.Key);
                var related = r == null ? new List<Related>() : store.GetRelated(d, r["id"], od, false);
                return (object)new S("link_name_value", "name", l.Key, "records",
                    new A("tns:link_value2", related.Select(x => (object)new S("link_value2", "link_value", NVs(View(od, x.Record, l.Value))))));
            })))));
        }

        /// <summary>One page of get_entry_list: max_results above 0 is the page size, -99 means all, else 20.</summary>
        List<Dictionary<string, string>> Page(ModuleDef d, int offset, out int total)
        {
            var all = store.Select(d, Text("query"), Text("order_by"), Int("deleted") == 1 ? 1 : 0);
            total = all.Count;
            int max = Int("max_results");
            return all.Skip(Math.Max(offset, 0)).Take(max > 0 ? max : max == -99 ? int.MaxValue : 20).ToList();
        }

        int Count(ModuleDef d) { return store.Select(d, Text("query"), null, Int("deleted") == 1 ? 1 : 0).Count; }

        List<Dictionary<string, string>> ByIds(ModuleDef d, string method)
        {
            var ids = method == "get_entry" ? new List<string> { Text("id") } : Strings(Arg("ids"));
            return ids.Select(id => Live(d, id) ?? new Dictionary<string, string> { { "id", id }, { "#missing", "" } }).ToList();
        }

        A EntriesOrMissing(ModuleDef d, List<Dictionary<string, string>> recs, List<string> fields)
        {
            return new A("tns:entry_value", recs.Select(r => (object)(r.ContainsKey("#missing") ? Missing(d, r["id"]) : Entry(d, r, fields))));
        }

        void AddParent(List<KeyValuePair<string, string>> values, string module, string id)
        {
            var d = store.Module(module);
            if (store.Find(d, id) == null) throw SugarError.NoRecord(id);
            values.Add(KV("parent_type", d.Name));
            values.Add(KV("parent_id", id));
            if (d.Name == "Contacts") values.Add(KV("contact_id", id));
        }

        /// <summary>Stores a note's file (base64 in the request) in the data folder; creates the note when it has no id.</summary>
        string SaveNote(Session s, XmlElement note)
        {
            var notes = store.Module("Notes");
            string id = Str(Child(note, "id")), filename = Str(Child(note, "filename")) ?? "";
            var values = new List<KeyValuePair<string, string>> { KV("filename", filename) };
            if (!string.IsNullOrEmpty(id))
            {
                if (store.Find(notes, id) == null) throw SugarError.NoRecord(id);
                values.Add(KV("id", id));
            }
            else values.Add(KV("name", filename));
            string relModule = Str(Child(note, "related_module_name")), relId = Str(Child(note, "related_module_id"));
            if (!string.IsNullOrEmpty(relModule) && !string.IsNullOrEmpty(relId)) AddParent(values, relModule, relId);
            id = store.Save(s, notes, values);
            store.WriteFile(id, Convert.FromBase64String(Str(Child(note, "file")) ?? ""));
            return id;
        }

        S NoteAttachment(string id)
        {
            var notes = store.Module("Notes");
            var r = Live(notes, id);
            if (r == null) throw SugarError.NoRecord(id);
            byte[] bytes = store.ReadFile(id) ?? new byte[0];
            string file = Convert.ToBase64String(bytes);
            if (version == 1) return new S("note_attachment", "id", id, "filename", Store.Get(r, "filename") ?? "", "file", file);
            return new S("new_note_attachment", "id", id, "filename", Store.Get(r, "filename") ?? "", "file", file,
                "related_module_id", Store.Get(r, "parent_id") ?? "", "related_module_name", Store.Get(r, "parent_type") ?? "");
        }

        bool RelateV1(XmlElement v)
        {
            try
            {
                var d1 = store.Module(Str(Child(v, "module1")));
                var d2 = store.Module(Str(Child(v, "module2")));
                return store.Relate(d1, Str(Child(v, "module1_id")), d2, Str(Child(v, "module2_id")), false);
            }
            catch (SugarError) { return false; }
        }

        /// <summary>v2_1/v4_1 set_relationship(s): counts into created, failed, deleted.</summary>
        void RelateV2(ModuleDef d, string id, string link, List<string> relatedIds, bool delete, int[] counts)
        {
            ModuleDef od;
            try { od = store.LinkModule(d, link); }
            catch (SugarError) { counts[1] += relatedIds.Count; return; }
            foreach (string rid in relatedIds)
                counts[store.Relate(d, id, od, rid, delete) ? (delete ? 2 : 0) : 1]++;
        }

        // ---- soap.php ----

        object CallV1(string m)
        {
            try { return V1(m); }
            catch (SugarError e)
            {
                string type;
                if (!v1ErrorResults.TryGetValue(m, out type)) throw;
                return type == "error_value" ? Err(e) : new S(type, "error", Err(e));
            }
        }

        object V1(string m)
        {
            switch (m)
            {
                case "login":
                    try
                    {
                        var ua = Arg("user_auth");
                        return new S("set_entry_result", "id", store.Login(Str(Child(ua, "user_name")), Str(Child(ua, "password"))).Id, "error", Ok());
                    }
                    catch (SugarError e) { return new S("set_entry_result", "id", "-1", "error", Err(e)); }
                case "logout":
                    Session();
                    store.Logout(Text("session"));
                    return Ok();
                case "is_user_admin": { var s = TrySession(); return s != null && s.User.IsAdmin ? 1 : 0; }
                case "get_user_id": { var s = TrySession(); return s == null ? "-1" : s.User.Id; }
                case "seamless_login": return TrySession() != null ? 1 : 0;
                case "get_server_version": return ServerVersion;
                case "get_sugar_flavor": return Flavor;
                case "get_server_time": return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                case "get_gmt_time": return Store.Now();
                case "sudo_user":
                    store.Sudo(Session(), Text("user_name"));
                    return Ok();
                case "get_entry_list":
                {
                    Session();
                    var d = Mod();
                    var fields = Strings(Arg("select_fields"));
                    int offset = Int("offset"), total;
                    var page = Page(d, offset, out total);
                    return new S("get_entry_list_result", "result_count", page.Count, "next_offset", offset + page.Count,
                        "field_list", FieldList(d, fields), "entry_list", Entries(d, page, fields), "error", Ok());
                }
                case "get_entry":
                case "get_entries":
                {
                    Session();
                    var d = Mod();
                    var fields = Strings(Arg("select_fields"));
                    return new S("get_entry_result", "field_list", FieldList(d, fields), "entry_list", EntriesOrMissing(d, ByIds(d, m), fields), "error", Ok());
                }
                case "get_entries_count":
                    Session();
                    return new S("get_entries_count_result", "result_count", Count(Mod()), "error", Ok());
                case "set_entry":
                    return new S("set_entry_result", "id", store.Save(Session(), Mod(), NameValues(Arg("name_value_list"))), "error", Ok());
                case "set_entries":
                {
                    var s = Session();
                    var d = Mod();
                    return new S("set_entries_result", "ids", Strs(Items(Arg("name_value_lists")).Select(l => store.Save(s, d, NameValues(l))).ToList()), "error", Ok());
                }
                case "set_relationship":
                    Session();
                    if (!RelateV1(Arg("set_relationship_value"))) throw SugarError.NoRelationship("The records could not be related");
                    return Ok();
                case "set_relationships":
                {
                    Session();
                    int created = 0, failed = 0;
                    foreach (var v in Items(Arg("set_relationship_list")))
                        if (RelateV1(v)) created++; else failed++;
                    return new S("set_relationship_list_result", "created", created, "failed", failed, "error", Ok());
                }
                case "get_relationships":
                {
                    Session();
                    var d = Mod();
                    var od = store.Module(Text("related_module"));
                    var p = store.Predicate(od, Text("related_module_query"));
                    var ids = store.GetRelated(d, Text("module_id"), od, Int("deleted") == 1).Where(x => p(x.Record))
                        .Select(x => (object)new S("id_mod", "id", x.Record["id"], "date_modified", x.DateModified ?? "", "deleted", x.Deleted));
                    return new S("get_relationships_result", "ids", new A("tns:id_mod", ids), "error", Ok());
                }
                case "set_note_attachment":
                    return new S("set_entry_result", "id", SaveNote(Session(), Arg("note")), "error", Ok());
                case "get_note_attachment":
                    Session();
                    return new S("return_note_attachment", "note_attachment", NoteAttachment(Text("id")), "error", Ok());
                case "relate_note_to_module":
                {
                    var s = Session();
                    var notes = store.Module("Notes");
                    if (Live(notes, Text("note_id")) == null) throw SugarError.NoRecord(Text("note_id"));
                    var values = new List<KeyValuePair<string, string>> { KV("id", Text("note_id")) };
                    AddParent(values, Text("module_name"), Text("module_id"));
                    store.Save(s, notes, values);
                    return Ok();
                }
                case "get_related_notes":
                {
                    Session();
                    var d = Mod();
                    var notes = store.Module("Notes");
                    var fields = Strings(Arg("select_fields"));
                    var related = store.GetRelated(d, Text("module_id"), notes, false).Select(x => x.Record);
                    return new S("get_entry_result", "field_list", FieldList(notes, fields), "entry_list", Entries(notes, related, fields), "error", Ok());
                }
                case "get_module_fields":
                {
                    Session();
                    var d = Mod();
                    return new S("module_fields", "module_name", d.Name, "module_fields", FieldList(d, null), "error", Ok());
                }
                case "get_available_modules":
                    Session();
                    return new S("module_list", "modules", Strs(store.Modules.Select(x => x.Name)), "error", Ok());
            }
            throw SugarError.BadCall("Method " + m + " is not answered by this server");
        }

        // ---- service/v2_1/soap.php and service/v4_1/soap.php ----

        object CallV2(string m)
        {
            switch (m)
            {
                case "login":
                {
                    var ua = Arg("user_auth");
                    var s = store.Login(Str(Child(ua, "user_name")), Str(Child(ua, "password")));
                    // Every user gets the same language, currency, team and date, time and number
                    // formats here; a real server takes them from that user's own preferences.
                    return new S("entry_value", "id", s.Id, "module_name", "Users", "name_value_list", NVs(new[]
                    {
                        KV("user_id", s.User.Id), KV("user_name", s.User.UserName), KV("user_language", "en_us"),
                        KV("user_currency_id", "-99"), KV("user_currency_name", "US Dollars"), KV("user_is_admin", s.User.IsAdmin ? "1" : "0"),
                        KV("user_default_team_id", ""), KV("user_default_dateformat", "Y-m-d"), KV("user_default_timeformat", "H:i"),
                        KV("user_number_seperator", ","), KV("user_decimal_seperator", "."),
                    }));
                }
                case "logout":
                    Session();
                    store.Logout(Text("session"));
                    return NoReturn;
                case "get_user_id": return Session().User.Id;
                case "seamless_login": return TrySession() != null ? 1 : 0;
                case "get_server_info": return new S("get_server_info_result", "flavor", Flavor, "version", ServerVersion, "gmt_time", Store.Now());
                case "get_entry_list":
                {
                    Session();
                    var d = Mod();
                    var fields = Strings(Arg("select_fields"));
                    int offset = Int("offset"), total;
                    var page = Page(d, offset, out total);
                    var pairs = new List<object> { "result_count", page.Count };
                    if (version == 4) pairs.AddRange(new object[] { "total_count", total });
                    pairs.AddRange(new object[] { "next_offset", offset + page.Count, "entry_list", Entries(d, page, fields),
                        "relationship_list", RelationshipList(d, page, LinkFields(Arg("link_name_to_fields_array"))) });
                    return new S("get_entry_list_result_version2", pairs.ToArray());
                }
                case "get_entry":
                case "get_entries":
                {
                    Session();
                    var d = Mod();
                    var fields = Strings(Arg("select_fields"));
                    var recs = ByIds(d, m);
                    return new S("get_entry_result_version2", "entry_list", EntriesOrMissing(d, recs, fields),
                        "relationship_list", RelationshipList(d, recs.Select(r => r.ContainsKey("#missing") ? null : r).ToList(), LinkFields(Arg("link_name_to_fields_array"))));
                }
                case "get_entries_count":
                    Session();
                    return new S("get_entries_count_result", "result_count", Count(Mod()));
                case "set_entry":
                    return new S("new_set_entry_result", "id", store.Save(Session(), Mod(), NameValues(Arg("name_value_list"))));
                case "set_entries":
                {
                    var s = Session();
                    var d = Mod();
                    return new S("new_set_entries_result", "ids", Strs(Items(Arg("name_value_lists")).Select(l => store.Save(s, d, NameValues(l))).ToList()));
                }
                case "set_relationship":
                {
                    Session();
                    var counts = new int[3];
                    RelateV2(Mod(), Text("module_id"), Text("link_field_name"), Strings(Arg("related_ids")), Int("delete") == 1, counts);
                    return new S("new_set_relationship_list_result", "created", counts[0], "failed", counts[1], "deleted", counts[2]);
                }
                case "set_relationships":
                {
                    Session();
                    var counts = new int[3];
                    var modules = Strings(Arg("module_names"));
                    var ids = Strings(Arg("module_ids"));
                    var links = Strings(Arg("link_field_names"));
                    var related = Items(Arg("related_ids")).Select(Strings).ToList();
                    var deletes = Strings(Arg("delete_array"));
                    for (int i = 0; i < modules.Count; i++)
                    {
                        var rel = i < related.Count ? related[i] : new List<string>();
                        ModuleDef d;
                        try { d = store.Module(modules[i]); }
                        catch (SugarError) { counts[1] += rel.Count; continue; }
                        RelateV2(d, i < ids.Count ? ids[i] : null, i < links.Count ? links[i] : "", rel, i < deletes.Count && deletes[i] == "1", counts);
                    }
                    return new S("new_set_relationship_list_result", "created", counts[0], "failed", counts[1], "deleted", counts[2]);
                }
                case "get_relationships":
                {
                    Session();
                    var d = Mod();
                    var od = store.LinkModule(d, Text("link_field_name"));
                    var p = store.Predicate(od, Text("related_module_query"));
                    var recs = store.GetRelated(d, Text("module_id"), od, Int("deleted") == 1).Select(x => x.Record).Where(p).ToList();
                    recs = store.Sort(od, recs, Text("order_by"));
                    int offset = Int("offset"), limit = Int("limit");
                    recs = recs.Skip(Math.Max(offset, 0)).Take(limit > 0 ? limit : int.MaxValue).ToList();
                    var fields = Strings(Arg("related_fields"));
                    return new S("get_entry_result_version2", "entry_list", Entries(od, recs, fields),
                        "relationship_list", RelationshipList(od, recs, LinkFields(Arg("related_module_link_name_to_fields_array"))));
                }
                case "set_note_attachment":
                    return new S("new_set_entry_result", "id", SaveNote(Session(), Arg("note")));
                case "get_note_attachment":
                    Session();
                    return new S("new_return_note_attachment", "note_attachment", NoteAttachment(Text("id")));
                case "get_module_fields":
                {
                    Session();
                    var d = Mod();
                    var only = Strings(Arg("fields"));
                    var links = new A("tns:link_field", d.Links.Where(l => only.Count == 0 || only.Contains(l.Name, StringComparer.OrdinalIgnoreCase))
                        .Select(l => (object)new S("link_field", "name", l.Name, "type", "link", "relationship", l.Relationship ?? "", "module", l.Module, "bean_name", l.Module.TrimEnd('s'))));
                    if (version == 4)
                        return new S("new_module_fields", "module_name", d.Name, "table_name", d.Name.ToLowerInvariant(), "module_fields", FieldList(d, only), "link_fields", links);
                    return new S("new_module_fields", "module_name", d.Name, "module_fields", FieldList(d, only), "link_fields", links);
                }
                case "get_available_modules":
                {
                    Session();
                    if (version != 4) return new S("module_list", "modules", Strs(store.Modules.Select(x => x.Name)));
                    string[] actions = { "edit", "delete", "list", "view", "import", "export" };
                    // Every module is listed with favorites off and every action allowed, whoever
                    // calls, whereas a real server reports the calling user's access rights.
                    return new S("module_list", "modules", new A("tns:module_list_entry", store.Modules.Select(x => (object)new S("module_list_entry",
                        "module_key", x.Name, "module_label", x.Name, "favorite_enabled", false,
                        "acls", new A("tns:acl_list_entry", actions.Select(a => (object)new S("acl_list_entry", "action", a, "access", "true")))))));
                }
            }
            throw SugarError.BadCall("Method " + m + " is not answered by this server");
        }
    }
}
