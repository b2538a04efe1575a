/*
 * Describes one item moving through processing: its source and target data items, the sync
 * settings for it and its children, a parent link for nesting, a pull flag and its scope.
 */
using System.Collections.Generic;
using VALRABEX.Common.Model;
using VALRABEX.Sync.Settings;
using VALRABEX.Sync.Journal;
namespace VALRABEX.Sync.Processor {
    public class ProcessorItem {
        public DataItem From { get; set; }
        public DataItem To { get; set; }
        public SyncItemSetting SyncItem { get; set; }
        public SyncItemSetting ChildItem { get; set; }
        public ProcessorItem Parent { get; set; }
        public bool IsPullItem { get; set; }
        public string Scope { get; set; }
    }

    public class ProcessorItemList : List<ProcessorItem> { }
}
