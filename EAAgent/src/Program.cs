/*
 * Command-line entry point for the sync agent. It reads the switches into local variables and
 * static settings, then sets up optional session storage and logging. It then runs in one of three
 * modes: a client message loop against an embed address, a sync of one item named by repo, module
 * and item ids, or normal sync iterations. The order of steps matters: the working directory is
 * set first so the default relative "agent.log" lands beside the executable, and GlobalOptions is
 * reloaded before parsing because the switch loop calls its ResolveDataPath and IsKnownCmdOption.
 * Logging starts only after parsing because /root can move the log file.
 */
using VALRABEX.Sync;
using VALRABEX.Sync.Processor;
using VALRABEX.Sync.Settings;
using log4net;
using System;
using System.IO;
using System.Threading;
using System.Globalization;
using System.Reflection;
using VALRABEX.Sync.ClientServer;
using VALRABEX.Common.Model;
using VALRABEX.Common.Sync;

namespace EAAgent
{
    class Program
    {
        /// <summary>
        /// Stays null until InitLogging runs in Main, so LogCommandLine must not be called before
        /// that.
        /// </summary>
        static ILog log;

        /// <summary>
        /// Writes the executable path and every argument to the debug log, wrapping arguments that
        /// contain a space in double quotes; for example the arguments "/r:C:\My Data" and "/once"
        /// come out as &lt;path&gt; "/r:C:\My Data" /once.
        /// </summary>
        static void LogCommandLine(string[] args)
        {
            string CmdLine = Assembly.GetExecutingAssembly().Location;
            
            foreach (string arg in args)
            {
                string arg2 = arg;
                if (arg.Contains(" ")) arg2 = "\"" + arg + "\"";
                CmdLine = CmdLine + " " + arg2;
            }

            log.Debug(CmdLine);
        }

        // main entry point    
        static int Main(string[] args)
        {
            // initialize a default log path agent.log in the current directory
            string logPath = string.Format("agent.log");
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);   // set current directory to executable directory

            GlobalOptions.Reload(args);     // reload the settings from the command line

            // parse and handle arguments
            string embedAddress = "";
            bool embeddedModeOnce = false;
            string dataDir = "";
            bool useTraceMode = false;
            int verboseLevel = 0;
            string repoExternalId = "";
            string modExternalId = "";
            string itemExternalId = "";
            string emailAddr = "";
            string crmUser = "";

            bool enableStorage = false;
            foreach (string arg in args)
            {
                // add support for colon-notation arguments
                string command = arg;
                string value = "";
                // Only the first colon splits the argument, so "/r:C:\data" gives command "/r" and
                // value "C:\data". A colon at position 0, or no colon, leaves the whole argument
                // as the command with an empty value.
                int idx = arg.IndexOf(":");
                if (idx > 0)
                {
                    command = arg.Substring(0, idx);
                    value = arg.Substring(idx + 1);
                }

                // Matching ignores case, but the value keeps its original case.
                switch (command.ToLower())
                {
                    case "/r":
                    case "/root":
                    case "-r":
                    case "-root":
                    case "--r":
                    case "--root":
                        dataDir = GlobalOptions.SharedInstance.ResolveDataPath(value);
                        // When the resolved directory is missing, only an error is printed and
                        // parsing goes on. dataDir keeps the resolved path, and the log stays at
                        // its previous location.
                        if (!Directory.Exists(dataDir))
                        {
                            Console.Error.WriteLine("Error: Unrecognized option: " + arg);
                        }
                        else
                        {
                            logPath = Path.Combine(new string[] { dataDir, "agent.log" });
                        }
                        break;
                    case "/embed":
                    case "/e":
                    case "-embed":
                    case "-e":
                    case "--embed":
                    case "--e":
                        embedAddress = value;
                        Console.WriteLine(embedAddress);
                        break;
                    case "/once":
                    case "-once":
                    case "--once":
                        // set invariant culture upon doing /once
                        Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

                        // /once also turns on session storage.
                        embeddedModeOnce = true;
                        enableStorage = true;
                        break;
                    case "/demo":
                        SynchAdapter.DemoMode = true;
                        break;
                    case "/cache":
                        enableStorage = true;
                        break;
                    case "/s":
                    case "/scenarios":
                    case "-s":
                    case "--scenarios":
                        ExchangeSugarSyncSettings.RestrictScenarios = value;
                        break;
                    case "/v":
                    case "-v":
                    case "/verbose":
                    case "-verbose":
                    case "--verbose":
                        useTraceMode = true;
                        // A missing or non-numeric value still turns on trace mode, but TryParse
                        // leaves verboseLevel at 0, so a bare "/v" sets level 0.
                        int.TryParse(value, out verboseLevel);
                        break;
                    case "/override":
                    case "-override":
                    case "--override":
                        ExchangeSugarSyncSettings.OverrideOptionValues = value;
                        break;
                    case "/maxpullretrycount":
                        int maxPullCount = 0;
                        // A bad count is reported, but the agent keeps running with the existing
                        // retry count.
                        if (int.TryParse(value, out maxPullCount))
                            FolderMonitor.MaxPullRetryCount = maxPullCount;
                        else
                            Console.Error.WriteLine("Error: bad MaxPullRetryCount value");
                        break;
                    case "/filterdisplayfields":
                        CrmItem.DisplayFieldsFilter = value;
                        break;
                    case "/unsubscribe":
                        FolderMonitor.UnsubscribeOnStopMinitoring = true;
                        break;
                    case "/repoid":
                        repoExternalId = value;
                        break;
                    case "/modid":
                        modExternalId = value;
                        break;
                    case "/itemid":
                        itemExternalId = value;
                        break;
                    case "/mailuser":
                        emailAddr = value;
                        break;
                    case "/crmuser":
                        crmUser = value;
                        break;
                    case "/office365":
                        GlobalOptions.SharedInstance.Office365 = true;
                        break;
                    default:
                        // Switches handled elsewhere through GlobalOptions pass silently. Any
                        // other switch returns 1 before logging exists, so the error appears only
                        // on stderr.
                        if (!GlobalOptions.IsKnownCmdOption(command))
                        {
                            Console.Error.WriteLine("Error: Unrecognized option: " + arg);
                            return 1;
                        }
                        break;
                }
            }

