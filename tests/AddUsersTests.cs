/*
 * Runs the product's addusers command against a throwaway LDAP directory and checks the summary
 * lines it prints. Each test instance gets its own directory: the constructor picks a free port
 * and starts slapd through the script into a new temp folder, and Dispose stops that server, then
 * deletes the folder, then disposes the program home. Membership in the "Product" collection keeps
 * these tests from running in parallel with the other product tests.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

/// <summary>
/// EACommand /c:addusers against the Active Directory stand-in: slapd started by its script in
/// stubs/ActiveDirectory/ on a free port with a fresh folder (seeded with the group Sales: bob and
/// dave enabled, carol disabled), on the sample profile of a ProgramTests home.
/// </summary>
[Collection("Product")]
public class AddUsersTests : IDisposable
{
    /// <summary>
    /// The script is found relative to the test assembly's folder, one level up under
    /// stubs/ActiveDirectory.
    /// </summary>
    private static readonly string Script = Path.Combine(Path.GetDirectoryName(typeof(AddUsersTests).Assembly.Location), "..", "stubs", "ActiveDirectory", "slapd.sh");
    private readonly ProgramTests program = new ProgramTests();
    private readonly string folder = Path.Combine(Path.GetTempPath(), "ad-" + Guid.NewGuid().ToString("N"));
    private readonly string server;

    public AddUsersTests()
    {
        int port = SugarServer.FreePort();
        // The same host:port reaches the command as its /adserver option.
        server = "/adserver:127.0.0.1:" + port;
        // The port is turned into text because the script's arguments are strings: port first,
        // then the data folder.
        Slapd("" + port, folder);
    }

    private static void Slapd(params string[] args)
    {
        // Only the script path is quoted; asserting exit code 0 makes a failed start or stop fail
        // the test.
        using (Process p = Process.Start(new ProcessStartInfo("bash", "\"" + Script + "\" " + string.Join(" ", args)) { UseShellExecute = false }))
        {
            p.WaitForExit();
            Assert.Equal(0, p.ExitCode);
        }
    }

    public void Dispose()
    {
        // The server is stopped before its folder is deleted.
        Slapd("stop", folder);
        Directory.Delete(folder, true);
        program.Dispose();
    }

    private string AddUsers(string group, string password)
    {
        return program.Command("/c:addusers", "/config:Sample", "/adgroup:" + group, "/adproperty:mail", server, "/aduser:cn=admin,dc=example,dc=com", "/adpassword:" + password);
    }

    [Fact]
    public void AddUsersAddsTheEnabledMembersOfTheGroupOnce()
    {
        string output = AddUsers("Sales", "secret");
        Assert.Contains("User is disabled in Active Directory: carol@example.com", output);
        Assert.Contains("New User added: bob@example.com:bob@example.com", output);
        // count=3 counts all members of Sales, carol included; the second run finds bob and dave
        // already present and adds none.
        Assert.Contains("added=2, exist=0, count=3", output);
        Assert.Contains("added=0, exist=2, count=3", AddUsers("Sales", "secret"));
    }

    [Fact]
    public void AddUsersAddsNothingForAMissingGroupOrAWrongPassword()
    {
        Assert.Contains("added=0, exist=0, count=1", AddUsers("Nobody", "secret"));
        string output = AddUsers("Sales", "wrong");
        Assert.Contains("Invalid Credentials", output);
        // A failed bind ends the command before any summary line is printed.
        Assert.DoesNotContain("added", output);
    }
}
