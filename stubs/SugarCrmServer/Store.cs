// Stand-in for a SugarCRM server: users, sessions, module definitions, records, relationships and note files kept in the data folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace SugarCrmServer
{
    /// <summary>An error as the server reports it: SugarCRM's error number, name and description.</summary>
    public class SugarError : Exception
    {
        public string Number;
        public string Title;

        public SugarError(string number, string title, string description) : base(description)
        {
            Number = number;
            Title = title;
        }

        public static SugarError InvalidLogin() { return new SugarError("10", "Invalid Login", "Login attempt failed please check the username and password"); }
        public static SugarError InvalidSession() { return new SugarError("11", "Invalid Session ID", "The session ID is invalid"); }
        public static SugarError NoModule(string m) { return new SugarError("20", "Module Does Not Exist", "This module is not available on this server: " + m); }
        public static SugarError NoRecord(string id) { return new SugarError("20", "No Records", "No record with id " + id); }
        public static SugarError NoFile(string id) { return new SugarError("21", "No File", "No attachment for note " + id); }
        public static SugarError NoRelationship(string text) { return new SugarError("31", "No Relationship Support", text); }
        public static SugarError Denied(string text) { return new SugarError("40", "Access Denied", text); }
        public static SugarError BadCall(string text) { return new SugarError("1000", "Invalid Call", text); }
    }

    public class FieldDef
    {
        public string Name, Type, Label, Options, Module, Relationship;
        public bool Required;
    }

    public class ModuleDef
    {
        public string Name;
        public List<FieldDef> Fields = new List<FieldDef>();
        public List<FieldDef> Links = new List<FieldDef>();
        public bool IsPerson { get { return Fields.Any(f => f.Name == "first_name"); } }
    }

    public class User
    {
        public string Id, UserName, Password;
        public bool IsAdmin;
    }

    public class Session
    {
        public string Id;
        public User LoginUser, User;
    }

    /// <summary>A stored relationship pair, one entry of relationships.json.</summary>
    public class Relation
    {
        [JsonProperty("module1")] public string Module1;
        [JsonProperty("id1")] public string Id1;
        [JsonProperty("module2")] public string Module2;
        [JsonProperty("id2")] public string Id2;
        [JsonProperty("date_modified")] public string DateModified;
        [JsonProperty("deleted")] public int Deleted;
    }

    public class Related
    {
        public Dictionary<string, string> Record;
        public string DateModified;
        public int Deleted;
    }

    public class Store
    {
        readonly string dir;
        public readonly List<ModuleDef> Modules = new List<ModuleDef>();
        public readonly List<User> Users = new List<User>();
        readonly Dictionary<string, List<Dictionary<string, string>>> records = new Dictionary<string, List<Dictionary<string, string>>>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
        List<Relation> relations = new List<Relation>();
        static readonly RandomNumberGenerator rng = RandomNumberGenerator.Create();

        public static string Now() { return DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture); }

        public static string Md5(string s)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(s ?? "")).Select(b => b.ToString("x2")));
        }

        public static string Get(Dictionary<string, string> r, string key)
        {
            string v;
            return r != null && r.TryGetValue(key, out v) ? v : null;
        }

        static bool Eq(string a, string b) { return string.Equals(a, b, StringComparison.OrdinalIgnoreCase); }

        static Dictionary<string, string> NewRecord() { return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase); }

        public Store(string modulesFile, string dataDir)
        {
            dir = dataDir;
            LoadModules(modulesFile);
            Directory.CreateDirectory(dir);
            foreach (var d in Modules)
            {
                string file = Path.Combine(dir, d.Name + ".json");
                var list = File.Exists(file)
                    ? JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(File.ReadAllText(file)) ?? new List<Dictionary<string, string>>()
                    : new List<Dictionary<string, string>>();
                records[d.Name] = list.Select(r => new Dictionary<string, string>(r, StringComparer.OrdinalIgnoreCase)).ToList();
                // Hand-written seed records get what the server would have set on save.
                bool filled = false;
                foreach (var r in records[d.Name])
                {
                    foreach (var kv in new[] { "id", "date_entered", "date_modified", "deleted" })
                    {
                        if (!string.IsNullOrEmpty(Get(r, kv))) continue;
                        r[kv] = kv == "id" ? Guid.NewGuid().ToString() : kv == "deleted" ? "0" : Now();
                        filled = true;
                    }
                }
                if (filled) WriteModule(d);
            }
            string relFile = Path.Combine(dir, "relationships.json");
            if (File.Exists(relFile))
                relations = JsonConvert.DeserializeObject<List<Relation>>(File.ReadAllText(relFile)) ?? new List<Relation>();
            LoadUsers(Path.Combine(dir, "users.txt"));
        }

        void LoadModules(string file)
        {
            var common = new List<FieldDef>();
            foreach (string line in File.ReadAllLines(file))
            {
                if (line.Trim().Length == 0 || line.StartsWith("#")) continue;
                string[] p = line.Split('\t');
                var f = new FieldDef { Name = p[1], Type = p[2], Label = p.Length > 3 ? p[3] : p[1], Required = p.Length > 4 && p[4] == "1", Options = p.Length > 5 ? p[5] : "" };
                if (p[0] == "*") { common.Add(f); continue; }
                var d = Modules.FirstOrDefault(m => m.Name == p[0]);
                if (d == null) Modules.Add(d = new ModuleDef { Name = p[0] });
                if (f.Type == "link")
                {
                    f.Module = f.Label;
                    f.Relationship = p.Length > 4 ? p[4] : "";
                    d.Links.Add(f);
                }
                else d.Fields.Add(f);
            }
            foreach (var d in Modules)
                d.Fields.InsertRange(0, common.Where(c => !d.Fields.Any(x => x.Name == c.Name)));
        }

        /// <summary>users.txt: user_name TAB plain password TAB is_admin (1/0) [TAB first_name TAB last_name TAB email1].
        /// Each user is also a record of the Users module, with an id derived from the user name.</summary>
        void LoadUsers(string file)
        {
            if (!File.Exists(file))
            {
                Console.Error.WriteLine("no users file " + file + ": no user can log in");
                return;
            }
            var users = Module("Users");
            foreach (string line in File.ReadAllLines(file))
            {
                if (line.Trim().Length == 0 || line.StartsWith("#")) continue;
                string[] p = line.Split('\t');
                var u = new User { UserName = p[0].Trim(), Password = p.Length > 1 ? p[1] : "", IsAdmin = p.Length > 2 && (p[2].Trim() == "1" || Eq(p[2].Trim(), "true")) };
                var r = records["Users"].FirstOrDefault(x => Eq(Get(x, "user_name"), u.UserName));
                if (r == null)
                {
                    byte[] hash;
                    using (var md5 = MD5.Create()) hash = md5.ComputeHash(Encoding.UTF8.GetBytes("user:" + u.UserName.ToLowerInvariant()));
                    r = NewRecord();
                    r["id"] = new Guid(hash).ToString();
                    r["date_entered"] = Now();
                    r["deleted"] = "0";
                    r["status"] = "Active";
                    records["Users"].Add(r);
                }
                r["user_name"] = u.UserName;
                r["is_admin"] = u.IsAdmin ? "1" : "0";
                string[] extra = { "first_name", "last_name", "email1" };
                for (int i = 0; i < extra.Length; i++)
                    if (p.Length > 3 + i) r[extra[i]] = p[3 + i];
                if (string.IsNullOrEmpty(Get(r, "last_name"))) r["last_name"] = u.UserName;
                r["date_modified"] = Get(r, "date_modified") ?? Now();
                u.Id = r["id"];
                Users.Add(u);
            }
            WriteModule(users);
        }

        public Session Login(string userName, string password)
        {
            var u = Users.FirstOrDefault(x => Eq(x.UserName, userName));
            // Users here have no status, so any user in users.txt gets a session once the MD5 of
            // the password matches. SugarCRM also refuses users who are not active.
            if (u == null || !Eq(Md5(u.Password), password ?? "")) throw SugarError.InvalidLogin();
            var bytes = new byte[16];
            rng.GetBytes(bytes);
            var s = new Session { Id = string.Concat(bytes.Select(b => b.ToString("x2"))), LoginUser = u, User = u };
            sessions[s.Id] = s;
            return s;
        }

        /// <summary>
        /// Sessions are held only in this process's memory. They never time out here and are all
        /// lost when the process stops. SugarCRM's sessions expire after a period of inactivity.
        /// </summary>
        public Session GetSession(string id)
        {
            Session s;
            if (id == null || !sessions.TryGetValue(id, out s)) throw SugarError.InvalidSession();
            return s;
        }

        /// <summary>
        /// A missing or unknown session id is ignored here, while SugarCRM's logout answers with an
        /// Invalid Session ID error.
        /// </summary>
        public void Logout(string id) { sessions.Remove(id ?? ""); }

        /// <summary>Lets a session of an administrator act as another known user.</summary>
        public void Sudo(Session s, string userName)
        {
            if (!s.LoginUser.IsAdmin) throw SugarError.Denied("Only an administrator can act as another user");
            var u = Users.FirstOrDefault(x => Eq(x.UserName, userName));
            if (u == null) throw new SugarError("10", "Invalid User", "No user named " + userName);
            s.User = u;
        }

        public ModuleDef Module(string name)
        {
            var d = Modules.FirstOrDefault(m => Eq(m.Name, name));
            if (d == null) throw SugarError.NoModule(name);
            return d;
        }

        public List<Dictionary<string, string>> Records(ModuleDef d) { return records[d.Name]; }

        public Dictionary<string, string> Find(ModuleDef d, string id)
        {
            return string.IsNullOrEmpty(id) ? null : records[d.Name].FirstOrDefault(r => Get(r, "id") == id);
        }

        /// <summary>A field's stored value, or the value SugarCRM derives for it (person names, user names,
        /// parent, account and contact names).</summary>
        public string Value(ModuleDef d, Dictionary<string, string> r, string field)
        {
            field = field.Substring(field.LastIndexOf('.') + 1);
            string v = Get(r, field);
            if (!string.IsNullOrEmpty(v)) return v;
            switch (field.ToLowerInvariant())
            {
                case "name":
                case "full_name":
                    // The derived person name is only first and last name joined by a space.
                    // SugarCRM formats person names by the user's locale name format, which by
                    // default also puts the salutation in front.
                    if (d.IsPerson) return ((Get(r, "first_name") ?? "") + " " + (Get(r, "last_name") ?? "")).Trim();
                    break;
                case "assigned_user_name": return RecordName("Users", Get(r, "assigned_user_id"), "user_name") ?? v;
                case "modified_by_name": return RecordName("Users", Get(r, "modified_user_id"), "user_name") ?? v;
                case "created_by_name": return RecordName("Users", Get(r, "created_by"), "user_name") ?? v;
                case "parent_name": return RecordName(Get(r, "parent_type"), Get(r, "parent_id"), "name") ?? v;
                case "account_name":
                    if (d.Fields.Any(f => f.Name == "account_id")) return RecordName("Accounts", Get(r, "account_id"), "name") ?? v;
                    break;
                case "contact_name": return RecordName("Contacts", Get(r, "contact_id"), "name") ?? v;
            }
            return v;
        }

        string RecordName(string module, string id, string field)
        {
            var d = Modules.FirstOrDefault(m => Eq(m.Name, module));
            var r = d == null ? null : Find(d, id);
            return r == null ? null : Value(d, r, field);
        }

        /// <summary>Creates or updates a record and returns its id; the server sets the dates, creator,
        /// modifier and (on create) the assigned user.</summary>
        public string Save(Session s, ModuleDef d, List<KeyValuePair<string, string>> values)
        {
            string id = values.Where(kv => Eq(kv.Key, "id")).Select(kv => kv.Value).LastOrDefault();
            var r = Find(d, id);
            string now = Now();
            bool created = r == null;
            if (created)
            {
                r = NewRecord();
                r["id"] = string.IsNullOrEmpty(id) ? Guid.NewGuid().ToString() : id;
                r["date_entered"] = now;
                r["created_by"] = s.User.Id;
                r["assigned_user_id"] = s.User.Id;
                r["deleted"] = "0";
                records[d.Name].Add(r);
            }
            // Apart from the server-set fields, every key sent is stored, with no check against
            // the module's fields, required flags or the session user's access rights. SugarCRM
            // refuses a save the user has no right to with Access Denied, and it keeps only fields
            // defined for the module.
            string[] serverFields = { "id", "date_entered", "date_modified", "created_by", "modified_user_id", "assigned_user_name", "modified_by_name", "created_by_name" };
            // A new record sent with an empty assigned user stays assigned to the session's user.
            foreach (var kv in values)
                if (!serverFields.Contains(kv.Key.ToLowerInvariant()) && !(created && Eq(kv.Key, "assigned_user_id") && string.IsNullOrEmpty(kv.Value))) r[kv.Key.ToLowerInvariant()] = kv.Value ?? "";
            r["date_modified"] = now;
            r["modified_user_id"] = s.User.Id;
            // A contact saved with an account name (and no account id) is tied to the account of that name.
            if (d.Fields.Any(f => f.Name == "account_id") && values.Any(kv => Eq(kv.Key, "account_name")) && !values.Any(kv => Eq(kv.Key, "account_id")))
            {
                var accounts = Module("Accounts");
                var a = Records(accounts).FirstOrDefault(x => Get(x, "deleted") != "1" && Eq(Get(x, "name"), Get(r, "account_name")));
                if (a != null)
                {
                    r["account_id"] = a["id"];
                    r.Remove("account_name");
                }
            }
            WriteModule(d);
            return r["id"];
        }

        public Func<Dictionary<string, string>, bool> Predicate(ModuleDef d, string query)
        {
            var p = Query.Parse(query);
            return r => p(f => Value(d, r, f));
        }

        /// <summary>Records matching the query; deleted: 0 live only, 1 deleted only, 2 both.</summary>
        public List<Dictionary<string, string>> Select(ModuleDef d, string query, string orderBy, int deleted)
        {
            var p = Predicate(d, query);
            var list = Records(d).Where(r => (deleted == 2 || (Get(r, "deleted") == "1") == (deleted == 1)) && p(r)).ToList();
            return Sort(d, list, orderBy);
        }

        public List<Dictionary<string, string>> Sort(ModuleDef d, List<Dictionary<string, string>> list, string orderBy)
        {
            if (string.IsNullOrWhiteSpace(orderBy)) return list;
            IOrderedEnumerable<Dictionary<string, string>> o = null;
            var cmp = Comparer<string>.Create(Query.Compare);
            foreach (string part in orderBy.Split(','))
            {
                string[] bits = part.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (bits.Length == 0) continue;
                string f = bits[0];
                bool desc = bits.Length > 1 && Eq(bits[1], "desc");
                Func<Dictionary<string, string>, string> key = r => Value(d, r, f);
                o = o == null ? (desc ? list.OrderByDescending(key, cmp) : list.OrderBy(key, cmp))
                              : (desc ? o.ThenByDescending(key, cmp) : o.ThenBy(key, cmp));
            }
            return o == null ? list : o.ToList();
        }

        /// <summary>The module a link name leads to: a link of the module's definitions, or a module name.</summary>
        public ModuleDef LinkModule(ModuleDef d, string link)
        {
            var l = d.Links.FirstOrDefault(x => Eq(x.Name, link));
            return Module(l != null ? l.Module : link);
        }

        static string Key(string module) { return module.ToLowerInvariant().TrimEnd('s') + "_id"; }

        bool Same(Relation x, string m1, string id1, string m2, string id2)
        {
            return (Eq(x.Module1, m1) && x.Id1 == id1 && Eq(x.Module2, m2) && x.Id2 == id2)
                || (Eq(x.Module1, m2) && x.Id1 == id2 && Eq(x.Module2, m1) && x.Id2 == id1);
        }

        /// <summary>True when the two records are tied by a field: account_id, contact_id, ... or parent_type/parent_id.</summary>
        bool KeyLinked(ModuleDef d, Dictionary<string, string> r, ModuleDef od, Dictionary<string, string> o)
        {
            return Get(r, Key(od.Name)) == o["id"] || Get(o, Key(d.Name)) == r["id"]
                || (Eq(Get(o, "parent_type"), d.Name) && Get(o, "parent_id") == r["id"])
                || (Eq(Get(r, "parent_type"), od.Name) && Get(r, "parent_id") == o["id"]);
        }

        /// <summary>Relates or unrelates two records; false when either does not exist.</summary>
        public bool Relate(ModuleDef d1, string id1, ModuleDef d2, string id2, bool delete)
        {
            var r1 = Find(d1, id1);
            var r2 = Find(d2, id2);
            if (r1 == null || r2 == null) return false;
            var rel = relations.FirstOrDefault(x => Same(x, d1.Name, id1, d2.Name, id2));
            if (rel == null && !delete) relations.Add(rel = new Relation { Module1 = d1.Name, Id1 = id1, Module2 = d2.Name, Id2 = id2 });
            if (rel != null)
            {
                rel.Deleted = delete ? 1 : 0;
                rel.DateModified = Now();
            }
            if (delete && KeyLinked(d1, r1, d2, r2))
            {
                foreach (var pair in new[] { Tuple.Create(d1, r1, d2, r2), Tuple.Create(d2, r2, d1, r1) })
                {
                    if (Get(pair.Item2, Key(pair.Item3.Name)) == pair.Item4["id"]) pair.Item2[Key(pair.Item3.Name)] = "";
                    if (Eq(Get(pair.Item2, "parent_type"), pair.Item3.Name) && Get(pair.Item2, "parent_id") == pair.Item4["id"]) pair.Item2["parent_id"] = "";
                    pair.Item2["date_modified"] = Now();
                    WriteModule(pair.Item1);
                }
            }
            File.WriteAllText(Path.Combine(dir, "relationships.json"), JsonConvert.SerializeObject(relations, Formatting.Indented));
            return true;
        }

        /// <summary>Records of another module related to a record, by stored pairs or by key fields.</summary>
        public List<Related> GetRelated(ModuleDef d, string id, ModuleDef od, bool withDeleted)
        {
            var res = new List<Related>();
            var r = Find(d, id);
            if (r == null) return res;
            foreach (var o in Records(od))
            {
                bool recDeleted = Get(o, "deleted") == "1";
                if (recDeleted && !withDeleted) continue;
                var rel = relations.FirstOrDefault(x => Same(x, d.Name, id, od.Name, o["id"]));
                bool keyed = KeyLinked(d, r, od, o);
                if (!keyed && (rel == null || (rel.Deleted == 1 && !withDeleted))) continue;
                res.Add(new Related
                {
                    Record = o,
                    DateModified = keyed || rel == null ? Get(o, "date_modified") : rel.DateModified,
                    Deleted = recDeleted || (!keyed && rel.Deleted == 1) ? 1 : 0,
                });
            }
            return res;
        }

        string UploadPath(string noteId)
        {
            if (string.IsNullOrEmpty(noteId) || noteId != Path.GetFileName(noteId)) throw SugarError.NoFile(noteId);
            return Path.Combine(dir, "upload", noteId);
        }

        public void WriteFile(string noteId, byte[] bytes)
        {
            Directory.CreateDirectory(Path.Combine(dir, "upload"));
            File.WriteAllBytes(UploadPath(noteId), bytes);
        }

        public byte[] ReadFile(string noteId)
        {
            string p = UploadPath(noteId);
            return File.Exists(p) ? File.ReadAllBytes(p) : null;
        }

        void WriteModule(ModuleDef d)
        {
            string file = Path.Combine(dir, d.Name + ".json");
            File.WriteAllText(file + ".tmp", JsonConvert.SerializeObject(records[d.Name], Formatting.Indented));
            if (File.Exists(file)) File.Delete(file);
            File.Move(file + ".tmp", file);
        }
    }
}
