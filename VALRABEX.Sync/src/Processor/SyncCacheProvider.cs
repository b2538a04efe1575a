/*
 * Base cache provider whose virtual members all describe a disabled cache: not active, not loaded,
 * nothing cached and no cached result, with only CachePrepare returning true.
 * CachedSyncQueryResult carries the items of one query together with its time as both a string and
 * a DateTime. AddUniqueItem keeps Items free of duplicates, judged by module name and id.
 */
using VALRABEX.Common;
using VALRABEX.Common.Model;
using VALRABEX.Common.Sync;
using System;

namespace VALRABEX.Sync.Processor
{
    public class SyncCacheProvider
    {
        public virtual bool IsCacheActive()
        {
            return false;
        }

        /// <summary>
        /// Besides returning false, this clears IsCacheLoaded, and CacheLoad does the same.
        /// </summary>
        public virtual bool InitCache()
        {
            IsCacheLoaded = false;
            return false;
        }

        public virtual bool CachePrepare()
        {
            return true;
        }

        public virtual bool CacheItems(SynchAdapter crmAdapter, string itemType, DateTime updatedSince)
        {
            return false;
        }

        public virtual bool CacheLoad()
        {
            IsCacheLoaded = false;
            return false;
        }

        public virtual bool IsCacheLoaded {get;set;}

        /// <summary>
        /// Null here means no cached result is available for the type.
        /// </summary>
        public virtual CachedSyncQueryResult GetCachedItemsByType(SynchAdapter crmAdapter, ModuleInfo itemType, DateTime updatedSince)
        {
            return null;
        }
    }

    public class CachedSyncQueryResult
    {
        public CachedSyncQueryResult()
        {
            Items = new DataItemList();
        }

        public DataItemList Items { get; set; }

        public string QueryTimeStr { get; set; }

        public DateTime QueryTime { get; set; }

        /// <summary>
        /// Returns true only when no item with the same ModuleName and Id is already present; a
        /// duplicate is dropped and false is returned.
        /// </summary>
        public bool AddUniqueItem(DataItem item)
        {
            if (!Items.ContainsDataItem(item.ModuleName, item.Id))
            {
                Items.Add(item);
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
