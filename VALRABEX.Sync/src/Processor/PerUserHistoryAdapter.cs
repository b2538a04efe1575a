using System.Collections.Generic;
using VALRABEX.Common.Sync;
using VALRABEX.Sync.Settings;

namespace VALRABEX.Sync.Processor
{
    /// <summary>
    /// Defines a shared collection of history adapters
    /// </summary>
    public class PerUserHistoryAdapter : Dictionary<UserSyncSettings, SQLiteHistoryAdapter>
    {
		/// <summary>
		/// Synch processor
		/// </summary>
		public SyncProcessor Processor { get; set; }
        /// <summary>
        /// Gets the synch adapter instance for a particular sync path
        /// </summary>
		new public SQLiteHistoryAdapter this[UserSyncSettings index]
        {
            get {
                if (!ContainsKey(index))
                {
                    // An adapter, and so a database connection, is opened lazily the first time a
                    // user's settings are used as a key. The key is matched with UserSyncSettings
                    // equality.
                    base[index] = InitHistoryAdapter(index);
                }
                return base[index];
            }
        }

		public static SQLiteHistoryAdapter InitHistoryAdapter(UserSyncSettings index)
		{
			ExchangeSugarSyncSettings settings = index.ExchangeSugarSyncSettings;

			// local directory could be different from Desktop (for example terminal services)
			string userName = index.HistoryStorageId;
			// Each user has their own database file, named after HistoryStorageId and kept in the
			// Db folder under the data path.
			return new SQLiteHistoryAdapter(settings.ResolveDataItemPath(@"Db\" + userName + ".sqlite"));
		}

        /// <summary>
        /// Closes all adapters
        /// </summary>
        public void Finish()
        {
            // The connections are closed, but the adapters stay in the dictionary.
            foreach (SQLiteHistoryAdapter adapter in this.Values)
            {
                adapter.Finish();
            }
        }
    }
}
