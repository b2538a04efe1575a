/*
 * Batches "modified since" requests for each user and module into one call to a server-side REST
 * extension, then hands the results back to sync adapters as cached query results. The constructor
 * builds a SOAP-backed Sugar wrapper only when the extension is enabled in settings. Whether the
 * extension is available is probed lazily by connecting and calling a version method. Callers are
 * expected to run CachePrepare, then CacheItems for each adapter and item type, then CacheLoad,
 * then GetCachedItemsByType. Each step returns false or null when the extension is unavailable or
 * an earlier step left its state empty.
 */
using System;
using VALRABEX.Sync.Processor;
using VALRABEX.Common.Sync;
using log4net;
using VALRABEX.Common.Model;
using System.Reflection;
using VALRABEX.B.Sugar;
using VALRABEX.B.Sugar.Soap;
using Newtonsoft.Json;
using VALRABEX.Common;

namespace FastSync
{
	public class SugarSyncCacheProvider : SyncCacheProvider
	{
		private readonly static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		SugarWrapper sugarWrapper;
		RestWrapperV1 restWrapper;
        SugarWrapperImplSoap sugarWrapperImpl;
        
		public RQ CachedRequest;
		public RS CachedResponse;

        public SyncProcessor SyncProc { get; set; }

		public SugarWrapper SugarWrapper { get { return sugarWrapper; } }
		public RestWrapperV1 RestWrapper { get { return restWrapper; } }
		public string SessionId { get { return sugarWrapperImpl.sessionid; } }

		/// <summary>
		/// These two flags hold the result of the availability probe. When the extension is
		/// disabled, the constructor marks it resolved, so IsExtensionAvailable never reaches
		/// sugarWrapper, which stays null in that case.
		/// </summary>
		bool ExtensionAvailabilityResolved = false;
		bool ExtensionAvailable = false;

        public SugarSyncCacheProvider(SyncProcessor p)
        {
            SyncProc = p;
            
			SugarSettings sugarSettings = SyncProc.SyncSettings.CrmConnectionSettings as SugarSettings;
			if (!sugarSettings.EnableSyncExtension)
			{
				if (Verbose.VerboseSugarInfo)
					log.Debug("FastSync extension is disabled");

				ExtensionAvailabilityResolved = true;
				ExtensionAvailable = false;
				return;
			}

			log.Debug("FastSync extension is enabled");

            ToolContext toolContext = new ToolContext();
            toolContext.AddInOptions = sugarSettings;
            toolContext.CrmOptions = sugarSettings;

            sugarWrapper = new SugarWrapper();
            sugarWrapper.UserId = sugarSettings.Login;
            sugarWrapper.Init(toolContext);

            toolContext.CrmWrapper = sugarWrapper;

            sugarWrapperImpl = new SugarWrapperImplSoap();
            sugarWrapperImpl.SugarWrapper = sugarWrapper;
            sugarWrapper.Impl = sugarWrapperImpl;
            sugarWrapper.ToolContext = toolContext;

		}

		public override bool IsCacheActive()
		{
			return IsExtensionAvailable();
		}

		bool IsExtensionAvailable()
		{
			// If the connection fails, the flag stays unresolved, so the next call tries to
			// connect and probe again. Any non-empty reply to gmsync_version counts as available.
			if( !ExtensionAvailabilityResolved )
			{
					
				if(EnsureConnected())
				{
					string result = restWrapper.InvokeRestString("gmsync_version", new { });
					ExtensionAvailable = !string.IsNullOrEmpty(result);
					ExtensionAvailabilityResolved = true;
				}

			}
			return ExtensionAvailable;
		}

		/// <summary>
		/// Connects through the SOAP wrapper if needed. On success it builds a new REST wrapper
		/// pointed at the extension endpoint under the CRM address and gives it the SOAP client.
		/// </summary>
		bool EnsureConnected()
		{
			if (!sugarWrapper.IsConnected())
			{
				if( !sugarWrapper.Connect())
					return false;
			}

			SugarSettings sugarSettings = SyncProc.SyncSettings.CrmConnectionSettings as SugarSettings;

			restWrapper = new RestWrapperV1();
			// By convention fast sync REST entry is here, no other way to specify it now
			restWrapper.Url = sugarSettings.address + "custom/service/gmsync/rest.php";
			restWrapper.v1 = sugarWrapperImpl.soap;

      return true;
		}

		public override bool InitCache()
		{
			return IsExtensionAvailable();
		}

		public override bool CachePrepare()
        {
			if (!IsExtensionAvailable())
				return false;

			// A new empty request drops modules queued by earlier CacheItems calls. Clearing the
			// response stops GetCachedItemsByType from serving results from the previous load.
			CachedRequest = new RQ();
			CachedResponse = null;
			IsCacheLoaded = false;
			if (Verbose.VerboseSugarInfo)
				log.Debug("Cleaning cache");
			return true;
        }

