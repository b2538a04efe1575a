/*
 * Collects a base log file and its numbered rollovers and searches them together for entries in a
 * time window. Init adds nothing when the base file is absent. FindRange asks each file's
 * LogFileMonitor for its range and gathers the results into a LogRangeGroup, which drops empty
 * ranges and orders the rest by first entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using VALRABEX.Sync.Settings;

namespace VALRABEX.Sync.Journal {
    public class LogFileSet {
        public LogFileSet(string basePath) {
            LogFileMonitors = new LogFileMonitorList();
            BasePath = basePath;
            Init();
        }

        public string BasePath { get; set; }

        public LogFileMonitorList LogFileMonitors { get; set; }

        public void Init() {
            if (File.Exists(BasePath)) {
                // Check base file first
                LogFileMonitor mon = new LogFileMonitor() {
                    Path = BasePath
                };
                LogFileMonitors.Add(mon);

                // Than if rolled log files are available
                for (int o = 1; o < 100; o++) {
                    string otherFile = BasePath + '.' + o;
                    if (File.Exists(otherFile)) {
                        mon = new LogFileMonitor() {
                            Path = otherFile
                        };
                        LogFileMonitors.Add(mon);
                    }
                }
            }

        }

        public LogRangeGroup FindRange(DateTime rangeFrom, DateTime rangeTo) {
            LogRangeGroup rangeGroup = new LogRangeGroup();
            foreach (LogFileMonitor mon in LogFileMonitors) {
                LogRange range = mon.FindRange(rangeFrom, rangeTo);
                rangeGroup.AddRange(range);
            }
            return rangeGroup;
        }

        public override string ToString() {
            return String.Format("LogFileSet Base: {0} Files count: {1}", BasePath, LogFileMonitors.Count);
        }
    }
}
