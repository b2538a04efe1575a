/*
 * Integration tests for the sync engine against a throwaway settings folder. The SyncService
 * fixture reloads the shared global options under a fresh service id before any test runs and
 * deletes that id's settings folder afterwards. Each test then builds profiles through NewProfile,
 * saves them under the data root and checks one area: profile and scenario persistence, template
 * merging, per-user SQLite history, the journal, or an ExchangeAdapter on a file-based mailbox
 * store that ConnectExchange creates. Several tests change options on the shared GlobalOptions
 * instance, so they depend on that fixture having run first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using VALRABEX.Common;
using VALRABEX.Common.Model;
using VALRABEX.Sync;
using VALRABEX.Sync.Journal;
using VALRABEX.Sync.Processor;
using VALRABEX.Sync.Settings;
using Xunit;

/// <summary>
/// The global options of a service id of their own, loaded as the programs load them with
/// /serviceId:; its settings folder ~/.valrabex/&lt;id&gt; (profiles, mailbox stores) is removed
/// at the end.
/// </summary>
public class SyncService : IDisposable
{
    public SyncService()
    {
        // A GUID suffix keeps every run's settings folder apart, so profiles and stores from an
        // earlier or parallel run never show up; Reload must report success or nothing after it
        // can work.
        Assert.True(GlobalOptions.Reload(new[] { "/serviceId:synctests" + Guid.NewGuid().ToString("N") }));
    }

    public void Dispose()
    {
        // Deletes recursively because the tests leave profiles, SQLite databases, journals and
        // mailbox stores in nested folders under this one.
        Directory.Delete(GlobalOptions.SharedInstance.GetAppGlobalSettingsFolder(), true);
    }
}

/// <summary>
/// Tests in one xUnit collection do not run in parallel, which matters here because they share and
/// mutate GlobalOptions.SharedInstance.
/// </summary>
[Collection("Product")]
public class SyncEngineTests : IClassFixture<SyncService>
{
    /// <summary>
    /// Read after the fixture's Reload, since xUnit builds class fixtures before the test class, so
    /// this is the instance bound to the test service id.
    /// </summary>
    private readonly GlobalOptions go = GlobalOptions.SharedInstance;

    private static SyncItemSetting NewItem(string templateId, string folder)
    {
        SyncItemSetting item = new SyncItemSetting { TemplateId = templateId, Name = templateId, ExchangeFolder = new ExchangeFolder { Path = new VALRABEX.Sync.StringList() } };
        // FromPath splits the slash-separated text into path segments; the reload test later sees
        // "[Contacts]/CRM" rendered back as "[Contacts]\CRM".
        item.ExchangeFolder.Path.FromPath(folder);
        return item;
    }

    /// <summary>
    /// A profile saved in a folder of its own, with one user pair holding one sync item, built as
    /// EACommand /c:adduser and the configurator's "add rule" build them.
    /// </summary>
    private ExchangeSugarSyncSettings NewProfile(string exchangeUser = "alice@example.test", string url = "file:///nowhere")
    {
        ExchangeSugarSyncSettings ess = ExchangeSugarSyncSettings.CreateNew(go);
        ess.Description = "Test profile";
        ess.ExchangeConnectionSettings.Url = url;
        ess.ExchangeConnectionSettings.User = exchangeUser;
        ess.ExchangeConnectionSettings.Password = "pw";
        UserSyncSettings uss = new UserSyncSettings { ExchangeUserId = exchangeUser, SugarUserId = "sally", ExchangeSugarSyncSettings = ess };
        ess.UserSyncSettings.Add(uss);
        uss.AddSyncItem(NewItem("ContactsS2E", "[Contacts]/CRM"));
        // Each profile gets its own GUID-named file under the data root, so Path is a file and
        // data items resolved from it never collide between tests.
        ess.Save(Path.Combine(go.DataRoot, Guid.NewGuid().ToString("N")));
        return ess;
    }

    /// <summary>
    /// The profile's sync item on a fresh mailbox store (the Exchange stand-in) of one user, joined
    /// as the sync processor joins it: the folder resolved through the user's connection, an
    /// adapter on that connection with the item's folder as its root.
    /// </summary>
    private ExchangeAdapter ConnectExchange(string user)
    {
        string store = Path.Combine(go.GetAppGlobalSettingsFolder(), "ews-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(store);
        // The store's user list holds one tab-separated user and password line, matching the "pw"
        // password NewProfile gives the connection.
        File.WriteAllText(Path.Combine(store, "users.txt"), user + "\tpw\n");
        UserSyncSettings uss = NewProfile(user, new Uri(store).AbsoluteUri).UserSyncSettings[0];
        // Processor initialisation runs before ResolveFolder so that the folder lookup through the
        // user's connection has the backend ready.
        CrmBackendFactory.Factory.ProcessorInit(null);
        SyncItemSetting item = uss.AllSyncSettings[0];
        item.ResolveFolder();
        // Confirms the "[Contacts]/CRM" folder resolved to a contacts folder before an adapter is
        // rooted on it.
        Assert.Equal("IPF.Contact", item.ResolvedFolder.FolderClass);
        ExchangeAdapter adapter = new ExchangeAdapter((ExchangeConnector)uss.ActiveConnection);
        Assert.True(adapter.Connector.SetRootFolderByPath(item.ExchangeFolder.Path));
        return adapter;
    }

    private static DataItem NewContact(string first, string title)
    {
        DataItem contact = new DataItem(RepositoryInfo.Get("Exchange")["Contacts"], null, DateTime.Now);
        contact["FirstName"] = first;
        contact["LastName"] = "Lee";
        contact["Email1Address"] = first.ToLower() + "@example.test";
        contact["Title"] = title;
        return contact;
    }

    [Fact]
    public void ProfileIsSavedAndLoadedBackWithItsUserPairAndSyncItems()
    {
        ExchangeSugarSyncSettings saved = NewProfile();
        // Sets an option and a proxy password after the first save, then saves again to the same
        // path so the reload sees both.
        saved.UserSyncSettings[0].AllSyncSettings[0].SetOptionValue("SyncDeleted", "y");
        saved.ExchangeConnectionSettings.HttpProxyPassword = "proxypw";
        saved.Save(saved.Path);
        // Path is a file, so a path beneath it cannot be created and Save must surface an
        // IOException rather than swallow it.
        Assert.ThrowsAny<IOException>(() => saved.Save(Path.Combine(saved.Path, "blocked")));

        ExchangeSugarSyncSettings ess = ExchangeSugarSyncSettings.Load(saved.Path, true, go);

        Assert.Equal("Test profile", ess.Description);
        Assert.Equal("pw", ess.ExchangeConnectionSettings.Password);
        // Both passwords must round-trip on load while neither appears in the file as plain text;
        // "\"pw\"" is checked quoted because the bare two letters could occur elsewhere.
        Assert.DoesNotContain("\"pw\"", File.ReadAllText(saved.Path));
        Assert.Equal("proxypw", ess.ExchangeConnectionSettings.HttpProxyPassword);
        Assert.DoesNotContain("proxypw", File.ReadAllText(saved.Path));
        UserSyncSettings uss = Assert.Single(ess.UserSyncSettings);
        Assert.Equal("alice@example.test", uss.ExchangeUserId);
        Assert.Equal("sally", uss.SugarUserId);
        SyncItemSetting item = Assert.Single(uss.AllSyncSettings);
        Assert.Equal("[Contacts]\\CRM", item.FolderText);
        Assert.Equal(ExchangeSyncDirection.S2E, item.SyncDirection);
        SyncItemOptionValueList values = item.GetResolvedOptionValues();
        Assert.Equal("y", values.GetValueById("SyncDeleted"));
        // ExchangeSyncPrivate was never set, so "n" comes from option resolution rather than from
        // the profile.
        Assert.Equal("n", values.GetValueById("ExchangeSyncPrivate"));
    }

    [Fact]
    public void AnAgentStartKeepsTheFirstOfTwoEqualUserPairs()
    {
        ExchangeSugarSyncSettings ess = NewProfile();
        // Adds a second pair with the same Exchange and Sugar user ids as the one NewProfile made.
        ess.UserSyncSettings.Add(new UserSyncSettings { ExchangeUserId = "alice@example.test", SugarUserId = "sally", ExchangeSugarSyncSettings = ess });
        ess.Save(ess.Path);

        // Starting the processor from the saved file must leave one pair, and it must be the
        // first, which is the one that holds the sync item.
        SyncProcessor.IterationsInit(ess.Path, true, false);

        Assert.NotEmpty(Assert.Single(SyncProcessor.ProcessorInstance.SyncSettings.UserSyncSettings).AllSyncSettings);
        // Finish releases the processor instance so later tests can start their own.
        SyncProcessor.ProcessorInstance.Finish();
    }

    [Fact]
    public void CommonScenarioItemsMergeWithTheUsersOwnAndKeepTheirChangesInTheProfile()
    {
        ExchangeSugarSyncSettings ess = NewProfile();
        CommonSyncSettings common = new CommonSyncSettings();
        // ContactsS2E matches the user's own item, while MeetingsS2E exists only in the scenario,
        // so the merge should add just one item.
        common.SyncItemSettings.Add(NewItem("ContactsS2E", "[Contacts]/CRM"));
        common.SyncItemSettings.Add(NewItem("MeetingsS2E", "[Calendar]"));
        Directory.CreateDirectory(ess.ResolveDataItemPath("scenarios"));
        common.Save(ess.ResolveDataItemPath("scenarios/Base.xml"));
        // Same rule as the profile save: a path under a file must fail with an IOException.
        Assert.ThrowsAny<IOException>(() => common.Save(Path.Combine(ess.Path, "Blocked.xml")));
        ess.CommonSettingsId = "Base";
        ess.Init();
        // Index 1 is the merged MeetingsS2E item, since the user's own item stays first after
        // Init.
        SyncItemSetting meetings = ess.UserSyncSettings[0].AllSyncSettings[1];
        meetings.Enabled = false;
        meetings.FolderText = "[Calendar]/CRM";
        ess.Save(ess.Path);

        List<SyncItemSetting> items = ExchangeSugarSyncSettings.Load(ess.Path, true, go).UserSyncSettings[0].AllSyncSettings;

        Assert.Equal(new[] { "ContactsS2E", "MeetingsS2E" }, items.Select(i => i.TemplateId));
        // The user's own ContactsS2E is not marked common; the scenario's MeetingsS2E is.
        Assert.Equal(new[] { false, true }, items.Select(i => i.IsCommon));
        Assert.False(items[1].Enabled);
        Assert.Equal("[Calendar]\\CRM", items[1].FolderText);
        // The disabled flag and new folder live in the profile only; the scenario file still holds
        // the single "[Calendar]" segment.
        Assert.Equal(new[] { "[Calendar]" }, CommonSyncSettings.Load(ess.ResolveDataItemPath("scenarios/Base.xml")).SyncItemSettings[1].ExchangeFolder.Path);
    }

    [Fact]
    public void MakeCommonListsTheFirstScenarioAloneAndAppendsTheNextAfterAComma()
    {
        ExchangeSugarSyncSettings saved = NewProfile();
        // A fresh profile writes no CommonSettingsId at all, so the first AddCommonSettingId
        // starts from nothing.
        Assert.DoesNotContain("CommonSettingsId", File.ReadAllText(saved.Path));
        ExchangeSugarSyncSettings ess = ExchangeSugarSyncSettings.Load(saved.Path, true, go);
        string first = "Scenario" + Guid.NewGuid().ToString("N"), second = first + "B";
        CommonSyncSettings common = new CommonSyncSettings();
        common.SyncItemSettings.Add(NewItem("MeetingsS2E", "[Calendar]"));
        try
        {
            // Scenario files go to the shared templates root with unique names; the finally block
            // removes them because the fixture only deletes the service settings folder.
            common.Save(Path.Combine(go.TemplatesRoot, first + ".xml"));
            common.Save(Path.Combine(go.TemplatesRoot, second + ".xml"));

            ess.AddCommonSettingId(first);
            Assert.Equal(first, ess.CommonSettingsId);
            Assert.Equal("MeetingsS2E", Assert.Single(Assert.Single(ess.CommonSettings).SyncItemSettings).TemplateId);

            ess.AddCommonSettingId(second);
            // Adding first again leaves the list as "first,second": a repeated id is not appended
            // twice.
            ess.AddCommonSettingId(first);
            Assert.Equal(first + "," + second, ess.CommonSettingsId);
        }
        finally
        {
            File.Delete(Path.Combine(go.TemplatesRoot, first + ".xml"));
            File.Delete(Path.Combine(go.TemplatesRoot, second + ".xml"));
        }
    }

    [Fact]
    public void TemplatesAreTheShippedOnesMergedWithTheProfileOverride()
    {
        ExchangeSugarSyncSettings ess = NewProfile();
        // The site override redefines ContactsS2E with a new display name and adds LeadsS2E, which
        // has no Base attribute.
        File.WriteAllText(ess.ResolveDataItemPath("SyncTemplates.site.xml"),
            "<ExchangeSyncTemplatesInfo><Template Id=\"ContactsS2E\" Base=\"ExchangeSync\" FromAdapter=\"Sugar\" FromModule=\"Contacts\" ToAdapter=\"Exchange\" ToModule=\"Contacts\" SyncDirection=\"S2E\" FolderType=\"IPF.Contact\" DisplayName=\"Site contacts\" />"
            + "<Template Id=\"LeadsS2E\" FromAdapter=\"Sugar\" FromModule=\"Leads\" ToAdapter=\"Exchange\" ToModule=\"Contacts\" SyncDirection=\"S2E\" FolderType=\"IPF.Contact\" /></ExchangeSyncTemplatesInfo>");

        ExchangeSyncTemplatesInfo info = ExchangeSugarSyncSettings.Load(ess.Path, true, go).ExchangeSyncTemplatesInfo;

        Assert.Equal("Site contacts", info.FindTemplate("ContactsS2E").DisplayName);
        Assert.Equal("Leads", info.FindTemplate("LeadsS2E").FromModule);
        // MeetingsE2S and ExchangeCalendar are absent from the override, so finding them shows the
        // shipped templates are kept beside it.
        Assert.Equal(ExchangeSyncDirection.E2S, info.FindTemplate("MeetingsE2S").SyncDirection);
        Assert.NotNull(info.FindTemplate("ExchangeCalendar"));
    }

    [Fact]
    public void HistoryRecordsAnItemPairAndTheLastSyncTime()
    {
        UserSyncSettings uss = NewProfile().UserSyncSettings[0];
        DateTime synced = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Local);
        SQLiteHistoryAdapter ha = PerUserHistoryAdapter.InitHistoryAdapter(uss);
        // The CRM side is stamped with the sync time and the Exchange side with one minute later,
        // so the two times can be told apart on lookup.
        ha.RegisterPair("crm-1", "Contacts", synced, "scope1", "ews-1", "Contacts", synced.AddMinutes(1));
        ha.SetLastUpdate(synced, "scope1::ContactsS2E");
        ha.Finish();

        ha = PerUserHistoryAdapter.InitHistoryAdapter(uss);
        DateTime mine = DateTime.MinValue, pair = DateTime.MinValue;
        // Looking up from the Exchange id returns the CRM id; mine gets the Exchange-side time
        // (sync time plus one minute) and pair gets the CRM-side time.
        Assert.Equal("crm-1", ha.FindPairTyped("ews-1", "Contacts", "scope1", "Contacts", ref mine, ref pair));
        Assert.Equal(synced.AddMinutes(1), mine);
        Assert.Equal(synced, pair);
        // The same pair under another scope is not found, so pairs are kept per scope.
        Assert.Null(ha.FindPairTyped("crm-1", "Contacts", "scope2", "Contacts", ref mine, ref pair));
        // The last-update time is written as local time and read back in UTC.
        Assert.Equal(synced.ToUniversalTime(), ha.GetLastUpdate("scope1::ContactsS2E", DateTime.MinValue));
        ha.Finish();
        // The history database is named after the Sugar user id under the profile's Db folder.
        Assert.True(File.Exists(uss.ExchangeSugarSyncSettings.ResolveDataItemPath("Db/sally.sqlite")));
    }

    [Fact]
    public void PairsOfOneCrmUserKeepSeparateHistories()
    {
        ExchangeSugarSyncSettings ess = NewProfile();
        // Same Sugar user "sally" as the first pair but a different Exchange user, so only the
        // Exchange side tells the two histories apart.
        UserSyncSettings other = new UserSyncSettings { ExchangeUserId = "bob@example.test", SugarUserId = "sally", ExchangeSugarSyncSettings = ess };
        ess.UserSyncSettings.Add(other);
        SQLiteHistoryAdapter ha = PerUserHistoryAdapter.InitHistoryAdapter(ess.UserSyncSettings[0]);
        ha.SetLastUpdate(DateTime.Now, "scope1");
        ha.Finish();

        ha = PerUserHistoryAdapter.InitHistoryAdapter(other);
        // The other pair reads the default value it passed in, so it cannot see the first pair's
        // last update.
        Assert.Equal(DateTime.MinValue, ha.GetLastUpdate("scope1", DateTime.MinValue));
        ha.Finish();
        Assert.NotEqual(ess.UserSyncSettings[0].HistoryStorageId, other.HistoryStorageId);
    }

    [Fact]
    public void JournalWritesAnEntryAndReadsItBack()
    {
        string path = NewProfile().ResolveDataItemPath("journal.txt");
        JournalFile journal = new JournalFile(path, go);
        journal.AttachWrite();
        journal.WriteJournal("alice:sally:[Contacts]:/Contacts", JournalActions.New, new DateTime(2024, 5, 6, 7, 8, 9), TimeSpan.FromSeconds(2), "Ann Lee", ExchangeSyncDirection.S2E, "Contacts", "Contacts", "crm-1", "ews-1");
        journal.CloseJournal();

        journal = new JournalFile(path, go);
        journal.AttachRead();
        List<StringDictionary> rows = new List<StringDictionary>();
        journal.ReadNew(f => rows.Add(f));
        journal.CloseJournal();

        // The reader yields a header row whose action column holds the column name, then one row
        // per entry.
        Assert.Equal(new[] { "action", "New" }, rows.Select(r => r[JournalEntry.COL_ACTION]));
        Assert.Equal("Ann Lee", rows[1][JournalEntry.COL_NAME]);
        Assert.Equal("ews-1", rows[1][JournalEntry.COL_TOID]);
        // Timestamps are written as local time with a comma before three millisecond digits.
        Assert.Equal("2024-05-06 07:08:09,000", rows[1][JournalEntry.COL_TIMESTAMP]);
    }

    [Fact]
    public void JournalCountsActionsPerScopeAndDirectionWithAndWithoutTheSummary()
    {
        ExchangeSugarSyncSettings ess = NewProfile();
        const string scope = "alice:sally:[Contacts]:/Contacts";
        // Runs once with journal rotation on and once with it off; each run writes to its own
        // file.
        foreach (bool rotate in new[] { true, false })
        {
            go.RotateJournal = rotate;
            string path = ess.ResolveDataItemPath("journal" + rotate + ".txt");
            // Two write sessions of one S2E and one E2S entry each leave two New entries per
            // direction in the file.
            for (int run = 0; run < 2; run++)
            {
                JournalFile journal = new JournalFile(path, go);
                journal.AttachWrite();
                journal.WriteJournal(scope, JournalActions.New, DateTime.Now, TimeSpan.Zero, "a", ExchangeSyncDirection.S2E, "Contacts", "Contacts", "1", "2");
                journal.WriteJournal(scope, JournalActions.New, DateTime.Now, TimeSpan.Zero, "b", ExchangeSyncDirection.E2S, "Contacts", "Contacts", "3", "4");
                journal.CloseJournal();
            }

            JournalFile read = new JournalFile(path, go);
            read.AttachRead();
            Assert.Equal(2, read.GetItemsByActionAndScope(JournalActions.New, scope, "S2E", true));
            Assert.Equal(0, read.GetItemsByActionAndScope(JournalActions.Sync, scope, "S2E", true));
            // A scope prefix such as "alice:sally" counts the same two entries as the full scope.
            Assert.Equal(2, read.GetItemsByActionAndScope(JournalActions.New, "alice:sally", "S2E", true));
            read.CloseJournal();
        }
        // Restores the shared option to true after the loop has left it false.
        go.RotateJournal = true;
    }

    [Fact]
    public void ExchangeAdapterSavesAContactFindsItAndReadsItBack()
    {
        ExchangeAdapter adapter = ConnectExchange("bob@example.test");
        // Two seconds of margin so the modified-since query still includes the item just saved.
        DateTime before = DateTime.Now.AddSeconds(-2);
        DataItem contact = NewContact("Ann", "Dr.");
        adapter.SaveItem(contact);
        Assert.NotNull(contact.Id);

        Assert.Contains(adapter.GetItemsByType("Contacts", "", before).Cast<DataItem>(), d => d.Id == contact.Id);
        // A since time two seconds in the future returns nothing, so the time filter is applied.
        Assert.Empty(adapter.GetItemsByType("Contacts", "", DateTime.Now.AddSeconds(2)));
        // FindItems is keyed by the store property name the repository maps Title to, not by the
        // field name.
        string titleProperty = RepositoryInfo.Get("Exchange")["Contacts"]["Title"].accessAs;
        Assert.Equal(new[] { contact.Id }, adapter.FindItems("Contacts", new Hashtable { { titleProperty, "Dr." } }, 5));
        DataItem read = adapter.GetItemById("Contacts", contact.Id);
        Assert.Equal("Ann", read["FirstName"]);
        Assert.Equal("Lee", read["LastName"]);
        Assert.Equal("ann@example.test", read["Email1Address"]);
        Assert.Equal("Dr.", read["Title"]);
        // Name is built from first and last name.
        Assert.Equal("Ann Lee", read.Name);

        Assert.True(adapter.DeleteItem(read));
        // Saving an item whose stored copy has been deleted throws rather than creating it again.
        Assert.ThrowsAny<Exception>(() => adapter.SaveItem(contact));
    }

    [Fact]
    public void AClearedTitleIsRemovedFromTheExchangeContact()
    {
        ExchangeAdapter adapter = ConnectExchange("carol@example.test");
        DataItem contact = NewContact("Ann", "Dr.");
        adapter.SaveItem(contact);

        // Setting the field to null must delete the stored title, not leave the old "Dr." value.
        contact["Title"] = null;
        adapter.SaveItem(contact);

        Assert.Null(adapter.GetItemById("Contacts", contact.Id)["Title"]);
    }

    [Fact]
    public void ExchangeCategoryOptionsSelectAndSkipItems()
    {
        ExchangeAdapter adapter = ConnectExchange("dave@example.test");
        // Ann gets the CRM category, Bob gets none; the option is read at save time, so clearing
        // it affects only later saves.
        adapter.AdapterOptions["ExchangeAssignCategory"] = "CRM";
        adapter.SaveItem(NewContact("Ann", ""));
        adapter.AdapterOptions["ExchangeAssignCategory"] = "";
        adapter.SaveItem(NewContact("Bob", ""));
        Func<string> names = () => string.Join(",", adapter.GetItemsByType("Contacts", "", DateTime.MinValue).Cast<DataItem>().Select(d => d["FirstName"]).OrderBy(n => n));

        // A select list matches an item that has any of the listed categories; "Other" matches
        // none here.
        adapter.AdapterOptions["ExchangeSelectCategory"] = "Other;CRM";
        Assert.Equal("Ann", names());
        adapter.AdapterOptions["ExchangeSelectCategory"] = "";
        adapter.AdapterOptions["ExchangeIgnoreCategory"] = "CRM";
        Assert.Equal("Bob", names());

        adapter.AdapterOptions["ExchangeIgnoreCategory"] = "";
        // Cy gets two categories, written with a comma and space.
        adapter.AdapterOptions["ExchangeAssignCategory"] = "Other, CRM";
        adapter.SaveItem(NewContact("Cy", ""));
        adapter.AdapterOptions["ExchangeAssignCategory"] = "";
        adapter.AdapterOptions["ExchangeSelectCategory"] = "x; CRM";
        // Lists split on ";" or "," with spaces trimmed: "x; CRM" selects both CRM items, and "x,
        // CRM" then ignores both.
        Assert.Equal("Ann,Cy", names());
        adapter.AdapterOptions["ExchangeSelectCategory"] = "";
        adapter.AdapterOptions["ExchangeIgnoreCategory"] = "x, CRM";
        Assert.Equal("Bob", names());
    }
}
