using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace VALRABEX.Sync.ClientServer
{
    /// <summary>
    /// What an agent reports about itself; the service keeps the last one per agent and hands it
    /// to the monitor in MonitorResponse.AgentStatus.
    /// </summary>
    [DataContract]
    public class Status
    {
        [DataMember]
        public RunningAgentState State { get; set; }

        /// <summary>The profile (sync) id the agent runs.</summary>
        [DataMember]
        public string SyncId { get; set; }

        [DataMember]
        public string LogPath { get; set; }

        [DataMember]
        public string Pid { get; set; }

        [DataMember]
        public int Iteration { get; set; }

        [DataMember]
        public DateTime StartTime { get; set; }

        /// <summary>The agent's latest notifications.</summary>
        [DataMember]
        public List<Notification> NotificationCache { get; set; }
    }
}
