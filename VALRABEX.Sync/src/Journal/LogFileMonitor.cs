using System;
using VALRABEX.Sync.Settings;
using System.Text.RegularExpressions;
using System.IO;
using System.Globalization;

namespace VALRABEX.Sync.Journal {
    public class LogFileMonitor {
        /// <summary>
        /// Matches a line that starts with a "yyyy-MM-dd HH:mm:ss,fff" stamp, marking the head of a
        /// log entry.
        /// </summary>
        public static string dateISO8601RePattern = @"^\d{4}-\d{2}-\d{2}\s\d{2}:\d{2}:\d{2},\d{3}";
        public static Regex dateISO8601Re = new Regex(dateISO8601RePattern, RegexOptions.Compiled | RegexOptions.CultureInvariant);

        public static string dateISO8601Format = "yyyy-MM-dd HH:mm:ss,fff";

        public LogFileMonitor() {
            Path = "";
            KnownModTime = DateTime.MinValue;
        }

        public string Path { get; set; }

        /// <summary>
        /// when we last checked this file?
        /// </summary>
        public DateTime KnownModTime { get; set; }

        /// <summary>
        /// Reading this property updates KnownModTime, so it returns true only once per change of
        /// the file.
        /// </summary>
        private bool IsModified {
            get {
                FileInfo fi = new FileInfo(Path);
                if (fi != null) {
                    if (fi.LastWriteTime > KnownModTime) {
                        KnownModTime = fi.LastWriteTime;
                        return true;
                    } else {
                        return false;
                    }
                } else {
                    return true;
                }
            }
        }

        /// <summary>
        /// minimum date in file
        /// </summary>
        public DateTime MinDate { get; set; }
        /// <summary>
        /// maximum date in file
        /// </summary>
        public DateTime MaxDate { get; set; }

        /// <summary>
        /// lines count in file
        /// </summary>
        public int LogFileLines { get; set; }

        /// <summary>
        /// number of entries in file
        /// </summary>
        public int LogFileEntries { get; set; }

        /// <summary>
        /// Gathers entries whose head time lies in [rangeFrom, rangeTo]; lines without a timestamp
        /// are added to the entry before them.
        /// </summary>
        public LogRange FindRange(DateTime rangeFrom, DateTime rangeTo) {
            // Format example: 2016-08-26 16:48:44,661 INFO  [VALRABEX.ON.Service.process] - Runner(1).Run (FILE) 

            LogRange ret = new LogRange();
            ret.FileMonitor = this;

            // A file last written before the range starts cannot hold entries in the range,
            // so it is skipped.
            if (File.GetLastWriteTime(Path) < rangeFrom) {
                return ret;
            }
            // For an unchanged file, MinDate and MaxDate from an earlier scan rule out files that
            // cannot overlap the range.
            if (!IsModified) {
                if (rangeFrom > MaxDate || rangeTo < MinDate) {
                    return ret;
                }
            }

            // Starting at Now and MinValue lets the first parsed time set both bounds.
            DateTime min = System.DateTime.Now;
            DateTime max = System.DateTime.MinValue;
            int lines = 0;
            string line;
            int entries = 0;
            // we'd love read log! :)
            StreamReader sr = new StreamReader(Path);
            LogDatedEntry curEntry = null;

            while ((line = sr.ReadLine()) != null) {
                bool isEntryHead = false;
                Match matchIso8601 = dateISO8601Re.Match(line);
                // we are new line with date
                if (matchIso8601.Success) {
                    try {
                        DateTime preciseDateTime = DateTime.ParseExact(
                            matchIso8601.Value, dateISO8601Format,
                            DateTimeFormatInfo.InvariantInfo, DateTimeStyles.AllowWhiteSpaces
                        );
                        isEntryHead = true;
                        if (preciseDateTime > max) {
                            max = preciseDateTime;
                        }
                        if (preciseDateTime < min) {
                            min = preciseDateTime;
                        }
                        // check if we should include entry in report :)
                        if (preciseDateTime >= rangeFrom && preciseDateTime <= rangeTo) {
                            // save old entry
                            if (curEntry != null){
                                ret.Entries.Add(curEntry);
                            }
                            // start new entry
                            curEntry = new LogDatedEntry() {
                                At = preciseDateTime,
                                LineText = line
                            };
                        } else {
                            // we have reached range end
                            if (preciseDateTime > rangeTo) {
                                // no more entries of interest
                                break;
                            }
                        }
                    } catch (Exception) { }

                    // account head
                    lines++;
                }
                if (!isEntryHead) {
                    // continue recording of entry's subsequent lines
                    if (curEntry != null){
                        curEntry.LineText += Environment.NewLine + line;
                    }
                }

                entries++;
            }
            sr.Close();
            if (curEntry != null){
                // The last entry is only added here, once its continuation lines are complete.
                ret.Entries.Add(curEntry);
            }
            MinDate = min;
            MaxDate = max;
            LogFileLines = lines;
            LogFileEntries = entries;
            return ret;
        }
    }
}
