/*
 * Exercises three parts of the client-server layer against the product's own code. A monitor
 * request travels over a local endpoint and is answered by the in-process host. The notification
 * service suppresses a repeated event within its interval, which is read back from the summary
 * file it writes. The journal viewer's data source filters rows read from a freshly written
 * journal. Each test instance gets its own temporary folder, and Dispose clears the shared global
 * options and deletes that folder so later tests in the collection start clean.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using VALRABEX.Common.Locale;
using VALRABEX.Sync;
using VALRABEX.Sync.ClientServer;
using VALRABEX.Sync.Journal;
using VALRABEX.Sync.Settings;
using Xunit;

[Collection("Product")]
public class ClientServerTests : IDisposable
{
    /// <summary>
    /// A new folder name for each test instance, since xunit builds one instance per test. Not
    /// every test creates it, so Dispose deletes it only if it exists.
    /// </summary>
    readonly string folder = Path.Combine(Path.GetTempPath(), "cs-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        // Reset so the options installed by the notification test do not leak into other tests of
        // the shared collection.
        GlobalOptions.SharedInstance = null;
        if (Directory.Exists(folder)) Directory.Delete(folder, true);
    }

    [Fact]
    public void MonitorRequestReachesTheServiceAndItsAnswerComesBack()
    {
        int port = SugarServer.FreePort();
        // The endpoint port comes from the localized value EndpointPort, so the test redefines it
        // to a free port for both host and client. The old value is kept here and restored in
        // finally, so later tests see the original port even if an assertion fails.
        string oldPort = Loc.S("$EndpointPort");
        Loc.SharedInstance.DefineValue("EndpointPort", "" + port);
        try
        {
            // The host keeps listening until the process ends: the product never stops it.
            MonitorHost.Start();
            MonitorHost.SharedInstance.RegisterNotification(new Notification { Type = NotificationType.ServiceStart, Message = "started" });

            // A fresh GlobalOptions is enough for the client. The answer carries the one
            // notification registered above and, with no agents started, an empty agent list.
            MonitorServiceResponse response = MonitorHostClient.GetAgents(new GlobalOptions());

            Assert.Equal("started", response.ServerNotifications.Single().Message);
            Assert.Empty(response.RunningAgents);
        }
        finally
        {
            Loc.SharedInstance.DefineValue("EndpointPort", oldPort);
        }
    }

    [Fact]
    public void NotificationRepeatedWithinTheIntervalIsNotSentAgain()
    {
        LocState ls = new LocState();
        ls.DefineValue("ServiceId", "cs");
        ls.DefineValue("globalSettingsFolder", folder);
        // The settings folder was redefined above, so the service writes its summary into this
        // test's folder.
        GlobalOptions go = new GlobalOptions { LS = ls, TemplatesRoot = ls.S("$globalTemplatesFolder"), VerboseLevel = 0 };
        GlobalOptions.SharedInstance = go;
        NotificationService ns = new NotificationService(go) { RunningProfileName = "P1" };
        // The summary file name is the service id cs followed by the running profile P1, which is
        // why both are defined this way.
        string summary = Path.Combine(folder, "csP1NotificationSummary.json");
        DateTime t0 = new DateTime(2024, 1, 2, 10, 0, 0);
        // Reads the time stored under Mail for the FatalErrors type, which is when that type was
        // last sent.
        Func<DateTime> lastSent = () => (DateTime)JObject.Parse(File.ReadAllText(summary))["Mail"]["FatalErrors"];

        ns.RegisterEvent(new Notification { Type = NotificationType.FatalErrors, Message = "disk full", Timestamp = t0, ProfileName = "P1" });
        Assert.Equal(t0, lastSent());
        // Worked case: the first event at t0 is sent and stored. The repeat at t0 plus 45 minutes
        // leaves the stored time at t0, so it was not sent. The one at t0 plus 61 minutes is sent
        // and replaces it, so the interval boundary lies between 45 and 61 minutes.
        ns.RegisterEvent(new Notification { Type = NotificationType.FatalErrors, Message = "disk full", Timestamp = t0.AddMinutes(45), ProfileName = "P1" });
        Assert.Equal(t0, lastSent());
        ns.RegisterEvent(new Notification { Type = NotificationType.FatalErrors, Message = "disk full", Timestamp = t0.AddMinutes(61), ProfileName = "P1" });
        Assert.Equal(t0.AddMinutes(61), lastSent());
    }

    [Fact]
    public void JournalViewerFilterShowsTheEntriesOfOneAction()
    {
        Directory.CreateDirectory(folder);
        string path = Path.Combine(folder, "journal.txt");
        JournalFile journal = new JournalFile(path, new GlobalOptions());
        // AttachWrite must precede WriteJournal, and CloseJournal must come before the file is
        // opened again for reading below.
        journal.AttachWrite();
        // Four rows, two of them Sync, so the filter has matching and non-matching actions. Each
        // description is the action name followed by item.
        foreach (JournalActions a in new[] { JournalActions.New, JournalActions.Sync, JournalActions.Merge, JournalActions.Sync })
            journal.WriteJournal("u@x:Contacts:", a, DateTime.Now, TimeSpan.FromSeconds(1), a + " item", ExchangeSyncDirection.S2E, "Contacts", "Contacts", "1", "2");
        journal.CloseJournal();

        // As JournalViewer reads the file: the first row names the columns and comes back as a header row.
        JournalViewerDataSource rows = new JournalViewerDataSource();
        JournalFile reader = new JournalFile(path, new GlobalOptions());
        reader.AttachRead();
        // The header row's scope column holds the column name itself, which is how it is
        // recognised and kept out of the data source.
        reader.ReadNew(fields => { if (fields[JournalEntry.COL_SCOPE] != JournalEntry.COL_SCOPE) rows.Add(new JournalViewerRecord(fields)); });
        reader.CloseJournal();

        // The filter is an expression over column names. After RemoveFilter all four rows count
        // again.
        rows.Filter = "Action = 'Sync'";
        Assert.Equal(new[] { "Sync item", "Sync item" }, rows.Select(r => r.Description));
        rows.RemoveFilter();
        Assert.Equal(4, rows.Count);
    }
}
