/*
 * Runs the fast archive command of the command-line program in process, by loading its assembly
 * and invoking its method through reflection. It runs against a CRM server and a file-based
 * mailbox store that the fixture builds. A test first creates CRM records and puts a message into
 * the Inbox, then archives that message by its id. Finally it reads the server's per-module JSON
 * files and the profile's journal to check the result. The fixture constructor runs once before
 * the tests. It installs shared global options with a fresh service id, writes the store's user
 * list and saves the Archive profile that the tests load by name.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using VALRABEX.B.Sugar;
using VALRABEX.Common.Model;
using VALRABEX.Common.Sync;
using VALRABEX.Sync;
using VALRABEX.Sync.Settings;
using Xunit;

/// <summary>
/// The stand-in SugarCRM server, and a profile "Archive" of this class's own service id pairing
/// alice@example.test, whose mailbox is in a fresh mailbox store, with the CRM user sally.
/// </summary>
public class FastArchiveFixture : SugarServer, IDisposable
{
    public readonly GlobalOptions Go;
    public readonly string Profile;

    public FastArchiveFixture()
    {
        // A fresh service id gives the fixture its own global settings folder, which Dispose
        // deletes whole.
        GlobalOptions.Reload(new[] { "/serviceId:fastarchivetests-" + Guid.NewGuid().ToString("N") });
        Go = GlobalOptions.SharedInstance;
        string store = Path.Combine(Go.GetAppGlobalSettingsFolder(), "ews-store");
        Directory.CreateDirectory(store);
        // The store's user list: one tab-separated line of user, password and display name.
        File.WriteAllText(Path.Combine(store, "users.txt"), "alice@example.test\tpw\tAlice Test\n");
        ExchangeSugarSyncSettings ess = ExchangeSugarSyncSettings.CreateNew(Go);
        // The connection URL is the store folder written as a file URI.
        ess.ExchangeConnectionSettings.Url = new Uri(store).AbsoluteUri;
        ess.ExchangeConnectionSettings.User = "alice@example.test";
        ess.ExchangeConnectionSettings.Password = "pw";
        // Url is the server's address, inherited from SugarServer. The test's own CRM adapter logs
        // in with the same admin login.
        ess.CrmConnectionSettings = new SugarSettingsXml { URL = Url, Login = "admin", Password = "adminpw" };
        ess.UserSyncSettings.Add(new UserSyncSettings { ExchangeUserId = "alice@example.test", SugarUserId = "sally", ExchangeSugarSyncSettings = ess });
        // Saved as a full path under the data root, while ImportMessage and the tests refer to it
        // by the bare name Archive.
        Profile = Path.Combine(Go.DataRoot, "Archive");
        ess.Save(Profile);
    }

    public new void Dispose()
    {
        // Order matters: the settings folder is deleted while the options still name it, then the
        // shared options are cleared, and last the base class shuts the server down.
        Directory.Delete(Go.GetAppGlobalSettingsFolder(), true);
        GlobalOptions.SharedInstance = null;
        base.Dispose();
    }
}

/// <summary>
/// EACommand /c:fastarchive: FastArchive.DoFastArchive of EACommand.exe (loaded from bin/) on a
/// message saved in alice's Inbox as /c:import saves it.
/// </summary>
[Collection("Product")]
public class FastArchiveTests : IClassFixture<FastArchiveFixture>
{
    /// <summary>
    /// Loaded once for the class from the test assembly's folder, so the program must be built
    /// beside the tests. The type is looked up by its full name.
    /// </summary>
    private static readonly Type FastArchive = Assembly.LoadFrom(Path.Combine(Path.GetDirectoryName(typeof(FastArchiveTests).Assembly.Location), "EACommand.exe")).GetType("EACommand.FastArchive");
    private readonly FastArchiveFixture fixture;

    public FastArchiveTests(FastArchiveFixture fixture)
    {
        this.fixture = fixture;
    }

    private void DoFastArchive(string profile, string messageId)
    {
        // A new instance is made for every call. Any exception the method throws arrives wrapped
        // in TargetInvocationException, which the failure test unwraps.
        FastArchive.GetMethod("DoFastArchive").Invoke(Activator.CreateInstance(FastArchive), new object[] { profile, messageId });
    }

    /// <summary>Saves a message from the sender to alice with the given attachment file into her Inbox.</summary>
    private string ImportMessage(string subject, string from, string attachment)
    {
        ExchangeSugarSyncSettings ess = ExchangeSugarSyncSettings.Load("Archive");
        // The backend factory is initialised before the first user pair's connection is cast to
        // the mailbox connector and wrapped in an adapter.
        CrmBackendFactory.Factory.ProcessorInit(null);
        ExchangeAdapter adapter = new ExchangeAdapter((ExchangeConnector)ess.UserSyncSettings[0].ActiveConnection);
        StringList inbox = new StringList();
        inbox.FromPath("Inbox", '/');
        // The path is split on slash. The assertion stops the test before anything is saved if the
        // connector cannot root itself at Inbox.
        Assert.True(adapter.Connector.SetRootFolderByPath(inbox));
        // No id is given here; SaveItem assigns one, and the method returns it for the archive
        // call.
        DataItem msg = new DataItem(RepositoryInfo.Get("Exchange")["Emails"], null, DateTime.MinValue);
        msg["Subject"] = subject;
        msg["Body"] = "Please send a quote.";
        msg["FromAddress"] = from;
        msg["ToRecipients"] = "alice@example.test";
        msg["Attachments"] = attachment;
        adapter.SaveItem(msg);
        return msg.Id;
    }

    private JArray Records(string module)
    {
        // The server keeps each module's records in a JSON file named after the module. A module
        // with no file yet counts as an empty array, so counts taken before and after a call still
        // compare.
        string file = Path.Combine(fixture.DataFolder, module + ".json");
        return File.Exists(file) ? JArray.Parse(File.ReadAllText(file)) : new JArray();
    }

    [Fact]
    public void MessageFromAContactBecomesAnEmailRelatedToItWithItsAttachmentAndJournalRows()
    {
        // The contact is created through the product's CRM adapter for the paired CRM user, so its
        // id is the one the archived email must be related to.
        SynchAdapter crm = CrmBackendFactory.Factory.CreateCrmAdapter(new SugarSettingsXml { URL = fixture.Url, Login = "admin", Password = "adminpw" }, "sally", false);
        DataItem contact = new DataItem(RepositoryInfo.Get("Sugar")["Contacts"], null, DateTime.Now);
        contact["last_name"] = "Customer";
        contact["email1"] = "carol@customer.test";
        crm.SaveItem(contact);
        // The attachment is passed as a file path. The assertions below expect its content stored
        // as an upload named after the note's id.
        string file = Path.Combine(fixture.DataFolder, "quote.txt");
        File.WriteAllText(file, "the quote");
        string messageId = ImportMessage("Quote request", "carol@customer.test", file);

        DoFastArchive("Archive", messageId);

        // Worked check: the email keeps the subject as its name and the sender and recipient, is
        // inbound, and has the contact as parent, with a relationship row from contact to email.
        // The attachment becomes a note whose parent is the email.
        JObject email = Records("Emails").Cast<JObject>().Single(e => (string)e["name"] == "Quote request");
        string emailId = (string)email["id"];
        Assert.Equal("carol@customer.test", (string)email["from_addr"]);
        Assert.Equal("alice@example.test", (string)email["to_addrs"]);
        Assert.Equal("inbound", (string)email["type"]);
        Assert.Equal(contact.Id, (string)email["parent_id"]);
        Assert.Contains(Records("relationships").Cast<JObject>(), r => (string)r["id1"] == contact.Id && (string)r["id2"] == emailId);
        JObject note = Records("Notes").Cast<JObject>().Single(n => (string)n["parent_id"] == emailId);
        Assert.Equal("quote.txt", (string)note["filename"]);
        Assert.Equal("the quote", File.ReadAllText(Path.Combine(fixture.DataFolder, "upload", (string)note["id"])));
        // The journal sits in the profile folder. The two asserted scopes end with the archive
        // step and its relate step, each followed by its action column.
        string journal = File.ReadAllText(Path.Combine(fixture.Profile, "journal.txt"));
        Assert.Contains("/ArchiveEmail\tUpdateSugar\t", journal);
        Assert.Contains("/ArchiveEmail/RelateItemsEmailsContacts\tUpdateSugar2\t", journal);
    }

    [Fact]
    public void UnknownMessageIdEndsWithAnErrorAndArchivesNothing()
    {
        // A profile of its own: the failed archive leaves its journal open for writing.
        ExchangeSugarSyncSettings.Load("Archive").Save(Path.Combine(fixture.Go.DataRoot, "Failing"));
        // Counted before the call, so the comparison holds whatever earlier tests in the class
        // have archived.
        int emails = Records("Emails").Count;
        TargetInvocationException e = Assert.Throws<TargetInvocationException>(() => DoFastArchive("Failing", "no-such-message"));
        // The expected chain is the reflection wrapper, then an AggregateException, then a
        // NullReferenceException for the id that matches no message.
        Assert.IsType<NullReferenceException>(Assert.IsType<AggregateException>(e.InnerException).InnerException);
        Assert.Equal(emails, Records("Emails").Count);
    }
}