            // Lite mode forces a single pass like /once, but unlike /once it does not enable
            // storage.
            if (GlobalOptions.SharedInstance.Lite)
            {
                Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
                embeddedModeOnce = true;
            }

            // set up session storage in the data directory
            if (GlobalOptions.SharedInstance.Office365 || enableStorage)
            {
                // If no /root was given, dataDir is empty and Path.Combine yields a bare
                // "session.json" in the executable directory.
                UtilStorage.CreateStorage(Path.Combine(new string[] { dataDir, "session.json" }));
            }

            // Flushes any parse errors to stderr before logging takes over.
            Console.Error.Flush();
            // setup log file
            log = LogUtil.InitLogging(logPath, false);
            LogCommandLine(args);           // echo commandline to logs

            SyncProcessor.GlobalInit();     // initialize the options
            
            // The verbose level is written only when a verbose switch appeared, and only after
            // GlobalInit; otherwise GlobalOptions keeps its own level.
            if (useTraceMode)
                GlobalOptions.SharedInstance.VerboseLevel = verboseLevel;

            try
            {
                // An embed address starts the client loop only when there is no repo id. With a
                // repo id, the address is used only to report the final status.
                if (!string.IsNullOrEmpty(embedAddress) && string.IsNullOrEmpty(repoExternalId))
                {
                    // begin client loop if we have an address to contact for an embedded Client/Server (CS) model
                    VALRABEX.Sync.ClientServer.Client client = new Client(embedAddress);
                    client.DoClientLoop(dataDir, logPath);    // starts the message processing loop
                }
                else if (!string.IsNullOrEmpty(repoExternalId))
                {
                    // If we have an repoId, We touch one item only.
                    if (string.IsNullOrEmpty(modExternalId) || string.IsNullOrEmpty(itemExternalId))
                    {
                        // If either modid or itemid is missing, the command exits with -1. When an
                        // embed address is set, it first sends a done status to it.
                        log.Debug("Invalid command line: please specify modid and itemid.");
                        if (!string.IsNullOrEmpty(embedAddress))
                        {
                            Client client = new Client(embedAddress);
                            // ClientStatus is static, so its state is set on the class before the
                            // new client instance sends it.
                            VALRABEX.Sync.ClientServer.Client.ClientStatus.State = RunningAgentState.rasDone;
                            client.SendClientStatus();
                        }
                        return -1;
                    }

                    // A failure in the item sync is only logged. A done status is still sent, and
                    // Main returns 0.
                    try
                    {
                        SyncProcessor.DoItemSync(dataDir, repoExternalId, modExternalId, itemExternalId, emailAddr, crmUser);
                    }
                    catch (System.Exception ex)
                    {
                        log.Debug(ex.Message);
                    }

                    if (!string.IsNullOrEmpty(embedAddress))
                    {
                        Client client = new Client(embedAddress);
                        VALRABEX.Sync.ClientServer.Client.ClientStatus.State = RunningAgentState.rasDone;
                        client.SendClientStatus();
                    }
                }
                else
                {
                    // otherwise we're running normally, loop sync iterations 
                    SyncProcessor.DoIterations(dataDir, embeddedModeOnce);
                }
            }
            catch (Exception x)
            {
                // Any failure from the chosen mode is logged and sent as a Log notification tagged
                // with the embed address, which may be empty, and Main returns -1.
                log.Debug("Error in agent: ", x);
                VALRABEX.Sync.ClientServer.Client.NService.RegisterEvent(NotificationType.Log, "Error in agent: " + embedAddress + ": " + x.Message);
                return -1;
            }
            return 0;
        }

    }
}
