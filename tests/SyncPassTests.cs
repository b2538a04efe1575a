/*
 * Drives whole sync passes of a freshly saved two-rule profile, one rule from CRM to mailbox and
 * one back, against a CRM server started per test and a file-based mailbox store. Start writes the
 * store and the profile, then Restart loads the profile from disk into a new SyncProcessor and
 * starts the user's monitor; separate adapters then create or change contacts on each side. Pass
 * runs one static iteration and finishes the processor, so each later pass needs a Restart first.
 * After passes the tests read the pairing history through Pair and the journals through Journal.
 * Dispose finishes the last processor and stops the CRM server.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using FastSync;
using VALRABEX.B.Sugar;
using VALRABEX.Common.Model;
using VALRABEX.Common.Sync;
using VALRABEX.Sync;
using VALRABEX.Sync.Journal;
using VALRABEX.Sync.Processor;
using VALRABEX.Sync.Settings;
using Xunit;

/// <summary>
/// Sync passes of a profile shaped like the sample one (rules ContactsS2E and ContactsE2S of one
/// user pair on the Contacts folder) on the stand-ins: a SugarCRM server of the test's own and a
/// mailbox store. The licence manager refuses every user on this machine, so every test begins
/// behind that check: the processor is made as SyncProcessor.IterationsInit makes it, and the
/// user's monitor is started as the configurator's Process button starts it.
/// </summary>
[Collection("Product")]
public class SyncPassTests : IClassFixture<SyncService>, IDisposable
{
    /// <summary>
    /// The shared global options decide DataRoot and the settings folder, so every profile and
    /// mailbox store lands there under a GUID folder.
    /// </summary>
    private readonly GlobalOptions go = GlobalOptions.SharedInstance;
    /// <summary>
    /// Its constructor starts the server and waits for its first output line before the test goes
    /// on.
    /// </summary>
    private readonly SugarServer server = new SugarServer();
    private readonly string profilePath = Path.Combine(GlobalOptions.SharedInstance.DataRoot, Guid.NewGuid().ToString("N"));
    // Of its own per test: the Exchange connector keeps folder ids per mailbox and path for the process.
    private readonly string mailUser = "sally" + Guid.NewGuid().ToString("N") + "@example.test";
    private SyncProcessor processor;
    private SynchAdapter crm;
    private ExchangeAdapter exchange;

    public void Dispose()
    {
        // The processor is finished before the server it talks to is stopped.
        processor.Finish();
        server.Dispose();
    }

    /// <summary>
    /// Saves the profile, makes its processor and starts the user's monitor (SyncProcessor.StartMonitors(user)),
    /// with adapters of the user's own on each side to make and read the contacts.
    /// </summary>
    private void Start(bool fastSync, string syncDeleted = "n")
    {
        // Tab-separated accounts for the mailbox store: an admin that the connection logs in as,
        // and this test's mailbox user with a display name.
        string store = Path.Combine(go.GetAppGlobalSettingsFolder(), "ews-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(store);
        File.WriteAllText(Path.Combine(store, "users.txt"), "admin@example.test\tpw\n" + mailUser + "\tpw\tSally Smith\n");
        ExchangeSugarSyncSettings ess = ExchangeSugarSyncSettings.CreateNew(go);
        // EnableSyncExtension follows fastSync; the delete test checks that it yields a
        // SugarSyncCacheProvider as CrmCache.
        ess.CrmConnectionSettings = new SugarSettingsXml { URL = server.Url, Login = "admin", Password = "adminpw", EnableSyncExtension = fastSync };
        // The store folder is given as a file URI.
        ess.ExchangeConnectionSettings.Url = new Uri(store).AbsoluteUri;
        ess.ExchangeConnectionSettings.User = "admin@example.test";
        ess.ExchangeConnectionSettings.Password = "pw";
        // Pairs this test's mailbox user with the plain CRM user from the server's users.txt.
        UserSyncSettings uss = new UserSyncSettings { ExchangeUserId = mailUser, SugarUserId = "sally", ExchangeSugarSyncSettings = ess };
        ess.UserSyncSettings.Add(uss);
        foreach (string template in new[] { "ContactsS2E", "ContactsE2S" })
        {
            SyncItemSetting item = new SyncItemSetting { TemplateId = template, Name = template, ExchangeFolder = new ExchangeFolder { Path = new VALRABEX.Sync.StringList() } };
            item.ExchangeFolder.Path.FromPath("Contacts");
            uss.AddSyncItem(item);
            // "n" by default; only the delete test passes "y" so deletions are carried over.
            item.SetOptionValue("SyncDeleted", syncDeleted);
        }
        ess.Save(profilePath);
        // Loading the saved file rather than reusing ess means the processor sees exactly what a
        // new agent run would read.
        Restart();
        crm = CrmBackendFactory.Factory.CreateCrmAdapter(ess.CrmConnectionSettings, "sally", false);
        // Uses the connection of the user taken from the processor's loaded settings, so it only
        // works after Restart.
        exchange = new ExchangeAdapter((ExchangeConnector)User.ActiveConnection);
        // Items the test saves through this adapter go into the rules' Contacts folder.
        Assert.True(exchange.Connector.SetRootFolderByPath(User.AllSyncSettings[0].ExchangeFolder.Path));
    }

    /// <summary>The processor of the saved profile, as a new agent run makes it.</summary>
    private void Restart()
    {
        // Closes the previous processor before a new one replaces it.
        if (processor != null) processor.Finish();
        ExchangeSugarSyncSettings settings = ExchangeSugarSyncSettings.Load(profilePath);
        processor = new SyncProcessor { TemplateInfo = ExchangeSyncTemplatesInfo.Load(settings), SyncSettings = settings };
        CrmBackendFactory.Factory.ProcessorInit(processor);
        Assert.True(CrmBackendFactory.Factory.InitConnector(null, settings.CrmConnectionSettings, true));
        processor.StartMonitors(User);
    }

    /// <summary>
    /// The profile holds a single user pair, so the first entry is the one Start added.
    /// </summary>
    private UserSyncSettings User { get { return processor.SyncSettings.UserSyncSettings[0]; } }

    private SyncItemSetting Rule(string templateId)
    {
        // Single also asserts that each template id occurs in exactly one rule.
        return User.AllSyncSettings.Single(i => i.TemplateId == templateId);
    }

    /// <summary>One pass as the agent's SyncProcessor.IterationsStep runs it, then the journals closed.</summary>
    private void Pass()
    {
        // Static, so it runs over the processor set up by the last Restart; Finish then closes the
        // journals for Journal to read.
        SyncProcessor.IterationsStep();
        processor.Finish();
    }

    private string Pair(string id, string fromRule)
    {
        // Filled by ref but not needed; only the paired id is returned.
        DateTime own = DateTime.MinValue, mirror = DateTime.MinValue;
        SQLiteHistoryAdapter history = PerUserHistoryAdapter.InitHistoryAdapter(User);
        // The rule's scope picks the direction: with ContactsS2E the CRM id yields the mailbox
        // copy's id, with ContactsE2S the reverse.
        string pair = history.FindPairTyped(id, "Contacts", Rule(fromRule).GetScope(), "Contacts", ref own, ref mirror);
        history.Finish();
        return pair;
    }

    private DataItem NewCrmContact(string first, string title)
    {
        // Created without an id; the tests rely on SaveItem setting Id, which they then pass to
        // Pair and the journal checks.
        DataItem contact = new DataItem(RepositoryInfo.Get("Sugar")["Contacts"], null, DateTime.Now);
        contact["first_name"] = first;
        // A fixed last name per side makes each contact's origin visible in the journal's name
        // column.
        contact["last_name"] = "Crm";
        contact["title"] = title;
        crm.SaveItem(contact);
        return contact;
    }

    private DataItem NewExchangeContact(string first, string title)
    {
        DataItem contact = new DataItem(RepositoryInfo.Get("Exchange")["Contacts"], null, DateTime.Now);
        contact["FirstName"] = first;
        contact["LastName"] = "Ews";
        contact["JobTitle"] = title;
        exchange.SaveItem(contact);
        return contact;
    }

    private List<StringDictionary> Journal(string name)
    {
        JournalFile journal = new JournalFile(processor.SyncSettings.ResolveDataItemPath(name), go);
        journal.AttachRead();
        List<StringDictionary> rows = new List<StringDictionary>();
        // Rows whose action cell equals the action column name are header rows and are skipped.
        journal.ReadNew(f => { if (f[JournalEntry.COL_ACTION] != JournalEntry.COL_ACTION) rows.Add(f); });
        journal.CloseJournal();
        return rows;
    }

    private static void AssertRow(List<StringDictionary> rows, string action, string direction, string fromId, string toId, string name)
    {
        // Single requires exactly one row matching all five columns.
        Assert.Single(rows, r => r[JournalEntry.COL_ACTION] == action && r[JournalEntry.COL_DIRECTION] == direction
            && r[JournalEntry.COL_FROMID] == fromId && r[JournalEntry.COL_TOID] == toId && r[JournalEntry.COL_NAME] == name);
    }

    [Fact]
    public void PassesMoveContactsBothWaysAndCarryTheirUpdates()
    {
        Start(false);
        DataItem fromCrm = NewCrmContact("Carl", "Buyer");
        DataItem fromExchange = NewExchangeContact("Eve", "Seller");

        Pass();

        string copyInExchange = Pair(fromCrm.Id, "ContactsS2E");
        Assert.Equal(new object[] { "Carl", "Crm", "Buyer" }, new[] { "FirstName", "LastName", "JobTitle" }.Select(f => exchange.GetItemById("Contacts", copyInExchange)[f]));
        string copyInCrm = Pair(fromExchange.Id, "ContactsE2S");
        DataItem read = crm.GetItemById("Contacts", copyInCrm);
        Assert.Equal(new object[] { "Eve", "Ews", "Seller" }, new[] { "first_name", "last_name", "title" }.Select(f => read[f]));
        // The CRM copy is assigned to the user the CRM adapter logged in as.
        Assert.Equal(((SugarAdapter)crm).SugarWrapper.UserId, read["assigned_user_id"]);
        List<StringDictionary> rows = Journal("journal.txt");
        Assert.Equal(2, rows.Count);
        AssertRow(rows, "New", "S2E", fromCrm.Id, copyInExchange, "Crm Carl");
        AssertRow(rows, "New", "E2S", fromExchange.Id, copyInCrm, "Eve Ews");

        // The CRM keeps whole seconds: the update lands after the first pass's watermark.
        Thread.Sleep(1100);
        // The first Pass finished the processor, so a fresh one is needed before the second pass.
        Restart();
        // Re-read so the edit starts from the stored version.
        fromCrm = crm.GetItemById("Contacts", fromCrm.Id);
        fromCrm["title"] = "Chief buyer";
        crm.SaveItem(fromCrm);
        fromExchange = exchange.GetItemById("Contacts", fromExchange.Id);
        fromExchange["JobTitle"] = "Chief seller";
        exchange.SaveItem(fromExchange);

        Pass();

        Assert.Equal("Chief buyer", exchange.GetItemById("Contacts", copyInExchange)["JobTitle"]);
        Assert.Equal("Chief seller", crm.GetItemById("Contacts", copyInCrm)["title"]);
        rows = Journal("journal.txt");
        // The journal keeps earlier rows: 2 New rows from the first pass plus 2 Sync rows give 4.
        Assert.Equal(4, rows.Count);
        AssertRow(rows, "Sync", "S2E", fromCrm.Id, copyInExchange, "Crm Carl");
        AssertRow(rows, "Sync", "E2S", fromExchange.Id, copyInCrm, "Eve Ews");
        Assert.Empty(Journal("journal.errors.txt"));
    }

    [Fact]
    public void WithFastSyncADeletedCrmContactRemovesTheCopyThePassCreated()
    {
        Start(true, "y");
        // With fastSync on, the CRM cache is the sync-extension provider.
        Assert.IsType<SugarSyncCacheProvider>(processor.CrmCache);
        DataItem fromCrm = NewCrmContact("Dan", "Buyer");
        Pass();
        string copyInExchange = Pair(fromCrm.Id, "ContactsS2E");
        Assert.NotNull(exchange.GetItemById("Contacts", copyInExchange));

        Thread.Sleep(1100);
        Restart();
        // The CRM contact is deleted after the first pass's watermark, so the second pass sees it.
        Assert.True(crm.DeleteItem(fromCrm));
        Pass();

        // The copy is gone, so looking it up returns null.
        Assert.Null(exchange.GetItemById("Contacts", copyInExchange));
        AssertRow(Journal("journal.txt"), "Delete", "S2E", fromCrm.Id, copyInExchange, "Dan Crm");
    }

    [Fact]
    public void AnItemQueuedAsDoItemSyncQueuesItIsSyncedAndLeavesTheRuleWatermark()
    {
        Start(false);
        DataItem fromExchange = NewExchangeContact("Ivy", "Seller");
        SyncItemSetting rule = Rule("ContactsE2S");
        // Fills ResolvedFolder, whose id the queued item needs.
        rule.ResolveFolder();

        // Queued directly, without a pass, as a single-item sync request.
        processor.PendingItemQueue.Enqueue(new PendingItem { FolderId = rule.ResolvedFolder.Id.UniqueId, SyncItemSetting = rule, ItemId = fromExchange.Id, Reason = "SyncOnce" });
        processor.ProcessPendingQueue(-1);

        Assert.Equal("Ivy", crm.GetItemById("Contacts", Pair(fromExchange.Id, "ContactsE2S"))["first_name"]);
        // The queued sync leaves the rule's scope::ContactsE2S watermark at its default, so the
        // regular query still covers the item.
        Assert.Equal(DateTime.MinValue, processor.History[User].GetLastUpdate(rule.GetScope() + "::ContactsE2S", DateTime.MinValue));
    }

    [Fact]
    public void AnItemThatFailsGoesToTheErrorJournalAndResyncTakesItUpToTheLicence()
    {
        Start(false);
        // A rule of the profile that fails and stops the item.
        Directory.CreateDirectory(processor.SyncSettings.ResolveDataItemPath("syncdefs"));
        // Conversion rules for ContactsE2S whose title field script always throws; stopOnError
        // stops the item. Written before Restart so the loaded profile includes it.
        File.WriteAllText(processor.SyncSettings.ResolveDataItemPath("syncdefs/ExchangeConversionInfo.fail.xml"), "<ConversionInfo xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">"
            + "<ConversionRules ForModule=\"Contacts\" ToModule=\"Contacts\" Description=\"Exchange2Sugar\" Action=\"ContactsE2S\"><FieldRule Name=\"title\" stopOnError=\"true\">"
            + "<rule xsi:type=\"ExprRule\"><ScriptText>throw new Exception(\"No title\");</ScriptText></rule></FieldRule></ConversionRules></ConversionInfo>");
        Restart();
        DataItem fromExchange = NewExchangeContact("Eve", "Seller");
        Pass();
        // Once from the folder's pull event, once from the rule's regular query.
        List<StringDictionary> errors = Journal("journal.errors.txt");
        Assert.Equal(2, errors.Count);
        Assert.All(errors, e => Assert.Equal(new[] { "Error", "E2S", fromExchange.Id, "Eve Ews" }, new[] { JournalEntry.COL_ACTION, JournalEntry.COL_DIRECTION, JournalEntry.COL_FROMID, JournalEntry.COL_NAME }.Select(c => e[c])));
        // In error rows the to-id column carries the failing field and the error text instead of
        // an id.
        Assert.StartsWith("title:Error: ", errors[0][JournalEntry.COL_TOID]);
        // The stopped item was never written, so the main journal stays empty.
        Assert.Empty(Journal("journal.txt"));

        // The profile's own folder: its name is passed as /config and it is the command's working
        // folder.
        string dir = Path.GetDirectoryName(processor.SyncSettings.Path), name = Path.GetFileName(dir);
        string bin = Path.GetDirectoryName(typeof(SyncPassTests).Assembly.Location);
        // The service id is the name of the global settings folder, which is where the profile
        // lives.
        ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(bin, "EACommand.exe") + "\" /c:resync /config:" + name + " /serviceId:" + Path.GetFileName(go.GetAppGlobalSettingsFolder()))
            { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = dir };
        psi.EnvironmentVariables["MONO_IOMAP"] = "all";
        string output;
        using (Process p = Process.Start(psi))
        {
            output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            Assert.Equal(0, p.ExitCode);
        }

        // Both error rows are resynced; each item line lists side, folder, mailbox user, CRM user
        // and item id, separated by semicolons.
        Assert.Contains("Resync: 2 of 2\nExchange;Contacts;" + mailUser + ";sally;" + fromExchange.Id, output);
        // After the resync, exactly one file in the profile folder matches journal.errors.*-*.txt.
        Assert.Single(Directory.GetFiles(dir, "journal.errors.*-*.txt"));
        // EACommand logs beside the program.
        string log = Path.Combine(bin, "command" + name + ".log");
        string logged = File.ReadAllText(log);
        // Removed after reading so later runs start without it.
        File.Delete(log);
        // The resynced item reaches the licence check, which refuses the CRM user on this machine.
        Assert.Contains("No license for user: sally", logged);
    }
}
