// Replacement for the EWS Managed API backed by a local mailbox store (the Exchange server's stand-in): items (messages, contacts, appointments, tasks).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>
    /// Keeps items as XML elements in a per-user mailbox store and turns them back into typed
    /// objects on read. Item holds ordinary properties in the Bag inherited from ServiceObject and
    /// extended properties in a separate list. ToXml writes these as "p" and "x" child elements,
    /// and Read restores them after FromXml picks the subclass from the "type" attribute. Save and
    /// Update run OnSaving to fill defaults and computed values before writing; EmailMessage,
    /// Contact and Task override it and call the base first. Save, Update, Delete, Move and Copy
    /// change the stored XML and then record an event in the mailbox. The change key starts at "1"
    /// on Save and on Copy, Update raises it by one, and Move keeps the stored value.
    /// </summary>
    public class Item : ServiceObject
    {
        readonly ExtendedPropertyCollection extendedProperties = new ExtendedPropertyCollection();
        readonly HashSet<string> removedExtendedProperties = new HashSet<string>();
        AttachmentCollection attachments;

        internal Item(ExchangeService service) { Service = service; }

        internal override string ObjectUniqueId { get { return Id == null ? null : Id.UniqueId; } }
        internal virtual string DefaultItemClass { get { return "IPM"; } }
        internal virtual WellKnownFolderName DefaultFolder { get { return WellKnownFolderName.Drafts; } }
        internal HashSet<string> RemovedExtendedProperties { get { return removedExtendedProperties; } }

        public ItemId Id { get; internal set; }
        public FolderId ParentFolderId { get; internal set; }
        public string ItemClass { get { return Get<string>(ItemSchema.ItemClass); } set { Set(ItemSchema.ItemClass, value); } }
        public string Subject { get { return Get<string>(ItemSchema.Subject); } set { Set(ItemSchema.Subject, value); } }
        public MessageBody Body { get { return Get<MessageBody>(ItemSchema.Body); } set { Set(ItemSchema.Body, value); } }
        public StringList Categories { get { return GetOrCreate<StringList>(ItemSchema.Categories); } set { Set(ItemSchema.Categories, value); } }
        public Sensitivity Sensitivity { get { return Get<Sensitivity>(ItemSchema.Sensitivity); } set { Set(ItemSchema.Sensitivity, value); } }
        public Importance Importance { get { return GetRaw(ItemSchema.Importance) == null ? Importance.Normal : Get<Importance>(ItemSchema.Importance); } set { Set(ItemSchema.Importance, value); } }
        public AttachmentCollection Attachments { get { return attachments ?? (attachments = new AttachmentCollection(this)); } }
        public bool HasAttachments { get { return Attachments.Count > 0; } }
        public DateTime DateTimeCreated { get { return Get<DateTime>(ItemSchema.DateTimeCreated); } }
        public DateTime DateTimeReceived { get { return Get<DateTime>(ItemSchema.DateTimeReceived); } }
        public DateTime DateTimeSent { get { return Get<DateTime>(ItemSchema.DateTimeSent); } }
        public DateTime LastModifiedTime { get { return Get<DateTime>(ItemSchema.LastModifiedTime); } }
        public string LastModifiedName { get { return Get<string>(ItemSchema.LastModifiedName); } }
        public bool IsFromMe { get { return Get<bool>(ItemSchema.IsFromMe); } }
        public bool IsDraft { get { return Get<bool>(ItemSchema.IsDraft); } }
        public bool IsReminderSet { get { return Get<bool>(ItemSchema.IsReminderSet); } set { Set(ItemSchema.IsReminderSet, value); } }
        public int ReminderMinutesBeforeStart { get { return Get<int>(ItemSchema.ReminderMinutesBeforeStart); } set { Set(ItemSchema.ReminderMinutesBeforeStart, value); } }
        public DateTime ReminderDueBy { get { return Get<DateTime>(ItemSchema.ReminderDueBy); } set { Set(ItemSchema.ReminderDueBy, value); } }
        public string InReplyTo { get { return Get<string>(ItemSchema.InReplyTo); } set { Set(ItemSchema.InReplyTo, value); } }
        public int Size { get { return Get<int>(ItemSchema.Size); } }
        public string DisplayTo { get { return Get<string>(ItemSchema.DisplayTo); } }
        public string DisplayCc { get { return Get<string>(ItemSchema.DisplayCc); } }
        public ExtendedPropertyCollection ExtendedProperties { get { return extendedProperties; } }

        public override string ToString() { return Subject ?? (Id == null ? "" : Id.UniqueId); }

        internal override object ValueOf(PropertyDefinitionBase definition)
        {
            var epd = definition as ExtendedPropertyDefinition;
            if (epd != null)
            {
                var p = extendedProperties.Find(epd);
                return p == null ? null : p.Value;
            }
            if (definition == ItemSchema.HasAttachments) return HasAttachments;
            return base.ValueOf(definition);
        }

        public void SetExtendedProperty(ExtendedPropertyDefinition extendedPropertyDefinition, object value)
        {
            extendedProperties.Set(extendedPropertyDefinition, extendedPropertyDefinition.Convert(value));
            removedExtendedProperties.Remove(extendedPropertyDefinition.Key);
        }

        public bool RemoveExtendedProperty(ExtendedPropertyDefinition extendedPropertyDefinition)
        {
            removedExtendedProperties.Add(extendedPropertyDefinition.Key);
            return extendedProperties.Remove(extendedPropertyDefinition);
        }

        // ---- storage form

        internal XElement ToXml(string id, string parentId, string changeKey)
        {
            var x = new XElement("item", new XAttribute("id", id), new XAttribute("parent", parentId), new XAttribute("ck", changeKey),
                new XAttribute("type", GetType().Name));
            foreach (var kv in Bag.OrderBy(kv => kv.Key.Name, StringComparer.Ordinal))
                x.Add(Codec.Encode(kv.Key.Name, kv.Value));
            foreach (var p in extendedProperties)
            {
                var e = Codec.Encode(p.PropertyDefinition.Key, p.Value);
                e.Name = "x";
                e.Add(new XAttribute("mt", p.PropertyDefinition.MapiType.ToString()));
                x.Add(e);
            }
            if (attachments != null && attachments.Count > 0) x.Add(attachments.ToXml());
            return x;
        }

        internal static Item FromXml(ExchangeService service, XElement x) { return FromXml(service, x, true); }

        internal static Item FromXml(ExchangeService service, XElement x, bool withId)
        {
            Item item;
            switch ((string)x.Attribute("type"))
            {
                case "Contact": item = new Contact(service); break;
                case "Appointment": item = new Appointment(service); break;
                case "Task": item = new Task(service); break;
                case "EmailMessage": item = new EmailMessage(service); break;
                default: item = new Item(service); break;
            }
            item.Read(x, withId);
            return item;
        }

        void Read(XElement x, bool withId)
        {
            Bag.Clear();
            extendedProperties.Items.Clear();
            removedExtendedProperties.Clear();
            foreach (var p in x.Elements("p"))
            {
                var def = PropertyDefinition.FromName((string)p.Attribute("n"));
                if (def != null) Bag[def] = Codec.Decode(p);
            }
            foreach (var e in x.Elements("x"))
            {
                var type = (MapiPropertyType)Enum.Parse(typeof(MapiPropertyType), (string)e.Attribute("mt"));
                extendedProperties.Set(ExtendedPropertyDefinition.FromKey((string)e.Attribute("n"), type), Codec.Decode(e));
            }
            Attachments.ReadXml(x.Element("attachments"), Service);
            if (withId && !string.IsNullOrEmpty((string)x.Attribute("id")))
            {
                Id = new ItemId((string)x.Attribute("id")) { ChangeKey = (string)x.Attribute("ck") };
                ParentFolderId = new FolderId((string)x.Attribute("parent"));
            }
        }

        /// <summary>Server-side work on save: defaults and computed properties.</summary>
        internal virtual void OnSaving(StoreMailbox box, bool isNew)
        {
            var now = DateTime.UtcNow;
            if (isNew)
            {
                if (GetRaw(ItemSchema.ItemClass) == null) ItemClass = DefaultItemClass;
                if (GetRaw(ItemSchema.DateTimeCreated) == null) Bag[ItemSchema.DateTimeCreated] = now;
                if (GetRaw(ItemSchema.DateTimeReceived) == null) Bag[ItemSchema.DateTimeReceived] = now;
                if (GetRaw(ItemSchema.DateTimeSent) == null) Bag[ItemSchema.DateTimeSent] = now;
                if (GetRaw(ItemSchema.Sensitivity) == null) Bag[ItemSchema.Sensitivity] = Sensitivity.Normal;
            }
            Bag[ItemSchema.LastModifiedTime] = now;
            Bag[ItemSchema.LastModifiedName] = box.User.DisplayName;
            Bag[ItemSchema.HasAttachments] = HasAttachments;
        }

        internal static void CompleteAddress(StoreMailbox box, EmailAddress a)
        {
            if (a == null || string.IsNullOrEmpty(a.Address)) return;
            if (a.Address.StartsWith("SMTP:", StringComparison.OrdinalIgnoreCase)) a.Address = a.Address.Substring(5);
            if (a.RoutingType == null && a.Address.Contains("@")) a.RoutingType = "SMTP";
            var user = box.Store.FindUser(a.Address);
            if (!a.MailboxType.HasValue) a.MailboxType = user != null ? MailboxType.Mailbox : MailboxType.OneOff;
            if (string.IsNullOrEmpty(a.Name) && user != null) a.Name = user.DisplayName;
        }

        // ---- operations

        public static Item Bind(ExchangeService service, ItemId id) { return Bind(service, id, PropertySet.FirstClassProperties); }

        /// <summary>
        /// The propertySet argument is ignored and every stored property comes back, whereas the
        /// EWS Managed API asks the server only for the properties in the set.
        /// </summary>
        public static Item Bind(ExchangeService service, ItemId id, PropertySet propertySet)
        {
            var box = service.Mailbox("GetItem " + id);
            return Read(service, box, id == null ? null : id.UniqueId);
        }

        internal static Item Read(ExchangeService service, StoreMailbox box, string id)
        {
            var x = box.ReadItem(id);
            if (x != null) return FromXml(service, x);
            var occurrence = Appointment.ReadOccurrence(service, box, id);
            if (occurrence != null) return occurrence;
            throw new ServiceResponseException(ServiceError.ErrorItemNotFound, "The specified object was not found in the store.");
        }

        /// <summary>
        /// The propertySet argument is ignored and every stored property is reloaded, whereas the
        /// EWS Managed API loads only the properties named in the set.
        /// </summary>
        public override void Load(PropertySet propertySet)
        {
            if (IsNew) throw new ServiceLocalException("This operation can't be performed because this service object doesn't have an Id.");
            var box = Service.Mailbox("GetItem " + Id);
            var fresh = Read(Service, box, Id.UniqueId);
            Bag.Clear();
            foreach (var kv in fresh.Bag) Bag[kv.Key] = kv.Value;
            extendedProperties.Items.Clear();
            extendedProperties.Items.AddRange(fresh.extendedProperties.Items);
            removedExtendedProperties.Clear();
            attachments = fresh.Attachments;
            Id = fresh.Id;
            ParentFolderId = fresh.ParentFolderId;
        }

        public void Save() { Save(new FolderId(DefaultFolder)); }
        public void Save(WellKnownFolderName parentFolderName) { Save(new FolderId(parentFolderName)); }

        public void Save(FolderId parentFolderId)
        {
            if (!IsNew) throw new InvalidOperationException("This operation can't be performed because this service object already has an ID. To update this service object, use the Update() method instead.");
            var box = Service.Mailbox("CreateItem " + GetType().Name + " " + Subject);
            string parent = Folder.Resolve(box, parentFolderId);
            string id = Store.NewId();
            OnSaving(box, true);
            box.WriteItem(ToXml(id, parent, "1"));
            Id = new ItemId(id) { ChangeKey = "1" };
            ParentFolderId = new FolderId(parent);
            removedExtendedProperties.Clear();
            box.AddEvent(EventType.Created, false, id, null, parent, null, (DateTime)GetRaw(ItemSchema.LastModifiedTime));
        }

        /// <summary>
        /// The whole item is rewritten from this object's current state, whereas the EWS Managed
        /// API sends the server only the properties changed since the item was loaded.
        /// </summary>
        public void Update(ConflictResolutionMode conflictResolutionMode)
        {
            if (IsNew) throw new ServiceLocalException("This operation can't be performed because this service object doesn't have an Id.");
            var box = Service.Mailbox("UpdateItem " + Id + " " + conflictResolutionMode);
            string id = Id.UniqueId, parent;
            int ck;
            using (box.Lock())
            {
                var stored = box.ReadItem(id);
                if (stored == null)
                {
                    var master = Appointment.ReadOccurrence(Service, box, id);
                    if (master == null)
                        throw new ServiceResponseException(ServiceError.ErrorItemNotFound, "The specified object was not found in the store.");
                    parent = master.ParentFolderId.UniqueId;
                    ck = 1;
                }
                else
                {
                    parent = (string)stored.Attribute("parent");
                    int.TryParse((string)stored.Attribute("ck"), out ck);
                    if (conflictResolutionMode == ConflictResolutionMode.NeverOverwrite && Id.ChangeKey != null && Id.ChangeKey != (string)stored.Attribute("ck"))
                        throw new ServiceResponseException(ServiceError.ErrorInvalidOperation, "The change key passed in the request does not match the current change key for the item.");
                }
                OnSaving(box, false);
                box.WriteItem(ToXml(id, parent, (ck + 1).ToString(CultureInfo.InvariantCulture)));
            }
            Id.ChangeKey = (ck + 1).ToString(CultureInfo.InvariantCulture);
            ParentFolderId = new FolderId(parent);
            removedExtendedProperties.Clear();
            box.AddEvent(EventType.Modified, false, id, null, parent, null, (DateTime)GetRaw(ItemSchema.LastModifiedTime));
        }

        public void Delete(DeleteMode deleteMode)
        {
            if (IsNew) throw new ServiceLocalException("This operation can't be performed because this service object doesn't have an Id.");
            var box = Service.Mailbox("DeleteItem " + Id + " " + deleteMode);
            if (Appointment.DeleteOccurrence(box, Id.UniqueId)) return;
            var stored = box.ReadItem(Id.UniqueId);
            if (stored == null)
                throw new ServiceResponseException(ServiceError.ErrorItemNotFound, "The specified object was not found in the store.");
            string parent = (string)stored.Attribute("parent");
            if (deleteMode == DeleteMode.HardDelete || parent == box.WellKnownId(WellKnownFolderName.DeletedItems) && deleteMode == DeleteMode.MoveToDeletedItems)
            {
                box.DeleteItemFile(Id.UniqueId);
                Appointment.DeleteExceptions(box, Id.UniqueId);
                box.AddEvent(EventType.Deleted, false, Id.UniqueId, null, parent, null);
            }
            else
            {
                var target = deleteMode == DeleteMode.SoftDelete ? WellKnownFolderName.RecoverableItemsDeletions : WellKnownFolderName.DeletedItems;
                MoveStored(box, stored, box.WellKnownId(target));
            }
        }

        public Item Move(WellKnownFolderName destinationFolderName) { return Move(new FolderId(destinationFolderName)); }

        /// <summary>Moves the item; like the server, the moved item gets a new id, and a Moved event links the two.</summary>
        public Item Move(FolderId destinationFolderId)
        {
            var box = Service.Mailbox("MoveItem " + Id + " " + destinationFolderId);
            string destination = Folder.Resolve(box, destinationFolderId);
            var stored = box.ReadItem(Id == null ? null : Id.UniqueId);
            if (stored == null)
                throw new ServiceResponseException(ServiceError.ErrorItemNotFound, "The specified object was not found in the store.");
            return MoveStored(box, stored, destination);
        }

        Item MoveStored(StoreMailbox box, XElement stored, string destination)
        {
            string oldId = (string)stored.Attribute("id"), oldParent = (string)stored.Attribute("parent");
            string newId = Store.NewId();
            stored.SetAttributeValue("id", newId);
            stored.SetAttributeValue("parent", destination);
            box.WriteItem(stored);
            box.DeleteItemFile(oldId);
            box.AddEvent(EventType.Moved, false, newId, oldId, destination, oldParent);
            return FromXml(Service, stored);
        }

        public Item Copy(WellKnownFolderName destinationFolderName) { return Copy(new FolderId(destinationFolderName)); }

        public Item Copy(FolderId destinationFolderId)
        {
            var box = Service.Mailbox("CopyItem " + Id + " " + destinationFolderId);
            string destination = Folder.Resolve(box, destinationFolderId);
            var stored = box.ReadItem(Id == null ? null : Id.UniqueId);
            if (stored == null)
                throw new ServiceResponseException(ServiceError.ErrorItemNotFound, "The specified object was not found in the store.");
            string oldParent = (string)stored.Attribute("parent"), newId = Store.NewId();
            stored.SetAttributeValue("id", newId);
            stored.SetAttributeValue("parent", destination);
            stored.SetAttributeValue("ck", "1");
            box.WriteItem(stored);
            box.AddEvent(EventType.Copied, false, newId, Id.UniqueId, destination, oldParent);
            return FromXml(Service, stored);
        }
    }

    public class EmailMessage : Item
    {
        public EmailMessage(ExchangeService service) : base(service) { }

        internal override string DefaultItemClass { get { return "IPM.Note"; } }

        public static new EmailMessage Bind(ExchangeService service, ItemId id) { return Bind(service, id, PropertySet.FirstClassProperties); }
        public static new EmailMessage Bind(ExchangeService service, ItemId id, PropertySet propertySet) { return As<EmailMessage>(Item.Bind(service, id, propertySet)); }

        internal static T As<T>(Item item) where T : Item
        {
            var typed = item as T;
            if (typed == null) throw new ServiceLocalException("The item with the given id is not a " + typeof(T).Name + ".");
            return typed;
        }

        public EmailAddress From { get { return Get<EmailAddress>(EmailMessageSchema.From); } set { Set(EmailMessageSchema.From, value); } }
        public EmailAddress Sender { get { return Get<EmailAddress>(EmailMessageSchema.Sender); } set { Set(EmailMessageSchema.Sender, value); } }
        public EmailAddressCollection ToRecipients { get { return GetOrCreate<EmailAddressCollection>(EmailMessageSchema.ToRecipients); } }
        public EmailAddressCollection CcRecipients { get { return GetOrCreate<EmailAddressCollection>(EmailMessageSchema.CcRecipients); } }
        public EmailAddressCollection BccRecipients { get { return GetOrCreate<EmailAddressCollection>(EmailMessageSchema.BccRecipients); } }
        public EmailAddressCollection ReplyTo { get { return GetOrCreate<EmailAddressCollection>(EmailMessageSchema.ReplyTo); } }
        public bool IsRead { get { return Get<bool>(EmailMessageSchema.IsRead); } set { Set(EmailMessageSchema.IsRead, value); } }
        public string InternetMessageId { get { return Get<string>(EmailMessageSchema.InternetMessageId); } }
        public string ConversationTopic { get { return Get<string>(EmailMessageSchema.ConversationTopic); } }
        public string References { get { return Get<string>(EmailMessageSchema.References); } set { Set(EmailMessageSchema.References, value); } }
        public EmailAddress ReceivedBy { get { return Get<EmailAddress>(EmailMessageSchema.ReceivedBy); } }
        public EmailAddress ReceivedRepresenting { get { return Get<EmailAddress>(EmailMessageSchema.ReceivedRepresenting); } }
        public bool IsReadReceiptRequested { get { return Get<bool>(EmailMessageSchema.IsReadReceiptRequested); } set { Set(EmailMessageSchema.IsReadReceiptRequested, value); } }
        public bool IsDeliveryReceiptRequested { get { return Get<bool>(EmailMessageSchema.IsDeliveryReceiptRequested); } set { Set(EmailMessageSchema.IsDeliveryReceiptRequested, value); } }

        internal override void OnSaving(StoreMailbox box, bool isNew)
        {
            base.OnSaving(box, isNew);
            if (isNew)
            {
                if (GetRaw(EmailMessageSchema.IsRead) == null) Bag[EmailMessageSchema.IsRead] = true;
                if (GetRaw(EmailMessageSchema.InternetMessageId) == null)
                    Bag[EmailMessageSchema.InternetMessageId] = "<" + Store.NewId() + "@" + box.User.Smtp.Split('@').Last() + ">";
                if (GetRaw(EmailMessageSchema.From) == null) Bag[ItemSchema.IsDraft] = true;
            }
            foreach (var a in new[] { From, Sender, ReceivedBy, ReceivedRepresenting }) CompleteAddress(box, a);
            foreach (var c in new[] { ToRecipients, CcRecipients, BccRecipients, ReplyTo })
                foreach (var a in c) CompleteAddress(box, a);
            Bag[EmailMessageSchema.ConversationTopic] = Subject ?? "";
            Bag[ItemSchema.IsFromMe] = From != null && string.Equals(From.Address, box.User.Smtp, StringComparison.OrdinalIgnoreCase);
            Bag[ItemSchema.DisplayTo] = string.Join("; ", ToRecipients.Select(a => a.Name ?? a.Address));
            Bag[ItemSchema.DisplayCc] = string.Join("; ", CcRecipients.Select(a => a.Name ?? a.Address));
            foreach (var empty in new[] { EmailMessageSchema.ToRecipients, EmailMessageSchema.CcRecipients, EmailMessageSchema.BccRecipients, EmailMessageSchema.ReplyTo })
                if (((EmailAddressCollection)GetRaw(empty)).Count == 0) Bag.Remove(empty);
        }
    }

    public class Contact : Item
    {
        public Contact(ExchangeService service) : base(service) { }

        internal override string DefaultItemClass { get { return "IPM.Contact"; } }
        internal override WellKnownFolderName DefaultFolder { get { return WellKnownFolderName.Contacts; } }

        public static new Contact Bind(ExchangeService service, ItemId id) { return Bind(service, id, PropertySet.FirstClassProperties); }
        public static new Contact Bind(ExchangeService service, ItemId id, PropertySet propertySet) { return EmailMessage.As<Contact>(Item.Bind(service, id, propertySet)); }

        public string DisplayName { get { return Get<string>(ContactSchema.DisplayName); } set { Set(ContactSchema.DisplayName, value); } }
        public string FileAs { get { return Get<string>(ContactSchema.FileAs); } set { Set(ContactSchema.FileAs, value); } }
        public string GivenName { get { return Get<string>(ContactSchema.GivenName); } set { Set(ContactSchema.GivenName, value); } }
        public string MiddleName { get { return Get<string>(ContactSchema.MiddleName); } set { Set(ContactSchema.MiddleName, value); } }
        public string Surname { get { return Get<string>(ContactSchema.Surname); } set { Set(ContactSchema.Surname, value); } }
        public string NickName { get { return Get<string>(ContactSchema.NickName); } set { Set(ContactSchema.NickName, value); } }
        public string Initials { get { return Get<string>(ContactSchema.Initials); } set { Set(ContactSchema.Initials, value); } }
        public string Generation { get { return Get<string>(ContactSchema.Generation); } set { Set(ContactSchema.Generation, value); } }
        public string CompanyName { get { return Get<string>(ContactSchema.CompanyName); } set { Set(ContactSchema.CompanyName, value); } }
        public string JobTitle { get { return Get<string>(ContactSchema.JobTitle); } set { Set(ContactSchema.JobTitle, value); } }
        public string Department { get { return Get<string>(ContactSchema.Department); } set { Set(ContactSchema.Department, value); } }
        public string OfficeLocation { get { return Get<string>(ContactSchema.OfficeLocation); } set { Set(ContactSchema.OfficeLocation, value); } }
        public string Manager { get { return Get<string>(ContactSchema.Manager); } set { Set(ContactSchema.Manager, value); } }
        public string AssistantName { get { return Get<string>(ContactSchema.AssistantName); } set { Set(ContactSchema.AssistantName, value); } }
        public string Profession { get { return Get<string>(ContactSchema.Profession); } set { Set(ContactSchema.Profession, value); } }
        public string SpouseName { get { return Get<string>(ContactSchema.SpouseName); } set { Set(ContactSchema.SpouseName, value); } }
        public string BusinessHomePage { get { return Get<string>(ContactSchema.BusinessHomePage); } set { Set(ContactSchema.BusinessHomePage, value); } }
        public DateTime? Birthday { get { return Get<DateTime?>(ContactSchema.Birthday); } set { Set(ContactSchema.Birthday, value); } }
        public DateTime? WeddingAnniversary { get { return Get<DateTime?>(ContactSchema.WeddingAnniversary); } set { Set(ContactSchema.WeddingAnniversary, value); } }
        public PhysicalAddressIndex PostalAddressIndex { get { return Get<PhysicalAddressIndex>(ContactSchema.PostalAddressIndex); } set { Set(ContactSchema.PostalAddressIndex, value); } }
        public EmailAddressDictionary EmailAddresses { get { return GetOrCreate<EmailAddressDictionary>(ContactSchema.EmailAddresses); } }
        public PhysicalAddressDictionary PhysicalAddresses { get { return GetOrCreate<PhysicalAddressDictionary>(ContactSchema.PhysicalAddresses); } }
        public PhoneNumberDictionary PhoneNumbers { get { return GetOrCreate<PhoneNumberDictionary>(ContactSchema.PhoneNumbers); } }
        public ImAddressDictionary ImAddresses { get { return GetOrCreate<ImAddressDictionary>(ContactSchema.ImAddresses); } }

        static readonly Guid AddressSet = new Guid("00062004-0000-0000-C000-000000000046");

        /// <summary>The email entries and their named MAPI properties (display name, type, address, original name) are one thing on the server.</summary>
        internal override void OnSaving(StoreMailbox box, bool isNew)
        {
            base.OnSaving(box, isNew);
            var emails = EmailAddresses;
            for (int n = 0; n < 3; n++)
            {
                var key = (EmailAddressKey)n;
                int baseId = 0x8080 + 0x10 * n;
                Func<int, MapiPropertyType, ExtendedPropertyDefinition> def = (offset, t) => new ExtendedPropertyDefinition(AddressSet, baseId + offset, t);
                if (RemovedExtendedProperties.Contains(def(3, MapiPropertyType.String).Key)) emails.Entries.Remove(key);
                EmailAddress a;
                if (emails.TryGetValue(key, out a) && !string.IsNullOrEmpty(a.Address))
                {
                    CompleteAddress(box, a);
                    ExtendedProperties.Set(def(0, MapiPropertyType.String), a.Name ?? a.Address);
                    ExtendedProperties.Set(def(2, MapiPropertyType.String), a.RoutingType ?? "SMTP");
                    ExtendedProperties.Set(def(3, MapiPropertyType.String), a.Address);
                    ExtendedProperties.Set(def(4, MapiPropertyType.String), a.Address);
                }
                else
                {
                    emails.Entries.Remove(key);
                    for (int offset = 0; offset <= 5; offset++) ExtendedProperties.Remove(def(offset, MapiPropertyType.String));
                }
            }
            foreach (var key in PhysicalAddresses.Entries.Where(e => e.Value.IsEmpty).Select(e => e.Key).ToList()) PhysicalAddresses.Entries.Remove(key);
            foreach (var d in new[] { ContactSchema.EmailAddresses, ContactSchema.PhysicalAddresses, ContactSchema.PhoneNumbers, ContactSchema.ImAddresses })
            {
                var entries = GetRaw(d) as IDictionaryProperty;
                if (entries != null && entries.EntryCount == 0) Bag.Remove(d);
            }
            string full = string.Join(" ", new[] { GivenName, MiddleName, Surname }.Where(s => !string.IsNullOrEmpty(s)));
            if (string.IsNullOrEmpty(DisplayName)) DisplayName = full.Length > 0 ? full : CompanyName;
            if (string.IsNullOrEmpty(FileAs))
                FileAs = !string.IsNullOrEmpty(Surname) && !string.IsNullOrEmpty(GivenName) ? Surname + ", " + GivenName : DisplayName;
            if (string.IsNullOrEmpty(Subject)) Subject = DisplayName;
        }
    }

    public class Task : Item
    {
        public Task(ExchangeService service) : base(service) { }

        internal override string DefaultItemClass { get { return "IPM.Task"; } }
        internal override WellKnownFolderName DefaultFolder { get { return WellKnownFolderName.Tasks; } }

        public static new Task Bind(ExchangeService service, ItemId id) { return Bind(service, id, PropertySet.FirstClassProperties); }
        public static new Task Bind(ExchangeService service, ItemId id, PropertySet propertySet) { return EmailMessage.As<Task>(Item.Bind(service, id, propertySet)); }

        public DateTime? StartDate { get { return Get<DateTime?>(TaskSchema.StartDate); } set { Set(TaskSchema.StartDate, value); } }
        public DateTime? DueDate { get { return Get<DateTime?>(TaskSchema.DueDate); } set { Set(TaskSchema.DueDate, value); } }
        public DateTime? CompleteDate { get { return Get<DateTime?>(TaskSchema.CompleteDate); } set { Set(TaskSchema.CompleteDate, value); } }
        public TaskStatus Status { get { return Get<TaskStatus>(TaskSchema.Status); } set { Set(TaskSchema.Status, value); } }
        public double PercentComplete { get { return Get<double>(TaskSchema.PercentComplete); } set { Set(TaskSchema.PercentComplete, value); } }
        public bool IsComplete { get { return Get<bool>(TaskSchema.IsComplete); } }
        public string Owner { get { return Get<string>(TaskSchema.Owner); } }
        public string Mileage { get { return Get<string>(TaskSchema.Mileage); } set { Set(TaskSchema.Mileage, value); } }
        public string BillingInformation { get { return Get<string>(TaskSchema.BillingInformation); } set { Set(TaskSchema.BillingInformation, value); } }
        public StringList Companies { get { return GetOrCreate<StringList>(TaskSchema.Companies); } set { Set(TaskSchema.Companies, value); } }
        public StringList Contacts { get { return GetOrCreate<StringList>(TaskSchema.Contacts); } set { Set(TaskSchema.Contacts, value); } }
        public int? ActualWork { get { return Get<int?>(TaskSchema.ActualWork); } set { Set(TaskSchema.ActualWork, value); } }
        public int? TotalWork { get { return Get<int?>(TaskSchema.TotalWork); } set { Set(TaskSchema.TotalWork, value); } }

        internal override void OnSaving(StoreMailbox box, bool isNew)
        {
            base.OnSaving(box, isNew);
            if (isNew && GetRaw(TaskSchema.Owner) == null) Bag[TaskSchema.Owner] = box.User.DisplayName;
            if (PercentComplete >= 100 && Status != TaskStatus.Completed) Status = TaskStatus.Completed;
            if (Status == TaskStatus.Completed)
            {
                PercentComplete = 100;
                if (!CompleteDate.HasValue) Bag[TaskSchema.CompleteDate] = DateTime.UtcNow;
            }
            Bag[TaskSchema.IsComplete] = Status == TaskStatus.Completed;
        }
    }
}
