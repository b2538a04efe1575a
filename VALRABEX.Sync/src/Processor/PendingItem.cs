using VALRABEX.Sync.Settings;

namespace VALRABEX.Sync.Processor
{
    /// <summary>
    /// One unit of work for the processor: a changed item, or a whole folder when ItemId is null
    /// for a scheduled pull.
    /// </summary>
    public class PendingItem
    {
        /// <summary>
        /// ID родительского элемента EWS
        /// </summary>
        public string ParentItemId
        {
            get;
            set;
        }


        /// <summary>
        /// ID элемента EWS
        /// </summary>
        public string ItemId
        {
            get;
            set;
        }

        /// <summary>
        /// Id папки EWS
        /// </summary>
        public string FolderId { get; set; }

        /// <summary>
        /// Параметры операции импорта
        /// </summary>
        public SyncItemSetting SyncItemSetting { get; set; }

        /// <summary>
        /// Причина попадания в очередь
        /// </summary>
        public string Reason { get; set; }

        /// <summary>
        /// An empty scope is shown when no sync setting is attached, so logging never fails on it.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Reason: {0} SyncId: {1} ItemId: {2}", Reason, SyncItemSetting == null ? "" : SyncItemSetting.GetScope(), ItemId);
        }
    }
}
