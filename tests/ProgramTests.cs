/*
 * Runs the command-line program and the agent as child mono processes against a temporary HOME
 * that holds the sample profile. Tests check exit codes, console output and the files each command
 * writes into a per-test working folder. Run is the single launcher: it quotes the arguments,
 * points HOME and the working directory at the test's folders, and collects both output streams.
 * Command wraps it for calls that must succeed, and Journal writes an undo input file. Each test
 * gets a fresh copy of the sample profile, so one command's changes are seen only by later
 * commands in the same test.
 */
using System;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>
/// EACommand and EAAgent run from bin/ under mono, each test with its own HOME holding the sample
/// profile as ~/.valrabex/data/Sample and its own working folder.
/// </summary>
[Collection("Product")]
public class ProgramTests : IDisposable
{
    /// <summary>
    /// The test assembly's folder, where the programs are built; the samples folder sits beside it.
    /// </summary>
    private static readonly string Bin = Path.GetDirectoryName(typeof(ProgramTests).Assembly.Location);
    private readonly string home = Path.Combine(Path.GetTempPath(), "home-" + Guid.NewGuid().ToString("N"));
    private readonly string profile;
    private readonly string work;

    public ProgramTests()
    {
        // The programs find the profile named Sample in this folder under HOME.
        profile = Path.Combine(home, ".valrabex", "data", "Sample");
        work = Path.Combine(home, "work");
        Directory.CreateDirectory(profile);
        Directory.CreateDirectory(work);
        File.Copy(Path.Combine(Bin, "..", "samples", "SyncData.xml"), Path.Combine(profile, "SyncData.xml"));
    }

    public void Dispose()
    {
        Directory.Delete(home, true);
    }

