/*
 * Parses the service executable's command line and chooses a mode: register or remove the Windows
 * service through sc.exe, a one-off lite run when any lite-run switch is present, or the normal
 * service, run either by the service manager or in the console. Each argument is split at its
 * first colon into a switch and a value. Lite-run switches are rewritten as agent switches and
 * collected in liteOptions. Every other switch must be /install, /uninstall, /master or an option
 * GlobalOptions recognises. Logging needs the global settings folder, so GlobalOptions is reloaded
 * before the log is opened.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using log4net;
using VALRABEX.Common.Locale;
using VALRABEX.Sync;
using VALRABEX.Sync.Settings;

namespace EAService
{
    class Program
    {
        static ILog log;

        // main entry point
        static int Main(string[] args)
        {
            // This runs first so that any relative path used later resolves against the
            // executable's folder, whatever directory the process was started from.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);   // set current directory to executable directory
            GlobalOptions.Reload(args);     // the service id and endpoint port from /serviceId:<id>:<port>
            log = LogUtil.InitLogging(Path.Combine(GlobalOptions.SharedInstance.GetAppGlobalSettingsFolder(), "service.log"), false);
            log.Debug(Assembly.GetExecutingAssembly().Location + " " + string.Join(" ", args));

            bool install = false;
            bool uninstall = false;
            bool master = false;
            string liteOptions = null;      // the agent switches of a lite run
            foreach (string arg in args)
            {
                string command = arg;
                string value = "";
                // The test is idx > 0 rather than idx >= 0, so an argument that starts with a
                // colon stays whole as the command. Example: "/syncitemid:42" gives command
                // "/syncitemid" and value "42", while "/install" keeps an empty value.
                int idx = arg.IndexOf(":");
                if (idx > 0)
                {
                    command = arg.Substring(0, idx);
                    value = arg.Substring(idx + 1);
                }
                // Lite-run switches are matched in lower case and never reach the switch statement
                // below, so GlobalOptions does not need to know them.
                string agentSwitch = LiteSwitch(command.ToLower());
                if (agentSwitch != null)
                {
                    // Each agent switch is quoted whole so that values with spaces stay one
                    // argument. Example: "/SyncRepoId:7" appends a space and "/repoid:7" in
                    // quotes. /office365 takes no value, so any value given with it is dropped.
                    // liteOptions starts as null, and concatenating null gives an empty string, so
                    // the first switch is appended normally.
                    liteOptions += " \"" + agentSwitch + (agentSwitch == "/office365" ? "" : ":" + value) + "\"";
                    continue;
                }

                switch (command.ToLower())
                {
                    case "/install":
                        install = true;
                        break;
                    case "/uninstall":
                        uninstall = true;
                        break;
                    case "/master":
                        master = true;
                        break;
                    default:
                        // Options handled by GlobalOptions.Reload, such as /serviceId, pass here.
                        // Anything else ends the program with exit code 1 before any install,
                        // uninstall or run happens.
                        if (!GlobalOptions.IsKnownCmdOption(command))
                        {
                            Console.Error.WriteLine("Error: Unrecognized option: " + arg);
                            return 1;
                        }
                        break;
                }
            }

            string serviceName = Loc.S("$globalServiceName");
            // /install takes precedence over /uninstall and over running. Each of the two returns
            // sc.exe's exit code as the program's own.
            if (install)
            {
                // registered with the switches given beside /install, so the service gets its id and port
                string binPath = "\"" + Assembly.GetExecutingAssembly().Location + "\" "
                    + string.Join(" ", args.Where(a => !a.Equals("/install", StringComparison.OrdinalIgnoreCase)));
                // sc.exe takes "binPath=" followed by a space and then the value. The inner quotes
                // are escaped with backslashes so the executable path and its switches reach
                // sc.exe as a single quoted value.
                return ServiceControl("create " + serviceName + " binPath= \"" + binPath.Replace("\"", "\\\"") + "\" start= auto");
            }
            if (uninstall)
                return ServiceControl("delete " + serviceName);

            EAService service = new EAService { Master = master };
            // Any lite-run switch makes this a one-off run that returns 0 once the agents have
            // ended, with no service manager involved.
            if (liteOptions != null)
            {
                service.RunLite(liteOptions);
                return 0;
            }
            // Under Mono UserInteractive is always false; there, when the service manager started the
            // service, its host (mono-service) is the program of the command line.
            bool serviceManager = Type.GetType("Mono.Runtime") != null
                ? Path.GetFileName(Environment.GetCommandLineArgs()[0]) != Path.GetFileName(typeof(Program).Assembly.Location)
                : !Environment.UserInteractive;
            // ServiceBase.Run blocks until the service stops. RunConsole blocks until the
            // monitor's exit command, or forever with /master.
            if (serviceManager)
                ServiceBase.Run(service);
            else
                service.RunConsole();
            return 0;
        }

        /// <summary>The EAAgent switch of a lite-run switch (see MonitorHostClient.LiteRun), or null.</summary>
        static string LiteSwitch(string command)
        {
            // The caller has already lowercased the argument, so every case label is in lower
            // case.
            switch (command)
            {
                case "/scenarios": return "/s";
                case "/syncoptions": return "/override";
                case "/syncmailuser": return "/mailuser";
                case "/synccrmuser": return "/crmuser";
                case "/syncrepoid": return "/repoid";
                case "/syncmodid": return "/modid";
                case "/syncitemid": return "/itemid";
                case "/office365": return "/office365";
                default: return null;
            }
        }

        /// <summary>Runs the service control tool and returns its exit code.</summary>
        static int ServiceControl(string arguments)
        {
            log.Debug("sc.exe " + arguments);
            // UseShellExecute false starts sc.exe directly, so WaitForExit and ExitCode refer to
            // that process. Its exit code becomes the program's return value.
            using (Process p = Process.Start(new ProcessStartInfo("sc.exe", arguments) { UseShellExecute = false }))
            {
                p.WaitForExit();
                return p.ExitCode;
            }
        }
    }
}
