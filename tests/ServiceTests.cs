/*
 * Runs the service and command programs as mono child processes against an isolated home, and
 * checks through the monitor client that the active profile's agent loads and unloads. Each test
 * instance builds its own temporary HOME holding a copy of the sample profile, a GlobalOptions.xml
 * that makes Sample the active item, and a free loopback port; Dispose deletes that home. Start
 * launches a program with that HOME, Run waits for it and collects its output, and
 * AgentsOnceSampleReported polls the monitor until the agent has reported. The go options carry
 * the test's port as EndpointPort and are passed to each GetAgents call.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using VALRABEX.Common.Locale;
using VALRABEX.Sync.ClientServer;
using VALRABEX.Sync.Settings;
using Xunit;

/// <summary>
/// The service program EAService.exe run from bin/ under mono, each test with its own HOME holding
/// the sample profile as the active profile Sample of its service id, and its own port.
/// </summary>
[Collection("Product")]
public class ServiceTests : IDisposable
{
    /// <summary>
    /// Folder of the test assembly; programs are started from it, the sample profile is read from
    /// its sibling samples folder, and it is written as TemplatesRoot.
    /// </summary>
    private static readonly string Bin = Path.GetDirectoryName(typeof(ServiceTests).Assembly.Location);
    /// <summary>
    /// The GUID in "N" form gives 32 hex digits without dashes, so each test instance gets a home
    /// folder of its own.
    /// </summary>
    private readonly string home = Path.Combine(Path.GetTempPath(), "home-" + Guid.NewGuid().ToString("N"));
    private readonly int port;
    private readonly GlobalOptions go = new GlobalOptions { LS = new LocState() };

    public ServiceTests()
    {
        port = SugarServer.FreePort();
        go.LS.DefineValue("EndpointPort", "" + port);
        string data = Path.Combine(home, ".valrabex", "sv", "data");
        Directory.CreateDirectory(Path.Combine(data, "Sample"));
        File.Copy(Path.Combine(Bin, "..", "samples", "SyncData.xml"), Path.Combine(data, "Sample", "SyncData.xml"));
        // The folder name sv matches the id in /serviceId:sv, so the service finds this file and
        // its DataRoot under the redirected HOME.
        File.WriteAllText(Path.Combine(home, ".valrabex", "sv", "GlobalOptions.xml"),
            "<GlobalOptions DataRoot=\"" + data + "\" TemplatesRoot=\"" + Bin + "\"><ActiveSyncItems Id=\"Sample\" /></GlobalOptions>");
    }

    public void Dispose()
    {
        // Recursive, so the copied profile and anything the programs wrote under the home go too.
        Directory.Delete(home, true);
    }

    private Process Start(string program, params string[] args)
    {
        ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, program) + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = home };
        // The child reads HOME instead of the user's real home, which is what points it at this
        // test's GlobalOptions.xml.
        psi.EnvironmentVariables["HOME"] = home;
        psi.EnvironmentVariables["MONO_IOMAP"] = "all";
        return Process.Start(psi);
    }

    /// <summary>Runs a program of bin/ to its end and returns its stdout and stderr.</summary>
    private string Run(string program, params string[] args)
    {
        using (Process p = Start(program, args))
        {
            // Stderr is drained asynchronously while stdout is read to its end, so a child filling
            // either pipe cannot stall; the result is all of stdout followed by all of stderr, not
            // interleaved.
            var err = p.StandardError.ReadToEndAsync();
            string output = p.StandardOutput.ReadToEnd() + err.Result;
            p.WaitForExit();
            return output;
        }
    }

    /// <summary>The agents the service's monitor lists once the agent of Sample has reported (up to 60 s).</summary>
    private MonitorResponse[] AgentsOnceSampleReported()
    {
        // 120 tries at 500 ms make the 60 s limit; a listed agent only counts once its AgentStatus
        // is set.
        for (int i = 0; i < 120; i++)
        {
            MonitorResponse[] agents = MonitorHostClient.GetAgents(go).RunningAgents;
            if (agents.Any(a => a.ClientId == "Sample" && a.AgentStatus != null))
                return agents;
            Thread.Sleep(500);
        }
        // After the timeout the current list is still returned, so the caller's assertions report
        // what was found.
        return MonitorHostClient.GetAgents(go).RunningAgents;
    }

    [Fact]
    public void ServiceLoadsTheAgentOfTheActiveProfileUnloadsItOnExitAndEndsOnTheServerExit()
    {
        using (Process service = Start("EAService.exe", "/serviceId:sv:" + port))
        {
            // With no line handlers attached, these only drain the redirected pipes so the service
            // never blocks on writing.
            service.BeginOutputReadLine();
            service.BeginErrorReadLine();
            try
            {
                MonitorResponse agent = AgentsOnceSampleReported().Single();
                Assert.Equal("Sample", agent.AgentStatus.SyncId);
                Assert.Contains(MonitorHostClient.GetAgents(go).ServerNotifications,
                    n => n.Type == VALRABEX.Sync.NotificationType.ServiceStart && n.Message.Contains("Sample"));

                // StopAgent is given no options here, so the shared Loc instance gets this test's
                // port for the call and is restored in finally for later tests.
                string oldPort = Loc.S("$EndpointPort");
                Loc.SharedInstance.DefineValue("EndpointPort", "" + port);
                try
                {
                    Assert.Equal("Unloading...", MonitorHostClient.StopAgent("Sample").ServerMessage);
                }
                finally
                {
                    Loc.SharedInstance.DefineValue("EndpointPort", oldPort);
                }
                Assert.Empty(MonitorHostClient.GetAgents(go).RunningAgents);

                // The server is stopped by URL, then the service process has 30 s to exit on its
                // own.
                MonitorHostClient.StopServer("http://127.0.0.1:" + port + "/");
                Assert.True(service.WaitForExit(30000));
            }
            finally
            {
                // Kills a service still running after a failed assertion so it does not outlive
                // the test.
                if (!service.HasExited)
                    service.Kill();
            }
        }
    }

    [Fact]
    public void CommandStartsAndStopsTheInstalledServiceThroughTheServiceManager()
    {
        Assert.Contains("not installed", Run("EACommand.exe", "/c:start", "/serviceId:sv"));
        // The installed service appears in the command's messages as VALRABEXSyncsv, built from
        // the service id sv.
        Run("EAService.exe", "/install", "/serviceId:sv:" + port);
        try
        {
            Assert.Contains("Service VALRABEXSyncsv started.", Run("EACommand.exe", "/c:start", "/serviceId:sv"));
            Assert.Equal("Sample", AgentsOnceSampleReported().Single().ClientId);

            Assert.Contains("Service VALRABEXSyncsv stopped.", Run("EACommand.exe", "/c:stop", "/serviceId:sv"));
            Assert.Empty(MonitorHostClient.GetAgents(go).RunningAgents);
            // No process may remain whose command line carries this test's service argument.
            Assert.DoesNotContain(Process.GetProcesses(), p => SafeCommandLine(p).Contains("/serviceId:sv:" + port));
        }
        finally
        {
            // Uninstalls in finally so a failing assertion does not leave the service installed;
            // the last assertion then checks it is gone.
            Run("EAService.exe", "/uninstall", "/serviceId:sv:" + port);
        }
        Assert.Contains("not installed", Run("EACommand.exe", "/c:start", "/serviceId:sv"));
    }

    private static string SafeCommandLine(Process p)
    {
        try
        {
            // Linux exposes each process's arguments here, separated by NUL bytes; the searched
            // text is a single argument, so Contains still matches it. Processes that end or
            // cannot be read yield an empty string and never match.
            return File.ReadAllText("/proc/" + p.Id + "/cmdline");
        }
        catch (Exception)
        {
            return "";
        }
    }
}
