// Replacement for the EWS Managed API backed by a local mailbox store (the Exchange server's stand-in): appointments, their occurrences and exceptions.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>
    /// An appointment. A recurring master expands into occurrences whose ids are "MASTERID_N" (N from 1);
    /// an updated occurrence is stored as an exception under that id, a deleted one is listed on the master.
    /// </summary>
    public class Appointment : Item
    {
        static readonly ExtendedPropertyDefinition CleanGlobalObjectId = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Meeting, 0x23, MapiPropertyType.Binary);
        static readonly ExtendedPropertyDefinition GlobalObjectId = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Meeting, 0x3, MapiPropertyType.Binary);
        const int MaxOccurrences = 1000;

        public Appointment(ExchangeService service) : base(service) { }

        internal override string DefaultItemClass { get { return "IPM.Appointment"; } }
        internal override WellKnownFolderName DefaultFolder { get { return WellKnownFolderName.Calendar; } }

        public static new Appointment Bind(ExchangeService service, ItemId id) { return Bind(service, id, PropertySet.FirstClassProperties); }
        public static new Appointment Bind(ExchangeService service, ItemId id, PropertySet propertySet) { return EmailMessage.As<Appointment>(Item.Bind(service, id, propertySet)); }

        public static Appointment BindToOccurrence(ExchangeService service, ItemId recurringMasterId, int occurrenceIndex)
        {
            return Bind(service, new ItemId(recurringMasterId.UniqueId + "_" + occurrenceIndex.ToString(CultureInfo.InvariantCulture)));
        }

        public static Appointment BindToRecurringMaster(ExchangeService service, ItemId occurrenceId)
        {
            var occurrence = Bind(service, occurrenceId);
            string master = occurrence.Get<string>(AppointmentSchema.MasterId);
            return master == null ? occurrence : Bind(service, new ItemId(master));
        }

        public DateTime Start { get { return Get<DateTime>(AppointmentSchema.Start); } set { Set(AppointmentSchema.Start, value); } }
        public DateTime End { get { return Get<DateTime>(AppointmentSchema.End); } set { Set(AppointmentSchema.End, value); } }
        public TimeSpan Duration { get { return End - Start; } }
        public bool IsAllDayEvent { get { return Get<bool>(AppointmentSchema.IsAllDayEvent); } set { Set(AppointmentSchema.IsAllDayEvent, value); } }
        public string Location { get { return Get<string>(AppointmentSchema.Location); } set { Set(AppointmentSchema.Location, value); } }
        public EmailAddress Organizer { get { return Get<EmailAddress>(AppointmentSchema.Organizer); } }
        public AttendeeCollection RequiredAttendees { get { return GetOrCreate<AttendeeCollection>(AppointmentSchema.RequiredAttendees); } }
        public AttendeeCollection OptionalAttendees { get { return GetOrCreate<AttendeeCollection>(AppointmentSchema.OptionalAttendees); } }
        public AttendeeCollection Resources { get { return GetOrCreate<AttendeeCollection>(AppointmentSchema.Resources); } }
        public LegacyFreeBusyStatus LegacyFreeBusyStatus { get { return Get<LegacyFreeBusyStatus>(AppointmentSchema.LegacyFreeBusyStatus); } set { Set(AppointmentSchema.LegacyFreeBusyStatus, value); } }
        public AppointmentType AppointmentType { get { return Get<AppointmentType>(AppointmentSchema.AppointmentType); } }
        public bool IsRecurring { get { return AppointmentType != AppointmentType.Single; } }
        public Recurrence Recurrence { get { return Get<Recurrence>(AppointmentSchema.Recurrence); } set { Set(AppointmentSchema.Recurrence, value); } }
        public TimeZoneInfo StartTimeZone { get { return Get<TimeZoneInfo>(AppointmentSchema.StartTimeZone); } set { Set(AppointmentSchema.StartTimeZone, value); } }
        public TimeZoneInfo EndTimeZone { get { return Get<TimeZoneInfo>(AppointmentSchema.EndTimeZone); } set { Set(AppointmentSchema.EndTimeZone, value); } }
        public string ICalUid { get { return Get<string>(AppointmentSchema.ICalUid); } set { Set(AppointmentSchema.ICalUid, value); } }
        public bool IsMeeting { get { return Get<bool>(AppointmentSchema.IsMeeting); } }
        public bool IsCancelled { get { return Get<bool>(AppointmentSchema.IsCancelled); } }
        public MeetingResponseType MyResponseType { get { return Get<MeetingResponseType>(AppointmentSchema.MyResponseType); } }

        /// <summary>
        /// These Save overloads ignore the invitation mode and only store the appointment. The EWS
        /// Managed API, by contrast, sends meeting requests to the attendees when the mode asks for
        /// it.
        /// </summary>
        public void Save(SendInvitationsMode sendInvitationsMode) { Save(new FolderId(DefaultFolder)); }
        public void Save(WellKnownFolderName destinationFolderName, SendInvitationsMode sendInvitationsMode) { Save(new FolderId(destinationFolderName)); }
        public void Save(FolderId destinationFolderId, SendInvitationsMode sendInvitationsMode) { Save(destinationFolderId); }

        /// <summary>
        /// The sendInvitationsOrCancellationsMode argument is ignored, so no attendee is notified.
        /// The EWS Managed API sends meeting updates or cancellations according to that mode.
        /// </summary>
        public void Update(ConflictResolutionMode conflictResolutionMode, SendInvitationsOrCancellationsMode sendInvitationsOrCancellationsMode)
        {
            Update(conflictResolutionMode);
        }

        /// <summary>
        /// The sendCancellationsMode argument is ignored and only the item is deleted. The EWS
        /// Managed API sends cancellations to attendees according to that mode.
        /// </summary>
        public void Delete(DeleteMode deleteMode, SendCancellationsMode sendCancellationsMode) { Delete(deleteMode); }

        internal override void OnSaving(StoreMailbox box, bool isNew)
        {
            base.OnSaving(box, isNew);
            if (isNew)
            {
                if (Organizer == null) Bag[AppointmentSchema.Organizer] = new EmailAddress(box.User.DisplayName, box.User.Smtp, "SMTP", MailboxType.Mailbox);
                if (ICalUid == null) ICalUid = Store.NewId().ToUpperInvariant();
                if (GetRaw(AppointmentSchema.MyResponseType) == null) Bag[AppointmentSchema.MyResponseType] = MeetingResponseType.Organizer;
                if (GetRaw(AppointmentSchema.LegacyFreeBusyStatus) == null) Bag[AppointmentSchema.LegacyFreeBusyStatus] = LegacyFreeBusyStatus.Busy;
                if (ExtendedProperties.Find(CleanGlobalObjectId) == null)
                {
                    var id = NewGlobalObjectId();
                    ExtendedProperties.Set(CleanGlobalObjectId, id);
                    ExtendedProperties.Set(GlobalObjectId, id);
                }
            }
            if (GetRaw(AppointmentSchema.Start) != null && GetRaw(AppointmentSchema.End) == null)
                Bag[AppointmentSchema.End] = ((DateTime)GetRaw(AppointmentSchema.Start)).AddMinutes(30);
            var type = AppointmentType;
            if (Recurrence != null) type = AppointmentType.RecurringMaster;
            else if (type == AppointmentType.Occurrence) type = AppointmentType.Exception;
            else if (type != AppointmentType.Exception) type = AppointmentType.Single;
            Bag[AppointmentSchema.AppointmentType] = type;
            CompleteAddress(box, Organizer);
            foreach (var c in new[] { RequiredAttendees, OptionalAttendees, Resources })
                foreach (var a in c) CompleteAddress(box, a);
            Bag[AppointmentSchema.IsMeeting] = RequiredAttendees.Count + OptionalAttendees.Count + Resources.Count > 0;
            foreach (var empty in new[] { AppointmentSchema.RequiredAttendees, AppointmentSchema.OptionalAttendees, AppointmentSchema.Resources })
                if (((AttendeeCollection)GetRaw(empty)).Count == 0) Bag.Remove(empty);
        }

        /// <summary>A global object id in the MAPI layout: class id, date, creation time, reserved bytes, then a 16-byte unique part.</summary>
        static byte[] NewGlobalObjectId()
        {
            var head = new byte[] { 0x04, 0x00, 0x00, 0x00, 0x82, 0x00, 0xE0, 0x00, 0x74, 0xC5, 0xB7, 0x10, 0x1A, 0x82, 0xE0, 0x08 };
            var id = new List<byte>(head);
            id.AddRange(new byte[4]);
            id.AddRange(BitConverter.GetBytes(DateTime.UtcNow.ToFileTimeUtc()));
            id.AddRange(new byte[8]);
            id.AddRange(BitConverter.GetBytes(16));
            id.AddRange(Guid.NewGuid().ToByteArray());
            return id.ToArray();
        }

        List<int> DeletedOccurrences
        {
            get
            {
                return (Get<string>(AppointmentSchema.DeletedOccurrences) ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(s => int.Parse(s, CultureInfo.InvariantCulture)).ToList();
            }
            set { Set(AppointmentSchema.DeletedOccurrences, value.Count == 0 ? null : string.Join(",", value)); }
        }

        /// <summary>The occurrences of a recurring master, exceptions in place of the occurrences they replace.</summary>
        internal IEnumerable<Appointment> Occurrences(StoreMailbox box)
        {
            var deleted = DeletedOccurrences;
            int n = 0;
            foreach (var date in Recurrence.Dates(MaxOccurrences).ToList())
            {
                n++;
                if (deleted.Contains(n)) continue;
                string occurrenceId = Id.UniqueId + "_" + n.ToString(CultureInfo.InvariantCulture);
                var exception = box.ReadItem(occurrenceId);
                yield return exception != null ? (Appointment)FromXml(Service, exception) : MakeOccurrence(occurrenceId, date);
            }
        }

        Appointment MakeOccurrence(string occurrenceId, DateTime date)
        {
            var occurrence = (Appointment)FromXml(Service, ToXml(occurrenceId, ParentFolderId.UniqueId, Id.ChangeKey ?? "1"));
            var masterStart = (DateTime)GetRaw(AppointmentSchema.Start);
            var masterEnd = (DateTime?)GetRaw(AppointmentSchema.End) ?? masterStart;
            var start = Store.ToUtc(DateTime.SpecifyKind(date.Date + Store.ToLocal(masterStart).TimeOfDay, DateTimeKind.Local));
            occurrence.Bag.Remove(AppointmentSchema.Recurrence);
            occurrence.Bag.Remove(AppointmentSchema.DeletedOccurrences);
            occurrence.Bag[AppointmentSchema.AppointmentType] = AppointmentType.Occurrence;
            occurrence.Bag[AppointmentSchema.Start] = start;
            occurrence.Bag[AppointmentSchema.End] = start + (masterEnd - masterStart);
            occurrence.Bag[AppointmentSchema.OriginalStart] = start;
            occurrence.Bag[AppointmentSchema.MasterId] = Id.UniqueId;
            return occurrence;
        }

        static bool SplitOccurrenceId(string id, out string masterId, out int index)
        {
            masterId = null;
            index = 0;
            int cut = (id ?? "").LastIndexOf('_');
            if (cut <= 0) return false;
            masterId = id.Substring(0, cut);
            return int.TryParse(id.Substring(cut + 1), NumberStyles.None, CultureInfo.InvariantCulture, out index) && index > 0;
        }

        /// <summary>The occurrence with the given id, or null when the id names no occurrence.</summary>
        internal static Appointment ReadOccurrence(ExchangeService service, StoreMailbox box, string id)
        {
            string masterId;
            int index;
            if (!SplitOccurrenceId(id, out masterId, out index)) return null;
            var x = box.ReadItem(masterId);
            var master = x == null ? null : FromXml(service, x) as Appointment;
            if (master == null || master.Recurrence == null || master.DeletedOccurrences.Contains(index)) return null;
            var date = master.Recurrence.Dates(MaxOccurrences).Skip(index - 1).Take(1).ToList();
            return date.Count == 0 ? null : master.MakeOccurrence(id, date[0]);
        }

        /// <summary>Deletes one occurrence by listing it on its master; false when the id names no occurrence.</summary>
        internal static bool DeleteOccurrence(StoreMailbox box, string id)
        {
            string masterId;
            int index;
            if (!SplitOccurrenceId(id, out masterId, out index)) return false;
            var x = box.ReadItem(masterId);
            if (x == null) return false;
            var master = FromXml(null, x) as Appointment;
            if (master == null || master.Recurrence == null) return false;
            var deleted = master.DeletedOccurrences;
            if (!deleted.Contains(index)) deleted.Add(index);
            master.DeletedOccurrences = deleted;
            box.WriteItem(master.ToXml(masterId, master.ParentFolderId.UniqueId, (string)x.Attribute("ck")));
            box.DeleteItemFile(id);
            box.AddEvent(EventType.Deleted, false, id, null, master.ParentFolderId.UniqueId, null);
            box.AddEvent(EventType.Modified, false, masterId, null, master.ParentFolderId.UniqueId, null);
            return true;
        }

        internal static void DeleteExceptions(StoreMailbox box, string masterId)
        {
            box.DeleteItemFiles(id => id.StartsWith(masterId + "_", StringComparison.Ordinal));
        }
    }
}
