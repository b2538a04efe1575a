/*
 * Builds a status list that pairs each configured sync item with the monitor agent running it, for
 * display in a property grid and a tree view. UpdateStatus fetches running agents from
 * MonitorHostClient and sync items from GlobalOptions, rebuilds the list with one entry per sync
 * id, then attaches each running agent's MonitorResponse by agent id or, failing that, by sync id.
 * Each entry's display properties read that attached response and fall back to the localized
 * "$statusNA" text when none is attached.
 */
using System.Collections.Generic;

using Aga.Controls.Tree;
using VALRABEX.Sync.Settings;
using VALRABEX.Sync.ClientServer;
using System.ComponentModel;

namespace VALRABEX.Sync.Processor
{
    /// <summary>
    /// One row of the monitor view; ActualStatus stays null until UpdateStatus matches a running
    /// agent to this entry.
    /// </summary>
    public class ProcessMonitorAgentStatus
    {
        [Browsable(false)]
        public string SyncId { get; set; }

        [Browsable(false)]
        public string AgentId { get; set; }

        /// <summary>
        /// Calls ExchangeSugarSyncSettings.Load with SyncId on every call, with no caching in this
        /// class.
        /// </summary>
        public ExchangeSugarSyncSettings GetSyncSettings()
        {
            return ExchangeSugarSyncSettings.Load(SyncId);
        }

        [Browsable(false)]
        public MonitorResponse ActualStatus { get; set; }

        [Browsable(false)]
        [Settings.LDisplayName("$attrActive"), Settings.LDescription("$attrActiveDescription")]
        public bool Active
        {
            get
            {
                return GetSyncSettings().Active;
            }
            set
            {
                GetSyncSettings().Active = value;
            }
        }

        [Settings.LDescription("$attrAgentStatus"), Settings.LDisplayName("$attrAgentStatusDescription")]
        public string Status
        {
            get
            {
                // Both null checks yield "$statusNA"; rasRunning gets localized text, while any
                // other state shows the raw enum name.
                if (ActualStatus == null) return Common.Locale.Loc.S("$statusNA");
                if (ActualStatus.AgentStatus == null) return Common.Locale.Loc.S("$statusNA");
                if (ActualStatus.AgentStatus.State == RunningAgentState.rasRunning) return Common.Locale.Loc.S("$statusRunning");
                return ActualStatus.AgentStatus.State.ToString();
            }
        }

        [Settings.LDescription("$attrAgentLog"), Settings.LDisplayName("$attrAgentLogDescription"), Settings.OnPremiseOnly()]
        public string Log
        {
            get
            {
                if (ActualStatus == null) return Common.Locale.Loc.S("$statusNA");
                if (ActualStatus.AgentStatus == null) return Common.Locale.Loc.S("$statusNA");
                return ActualStatus.AgentStatus.LogPath;
            }
        }

        [Settings.LDescription("$attrAgentPid"), Settings.LDisplayName("$attrAgentPidDescription"), Settings.OnPremiseOnly()]
        public string Pid
        {
            get
            {
                if (ActualStatus == null) return Common.Locale.Loc.S("$statusNA");
                if (ActualStatus.AgentStatus == null) return Common.Locale.Loc.S("$statusNA");
                return ActualStatus.AgentStatus.Pid;
            }
        }

        [Settings.LDescription("$attrAgentIteration"), Settings.LDisplayName("$attrAgentIterationDescription")]
        public string Iteration
        {
            get
            {
                if (ActualStatus == null) return Common.Locale.Loc.S("$statusNA");
                if (ActualStatus.AgentStatus == null) return Common.Locale.Loc.S("$statusNA");
                // A missing response or agent status yields "$statusNA"; otherwise the iteration
                // value is returned as text.
                return ActualStatus.AgentStatus.Iteration.ToString();
            }
        }

        [Settings.LDescription("$attrAgentRunningSince"), Settings.LDisplayName("$attrAgentRunningSinceDescription")]
        public string RunningSince
        {
            get
            {
                if (ActualStatus == null) return Common.Locale.Loc.S("$statusNA");
                if (ActualStatus.AgentStatus == null) return Common.Locale.Loc.S("$statusNA");
                // StartTime is formatted with the current culture's default DateTime format.
                return ActualStatus.AgentStatus.StartTime.ToString();
            }
        }
    }

    /// <summary>
    /// Lookups scan the list in order and return the first match or null, so with duplicate ids the
    /// earliest entry wins.
    /// </summary>
    public class ProcessMonitorAgentStatusList : List<ProcessMonitorAgentStatus>
    {
        /// <summary>
        /// Holds the response from the latest UpdateStatus call.
        /// </summary>
        private MonitorServiceResponse allAgents;

        public ProcessMonitorAgentStatus BySyncId(string id)
        {
            foreach (ProcessMonitorAgentStatus pmas in this)
            {
                if (pmas.SyncId == id) return pmas;
            }
            return null;
        }

        public ProcessMonitorAgentStatus ByAgentId(string id)
        {
            foreach (ProcessMonitorAgentStatus pmas in this)
            {
                if (pmas.AgentId == id) return pmas;
            }
            return null;
        }

        /// <summary>
        /// Must run before the list is read; it replaces all entries and drops any status attached
        /// by a previous call.
        /// </summary>
        public void UpdateStatus()
        {
            allAgents = MonitorHostClient.GetAgents();
            SyncFileInfoList sfiList = GlobalOptions.SharedInstance.GetSyncItems();
            this.Clear();
            if (sfiList != null)
            {
                foreach (SyncFileInfo sfi in sfiList)
                {
                    // Skips duplicate sync ids, so two SyncFileInfo entries with id "A" produce
                    // one list entry.
                    ProcessMonitorAgentStatus pmas = this.BySyncId(sfi.Id);
                    if (pmas == null)
                    {
                        pmas = new ProcessMonitorAgentStatus { SyncId = sfi.Id };
                        this.Add(pmas);
                    }
                }
            }

            // Matching against running agents
            foreach (MonitorResponse agent in allAgents.RunningAgents)
            {
                // Agents without a client id or without a status cannot be matched, so they add
                // nothing.
                if (string.IsNullOrEmpty(agent.ClientId)) continue;
                if (agent.AgentStatus == null) continue; // ignore agents without status
                // Entries built from sync items have no AgentId, so this lookup can only hit an
                // entry added earlier in this same loop.
                ProcessMonitorAgentStatus pmas = this.ByAgentId(agent.ClientId);
                if (pmas == null)
                {
                    // In case the agent has been restarted the AgentID's do not match.
                    // Now we try to match by sync-id
                    pmas = this.BySyncId(agent.AgentStatus.SyncId);
                    if (pmas == null)
                    {
                        // A running agent whose sync id is not among the configured items still
                        // gets its own entry.
                        pmas = new ProcessMonitorAgentStatus { SyncId = agent.AgentStatus.SyncId, AgentId= agent.ClientId };
                        this.Add(pmas);
                    }
                    else
                    {
                        // Attaches the agent's response to the configured entry, which makes its
                        // display properties show real values.
                        pmas.ActualStatus = agent;
                    }
                }
            }
        }

    }

    /// <summary>
    /// A tree node from Aga.Controls.Tree with four extra string properties that callers fill in.
    /// </summary>
    public class ProcessMonitorTreeNode: Node
    {
        public ProcessMonitorTreeNode(string text): base(text)
        {
        }

        public string New { get; set; }
        public string Merged { get; set; }
        public string Synced { get; set; }
        public string Errors { get; set; }
    }
}
