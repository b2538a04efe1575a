// Replacement for the EWS Managed API backed by a local mailbox store (the Exchange server's stand-in): property definitions, property sets and schemas.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Microsoft.Exchange.WebServices.Data
{
    public abstract class PropertyDefinitionBase
    {
        internal abstract string Key { get; }
    }

    /// <summary>A first-class property, stored in the object's property bag under its name.</summary>
    public class PropertyDefinition : PropertyDefinitionBase
    {
        static readonly Dictionary<string, PropertyDefinition> byName = new Dictionary<string, PropertyDefinition>();

        internal PropertyDefinition(string name, Type type)
        {
            Name = name;
            Type = type;
            lock (byName) byName[name] = this;
        }

        public string Name { get; private set; }
        public Type Type { get; private set; }
        internal override string Key { get { return Name; } }
        public override string ToString() { return Name; }

        internal static PropertyDefinition FromName(string name)
        {
            PropertyDefinition def;
            lock (byName) return byName.TryGetValue(name, out def) ? def : null;
        }
    }

    /// <summary>One entry of a dictionary property, such as ContactSchema.EmailAddress1.</summary>
    public class IndexedPropertyDefinition : PropertyDefinitionBase
    {
        internal IndexedPropertyDefinition(PropertyDefinition dictionary, object index)
        {
            Dictionary = dictionary;
            IndexValue = index;
        }

        internal PropertyDefinition Dictionary { get; private set; }
        internal object IndexValue { get; private set; }
        public string Index { get { return IndexValue.ToString(); } }
        internal override string Key { get { return Dictionary.Name + ":" + Index; } }
        public override string ToString() { return Key; }
    }

    public sealed class ExtendedPropertyDefinition : PropertyDefinitionBase
    {
        /// <summary>
        /// This stub accepts any tag value, unlike the EWS Managed API, which throws
        /// ArgumentOutOfRangeException for a tag outside 0 to 65535.
        /// </summary>
        public ExtendedPropertyDefinition(int tag, MapiPropertyType mapiType)
        {
            Tag = tag;
            MapiType = mapiType;
        }

        /// <summary>
        /// This stub accepts a null name, here and in the Guid-and-name constructor below, unlike
        /// the EWS Managed API, which throws ArgumentNullException for it.
        /// </summary>
        public ExtendedPropertyDefinition(DefaultExtendedPropertySet propertySet, string name, MapiPropertyType mapiType)
        {
            PropertySet = propertySet;
            Name = name;
            MapiType = mapiType;
        }

        public ExtendedPropertyDefinition(DefaultExtendedPropertySet propertySet, int id, MapiPropertyType mapiType)
        {
            PropertySet = propertySet;
            Id = id;
            MapiType = mapiType;
        }

        public ExtendedPropertyDefinition(Guid propertySetId, string name, MapiPropertyType mapiType)
        {
            PropertySetId = propertySetId;
            Name = name;
            MapiType = mapiType;
        }

        public ExtendedPropertyDefinition(Guid propertySetId, int id, MapiPropertyType mapiType)
        {
            PropertySetId = propertySetId;
            Id = id;
            MapiType = mapiType;
        }

        public int? Tag { get; private set; }
        public int? Id { get; private set; }
        public string Name { get; private set; }
        public DefaultExtendedPropertySet? PropertySet { get; private set; }
        public Guid? PropertySetId { get; private set; }
        public MapiPropertyType MapiType { get; private set; }

        /// <summary>The MAPI property set GUID, whichever way the set was named.</summary>
        internal Guid? SetGuid
        {
            get
            {
                if (PropertySetId.HasValue) return PropertySetId;
                if (!PropertySet.HasValue) return null;
                switch (PropertySet.Value)
                {
                    case DefaultExtendedPropertySet.Meeting: return new Guid("6ED8DA90-450B-101B-98DA-00AA003F1305");
                    case DefaultExtendedPropertySet.Appointment: return new Guid("00062002-0000-0000-C000-000000000046");
                    case DefaultExtendedPropertySet.Common: return new Guid("00062008-0000-0000-C000-000000000046");
                    case DefaultExtendedPropertySet.PublicStrings: return new Guid("00020329-0000-0000-C000-000000000046");
                    case DefaultExtendedPropertySet.Address: return new Guid("00062004-0000-0000-C000-000000000046");
                    case DefaultExtendedPropertySet.InternetHeaders: return new Guid("00020386-0000-0000-C000-000000000046");
                    case DefaultExtendedPropertySet.CalendarAssistant: return new Guid("11000E07-B51B-40D6-AF21-CAA85EDAB1D0");
                    case DefaultExtendedPropertySet.UnifiedMessaging: return new Guid("4442858E-A9E3-4E80-B900-317A210CC15B");
                    case DefaultExtendedPropertySet.Task: return new Guid("00062003-0000-0000-C000-000000000046");
                    default: return new Guid("00062040-0000-0000-C000-000000000046");
                }
            }
        }

        /// <summary>The identity of the property in the store: tag, or set and id, or set and name.</summary>
        internal override string Key
        {
            get
            {
                if (Tag.HasValue) return "tag:" + Tag.Value.ToString("x4");
                string set = "{" + SetGuid.Value.ToString().ToLowerInvariant() + "}";
                if (Id.HasValue) return set + ":id:" + Id.Value.ToString("x4");
                return set + ":name:" + Name;
            }
        }

        /// <summary>Written in the "{guid}:0xHHHH:Type" form that the product's field maps use to name extended properties.</summary>
        public override string ToString()
        {
            if (Tag.HasValue) return "0x" + Tag.Value.ToString("x") + ":" + MapiType;
            if (Id.HasValue) return "{" + SetGuid.Value + "}:0x" + Id.Value.ToString("x") + ":" + MapiType;
            return Name;
        }

        public override bool Equals(object obj)
        {
            var other = obj as ExtendedPropertyDefinition;
            return other != null && other.Key == Key;
        }

        public override int GetHashCode() { return Key.GetHashCode(); }

        internal static ExtendedPropertyDefinition FromKey(string key, MapiPropertyType type)
        {
            if (key.StartsWith("tag:"))
                return new ExtendedPropertyDefinition(int.Parse(key.Substring(4), NumberStyles.HexNumber), type);
            int close = key.IndexOf('}');
            var guid = new Guid(key.Substring(0, close + 1));
            string rest = key.Substring(close + 2);
            if (rest.StartsWith("id:"))
                return new ExtendedPropertyDefinition(guid, int.Parse(rest.Substring(3), NumberStyles.HexNumber), type);
            return new ExtendedPropertyDefinition(guid, rest.Substring(5), type);
        }

        /// <summary>Converts a value to the .NET type of the MAPI type, as the server does when it stores it.</summary>
        internal object Convert(object value)
        {
            if (value == null) return null;
            var inv = CultureInfo.InvariantCulture;
            switch (MapiType)
            {
                case MapiPropertyType.String: return value.ToString();
                case MapiPropertyType.Integer:
                case MapiPropertyType.Short: return System.Convert.ToInt32(value, inv);
                case MapiPropertyType.Long: return System.Convert.ToInt64(value, inv);
                case MapiPropertyType.Boolean:
                    return value is string ? bool.Parse((string)value) : System.Convert.ToBoolean(value, inv);
                case MapiPropertyType.Double:
                case MapiPropertyType.Float:
                case MapiPropertyType.Currency: return System.Convert.ToDouble(value, inv);
                case MapiPropertyType.SystemTime:
                case MapiPropertyType.ApplicationTime:
                    return Store.ToUtc(value is DateTime ? (DateTime)value : System.Convert.ToDateTime(value, inv));
                case MapiPropertyType.Binary:
                    return value is string ? System.Convert.FromBase64String((string)value) : (byte[])value;
                case MapiPropertyType.StringArray:
                    if (value is string) return new[] { (string)value };
                    var list = new List<string>();
                    foreach (var o in (IEnumerable)value) list.Add(o == null ? null : o.ToString());
                    return list.ToArray();
                default: return value;
            }
        }
    }

    public class PropertySet : IEnumerable<PropertyDefinitionBase>
    {
        readonly List<PropertyDefinitionBase> additional = new List<PropertyDefinitionBase>();

        /// <summary>
        /// In this stub, IdOnly and FirstClassProperties are shared instances that Add, AddRange
        /// and the BasePropertySet setter can change for every user. The EWS Managed API makes
        /// these two sets read-only and throws when code tries to change them.
        /// </summary>
        public static readonly PropertySet IdOnly = new PropertySet(BasePropertySet.IdOnly);
        public static readonly PropertySet FirstClassProperties = new PropertySet(BasePropertySet.FirstClassProperties);

        public PropertySet() : this(BasePropertySet.IdOnly) { }
        public PropertySet(BasePropertySet basePropertySet) { BasePropertySet = basePropertySet; }
        public PropertySet(params PropertyDefinitionBase[] additionalProperties) : this(BasePropertySet.IdOnly, additionalProperties) { }
        public PropertySet(BasePropertySet basePropertySet, params PropertyDefinitionBase[] additionalProperties)
            : this(basePropertySet, (IEnumerable<PropertyDefinitionBase>)additionalProperties) { }
        public PropertySet(BasePropertySet basePropertySet, IEnumerable<PropertyDefinitionBase> additionalProperties)
        {
            BasePropertySet = basePropertySet;
            if (additionalProperties != null) AddRange(additionalProperties);
        }

        public BasePropertySet BasePropertySet { get; set; }
        public BodyType? RequestedBodyType { get; set; }
        public int Count { get { return additional.Count; } }

        public void Add(PropertyDefinitionBase property)
        {
            if (!Contains(property)) additional.Add(property);
        }

        public void AddRange(IEnumerable<PropertyDefinitionBase> properties)
        {
            foreach (var p in properties) Add(p);
        }

        public bool Contains(PropertyDefinitionBase property)
        {
            foreach (var p in additional) if (p.Key == property.Key) return true;
            return false;
        }

        public IEnumerator<PropertyDefinitionBase> GetEnumerator() { return additional.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        public static implicit operator PropertySet(BasePropertySet basePropertySet) { return new PropertySet(basePropertySet); }
    }

    public class FolderSchema
    {
        public static readonly PropertyDefinition Id = new PropertyDefinition("FolderId", typeof(FolderId));
        public static readonly PropertyDefinition ParentFolderId = new PropertyDefinition("FolderParentFolderId", typeof(FolderId));
        public static readonly PropertyDefinition DisplayName = new PropertyDefinition("FolderDisplayName", typeof(string));
        public static readonly PropertyDefinition FolderClass = new PropertyDefinition("FolderClass", typeof(string));
        public static readonly PropertyDefinition TotalCount = new PropertyDefinition("TotalCount", typeof(int));
        public static readonly PropertyDefinition ChildFolderCount = new PropertyDefinition("ChildFolderCount", typeof(int));
        public static readonly PropertyDefinition UnreadCount = new PropertyDefinition("UnreadCount", typeof(int));
        public static readonly PropertyDefinition WellKnownFolderName = new PropertyDefinition("WellKnownFolderName", typeof(WellKnownFolderName?));
    }

    public class ItemSchema
    {
        public static readonly PropertyDefinition Id = new PropertyDefinition("ItemId", typeof(ItemId));
        public static readonly PropertyDefinition ParentFolderId = new PropertyDefinition("ParentFolderId", typeof(FolderId));
        public static readonly PropertyDefinition ItemClass = new PropertyDefinition("ItemClass", typeof(string));
        public static readonly PropertyDefinition Subject = new PropertyDefinition("Subject", typeof(string));
        public static readonly PropertyDefinition Body = new PropertyDefinition("Body", typeof(MessageBody));
        public static readonly PropertyDefinition Categories = new PropertyDefinition("Categories", typeof(StringList));
        public static readonly PropertyDefinition Sensitivity = new PropertyDefinition("Sensitivity", typeof(Sensitivity));
        public static readonly PropertyDefinition Importance = new PropertyDefinition("Importance", typeof(Importance));
        public static readonly PropertyDefinition Attachments = new PropertyDefinition("Attachments", typeof(AttachmentCollection));
        public static readonly PropertyDefinition HasAttachments = new PropertyDefinition("HasAttachments", typeof(bool));
        public static readonly PropertyDefinition DateTimeCreated = new PropertyDefinition("DateTimeCreated", typeof(DateTime));
        public static readonly PropertyDefinition DateTimeReceived = new PropertyDefinition("DateTimeReceived", typeof(DateTime));
        public static readonly PropertyDefinition DateTimeSent = new PropertyDefinition("DateTimeSent", typeof(DateTime));
        public static readonly PropertyDefinition LastModifiedTime = new PropertyDefinition("LastModifiedTime", typeof(DateTime));
        public static readonly PropertyDefinition LastModifiedName = new PropertyDefinition("LastModifiedName", typeof(string));
        public static readonly PropertyDefinition IsFromMe = new PropertyDefinition("IsFromMe", typeof(bool));
        public static readonly PropertyDefinition IsDraft = new PropertyDefinition("IsDraft", typeof(bool));
        public static readonly PropertyDefinition IsReminderSet = new PropertyDefinition("IsReminderSet", typeof(bool));
        public static readonly PropertyDefinition ReminderMinutesBeforeStart = new PropertyDefinition("ReminderMinutesBeforeStart", typeof(int));
        public static readonly PropertyDefinition ReminderDueBy = new PropertyDefinition("ReminderDueBy", typeof(DateTime));
        public static readonly PropertyDefinition InReplyTo = new PropertyDefinition("InReplyTo", typeof(string));
        public static readonly PropertyDefinition Size = new PropertyDefinition("Size", typeof(int));
        public static readonly PropertyDefinition DisplayTo = new PropertyDefinition("DisplayTo", typeof(string));
        public static readonly PropertyDefinition DisplayCc = new PropertyDefinition("DisplayCc", typeof(string));
    }

    public class EmailMessageSchema : ItemSchema
    {
        public static readonly PropertyDefinition From = new PropertyDefinition("From", typeof(EmailAddress));
        public static readonly PropertyDefinition Sender = new PropertyDefinition("Sender", typeof(EmailAddress));
        public static readonly PropertyDefinition ToRecipients = new PropertyDefinition("ToRecipients", typeof(EmailAddressCollection));
        public static readonly PropertyDefinition CcRecipients = new PropertyDefinition("CcRecipients", typeof(EmailAddressCollection));
        public static readonly PropertyDefinition BccRecipients = new PropertyDefinition("BccRecipients", typeof(EmailAddressCollection));
        public static readonly PropertyDefinition ReplyTo = new PropertyDefinition("ReplyTo", typeof(EmailAddressCollection));
        public static readonly PropertyDefinition IsRead = new PropertyDefinition("IsRead", typeof(bool));
        public static readonly PropertyDefinition InternetMessageId = new PropertyDefinition("InternetMessageId", typeof(string));
        public static readonly PropertyDefinition ConversationTopic = new PropertyDefinition("ConversationTopic", typeof(string));
        public static readonly PropertyDefinition References = new PropertyDefinition("References", typeof(string));
        public static readonly PropertyDefinition ReceivedBy = new PropertyDefinition("ReceivedBy", typeof(EmailAddress));
        public static readonly PropertyDefinition ReceivedRepresenting = new PropertyDefinition("ReceivedRepresenting", typeof(EmailAddress));
        public static readonly PropertyDefinition IsReadReceiptRequested = new PropertyDefinition("IsReadReceiptRequested", typeof(bool));
        public static readonly PropertyDefinition IsDeliveryReceiptRequested = new PropertyDefinition("IsDeliveryReceiptRequested", typeof(bool));
    }

    public class ContactSchema : ItemSchema
    {
        public static readonly PropertyDefinition DisplayName = new PropertyDefinition("DisplayName", typeof(string));
        public static readonly PropertyDefinition FileAs = new PropertyDefinition("FileAs", typeof(string));
        public static readonly PropertyDefinition GivenName = new PropertyDefinition("GivenName", typeof(string));
        public static readonly PropertyDefinition MiddleName = new PropertyDefinition("MiddleName", typeof(string));
        public static readonly PropertyDefinition Surname = new PropertyDefinition("Surname", typeof(string));
        public static readonly PropertyDefinition NickName = new PropertyDefinition("NickName", typeof(string));
        public static readonly PropertyDefinition Initials = new PropertyDefinition("Initials", typeof(string));
        public static readonly PropertyDefinition Generation = new PropertyDefinition("Generation", typeof(string));
        public static readonly PropertyDefinition CompanyName = new PropertyDefinition("CompanyName", typeof(string));
        public static readonly PropertyDefinition JobTitle = new PropertyDefinition("JobTitle", typeof(string));
        public static readonly PropertyDefinition Department = new PropertyDefinition("Department", typeof(string));
        public static readonly PropertyDefinition OfficeLocation = new PropertyDefinition("OfficeLocation", typeof(string));
        public static readonly PropertyDefinition Manager = new PropertyDefinition("Manager", typeof(string));
        public static readonly PropertyDefinition AssistantName = new PropertyDefinition("AssistantName", typeof(string));
        public static readonly PropertyDefinition Profession = new PropertyDefinition("Profession", typeof(string));
        public static readonly PropertyDefinition SpouseName = new PropertyDefinition("SpouseName", typeof(string));
        public static readonly PropertyDefinition BusinessHomePage = new PropertyDefinition("BusinessHomePage", typeof(string));
        public static readonly PropertyDefinition Birthday = new PropertyDefinition("Birthday", typeof(DateTime?));
        public static readonly PropertyDefinition WeddingAnniversary = new PropertyDefinition("WeddingAnniversary", typeof(DateTime?));
        public static readonly PropertyDefinition PostalAddressIndex = new PropertyDefinition("PostalAddressIndex", typeof(PhysicalAddressIndex));
        public static readonly PropertyDefinition EmailAddresses = new PropertyDefinition("EmailAddresses", typeof(EmailAddressDictionary));
        public static readonly PropertyDefinition PhysicalAddresses = new PropertyDefinition("PhysicalAddresses", typeof(PhysicalAddressDictionary));
        public static readonly PropertyDefinition PhoneNumbers = new PropertyDefinition("PhoneNumbers", typeof(PhoneNumberDictionary));
        public static readonly PropertyDefinition ImAddresses = new PropertyDefinition("ImAddresses", typeof(ImAddressDictionary));
        public static readonly IndexedPropertyDefinition EmailAddress1 = new IndexedPropertyDefinition(EmailAddresses, EmailAddressKey.EmailAddress1);
        public static readonly IndexedPropertyDefinition EmailAddress2 = new IndexedPropertyDefinition(EmailAddresses, EmailAddressKey.EmailAddress2);
        public static readonly IndexedPropertyDefinition EmailAddress3 = new IndexedPropertyDefinition(EmailAddresses, EmailAddressKey.EmailAddress3);
        public static readonly IndexedPropertyDefinition BusinessPhone = new IndexedPropertyDefinition(PhoneNumbers, PhoneNumberKey.BusinessPhone);
        public static readonly IndexedPropertyDefinition MobilePhone = new IndexedPropertyDefinition(PhoneNumbers, PhoneNumberKey.MobilePhone);
        public static readonly IndexedPropertyDefinition HomePhone = new IndexedPropertyDefinition(PhoneNumbers, PhoneNumberKey.HomePhone);
    }

    public class AppointmentSchema : ItemSchema
    {
        public static readonly PropertyDefinition Start = new PropertyDefinition("Start", typeof(DateTime));
        public static readonly PropertyDefinition End = new PropertyDefinition("End", typeof(DateTime));
        public static readonly PropertyDefinition IsAllDayEvent = new PropertyDefinition("IsAllDayEvent", typeof(bool));
        public static readonly PropertyDefinition Location = new PropertyDefinition("Location", typeof(string));
        public static readonly PropertyDefinition Organizer = new PropertyDefinition("Organizer", typeof(EmailAddress));
        public static readonly PropertyDefinition RequiredAttendees = new PropertyDefinition("RequiredAttendees", typeof(AttendeeCollection));
        public static readonly PropertyDefinition OptionalAttendees = new PropertyDefinition("OptionalAttendees", typeof(AttendeeCollection));
        public static readonly PropertyDefinition Resources = new PropertyDefinition("Resources", typeof(AttendeeCollection));
        public static readonly PropertyDefinition LegacyFreeBusyStatus = new PropertyDefinition("LegacyFreeBusyStatus", typeof(LegacyFreeBusyStatus));
        public static readonly PropertyDefinition AppointmentType = new PropertyDefinition("AppointmentType", typeof(AppointmentType));
        public static readonly PropertyDefinition Recurrence = new PropertyDefinition("Recurrence", typeof(Recurrence));
        public static readonly PropertyDefinition StartTimeZone = new PropertyDefinition("StartTimeZone", typeof(TimeZoneInfo));
        public static readonly PropertyDefinition EndTimeZone = new PropertyDefinition("EndTimeZone", typeof(TimeZoneInfo));
        public static readonly PropertyDefinition ICalUid = new PropertyDefinition("ICalUid", typeof(string));
        public static readonly PropertyDefinition IsMeeting = new PropertyDefinition("IsMeeting", typeof(bool));
        public static readonly PropertyDefinition IsCancelled = new PropertyDefinition("IsCancelled", typeof(bool));
        public static readonly PropertyDefinition MyResponseType = new PropertyDefinition("MyResponseType", typeof(MeetingResponseType));
        internal static readonly PropertyDefinition DeletedOccurrences = new PropertyDefinition("DeletedOccurrences", typeof(string));
        internal static readonly PropertyDefinition MasterId = new PropertyDefinition("RecurringMasterId", typeof(string));
        internal static readonly PropertyDefinition OriginalStart = new PropertyDefinition("OriginalStart", typeof(DateTime));
    }

    public class TaskSchema : ItemSchema
    {
        public static readonly PropertyDefinition StartDate = new PropertyDefinition("StartDate", typeof(DateTime?));
        public static readonly PropertyDefinition DueDate = new PropertyDefinition("DueDate", typeof(DateTime?));
        public static readonly PropertyDefinition CompleteDate = new PropertyDefinition("CompleteDate", typeof(DateTime?));
        public static readonly PropertyDefinition Status = new PropertyDefinition("Status", typeof(TaskStatus));
        public static readonly PropertyDefinition PercentComplete = new PropertyDefinition("PercentComplete", typeof(double));
        public static readonly PropertyDefinition IsComplete = new PropertyDefinition("IsComplete", typeof(bool));
        public static readonly PropertyDefinition Owner = new PropertyDefinition("Owner", typeof(string));
        public static readonly PropertyDefinition Mileage = new PropertyDefinition("Mileage", typeof(string));
        public static readonly PropertyDefinition BillingInformation = new PropertyDefinition("BillingInformation", typeof(string));
        public static readonly PropertyDefinition Companies = new PropertyDefinition("Companies", typeof(StringList));
        public static readonly PropertyDefinition Contacts = new PropertyDefinition("Contacts", typeof(StringList));
        public static readonly PropertyDefinition ActualWork = new PropertyDefinition("ActualWork", typeof(int?));
        public static readonly PropertyDefinition TotalWork = new PropertyDefinition("TotalWork", typeof(int?));
    }
}
