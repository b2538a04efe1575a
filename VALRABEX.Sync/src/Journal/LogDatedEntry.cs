/*
 * Pairs a log entry's parsed time with its text. PureText drops the first 24 characters: the
 * 23-character timestamp and one separator.
 */
using System;
using System.Collections.Generic;

namespace VALRABEX.Sync.Journal {
    public class LogDatedEntry {
        public DateTime At { get; set; }
        public string LineText { get; set; }
        public string PureText {
            get {
                return LineText.Substring(24);
            }
        }
    }
    public class LogDatedEntryList : List<LogDatedEntry> {

    }
}
