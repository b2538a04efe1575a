/*
 * Tests the CRM backend factory against a local test server: connection checks, adapters acting as
 * a given user, fast-sync caching by watermark, user loading, licence checks and deployment, and
 * dumping an item with its attachments. A class fixture starts the server once for the whole class
 * and reloads the global options under a unique service id, so settings land in a folder of their
 * own. The tests share GlobalOptions.SharedInstance and the static factory, which is why they sit
 * in the "Product" collection and don't run in parallel with the other product tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using FastSync;
using VALRABEX.B.Sugar;
using VALRABEX.Common;
using VALRABEX.Common.Locale;
using VALRABEX.Common.Model;
using VALRABEX.Common.Sync;
using VALRABEX.Sync;
using VALRABEX.Sync.Processor;
using VALRABEX.Sync.Settings;
using Xunit;

/// <summary>
/// The stand-in SugarCRM server, and global options read from a settings folder of this class's own service id.
/// </summary>
public class BackendFactoryFixture : SugarServer, IDisposable
{
    /// <summary>
    /// A fresh id per fixture keeps each run's settings folder apart from any other run's.
    /// </summary>
    public readonly string ServiceId = "factorytests-" + Guid.NewGuid().ToString("N");

    public BackendFactoryFixture()
    {
        GlobalOptions.Reload(new[] { "/serviceId:" + ServiceId });
    }

    /// <summary>
    /// Because this class lists IDisposable again, interface calls reach this method, not the base
    /// one; the folder path is read from SharedInstance before that instance is cleared.
    /// </summary>
    public new void Dispose()
    {
        Directory.Delete(GlobalOptions.SharedInstance.GetAppGlobalSettingsFolder(), true);
        GlobalOptions.SharedInstance = null;
        base.Dispose();
    }
}

[Collection("Product")]
public class BackendFactoryTests : IClassFixture<BackendFactoryFixture>
{
    private readonly BackendFactoryFixture server;
    private readonly CrmBackendFactory factory = CrmBackendFactory.Factory;

    public BackendFactoryTests(BackendFactoryFixture server)
    {
        this.server = server;
    }

    private SugarSettingsXml Settings(string password)
    {
        return new SugarSettingsXml { URL = server.Url, Login = "admin", Password = password, EnableSyncExtension = true };
    }

    /// <summary>
    /// A processor of a profile on the stand-in, initialised by the factory as the agent does it.
    /// </summary>
    private SyncProcessor InitProcessor()
    {
        ExchangeSugarSyncSettings profile = ExchangeSugarSyncSettings.CreateNew();
        profile.CrmConnectionSettings = Settings("adminpw");
        SyncProcessor p = new SyncProcessor { SyncSettings = profile };
        // ProcessorInit gives non-null on success; several tests run it before using the factory,
        // just as the agent does.
        Assert.NotNull(factory.ProcessorInit(p));
        return p;
    }

    private DataItem SaveContact(SynchAdapter adapter, string lastName)
    {
        // A null id makes this a new item; the tests read contact.Id after SaveItem has stored it.
        DataItem contact = new DataItem(RepositoryInfo.Get("Sugar")["Contacts"], null, DateTime.Now);
        contact["last_name"] = lastName;
        adapter.SaveItem(contact);
        return contact;
    }

    [Fact]
    public void FactoryIsTheSugarBackendLoadedFromTheOutputFolder()
    {
        Assert.Equal("VALRABEX.Sync.Sugar.SugarCrmBackendFactory", factory.GetType().FullName);
        Assert.Equal(Path.GetDirectoryName(typeof(CrmBackendFactory).Assembly.Location), Path.GetDirectoryName(factory.GetType().Assembly.Location));
        // The test assembly has no reference to the backend assembly, so the factory must have
        // been loaded at run time from the folder the common assembly lives in.
        Assert.DoesNotContain(typeof(BackendFactoryTests).Assembly.GetReferencedAssemblies(), a => a.Name == "VALRABEX.Sync.Sugar");
    }

    [Fact]
    public void TestConnectionSucceedsForAKnownUserAndFailsForAWrongPassword()
    {
        string message;
        Assert.True(factory.TestConnection(Settings("adminpw"), out message));
        Assert.Equal(Loc.S("$connectionSuccessfull"), message);
        Assert.False(factory.TestConnection(Settings("wrong"), out message));
        Assert.StartsWith(Loc.S("$connectionFailed"), message);
    }

    [Fact]
    public void CreatedAdapterIsConnectedAsTheUserAndReadsASavedContact()
    {
        InitProcessor();
        SynchAdapter adapter = factory.CreateCrmAdapter(Settings("adminpw"), "sally", false);
        SugarWrapper wrapper = ((SugarAdapter)adapter).SugarWrapper;
        Assert.True(wrapper.IsConnected());
        // The adapter connects with the admin login yet acts as sally: her name is what the
        // wrapper's UserId resolves to.
        Assert.Equal("sally", wrapper.GetUserNameById(wrapper.UserId));
        DataItem contact = SaveContact(adapter, "Doe");
        Assert.Equal("Doe", adapter.GetItemById("Contacts", contact.Id)["last_name"]);
        // A user the CRM doesn't know gives no adapter.
        Assert.Null(factory.CreateCrmAdapter(Settings("adminpw"), "nobody", false));
    }

    [Fact]
    public void FastSyncCacheListsOnlyEntriesModifiedAfterTheWatermark()
    {
        SyncProcessor p = InitProcessor();
        // Initialising the processor adds the backend's namespace to the ones rules may use.
        Assert.Contains("VALRABEX.B.Sugar", ExpressionEngine.RuleNamespaces);
        SugarSyncCacheProvider cache = Assert.IsType<SugarSyncCacheProvider>(p.CrmCache);
        SyncItemSetting item = new SyncItemSetting { TemplateId = "ContactsS2E", UserSyncSettings = new UserSyncSettings { ExchangeSugarSyncSettings = p.SyncSettings, SugarUserId = "sally" } };
        ExchangeSyncTemplate template = item.GetTemplate();
        // ProcessorInitCrmAdapter stores its adapter in this dictionary under "Sugar", so the
        // dictionary must exist first.
        p.Adapters = new Dictionary<string, SynchAdapter>();
        Assert.True(factory.ProcessorInitCrmAdapter(p, item, template));
        SynchAdapter adapter = p.Adapters["Sugar"];
        DataItem before = SaveContact(adapter, "Before");
        // The server keeps whole seconds: a second on each side of the watermark.
        Thread.Sleep(1100);
        DateTime watermark = DateTime.UtcNow;
        Thread.Sleep(1100);
        DataItem after = SaveContact(adapter, "After");

        // The cache is used in this order: prepare, fill it with the module's items changed since
        // the watermark, then load.
        Assert.True(cache.CachePrepare());
        Assert.True(cache.CacheItems(adapter, template.FromModule, watermark));
        Assert.True(cache.CacheLoad());
        List<string> ids = cache.GetCachedItemsByType(adapter, p.CrmRepository[template.FromModule], watermark).Items.Cast<DataItem>().Select(d => d.Id).ToList();
        Assert.Contains(after.Id, ids);
        // With "Before" saved over a second ahead of the watermark and "After" over a second
        // behind it, only "After" may be listed.
        Assert.DoesNotContain(before.Id, ids);
    }

    [Fact]
    public void UsersAreLoadedAndTheLicenceHolds()
    {
        ExchangeSugarSyncSettings profile = new ExchangeSugarSyncSettings { CrmConnectionSettings = Settings("adminpw") };
        string error;
        List<UserSyncSettings> users = factory.LoadUsersFromCRM(profile, out error);
        Assert.Null(error);
        UserSyncSettings sally = Assert.Single(users, u => u.SugarUserId == "sally");
        Assert.Equal("sally@example.test", sally.ExchangeUserId);

        // No licence is installed, so sally is refused and has 0 days left.
        Assert.False(factory.CheckLRights(sally));
        Assert.Equal(0, factory.GetLRightsDays(sally));
    }

    [Fact]
    public void SetLicenseCopiesTheFileWhereTheNextLoadReadsItAndTheUserStaysRefused()
    {
        // The options are reloaded under the fixture's service id, so the files written here are
        // removed when the fixture is disposed.
        GlobalOptions.Reload(new[] { "/serviceId:" + server.ServiceId });
        GlobalOptions go = GlobalOptions.SharedInstance;
        // DataRoot may not exist yet; the picked file is written into it.
        Directory.CreateDirectory(go.DataRoot);
        ExchangeSugarSyncSettings profile = ExchangeSugarSyncSettings.CreateNew(go);
        profile.CrmConnectionSettings = Settings("adminpw");
        UserSyncSettings sally = new UserSyncSettings { ExchangeUserId = "sally@example.test", SugarUserId = "sally", ExchangeSugarSyncSettings = profile };
        string file = Path.Combine(go.DataRoot, "picked.xml");
        File.WriteAllText(file, "<License />");

        // DeployLicenseFrom copies the picked file to the path of the site licence file, as the
        // next assertion checks.
        profile.DeployLicenseFrom(file);

        string site = go.ResolveDataPath(Loc.S("$siteLicenseFileName"));
        Assert.Equal("<License />", File.ReadAllText(site));
        // The licence slots and locations are set up again so that the next load reads the copied
        // file.
        go.InitLicenseManagerSlots();
        profile.InitLicenseLocations();
        Assert.False(VALRABEX.Common.License.GMLicenseManager.SharedInstance.LoadLicenses(false));
        // "<License />" isn't a valid licence, so loading fails with a message naming the file,
        // and sally stays refused.
        Assert.Contains(site + ": not a valid licence", VALRABEX.Common.License.GMLicenseManager.SharedInstance.LastLoadMessages);
        Assert.False(factory.CheckLRights(sally));
    }

    [Fact]
    public void DumpOfAnEmailFetchesTheAttachmentsOfItsNotes()
    {
        InitProcessor();
        SugarAdapter adapter = (SugarAdapter)factory.CreateCrmAdapter(Settings("adminpw"), "admin", false);
        DataItem email = new DataItem(RepositoryInfo.Get("Sugar")["Emails"], null, DateTime.Now);
        email["name"] = "Hello";
        adapter.SaveItem(email);
        // The bytes 65 and 66 are the text "AB" that the dump must write back out.
        adapter.SugarWrapper.ArchiveCrmAttachment("Emails", email.Id, "a.txt", "a.txt", "text/plain", new byte[] { 65, 66 });
        string dir = Path.Combine(server.DataFolder, "dump");
        Directory.CreateDirectory(dir);
        Dictionary<string, string> dumped = new Dictionary<string, string>();

        // OnItemDump saves the email's attachment files next to the dump file and records their
        // names under "attachments".
        factory.OnItemDump(Path.Combine(dir, "Emails.txt"), email, dumped);

        Assert.Equal("a.txt", dumped["attachments"]);
        Assert.Equal("AB", File.ReadAllText(Path.Combine(dir, "a.txt")));
    }
}
