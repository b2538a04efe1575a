using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

/// <summary>
/// Starts the stand-in SugarCRM server from bin/ on a free port with a fresh data folder holding
/// an admin and a plain user, and stops it at the end.
/// </summary>
public class SugarServer : IDisposable
{
    public readonly int Port;
    public readonly string DataFolder;
    private readonly Process process;

    public SugarServer()
    {
        Port = FreePort();
        DataFolder = Path.Combine(Path.GetTempPath(), "sugar-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(DataFolder);
        File.WriteAllText(Path.Combine(DataFolder, "users.txt"), "admin\tadminpw\t1\tAd\tMin\tadmin@example.test\nsally\tsallypw\t0\tSally\tSmith\tsally@example.test\n");
        string exe = Path.Combine(Path.GetDirectoryName(typeof(SugarServer).Assembly.Location), "SugarCrmServer.exe");
        process = Process.Start(new ProcessStartInfo("mono", exe + " " + Port + " " + DataFolder) { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
        process.StandardOutput.ReadLine();
    }

    /// <summary>A loopback port nothing listens on now.</summary>
    public static int FreePort()
    {
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    public string Url { get { return "http://127.0.0.1:" + Port + "/"; } }

    public void Dispose()
    {
        process.StandardInput.WriteLine("q");
        if (!process.WaitForExit(5000)) process.Kill();
    }
}
