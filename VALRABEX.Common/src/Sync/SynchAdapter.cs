using System;
using System.Collections;
using System.Globalization;
using System.Collections.Generic;
using VALRABEX.Common.Model;
using System.Reflection;

namespace VALRABEX.Common.Sync {
	/// <summary>
	/// General interface that can be used to create synch providers
	/// </summary>
	public abstract class SynchAdapter {
        private static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Used by event processing. 
        /// </summary>
        public static bool DemoMode = false;

		public enum ItemTypes {
			ITContact,
			ITAccount,
			ITTask,
			ITMeeting,
			ITCall,
			ITOther
		}
		public delegate bool StatusEvent(string txt);

		public event StatusEvent _OnStatus;
        public delegate void RelateItemSucceededEvent(string relationId, DataItem fromItem, DataItem toItem);
        public event RelateItemSucceededEvent OnRelateItemSucceeded;

		/// <summary>
		/// With no handler this reports true. With several handlers, the multicast Invoke returns
		/// only the last handler's result.
		/// </summary>
		protected bool OnStatus(string txt) {
			bool retVal = true;
			if(_OnStatus != null) retVal = _OnStatus.Invoke(txt);
			return retVal;
		}


        /// <summary>
        /// Tool (api) context.
        /// </summary>
        public ToolContext ToolContext {
            get;set;
        }

        /// <summary>
        /// Instance options
        /// </summary>
        public SynchAdapterOptions AdapterOptions {
            get {
                return adapterOptions;
            }
        }
		protected CultureInfo culture = CultureInfo.CurrentCulture;

        /// <summary>
        /// Provides a hint for invoking modifiers for this synch.
        /// </summary>
        public virtual string GetSynchModifier(bool from) 
        { return ""; }

        /// <summary>
        /// The name of the repository that this adapter is working with.
        /// </summary>
        public abstract string RepositoryName { get;}

		/// <summary>
		/// ITOther and any unlisted value map to "", and getTypeFor maps "" back to ITOther. The
		/// five named types round-trip both ways.
		/// </summary>
		public static string getNameFor(ItemTypes type) {
			string retVal = "";
			switch(type) {
				case ItemTypes.ITAccount: 
                    retVal = "Accounts";
                    break;
                case ItemTypes.ITContact: 
                    retVal = "Contacts";
                    break;
                case ItemTypes.ITMeeting: 
                    retVal = "Meetings";
                    break;
                case ItemTypes.ITCall: 
                    retVal = "Calls";
                    break;
                case ItemTypes.ITTask: 
                    retVal = "Tasks";
                    break;
            }
			return retVal;
		}

		/// <summary>
		/// Matching is exact and case-sensitive, so "contacts" yields ITOther.
		/// </summary>
		public static ItemTypes getTypeFor(string name) {
			switch(name) {
				case "Accounts": return ItemTypes.ITAccount;
				case "Contacts": return ItemTypes.ITContact;
				case "Meetings": return ItemTypes.ITMeeting;
				case "Calls": return ItemTypes.ITCall;
				case "Tasks": return ItemTypes.ITTask;
			}
			return ItemTypes.ITOther;
		}

        public virtual ModuleInfo GetInfoFor(ItemTypes type) {
            // ITOther becomes "", and that empty name is what gets looked up.
            return GetInfoFor(getNameFor(type));
        }
        public virtual ModuleInfo GetInfoFor(string stringType) {
            return RepositoryInfo.Get(this.RepositoryName)[stringType];
        }

		public abstract void SaveItem(DataItem item);

        public virtual void SetDataItemName(DataItem di) {
            di.Name =  "not implemented in this adapter";
        }

		/// <summary>
		/// Item needs to be marked as deleted, and setAudit on.
		/// </summary>
		public virtual bool DeleteItem(DataItem item) {
            log.Debug("DeleteItem is not implemented");
			return false;
		}
		
		/// <summary>
		/// Returns items updated since updatedSince. (Probably should be UTC Date?)
		/// category is used only by MeetingCalendar module.
		/// </summary>
		public abstract ArrayList GetItemsByType(string itemType, string category, DateTime updatedSince);

        /// <summary>
        /// By default readItemDetails is ignored.
        /// </summary>
        public virtual ArrayList GetItemsByType(string itemType, string category, DateTime updatedSince, bool readItemDetails) {
            return GetItemsByType(itemType, category, updatedSince);
        }

		/// <summary>
		/// Returns an item of the given type by its id
		/// </summary>
		/// <param name="itemType">Type of item to get</param>
		/// <param name="id">The id of the item</param>
		/// <returns>A data item or null</returns>
		public abstract DataItem GetItemById( string itemType, string id);

