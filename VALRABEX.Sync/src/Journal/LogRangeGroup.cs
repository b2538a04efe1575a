/*
 * Gathers non-empty LogRanges from several files in order of their first entry. Each addition
 * updates a total entry count and the overall first and last entry times. Callers can index
 * entries across all ranges as one sequence or dump them as text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VALRABEX.Sync.Settings;

namespace VALRABEX.Sync.Journal {
    public class LogRangeGroup : List<LogRange> {
        public void AddRange(LogRange range) {
            if (!range.IsEmpty) {
                this.Add(range);
            } else {
                return;
            }
            // Sorting by RangeFrom after each addition keeps GroupFromDate at the earliest range's
            // first entry and GroupToDate at the last range's final entry.
            Sort();
            int num = 0;
            foreach (LogRange r in this) {
                num += r.Entries.Count;
            }
            EntriesCount = num;
            if (this.Count > 0) {
                GroupFromDate = this[0].Entries[0].At;
                LogRange range2 = this[this.Count-1];
                LogDatedEntry entry = range2.Entries[range2.Entries.Count-1];
                GroupToDate = entry.At;
            } else {
                GroupFromDate = DateTime.Now;
                GroupToDate = DateTime.MinValue;
            }
        }
        public int EntriesCount { get; set; }

        public DateTime GroupFromDate { get; set; }
        public DateTime GroupToDate { get; set; }

        /// <summary>
        /// Get entry at indexed position
        /// Not all ranges start with id=0
        /// </summary>
        /// <param name="ind"></param>
        /// <returns></returns>
        public LogDatedEntry LogEntryAt(int ind) {
            // E.g. with ranges of 3 and 5 entries, index 4 falls in the second range (indexes 3 to
            // 7) at position 1. Index 8 or a negative index returns null.
            int top = 0;
            foreach (LogRange range in this) {
                int next = top + range.Entries.Count;
                if (ind >= top && ind < next) {
                    return range.Entries[ind - top];
                }
                top = next;
            }
            return null;
        }

        /// <summary>
        /// Dump all data from this group
        /// </summary>
        /// <returns></returns>
        public string Dump() {
            StringBuilder sb = new StringBuilder();
            foreach (LogRange range in this) {
                range.Dump(sb);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Print all ranges within the group
        /// </summary>
        /// <returns></returns>
        public override string ToString() {
            string ret = String.Format("Range group {0} ranges, {1} entries (From: {2} to {3})\n", this.Count, EntriesCount, GroupFromDate, GroupToDate);
            foreach (LogRange range in this) {
                ret += range.ToString() + "\n";
            }
            return ret;
        }
    }
}
