/*
 * Integration tests that drive the Sugar backend against a shared SugarServer fixture over SOAP:
 * connecting and impersonating, saving, reading, updating, relating and deleting a contact,
 * writing a module layout file, and rejecting a bad password. Each test builds its own connected
 * wrapper through Connect. The constructor first replaces the static "Sugar" repository schema, so
 * items created in the tests carry exactly these module fields.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using VALRABEX.B.Sugar;
using VALRABEX.B.Sugar.Soap;
using VALRABEX.Common;
using VALRABEX.Common.Model;
using Xunit;

[Collection("Product")]
public class SugarBackendTests : IClassFixture<SugarServer>
{
    private readonly SugarServer server;

    public SugarBackendTests(SugarServer server)
    {
        this.server = server;
        // xUnit constructs the class once per test, so this static entry is rewritten before every
        // test.
        RepositoryInfo.knownRepositories["Sugar"] = new RepositoryInfo { modules = new[] {
            new ModuleInfo { name = "Contacts", fields = new[] { new ModuleFieldText().Init("first_name"), new ModuleFieldText().Init("last_name"), new ModuleFieldText().Init("email1"), new ModuleFieldText().Init("phone_work") } },
            new ModuleInfo { name = "Accounts", fields = new[] { new ModuleFieldText().Init("name") } } } };
    }

    /// <summary>
    /// The wrapper and its SOAP implementation joined as the backend factory joins them.
    /// </summary>
    private SugarWrapper Connect(string login, string password)
    {
        // The wrapper and its SOAP implementation are linked to each other in both directions, and
        // the wrapper is registered on the shared context before the settings and Connect.
        ToolContext tc = new ToolContext();
        SugarWrapper wrapper = new SugarWrapper();
        wrapper.Init(tc);
        tc.CrmWrapper = wrapper;
        SugarWrapperImplSoap impl = new SugarWrapperImplSoap();
        impl.SugarWrapper = wrapper;
        wrapper.Impl = impl;
        tc.AddInOptions = new SugarSettingsXml { URL = server.Url, Login = login, Password = password };
        wrapper.Connect();
        return wrapper;
    }

    [Fact]
    public void ConnectsAndImpersonates()
    {
        SugarWrapper w = Connect("admin", "adminpw");
        Assert.True(w.IsConnected());
        w.ImpersonateUserLogin = "sally";
        Assert.True(w.ResolveImpersonateUser());
        Assert.Equal("sally", w.GetUserNameById(w.ImpersonateUserId));
    }

    [Fact]
    public void ContactIsSavedReadUpdatedRelatedAndDeleted()
    {
        SugarWrapper w = Connect("admin", "adminpw");
        SugarAdapter adapter = new SugarAdapter(w.ToolContext);
        // Two seconds before the save, as a margin so the new contact still passes the date filter
        // in the later listing.
        DateTime before = DateTime.Now.AddSeconds(-2);
        // The null id marks a new item. The checks after the first save read contact.Id, so the
        // save is expected to assign it.
        DataItem contact = new DataItem(RepositoryInfo.Get("Sugar")["Contacts"], null, DateTime.Now);
        contact["first_name"] = "Jane";
        contact["last_name"] = "Doe";
        contact["email1"] = "jane@example.test";
        adapter.SaveItem(contact);

        Assert.Equal("Doe", adapter.GetItemById("Contacts", contact.Id)["last_name"]);
        Assert.Contains(adapter.GetItemsByType("Contacts", "", before).Cast<DataItem>(), d => d.Id == contact.Id);

        contact["phone_work"] = "222";
        // Saving the same item again must update the existing record, which the phone check then
        // confirms.
        adapter.SaveItem(contact);
        Assert.Equal("222", adapter.GetItemById("Contacts", contact.Id)["phone_work"]);

        DataItem account = new DataItem(RepositoryInfo.Get("Sugar")["Accounts"], null, DateTime.Now);
        account["name"] = "Acme";
        adapter.SaveItem(account);
        Assert.True(adapter.RelateItems("acc", contact, account));
        Assert.Contains(w.GetRelatedSearchItems("Contacts", contact.Id, new CrmSearchInfo("Accounts", "Accounts", 0, new[] { "name" }, new[] { "name" }, new CrmSearchRelationshipInfo[0])), r => r.id == account.Id);

        // After the delete, both the id lookup and the email search (at most 5 results) must find
        // nothing.
        Assert.True(adapter.DeleteItem(contact));
        Assert.Null(adapter.GetItemById("Contacts", contact.Id));
        Assert.Empty(adapter.FindItems("Contacts", new Hashtable { { "email1", "jane@example.test" } }, 5));
    }

    [Fact]
    public void AModuleLayoutWithoutAFileIsWrittenAsTheNextLoadReadsIt()
    {
        SugarWrapper w = Connect("admin", "adminpw");
        string root = ResMgr.LocalResourceRoot;
        // A fresh directory under the temp path keeps the generated file away from real resources.
        ResMgr.LocalResourceRoot = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(ResMgr.LocalResourceRoot, "vardefs"));
        try
        {
            CrmModuleDescriptor.GetDescriptor(w.ToolContext, "Leads");
            Assert.Equal("SugarModuleDescriptor", XDocument.Load(Path.Combine(ResMgr.LocalResourceRoot, "vardefs", "Leads.xml")).Root.Name.LocalName);
        }
        finally
        {
            // Restores the shared static root even when the assertion fails.
            ResMgr.LocalResourceRoot = root;
        }
    }

    [Fact]
    public void WrongPasswordFailsTheConnect()
    {
        // A bad password does not throw. The failure shows only through IsConnected and a
        // non-empty lastError.
        SugarWrapper w = Connect("admin", "wrong");
        Assert.False(w.IsConnected());
        Assert.False(string.IsNullOrEmpty(w.lastError));
    }
}