		/// <summary>
		/// Find id of items having itemType & attributes = searchValues
		/// </summary>
		/// <param name="itemType">Item type name (Contacts, Accounts, ... as returned by getModulenames)</param>
		/// <param name="searchValues">A hashtable of name=>value. Keys are the same as the names contained in DataItem.</param>
		/// <param name="maxItems">Max number of items to return.</param>
		/// <returns>a list of id's of the items found</returns>
        public abstract string[] FindItems(string itemType, Hashtable searchValues, int maxItems);

        /// <summary>
        /// Relates two items of this repository; adapters that can do it override this.
        /// </summary>
        public virtual bool RelateItems(string relationId, DataItem fromItem, DataItem toItem) {
            log.Debug("RelateItems is not implemented");
            return false;
        }

        /// <summary>
        /// Cause the event to be fired.
        /// </summary>
        public void FireRelateItem(string relationId, DataItem fromItem, DataItem toItem) {
            if (this.OnRelateItemSucceeded != null) OnRelateItemSucceeded(relationId, fromItem, toItem);
        }

        public virtual string ProcessHtmlTemplate(DataItem di, string fileName) {
            return "";
        }

        public virtual string GetEnumKey(DataItem di, string fieldName) {
            return "";
        }

        public virtual string GetEnumKey(DataItem di, string fieldName, object value) {
            // By default value is ignored.
            return GetEnumKey(di, fieldName);
        }

        public virtual void MarkItemArchived(DataItem di) {
        }

        public virtual bool IsItemDeleted(DataItem di) {
            return false;
        }

		/// <summary>
		/// If "create" flag is on, and item is not found, create new item
		/// </summary>
		/// <param name="adpt">SynchAdapter</param>
		/// <param name="moduleName">Type of item to get</param>
		/// <param name="vals">A hashtable of name=>value. Keys are the same as the names contained in DataItem.</param>
		/// <param name="create">create a new item</param>
		/// <returns>id the item if found or created, empty if not found</returns>
		public static string FindOrCreate( SynchAdapter adpt, string moduleName, Hashtable vals, bool create) {
			// Only the first match is used. An empty string means not found, creation was not
			// requested, or creation failed.
			string[] ids = adpt.FindItems(moduleName, vals, 1);
			if(ids.Length > 0) return ids[0];
			if(create) {
                DataItem di = CreateNewItem(adpt, moduleName, vals);
                // CreateNewItem returns null on any failure, so that also ends in "".
                if (di != null) return di.Id;
			}
			return "";
		}

        /// <summary>
        /// Create item with given values
        /// </summary>
        /// <param name="adpt">SynchAdapter</param>
        /// <param name="moduleName">DataItem type name</param>
        /// <param name="vals">Hashtable of (attribute name => vaslue)</param>
        /// <returns>New DataItem</returns>
        public static DataItem CreateNewItem(SynchAdapter adpt, string moduleName, Hashtable vals) {
            try {
                RepositoryInfo rep = RepositoryInfo.Get(adpt.RepositoryName);
                if (rep != null) {
                    ModuleInfo mi = rep[moduleName];
                    // A missing module yields null without logging.
                    if (mi != null) {
                        DataItem di = new DataItem(mi, null, DateTime.Now);
                        foreach (string k in vals.Keys) {
                            if (mi[k] != null) {
                                di[k] = vals[k];
                            } else {
                                // attempt to save the value without an obscure prefix
                                string[] parts = k.Split('.');
                                string rname = parts[parts.Length - 1];
                                if (mi[rname] != null) {
                                    di[rname] = vals[k];
                                } else {
                                    // This is thrown before SaveItem, so nothing is saved. It is
                                    // caught below and logged at debug level, and the caller
                                    // receives null.
                                    throw new ConversionException("Error in FindOrCreate: module '" + moduleName + "' does not contain field named " + k + " (or " + rname + ")\nModule has the following fields:" + mi.GetFieldList("\n"));
                                }
                            }
                        }
                        adpt.SaveItem(di);
                        return di;
                    }
                } else {
                    log.Error("Cannot find repository:" + adpt.RepositoryName);
                }
            } catch (Exception ex) {
                log.Debug("Error creating new item:", ex);
            }
            return null;
        }

        /// <summary>
        /// Each adapter instance has its own dictionary, separate from other adapters.
        /// </summary>
        public Dictionary<string,object> Runtime = new Dictionary<string,object>();
        private SynchAdapterOptions adapterOptions = new SynchAdapterOptions();


        protected SynchAdapter() {
		}
		
	}
}
