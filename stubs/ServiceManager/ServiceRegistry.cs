// Stand-in for the Windows service manager: the registered services, kept as files in one folder.
using System;
using System.Diagnostics;
using System.IO;

namespace System.ServiceProcess
{
    /// <summary>
    /// A registered service is the file &lt;name&gt;.service holding its command line; a started one has
    /// &lt;name&gt;.pid. The folder is $SERVICE_MANAGER_DIR, by default ~/.valrabex/services.
    /// </summary>
    static class ServiceRegistry
    {
        public static string Folder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("SERVICE_MANAGER_DIR");
                if (string.IsNullOrEmpty(folder))
                    folder = Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? "", ".valrabex", "services");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        public static string CommandFile(string name)
        {
            return Path.Combine(Folder, name + ".service");
        }

        public static string PidFile(string name)
        {
            return Path.Combine(Folder, name + ".pid");
        }

        /// <summary>The command line of the service; throws when no service has that name.</summary>
        public static string CommandLine(string name)
        {
            if (!File.Exists(CommandFile(name)))
                throw new InvalidOperationException("Service " + name + " is not installed on this computer.");
            return File.ReadAllText(CommandFile(name)).Trim();
        }

        /// <summary>The process id of the running service, or 0 when it does not run.</summary>
        public static int RunningPid(string name)
        {
            int pid;
            if (File.Exists(PidFile(name)) && int.TryParse(File.ReadAllText(PidFile(name)).Trim(), out pid)
                && File.Exists("/proc/" + pid + "/stat") && !File.ReadAllText("/proc/" + pid + "/stat").Contains(") Z"))
                return pid;
            return 0;
        }

        /// <summary>
        /// Runs the command line (a quoted program path, then its arguments) under mono-service, which
        /// hosts its ServiceBase and turns SIGTERM into OnStop; output goes to &lt;name&gt;.log.
        /// </summary>
        public static void Start(string name)
        {
            string command = CommandLine(name);
            int start = command.StartsWith("\"") ? 1 : 0;
            int end = command.IndexOf(start == 1 ? '"' : ' ', start);
            if (end < 0)
                end = command.Length;
            string exe = command.Substring(start, end - start);
            string args = command.Substring(Math.Min(command.Length, end + 1)).Trim();
            // a lock left by a service that was killed would keep mono-service from starting
            File.Delete(Path.Combine(Folder, name + ".lock"));
            string shell = "exec mono-service --no-daemon " + Quote("-l:" + Path.Combine(Folder, name + ".lock"))
                + " " + Quote("-d:" + Path.GetDirectoryName(exe)) + " " + Quote(exe) + " " + args
                + " </dev/null >>" + Quote(Path.Combine(Folder, name + ".log")) + " 2>&1";
            Process p = Process.Start(new ProcessStartInfo("/bin/sh", "-c " + Quote(shell)) { UseShellExecute = false });
            File.WriteAllText(PidFile(name), "" + p.Id);
        }

        /// <summary>Sends SIGTERM to the running service.</summary>
        public static void Stop(string name)
        {
            int pid = RunningPid(name);
            if (pid > 0)
                Process.Start(new ProcessStartInfo("kill", "-TERM " + pid) { UseShellExecute = false }).WaitForExit();
        }

        static string Quote(string s)
        {
            return "'" + s.Replace("'", "'\\''") + "'";
        }
    }
}
