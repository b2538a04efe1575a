using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using VALRABEX.Common.Locale;

namespace VALRABEX.Sync.ClientServer
{
    /// <summary>
    /// The service side of one sync agent: an EAAgent child process running one profile, the
    /// commands waiting for it and the status it last reported. The agent id is the profile id.
    /// </summary>
    public class CProcessHost
    {
        static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        const string AgentExecutable = "EAAgent.exe";

        /// <summary>How long unloading waits for an agent to exit on its own before killing it (ms).</summary>
        const int UnloadTimeout = 10000;

        static readonly object LockObject = new object();

        /// <summary>
        /// The loaded agents. Changes replace the list rather than change it, so callers may
        /// enumerate it while agents come and go.
        /// </summary>
        public static List<CProcessHost> m_AgentsList = new List<CProcessHost>();

        readonly Queue<Command> commands = new Queue<Command>();
        Process process;

        public string AgentId { get; private set; }

        public bool HasExited
        {
            get { return process.HasExited; }
        }

        /// <summary>The status the agent last reported; null until its first report.</summary>
        public Status LastStatus { get; private set; }

        public string LastStatusText
        {
            get
            {
                if (process.HasExited)
                    return "Exited with code " + process.ExitCode;
                if (LastStatus == null)
                    return "Starting";
                return LastStatus.State + ", iteration " + LastStatus.Iteration;
            }
        }

        /// <summary>
        /// Starts an agent for the profile id unless one is running: EAAgent.exe from this
        /// assembly's folder, under mono when this process runs under mono. options are more
        /// EAAgent switches, e.g. the restrictions of a lite run.
        /// </summary>
        public static void LoadAgent(string id, string options = "")
        {
            lock (LockObject)
            {
                CProcessHost old = Find(id);
                if (old != null && !old.process.HasExited)
                {
                    log.Debug("Agent already running: " + id);
                    return;
                }

                string exe = Path.Combine(Path.GetDirectoryName(typeof(CProcessHost).Assembly.Location), AgentExecutable);
                string args = Quote("/root:" + id)
                    + " " + Quote("/embed:" + MonitorHost.ServerEndpoint.TrimEnd('/') + "/agent/" + Uri.EscapeDataString(id))
                    + " " + Quote("/serviceId:" + Loc.S("$ServiceId") + ":" + Loc.S("$EndpointPort")) + options;
                ProcessStartInfo psi = Type.GetType("Mono.Runtime") != null
                    ? new ProcessStartInfo("mono", Quote(exe) + " " + args)
                    : new ProcessStartInfo(exe, args);
                psi.UseShellExecute = false;
                psi.WorkingDirectory = Path.GetDirectoryName(exe);

                CProcessHost host = new CProcessHost { AgentId = id, process = Process.Start(psi) };
                log.Debug("Started agent " + id + " (PID " + host.process.Id + "): " + psi.FileName + " " + psi.Arguments);
                m_AgentsList = m_AgentsList.Where(p => p != old).Concat(new[] { host }).ToList();
            }
        }

        /// <summary>Asks the agent to exit after its current iteration.</summary>
        public static void StopAgent(string id)
        {
            Enqueue(id, new Command { Cmd = CommandStatus.CommandExit });
        }

        /// <summary>Passes an item sync ("repo;module;item;mailUser;crmUser") to the agent.</summary>
        public static void DoItemSync(string id, string option)
        {
            Enqueue(id, new Command { Cmd = CommandStatus.CommandItemSync, CommandOption = option });
        }

        /// <summary>Waits for the agent to exit, kills it when it does not, and forgets it.</summary>
        public static void UnloadAgent(string id)
        {
            CProcessHost host = Find(id);
            if (host != null)
                host.Unload(DateTime.Now.AddMilliseconds(UnloadTimeout));
        }

        /// <summary>Stops and unloads all agents.</summary>
        public static void UnloadAgents()
        {
            List<CProcessHost> agents = m_AgentsList;
            foreach (CProcessHost host in agents)
                StopAgent(host.AgentId);
            DateTime deadline = DateTime.Now.AddMilliseconds(UnloadTimeout);
            foreach (CProcessHost host in agents)
                host.Unload(deadline);
        }

        /// <summary>
        /// Keeps an agent's reported status and returns its next command; CommandQuery when there
        /// is none or the agent is not one of ours.
        /// </summary>
        public static Command ReportStatus(string id, Status status)
        {
            CProcessHost host = Find(id);
            if (host == null)
            {
                log.Debug("Status from unknown agent: " + id);
                return new Command { Cmd = CommandStatus.CommandQuery };
            }
            lock (host.commands)
            {
                host.LastStatus = status;
                return host.commands.Count > 0 ? host.commands.Dequeue() : new Command { Cmd = CommandStatus.CommandQuery };
            }
        }

        static CProcessHost Find(string id)
        {
            return m_AgentsList.FirstOrDefault(p => p.AgentId == id);
        }

        static void Enqueue(string id, Command command)
        {
            CProcessHost host = Find(id);
            if (host == null)
            {
                log.Debug("No agent " + id + " for: " + command);
                return;
            }
            lock (host.commands)
                host.commands.Enqueue(command);
        }

        void Unload(DateTime deadline)
        {
            int wait = Math.Max(0, (int)(deadline - DateTime.Now).TotalMilliseconds);
            if (!process.WaitForExit(wait))
            {
                log.Debug("Killing agent " + AgentId + " (PID " + process.Id + ")");
                try
                {
                    process.Kill();
                }
                catch (Exception ex)
                {
                    log.Debug("Error killing agent " + AgentId + ": " + ex.Message);
                }
            }
            lock (LockObject)
                m_AgentsList = m_AgentsList.Where(p => p != this).ToList();
        }

        static string Quote(string arg)
        {
            return "\"" + arg + "\"";
        }
    }
}