    /// <summary>Runs a program of bin/ and returns its exit code; output is its stdout and stderr.</summary>
    private int Run(string program, out string output, params string[] args)
    {
        // Each argument is wrapped in double quotes so that arguments with spaces reach the
        // program whole.
        ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, program) + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = work };
        psi.EnvironmentVariables["HOME"] = home;
        psi.EnvironmentVariables["MONO_IOMAP"] = "all";
        using (Process p = Process.Start(psi))
        {
            // Stderr is read asynchronously while stdout is read to its end, so a child that fills
            // the stderr pipe cannot stall. Stderr's text is appended after stdout's rather than
            // interleaved with it.
            var err = p.StandardError.ReadToEndAsync();
            output = p.StandardOutput.ReadToEnd() + err.Result;
            // The streams are drained before the wait, after which the exit code can be read.
            p.WaitForExit();
            return p.ExitCode;
        }
    }

    internal string Command(params string[] args)
    {
        string output;
        // Any non-zero exit fails the test, and the output is returned for content checks.
        Assert.Equal(0, Run("EACommand.exe", out output, args));
        return output;
    }

    private string Journal(params string[] rows)
    {
        string file = Path.Combine(work, "journal.txt");
        // The first line names the ten columns. Each row string supplies the nine columns after
        // scope and is joined to one fixed scope by a tab.
        File.WriteAllLines(file, new[] { "scope\taction\ttimestamp\tduration\tname\tdirection\tfrommod\ttomod\tfromid\ttoid" }
            .Concat(rows.Select(r => "alice@example.com:alice:Contacts:/Contacts\t" + r)));
        return file;
    }

    [Fact]
    public void CommandWithoutOrWithBadArgumentsPrintsUsage()
    {
        string output;
        // With no arguments, or with a word that is not a switch, the program exits 1 and prints
        // its usage.
        Assert.Equal(1, Run("EACommand.exe", out output));
        Assert.Contains("eacommand [options]", output);
        Assert.Equal(1, Run("EACommand.exe", out output, "explain"));
        Assert.Contains("eacommand [options]", output);
    }

    [Fact]
    public void ExplainWritesTheOptionsOfEveryTemplate()
    {
        Command("/c:explain");
        string md = File.ReadAllText(Path.Combine(work, "RuleOptions.md"));
        // Counts level-two headings, one per template, in the written options file.
        Assert.Equal(9, md.Split('\n').Count(l => l.StartsWith("## ")));
        Assert.Contains("Synchronize deletions       | Delete the target item", md);
    }

    [Fact]
    public void InfoWritesTheConnections()
    {
        // /file names the output file, which is written into the working folder.
        Command("/c:info", "/config:Sample", "/file:info.json");
        string json = File.ReadAllText(Path.Combine(work, "info.json"));
        Assert.Contains("\"MailUser\": \"alice@example.com\"", json);
        Assert.Contains("\"Url\": \"file:///srv/ews-store\"", json);
        Assert.Contains("\"URL\": \"http://127.0.0.1:8280/\"", json);
    }

    [Fact]
    public void AddUserAddsAPairAndNeedsBothIds()
    {
        Assert.Contains("added=1", Command("/c:adduser", "/config:Sample", "/ue:bob@example.com", "/uc:bob"));
        Assert.Contains("bob@example.com\tbob", Command("/c:listusers", "/config:Sample"));
        string output;
        // With either id missing, adduser exits 1 with an error naming the missing one.
        Assert.Equal(1, Run("EACommand.exe", out output, "/c:adduser", "/config:Sample", "/uc:carl"));
        Assert.Contains("error: Exchange user name is not set", output);
        Assert.Equal(1, Run("EACommand.exe", out output, "/c:adduser", "/config:Sample", "/ue:carl@example.com"));
        Assert.Contains("error: CRM user name is not set", output);
    }

    [Fact]
    public void AddUserRefusesAPairWhoseCrmOrExchangeIdExists()
    {
        // The sample profile already holds one pair. A new pair is refused when either its CRM id
        // or its mailbox id matches that pair, so the count stays at one.
        Assert.Contains("added=0, exist=1", Command("/c:adduser", "/config:Sample", "/ue:other@example.com", "/uc:alice"));
        Assert.Contains("added=0, exist=1", Command("/c:adduser", "/config:Sample", "/ue:alice@example.com", "/uc:other"));
        Assert.Contains("count=1", Command("/c:listusers", "/config:Sample"));
    }

    [Fact]
    public void DeleteUserRemovesThePairOfOneId()
    {
        // A single id is enough to match and delete the pair, after which listusers reports zero.
        Assert.Contains("User deleted: alice@example.com:alice", Command("/c:deleteuser", "/config:Sample", "/uc:alice"));
        Assert.Contains("count=0", Command("/c:listusers", "/config:Sample"));
    }

    [Fact]
    public void DeleteUserWithBothIdsRemovesOnlyTheExactPair()
    {
        Command("/c:adduser", "/config:Sample", "/ue:bob@example.com", "/uc:bob");
        // With both ids given, a pair matches only if both of its ids match. These two ids belong
        // to different pairs, so nothing is deleted and both pairs remain.
        Assert.DoesNotContain("User deleted", Command("/c:deleteuser", "/config:Sample", "/ue:alice@example.com", "/uc:bob"));
        Assert.Contains("count=2", Command("/c:listusers", "/config:Sample"));
    }

    [Fact]
    public void SetOptionChangesTheProfile()
    {
        // The override switch has the form name=value, and the value is stored in the profile's
        // SyncData.xml as an Id and Value pair.
        Command("/c:setoption", "/config:Sample", "/override:SyncDeleted=y");
        Assert.Matches(@"<Id>SyncDeleted</Id>\s*<Value>y</Value>", File.ReadAllText(Path.Combine(profile, "SyncData.xml")));
        string output;
        // Without the override switch the command exits with a non-zero code and an error.
        Assert.NotEqual(0, Run("EACommand.exe", out output, "/c:setoption", "/config:Sample"));
        Assert.Contains("error: specify option name and value in /override switch", output);
    }

    [Fact]
    public void UndoWritesDeleteCommandsPerSide()
    {
        // Worked case: the first row was created in the mailbox from the CRM, so undo deletes its
        // target id e-1 in the mailbox. The second row was created in the CRM from the mailbox, so
        // c-2 is deleted in the CRM.
        Command("/c:undo", "/config:Sample", "/file:" + Journal("New\t2024-05-01 10:00:00,000\t0\tJohn\tS2E\tContacts\tContacts\tc-1\te-1",
            "New\t2024-05-01 10:00:01,000\t0\tJane\tE2S\tContacts\tContacts\te-2\tc-2"));
        // The split script holds one delete command per side, each reading its ids from a numbered
        // file. The combined script UndoSync.cmd names ids inline.
        Assert.Equal(new[] {
            "eacommand.exe /c:delete /e \"/u:alice@example.com\" \"/folder:Contacts\" /m:Contacts \"/config:Sample\" /file:UndoIds_1.txt",
            "eacommand.exe /c:delete \"/u:alice\" /m:Contacts \"/config:Sample\" /file:UndoIds_2.txt" },
            File.ReadAllLines(Path.Combine(work, "UndoSyncSplit.cmd")));
        Assert.Equal("e-1", File.ReadAllText(Path.Combine(work, "UndoIds_1.txt")));
        Assert.Contains("/id:c-2", File.ReadAllText(Path.Combine(work, "UndoSync.cmd")));
    }

    [Fact]
    public void UndoSkipsItemsAlreadyScheduled()
    {
        // Worked case: the first row schedules e-1 for deletion in the mailbox. The other two rows
        // name the same pair of ids and are counted as duplicates, so nothing is scheduled in the
        // CRM.
        string output = Command("/c:undo", "/config:Sample", "/file:" + Journal("New\t2024-05-01 10:00:00,000\t0\tJohn\tS2E\tContacts\tContacts\tc-1\te-1",
            "New\t2024-05-01 10:00:01,000\t0\tJohn\tE2S\tContacts\tContacts\te-1\tc-1",
            "AutoCreate\t2024-05-01 10:00:02,000\t0\tJohn\tS2E\tContacts\tContacts\tc-1\te-1"));
        Assert.Contains("1 items scheduled for removal (1 from Exchange and 0 from CRM, 2 duplicates)", output);
        Assert.Equal(1, File.ReadAllLines(Path.Combine(work, "UndoSync.cmd")).Count(l => l.Contains("/c:delete")));
    }

    [Fact]
    public void ImportSavesEachItemOfTheFileIntoTheCrmAlsoWithAnEmptyDate()
    {
        using (SugarServer crm = new SugarServer())
        {
            string data = Path.Combine(profile, "SyncData.xml");
            // Rewrites the profile's CRM URL to this test's server and replaces a second stored
            // value in the same file.
            File.WriteAllText(data, File.ReadAllText(data).Replace("http://127.0.0.1:8280/", crm.Url).Replace("21232f297a57a5a743894a0e4a801fc3", "704595aa637bd60aaca9e163ddfa7371"));
            // One item whose birthdate is an empty string, the case the test name refers to.
            File.WriteAllText(Path.Combine(work, "c.json"), "{\"Items\":[{\"first_name\":\"Dan\",\"last_name\":\"Date\",\"birthdate\":\"\"}]}");
            // With /ids the output ends with the created ids separated by commas; the last one
            // belongs to the new contact.
            string id = Command("/c:import", "/config:Sample", "/m:Contacts", "/u:sally", "/file:c.json", "/ids").Trim().Split(',').Last();
            // Spaces are stripped so the match does not depend on how the server formats its JSON.
            Assert.Contains("\"id\":\"" + id + "\"", File.ReadAllText(Path.Combine(crm.DataFolder, "Contacts.json")).Replace(" ", ""));
        }
    }

    [Fact]
    public void ResetRewindsTheLastSyncTimeOfEveryRule()
    {
        // The output lists each reset rule by scope and template. /back:7 moves each rule's last
        // sync time seven days back.
        Assert.Contains("alice@example.com:alice:Contacts:/Contacts::ContactsE2S", Command("/c:reset", "/config:Sample", "/back:7"));
        // The user's sync history is kept in a SQLite file in the profile's Db folder.
        using (SQLiteConnection c = new SQLiteConnection("Data Source=" + Path.Combine(profile, "Db", "alice.sqlite")))
        {
            c.Open();
            SQLiteCommand q = new SQLiteCommand("select last_update_time from synch_history", c);
            using (SQLiteDataReader r = q.ExecuteReader())
            {
                int rows = 0;
                for (; r.Read(); rows++)
                    Assert.InRange(r.GetDateTime(0), DateTime.Now.AddDays(-7.1), DateTime.Now.AddDays(-6.9));
                Assert.Equal(2, rows);
            }
        }
    }

    [Fact]
    public void AgentRejectsAnUnknownOption()
    {
        string output;
        // An unknown switch makes the agent exit 1 and print the error.
        Assert.Equal(1, Run("EAAgent.exe", out output, "/nosuchoption"));
        Assert.Contains("Error: Unrecognized option: /nosuchoption", output);
    }

    [Fact]
    public void AgentRunsOnTheDataFolderAndLogsThere()
    {
        string output;
        // /root names the profile folder directly and /once runs a single pass, after which the
        // agent's log is found in that folder.
        Assert.Equal(0, Run("EAAgent.exe", out output, "/root:" + profile, "/once"));
        Assert.Contains("#1 done", File.ReadAllText(Path.Combine(profile, "agent.log")));
    }
}