		string GetUserLoginName(SynchAdapter crmAdapter)
		{
			// The impersonated login comes first, and the settings name is the fallback. Requests
			// are queued and responses looked up under this same login.
			string login = (crmAdapter as SugarAdapter).SugarWrapper.ImpersonateUserLogin;

			if (string.IsNullOrEmpty(login))
				login = (crmAdapter.ToolContext.CrmOptions as SugarSettings).name;
			return login;
		}

		public override bool CacheItems(SynchAdapter crmAdapter, string itemType, DateTime updatedSince)
        {
			if (!IsExtensionAvailable())
				return false;

			if (CachedRequest != null)
			{
				if (!(crmAdapter is SugarAdapter))
					return false;

				string login = GetUserLoginName(crmAdapter);

				if (Verbose.VerboseSugarInfo)
					log.Debug("Caching: " + itemType + " from: " + sugarWrapper.MakeCrmDateTime(updatedSince) + " for: " + login);

				// Requests are nested as users, then modules, keyed by login and item type.
				RQUser user = CachedRequest.users.FindOrCreateUser(login);
				RQModule mod = user.modules.FindOrCreateModule(itemType);

				// Every adapter option is copied as is. SyncDeleted then also adds deleted=1.
				foreach (string key in crmAdapter.AdapterOptions.GetAllOptionKeys())
				{
					mod.options[key] = crmAdapter.AdapterOptions[key];
				}
				if (crmAdapter.AdapterOptions.B("SyncDeleted"))
					mod.options["deleted"] = "1";

				string sugarFilter = crmAdapter.AdapterOptions["SugarItemsFilter"];

				mod.order_by = "";
				mod.filter = sugarFilter;

				// The since value is kept in CRM text form. GetCachedItemsByType later compares it
				// as a string against the time the server returns.
				mod.since = sugarWrapper.MakeCrmDateTime(updatedSince);

				return true;
			}
			return false;
		}

		public override bool CacheLoad()
		{
			IsCacheLoaded = false;
			if (!IsExtensionAvailable())
			{
				if (Verbose.VerboseSugarInfo)
					log.Debug("FastSync extension not detected");

				return false;
			}
			
			if (Verbose.VerboseSugarInfo)
				log.Debug("Loading cache.");

			// The whole batched request goes out in one call together with the SOAP session id.
			string output = restWrapper.InvokeRestString("gmsync_get_all_modified_items", new { session = sugarWrapperImpl.sessionid, data = CachedRequest });

			if (!string.IsNullOrEmpty(output))
			{
				try
				{
					// If the JSON cannot be read, the exception and raw response are logged and
					// false is returned, with IsCacheLoaded still false.
					CachedResponse = JsonConvert.DeserializeObject<RS>(output);
					IsCacheLoaded = true;
					return true;
				}
				catch (System.Exception ex)
				{
					log.Debug("Problem interpreting response from gmsync_get_all_modified_items: " + ex.Message + " response was: " + output);
				}
			}
			else
			{
				log.Debug("gmsync_get_all_modified_items failed with empty response.");
			}

			return false;
		}

		public override CachedSyncQueryResult GetCachedItemsByType(SynchAdapter crmAdapter, ModuleInfo itemType, System.DateTime updatedSince)
        {
			CachedSyncQueryResult result = null;

			if (CachedResponse != null)
			{
				string login = GetUserLoginName(crmAdapter);

				RSModule modResult = CachedResponse.GetResultForUserModule(login, itemType.name);

				if (modResult == null)
					return null;

				// A cached result only serves the exact window it was built for. For example, if
				// the cache was filled with one updatedSince and the adapter now asks with
				// another, the formatted strings differ and null is returned.
				if(modResult.updated_since_time != sugarWrapper.MakeCrmDateTime(updatedSince))
				{
					if (Verbose.VerboseSugarInfo)
						log.Debug("Ignoring cached result because cached time: " + modResult.updated_since_time + " does not match requested time from: " + sugarWrapper.MakeCrmDateTime(updatedSince));
					return result;
				}

				// A null entries list gives null. An empty list gives an empty result that still
				// carries the query time.
				if (modResult.entries != null)
				{

					result = new CachedSyncQueryResult();

					result.QueryTimeStr = modResult.query_time;
					result.QueryTime = sugarWrapper.ParseCrmDateTime(modResult.query_time);

					foreach (RSEntry entry in modResult.entries)
					{
						DateTime entryTime = sugarWrapper.ParseCrmDateTime(entry.date_modified);
						// Each entry becomes a DataItem marked dirty, with its id, name,
						// modification time and the deleted value copied unchanged.
						DataItem dItem = new DataItem(itemType, entry.id, entryTime);
						dItem.Id = entry.id;
						dItem.Name = entry.name;
						dItem["deleted"] = entry.deleted;
						dItem.Dirty = true;
						result.AddUniqueItem(dItem);
					}
				}
				return result;
			}
			return result;
        }
	} // END CLASS
} // END NAMESPACE
