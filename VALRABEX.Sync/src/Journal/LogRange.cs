/*
 * Holds the log entries that one file yielded for a time window, together with the file's monitor
 * for reporting. RangeFrom and RangeTo read the first and last entries, so entries are expected in
 * time order. An empty range reports MaxValue and MinValue.
 */
using System;
using System.Linq;
using System.Text;
using VALRABEX.Sync.Settings;

namespace VALRABEX.Sync.Journal {
    public class LogRange : IComparable {

        public LogRange() {
            Entries = new LogDatedEntryList();
        }
        public LogFileMonitor FileMonitor { get; set; }

        public bool IsEmpty {
            get {
                return Entries.Count == 0;
            }
        }
        public DateTime RangeFrom {
            get {
                DateTime ret = DateTime.MaxValue;
                if (!IsEmpty){
                    ret = Entries[0].At;
                }
                return ret;
            }
        }
        public DateTime RangeTo {
            get {
                DateTime ret = DateTime.MinValue;
                if (!IsEmpty){
                    ret = Entries[Entries.Count-1].At;
                }
                return ret;
            }
        }
        public LogDatedEntryList Entries { get; set; }

        public override string ToString() {
            return String.Format("Range: {0} Entries: {1} From: {2} To: {3}", FileMonitor.Path, Entries.Count, RangeFrom, RangeTo);
        }

        /// <summary>
        /// Ordering is by first entry time, which LogRangeGroup uses to sort. Empty ranges sort
        /// last because their RangeFrom is MaxValue, and any non-LogRange argument compares as -1.
        /// </summary>
        public int CompareTo(object obj) {
            LogRange otherRange = obj as LogRange;
            if (otherRange != null) {
                return this.RangeFrom.CompareTo(otherRange.RangeFrom);
            } else {
                return -1;
            }
        }

        /// <summary>
        /// Writes each entry without its leading timestamp, one per line.
        /// </summary>
        public void Dump(StringBuilder sb) {
            foreach (LogDatedEntry entry in Entries) {
                sb.Append(entry.PureText);
                sb.Append(Environment.NewLine);
            }
        }
    }
}
