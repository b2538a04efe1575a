// Replacement for the EWS Managed API backed by a local mailbox store (the Exchange server's stand-in): the store on disk.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>
    /// A store folder: users.txt (one "smtp TAB password [TAB display name]" line per user) and one
    /// folder per mailbox under mailboxes/, holding folders/ID.xml, items/FOLDERID/ID.xml and events.log.
    /// </summary>
    internal sealed class Store
    {
        public const string ServerVersion = "15.1.2507.6";

        static readonly WellKnownFolderName[] RootChildren = {
            WellKnownFolderName.MsgFolderRoot, WellKnownFolderName.PublicFoldersRoot, WellKnownFolderName.RecoverableItemsRoot
        };
        static readonly WellKnownFolderName[] MsgFolderRootChildren = {
            WellKnownFolderName.Inbox, WellKnownFolderName.Drafts, WellKnownFolderName.SentItems, WellKnownFolderName.DeletedItems,
            WellKnownFolderName.Outbox, WellKnownFolderName.JunkEmail, WellKnownFolderName.Calendar, WellKnownFolderName.Contacts,
            WellKnownFolderName.Tasks, WellKnownFolderName.Notes, WellKnownFolderName.Journal
        };
        static readonly WellKnownFolderName[] RecoverableChildren = {
            WellKnownFolderName.RecoverableItemsDeletions, WellKnownFolderName.RecoverableItemsVersions, WellKnownFolderName.RecoverableItemsPurges
        };

        static Store()
        {
            // The schemas register their property names, which the decoder looks up.
            foreach (var t in new[] { typeof(FolderSchema), typeof(ItemSchema), typeof(EmailMessageSchema), typeof(ContactSchema), typeof(AppointmentSchema), typeof(TaskSchema) })
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(t.TypeHandle);
        }

        Store(string root) { Root = root; }

        public string Root { get; private set; }
        public string Url { get { return new Uri(Root).AbsoluteUri; } }

        /// <summary>Opens the store at a file: URL or folder path; it must hold a users.txt.</summary>
        public static Store Open(Uri url)
        {
            if (url == null) throw new ServiceLocalException("The Url property on the ExchangeService object must be set.");
            string path = url.IsFile ? url.LocalPath : null;
            if (path == null || !File.Exists(Path.Combine(path, "users.txt")))
                throw new ServiceRequestException("The request failed. No mailbox store (a folder with users.txt) at " + url);
            return new Store(Path.GetFullPath(path));
        }

        /// <summary>The store that autodiscover answers from: the EWS_STORE environment variable, or ews-store beside this assembly.</summary>
        public static Store OpenDefault()
        {
            string setting = Environment.GetEnvironmentVariable("EWS_STORE");
            if (string.IsNullOrEmpty(setting))
                setting = Path.Combine(Path.GetDirectoryName(typeof(Store).Assembly.Location), "ews-store");
            Uri uri;
            if (!Uri.TryCreate(setting, UriKind.Absolute, out uri)) uri = new Uri(Path.GetFullPath(setting));
            return Open(uri);
        }

        public List<StoreUser> Users
        {
            get
            {
                var users = new List<StoreUser>();
                foreach (var line in File.ReadAllLines(Path.Combine(Root, "users.txt")))
                {
                    if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#")) continue;
                    var parts = line.Split('\t');
                    users.Add(new StoreUser
                    {
                        Smtp = parts[0].Trim(),
                        Password = parts.Length > 1 ? parts[1] : "",
                        DisplayName = parts.Length > 2 && parts[2].Trim().Length > 0 ? parts[2].Trim() : parts[0].Trim().Split('@')[0]
                    });
                }
                return users;
            }
        }

        public StoreUser FindUser(string smtp)
        {
            return Users.FirstOrDefault(u => string.Equals(u.Smtp, (smtp ?? "").Trim(), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Checks a user name (smtp, name with domain, or local part) and password against users.txt.</summary>
        public StoreUser Authenticate(string user, string password, string domain)
        {
            user = (user ?? "").Trim();
            if (user.Contains("\\")) { domain = user.Substring(0, user.IndexOf('\\')); user = user.Substring(user.IndexOf('\\') + 1); }
            foreach (var u in Users)
            {
                string local = u.Smtp.Split('@')[0];
                bool nameMatches = string.Equals(u.Smtp, user, StringComparison.OrdinalIgnoreCase)
                    || (!string.IsNullOrEmpty(domain) && string.Equals(u.Smtp, user + "@" + domain, StringComparison.OrdinalIgnoreCase))
                    || (!user.Contains("@") && string.Equals(local, user, StringComparison.OrdinalIgnoreCase));
                if (nameMatches && u.Password == (password ?? "")) return u;
            }
            throw new ServiceRequestException("The request failed. The remote server returned an error: (401) Unauthorized.");
        }

        public StoreMailbox Mailbox(string smtp)
        {
            var user = FindUser(smtp);
            if (user == null)
                throw new ServiceResponseException(ServiceError.ErrorNonExistentMailbox, "The SMTP address has no mailbox associated with it: " + smtp);
            var box = new StoreMailbox(this, user, Path.Combine(Root, "mailboxes", user.Smtp.ToLowerInvariant()));
            box.EnsureCreated();
            return box;
        }

        internal static void EnsureTree(StoreMailbox box)
        {
            string root = box.CreateWellKnown(WellKnownFolderName.Root, null, null, "IPF.Note");
            foreach (var wk in RootChildren)
            {
                string id = box.CreateWellKnown(wk, root, wk == WellKnownFolderName.MsgFolderRoot ? "Top of Information Store" : DefaultName(wk), "IPF.Note");
                if (wk == WellKnownFolderName.MsgFolderRoot)
                    foreach (var c in MsgFolderRootChildren) box.CreateWellKnown(c, id, DefaultName(c), DefaultClass(c));
                if (wk == WellKnownFolderName.RecoverableItemsRoot)
                    foreach (var c in RecoverableChildren) box.CreateWellKnown(c, id, DefaultName(c), "IPF.Note");
            }
        }

        static string DefaultName(WellKnownFolderName wk)
        {
            switch (wk)
            {
                case WellKnownFolderName.SentItems: return "Sent Items";
                case WellKnownFolderName.DeletedItems: return "Deleted Items";
                case WellKnownFolderName.JunkEmail: return "Junk Email";
                case WellKnownFolderName.PublicFoldersRoot: return "Public Folders";
                default: return wk.ToString();
            }
        }

        internal static string DefaultClass(WellKnownFolderName wk)
        {
            switch (wk)
            {
                case WellKnownFolderName.Calendar: return "IPF.Appointment";
                case WellKnownFolderName.Contacts: return "IPF.Contact";
                case WellKnownFolderName.Tasks: return "IPF.Task";
                case WellKnownFolderName.Notes: return "IPF.StickyNote";
                case WellKnownFolderName.Journal: return "IPF.Journal";
                default: return "IPF.Note";
            }
        }

        internal static string NewId() { return Guid.NewGuid().ToString("N"); }

        internal static DateTime ToUtc(DateTime value)
        {
            if (value.Kind == DateTimeKind.Utc) return value;
            if (value == DateTime.MinValue || value == DateTime.MaxValue) return DateTime.SpecifyKind(value, DateTimeKind.Utc);
            return DateTime.SpecifyKind(value, DateTimeKind.Local).ToUniversalTime();
        }

        internal static DateTime ToLocal(DateTime utc)
        {
            if (utc == DateTime.MinValue || utc == DateTime.MaxValue) return DateTime.SpecifyKind(utc, DateTimeKind.Local);
            return DateTime.SpecifyKind(utc, DateTimeKind.Utc).ToLocalTime();
        }

        /// <summary>Writes a file through a temporary file, so readers see the old or the new content.</summary>
        internal static void WriteFile(string path, XElement content)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            string tmp = path + "." + NewId() + ".tmp";
            content.Save(tmp);
            for (int i = 0; ; i++)
            {
                try
                {
                    if (File.Exists(path)) File.Delete(path);
                    File.Move(tmp, path);
                    return;
                }
                catch (IOException) when (i < 20) { Thread.Sleep(50); }
            }
        }

        internal static XElement ReadFile(string path)
        {
            for (int i = 0; ; i++)
            {
                try { return File.Exists(path) ? XElement.Load(path) : null; }
                catch (IOException) when (i < 20) { Thread.Sleep(50); }
            }
        }
    }

    internal sealed class StoreUser
    {
        public string Smtp;
        public string Password;
        public string DisplayName;
    }

    internal sealed class StoreEvent
    {
        public long Seq;
        public DateTime TimeUtc;
        public EventType Type;
        public bool IsFolder;
        public string Id, OldId, ParentId, OldParentId;
    }

    /// <summary>One mailbox of the store: its folder tree, items and event log.</summary>
    internal sealed class StoreMailbox
    {
        internal StoreMailbox(Store store, StoreUser user, string dir)
        {
            Store = store;
            User = user;
            Dir = dir;
        }

        public Store Store { get; private set; }
        public StoreUser User { get; private set; }
        public string Dir { get; private set; }
        string FoldersDir { get { return Path.Combine(Dir, "folders"); } }
        string ItemsDir { get { return Path.Combine(Dir, "items"); } }
        string EventsFile { get { return Path.Combine(Dir, "events.log"); } }

        internal void EnsureCreated()
        {
            if (File.Exists(Path.Combine(Dir, "mailbox.xml"))) return;
            using (Lock())
            {
                if (File.Exists(Path.Combine(Dir, "mailbox.xml"))) return;
                Store.EnsureTree(this);
                Store.WriteFile(Path.Combine(Dir, "mailbox.xml"), new XElement("mailbox", new XAttribute("smtp", User.Smtp)));
            }
        }

        /// <summary>A lock shared by all processes using the mailbox: a lock file created exclusively, removed on release (or when left over 30 s).</summary>
        internal IDisposable Lock()
        {
            Directory.CreateDirectory(Dir);
            string path = Path.Combine(Dir, ".lock");
            for (int i = 0; ; i++)
            {
                try { return new FileStream(path, FileMode.CreateNew, FileAccess.Write, FileShare.None, 1, FileOptions.DeleteOnClose); }
                catch (IOException) when (i < 400)
                {
                    try { if (File.Exists(path) && DateTime.UtcNow - File.GetLastWriteTimeUtc(path) > TimeSpan.FromSeconds(30)) File.Delete(path); }
                    catch (IOException) { }
                    Thread.Sleep(25);
                }
            }
        }

        internal string CreateWellKnown(WellKnownFolderName wk, string parentId, string name, string folderClass)
        {
            string existing = WellKnownId(wk, false);
            if (existing != null) return existing;
            string id = Store.NewId();
            var x = new XElement("folder", new XAttribute("id", id), new XAttribute("wk", wk.ToString()));
            if (parentId != null) x.Add(new XAttribute("parent", parentId));
            if (name != null) x.Add(Codec.Encode(FolderSchema.DisplayName.Name, name));
            x.Add(Codec.Encode(FolderSchema.FolderClass.Name, folderClass));
            WriteFolder(x);
            return id;
        }

        // ---- folders

        public IEnumerable<XElement> AllFolders()
        {
            if (!Directory.Exists(FoldersDir)) yield break;
            foreach (var f in Directory.GetFiles(FoldersDir, "*.xml"))
            {
                var x = Store.ReadFile(f);
                if (x != null) yield return x;
            }
        }

        public string WellKnownId(WellKnownFolderName wk, bool required = true)
        {
            var x = AllFolders().FirstOrDefault(f => (string)f.Attribute("wk") == wk.ToString());
            if (x == null && required)
                throw new ServiceResponseException(ServiceError.ErrorFolderNotFound, "The specified folder could not be found in the store.");
            return x == null ? null : (string)x.Attribute("id");
        }

        public XElement ReadFolder(string id)
        {
            return IsSafeId(id) ? Store.ReadFile(Path.Combine(FoldersDir, id + ".xml")) : null;
        }

        public void WriteFolder(XElement x) { Store.WriteFile(Path.Combine(FoldersDir, (string)x.Attribute("id") + ".xml"), x); }

        public void DeleteFolderFile(string id)
        {
            File.Delete(Path.Combine(FoldersDir, id + ".xml"));
            string items = Path.Combine(ItemsDir, id);
            if (Directory.Exists(items)) Directory.Delete(items, true);
        }

        // ---- items

        static bool IsSafeId(string id)
        {
            return !string.IsNullOrEmpty(id) && id.All(c => char.IsLetterOrDigit(c) || c == '-' || c == '_');
        }

        public string ItemPath(string id)
        {
            if (!IsSafeId(id) || !Directory.Exists(ItemsDir)) return null;
            foreach (var dir in Directory.GetDirectories(ItemsDir))
            {
                string p = Path.Combine(dir, id + ".xml");
                if (File.Exists(p)) return p;
            }
            return null;
        }

        public XElement ReadItem(string id)
        {
            string p = ItemPath(id);
            return p == null ? null : Store.ReadFile(p);
        }

        public IEnumerable<XElement> ItemsIn(string folderId)
        {
            string dir = Path.Combine(ItemsDir, folderId);
            if (!Directory.Exists(dir)) yield break;
            foreach (var f in Directory.GetFiles(dir, "*.xml"))
            {
                var x = Store.ReadFile(f);
                if (x != null) yield return x;
            }
        }

        public int CountItems(string folderId)
        {
            string dir = Path.Combine(ItemsDir, folderId);
            return Directory.Exists(dir) ? Directory.GetFiles(dir, "*.xml").Length : 0;
        }

        public void WriteItem(XElement x)
        {
            string id = (string)x.Attribute("id"), parent = (string)x.Attribute("parent");
            string old = ItemPath(id), path = Path.Combine(ItemsDir, parent, id + ".xml");
            Store.WriteFile(path, x);
            if (old != null && old != path) File.Delete(old);
        }

        public void DeleteItemFile(string id)
        {
            string p = ItemPath(id);
            if (p != null) File.Delete(p);
        }

        public void DeleteItemFiles(Func<string, bool> idMatches)
        {
            if (!Directory.Exists(ItemsDir)) return;
            foreach (var f in Directory.GetFiles(ItemsDir, "*.xml", SearchOption.AllDirectories))
                if (idMatches(Path.GetFileNameWithoutExtension(f))) File.Delete(f);
        }

        // ---- events

        public void AddEvent(EventType type, bool isFolder, string id, string oldId, string parentId, string oldParentId, DateTime? timeUtc = null)
        {
            using (Lock())
            {
                long seq = LastSeq() + 1;
                string line = string.Join("\t", seq.ToString(CultureInfo.InvariantCulture),
                    (timeUtc ?? DateTime.UtcNow).Ticks.ToString(CultureInfo.InvariantCulture), type.ToString(), isFolder ? "F" : "I",
                    id ?? "", oldId ?? "", parentId ?? "", oldParentId ?? "");
                File.AppendAllText(EventsFile, line + "\n");
            }
        }

        public long LastSeq()
        {
            if (!File.Exists(EventsFile)) return 0;
            string last = File.ReadLines(EventsFile).LastOrDefault(l => l.Length > 0);
            return last == null ? 0 : long.Parse(last.Split('\t')[0], CultureInfo.InvariantCulture);
        }

        public IEnumerable<StoreEvent> EventsAfter(long seq)
        {
            if (!File.Exists(EventsFile)) yield break;
            foreach (var line in File.ReadLines(EventsFile))
            {
                var p = line.Split('\t');
                if (p.Length < 8) continue;
                long s = long.Parse(p[0], CultureInfo.InvariantCulture);
                if (s <= seq) continue;
                yield return new StoreEvent
                {
                    Seq = s,
                    TimeUtc = new DateTime(long.Parse(p[1], CultureInfo.InvariantCulture), DateTimeKind.Utc),
                    Type = (EventType)Enum.Parse(typeof(EventType), p[2]),
                    IsFolder = p[3] == "F",
                    Id = p[4],
                    OldId = p[5].Length > 0 ? p[5] : null,
                    ParentId = p[6].Length > 0 ? p[6] : null,
                    OldParentId = p[7].Length > 0 ? p[7] : null
                };
            }
        }
    }

    /// <summary>Encodes property values as XML elements and back.</summary>
    internal static class Codec
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static XElement Encode(string name, object value)
        {
            var x = new XElement("p", new XAttribute("n", name));
            EncodeInto(x, value);
            return x;
        }

        static void EncodeInto(XElement x, object value)
        {
            if (value == null) { x.Add(new XAttribute("t", "null")); return; }
            if (value is string) { x.Add(new XAttribute("t", "s"), value); return; }
            if (value is bool) { x.Add(new XAttribute("t", "b"), (bool)value ? "true" : "false"); return; }
            if (value is int) { x.Add(new XAttribute("t", "i"), ((int)value).ToString(Inv)); return; }
            if (value is long) { x.Add(new XAttribute("t", "l"), ((long)value).ToString(Inv)); return; }
            if (value is double) { x.Add(new XAttribute("t", "f"), ((double)value).ToString("R", Inv)); return; }
            if (value is DateTime) { x.Add(new XAttribute("t", "d"), Store.ToUtc((DateTime)value).ToString("o", Inv)); return; }
            if (value is Enum) { x.Add(new XAttribute("t", "e:" + value.GetType().Name), value.ToString()); return; }
            if (value is byte[]) { x.Add(new XAttribute("t", "x"), Convert.ToBase64String((byte[])value)); return; }
            if (value is TimeZoneInfo) { x.Add(new XAttribute("t", "tz"), ((TimeZoneInfo)value).Id); return; }
            if (value is string[]) { x.Add(new XAttribute("t", "sa"), ((string[])value).Select(s => new XElement("v", s))); return; }
            if (value is byte[][]) { x.Add(new XAttribute("t", "xa"), ((byte[][])value).Select(b => new XElement("v", Convert.ToBase64String(b)))); return; }
            if (value is StringList) { x.Add(new XAttribute("t", "sl"), ((StringList)value).Select(s => new XElement("v", s))); return; }
            if (value is MessageBody)
            {
                var b = (MessageBody)value;
                x.Add(new XAttribute("t", "mb"), new XAttribute("bt", b.BodyType.ToString()), b.Text ?? "");
                return;
            }
            if (value is EmailAddress) { x.Add(new XAttribute("t", "ea"), Address((EmailAddress)value)); return; }
            if (value is EmailAddressCollection) { x.Add(new XAttribute("t", "eac"), ((EmailAddressCollection)value).Select(Address)); return; }
            if (value is AttendeeCollection) { x.Add(new XAttribute("t", "atc"), ((AttendeeCollection)value).Select(Address)); return; }
            if (value is PhysicalAddressDictionary)
            {
                x.Add(new XAttribute("t", "pad"), ((PhysicalAddressDictionary)value).Entries.Select(e => new XElement("e", new XAttribute("k", e.Key.ToString()),
                    Attr("street", e.Value.Street), Attr("city", e.Value.City), Attr("state", e.Value.State),
                    Attr("country", e.Value.CountryOrRegion), Attr("postal", e.Value.PostalCode))));
                return;
            }
            if (value is PhoneNumberDictionary) { x.Add(new XAttribute("t", "pnd"), Entries(((PhoneNumberDictionary)value).Entries)); return; }
            if (value is ImAddressDictionary) { x.Add(new XAttribute("t", "imd"), Entries(((ImAddressDictionary)value).Entries)); return; }
            if (value is EmailAddressDictionary)
            {
                x.Add(new XAttribute("t", "ead"), ((EmailAddressDictionary)value).Entries.Select(e =>
                {
                    var a = Address(e.Value);
                    a.Add(new XAttribute("k", e.Key.ToString()));
                    return a;
                }));
                return;
            }
            if (value is Recurrence)
            {
                var r = (Recurrence)value;
                x.Add(new XAttribute("t", "rec"), new XAttribute("kind", r.Kind), new XAttribute("start", r.StartDate.ToString("o", Inv)),
                    Attr("end", r.EndDate.HasValue ? r.EndDate.Value.ToString("o", Inv) : null),
                    Attr("count", r.NumberOfOccurrences.HasValue ? r.NumberOfOccurrences.Value.ToString(Inv) : null),
                    Attr("interval", r is Recurrence.IntervalPattern ? ((Recurrence.IntervalPattern)r).Interval.ToString(Inv) : null),
                    Attr("days", r is Recurrence.WeeklyPattern ? string.Join(",", ((Recurrence.WeeklyPattern)r).DaysOfTheWeek) : null));
                return;
            }
            throw new ServiceLocalException("The store cannot hold a value of type " + value.GetType().Name);
        }

        static XAttribute Attr(string name, string value) { return value == null ? null : new XAttribute(name, value); }

        static IEnumerable<XElement> Entries<TKey>(IDictionary<TKey, string> entries)
        {
            return entries.Select(e => new XElement("e", new XAttribute("k", e.Key.ToString()), e.Value));
        }

        static XElement Address(EmailAddress a)
        {
            var x = new XElement("a", Attr("name", a.Name), Attr("address", a.Address), Attr("routing", a.RoutingType),
                Attr("type", a.MailboxType.HasValue ? a.MailboxType.Value.ToString() : null));
            var att = a as Attendee;
            if (att != null && att.ResponseType.HasValue) x.Add(new XAttribute("response", att.ResponseType.Value.ToString()));
            return x;
        }

        static T ReadAddress<T>(XElement x) where T : EmailAddress, new()
        {
            var a = new T { Name = (string)x.Attribute("name"), Address = (string)x.Attribute("address"), RoutingType = (string)x.Attribute("routing") };
            if (x.Attribute("type") != null) a.MailboxType = (MailboxType)Enum.Parse(typeof(MailboxType), (string)x.Attribute("type"));
            var att = a as Attendee;
            if (att != null && x.Attribute("response") != null)
                att.ResponseType = (MeetingResponseType)Enum.Parse(typeof(MeetingResponseType), (string)x.Attribute("response"));
            return a;
        }

        public static object Decode(XElement x)
        {
            string t = (string)x.Attribute("t");
            switch (t)
            {
                case "null": return null;
                case "s": return x.Value;
                case "b": return x.Value == "true";
                case "i": return int.Parse(x.Value, Inv);
                case "l": return long.Parse(x.Value, Inv);
                case "f": return double.Parse(x.Value, Inv);
                case "d": return DateTime.Parse(x.Value, Inv, DateTimeStyles.RoundtripKind);
                case "x": return Convert.FromBase64String(x.Value);
                case "tz": return FindTimeZone(x.Value);
                case "sa": return x.Elements("v").Select(v => v.Value).ToArray();
                case "xa": return x.Elements("v").Select(v => Convert.FromBase64String(v.Value)).ToArray();
                case "sl": return new StringList(x.Elements("v").Select(v => v.Value));
                case "mb": return new MessageBody((BodyType)Enum.Parse(typeof(BodyType), (string)x.Attribute("bt")), x.Value);
                case "ea": return ReadAddress<EmailAddress>(x.Element("a"));
                case "eac":
                    var eac = new EmailAddressCollection();
                    foreach (var a in x.Elements("a")) eac.Add(ReadAddress<EmailAddress>(a));
                    return eac;
                case "atc":
                    var atc = new AttendeeCollection();
                    foreach (var a in x.Elements("a")) atc.Add(ReadAddress<Attendee>(a));
                    return atc;
                case "pad":
                    var pad = new PhysicalAddressDictionary();
                    foreach (var e in x.Elements("e"))
                        pad[Key<PhysicalAddressKey>(e)] = new PhysicalAddressEntry
                        {
                            Street = (string)e.Attribute("street"), City = (string)e.Attribute("city"), State = (string)e.Attribute("state"),
                            CountryOrRegion = (string)e.Attribute("country"), PostalCode = (string)e.Attribute("postal")
                        };
                    return pad;
                case "pnd":
                    var pnd = new PhoneNumberDictionary();
                    foreach (var e in x.Elements("e")) pnd[Key<PhoneNumberKey>(e)] = e.Value;
                    return pnd;
                case "imd":
                    var imd = new ImAddressDictionary();
                    foreach (var e in x.Elements("e")) imd[Key<ImAddressKey>(e)] = e.Value;
                    return imd;
                case "ead":
                    var ead = new EmailAddressDictionary();
                    foreach (var e in x.Elements("a")) ead[Key<EmailAddressKey>(e)] = ReadAddress<EmailAddress>(e);
                    return ead;
                case "rec":
                    Recurrence r;
                    if ((string)x.Attribute("kind") == "Weekly")
                    {
                        var w = new Recurrence.WeeklyPattern();
                        foreach (var d in ((string)x.Attribute("days") ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                            w.DaysOfTheWeek.Add((DayOfTheWeek)Enum.Parse(typeof(DayOfTheWeek), d));
                        r = w;
                    }
                    else r = new Recurrence.DailyPattern();
                    r.StartDate = DateTime.Parse((string)x.Attribute("start"), Inv, DateTimeStyles.RoundtripKind);
                    if (x.Attribute("end") != null) r.EndDate = DateTime.Parse((string)x.Attribute("end"), Inv, DateTimeStyles.RoundtripKind);
                    if (x.Attribute("count") != null) r.NumberOfOccurrences = int.Parse((string)x.Attribute("count"), Inv);
                    if (x.Attribute("interval") != null) ((Recurrence.IntervalPattern)r).Interval = int.Parse((string)x.Attribute("interval"), Inv);
                    return r;
            }
            if (t != null && t.StartsWith("e:"))
            {
                var type = typeof(Codec).Assembly.GetType("Microsoft.Exchange.WebServices.Data." + t.Substring(2), true);
                return Enum.Parse(type, x.Value);
            }
            throw new ServiceLocalException("Unknown value type in the store: " + t);
        }

        static T Key<T>(XElement e) { return (T)Enum.Parse(typeof(T), (string)e.Attribute("k")); }

        static TimeZoneInfo FindTimeZone(string id)
        {
            try { return TimeZoneInfo.FindSystemTimeZoneById(id); }
            catch (Exception) { return TimeZoneInfo.Local; }
        }
    }
}
