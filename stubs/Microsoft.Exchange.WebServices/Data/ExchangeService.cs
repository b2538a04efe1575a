// Replacement for the EWS Managed API backed by a local mailbox store (the Exchange server's stand-in): the service, credentials, tracing and errors.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace Microsoft.Exchange.WebServices.Data
{
    public interface ITraceListener
    {
        void Trace(string traceType, string traceMessage);
    }

    public delegate bool AutodiscoverRedirectionUrlValidationCallback(string redirectionUrl);

    public abstract class ExchangeCredentials
    {
        public static implicit operator ExchangeCredentials(NetworkCredential credentials)
        {
            return new WebCredentials(credentials.UserName, credentials.Password, credentials.Domain);
        }
    }

    public sealed class WebCredentials : ExchangeCredentials
    {
        public WebCredentials() { }
        public WebCredentials(string username, string password) : this(username, password, "") { }
        public WebCredentials(string username, string password, string domain)
        {
            Credentials = new NetworkCredential(username, password, domain);
        }

        public ICredentials Credentials { get; private set; }
        internal NetworkCredential Network { get { return Credentials as NetworkCredential; } }
    }

    /// <summary>A bearer token; the store cannot check tokens issued elsewhere, so any non-empty one is taken.</summary>
    public sealed class OAuthCredentials : ExchangeCredentials
    {
        public OAuthCredentials(string token) { Token = token; }
        internal string Token { get; private set; }
    }

    public sealed class ImpersonatedUserId
    {
        public ImpersonatedUserId() { }
        public ImpersonatedUserId(ConnectingIdType idType, string id) { IdType = idType; Id = id; }

        public ConnectingIdType IdType { get; set; }
        public string Id { get; set; }
    }

    public class ServiceLocalException : Exception
    {
        public ServiceLocalException() { }
        public ServiceLocalException(string message) : base(message) { }
        public ServiceLocalException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class ServiceRemoteException : Exception
    {
        public ServiceRemoteException() { }
        public ServiceRemoteException(string message) : base(message) { }
    }

    public class ServiceRequestException : ServiceRemoteException
    {
        public ServiceRequestException() { }
        public ServiceRequestException(string message) : base(message) { }
    }

    public class ServiceResponseException : ServiceRemoteException
    {
        internal ServiceResponseException(ServiceError errorCode, string message) : base(message) { ErrorCode = errorCode; }

        public ServiceError ErrorCode { get; private set; }
    }

    public sealed class AlternateId
    {
        public AlternateId() { }
        public AlternateId(IdFormat format, string id, string mailbox) { Format = format; UniqueId = id; Mailbox = mailbox; }

        public IdFormat Format { get; set; }
        public string UniqueId { get; set; }
        public string Mailbox { get; set; }
    }

    public sealed class NameResolution
    {
        internal NameResolution(EmailAddress mailbox, Contact contact) { Mailbox = mailbox; Contact = contact; }

        public EmailAddress Mailbox { get; private set; }
        public Contact Contact { get; private set; }
    }

    public sealed class NameResolutionCollection : IEnumerable<NameResolution>
    {
        internal readonly List<NameResolution> Items = new List<NameResolution>();

        public int Count { get { return Items.Count; } }
        /// <summary>
        /// Fixed at true because every match is returned here, whereas the EWS Managed API reports
        /// the server's answer, which is false when the server cut the list short.
        /// </summary>
        public bool IncludesAllResolutions { get { return true; } }
        public NameResolution this[int index] { get { return Items[index]; } }
        public IEnumerator<NameResolution> GetEnumerator() { return Items.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public sealed class ExchangeService
    {
        readonly Dictionary<string, string> httpHeaders = new Dictionary<string, string>();

        public ExchangeService() : this(ExchangeVersion.Exchange2013_SP1) { }
        public ExchangeService(TimeZoneInfo timeZone) : this(ExchangeVersion.Exchange2013_SP1, timeZone) { }
        public ExchangeService(ExchangeVersion requestedServerVersion) : this(requestedServerVersion, TimeZoneInfo.Local) { }
        public ExchangeService(ExchangeVersion requestedServerVersion, TimeZoneInfo timeZone)
        {
            RequestedServerVersion = requestedServerVersion;
            TimeZone = timeZone;
            Timeout = 100000;
        }

        public ExchangeVersion RequestedServerVersion { get; private set; }
        public TimeZoneInfo TimeZone { get; private set; }
        public Uri Url { get; set; }
        public ExchangeCredentials Credentials { get; set; }
        public bool UseDefaultCredentials { get; set; }
        public ImpersonatedUserId ImpersonatedUserId { get; set; }
        /// <summary>
        /// Nothing in this class reads PreAuthenticate, WebProxy, CookieContainer, Timeout,
        /// UserAgent or any HttpHeaders entry other than X-AnchorMailbox, since no HTTP request is
        /// sent; the EWS Managed API applies them to each request.
        /// </summary>
        public bool PreAuthenticate { get; set; }
        public bool TraceEnabled { get; set; }
        public TraceFlags TraceFlags { get; set; }
        public ITraceListener TraceListener { get; set; }
        public IWebProxy WebProxy { get; set; }
        public CookieContainer CookieContainer { get; set; }
        public int Timeout { get; set; }
        public string UserAgent { get; set; }
        public IDictionary<string, string> HttpHeaders { get { return httpHeaders; } }

        internal void Trace(TraceFlags flag, string message)
        {
            // With no listener set nothing is written, unlike the EWS Managed API, which falls
            // back to a default console listener; the messages are also short text lines rather
            // than the request and response XML.
            if (TraceEnabled && TraceListener != null && (TraceFlags & flag) != 0)
                TraceListener.Trace(flag.ToString(), message);
        }

        /// <summary>Opens the store named by Url, checks the credentials and returns the mailbox the calls act on.</summary>
        internal StoreMailbox Mailbox(string operation)
        {
            Trace(TraceFlags.EwsRequest, operation + " (" + Url + ")");
            var store = Store.Open(Url);
            StoreUser caller = null;
            var web = Credentials as WebCredentials;
            var oauth = Credentials as OAuthCredentials;
            // UseDefaultCredentials is never consulted: without WebCredentials or a non-empty
            // OAuth token the call fails with the 401 exception, where the EWS Managed API would
            // send the logged-on Windows user's credentials.
            if (web != null && web.Network != null)
                caller = store.Authenticate(web.Network.UserName, web.Network.Password, web.Network.Domain);
            else if (oauth == null || string.IsNullOrEmpty(oauth.Token))
                throw new ServiceRequestException("The request failed. The remote server returned an error: (401) Unauthorized.");

            string target = null;
            if (ImpersonatedUserId != null)
            {
                // Only SMTP addresses can be impersonated here, while the EWS Managed API also
                // takes principal names and SIDs; without impersonation an X-AnchorMailbox header
                // picks the mailbox, whereas Exchange uses that header only for routing.
                if (ImpersonatedUserId.IdType != ConnectingIdType.SmtpAddress)
                    throw new ServiceResponseException(ServiceError.ErrorImpersonateUserDenied, "Only SMTP addresses can be impersonated in this store.");
                target = ImpersonatedUserId.Id;
            }
            else if (httpHeaders.ContainsKey("X-AnchorMailbox")) target = httpHeaders["X-AnchorMailbox"];
            else if (caller != null) target = caller.Smtp;
            if (string.IsNullOrEmpty(target))
                throw new ServiceResponseException(ServiceError.ErrorNonExistentMailbox, "No mailbox is named for the request.");
            var box = store.Mailbox(target);
            Trace(TraceFlags.EwsResponse, operation + ": mailbox " + box.User.Smtp);
            return box;
        }

        public void AutodiscoverUrl(string emailAddress) { AutodiscoverUrl(emailAddress, null); }

        public void AutodiscoverUrl(string emailAddress, AutodiscoverRedirectionUrlValidationCallback validateRedirectionUrlCallback)
        {
            // The callback is ignored and no lookup is made: the default store's URL is taken when
            // that store knows the address, where the EWS Managed API queries Autodiscover
            // endpoints and asks the callback to approve redirections.
            Trace(TraceFlags.AutodiscoverRequest, "AutodiscoverUrl " + emailAddress);
            var store = Store.OpenDefault();
            if (store.FindUser(emailAddress) == null)
                throw new Autodiscover.AutodiscoverLocalException("The Autodiscover service couldn't be located for " + emailAddress + ".");
            Url = new Uri(store.Url);
            Trace(TraceFlags.AutodiscoverResponse, "Url " + Url);
        }

        public FindItemsResults<Item> FindItems(FolderId parentFolderId, ItemView view) { return FindItems(parentFolderId, (SearchFilter)null, view); }
        public FindItemsResults<Item> FindItems(WellKnownFolderName parentFolderName, ItemView view) { return FindItems(new FolderId(parentFolderName), (SearchFilter)null, view); }
        public FindItemsResults<Item> FindItems(WellKnownFolderName parentFolderName, SearchFilter searchFilter, ItemView view) { return FindItems(new FolderId(parentFolderName), searchFilter, view); }

        public FindItemsResults<Item> FindItems(FolderId parentFolderId, SearchFilter searchFilter, ItemView view)
        {
            var box = Mailbox("FindItems " + parentFolderId + " " + searchFilter);
            string folderId = Folder.Resolve(box, parentFolderId);
            var items = box.ItemsIn(folderId).Select(x => Item.FromXml(this, x))
                .Where(i => !(i is Appointment) || ((Appointment)i).AppointmentType != AppointmentType.Exception)
                .Where(i => searchFilter == null || searchFilter.Matches(i));
            return view.Page(items);
        }

        public FindFoldersResults FindFolders(FolderId parentFolderId, FolderView view) { return FindFolders(parentFolderId, null, view); }
        public FindFoldersResults FindFolders(WellKnownFolderName parentFolderName, FolderView view) { return FindFolders(new FolderId(parentFolderName), null, view); }
        public FindFoldersResults FindFolders(WellKnownFolderName parentFolderName, SearchFilter searchFilter, FolderView view) { return FindFolders(new FolderId(parentFolderName), searchFilter, view); }

        public FindFoldersResults FindFolders(FolderId parentFolderId, SearchFilter searchFilter, FolderView view)
        {
            var box = Mailbox("FindFolders " + parentFolderId + " " + searchFilter);
            string parent = Folder.Resolve(box, parentFolderId);
            var all = box.AllFolders().ToList();
            var found = new List<Folder>();
            var pending = new Queue<string>();
            pending.Enqueue(parent);
            while (pending.Count > 0)
            {
                string p = pending.Dequeue();
                foreach (var x in all.Where(f => (string)f.Attribute("parent") == p))
                {
                    var folder = Folder.FromXml(this, box, x);
                    if (searchFilter == null || searchFilter.Matches(folder)) found.Add(folder);
                    if (view.Traversal == FolderTraversal.Deep) pending.Enqueue(folder.Id.UniqueId);
                }
            }
            return view.Page(found);
        }

        public FindItemsResults<Appointment> FindAppointments(WellKnownFolderName parentFolderName, CalendarView calendarView)
        {
            return FindAppointments(new FolderId(parentFolderName), calendarView);
        }

        /// <summary>Appointments overlapping the view's window, recurring masters expanded into their occurrences.</summary>
        public FindItemsResults<Appointment> FindAppointments(FolderId parentFolderId, CalendarView calendarView)
        {
            var box = Mailbox("FindAppointments " + parentFolderId);
            string folderId = Folder.Resolve(box, parentFolderId);
            DateTime from = Store.ToUtc(calendarView.StartDate), to = Store.ToUtc(calendarView.EndDate);
            var found = new List<Appointment>();
            foreach (var appointment in box.ItemsIn(folderId).Select(x => Item.FromXml(this, x)).OfType<Appointment>())
            {
                if (appointment.AppointmentType == AppointmentType.Exception) continue;
                var instances = appointment.AppointmentType == AppointmentType.RecurringMaster
                    ? appointment.Occurrences(box) : new[] { appointment };
                foreach (var a in instances)
                {
                    var start = (DateTime)a.GetRaw(AppointmentSchema.Start);
                    var end = (DateTime?)a.GetRaw(AppointmentSchema.End) ?? start;
                    if (start < to && (end > from || start >= from)) found.Add(a);
                }
            }
            var ordered = found.OrderBy(a => (DateTime)a.GetRaw(AppointmentSchema.Start)).ToList();
            int max = calendarView.MaxItemsReturned ?? int.MaxValue;
            return new FindItemsResults<Appointment>(ordered.Take(max).ToList(), ordered.Count, ordered.Count > max, null);
        }

        public NameResolutionCollection ResolveName(string nameToResolve)
        {
            return ResolveName(nameToResolve, ResolveNameSearchLocation.ContactsThenDirectory, false);
        }

        /// <summary>Matches the store's mailboxes (the directory) and the contacts of the mailbox by address or name.</summary>
        public NameResolutionCollection ResolveName(string nameToResolve, ResolveNameSearchLocation searchScope, bool returnContactDetails)
        {
            var box = Mailbox("ResolveName " + nameToResolve);
            string wanted = (nameToResolve ?? "").Trim();
            if (wanted.StartsWith("SMTP:", StringComparison.OrdinalIgnoreCase)) wanted = wanted.Substring(5);
            var result = new NameResolutionCollection();
            Func<string, bool> matches = s => !string.IsNullOrEmpty(s) && !string.IsNullOrEmpty(wanted)
                && (s.Equals(wanted, StringComparison.OrdinalIgnoreCase) || s.StartsWith(wanted, StringComparison.OrdinalIgnoreCase));
            // Directory matches never carry a Contact, even with returnContactDetails set, whereas
            // the EWS Managed API can return the directory entry's details.
            if (searchScope != ResolveNameSearchLocation.ContactsOnly)
                foreach (var u in box.Store.Users.Where(u => matches(u.Smtp) || matches(u.DisplayName)))
                    result.Items.Add(new NameResolution(new EmailAddress(u.DisplayName, u.Smtp, "SMTP", MailboxType.Mailbox), null));
            if (searchScope != ResolveNameSearchLocation.DirectoryOnly)
            {
                string contacts = box.WellKnownId(WellKnownFolderName.Contacts);
                foreach (var c in box.ItemsIn(contacts).Select(x => Item.FromXml(this, x)).OfType<Contact>())
                    foreach (var key in c.EmailAddresses.Keys.ToList())
                    {
                        var a = c.EmailAddresses[key];
                        if (!matches(a.Address) && !matches(c.DisplayName)) continue;
                        if (result.Items.Any(r => string.Equals(r.Mailbox.Address, a.Address, StringComparison.OrdinalIgnoreCase))) continue;
                        result.Items.Add(new NameResolution(new EmailAddress(c.DisplayName, a.Address, "SMTP", MailboxType.Contact) { Id = c.Id },
                            returnContactDetails ? c : null));
                    }
            }
            if (result.Count == 0)
                throw new ServiceResponseException(ServiceError.ErrorNameResolutionNoResults, "No results were found.");
            return result;
        }

        /// <summary>Converts between the store's id (EwsId) and its entry id forms (the id's bytes as hex or base64).</summary>
        public AlternateId ConvertId(AlternateId id, IdFormat destinationFormat)
        {
            // The id is never looked up in the store, so any text converts; entry forms are the
            // UTF-8 bytes of the store id, and EwsLegacyId and OwaId pass through unchanged, where
            // Exchange works from real entry ids.
            Mailbox("ConvertId " + id.UniqueId);
            string ews;
            switch (id.Format)
            {
                case IdFormat.HexEntryId:
                    var bytes = new byte[id.UniqueId.Length / 2];
                    for (int i = 0; i < bytes.Length; i++) bytes[i] = Convert.ToByte(id.UniqueId.Substring(i * 2, 2), 16);
                    ews = Encoding.UTF8.GetString(bytes);
                    break;
                case IdFormat.EntryId:
                case IdFormat.StoreId:
                    ews = Encoding.UTF8.GetString(Convert.FromBase64String(id.UniqueId));
                    break;
                default:
                    ews = id.UniqueId;
                    break;
            }
            string converted;
            switch (destinationFormat)
            {
                case IdFormat.HexEntryId: converted = BitConverter.ToString(Encoding.UTF8.GetBytes(ews)).Replace("-", ""); break;
                case IdFormat.EntryId:
                case IdFormat.StoreId: converted = Convert.ToBase64String(Encoding.UTF8.GetBytes(ews)); break;
                default: converted = ews; break;
            }
            return new AlternateId(destinationFormat, converted, id.Mailbox);
        }

        public PullSubscription SubscribeToPullNotifications(IEnumerable<FolderId> folderIds, int timeout, string watermark, params EventType[] eventTypes)
        {
            var box = Mailbox("SubscribeToPullNotifications");
            var ids = folderIds.Select(f => Folder.Resolve(box, f)).ToList();
            return new PullSubscription(this, ids, timeout, watermark, eventTypes, box);
        }

        public PullSubscription SubscribeToPullNotificationsOnAllFolders(int timeout, string watermark, params EventType[] eventTypes)
        {
            var box = Mailbox("SubscribeToPullNotificationsOnAllFolders");
            return new PullSubscription(this, null, timeout, watermark, eventTypes, box);
        }
    }
}
