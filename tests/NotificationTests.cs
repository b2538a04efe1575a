/*
 * Sends notifications end to end to a real SMTP server process started for each test, then checks
 * the delivered files. The constructor starts aiosmtpd with a Mailbox handler that stores into a
 * maildir and waits until its port accepts connections. It then installs shared global options
 * holding that host and port, a filter that lets through two notification types, and a settings
 * folder of its own. The NotificationService is created only after the options are shared. Dispose
 * stops the server, clears the options and removes the folder, so each test starts with an empty
 * maildir and a new settings folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using VALRABEX.Common.Locale;
using VALRABEX.Sync;
using VALRABEX.Sync.Settings;
using Xunit;

/// <summary>
/// Notifications mailed as the agent sends them: a NotificationService over the shared global
/// options, whose Mailer reads their SMTP settings, pointed at Debian's aiosmtpd on a free port,
/// which keeps each message it gets in a maildir.
/// </summary>
[Collection("Product")]
public class NotificationTests : IDisposable
{
    readonly string folder = Path.Combine(Path.GetTempPath(), "nt-" + Guid.NewGuid().ToString("N"));
    readonly string maildir;
    readonly Process smtpd;
    readonly NotificationService service;

    public NotificationTests()
    {
        Directory.CreateDirectory(folder);
        maildir = Path.Combine(folder, "mail");
        int port = SugarServer.FreePort();
        // -n keeps aiosmtpd from switching user, -l sets the listen address, and -c picks the
        // handler class, here given the maildir as its argument.
        smtpd = Process.Start(new ProcessStartInfo("/usr/bin/python3", "-m aiosmtpd -n -l 127.0.0.1:" + port + " -c aiosmtpd.handlers.Mailbox " + maildir) { UseShellExecute = false });
        // Tries a TCP connect every 100 ms until the server listens. On the 101st failure the
        // SocketException is rethrown, so a server that never comes up fails the test after about
        // ten seconds.
        for (int i = 0; ; i++)
        {
            try { new TcpClient("127.0.0.1", port).Close(); break; }
            catch (SocketException) { if (i == 100) throw; Thread.Sleep(100); }
        }

        LocState ls = new LocState();
        ls.DefineValue("ServiceId", "nt");
        // The settings folder points at the test folder, so any files the service keeps there
        // start empty for each test.
        ls.DefineValue("globalSettingsFolder", folder);
        GlobalOptions.SharedInstance = new GlobalOptions
        {
            LS = ls, TemplatesRoot = ls.S("$globalTemplatesFolder"), VerboseLevel = 0,
            SmtpHost = "127.0.0.1", SmtpPort = port, SmtpFrom = "sync@example.com", SmtpTo = "admin@example.com",
            SmtpNotificationFilter = (int)(NotificationType.LicenseNotFound | NotificationType.ServiceStart),
        };
        // Created after the shared options are in place. The profile name Sample appears in every
        // subject.
        service = new NotificationService { RunningProfileName = "Sample" };
    }

    public void Dispose()
    {
        smtpd.Kill();
        smtpd.WaitForExit();
        GlobalOptions.SharedInstance = null;
        Directory.Delete(folder, true);
    }

    /// <summary>The messages in the maildir, their quoted-printable bodies decoded.</summary>
    string[] Mails()
    {
        // Maildir places delivered messages in its new subfolder. Quoted-printable soft line
        // breaks are removed and the encoded equals sign is restored, which is the only decoding
        // the asserted HTML needs.
        return Directory.GetFiles(Path.Combine(maildir, "new")).Select(f => Regex.Replace(File.ReadAllText(f), "=\r?\n", "").Replace("=3D", "=")).ToArray();
    }

    [Fact]
    public void LicenseNotFoundAndServiceStartAreMailedWithTheirSubjectTemplateAndRecipient()
    {
        // One active profile, so the start message lists Active Profiles [1] followed by its id.
        GlobalOptions.SharedInstance.ActiveSyncItems.Add(new SyncFileInfo { Id = "Sample" });
        service.RegisterEvent(NotificationType.LicenseNotFound, "No license for user: alice/alice@example.com");
        service.SendServiceStarted();

        string[] mails = Mails();
        Assert.Equal(2, mails.Length);
        // A subject carries the product name, service id and profile, then the notification's
        // title and a time. Because of that time, only the prefix is matched.
        string licence = mails.Single(m => m.Contains("Subject: VALRABEX Sync/nt/Sample:License not found at "));
        Assert.Contains("To: admin@example.com", licence);
        Assert.Contains("<b>No licence was found.</b><br>No license for user: alice/alice@example.com</div>", licence);
        string started = mails.Single(m => m.Contains("Subject: VALRABEX Sync/nt/Sample:Service started at "));
        Assert.Contains("<b>The service has started.</b><br>Synchronization started<br><br><h3>Active Profiles [1]</h3>Sample<br></div>", started);
    }

    [Fact]
    public void RepeatWithinTheDuplicateIntervalIsNotMailed()
    {
        service.RegisterEvent(NotificationType.LicenseNotFound, "No license for user: alice/alice@example.com");
        // The second identical event falls within the duplicate interval, so only one message
        // arrives.
        service.RegisterEvent(NotificationType.LicenseNotFound, "No license for user: alice/alice@example.com");
        Assert.Single(Mails());
    }

    [Fact]
    public void TypeLeftOutOfTheFilterIsNotMailed()
    {
        // AgentInitialized is not in the filter set in the constructor, so nothing is sent.
        service.RegisterEvent(NotificationType.AgentInitialized, "Sample");
        Assert.Empty(Mails());
    }

    [Fact]
    public void UnreachableServerIsReportedNotThrown()
    {
        // A freshly freed port with nothing listening. The mailer records the failure in
        // ErrorMessage instead of throwing.
        GlobalOptions.SharedInstance.SmtpPort = SugarServer.FreePort();
        Mailer mailer = new Mailer();
        mailer.SendNotification("test", null, "TestNotification.tpl");
        Assert.NotNull(mailer.ErrorMessage);
    }
}
