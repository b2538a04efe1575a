/*
 * Archives one Exchange email into the CRM for a named profile: it loads the profile's settings,
 * connects to the CRM and Exchange in parallel, reads the message, and saves it as a CRM Emails
 * record. It then relates that record to the contacts, accounts and leads found by the sender's
 * and To recipients' addresses, or, if none are found, may create a lead for an incoming sender.
 * Attachments are preloaded, then uploaded to the saved record, and the message is tagged with a
 * "CRM" category. Each step runs as a task chained on the results it needs, and links are recorded
 * in a local item database and a journal file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using log4net;
using VALRABEX.Common;
using VALRABEX.Common.Model;
using VALRABEX.Common.Sync;
using VALRABEX.B.Sugar;
using VALRABEX.Sync;
using VALRABEX.Sync.Journal;
using VALRABEX.Sync.Settings;
using Microsoft.Exchange.WebServices.Data;
using System.Reflection;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
using Newtonsoft.Json.Linq;

namespace EACommand
{
    public partial class FastArchive
    {
        /// <summary>
        /// When true, every task started in this class is waited on right after it starts, so the
        /// whole archive runs one step at a time; when false the steps overlap and only the
        /// explicit waits order them.
        /// </summary>
        public static bool syncMode = false;
        private static readonly log4net.ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Backing field for OutlookDb; WriteDb locks on it, so OutlookDb must have been read at
        /// least once before any WriteDb call (DoFastArchive does this before any task that
        /// writes).
        /// </summary>
        private OutlookItemsDb odb;
        public OutlookItemsDb OutlookDb
        {
            get
            {
                // Created on first access from the shared global options and reused afterwards.
                if (odb == null)
                {
                    odb = new OutlookItemsDb(GlobalOptions.SharedInstance);
                }
                return odb;
            }
        }

        /// <summary>
        /// Set by AttachExchange from the result of Connect; it stays false if connecting throws.
        /// </summary>
        private bool isConnectedExchange;

        /// <summary>
        /// One CRM record found for an address: module is "Contacts", "Accounts" or "Leads", and
        /// forEmail is the address whose search found it.
        /// </summary>
        private struct RelItem
        {
            public string module;
            public string id;
            public string forEmail;
            public bool relSucceeded;
            public string relOutput;
        }

        public string ProfileName { get; set; }
        private ExchangeConnector _exchangeConnector;
        private ExchangeSugarSyncSettings SyncSettings;
        /// <summary>
        /// Start time of the run, used for the elapsed times logged and journalled and as the
        /// timestamp stored for the archived email.
        /// </summary>
        private DateTime FastArchiveBegins;
        private JournalFile journal;
        string scope; // scope for journalling (UEx:UCrm:ExchangeFolder:CrmModule)
        /// <summary>
        /// eAdapter is only assigned when the Exchange connection succeeds; sAdapter is used for
        /// every CRM search, save, relate and attachment upload.
        /// </summary>
        private ExchangeAdapter eAdapter;
        SugarAdapter sAdapter;

        /// <summary>
        /// Each option defaults to on and is overwritten from the profile in DoFastArchive.
        /// </summary>
        private bool optionArchiveAttachments = true;
        private bool optionFindRelatedAccount = true;
        private bool optionFindRelatedContact = true;
        private bool optionFindRelatedLead = true;
        private bool optionAutoCreateLead = true;

        /// <summary>
        /// Shared by the parallel search tasks, so every read-check-add on it happens under
        /// lock(foundRelItems); entries are unique by id regardless of module.
        /// </summary>
        List<RelItem> foundRelItems = new List<RelItem>();

        public FastArchive()
        {
        }

        private bool ReadBooleanOption(ExchangeSugarSyncSettings esss, string id, bool defaultValue)
        {
            // Only the exact value "y" reads as true; any other stored value reads as false, and a
            // missing option returns defaultValue.
            var ov = esss.OptionValues.GetOptionValueById(id, false);
            if (ov != null)
                return ov.Value == "y";
            return defaultValue;
        }

        /// <summary>
        /// Runs the archive end to end and blocks until relating, attachment upload and category
        /// update have all finished, then journals the run.
        /// </summary>
        public void DoFastArchive(string profile, string exchangeMessageId)
        {
            FastArchiveBegins = DateTime.Now;
            // Forces local resources before any other work in the run.
            ResMgr.ForceLocalResources = true;
            Log("Doing FastArchive");
            ProfileName = profile;
            SyncSettings = ExchangeSugarSyncSettings.Load(ProfileName);
            // Only the first user entry of the profile is used, for both the Exchange mailbox and
            // the CRM user.
            var uss = SyncSettings.UserSyncSettings[0];

            optionArchiveAttachments = ReadBooleanOption(SyncSettings, "Archive Emails.ArchiveEmail.ArchiveAttachments", true);
            optionFindRelatedAccount = ReadBooleanOption(SyncSettings, "Archive Emails.ArchiveEmail.FindRelatedAccount", true);
            optionFindRelatedContact = ReadBooleanOption(SyncSettings, "Archive Emails.ArchiveEmail.FindRelatedContact", true);
            optionFindRelatedLead = ReadBooleanOption(SyncSettings, "Archive Emails.ArchiveEmail.FindRelatedLead", true);
            optionAutoCreateLead = ReadBooleanOption(SyncSettings, "Archive Emails.ArchiveEmail.AutoCreateLead", true);

            // The journal is opened for writing here and closed at the end of this method, so
            // every journal entry written by the tasks below must happen before the final WhenAll
            // returns.
            journal = new JournalFile(SyncSettings.ResolveDataItemPath("journal.txt"));
            journal.AttachWrite();

            // The CRM attach runs in the background while the repositories are registered and
            // Exchange is connected; it is waited on before the first CRM search.
            var tCrmTask = Task.Run(() => AttachCrm(uss));
            if (syncMode)
            {
                tCrmTask.Wait();
            }

            var syncDefs = GlobalOptions.SharedInstance.ResolveTemplatesPath("syncdefs");
            // Registers the Exchange and Sugar repository descriptions from the syncdefs
            // templates; the Sugar "Emails" definition is what the new destination item below is
            // built from.
            RepositoryInfo.knownRepositories["Exchange"] = RepositoryInfo.Init(syncDefs, new string[] { }, "Exchange");
            RepositoryInfo.knownRepositories["Sugar"] = RepositoryInfo.Init(syncDefs, new string[] { }, "Sugar");
            var tExchangeTask = Task.Run(() => AttachExchange(uss));
            if (syncMode)
            {
                tExchangeTask.Wait();
            }

            // SrcAdapter is read here right after starting the Exchange task, so outside syncMode
            // eAdapter may still be null; AttachExchange assigns SrcAdapter itself once it
            // connects.
            SyncUtils.SrcAdapter = eAdapter;
            EmailMessage msg = null;
            DataItem src = null;
            // Reading the message continues from the Exchange connection, since it needs eAdapter;
            // it also sets scope, which all later journal entries extend.
            var tRead = tExchangeTask.ContinueWith((a) =>
            {
                src = ReadExchangeMessage(exchangeMessageId);
                // The Exchange item is taken from the "_Item" entry of the read data item; a null
                // here would fail at the scope line.
                msg = src["_Item"] as EmailMessage;
                scope = $"{uss.ExchangeUserId}:{uss.SugarUserId}:{msg.ParentFolderId}:/ArchiveEmail";
            });
            if (syncMode)
            {
                tRead.Wait();
            }
            // Preloading starts as soon as the message is read, overlapping the CRM searches and
            // save, so attachment content is ready by the time the record exists.
            var tAttachments = tRead.ContinueWith((a) =>
            {
                PreloadAttachments(msg).Wait();
            });
            if (syncMode)
            {
                tAttachments.Wait();
            }

            // prepare dst
            var dst = new DataItem(RepositoryInfo.knownRepositories["Sugar"]["Emails"], null, DateTime.Now);

            // The sender, recipients and From details below all need msg, so the read must be
            // complete here even outside syncMode.
            tRead.Wait();

            var OwDb = OutlookDb;

            // Null results become empty strings so the comparison and lead creation below never
            // see null.
            var emailAddress = ExchangeAdapter.ResolveSMTPAddress(msg.From) ?? "";
            var senderName = ExchangeAdapter.ResolveSMTPName(msg.From) ?? "";
            SyncUtils.Log($"Resolved email 'From' address: {emailAddress}");
            List<string> emails = new List<string>();
            bool isIncoming = !msg.IsFromMe;
            if ((eAdapter.Connector.Email ?? "").ToLower() == emailAddress.ToLower())
            {
                isIncoming = false;
            }
            // Search addresses are the sender plus each To recipient; Cc and Bcc addresses are not
            // searched.
            emails.Add(emailAddress);
            foreach (var r in msg.ToRecipients)
            {
                emails.Add(ExchangeAdapter.ResolveSMTPAddress(r));
            }

            // The CRM must be attached before FindRelatedItems uses sAdapter, so this wait holds
            // in both modes.
            tCrmTask.Wait();
            var tRel = FindRelatedItems(emails);
            // FillEmailData reads foundRelItems to pick the parent contact, so every search must
            // finish before the record is written.
            tRel.Wait();

            // Saving the record gives dst its Id, which the relate, lead and attachment steps all
            // use; that is why tWrite is waited on before those steps are started.
            var tWrite = Task.Run(() => {
                FillEmailData(msg, dst);
            });
            // The category update only needs the message, but is chained after the save so the
            // email is tagged only after the CRM record is written.
            var tMsgUpdate = tWrite.ContinueWith((prev) =>
            {
                SetCategories(msg);
            });
            if (syncMode)
            {
                tWrite.Wait();
            }

            // Needed to create the crm record
            tWrite.Wait();

            // Attachments are uploaded after both the preload and the save: the continuation is
            // created after the wait on tWrite, so dst.Id is already set.
            var tAttachUpdate = tAttachments.ContinueWith((prevResp) =>
            {
                ArchiveAttachments(msg, dst).Wait();
            });
            if (syncMode)
            {
                tAttachUpdate.Wait();
            }

            tRel.Wait();
            Log($"Done FindRelatedItems, found: {foundRelItems.Count} items");

            Task tAutoCreate;
            // Found records are related to the new email; only when nothing was found is creating
            // a lead considered.
            if (foundRelItems.Count > 0)
                tAutoCreate = RelateToFoundItems(exchangeMessageId, dst);
            else
            {
                // AutoCreateLead task
                tAutoCreate = Task.Run(() =>
                {
                    // A lead is created only for an incoming email and only when AutoCreateLead is
                    // on; the log in the else branch is the only output for the other case.
                    if (isIncoming)
                    {
                        if (optionAutoCreateLead)
                        {
                            Log("BAutoCreateNewLead");
                            AutoCreateNewLead(exchangeMessageId, emailAddress, senderName, dst);
                            Log("EAutoCreateNewLead");
                        }
                    }
                    else
                    {
                        Log("Incoming email, don't create a lead");
                    }
                });
            }
            if (syncMode)
            {
                tAutoCreate.Wait();
            }

            // Waits for attachment upload, relating or lead creation, and the category update
            // before the journal is written and closed.
            Task.WhenAll(new Task[]
            {
                tAttachUpdate, tAutoCreate, tMsgUpdate
            }).Wait();

            // journaling
            System.TimeSpan jduration = DateTime.Now - FastArchiveBegins;
            // The journal entry uses the saved record's name (the subject), or an empty string if
            // it was never set.
            string jdstName = dst["name"]?.ToString() ?? "";
            journal.WriteJournal(scope, JournalActions.UpdateSugar, FastArchiveBegins, jduration, jdstName, ExchangeSyncDirection.None, "Emails", "Emails", exchangeMessageId, dst.Id);
            journal.CloseJournal();
            {
                var dur = DateTime.Now - FastArchiveBegins;
                string message = $"Done FastArchive done in: {dur.ToString()}";
                Log(message);
            }
        }

        /// <summary>
        /// Writes each message both to the log4net debug level and to the console.
        /// </summary>
        private void Log(string txt)
        {
            log.Debug(txt);
            Console.WriteLine(txt);
        }

        /// <summary>
        /// For each address, starts three tasks that search Contacts, Accounts and Leads and add
        /// the hits to foundRelItems; returns one task that completes when all of them have.
        /// </summary>
        private Task FindRelatedItems(List<string> emails)
        {
            var allTasks = new List<Task>();
            // eml is a new variable per iteration, so each task sees its own address.
            foreach (var eml in emails)
            {
                var cTask = Task.Run(() =>
                {
                    // With FindRelatedContact off, the contact search task does nothing and ends
                    // at once.
                    if (!optionFindRelatedContact)
                    {
                        return;
                    }

                    var cBegin = DateTime.Now;
                    Log($"Searching Contacts for {eml}");
                    var ids = sAdapter.SugarWrapper.SearchCrmItemsByEmail("Contacts", eml);
                    Log($"Found {ids.Count} Contacts for {eml}");
                    foreach (var id in ids)
                    {
                        lock(foundRelItems)
                        {
                            // The duplicate check is by id only, so a record found through two
                            // addresses is kept once, with the forEmail of whichever search added
                            // it first.
                            bool inFoundAlready = false;
                            foreach(var frev in foundRelItems)
                            {
                                if (frev.id == id)
                                {
                                    inFoundAlready = true;
                                    break;
                                }
                            }
                            if(!inFoundAlready)
                                foundRelItems.Add(new RelItem { id = id, forEmail = eml, module = "Contacts" });
                        }

                        // also search for related accounts
                        if (optionFindRelatedAccount)
                        {
                            Log($"Looking for Contact.Account for {eml}");
                            // For each found contact, its account is fetched by contact id; a
                            // contact with no account_id gives an empty string and adds nothing.
                            string accId = SyncUtils.DstAdapter.GetItemById("Contacts", id)["account_id"]?.ToString() ?? "";
                            Log($"Got Contact.Account: {accId} for {eml}");
                            if (!string.IsNullOrEmpty(accId))
                            {
                                lock (foundRelItems)
                                {
                                    bool fndAlready = false;
                                    foreach (var frev in foundRelItems)
                                    {
                                        if (frev.id == accId)
                                        {
                                            fndAlready = true;
                                            break;
                                        }
                                    }
                                    if (!fndAlready)
                                        foundRelItems.Add(new RelItem { id = accId, forEmail = eml, module = "Accounts" });
                                }
                            }
                            // This timing line is logged per contact and only when the account
                            // lookup is on, so it appears once for each contact found.
                            Log($"Done searching Contacts&Accounts for {eml} in {(DateTime.Now - cBegin).ToString()}");
                        }
                    }
                });
                allTasks.Add(cTask);

                // In syncMode each search finishes before the next one starts.
                if (syncMode) cTask.Wait();

                allTasks.Add(Task.Run(() =>
                {
                    // With FindRelatedAccount off, neither this direct account search nor the
                    // contact-account lookup above runs.
                    if (!optionFindRelatedAccount)
                    {
                        return;
                    }
                    var aBegin = DateTime.Now;
                    Log($"Searching Accounts for {eml}");
                    var ids = sAdapter.SugarWrapper.SearchCrmItemsByEmail("Accounts", eml);
                    Log($"Found {ids.Count} Accounts for {eml}");
                    foreach (var id in ids)
                    {
                        lock (foundRelItems)
                        {
                            bool inFoundAlready = false;
                            foreach (var frev in foundRelItems)
                            {
                                if (frev.id == id)
                                {
                                    inFoundAlready = true;
                                    break;
                                }
                            }
                            if (!inFoundAlready)
                                foundRelItems.Add(new RelItem { id = id, forEmail = eml, module = "Accounts" });
                        }
                    }
                    Log($"Done Searching Accounts for {eml} in {(DateTime.Now - aBegin).ToString()}");
                }));

                // The task just added is the last element, so this waits on the account search.
                if (syncMode) allTasks[allTasks.Count - 1].Wait();

                // even though we're autocreating leads, still relate emails to existing leads
                allTasks.Add(Task.Run(() =>
                {
                    // Runs even when leads are auto-created, so existing leads are still related
                    // to the email.
                    if (!optionFindRelatedLead)
                    {
                        return;
                    }
                    var eBegin = DateTime.Now;
                    Log($"Searching Leads for {eml}");
                    var ids = sAdapter.SugarWrapper.SearchCrmItemsByEmail("Leads", eml);
                    Log($"Found {ids.Count} Leads for {eml}");
                    foreach (var id in ids)
                    {
                        lock (foundRelItems)
                        {
                            bool inFoundAlready = false;
                            foreach (var frev in foundRelItems)
                            {
                                if (frev.id == id)
                                {
                                    inFoundAlready = true;
                                    break;
                                }
                            }
                            if (!inFoundAlready)
                                foundRelItems.Add(new RelItem { id = id, forEmail = eml, module = "Leads" });
                        }
                    }
                    Log($"Done Searching Leads for {eml} in {(DateTime.Now - eBegin).ToString()}");
                }));

                if (syncMode) allTasks[allTasks.Count - 1].Wait();
            }

            // WhenAll over all per-address tasks; with an empty address list it completes at once.
            return Task.WhenAll(allTasks);
        }

        /// <summary>
        /// Relates the saved email to every found record in parallel, writing the database link and
        /// a journal entry for each relation that succeeds; returns when all have been tried.
        /// </summary>
        private Task RelateToFoundItems(string messageId, DataItem dst)
        {
            List<Task> allTasks = new List<Task>();
            foreach (var frev in foundRelItems)
            {
                var t = Task.Run(() =>
                {
                    var r1Begin = DateTime.Now;
                    Log($"BRel to {frev.module}/{frev.forEmail}");
                    var rel = frev;
                    // The relation is treated as successful only when RelateTo returns a non-empty
                    // string; an empty or null result is only logged.
                    var relRes = sAdapter.SugarWrapper.RelateTo(frev.module, frev.id, "Emails", dst.Id);
                    if (!string.IsNullOrEmpty(relRes))
                    {
                        rel.relSucceeded = true;
                        rel.relOutput = relRes;
                        var wBegin = DateTime.Now;
                        Log($"BDbRel");
                        // messageId differs from dst.Id, so WriteDb appends this record to the
                        // message's relids, relnames and reltypes, with the address as its name.
                        WriteDb(messageId, DateTime.Now, frev.forEmail, dst.Id, frev.module, frev.id);
                        Log($"EDbRel: {(DateTime.Now - wBegin).ToString()}");
                        // Each module gets its own journal scope, such as scope +
                        // "/RelateItemsEmailsContacts".
                        var tScope = $"{scope}/RelateItemsEmails{frev.module}";
                        journal.WriteJournal(tScope, JournalActions.UpdateSugar2, System.DateTime.Now, System.TimeSpan.Zero,
                            $"{dst["name"]}/{frev.forEmail}", ExchangeSyncDirection.None, "Emails", frev.module, dst.Id, frev.id);
                    }
                    Log($"ERel to {frev.module}/{frev.forEmail}:{relRes} :{(DateTime.Now - r1Begin).ToString()}");
                });
                allTasks.Add(t);
            }

            return Task.WhenAll(allTasks);
        }

        /// <summary>
        /// Copies the message fields onto dst, saves it to the CRM so dst gets its Id, and stores
        /// the CRM id against the Exchange item in the local database; in demo mode it returns
        /// before doing any of this, so dst is not saved.
        /// </summary>
        private void FillEmailData(EmailMessage msg, DataItem dst)
        {
            if (SynchAdapter.DemoMode)
            {
                return;
            }
            Log("BFillEmailData");
            dst["name"] = msg.Subject;
            dst["description_html"] = msg.Body;
            dst["description"] = msg.Body;
            dst["status"] = "archived";
            // Direction comes only from IsFromMe here, unlike isIncoming in DoFastArchive, which
            // also checks the connected mailbox address.
            dst["type"] = msg.IsFromMe ? "out" : "inbound";
            dst["from_addr"] = ExchangeAdapter.ResolveSMTPAddress(msg.From);
            dst["from_addr_name"] = ExchangeAdapter.ResolveSMTPAddressName(msg.From);
            dst["from_name"] = ExchangeAdapter.ResolveSMTPName(msg.From);
            dst["to_addrs"] = ExchangeAdapter.ResolveSMTPAddresses(msg.ToRecipients);
            dst["to_addrs_names"] = ExchangeAdapter.ResolveSMTPAddressNames(msg.ToRecipients);
            dst["cc_addrs"] = ExchangeAdapter.ResolveSMTPAddresses(msg.CcRecipients);
            dst["cc_addrs_names"] = ExchangeAdapter.ResolveSMTPAddressNames(msg.CcRecipients);
            dst["bcc_addrs"] = ExchangeAdapter.ResolveSMTPAddresses(msg.BccRecipients);
            dst["bcc_addrs_names"] = ExchangeAdapter.ResolveSMTPAddressNames(msg.BccRecipients);
            // The sent time is stored in UTC.
            dst["date_sent"] = msg.DateTimeSent.ToUniversalTime();
            dst["message_id"] = msg.InternetMessageId;

            // The first Contacts entry in foundRelItems becomes the email's parent; with no
            // contact found, no parent is set.
            foreach(var frev in foundRelItems)
            {
                if (frev.module == "Contacts")
                {
                    dst["parent_type"] = frev.module;
                    dst["parent_id"] = frev.id;
                    break;
                }
            }

            Log("SFillEmailData");
            sAdapter.SaveItem(dst);

            var wBegin = DateTime.Now;
            Log($"BWriteDb");
            string exchangeItemId = msg.Id.UniqueId;
            // The Exchange item id is passed both as email id and as from id, so WriteDb takes the
            // branch that sets crmid and timestamp for the item.
            WriteDb(exchangeItemId, FastArchiveBegins, msg.Subject, exchangeItemId, "Emails", dst.Id);
            Log($"EWriteDb: {(DateTime.Now - wBegin).ToString()}");
            Log("EFillEmailData");
        }

        /// <summary>
        /// Adds the "CRM" category and saves the message only when it is missing, so a second
        /// archive of the same message does not update it again.
        /// </summary>
        private void SetCategories(EmailMessage msg)
        {
            var tBegin = DateTime.Now;
            Log("BSetCategories");
            bool saveNeeded = false;
            if (!msg.Categories.Contains("CRM"))
            {
                msg.Categories.Add("CRM");
                saveNeeded = true;
            }
            if (saveNeeded)
            {
                // AlwaysOverwrite saves the change even if the item was modified on the server in
                // the meantime.
                msg.Update(ConflictResolutionMode.AlwaysOverwrite);
            }
            Log($"ESetCategories: {(DateTime.Now - tBegin).ToString()}");
        }

        /// <summary>
        /// Starts one upload task per file attachment; other attachment kinds are skipped.
        /// </summary>
        private Task ArchiveAttachments(EmailMessage msg, DataItem dst)
        {
            var results = new List<Task>();
            foreach (Attachment attachment in msg.Attachments)
            {
                if (attachment is FileAttachment)
                {
                    FileAttachment fileAttachment = attachment as FileAttachment;
                    var t = Task.Run(() =>
                    {
                        ArchiveAttachment(fileAttachment, dst);
                    });
                    results.Add(t);
                    if (syncMode)
                    {
                        t.Wait();
                    }
                }
            }
            return Task.WhenAll(results);
        }
        /// <summary>
        /// Does nothing when ArchiveAttachments is off; otherwise uploads the loaded content under
        /// the email record, using the attachment name for both name arguments.
        /// </summary>
        private void ArchiveAttachment(FileAttachment attachment, DataItem dst)
        {
            if (optionArchiveAttachments)
            {
                var tBegin = DateTime.Now;
                Log($"BArchiving attachment: {attachment.Name} : {attachment.ContentType}");

                // attachment.Content is filled by the Load call in PreloadAttachments, which runs
                // under the same option.
                sAdapter.SugarWrapper.ArchiveCrmAttachment("Emails", dst.Id, attachment.Name, attachment.Name, attachment.ContentType, attachment.Content);
                Log($"EArchiving attachment: {attachment.Name} : {attachment.ContentType} :{(DateTime.Now - tBegin).ToString()}");
            }
        }
        /// <summary>
        /// Loads every attachment's content in parallel when attachment archiving is on; otherwise
        /// it returns an already completed task.
        /// </summary>
        private Task PreloadAttachments(EmailMessage msg)
        {
            AttachmentCollection attachments = msg.Attachments;
            var loadTasks = new List<Task>();
            if (optionArchiveAttachments)
            {
                foreach (Attachment attachment in attachments)
                {
                    var t = Task.Run(() =>
                    {
                        var tBegin = DateTime.Now;
                        Log($"BPreloadAttachments: {attachment.Name}");
                        attachment.Load();
                        Log($"EPreloadAttachments: {attachment.Name}{(DateTime.Now - tBegin).ToString()}");
                    });
                    if (syncMode)
                    {
                        t.Wait();
                    }

                    loadTasks.Add(t);
                }
            }
            return Task.WhenAll(loadTasks);
        }
        /// <summary>
        /// Creates a lead for the sender, relates it to the email, records the link locally and
        /// writes two journal entries; returns true only when the lead was created.
        /// </summary>
        private bool AutoCreateNewLead(string messageId, string emailAddress, string senderName, DataItem dst)
        {
            var tBegin = DateTime.Now;
            Log($"BCreateNewLead {senderName} {emailAddress}");

            // With first set to "fl", the first word becomes the first name and the rest the last
            // name; for "Ann Marie Lee" fn is "Ann" and ln is "Marie Lee".
            string first = "fl";
            string fn = ""; string ln = senderName;
            // A one-word name such as "Lee" leaves fn empty and ln "Lee"; an empty name leaves
            // both empty.
            if (!String.IsNullOrEmpty(senderName))
            {
                string[] parts = senderName.Split(' ');
                if (parts.Length > 1)
                {
                    // Everything after the first space is kept as it is, including any further
                    // spaces.
                    string c = senderName.Substring(parts[0].Length + 1);
                    if (first == "fl")
                    {
                        fn = parts[0];
                        ln = c;
                    }
                    else
                    {
                        ln = parts[0];
                        fn = c;
                    }
                }
            }
            // Field keys carry the "leads." prefix for CreateNewItem.
            var changes = new Hashtable();
            changes.Add("leads.first_name", fn);
            changes.Add("leads.last_name", ln);
            changes.Add("leads.email1", emailAddress);

            SyncUtils.Log(string.Format("Creating new lead: f: {0}, l: {1}, @: {2}", fn, ln, emailAddress));
            var newLead = SyncUtils.CreateNewItem(SyncUtils.DstAdapter, "Leads", changes);
            Log($"ECreateNewLead.CreateNewItem {senderName} {emailAddress}");
            if (newLead != null)
            {
                // The address is also set on the returned lead item before relating.
                newLead["email1"] = emailAddress;
                SyncUtils.DstAdapter.RelateItems("relate_to_lead", dst, newLead);
                Log($"ECreateNewLead.RelateItems {senderName} {emailAddress}");

                var wBegin = DateTime.Now;
                Log($"BDbRel");
                WriteDb(messageId, DateTime.Now, emailAddress, dst.Id, "Leads", newLead.Id);
                Log($"EDbRel: {(DateTime.Now - wBegin).ToString()}");

                // Update the journal
                string tAutoScope = $"{scope}/AutoCreateLeads";
                // One entry records the lead creation and one the email-to-lead relation, each
                // under its own sub-scope of scope.
                journal.WriteJournal(tAutoScope, JournalActions.UpdateSugar3, DateTime.Now, TimeSpan.Zero,
                    $"{senderName}", ExchangeSyncDirection.None, "Leads", "Leads", messageId, newLead.Id);

                string tRelScope = $"{scope}/RelateItemsEmailsLeads";
                journal.WriteJournal(tRelScope, JournalActions.UpdateSugar2, DateTime.Now, TimeSpan.Zero,
                    $"{dst["name"]}/{senderName}", ExchangeSyncDirection.None, "Emails", "Leads", dst.Id, newLead.Id);

                return true;
            }
            Log($"ECreateNewLead; lead not created {senderName} {emailAddress} :{(DateTime.Now - tBegin).ToString()}");
            return false;
        }

        /// <summary>
        /// Builds the Exchange connector from the profile's connection settings, with the first
        /// user's Exchange id as the mailbox email, and connects; on success it creates eAdapter
        /// and makes it the sync source.
        /// </summary>
        private bool AttachExchange(UserSyncSettings uss)
        {
            var tBegin = DateTime.Now; Log("BAttachExchange");
            _exchangeConnector = new ExchangeConnector
            {
                ExchangeVersion = SyncSettings.ExchangeConnectionSettings.ExchangeVersion,
                Url = SyncSettings.ExchangeConnectionSettings.Url,
                Domain = SyncSettings.ExchangeConnectionSettings.Domain,
                TenantId = SyncSettings.ExchangeConnectionSettings.TenantId,
                Password = SyncSettings.ExchangeConnectionSettings.Password,
                User = SyncSettings.ExchangeConnectionSettings.User,
                Email = SyncSettings.UserSyncSettings[0].ExchangeUserId,
                HttpProxy = SyncSettings.ExchangeConnectionSettings.HttpProxy,
                HttpProxyUser = SyncSettings.ExchangeConnectionSettings.HttpProxyUser,
                HttpProxyPassword = SyncSettings.ExchangeConnectionSettings.HttpProxyPassword,
                HttpProxyServer = SyncSettings.ExchangeConnectionSettings.HttpProxyServer,
                HttpProxyPort = SyncSettings.ExchangeConnectionSettings.HttpProxyPort,
                DisableSsl3 = SyncSettings.ExchangeConnectionSettings.DisableSsl3
            };
            try
            {
                // Exceptions from connecting or creating the adapter are written to the console
                // and swallowed; the method then returns false.
                isConnectedExchange = _exchangeConnector.Connect();

                if (isConnectedExchange)
                {
                    eAdapter = new ExchangeAdapter(_exchangeConnector);
                    SyncUtils.SrcAdapter = eAdapter;
                }
            }
            catch (Exception ex)
            {
                System.Console.Write("Error creating exchange adapter: " + ex.ToString());
            }
            Log($"EAttachExchange: {isConnectedExchange} :{(DateTime.Now - tBegin).ToString()}");
            return isConnectedExchange;
        }
        
        /// <summary>
        /// Reads the message through the adapter's "Emails" mapping; it needs eAdapter, so it only
        /// runs after AttachExchange.
        /// </summary>
        private DataItem ReadExchangeMessage(string messageId)
        {
            var tBegin = DateTime.Now;
            Log("BReadExchangeMessage");
            var message = eAdapter.GetItemById("Emails", messageId);
            Log($"EReadExchangeMessage {(DateTime.Now - tBegin).ToString()}");
            return message;
        }

        /// <summary>
        /// Takes one of two paths: when emailId equals fromid the item gets its crmid and
        /// timestamp; otherwise toid, name and tomod are appended to the item's relation lists.
        /// </summary>
        private void WriteDb(string emailId, DateTime timestamp, string name, string fromid, string tomod, string toid)
        {
            // Serializes all database writes from the parallel relate, lead and save tasks, so the
            // read-append-write in UpdateDbProperty is not interleaved.
            lock (odb)
            {
                var internetId = emailId;
                if (internetId == fromid) // can be different!
                {
                    OutlookDb.SetProperty(internetId, "crmid", toid);
                    // The timestamp is stored in "yyyy-MM-dd HH:mm:ss" form.
                    OutlookDb.SetProperty(internetId, "timestamp", (timestamp.ToString("yyyy-MM-dd HH:mm:ss") ?? ""));
                }
                else
                {
                    UpdateDbProperty(internetId, "relids", toid);
                    UpdateDbProperty(internetId, "relnames", name);
                    UpdateDbProperty(internetId, "reltypes", tomod);
                }
            }
        }

        /// <summary>
        /// Appends val to a ';'-separated list: stored "a" plus "b" becomes "a;b", and an empty or
        /// missing value becomes just "b".
        /// </summary>
        private void UpdateDbProperty(string itemId, string name, string val)
        {
            var prev = OutlookDb.GetProperty(itemId, name);
            var prevAddition = string.IsNullOrEmpty(prev) ? "" : ";";
            OutlookDb.SetProperty(itemId, name, prev + prevAddition + val);
        }

    }
}
