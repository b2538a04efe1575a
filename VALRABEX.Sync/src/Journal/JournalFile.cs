/*
 * Appends synchronization journal rows to a tab-delimited file and answers queries over them.
 * WriteJournal appends one row in JOURNAL_COLUMNS order, updates a JSON count summary when journal
 * rotation is on, and raises WriteJournalEvent. GetItemsByActionAndScope counts rows per action
 * and scope: it asks the summary first, otherwise scans the file into ItemsSorted through
 * DataAvailable and stores the results back into the summary. GetJournalByScope and
 * _GetJournalEntriesByScope each open their own reader on Path, to render matching rows as text or
 * to rebuild JournalEntry objects. CompareScopes and ContainsScope decide whether a row's
 * scope-plus-direction key lies under a tree node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections.Specialized;
using System.Globalization;
using VALRABEX.Sync.Settings;

namespace VALRABEX.Sync.Journal {
    public class JournalFile {
        /// <summary>
        /// Event raised when new journal entry is written
        /// </summary>
        public event WriteJournalCallback WriteJournalEvent;


        /// <summary>
        /// Path of the journal file
        /// </summary>
        public string Path { get; set; }
        /// <summary>
        /// GlobalOptions instance (injected dependency)
        /// </summary>
        private GlobalOptions GO { get; set; }

        /// <summary>
        /// Count summary kept in a JSON file next to the journal. It is created only when
        /// RotateJournal is set, so every use is guarded by that option.
        /// </summary>
        private JournalSummary jSummary = null;

        /// <summary>
        /// Create Journal from path
        /// </summary>
        /// <param name="path"></param>
        public JournalFile(string path) {
            // Uses the shared GlobalOptions instance; the other constructor takes one explicitly.
            Init(path, GlobalOptions.SharedInstance);
        }

        /// <summary>
        /// Create TabDelimitedFile based on 
        /// settings
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private TabDelimitedFile CreateTabDelimitedFile(     
            string path
        ) {
            TabDelimitedFile t;
            // With rotation on, the writer rolls the file at 10 MiB (10 × 1024 × 1024 = 10485760
            // bytes) with the backup limits set below; otherwise a plain TabDelimitedFile is used.
            if (GO.RotateJournal) {
                t =  new RollingTabDelimitedFile(path) {
                    MaxFileSize = 10*1024*1024,
                    MaxRawBackups=1,
                    MaxFileBackups=100
                };
            } else {
                t = new TabDelimitedFile(path);
            }
            return t;
        }

        /// <summary>
        /// Create Journal from path and injected GlobalOptions
        /// </summary>
        /// <param name="path"></param>
        /// <param name="go"></param>
        public JournalFile(string path, GlobalOptions go) {
            Init(path, go);
        }

        /// <summary>
        /// Initialize options
        /// </summary>
        /// <param name="path"></param>
        /// <param name="go"></param>
        private void Init(string path, GlobalOptions go) {
            // GO must be set before CreateTabDelimitedFile runs, because that method reads
            // GO.RotateJournal.
            GO = go;
            Path = path;
            TabDelimitedFile = CreateTabDelimitedFile(path);
            if (GO.RotateJournal) {
                // The summary lives at the journal path plus ".json" (journal.txt gives
                // journal.txt.json), and its stored counts are loaded at once.
                jSummary = new JournalSummary(path + ".json");
                jSummary.Read();
            }
        }

        /// <summary>
        /// Write entry to journal
        /// </summary>
        /// <param name="scope"></param>
        /// <param name="action"></param>
        /// <param name="timestamp"></param>
        /// <param name="duration"></param>
        /// <param name="name"></param>
        /// <param name="direction"></param>
        /// <param name="frommod"></param>
        /// <param name="tomod"></param>
        /// <param name="fromid"></param>
        /// <param name="toid"></param>
        public void WriteJournal(
            string scope, 
            JournalActions action, 
            DateTime timestamp, 
            TimeSpan duration, 
            string name, 
            ExchangeSyncDirection direction, 
            string frommod, 
            string tomod, 
            string fromid, 
            string toid
        ) {
            // Fields go in the same order as JournalEntry.JOURNAL_COLUMNS, so they line up with
            // the heading AttachWrite appends. The timestamp uses yyyy-MM-dd HH:mm:ss,fff, and the
            // duration is written as total seconds in invariant culture. For example, 1.5 seconds
            // becomes "1.5", which _GetJournalEntriesByScope parses back with the invariant
            // culture.
            TabDelimitedFile.AppendLine(
                new string[] {
                scope,
                action.ToString(),
                timestamp.ToString(LogFileMonitor.dateISO8601Format),
                duration.TotalSeconds.ToString("G", CultureInfo.InvariantCulture),
                name,
                direction.ToString(),
                frommod,
                tomod,
                fromid,
                toid
                }
            );

            // The summary key is scope plus direction plus '#' plus action; RegisterAction
            // increments it under the cross-process mutex.
            if (GO.RotateJournal) {
                jSummary.RegisterAction(scope, action, direction);
            }

            // Listeners are told only after the row has been appended and the summary updated.
            if (WriteJournalEvent != null) {
                WriteJournalEvent(scope, action, timestamp, duration, name, direction, frommod, tomod, fromid, toid);
            }
        }

        /// <summary>
        /// Write entry to journal
        /// </summary>
        /// <param name="entry"></param>
        public void WriteJournal(JournalEntry entry) {
            // Copies each property into the field-based overload, so a JournalEntry is written the
            // same way as the separate arguments.
            WriteJournal(
                entry.Scope,
                entry.Action,
                entry.Timestamp,
                entry.Duration,
                entry.Name,
                entry.Direction,
                entry.Frommod,
                entry.Tomod,
                entry.Fromid,
                entry.Toid
            );
        }

        /// <summary>
        /// Open tabdelimited file for reading
        /// </summary>
        public void AttachRead() {
            TabDelimitedFile.AttachRead();
        }

        /// <summary>
        /// Open tabdelimited file for writing (adding)
        /// Add columns to file
        /// </summary>
        public void AttachWrite() {
            // Appends a heading row of JOURNAL_COLUMNS each time the file is opened for writing.
            // Readers recognize such a row by a scope value equal to "scope".
            TabDelimitedFile.AttachWrite();
            TabDelimitedFile.AppendColumns(JournalEntry.JOURNAL_COLUMNS);
        }

        /// <summary>
        /// Close journal file
        /// </summary>
        public void CloseJournal() {
            TabDelimitedFile.Close();
            // The summary's mutex is closed only when the summary exists.
            if (GO.RotateJournal && jSummary != null) {
                jSummary.Close();
            }
        }

        /// <summary>
        /// Reads tabdelimited file data from new entries
        /// </summary>
        /// <param name="rc"></param>
        public void ReadNew(ReadCallback rc) {
            // Feeds rows to rc; GetItemsByActionAndScope passes DataAvailable here to build
            // ItemsSorted.
            TabDelimitedFile.ReadNew(rc);
        }


        /// <summary>
        ///  Count items on node by action
        /// </summary>
        /// <param name="jAction"></param>
        /// <param name="nodeScope"></param>
        /// <param name="direction"></param>
        /// <param name="recursive"></param>
        /// <returns></returns>
        public int GetItemsByActionAndScope(
            JournalActions jAction,
            string nodeScope, 
            string direction, 
            bool recursive
        ) {
            // The summary is tried first. GetActionCount returns -1 when no stored key matches,
            // and that falls through to scanning the file.
            if (GO.RotateJournal) {
                // Try to get from the summary
                int ret = jSummary.GetActionCount(nodeScope, jAction, direction, recursive);
                if (ret != -1) {
                    return ret;
                }
            }

            // DataAvailable only adds to ItemsSorted and never clears it, so counts gathered here
            // persist across calls.
            TabDelimitedFile.ReadNew(new ReadCallback(DataAvailable));
            // Keys in ItemsSorted are scope followed by direction, so the node scope gets the same
            // suffix before comparing. For example, scope "a:b" with direction "E2S" gives
            // "a:bE2S".
            nodeScope += direction;
            int items = 0;
            // ItemsSorted holds a dictionary for every JournalActions value, so this lookup finds
            // one for any action.
            var dict = ItemsSorted[jAction];
            foreach (string scope in dict.Keys) {
                if (CompareScopes(nodeScope, scope, recursive)) {
                    items += dict[scope];
                    // Each matched scope's count is written back so later calls can be answered
                    // from the summary. The key gets no extra direction because the scope already
                    // ends with one.
                    if (GO.RotateJournal) {
                        // Store into the summary
                        jSummary.SetActionCount(scope, jAction, dict[scope]);
                    }
                }
            }
            return items;
        }

        /// <summary>
        /// Used as ReadCallback - create table data (multidimensional array)
        /// from tabdelimited file data
        /// </summary>
        /// <param name="fields"></param>
        public void DataAvailable(StringDictionary fields) {
            // Rows without a scope field are skipped.
            if (!fields.ContainsKey(JournalEntry.COL_SCOPE)) {
                return;
            }
            // A scope value equal to the column name marks a heading row like the ones AttachWrite
            // appends. ResetColumns is called and the row itself is not counted.
            if (fields[JournalEntry.COL_SCOPE] == JournalEntry.COL_SCOPE) {
                // new columns heading, possibly removed/private option, but not added one!
                TabDelimitedFile.ResetColumns();
                return;
            }
            // The key joins scope and direction, the form CompareScopes compares against.
            string key = fields[JournalEntry.COL_SCOPE] + fields[JournalEntry.COL_DIRECTION];
            string action = fields[JournalEntry.COL_ACTION];
            try {
                // Parsing ignores case. An action name that does not parse throws, and the catch
                // below drops the row uncounted. Each valid row adds one: three rows with scope
                // "a:b", direction E2S and action Sync leave ItemsSorted[Sync]["a:bE2S"] at 3.
                JournalActions jaction = (JournalActions)Enum.Parse(typeof(JournalActions), action, true);
                int i = 1;
                var dict = ItemsSorted[jaction];
                if (dict.ContainsKey(key)) {
                    i += dict[key];
                }
                dict[key] = i;
            } catch (Exception) { }
        }

        private Dictionary<JournalActions, Dictionary<string,int>> itemsSorted;
        /// <summary>
        /// TabDelimitedFile data read from journal file
        /// </summary>
        public Dictionary<JournalActions, Dictionary<string,int>> ItemsSorted {
            get {
                // Built lazily with an empty dictionary for each JournalActions value, so callers
                // can index by any action without checking.
                if (itemsSorted == null) {
                    itemsSorted = new Dictionary<JournalActions, Dictionary<string,int>>();
                    foreach (JournalActions action in Enum.GetValues(typeof(JournalActions))) {
                        itemsSorted[action] = new Dictionary<string, int>();
                    }
                }
                return itemsSorted;
            }
        }
        /// <summary>
        /// TabDelimitedFile instance
        /// </summary>
        public TabDelimitedFile TabDelimitedFile { get; set; }

        /// <summary>
        /// Returns all journal entries that match the nodeScope,
        /// direction and (optionally) the filter
        /// </summary>
        /// <param name="nodeScope"></param>
        /// <param name="direction"></param>
        /// <param name="recursive">if yes, we include subnodes</param>
        /// <param name="filter">matches one of journal from/to ids</param>
        /// <returns></returns>
        public string GetJournalByScope(
            string nodeScope,
            string direction,
            bool recursive,
            JournalFilter filter
        ) {
            // Same as the full overload without a template, which yields plain tab-separated
            // lines.
            return GetJournalByScope(nodeScope, direction, recursive, filter, null);
        }

        /// <summary>
        /// GetJournalByScope using journalTemplate
        /// </summary>
        /// <param name="nodeScope"></param>
        /// <param name="direction"></param>
        /// <param name="recursive"></param>
        /// <param name="filter"></param>
        /// <param name="journalTemplate"></param>
        /// <returns></returns>
        public string GetJournalByScope(
            string nodeScope,
            string direction,
            bool recursive,
            JournalFilter filter,
            string journalTemplate
        ) {
            // Appending the direction gives the same scope-plus-direction form that each row's
            // jscope has.
            nodeScope += direction;
            StringBuilder msgs = new StringBuilder();
            // A separate TabDelimitedFile is created, attached, read and closed inside this call,
            // leaving the TabDelimitedFile property untouched.
            TabDelimitedFile tdf = CreateTabDelimitedFile(Path);
            ReadCallback rc = delegate(StringDictionary fields) {
                if (!fields.ContainsKey(JournalEntry.COL_SCOPE)) {
                    return;
                }
                if (fields[JournalEntry.COL_SCOPE] == JournalEntry.COL_SCOPE) {
                    // new columns heading, possibly removed/private option, but not added one!
                    tdf.ResetColumns();
                    return;
                }
                string jscope = fields[JournalEntry.COL_SCOPE] + fields[JournalEntry.COL_DIRECTION];
                // Only rows whose key lies under nodeScope are rendered; when recursive is false,
                // the key must end with it instead.
                if (CompareScopes(nodeScope, jscope, recursive)) {
                    // availability tests, then presentation
                    bool ok = true;
                    // A row passes when there is no filter, when the filter's CrmId is empty, or
                    // when that CrmId equals the row's to id or from id.
                    if (filter != null) {
                        if (!String.IsNullOrEmpty(filter.CrmId)) {
                            // somewhere there has to be crmId
                            if (fields[JournalEntry.COL_TOID] != filter.CrmId && fields[JournalEntry.COL_FROMID] != filter.CrmId) {
                                ok = false;
                            }
                        }
                    }
                    
                    if (ok) {
                        // prepare data for presentation
                        if (!String.IsNullOrEmpty(journalTemplate)) {
                            // Backslashes are escaped before quotes; escaping them afterwards
                            // would double the backslashes just added for the quotes.
                            string itemName = fields[JournalEntry.COL_NAME].Replace("\\","\\\\").Replace("'","\\'").Replace("\"", "\\\"");
                            string itemUser = fields[JournalEntry.COL_SCOPE];
                            // Splitting into at most three parts turns "a:b:c:d" into "a", "b" and
                            // "c:d", so the user shown is "a/b". A scope with fewer than two
                            // colons is shown whole.
                            string[] sb = itemUser.Split(new char[]{':'}, 3);
                            if (sb.Length == 3) {
                                // first two scope parts joined with '/'
                                itemUser = sb[0] + '/' + sb[1];
                            }
                            // The date's space becomes 'T' and the milliseconds are cut, e.g.
                            // "2016-08-26 16:48:44,661" becomes "2016-08-26T16:48:44". The value
                            // needs at least 19 characters.
                            string timestamp = fields[JournalEntry.COL_TIMESTAMP].Replace(" ", "T").Substring(0,19);
                            // Direction decides which side fills each placeholder. For E2S,
                            // {crmId} and {module} take the to side and {mailId} the from side.
                            // For S2E, {mailId} takes the to side and the others the from side.
                            // Any other direction fills all three from the from side.
                            msgs.Append(
                                journalTemplate
                                .Replace("{timestamp}",timestamp)
                                .Replace("{action}",fields[JournalEntry.COL_ACTION])
                                .Replace("{crmId}", 
                                    fields[JournalEntry.COL_DIRECTION] == "E2S" ? fields[JournalEntry.COL_TOID] : fields[JournalEntry.COL_FROMID]
                                )
                                .Replace("{mailId}", 
                                    fields[JournalEntry.COL_DIRECTION] == "S2E" ? fields[JournalEntry.COL_TOID] : fields[JournalEntry.COL_FROMID]
                                )
                                .Replace("{module}", 
                                    fields[JournalEntry.COL_DIRECTION] == "E2S" ? fields[JournalEntry.COL_TOMOD] : fields[JournalEntry.COL_FROMMOD]
                                )
                                .Replace("{direction}", fields[JournalEntry.COL_DIRECTION])
                                .Replace("{duration}", fields[JournalEntry.COL_DURATION])
                                .Replace("{user}", itemUser)
                                .Replace("{itemName}", itemName)
                                + Environment.NewLine
                            );
                        } else {
                            // Without a template, each row becomes scope-plus-direction, action,
                            // timestamp and name, separated by tabs.
                            msgs.Append(
                                jscope + '\t' +
                                fields[JournalEntry.COL_ACTION] + '\t' +
                                fields[JournalEntry.COL_TIMESTAMP] + '\t' +
                                fields[JournalEntry.COL_NAME] +
                                Environment.NewLine
                            );
                        }
                    }
                }
            };
            // The delegate calls tdf.ResetColumns, so tdf must exist before reading starts; it is
            // closed once all rows have been read.
            tdf.AttachRead();
            tdf.ReadNew(rc);
            tdf.Close();
            return msgs.ToString();
        }

        /// <summary>
        /// for internal usage, full helper function,
        /// </summary>
        /// <param name="nodeScope"></param>
        /// <param name="direction"></param>
        /// <param name="id1"></param>
        /// <param name="id2"></param>
        /// <param name="recursive"></param>
        /// <returns></returns>
        private JournalEntryList _GetJournalEntriesByScope(
            string nodeScope,
            ExchangeSyncDirection direction,
            string id1,
            string id2,
            bool recursive
        ) {
            // Here direction is an enum and is appended by its name.
            nodeScope += direction;
            JournalEntryList res = new JournalEntryList();
            TabDelimitedFile tdf = CreateTabDelimitedFile(Path);
            ReadCallback rc = delegate(StringDictionary fields) {
                if (!fields.ContainsKey(JournalEntry.COL_SCOPE)) {
                    return;
                }
                if (fields[JournalEntry.COL_SCOPE] == JournalEntry.COL_SCOPE) {
                    // new columns heading, possibly removed/private option, but not added one!
                    tdf.ResetColumns();
                    return;
                }
                string jscope = fields[JournalEntry.COL_SCOPE] + fields[JournalEntry.COL_DIRECTION];
                if (CompareScopes(nodeScope, jscope, recursive)) {
                    string fromId = fields[JournalEntry.COL_FROMID];
                    string toId = fields[JournalEntry.COL_TOID];
                    bool ok = false;
                    // With both ids empty, every scope-matched row is kept. Otherwise a row is
                    // kept when either non-empty id equals its from id or its to id.
                    if (String.IsNullOrEmpty(id1) && String.IsNullOrEmpty(id2)) {
                        ok = true;
                    }
                    if (!String.IsNullOrEmpty(id1)) {
                        if (id1 == fromId || id1 == toId) {
                            ok = true;
                        }
                    }
                    if (!String.IsNullOrEmpty(id2)) {
                        if (id2 == fromId || id2 == toId){
                            ok = true;
                        }
                    }
                    if (!ok) {
                        return;
                    }
                    DateTime timestamp = DateTime.MinValue;
                    if (fields.ContainsKey(JournalEntry.COL_TIMESTAMP)) {
                        string l = fields[JournalEntry.COL_TIMESTAMP];
                        try {
                            // The timestamp is tried in the journal format, then in the culture's
                            // general format. If both fail, it stays DateTime.MinValue.
                            timestamp = DateTime.ParseExact(
                                l, new string[] { 
                                    JournalEntry.stringDateFormat, "G"
                                }, 
                                CultureInfo.CurrentCulture, 
                                DateTimeStyles.AssumeLocal
                            );
                        } catch (Exception) { }
                    }
                    // A missing duration column gives 15 seconds. TryParse sets durFloat to 0 when
                    // the text does not parse, so an unreadable value becomes zero, not 15.
                    string durs = "15.0";
                    double durFloat = 15;
                    if (fields.ContainsKey(JournalEntry.COL_DURATION)) {
                        durs = fields[JournalEntry.COL_DURATION];
                    }
                    double.TryParse(durs, NumberStyles.Number, CultureInfo.InvariantCulture, out durFloat);
                    TimeSpan duration = TimeSpan.FromSeconds(durFloat);
                    // A missing or unparsable direction falls back to E2S; an unparsable action
                    // below falls back to Sync.
                    ExchangeSyncDirection dir = ExchangeSyncDirection.E2S;
                    if (fields.ContainsKey(JournalEntry.COL_DIRECTION)) {
                        string l = fields[JournalEntry.COL_DIRECTION];
                        try {
                            dir = (ExchangeSyncDirection)Enum.Parse(typeof(ExchangeSyncDirection), l, true);
                        } catch (Exception) { }
                    }

                    JournalActions act = JournalActions.Sync;
                    try {
                        act = (JournalActions)Enum.Parse(typeof(JournalActions), fields[JournalEntry.COL_ACTION], true);
                    } catch (Exception) { }
                    // Scope keeps the direction suffix, so it holds the matching key rather than
                    // the raw scope column.
                    JournalEntry je = new JournalEntry() {
                        Scope = jscope,
                        Timestamp = timestamp,
                        Duration = duration,
                        Direction = dir,
                        Name = fields[JournalEntry.COL_NAME],
                        Frommod = fields[JournalEntry.COL_FROMMOD],
                        Fromid = fromId,
                        Tomod = fields[JournalEntry.COL_TOMOD],
                        Toid = toId,
                        Action = act
                    };
                    res.Add(je);
                }
            };
            tdf.AttachRead();
            tdf.ReadNew(rc);
            tdf.Close();
            return res;
        }

        /// <summary>
        /// Compare if "JournalTreeScopeChunk";"Journal" and "recursively ?"
        /// </summary>
        /// <param name="inTree"></param>
        /// <param name="inJournal"></param>
        /// <param name="recursive"></param>
        /// <returns></returns>
        static internal bool CompareScopes(string inTree, string inJournal, bool recursive) {
            bool ret = false;
            // The first two characters of the tree scope are dropped before comparing. Without
            // recursion the journal key must end with the rest, so "xxa:bE2S" matches "c:a:bE2S"
            // but not "a:b:cE2S".
            inTree = inTree.Substring(2);
            if (recursive) {
                ret = ContainsScope(inTree, inJournal);
            } else {
                if (inJournal.EndsWith(inTree)) {
                    ret = true;
                }
            }
            return ret;
        }

        /// <summary>
        /// Both end in a direction name; inJournal ends in the same one and, before it, holds the
        /// scope of inTree, so the entries of child scopes count too.
        /// </summary>
        static internal bool ContainsScope(string inTree, string inJournal) {
            // The longest direction name that the tree key ends with is taken; with no match the
            // suffix is empty. E.g. "a:bE2S" and "c:a:b:dE2S" both end in E2S, and "c:a:b:d"
            // contains "a:b", so the result is true.
            string dir = Enum.GetNames(typeof(ExchangeSyncDirection)).OrderByDescending(n => n.Length).FirstOrDefault(n => inTree.EndsWith(n)) ?? "";
            return inJournal.EndsWith(dir) && inJournal.Substring(0, inJournal.Length - dir.Length).Contains(inTree.Substring(0, inTree.Length - dir.Length));
        }
    }
}
