/*
 * Synchronizes items between a CRM repository and Exchange through one shared processor instance.
 * IterationsInit builds that instance, and DoIterations calls IterationsStep repeatedly. Each step
 * checks Exchange pulls and CRM changes, then drains the pending item queue. Each queued item
 * resolves a template, wires a source and a destination adapter, and runs Synch. Synch reads
 * changed source items, applies conversion rules field by field, saves the destination item,
 * records the pair in history and writes journal entries. Synchronized items queue child work,
 * which ProcessSubItems runs recursively, and trigger items, which become new pending items; the
 * current item, parent item, scope and adapters live in instance properties these calls share, so
 * they depend on running one at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using VALRABEX.Common;
using VALRABEX.Common.Locale;
using VALRABEX.Common.Model;
using VALRABEX.Common.Sync;
using VALRABEX.Sync.ClientServer;
using VALRABEX.Sync.Journal;
using VALRABEX.Sync.Settings;
using log4net;
using Microsoft.Exchange.WebServices.Data;
using Newtonsoft.Json;
using ExchangeService = Microsoft.Exchange.WebServices.Data.ExchangeService;
using VALRABEX.Common.License;

namespace VALRABEX.Sync.Processor {
	public class SyncProcessor {
		private static ILog log = LogManager.GetLogger (MethodBase.GetCurrentMethod ().DeclaringType);
		public FolderMonitor Monitor;
		/// <summary>
		/// Read by the DoIterations loop; reset to false by the loop entry points and set to true
		/// by IterationsInit when the settings cannot be loaded.
		/// </summary>
		public static bool StopIterations { get; set; }
		/// <summary>
		/// Assigned by every constructor call and replaced by each IterationsInit, so the static
		/// entry points always act on the most recently built processor.
		/// </summary>
		public static SyncProcessor ProcessorInstance { get; set; }
		/// <summary>
		/// Both totals accumulate across every Synch and ProcessItem call in the process;
		/// IterationsInit does not reset them, and IterationsFinish reports them.
		/// </summary>
		public static TimeSpan TotalSynchTime = new TimeSpan (0);
		public static TimeSpan TotalProcessTime = new TimeSpan (0);
		/// <summary>
		/// Reset by IterationsInit and assigned only when the regular CRM phase of IterationsStep
		/// finishes without an exception.
		/// </summary>
		public static TimeSpan LastIterationTime{ get; set; }
		public ExchangeSugarSyncSettings SyncSettings { get; set; }
		public ExchangeSyncTemplatesInfo TemplateInfo { get; set; }
		/// <summary>
		/// Copied into ForceFull by every InitAdaptersForItem call, so a one-shot run ignores
		/// history watermarks and skip checks for every item.
		/// </summary>
		public bool Once { get; set; }
		public bool ForceFull { get; set; }
		public int Iteration { get; set; }
		public int ItemsCreated { get; set; }
		public int ItemsSynchronized { get; set; }
		/// <summary>
		/// Shared with both adapters through their Runtime["CRMCache"] entry in
		/// FinalInitBothAdapters, and consulted by Synch only for S2E reads.
		/// </summary>
		public SyncCacheProvider CrmCache { get; set; }
		public ToolContext ToolContext { 
			get {
				return CrmBackendFactory.Factory.ToolContext;
			} 
		}

		// Is called once to initialize ResMgr and GlobalOptions
		public static void GlobalInit() {
			ResMgr.ForceLocalResources = true;
			ResMgr.LocalResourceRoot = GlobalOptions.SharedInstance.TemplatesRoot;
		}
		/// <summary>
		/// Indexed by a user's sync settings; the result is passed to Synch as that user's
		/// watermark and pair store.
		/// </summary>
		public PerUserHistoryAdapter History { get; set; }
		 
		/// <summary>
		/// Set by InitAdaptersForItem and by ProcessPendingQueue; OnItemSynchronized reads its
		/// ChildItems and TriggerItems, so it must name the item whose sync is running.
		/// </summary>
		private SyncItemSetting CurrentItem{ get; set; }

		public RepositoryInfo CrmRepository {
			get {
				return RepositoryInfo.knownRepositories [CrmBackendFactory.Factory.Id];
			}
		}

		public RepositoryInfo ExchangeRepository {
			get {
				return RepositoryInfo.knownRepositories ["Exchange"];
			}
		}

		/// <summary>
		/// FromAdapter, ToAdapter and both repository properties are reassigned by
		/// FinalInitBothAdapters for every item and child item processed.
		/// </summary>
		public SynchAdapter FromAdapter { get; set; }
		public SynchAdapter ToAdapter { get; set; }

		public RepositoryInfo FromRepository { get; set; }

		public RepositoryInfo ToRepository { get; set; }

		public ExchangeSyncTemplate CurrentTemplate { get; set; }

		/// <summary>
		/// Rebuilt empty by each InitAdapters call and filled by the factory's init calls, keyed by
		/// the adapter ids that templates name.
		/// </summary>
		public Dictionary<string,SynchAdapter> Adapters { get; set; }
		public PendingItemQueue PendingItemQueue { get; set; }
		/// <summary>
		/// Collects child work queued by OnItemSynchronized; ProcessItem replaces it for each
		/// top-level item, and ProcessSubItems swaps in a fresh list per child setting.
		/// </summary>
		public ProcessorItemList SubItemQueue { get; set; }

		public event SynchAdapter.StatusEvent _OnStatus;

		JournalFile _journal = null;
		/// <summary>
		/// Created on first access under the settings' data path and attached for writing; Finish
		/// closes it, and the Office365 setup in IterationsInit hooks its write event.
		/// </summary>
		public JournalFile Journal { 
			get { 
				if (_journal == null) {
					_journal = new JournalFile (SyncSettings.ResolveDataItemPath ("journal.txt"));
					_journal.AttachWrite ();
				}
				return _journal;
			} 
		}
		JournalFile _errorJournal = null;
		/// <summary>
		/// Receives Error and Skip entries from Synch, kept apart from the normal journal and
		/// created lazily in the same way.
		/// </summary>
		public JournalFile ErrorJournal { 
			get { 
				if (_errorJournal == null) {
					_errorJournal = new JournalFile (SyncSettings.ResolveDataItemPath ("journal.errors.txt"));
					_errorJournal.AttachWrite ();
				}
				return _errorJournal;
			} 
		}

		/// <summary>
		/// Registers the new object as ProcessorInstance, so building a processor also redirects
		/// every static entry point to it.
		/// </summary>
		public SyncProcessor() {
			ItemsCreated = 0;
			ItemsSynchronized = 0;
			History = new PerUserHistoryAdapter{ Processor = this};
			SubItemQueue = new ProcessorItemList ();
			PendingItemQueue = new PendingItemQueue();
			Monitor = new FolderMonitor(){ Processor = this};
            CrmCache = new SyncCacheProvider();
			SyncProcessor.ProcessorInstance = this;
		}

		/// <summary>
		/// Text beginning with "$" is passed through Loc.S first. With no subscriber the result is
		/// true, otherwise the subscriber's answer; every caller in this class ignores the returned
		/// value.
		/// </summary>
		public bool OnStatus(string txt) {
			if(txt.StartsWith("$")) txt = Loc.S(txt);
			if (GlobalOptions.VerboseSynchronizer) {
				log.Debug (txt);
			}
			bool rc = true;
			if (_OnStatus != null) {
				rc = _OnStatus (txt);

			}
			return rc;
		}

		/// <summary>
		/// Applies options in a fixed order: clear, relative date presets, defaults, then the
		/// item's resolved values. An item value for the same key is therefore set last.
		/// </summary>
		public void SetOptions(SynchAdapter adapter, SyncItemSetting itemSettings, Dictionary<string,string> defaultOptions) {
			adapter.AdapterOptions.Clear ();
			SetTimeOptions (adapter);
			foreach (string s in defaultOptions.Keys) {
				CrmBackendFactory.Factory.SetAdapterOption (adapter, s, defaultOptions [s]);
			}
			foreach (SyncItemOptionValue v in itemSettings.GetResolvedOptionValues()) {
				CrmBackendFactory.Factory.SetAdapterOption (adapter, v.Id, v.Value);
			}
		}

		/// <summary>
		/// Skipped entirely when no CrmWrapper exists, leaving the date keys absent. SetOptions
		/// clears the options first, so these keys are added fresh. Each one is the current time
		/// shifted and formatted by MakeCrmDate; for example LastWeek is now minus seven days.
		/// </summary>
		private void SetTimeOptions(SynchAdapter adapter) {
            if(this.ToolContext.CrmWrapper != null) { 
			    adapter.AdapterOptions.Add ("LastYear", ToolContext.CrmWrapper.MakeCrmDate (DateTime.Now.AddYears (-1)));
			    adapter.AdapterOptions.Add ("LastMonth", ToolContext.CrmWrapper.MakeCrmDate (DateTime.Now.AddMonths (-1)));
			    adapter.AdapterOptions.Add ("LastWeek", ToolContext.CrmWrapper.MakeCrmDate (DateTime.Now.AddDays (-7)));
			    adapter.AdapterOptions.Add ("Yesterday", ToolContext.CrmWrapper.MakeCrmDate (DateTime.Now.AddDays (-1)));
			    adapter.AdapterOptions.Add ("Today", ToolContext.CrmWrapper.MakeCrmDate (DateTime.Now));
			    adapter.AdapterOptions.Add ("Tomorrow", ToolContext.CrmWrapper.MakeCrmDate (DateTime.Now.AddDays (1)));
			    adapter.AdapterOptions.Add ("NextWeek", ToolContext.CrmWrapper.MakeCrmDate (DateTime.Now.AddDays (7)));
			    adapter.AdapterOptions.Add ("NextMonth", ToolContext.CrmWrapper.MakeCrmDate (DateTime.Now.AddMonths (1)));
			    adapter.AdapterOptions.Add ("NextYear", ToolContext.CrmWrapper.MakeCrmDate (DateTime.Now.AddYears (1)));
            }
		}

		/// <summary>
		/// Looks up both adapters in Adapters, which the factory init calls must already have
		/// filled, then publishes them and their options to SyncUtils static fields so that
		/// conversion rules can reach them.
		/// </summary>
		public virtual bool FinalInitBothAdapters(SyncItemSetting item, ExchangeSyncTemplate template) {
			SyncUtils.ToolContext = this.ToolContext;
			FromAdapter = Adapters [template.FromAdapter];
			SyncUtils.SrcAdapter = FromAdapter;
			FromRepository = RepositoryInfo.knownRepositories [template.FromAdapter];
			SyncUtils.SrcOptions = FromAdapter.AdapterOptions;

			ToAdapter = Adapters [template.ToAdapter];
			SyncUtils.DstAdapter = ToAdapter;
			ToRepository = RepositoryInfo.knownRepositories [template.ToAdapter];
			SyncUtils.DstOptions = ToAdapter.AdapterOptions;

			FromAdapter.Runtime["CRMCache"] = this.CrmCache;
			ToAdapter.Runtime["CRMCache"] = this.CrmCache;
			return true;
		}

		/// <summary>
		/// The &amp;&amp; chain short-circuits, so the Exchange adapter is not initialized when CRM
		/// init fails, and FinalInitBothAdapters runs only when both succeed. The -= before +=
		/// keeps exactly one handler subscribed when an adapter instance is reused across items.
		/// </summary>
		public virtual bool InitAdapters (SyncItemSetting item, ExchangeSyncTemplate template) {
			Adapters = new Dictionary<string, SynchAdapter> ();
			bool rc = CrmBackendFactory.Factory.ProcessorInitCrmAdapter(this, item, template) 
				&& CrmBackendFactory.Factory.ProcessorInitExchangeAdapter(this,item, template) 
				&& FinalInitBothAdapters(item, template);
			if (rc) {
				FromAdapter.OnRelateItemSucceeded-= OnRelateItemSucceeded;
				FromAdapter.OnRelateItemSucceeded += OnRelateItemSucceeded;
				ToAdapter.OnRelateItemSucceeded -= OnRelateItemSucceeded;
				ToAdapter.OnRelateItemSucceeded += OnRelateItemSucceeded;
			}
			return rc;
		}

		/// <summary>
		/// Writes a Relate entry whose scope joins both module names; for example scope "S"
		/// relating Contacts to Accounts gives "S/RelateItemsContactsAccounts". Errors are only
		/// logged, so journaling never interrupts the relation.
		/// </summary>
		void OnRelateItemSucceeded (string relationId, DataItem fromItem, DataItem toItem) {
			try {
				ToAdapter.SetDataItemName (fromItem);
				// Falls back to ModuleName when the destination item carries no Module object.
				string moduleNameTo = toItem.Module != null ? toItem.Module.name : toItem.ModuleName;
				string scope = this.SyncScope + "/RelateItems" + fromItem.Module.name + moduleNameTo;
				this.Journal.WriteJournal (scope, JournalActions.Relate, DateTime.Now, TimeSpan.Zero, 
					fromItem.Name + "/" + toItem.Name, 
					SyncDirection, 
					fromItem.Module.name, 
					moduleNameTo, 
					fromItem.Id, 
					toItem.Id);
			} catch (Exception exc) {
				log.Debug (exc);
			}
		}

		/// <summary>
		/// Duration runs from synchItemUpdateStart to now; SyncForId supplies the id of the source
		/// item whose sync produced the new item.
		/// </summary>
		public void OnNewItemCreated(string moduleName, DataItem di, DateTime synchItemUpdateStart) {
			try {
				ToAdapter.SetDataItemName (di);
				string scope = this.SyncScope + "/AutoCreate" + moduleName;
				this.Journal.WriteJournal (scope, JournalActions.AutoCreate, synchItemUpdateStart, DateTime.Now-synchItemUpdateStart , di.Name ?? "",
					SyncDirection, 
					moduleName, 
					moduleName,
					SyncForId, 
					di.Id);
			} catch (Exception exc) {
				log.Debug (exc);
			}
		}

		/// <summary>
		/// Mirrors OnNewItemCreated but writes a Delete entry under the "/Delete" scope suffix.
		/// </summary>
		public void OnItemDeleted(string moduleName, DataItem di, DateTime synchItemUpdateStart) {
			try {
				ToAdapter.SetDataItemName (di);
				string scope = this.SyncScope + "/Delete" + moduleName;
				this.Journal.WriteJournal (scope, JournalActions.Delete, synchItemUpdateStart, DateTime.Now-synchItemUpdateStart , di.Name ?? "",
					SyncDirection, 
					moduleName, 
					moduleName,
					SyncForId, 
					di.Id);
			} catch (Exception exc) {
				log.Debug (exc);
			}
		}

		/// <summary>
		/// Besides resolving the template, it sets CurrentItem and ForceFull as side effects. It
		/// returns null when adapter setup fails, and callers treat null as "skip this item".
		/// </summary>
		private ExchangeSyncTemplate InitAdaptersForItem(SyncItemSetting item) {
			this.CurrentItem = item;
			ForceFull = Once;
			ExchangeSyncTemplate template = TemplateInfo.FindTemplate (item.TemplateId);
			OnStatus ("Template :" + item.TemplateId);
			if (!InitAdapters (item, template))
				return null;
			return template;
		}

		/// <summary>
		/// Prefetches source items into the CRM cache. It returns false for forced full runs, for
		/// an inactive cache, or when adapters fail. The key scope::templateId matches the
		/// watermark key Synch builds for top-level items, so both read the same history watermark.
		/// </summary>
		public bool CacheItem(SyncItemSetting item) {
			if (ForceFull)
				return false;

			// Don't cache if cache is not enabled
			if (!CrmCache.IsCacheActive ()) {
				return false;
			}

			ExchangeSyncTemplate template = InitAdaptersForItem (item);
			if (template == null)
				return false;
			string templateId =  template.Id;
			string scope = item.GetScope();
			string action = scope + "::" + templateId;

			DateTime updateSince = this.History [item.UserSyncSettings].GetLastUpdate (action, item.SyncBeginTime.ToUniversalTime());

			return CrmCache.CacheItems (this.FromAdapter, template.FromModule, updateSince);
		}

		public void ProcessPendingQueue(int maxIter) {
			ProcessPendingQueue (maxIter, false);
		}

		/// <summary>
		/// When cached is true, every queued item is prepared for caching first, then CacheLoad
		/// runs once. maxIter is decremented after each item and stops only at exactly zero.
		/// Passing -1 gives -2, -3 and so on, so the queue drains completely, including items
		/// enqueued during processing; passing 3 stops after three items.
		/// </summary>
		public void ProcessPendingQueue(int maxIter, bool cached) {
            if(cached) {
                // Prepare cache for each item
				foreach (PendingItem pi in PendingItemQueue) {
					CacheItem (pi.SyncItemSetting);
				}
                CrmCache.CacheLoad();
            }
			while (this.PendingItemQueue.Count > 0) {
				PendingItem pip = PendingItemQueue.Dequeue ();

				// Check if it is childItem's ParentItemId
				if (!string.IsNullOrEmpty (pip.ParentItemId)) {
					CurrentItem = pip.SyncItemSetting;
					ExchangeSyncTemplate template = CurrentItem.GetTemplate();

					// The source stub carries only an id and no module; the parent stub is typed
					// with the CRM module named as the template's FromModule.
					DataItem from = new DataItem(null,pip.ItemId, DateTime.MinValue);
					DataItem to = new DataItem (CrmRepository[template.FromModule], pip.ParentItemId, DateTime.MinValue);

					foreach (SyncItemSetting childCurrent in CurrentItem.ChildItems) {
						ProcessorItem processorItem = new ProcessorItem () {
							From = from,
							To = to,
							SyncItem = CurrentItem,
							ChildItem = childCurrent,
							Scope = CurrentItem.GetScope(),
							IsPullItem = true,
							Parent = null
						};
						this.SubItemQueue.Add (processorItem);
					}

					ProcessSubItems (CurrentItem);
				} else {
					ProcessItem (pip.SyncItemSetting, pip.ItemId);
				}
				maxIter--; if (maxIter == 0) break;
			}

		}

		/// <summary>
		/// Returns false only when adapter setup fails; the result of Synch is not checked.
		/// SubItemQueue is reset so children of an earlier item are not reprocessed, and ParentItem
		/// is cleared so top-level results are not related to a stale parent.
		/// </summary>
		public bool ProcessItem(SyncItemSetting item, string src_id) {
		
			DateTime tm_begin = DateTime.Now;

			SubItemQueue = new ProcessorItemList ();

			ExchangeSyncTemplate template = InitAdaptersForItem(item);
			if (template == null)
				return false;
			OnStatus (Loc.S("$statusNowProcessing") + item.Name);
			this.ParentItem = null;
			// An empty src_id makes Synch read every changed item of the module; a non-empty one
			// restricts it to that single item.
			Synch (History[item.UserSyncSettings], template.SyncDirection, template.FromModule, template.ToModule, template.Id, item.GetScope(), src_id, item.SyncBeginTime.ToUniversalTime());

			ProcessSubItems (item);

			OnStatus (Loc.S("$statusProcessingComplete") + item.Name);
			TotalProcessTime += DateTime.Now - tm_begin;
			return true;
		}
			
		private ProcessorItem ParentItem { get; set; }

		/// <summary>
		/// Takes a snapshot of the work queued by the parent's sync. For each child setting a fresh
		/// SubItemQueue collects grandchildren produced while that child syncs, and the recursive
		/// call then handles exactly those. A failed template lookup aborts all remaining children
		/// of this parent.
		/// </summary>
		private void ProcessSubItems(SyncItemSetting parent) {
			if (SubItemQueue.Count == 0)
				return;
			ProcessorItemList temp = SubItemQueue;
			foreach (SyncItemSetting childCurrent in parent.ChildItems) {
				OnStatus (Loc.S("$statusNowProcessing") + childCurrent.Name);
				SubItemQueue = new ProcessorItemList ();
				foreach (ProcessorItem processorItem in temp) {
					if (processorItem.ChildItem.Equals (childCurrent)) {
						this.ParentItem = processorItem;
						// Pushed results of an S2E parent that writes Exchange Folders, with an
						// S2E child, are not synced now. A folder monitor is registered for the
						// new folder and linked to the parent's CRM id, so the child's content is
						// pulled in a later iteration.
						if (!processorItem.IsPullItem && 
							parent.SyncDirection == ExchangeSyncDirection.S2E &&
							parent.GetTemplate().ToModule == "Folders" &&
							childCurrent.SyncDirection == ExchangeSyncDirection.S2E
						) {
							string parentExchangeId = processorItem.To.Id;
							string childScope = childCurrent.GetScope ();
							string exchangeUser = childCurrent.UserSyncSettings.ExchangeUserId;

							Monitor.GetUserMonitor (parent.UserSyncSettings).RegisterFolderMonitor (parent, parentExchangeId, ParentItem.From.Id);
							log.Debug ("Registered pull for "+exchangeUser+" to process by: " + childScope +" in folder: "+parentExchangeId);
						
						} else {
							ExchangeSyncTemplate template = InitAdaptersForItem(childCurrent);
							if (template == null)
								return;
							// Nesting the template id under the parent's scope gives each child
							// level its own watermark and history pairs; parent scope "A" and
							// template "B" give "A/B".
							string childScope = processorItem.Scope + "/" + childCurrent.TemplateId;

							// Passing the parent's source id as forId makes Synch take its
							// single-item read path and leave the watermark unchanged.
							Synch (History[childCurrent.UserSyncSettings],template.SyncDirection, template.FromModule, template.ToModule, template.Id, childScope, processorItem.From.Id, childCurrent.SyncBeginTime.ToUniversalTime());

						}
					}
				}
				ProcessSubItems (childCurrent);
			}	
		}

		/// <summary>
		/// These properties hold the context of the running Synch call and are read by the journal
		/// callbacks while it runs.
		/// </summary>
		public ExchangeSyncDirection SyncDirection { get; set; }
		public String SyncModuleFor { get; set; }
		public String SyncModuleTo { get; set; }
		public String SyncAction { get; set; }
		public String SyncScope { get; set; }
		public String SyncForId { get; set; }

		/// <summary>
		/// Yields null, which each destination field receives as its binCacheFolder.
		/// </summary>
		private string GetBinaryCacheFolder() {
			return null;
		}

		/// <summary>
		/// Returns false when no conversion rules match or the source read fails, leaving the
		/// watermark unchanged. Otherwise it returns true, even when single items failed; those
		/// failures go to the error journal and notifications.
		/// </summary>
		public bool Synch(SQLiteHistoryAdapter History, ExchangeSyncDirection syncDirection, string moduleFor, string moduleTo, string action, string scope, string forId, DateTime updatedSince) {
			SyncDirection = syncDirection;
			SyncModuleFor = moduleFor;
			SyncModuleTo = moduleTo;
			SyncAction = action;
			SyncScope = scope;
			// On Office365, email syncs record the item id so WriteJournalHandler can tell the
			// main item's entries from its related items.
			if (GlobalOptions.SharedInstance.Office365 && moduleFor == "Emails") {
				SyncItemId = forId;
			}
			DateTime timeStart = DateTime.Now;
			// repoId joins the repository names, for example "A" and "B" give "A2B". The watermark
			// key is scope::action.
			string repoId = this.FromAdapter.RepositoryName + "2" + this.ToAdapter.RepositoryName;
			string watermarkKey = scope + "::" + action;

			OnStatus ("Synchronizing " + moduleFor + " from " + FromAdapter.RepositoryName + " to " + moduleTo + " " + ToAdapter.RepositoryName);

			ModuleInfo leftModule = FromRepository[moduleFor];
			ModuleInfo rightModule = ToRepository[moduleTo];

			// Rules are found by source module, destination module, repoId and action together; a
			// missing combination aborts the whole call.
			ConversionInfo ci = ConversionInfo.Init (ToolContext);	
			ConversionRules rules = ci [moduleFor, moduleTo, repoId, action];
			if (rules == null) {
				OnStatus (String.Format("ERROR: Cannot find ConversionRules with ForModule={0} ToModule={1} Description={2} Action={3}",moduleFor,moduleTo,repoId,action));
				return false;
			}
			DateTime lastUpdate = updatedSince;
			// Captured before any reading and moved back by LookBackInterval milliseconds, so
			// changes made during this run are caught next time. With 60000, a run starting at
			// time T stores T minus one minute as its watermark.
			DateTime updatedTime = DateTime.Now.AddMilliseconds (-GlobalOptions.SharedInstance.LookBackInterval);
			ArrayList items = null;
			try {
				if (string.IsNullOrEmpty (forId)) {
					try {
						// A failed watermark read is only logged, and reading falls back to
						// updatedSince, the item's configured sync begin time.
						if (!ForceFull) {
							lastUpdate = History.GetLastUpdate (watermarkKey, updatedSince);
						} else {
							log.Debug ("Fullsync ON");
						}
					} catch (Exception exc) {
						log.Error("Error reading last update time", exc);
					}

					// Only S2E reads use the cache. A hit also replaces updatedTime with the
					// cache's query time. An active but unloaded cache throws into the outer
					// catch, so the call returns false and the watermark stays put.
					if (syncDirection == ExchangeSyncDirection.S2E && CrmCache.IsCacheActive()) {
						if (CrmCache.IsCacheLoaded) {
							CachedSyncQueryResult cachedSyncQueryResult = CrmCache.GetCachedItemsByType (this.FromAdapter, leftModule, lastUpdate);
							if (cachedSyncQueryResult != null) {
								updatedTime = cachedSyncQueryResult.QueryTime;
								items = new ArrayList (cachedSyncQueryResult.Items);
							}
						} else {
							throw new Exception ("FastSync cache is enabled, but cache is not loaded (network error?). Skipping iteration.");
						}
					}
					//otherwise load using common api
					if(items == null)
						items = FromAdapter.GetItemsByType (moduleFor, "", lastUpdate, false);
				} else {
					// A single-id request yields a list of zero or one item; a missing source item
					// simply means nothing to do.
					items = new ArrayList ();
					log.Debug ("%%% Get item by ID: " + forId);
					DataItem a = FromAdapter.GetItemById (moduleFor, forId);
					if (a != null)
						items.Add (a);
				}
			} catch (Exception exc) {
				// Source read failure: journal and notify, then return false before the watermark
				// is written, so the next run retries the same window.
				log.Debug ("Failed to read left side: ", exc);
				this.ErrorJournal.WriteJournal(scope, JournalActions.Error, DateTime.Now, DateTime.Now-DateTime.Now , "", 
					syncDirection, 
					moduleFor, 
					moduleTo,
					forId, 
					exc.Message);
				Client.NService.RegisterEvent (NotificationType.SyncError, scope+syncDirection+";Failed to read left side;"+exc.Message);				
				return false;
			}
			if (items.Count > 0) {
				OnStatus ("Updating " + ToAdapter.RepositoryName);
				log.Debug (FromAdapter.RepositoryName+ ": changes detected. LastUpdate: " + GlobalOptions.MakeIsoDateTime(lastUpdate.ToLocalTime()));
			} else {
				OnStatus ("Nothing to update in " + ToAdapter.RepositoryName);
			}
			int counter = 0;
			DataItem leftItem = null;
			int changed = 0;
			int added = 0;
			// Each element is a source item; the loop variable's name does not change that. Items
			// without an id are ignored before any counting.
			foreach (DataItem right in items) {
				if (string.IsNullOrEmpty (right.Id)) {
					log.Debug("Source item has no ID. Ignoring it.");
					continue;
				}
				JournalActions journalAction = JournalActions.Unknown;
				DateTime start = DateTime.Now;
				leftItem = right;
				counter++;
				DataItem mItem = null;
				try {
					DateTime leftItemLastUpdate = DateTime.MinValue;
					DateTime rightItemLastUpdate = DateTime.MinValue;
					// History returns the paired destination id and fills both sides' last-synced
					// modification times through the ref arguments.
					string itemRelId = History.FindPairTyped (leftItem.Id, moduleFor, scope, moduleTo, ref leftItemLastUpdate, ref rightItemLastUpdate);
					if (itemRelId != null && itemRelId.Length > 0) {
						mItem = ToAdapter.GetItemById (moduleTo, itemRelId);
						// Skips only when not forced, the destination still loads, and the source
						// has not changed since the pair was recorded. A pair stored at 10:00 with
						// a source LMT of 10:00 is skipped; a source LMT of 10:05 is updated.
						if (!ForceFull && mItem != null && leftItem.LastModificationTime <= leftItemLastUpdate) {
							// Item is synchronized, no changes to source since last sync
							// so we'll skip it from synch
							log.Debug (FromAdapter.RepositoryName+" item didn't change since last update. Skipping (LastUpdate >= LMT, "+GlobalOptions.MakeIsoDateTime(leftItemLastUpdate)+" > " + GlobalOptions.MakeIsoDateTime(leftItem.LastModificationTime)+")");
							continue;
						} else {
							log.Debug (FromAdapter.RepositoryName+" item has been modified since last update. Updating (LastUpdate < LMT, "+GlobalOptions.MakeIsoDateTime(leftItemLastUpdate)+" < " + GlobalOptions.MakeIsoDateTime(leftItem.LastModificationTime)+")");
						}
						// With SyncDeleted on, a missing or deleted destination is not recreated
						// when this item is listed as a created item in history.
						if (mItem == null || ToAdapter.IsItemDeleted (mItem)) {
							log.Debug ("Cannot load item from history (probably deleted?)");
							if (ToAdapter.AdapterOptions.B ("SyncDeleted") && 
								!string.IsNullOrEmpty(History.FindCreatedItem (leftItem.Id, leftItem.Module.name))
							) {
								log.Debug ("Earlier source removed; SyncDeleted=y; Skipping.");
								continue;
							}
						}
						journalAction = JournalActions.Sync;
					}

					OnStatus ("Synchronizing " + counter + " of " + items.Count);

					// No destination found means a new item in the destination module with no id
					// yet; the id appears only after SaveItem.
					if (mItem == null) {
						mItem = new DataItem (rightModule, null, DateTime.Now);
						added++;
						log.Debug ("+++");
						ItemsCreated++;
						journalAction = JournalActions.New;
					} else {
						changed++;
						log.Debug ("***");
						ItemsSynchronized ++;
					}

					if (FromAdapter.IsItemDeleted (leftItem) && mItem != null) {
						// We have to mark item as "DontSave" in order to cancel save
						mItem.DontSave = true;
						// Exchange sets dirty on item to true when deleted so we need to set it to false in order to avoid cyclical "GetUpdatedItem" call in adapter
						leftItem.Dirty = false;

						// The destination is deleted only when SyncDeleted is on and history lists
						// it as created by the sync; any other deleted source just leaves DontSave
						// set.
						if (ToAdapter.AdapterOptions.B ("SyncDeleted") && !string.IsNullOrEmpty(mItem.Id) && !string.IsNullOrEmpty(History.FindCreatedItem(mItem.Id, mItem.Module.name))) {
							journalAction = JournalActions.Delete;
							// The Delete entry names this source item.
							this.SyncForId = leftItem.Id;
							SyncUtils.Log ("Removing item");
							SyncUtils.DeleteItem (SyncUtils.DstAdapter, mItem);
						}
					}
					// This can happen if item is deleted -> GetUpdatedItem will return null and items are not synchronized and still dirty, causing infinite loop
					if (leftItem.Dirty) {
						leftItem = FromAdapter.GetItemById (moduleFor, leftItem.Id);
						if (leftItem == null)
							continue;
					}
					mItem.Adapter = ToAdapter; 
					// Rules and adapters receive the history through the item so that lookups by
					// id can resolve during conversion.
					mItem ["_History"] = History; // Need for selects
					leftItem.Adapter = FromAdapter; 
					leftItem ["_History"] = History;
					// For child syncs the parent's destination item is exposed to the rules as
					// _ParentItem.
					if (ParentItem != null)
						mItem ["_ParentItem"] = ParentItem.To;

					log.Debug("@@@ " + watermarkKey);
					this.SyncForId = leftItem.Id;
					// Captured before the rules run; a destination that gains an id without having
					// been saved shows that a rule linked it to an existing item, which is
					// journaled as Merge.
					string newItemId = mItem.Id;
					// The first pass applies fields that do not need the destination id. A failing
					// field with stopOnError cancels the save and stops the pass; other failures
					// are journaled as Skip and the pass continues.
					foreach (DestinationField field in rules.forFields) {
						field.binCacheFolder = GetBinaryCacheFolder ();
						if (mItem.DontSave)
							break;
						if (field.requiresId)
							continue;
						bool success = field.rule.Apply (field, mItem, leftItem);
						if (!success) {
							OnStatus(field.rule.LastError);
							this.ErrorJournal.WriteJournal(scope, field.stopOnError ? JournalActions.Error : JournalActions.Skip, start, DateTime.Now - start, (leftItem != null ? leftItem.Name : "n/a") ?? "", syncDirection, moduleFor, moduleTo, leftItem != null ? leftItem.Id : "n/a", field.name+":"+field.rule.LastError);
							if (field.stopOnError) {
								mItem.DontSave = true;
								log.Debug ("Ignoring item due to stopOnError=true");
								break;
							}
						}
					}

					if (string.IsNullOrEmpty (newItemId) && !string.IsNullOrEmpty (mItem.Id)) {
						// Merge means that item was "new", but had to be linked to existing item by TargetId rule, so, new item was not created
						journalAction = JournalActions.Merge;
					}
					// The source is marked archived only when the destination will be kept.
					if (!mItem.DontSave) {
						FromAdapter.MarkItemArchived (leftItem);
					}
					ToAdapter.SaveItem (mItem);
					// Fields that require the target item ID are applied after save, to update external IDs (like attachments)
					foreach (DestinationField field in rules.forFields) {
						field.binCacheFolder = GetBinaryCacheFolder ();
						if (mItem.DontSave)
							break;
						// The second pass runs after SaveItem, so the destination id exists;
						// failures here are journaled as Skip and never stop the item.
						if (!field.requiresId)
							continue;

						bool success = false;
						success = field.rule.Apply (field, mItem, leftItem);
						if (!success) {
							OnStatus(field.rule.LastError);
							this.ErrorJournal.WriteJournal(scope, JournalActions.Skip, start, DateTime.Now - start, (leftItem != null ? leftItem.Name : "n/a") ?? "", syncDirection, moduleFor, moduleTo, leftItem != null ? leftItem.Id : "n/a", field.name+":"+field.rule.LastError);
						}
					}
					if (!mItem.DontSave) {
						// Register pair too
						if (!string.IsNullOrEmpty (leftItem.Id) && !string.IsNullOrEmpty (mItem.Id)) {
							// The stored modification times become the history values the skip
							// test compares against on the next run.
							History.RegisterPair (leftItem.Id, moduleFor, leftItem.LastModificationTime, scope, mItem.Id, moduleTo, mItem.LastModificationTime);
						}

						log.Debug ("Item action: " + journalAction + " :"+leftItem.Id+"/"+mItem.Id);
						log.Debug (GlobalOptions.MakeIsoDateTime(leftItem.LastModificationTime) +"/"+ GlobalOptions.MakeIsoDateTime(mItem.LastModificationTime));
						if (journalAction == JournalActions.New) {
							// Only newly created items are listed as created; that listing is what
							// FindCreatedItem consults when SyncDeleted decides about deletion.
							History.RegisterCreatedItem (mItem.Id, moduleTo, mItem.LastModificationTime, scope, syncDirection, mItem.Name);
						}
						this.Journal.WriteJournal (scope, journalAction, start, DateTime.Now - start, leftItem.Name ?? "", syncDirection, moduleFor, moduleTo, leftItem.Id, mItem.Id);
					} else {
						log.Debug ("DontSave");
					}
					// Runs for saved and DontSave items alike, so children and triggers are queued
					// either way.
					OnItemSynchronized (leftItem, mItem, scope);
				} catch (Exception exc) {
					// A failure is confined to this item: it is journaled and notified, and the
					// loop moves on to the next source item.
					log.Debug ("Failed to sync item: ", exc);
					this.ErrorJournal.WriteJournal (scope, JournalActions.Error, start, DateTime.Now - start, (leftItem != null ? leftItem.Name : "n/a") ?? "", syncDirection, moduleFor, moduleTo, leftItem != null ? leftItem.Id : "n/a", exc.Message);
					Client.NService.RegisterEvent (NotificationType.SyncError, scope+syncDirection+";"+ (leftItem != null ? leftItem.Name : "n/a")+";"+ exc.Message);
				}
			}

			// Only module-wide runs advance the watermark; single-id runs leave it unchanged.
			if (string.IsNullOrEmpty (forId)) {
				if (GlobalOptions.VerboseCRM) {
					log.Debug ("Last Sync Time: " + updatedTime + " for:" + watermarkKey);
				}
				History.SetLastUpdate (updatedTime, watermarkKey);
			}
			if (added > 0 || changed > 0) {
				log.Debug ("Synch done in: " + (DateTime.Now - timeStart) + " Added:" + added + " S'ed:" + changed + " :" + watermarkKey);
			}
			TotalSynchTime += DateTime.Now - timeStart;
			return true;
		}

		/// <summary>
		/// Relates the destination to each ancestor's destination by walking the Parent chain, so a
		/// grandchild is related to its child parent and to the top parent. Each failure is logged
		/// and the walk continues.
		/// </summary>
		void Relate(ProcessorItem parent, DataItem dst) {
			while (parent != null) {
				try {
					OnStatus ("Relating " + dst.Module.name + " to: "+parent.To.Module.name+" "+parent.Scope);
					if (ToAdapter.RelateItems ("",dst, parent.To))
						OnStatus ("Successfull");
					else
						OnStatus ("Failed");
				} catch (Exception exc) {
					log.Debug ("Error relating items: scope:" + parent.Scope + " id:" + dst.Id, exc);
				}
				parent = parent.Parent;
			}
		}

		/// <summary>
		/// Queues one ProcessorItem per child setting, with Parent set to the current ParentItem;
		/// that builds the chain Relate walks. TriggerItems is a comma-separated list of follow
		/// scopes, not trimmed; "a,b" can enqueue two pending items carrying the destination id.
		/// </summary>
		private void OnItemSynchronized(DataItem fromItem, DataItem toItem, string scope) {
			Relate (this.ParentItem, toItem);

			foreach (SyncItemSetting child in CurrentItem.ChildItems) {
				ProcessorItem processorItem = new ProcessorItem () {
					From = fromItem,
					To = toItem,
					SyncItem = CurrentItem,
					ChildItem = child,
					Scope = scope,
					Parent = this.ParentItem,
					IsPullItem = false
				};
				this.SubItemQueue.Add (processorItem);
			}
			//Check if there is a pending item

			if (!string.IsNullOrEmpty (CurrentItem.TriggerItems)) {
				foreach (string t in CurrentItem.TriggerItems.Split (',')) {
					SyncItemSetting ti = CurrentItem.UserSyncSettings.FindByFollowScope (t);
				
					if (ti != null) {
						PendingItem pi = new PendingItem () {
							Reason = "Trigger",
							SyncItemSetting = ti,
							ItemId = toItem.Id
						};
						OnStatus ("Triggering: " + t + " for id: " + toItem.Id);
						this.PendingItemQueue.Enqueue (pi);
					} else {
						OnStatus ("Cannot find follow item: " + t + ". Ignored.");
					}
				}
			}
		}

		public string GetProcessorSummary() {
			return $"Created: {ItemsCreated}\n Synchronized: {ItemsSynchronized}";
		}

		public bool StartMonitors() {
			return Monitor.StartAll (SyncSettings);
		}

		public void CheckPulls() {
			Monitor.CheckPulls ();
		}

		public void CheckCrm() {
			Monitor.CheckCrmItems ();
		}

		public void StartMonitors(UserSyncSettings user) {
			Monitor.StartForUser (user);
		}

		public void StopMonitoring() {
			Monitor.StopMonitoring ();
		}

		/// <summary>
		/// Closes history first, then both journals, then stops the folder monitors.
		/// </summary>
		public void Finish() {

			History.Finish ();

			this.Journal.CloseJournal ();
			this.ErrorJournal.CloseJournal ();

			//finalise all monitoring
			StopMonitoring();
		}

		private static OutlookItemsDb odb;

		/// <summary>
		/// Created on first access from the shared global options and reused for the rest of the
		/// process.
		/// </summary>
		public static OutlookItemsDb OutlookDb {
			get { 
				if (odb == null) {
					odb = new OutlookItemsDb (GlobalOptions.SharedInstance);
				}
				return odb;
			}
		}

		/// <summary>
		/// Subscribed only on Office365. An entry whose source id equals SyncItemId stores the CRM
		/// id and timestamp on that item; every other entry appends its destination id, name and
		/// module to the item's related lists.
		/// </summary>
		private static void WriteJournalHandler(
			string scope, 
			JournalActions action, 
			DateTime timestamp,
			TimeSpan duration,
			string name, 
			ExchangeSyncDirection direction, 
			string frommod, 
			string tomod, 
			string fromid, 
			string toid) {
			string item_id = SyncItemId;

			if (item_id == fromid) {
				OutlookDb.SetProperty (item_id, "crmid", toid);
				OutlookDb.SetProperty (item_id, "timestamp", timestamp.ToString ("yyyy-MM-dd HH:mm:ss") ?? "");
			} else {
				UpdateDbProperty (item_id, "relids", toid);
				UpdateDbProperty (item_id, "relnames", name);
				UpdateDbProperty (item_id, "reltypes", tomod);
			}
		}
		/// <summary>
		/// Appends with a ";" separator only when a value already exists: empty becomes "X", and
		/// "X" becomes "X;Y".
		/// </summary>
		static void UpdateDbProperty(string itemId, string name, string val) {
			string currentValue = OutlookDb.GetProperty (itemId, name);
			string separator = string.IsNullOrEmpty (currentValue) ? "" : ";";
			OutlookDb.SetProperty (itemId, name, currentValue + separator + val);
		}
		/// <summary>
		/// Expects exactly five ";"-separated fields: repository, module, item, mail user, CRM
		/// user. Four fields return null. This overload only enqueues the work; the returned mirror
		/// id comes from history as it stood before this call.
		/// </summary>
		public static string DoItemSync(string options) {
			log.Debug ("~~~~~~~~~~~ Do Item Sync: " + options);
			if (string.IsNullOrEmpty (options))
				return null;
			string[] oo = options.Split (';');
			if (oo.Length != 5)
				return null;
			string repoid = oo [0];
			string modid = oo [1];
			string itemid = oo [2];
			string mailUser = oo [3];
			string crmUser = oo [4];
			string rc = DoItemSyncImpl (repoid, modid, itemid, mailUser, crmUser, false);
			return rc;
		}

		/// <summary>
		/// Standalone run: initializes without starting monitors, records the item id for the
		/// Office365 journal handler, processes the queue, then finishes and closes everything.
		/// </summary>
		public static string DoItemSync(string rootPath, string repoid, string modid, string itemid, string mailUser, string crmUser) {
			StopIterations = false;
			IterationsInit(rootPath, false, false);
			SyncItemId = itemid;
			string rc = DoItemSyncImpl (repoid, modid, itemid, mailUser, crmUser, true);
			IterationsFinish();
			return rc;
		}

		/// <summary>
		/// Compared against each journal entry's source id in WriteJournalHandler.
		/// </summary>
		static string SyncItemId;

		/// <summary>
		/// Uses the existing ProcessorInstance and processes the queue immediately, without init or
		/// finish.
		/// </summary>
		public static string DoItemSync(string repoid, string modid, string itemid, string mailUser, string crmUser) {
			string rc = DoItemSyncImpl (repoid, modid, itemid, mailUser, crmUser, true);
			return rc;
		}

		/// <summary>
		/// Acts on the first user whose mail and CRM ids both match and whose settings contain the
		/// repository and module. It enqueues the item with its resolved folder, optionally
		/// processes it, then looks up the history pair. If a partner exists, its own settings are
		/// enqueued by destination adapter and module. It returns the partner id, or null when no
		/// user matches or a folder cannot be resolved.
		/// </summary>
		private static string DoItemSyncImpl(string repoid, string modid, string itemid, string mailUser, string crmUser, bool processQueue) {
			foreach (UserSyncSettings us in ProcessorInstance.SyncSettings.UserSyncSettings) {
				if (us.ExchangeUserId == mailUser && us.SugarUserId == crmUser) {
					// The license check is skipped on Office365; an unlicensed user is passed over
					// and the search continues.
					if (!GlobalOptions.SharedInstance.Office365 && !CrmBackendFactory.Factory.CheckLRights (us)) {
						log.Debug ("No license for user: " + us.SugarUserId);
						continue;
					}

					string toAdapter = null;
					string toModule = null;
					string mirrorId = null;

					SyncItemSetting item = us.AllSyncSettings.FindByFromRepoAndMod(repoid, modid);	// Sync settings for main and mirror items, should be just one
					if (item != null) {
						ExchangeSyncTemplate template = item.GetTemplate();
						toAdapter = template.ToAdapter;
						toModule = template.ToModule;

						string folderid = null;

						item.ResolveFolder();

						if(item.ResolvedFolder == null) {
							log.Debug ("Error resolving folder: " + item);
							return null;
						}
						folderid = item.ResolvedFolder.Id.UniqueId;
						ProcessorInstance.PendingItemQueue.Enqueue(new PendingItem { FolderId = folderid , SyncItemSetting = item, ItemId = itemid, Reason = "SyncOnce" });
						if(processQueue)
							ProcessorInstance.ProcessPendingQueue (-1);

						//itemid переданного item, синхронизируемого. Слева. помещается в базе истории левого адаптера.
						//значит можно найти пару для itemid, выполнив FindPairTyped:

						DateTime lastUpdateOwn = DateTime.MinValue;
						DateTime lastUpdateMirror = DateTime.MinValue;

						string scope = item.GetScope ();

						// Looked up after processing, so a pair created by this very run is found.
						mirrorId = ProcessorInstance.History [us].FindPairTyped (itemid, modid, scope, toModule, ref lastUpdateOwn, ref lastUpdateMirror);

						//Теперь, если у item был партнер, то он оказался справа и ему нужно вызвать такую же синхронизацию, что и левому.
						//для этого можно собственноручно поставить его в очередь:

						if (!string.IsNullOrEmpty (mirrorId)) {
							SyncItemSetting mirrorItem = us.AllSyncSettings.FindByFromRepoAndMod(toAdapter, toModule);
							if (mirrorItem != null) {
								folderid = null;
								mirrorItem.ResolveFolder();
								if(mirrorItem.ResolvedFolder == null) {
									log.Debug ("Error resolving folder: " + mirrorItem);
									return null;
								}
								folderid = mirrorItem.ResolvedFolder.Id.UniqueId;

								ProcessorInstance.PendingItemQueue.Enqueue(new PendingItem { FolderId = folderid , SyncItemSetting = mirrorItem, ItemId = mirrorId, Reason = "SyncOnce" });
								if(processQueue)
								ProcessorInstance.ProcessPendingQueue (-1);
							}
						}
						return mirrorId;
					}
				}
			}
			return null;
		}

		//Main loop
		public static void DoIterations(string rootPath, bool once) {
			StopIterations = false;
			IterationsInit (rootPath, once);

			while (!StopIterations) {
				IterationsStep ();
				if (once)
					break;
				Thread.Sleep (GlobalOptions.SharedInstance.IterationInterval);
				if (ProcessorInstance.SyncSettings.IsModified) {
					log.Debug ("Restarting agent due to changed configuration");

					IterationsFinish();
					IterationsInit (rootPath, once);
				}
				if (GlobalOptions.SharedInstance.IsModified) {
					
					GlobalOptions.Reload ();
					if (!ProcessorInstance.SyncSettings.Active) {
						log.Debug ("Agent is not active anymore.");
						break;
					}
				}
			}
			//Once cycle is over
			IterationsFinish ();
		}
		public static void IterationsInit(string rootPath, bool once) {
			IterationsInit (rootPath, once, true);
		}

		/// <summary>
		/// Missing settings set StopIterations and leave ProcessorInstance as it was. A failed
		/// connector only raises a notification, and initialization continues.
		/// </summary>
		public static void IterationsInit(string rootPath, bool once, bool startMonitors) {
			LastIterationTime = new TimeSpan (0);
			ResMgr.ForceLocalResources = true;
			ResMgr.LocalResourceRoot = GlobalOptions.SharedInstance.TemplatesRoot;
			ExchangeSugarSyncSettings settings = ExchangeSugarSyncSettings.Load (rootPath);
			ExchangeSyncTemplatesInfo templateInfo = ExchangeSyncTemplatesInfo.Load (settings);
			if (settings != null) {
				settings.RemoveDuplicateItems ();
				GlobalOptions.SharedInstance.InitLicenseManagerSlots ();
				settings.InitLicenseLocations ();
				GMLicenseManager.SharedInstance.LoadLicenses (false);
				ProcessorInstance = new SyncProcessor (){ TemplateInfo = templateInfo, SyncSettings = settings, Once = once };
				CrmBackendFactory.Factory.ProcessorInit (ProcessorInstance);
				if (!CrmBackendFactory.Factory.InitConnector (null, settings.CrmConnectionSettings, true)) {
					Client.NService.RegisterEvent (NotificationType.CrmConnectionFailed, "InitConnector failed");
				}
				if (startMonitors) {
					ProcessorInstance.StartMonitors ();
				}
				ProcessorInstance.Iteration = 0;

				if (GlobalOptions.SharedInstance.Office365) {
					ProcessorInstance.Journal.WriteJournalEvent += WriteJournalHandler;
				}
			} else {
				StopIterations = true;
			}
		}
		// Sync part here
		public static void IterationsStep() {
			ProcessorInstance.Iteration++;
			DateTime iterationStart = DateTime.Now;
			try {
				if (GlobalOptions.VerboseEvents) {
					log.Debug ("!!!!!!!!! EVENTS, checking Exchange events");
				}
				ProcessorInstance.CheckPulls();
				ProcessorInstance.ProcessPendingQueue (-1);
			} catch (Exception exc) {
				Client.NService.RegisterEvent (NotificationType.SyncError, "Iteration error: check pulls: "+exc.Message);
				log.Debug ("Iteration error: check pulls: ", exc);
			}

			//Also, check regular crm 

			try {
				if (GlobalOptions.VerboseEvents) {
					log.Debug ("!!!!!!!!! REGULAR sync iteration");
				}

                ProcessorInstance.CrmCache.CachePrepare();
				ProcessorInstance.CheckCrm();
				ProcessorInstance.ProcessPendingQueue(-1, true);

				LastIterationTime = DateTime.Now - iterationStart;
			} catch (Exception exc) {
				Client.NService.RegisterEvent (NotificationType.SyncError, "Iteration error: regular query: "+exc.Message);
				log.Debug ("Iteration error: regular query: ", exc);
			}
			SyncProcessor.SetStatus (string.Format("#{0} done in {1}", ProcessorInstance.Iteration, DateTime.Now-iterationStart));
		}

		/// <summary>
		/// Reports the accumulated timing totals, then finishes the processor when one exists.
		/// </summary>
		public static void IterationsFinish() {
			SetStatus ("Synch time:" + TotalSynchTime);
			SetStatus ("ProcessItem time:" + TotalProcessTime);
			if(SyncProcessor.ProcessorInstance != null)
				SyncProcessor.ProcessorInstance.Finish ();
		}

		public static bool SetStatus(string text) {
			log.Debug (text);
			return true;
		}


		
	}
}
