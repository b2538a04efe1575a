/*
 * A list type grouping LogFileMonitor instances, one per log file.
 */
using System.Collections.Generic;

namespace VALRABEX.Sync.Journal {
    public class LogFileMonitorList : List<LogFileMonitor> {
    }
}
