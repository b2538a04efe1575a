// Replacement for the EWS Managed API backed by a local mailbox store (the Exchange server's stand-in): complex property values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public class EmailAddress
    {
        public EmailAddress() { }
        public EmailAddress(string smtpAddress) { Address = smtpAddress; }
        public EmailAddress(string name, string smtpAddress) { Name = name; Address = smtpAddress; }
        public EmailAddress(string name, string address, string routingType) { Name = name; Address = address; RoutingType = routingType; }
        public EmailAddress(string name, string address, string routingType, MailboxType mailboxType) : this(name, address, routingType) { MailboxType = mailboxType; }

        public string Name { get; set; }
        public string Address { get; set; }
        public string RoutingType { get; set; }
        public MailboxType? MailboxType { get; set; }
        public ItemId Id { get; set; }

        public static implicit operator EmailAddress(string smtpAddress) { return new EmailAddress(smtpAddress); }

        public override string ToString()
        {
            if (string.IsNullOrEmpty(Address)) return Name ?? "";
            return string.IsNullOrEmpty(Name) ? Address : Name + " <" + Address + ">";
        }
    }

    public class Attendee : EmailAddress
    {
        public Attendee() { }
        public Attendee(string smtpAddress) : base(smtpAddress) { }
        public Attendee(string name, string smtpAddress) : base(name, smtpAddress) { }
        public Attendee(string name, string smtpAddress, string routingType) : base(name, smtpAddress, routingType) { }

        public MeetingResponseType? ResponseType { get; set; }
        public DateTime? LastResponseTime { get; set; }
    }

    public abstract class ComplexPropertyCollection<T> : IEnumerable<T>
    {
        internal readonly List<T> Items = new List<T>();

        public int Count { get { return Items.Count; } }
        public T this[int index] { get { return Items[index]; } }
        public IEnumerator<T> GetEnumerator() { return Items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        public void Clear() { Items.Clear(); }
        public bool Remove(T item) { return Items.Remove(item); }
        public void RemoveAt(int index) { Items.RemoveAt(index); }
        public override string ToString() { return string.Join("; ", Items.Select(i => i + "")); }
    }

    public class EmailAddressCollection : ComplexPropertyCollection<EmailAddress>
    {
        public EmailAddressCollection() { }

        public void Add(EmailAddress emailAddress) { Items.Add(emailAddress); }
        public EmailAddress Add(string smtpAddress) { var a = new EmailAddress(smtpAddress); Items.Add(a); return a; }
        public EmailAddress Add(string name, string smtpAddress) { var a = new EmailAddress(name, smtpAddress); Items.Add(a); return a; }
        public void AddRange(IEnumerable<EmailAddress> emailAddresses) { Items.AddRange(emailAddresses); }
        public void AddRange(IEnumerable<string> smtpAddresses) { foreach (var s in smtpAddresses) Add(s); }
    }

    public class AttendeeCollection : ComplexPropertyCollection<Attendee>
    {
        public AttendeeCollection() { }

        public void Add(Attendee attendee) { Items.Add(attendee); }
        public Attendee Add(string smtpAddress) { var a = new Attendee(smtpAddress); Items.Add(a); return a; }
        public Attendee Add(string name, string smtpAddress) { var a = new Attendee(name, smtpAddress); Items.Add(a); return a; }
    }

    public sealed class StringList : IEnumerable<string>
    {
        readonly List<string> items = new List<string>();

        public StringList() { }
        public StringList(IEnumerable<string> strings) { AddRange(strings); }

        public int Count { get { return items.Count; } }
        public string this[int index] { get { return items[index]; } set { items[index] = value; } }
        public void Add(string s) { items.Add(s); }
        public void AddRange(IEnumerable<string> strings) { items.AddRange(strings); }
        public bool Contains(string s) { return items.Contains(s); }
        public bool Remove(string s) { return items.Remove(s); }
        public void RemoveAt(int index) { items.RemoveAt(index); }
        public void Clear() { items.Clear(); }
        public IEnumerator<string> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        public override string ToString() { return string.Join(",", items); }
    }

    public sealed class MessageBody
    {
        public MessageBody() { }
        public MessageBody(string text) : this(BodyType.HTML, text) { }
        public MessageBody(BodyType bodyType, string text) { BodyType = bodyType; Text = text; }

        public BodyType BodyType { get; set; }
        public string Text { get; set; }

        public static implicit operator string(MessageBody body) { return body == null ? string.Empty : body.Text; }
        public static implicit operator MessageBody(string text) { return new MessageBody(BodyType.HTML, text); }
        public override string ToString() { return Text ?? string.Empty; }
    }

    public sealed class PhysicalAddressEntry
    {
        public PhysicalAddressEntry() { }

        public string Street { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string CountryOrRegion { get; set; }
        public string PostalCode { get; set; }

        internal bool IsEmpty
        {
            get { return string.IsNullOrEmpty(Street) && string.IsNullOrEmpty(City) && string.IsNullOrEmpty(State) && string.IsNullOrEmpty(CountryOrRegion) && string.IsNullOrEmpty(PostalCode); }
        }
    }

    /// <summary>Keyed entries of a contact; a null or empty value removes the entry, as the server does.</summary>
    internal interface IDictionaryProperty
    {
        int EntryCount { get; }
    }

    public abstract class DictionaryProperty<TKey, TEntry> : IDictionaryProperty
    {
        int IDictionaryProperty.EntryCount { get { return Entries.Count; } }

        internal readonly SortedDictionary<TKey, TEntry> Entries = new SortedDictionary<TKey, TEntry>();

        public bool Contains(TKey key) { return Entries.ContainsKey(key); }
        public bool TryGetValue(TKey key, out TEntry value) { return Entries.TryGetValue(key, out value); }
        public IEnumerable<TKey> Keys { get { return Entries.Keys; } }

        internal TEntry GetEntry(TKey key) { return Entries[key]; }

        internal void SetEntry(TKey key, TEntry value)
        {
            if (value == null || (value is string && ((string)(object)value).Length == 0)) Entries.Remove(key);
            else Entries[key] = value;
        }
    }

    public sealed class PhysicalAddressDictionary : DictionaryProperty<PhysicalAddressKey, PhysicalAddressEntry>
    {
        public PhysicalAddressEntry this[PhysicalAddressKey key] { get { return GetEntry(key); } set { SetEntry(key, value); } }
    }

    public sealed class PhoneNumberDictionary : DictionaryProperty<PhoneNumberKey, string>
    {
        public string this[PhoneNumberKey key] { get { return GetEntry(key); } set { SetEntry(key, value); } }
    }

    public sealed class ImAddressDictionary : DictionaryProperty<ImAddressKey, string>
    {
        public string this[ImAddressKey key] { get { return GetEntry(key); } set { SetEntry(key, value); } }
    }

    public sealed class EmailAddressDictionary : DictionaryProperty<EmailAddressKey, EmailAddress>
    {
        public EmailAddress this[EmailAddressKey key] { get { return GetEntry(key); } set { SetEntry(key, value); } }
    }

    /// <summary>A recurrence pattern; the store expands it into occurrences for calendar views.</summary>
    public abstract class Recurrence
    {
        public DateTime StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        /// <summary>
        /// This stub accepts any count, including zero or a negative number. The EWS Managed API
        /// throws an ArgumentException for a count below 1.
        /// </summary>
        public int? NumberOfOccurrences { get; set; }
        public bool HasEnd { get { return EndDate.HasValue || NumberOfOccurrences.HasValue; } }
        public void NeverEnds() { EndDate = null; NumberOfOccurrences = null; }

        internal abstract string Kind { get; }

        /// <summary>The start dates of the occurrences, at most limit of them.</summary>
        internal abstract IEnumerable<DateTime> Dates(int limit);

        public abstract class IntervalPattern : Recurrence
        {
            int interval = 1;
            /// <summary>
            /// An interval below 1 silently becomes 1 in this stub. The EWS Managed API throws an
            /// ArgumentOutOfRangeException for such a value.
            /// </summary>
            public int Interval { get { return interval; } set { interval = value < 1 ? 1 : value; } }
        }

        public sealed class DailyPattern : IntervalPattern
        {
            public DailyPattern() { }
            public DailyPattern(DateTime startDate, int interval) { StartDate = startDate; Interval = interval; }

            internal override string Kind { get { return "Daily"; } }

            internal override IEnumerable<DateTime> Dates(int limit)
            {
                int max = Math.Min(limit, NumberOfOccurrences ?? limit);
                for (int i = 0; i < max; i++)
                {
                    var d = StartDate.Date.AddDays((double)i * Interval);
                    if (EndDate.HasValue && d > EndDate.Value.Date) yield break;
                    yield return d;
                }
            }
        }

        public sealed class WeeklyPattern : IntervalPattern
        {
            public WeeklyPattern() { }
            public WeeklyPattern(DateTime startDate, int interval, params DayOfTheWeek[] daysOfTheWeek)
            {
                StartDate = startDate;
                Interval = interval;
                DaysOfTheWeek.AddRange(daysOfTheWeek);
            }

            public List<DayOfTheWeek> DaysOfTheWeek { get; } = new List<DayOfTheWeek>();
            internal override string Kind { get { return "Weekly"; } }

            internal override IEnumerable<DateTime> Dates(int limit)
            {
                var days = DaysOfTheWeek.Where(d => d <= DayOfTheWeek.Saturday).Select(d => (DayOfWeek)(int)d).ToList();
                if (days.Count == 0) days.Add(StartDate.DayOfWeek);
                int max = Math.Min(limit, NumberOfOccurrences ?? limit), n = 0;
                var weekStart = StartDate.Date.AddDays(-(int)StartDate.DayOfWeek);
                for (int week = 0; n < max && week < limit * 7; week += Interval)
                {
                    for (int day = 0; day < 7 && n < max; day++)
                    {
                        var d = weekStart.AddDays(week * 7 + day);
                        if (d < StartDate.Date || !days.Contains(d.DayOfWeek)) continue;
                        if (EndDate.HasValue && d > EndDate.Value.Date) yield break;
                        n++;
                        yield return d;
                    }
                }
            }
        }
    }

    public sealed class ExtendedProperty
    {
        internal ExtendedProperty(ExtendedPropertyDefinition definition, object value)
        {
            PropertyDefinition = definition;
            Value = value;
        }

        public ExtendedPropertyDefinition PropertyDefinition { get; private set; }
        public object Value { get; set; }
    }

    public sealed class ExtendedPropertyCollection : IEnumerable<ExtendedProperty>
    {
        internal readonly List<ExtendedProperty> Items = new List<ExtendedProperty>();

        public int Count { get { return Items.Count; } }
        public IEnumerator<ExtendedProperty> GetEnumerator() { return Items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        internal ExtendedProperty Find(ExtendedPropertyDefinition definition)
        {
            return Items.FirstOrDefault(p => p.PropertyDefinition.Key == definition.Key);
        }

        internal void Set(ExtendedPropertyDefinition definition, object value)
        {
            var p = Find(definition);
            if (p == null) Items.Add(new ExtendedProperty(definition, value));
            else p.Value = value;
        }

        internal bool Remove(ExtendedPropertyDefinition definition)
        {
            var p = Find(definition);
            return p != null && Items.Remove(p);
        }
    }
}
