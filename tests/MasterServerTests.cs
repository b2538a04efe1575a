/*
 * Starts the master server as a separate mono process for each test and talks to it over its
 * endpoint. HOME points at a temporary folder holding one tenant's options and the sample profile.
 * The constructor blocks until the process prints its registration line, so no request is sent
 * before the server is ready. Dispose kills the process, waits for it to exit and deletes the
 * temporary home.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using ServiceStack.ServiceClient.Web;
using VALRABEX.Sync.ClientServer;
using Xunit;

/// <summary>
/// The master server, EAService.exe /master run from bin/ under mono at $globalMasterEndpointUrl,
/// with its own HOME holding the sample profile as the active profile of tenant "lt".
/// </summary>
[Collection("Product")]
public class MasterServerTests : IDisposable
{
    private static readonly string Bin = Path.GetDirectoryName(typeof(MasterServerTests).Assembly.Location);
    private readonly string home = Path.Combine(Path.GetTempPath(), "home-" + Guid.NewGuid().ToString("N"));
    private readonly Process master;

    public MasterServerTests()
    {
        // Tenant lt's data folder under the temporary home. The options file written below names
        // it as DataRoot and marks Sample as the active profile.
        string data = Path.Combine(home, ".valrabex", "lt", "data");
        Directory.CreateDirectory(Path.Combine(data, "Sample"));
        // The sample profile is copied from the samples folder that sits beside bin.
        File.Copy(Path.Combine(Bin, "..", "samples", "SyncData.xml"), Path.Combine(data, "Sample", "SyncData.xml"));
        File.WriteAllText(Path.Combine(home, ".valrabex", "lt", "GlobalOptions.xml"),
            "<GlobalOptions DataRoot=\"" + data + "\" TemplatesRoot=\"" + Bin + "\"><ActiveSyncItems Id=\"Sample\" /></GlobalOptions>");

        ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, "EAService.exe") + "\" /master")
            { UseShellExecute = false, RedirectStandardOutput = true };
        psi.EnvironmentVariables["HOME"] = home;
        // MONO_IOMAP set to all makes mono tolerate case and separator differences in file paths.
        psi.EnvironmentVariables["MONO_IOMAP"] = "all";
        master = Process.Start(psi);
        // Only the first output line is read. If it is not the registration line, the constructor
        // fails and the test does not run.
        Assert.Contains("Server registered", master.StandardOutput.ReadLine());
    }

    public void Dispose()
    {
        master.Kill();
        master.WaitForExit();
        Directory.Delete(home, true);
    }

    private static bool Eventually(Func<bool> condition)
    {
        // Polls up to 120 times at half-second steps, about a minute, and then checks once more. A
        // condition that never holds therefore yields false instead of hanging.
        for (int i = 0; i < 120 && !condition(); i++)
            Thread.Sleep(500);
        return condition();
    }

    [Fact]
    public void LiteRunStartsAPassThatIsReportedRunningAndEndsByItself()
    {
        // A free port for the tenant's run. The server refuses ports not above 8000, as the other
        // test shows.
        string port = "" + SugarServer.FreePort();

        // A positive return marks a started run. The test then waits for the pass to be reported
        // running, and then for it to finish on its own.
        Assert.True(MasterServerHostClient.LiteRun("lt", port, "Synchronize Contacts", "", "", "", "", "", "", false) > 0);
        Assert.True(Eventually(() => MasterServerHostClient.IsRunning("lt", port)));
        Assert.True(Eventually(() => !MasterServerHostClient.IsRunning("lt", port)));
        // The agent writes its command line into the profile's agent.log, which shows the rule
        // name arrived quoted as a /s switch.
        Assert.Contains("\"/s:Synchronize Contacts\"", File.ReadAllText(Path.Combine(home, ".valrabex", "lt", "data", "Sample", "agent.log")));
    }

    [Fact]
    public void RequestWithoutTenantOrWithABadPortIsRefused()
    {
        // Raw requests reach the server's own validation. A missing tenant is refused first, and a
        // port of 80 then fails the port check.
        JsonServiceClient client = new JsonServiceClient(MasterServerHost.ServerEndpoint);
        MasterServerResponse response = client.Send<MasterServerResponse>(new MasterServerRequest { ServerCommand = MasterServerCommand.LiteRun, TenantPort = "9000" });
        Assert.False(response.Success);
        Assert.Equal("Tenant ID required", response.ErrorText);
        response = client.Send<MasterServerResponse>(new MasterServerRequest { TenantId = "lt", ServerCommand = MasterServerCommand.IsRunning, TenantPort = "80" });
        Assert.Equal("Tenant Port is invalid (should be >8000)", response.ErrorText);
    }
}
