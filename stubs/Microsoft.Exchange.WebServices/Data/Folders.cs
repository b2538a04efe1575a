// Replacement for the EWS Managed API backed by a local mailbox store (the Exchange server's stand-in): folders.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public class Folder : ServiceObject
    {
        public Folder(ExchangeService service) { Service = service; }

        internal override string ObjectUniqueId { get { return Id == null ? null : Id.UniqueId; } }

        public FolderId Id { get; internal set; }
        public FolderId ParentFolderId { get; internal set; }
        public WellKnownFolderName? WellKnownFolderName { get; internal set; }
        public string DisplayName { get { return Get<string>(FolderSchema.DisplayName); } set { Set(FolderSchema.DisplayName, value); } }
        public string FolderClass { get { return Get<string>(FolderSchema.FolderClass); } set { Set(FolderSchema.FolderClass, value); } }
        public int TotalCount { get { return Get<int>(FolderSchema.TotalCount); } }
        public int ChildFolderCount { get { return Get<int>(FolderSchema.ChildFolderCount); } }
        public int UnreadCount
        {
            get
            {
                // Counted on first read from items whose IsRead is stored as false, then cached,
                // where the EWS Managed API reports the value the server returned with the folder.
                if (GetRaw(FolderSchema.UnreadCount) == null && !IsNew)
                {
                    var box = Service.Mailbox("GetFolder " + Id + " UnreadCount");
                    Set(FolderSchema.UnreadCount, box.ItemsIn(Id.UniqueId).Count(i => i.Elements("p").Any(p => (string)p.Attribute("n") == EmailMessageSchema.IsRead.Name && p.Value == "false")));
                }
                return Get<int>(FolderSchema.UnreadCount);
            }
        }

        public override string ToString() { return DisplayName ?? (Id == null ? "" : Id.ToString()); }

        /// <summary>The store id of a folder id, well-known names looked up; ErrorFolderNotFound when there is none.</summary>
        internal static string Resolve(StoreMailbox box, FolderId id)
        {
            if (id == null) throw new ArgumentNullException("folderId");
            if (id.Mailbox != null && !string.Equals(id.Mailbox.Address, box.User.Smtp, StringComparison.OrdinalIgnoreCase))
                box = box.Store.Mailbox(id.Mailbox.Address);
            if (id.FolderName.HasValue) return box.WellKnownId(id.FolderName.Value);
            if (box.ReadFolder(id.UniqueId) == null)
                throw new ServiceResponseException(ServiceError.ErrorFolderNotFound, "The specified folder could not be found in the store.");
            return id.UniqueId;
        }

        internal static Folder FromXml(ExchangeService service, StoreMailbox box, XElement x)
        {
            string folderClass = x.Elements("p").Where(p => (string)p.Attribute("n") == FolderSchema.FolderClass.Name).Select(p => p.Value).FirstOrDefault() ?? "";
            Folder f;
            if (folderClass.StartsWith("IPF.Task")) f = new TasksFolder(service);
            else if (folderClass.StartsWith("IPF.Appointment")) f = new CalendarFolder(service);
            else if (folderClass.StartsWith("IPF.Contact")) f = new ContactsFolder(service);
            else f = new Folder(service);
            f.Read(box, x);
            return f;
        }

        void Read(StoreMailbox box, XElement x)
        {
            Bag.Clear();
            foreach (var p in x.Elements("p"))
            {
                var def = PropertyDefinition.FromName((string)p.Attribute("n"));
                if (def != null) Set(def, Codec.Decode(p));
            }
            string id = (string)x.Attribute("id");
            Id = new FolderId(id) { ChangeKey = (string)x.Attribute("ck") };
            ParentFolderId = x.Attribute("parent") == null ? null : new FolderId((string)x.Attribute("parent"));
            WellKnownFolderName = x.Attribute("wk") == null ? (WellKnownFolderName?)null
                : (WellKnownFolderName)Enum.Parse(typeof(WellKnownFolderName), (string)x.Attribute("wk"));
            Set(FolderSchema.TotalCount, box.CountItems(id));
            Set(FolderSchema.ChildFolderCount, box.AllFolders().Count(f => (string)f.Attribute("parent") == id));
        }

        XElement ToXml(string id, string parentId, string changeKey)
        {
            var x = new XElement("folder", new XAttribute("id", id), new XAttribute("parent", parentId), new XAttribute("ck", changeKey));
            if (WellKnownFolderName.HasValue) x.Add(new XAttribute("wk", WellKnownFolderName.Value.ToString()));
            foreach (var def in new[] { FolderSchema.DisplayName, FolderSchema.FolderClass })
                if (GetRaw(def) != null) x.Add(Codec.Encode(def.Name, GetRaw(def)));
            return x;
        }

        public static Folder Bind(ExchangeService service, FolderId id) { return Bind(service, id, PropertySet.FirstClassProperties); }
        public static Folder Bind(ExchangeService service, WellKnownFolderName name) { return Bind(service, new FolderId(name)); }
        public static Folder Bind(ExchangeService service, WellKnownFolderName name, PropertySet propertySet) { return Bind(service, new FolderId(name), propertySet); }

        public static Folder Bind(ExchangeService service, FolderId id, PropertySet propertySet)
        {
            // The property set is ignored and every stored property is read, as in Load below,
            // where the EWS Managed API loads only the properties asked for.
            var box = service.Mailbox("GetFolder " + id);
            return FromXml(service, box, box.ReadFolder(Resolve(box, id)));
        }

        public override void Load(PropertySet propertySet)
        {
            if (IsNew) throw new ServiceLocalException("This operation can't be performed because this service object doesn't have an Id.");
            var box = Service.Mailbox("GetFolder " + Id);
            Read(box, box.ReadFolder(Resolve(box, Id)));
        }

        static void CheckName(StoreMailbox box, string parentId, string ownId, string name)
        {
            if (box.AllFolders().Any(f => (string)f.Attribute("parent") == parentId && (string)f.Attribute("id") != ownId
                && string.Equals(f.Elements("p").Where(p => (string)p.Attribute("n") == FolderSchema.DisplayName.Name).Select(p => p.Value).FirstOrDefault(), name, StringComparison.OrdinalIgnoreCase)))
                throw new ServiceResponseException(ServiceError.ErrorFolderExists, "A folder with the specified name already exists.");
        }

        public void Save(WellKnownFolderName parentFolderName) { Save(new FolderId(parentFolderName)); }

        public void Save(FolderId parentFolderId)
        {
            if (!IsNew) throw new InvalidOperationException("This operation can't be performed because this service object already has an ID.");
            var box = Service.Mailbox("CreateFolder " + DisplayName);
            string parent = Resolve(box, parentFolderId);
            if (string.IsNullOrEmpty(DisplayName))
                throw new ServiceResponseException(ServiceError.ErrorInvalidOperation, "A folder must have a display name.");
            using (box.Lock())
            {
                CheckName(box, parent, null, DisplayName);
                if (FolderClass == null) FolderClass = "IPF.Note";
                string id = Store.NewId();
                box.WriteFolder(ToXml(id, parent, "1"));
                Id = new FolderId(id) { ChangeKey = "1" };
                ParentFolderId = new FolderId(parent);
            }
            box.AddEvent(EventType.Created, true, Id.UniqueId, null, ParentFolderId.UniqueId, null);
        }

        public void Update()
        {
            var box = Service.Mailbox("UpdateFolder " + Id);
            string id = Resolve(box, Id);
            using (box.Lock())
            {
                var stored = box.ReadFolder(id);
                string parent = (string)stored.Attribute("parent");
                if (parent != null) CheckName(box, parent, id, DisplayName);
                int ck;
                int.TryParse((string)stored.Attribute("ck"), out ck);
                var x = ToXml(id, parent ?? "", (ck + 1).ToString());
                if (parent == null) x.Attribute("parent").Remove();
                box.WriteFolder(x);
                Id.ChangeKey = (ck + 1).ToString();
            }
            box.AddEvent(EventType.Modified, true, id, null, ParentFolderId == null ? null : ParentFolderId.UniqueId, null);
        }

        public void Delete(DeleteMode deleteMode)
        {
            var box = Service.Mailbox("DeleteFolder " + Id + " " + deleteMode);
            string id = Resolve(box, Id);
            if (box.ReadFolder(id).Attribute("wk") != null)
                throw new ServiceResponseException(ServiceError.ErrorDeleteDistinguishedFolder, "Distinguished folders cannot be deleted.");
            string parent = ParentFolderId == null ? null : ParentFolderId.UniqueId;
            if (deleteMode == DeleteMode.MoveToDeletedItems)
            {
                string deleted = box.WellKnownId(Data.WellKnownFolderName.DeletedItems);
                var x = box.ReadFolder(id);
                x.SetAttributeValue("parent", deleted);
                box.WriteFolder(x);
                ParentFolderId = new FolderId(deleted);
                box.AddEvent(EventType.Moved, true, id, id, deleted, parent);
                return;
            }
            // SoftDelete and HardDelete both remove the folder and its whole subtree for good
            // here, whereas in Exchange a soft delete leaves the folder recoverable.
            var all = box.AllFolders().ToList();
            var doomed = new List<string> { id };
            for (int i = 0; i < doomed.Count; i++)
                doomed.AddRange(all.Where(f => (string)f.Attribute("parent") == doomed[i]).Select(f => (string)f.Attribute("id")));
            foreach (var d in doomed) box.DeleteFolderFile(d);
            box.AddEvent(EventType.Deleted, true, id, null, parent, null);
            Id = null;
        }

        /// <summary>Deletes the folder's items, and its subfolders when asked.</summary>
        public void Empty(DeleteMode deleteMode, bool deleteSubFolders)
        {
            // Each item and subfolder is deleted by its own call, where the EWS Managed API sends
            // a single EmptyFolder request.
            foreach (var item in FindItems(new ItemView(int.MaxValue))) item.Delete(deleteMode);
            if (deleteSubFolders)
                foreach (var f in FindFolders(new FolderView(int.MaxValue))) f.Delete(deleteMode);
        }

        public FindItemsResults<Item> FindItems(ItemView view) { return Service.FindItems(Id, (SearchFilter)null, view); }
        public FindItemsResults<Item> FindItems(SearchFilter searchFilter, ItemView view) { return Service.FindItems(Id, searchFilter, view); }
        public FindFoldersResults FindFolders(FolderView view) { return Service.FindFolders(Id, null, view); }
        public FindFoldersResults FindFolders(SearchFilter searchFilter, FolderView view) { return Service.FindFolders(Id, searchFilter, view); }
    }

    public class TasksFolder : Folder
    {
        public TasksFolder(ExchangeService service) : base(service) { FolderClass = "IPF.Task"; }
        /// <summary>
        /// A folder of another class makes the cast throw InvalidCastException here, while the EWS
        /// Managed API throws ServiceLocalException for a folder type mismatch; the CalendarFolder
        /// and ContactsFolder Bind methods below behave the same way.
        /// </summary>
        public static new TasksFolder Bind(ExchangeService service, FolderId id) { return (TasksFolder)Folder.Bind(service, id); }
        public static new TasksFolder Bind(ExchangeService service, WellKnownFolderName name) { return (TasksFolder)Folder.Bind(service, name); }
    }

    public class CalendarFolder : Folder
    {
        public CalendarFolder(ExchangeService service) : base(service) { FolderClass = "IPF.Appointment"; }
        public static new CalendarFolder Bind(ExchangeService service, FolderId id) { return (CalendarFolder)Folder.Bind(service, id); }
        public static new CalendarFolder Bind(ExchangeService service, WellKnownFolderName name) { return (CalendarFolder)Folder.Bind(service, name); }
        public FindItemsResults<Appointment> FindAppointments(CalendarView view) { return Service.FindAppointments(Id, view); }
    }

    public class ContactsFolder : Folder
    {
        public ContactsFolder(ExchangeService service) : base(service) { FolderClass = "IPF.Contact"; }
        public static new ContactsFolder Bind(ExchangeService service, FolderId id) { return (ContactsFolder)Folder.Bind(service, id); }
        public static new ContactsFolder Bind(ExchangeService service, WellKnownFolderName name) { return (ContactsFolder)Folder.Bind(service, name); }
    }
}
