/*
 * Models one journal row, with column-name constants whose order in JOURNAL_COLUMNS is the field
 * order JournalFile writes and reads by. An entry can also load the application log lines recorded
 * during its own run. GetLogEntries searches the log file set at a base path for the window that
 * ends at Timestamp and lasts Duration, and caches the result in LogEntries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALRABEX.Sync.Settings;

namespace VALRABEX.Sync.Journal {
    public class JournalEntry {

        /// <summary>
        /// The defaults give the entry no time and no run length; because the default Duration is
        /// negative, GetLogEntries finds nothing for an unfilled entry.
        /// </summary>
        public JournalEntry() {
            Timestamp = DateTime.MinValue;
            Duration = TimeSpan.MinValue;
        }

        public static string COL_SCOPE = "scope";
        public static string COL_ACTION = "action";
        public static string COL_TIMESTAMP = "timestamp";
        public static string COL_DURATION = "duration";
        public static string COL_NAME = "name";
        public static string COL_DIRECTION = "direction";
        public static string COL_FROMMOD = "frommod";
        public static string COL_TOMOD = "tomod";
        public static string COL_FROMID = "fromid";
        public static string COL_TOID = "toid";
        public static string[] JOURNAL_COLUMNS = new string[] { COL_SCOPE, COL_ACTION, COL_TIMESTAMP, COL_DURATION, COL_NAME, COL_DIRECTION, COL_FROMMOD, COL_TOMOD, COL_FROMID, COL_TOID };

        public string Scope { get; set; }
        public JournalActions Action { get; set; }
        public DateTime Timestamp { get; set; }
        public TimeSpan Duration { get; set; }
        public string Name { get; set; }
        public ExchangeSyncDirection Direction { get; set; }
        public string Frommod { get; set; }
        public string Tomod { get; set; }
        public string Fromid { get; set; }
        public string Toid { get; set; }

        public LogRangeGroup LogEntries { get; set; }

        public LogRangeGroup GetLogEntries(string basePath) {
            LogRangeGroup lrg = null;
            // E.g. Timestamp 10:00:15 with Duration 15 seconds searches 10:00:00 to 10:00:15. A
            // zero or negative duration sets LogEntries to null.
            if (Duration.Ticks > 0) {
                DateTime from = Timestamp - Duration;
                DateTime to = Timestamp;
                LogFileSet logFileSet = new LogFileSet(basePath);
                lrg = logFileSet.FindRange(from, to);
            }
            LogEntries = lrg;
            return LogEntries;
        }

        public static string stringDateFormat = "yyyy-MM-dd HH:mm:ss,fff";
    }

    public class JournalEntryList : List<JournalEntry> { }
}
