/*
 * Adapts the synchronizer's DataItem model to a mailbox folder through the Exchange Web Services
 * managed API. Init builds one property set per item type from the module field definitions and
 * fills a lookup of enum values used to parse bracketed selectors. Reads go from GetItemsByType or
 * GetItemById through a search filter or a bind, then category and sensitivity checks, then
 * ReadItemDetails, which resolves each field's dotted path by reflection, contact address slots or
 * extended properties. Writes go from SaveItem through WriteItemDetails, which uses the same path
 * logic, then UpdateItem with retries, and a rebind to pick up the server's modification time. The
 * bound item is cached in DataItem["_Item"] for later delete, archive and deleted-item checks, and
 * the static Adapter property lets static helpers reach the last constructed instance's service
 * and options.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using log4net;
using Microsoft.Exchange.WebServices.Data;
using VALRABEX.Common.Model;
using VALRABEX.Common.Sync;
using VALRABEX.Sync.Settings;
using VALRABEX.Sync.Processor;
using VALRABEX.Common.Locale;
using System.Reflection;
using VALRABEX.Common;

namespace VALRABEX.Sync {
	/// <summary>
	/// Adapter implementation for MS Exchange
	/// </summary>
	public class ExchangeAdapter : SynchAdapter {

		/// <summary>
		///  Bind properties to increase speed of read requests
		/// </summary>
		private PropertySet contactPropertySet;
		private PropertySet appointmentPropertySet;
		private PropertySet taskPropertySet;
		private PropertySet emailPropertySet;
		/// <summary>
		/// Holds only the id plus modification time, subject, categories and sensitivity.
		/// GetFolderItems uses it when details are not read, which is just enough for the category
		/// and sensitivity checks in TryReadItem.
		/// </summary>
		private PropertySet minimalPropertySet;

		/// <summary>
		/// Reads every contact in the root folder modified after DateTime.MinValue, with full
		/// details and no category argument.
		/// </summary>
		public void Test() {
			GetItemsByType("Contacts", "", DateTime.MinValue);
		}

		/// <summary>
		/// Email1 Property group
		/// </summary>
		private ExtendedPropertyDefinition[] Email1PropertyGroup = new ExtendedPropertyDefinition[] {
			PidLidEmail1DisplayName,
			PidLidEmail1AddressType,
			PidLidEmail1Address,
			PidLidEmail1OriginalDisplayName,
			PidLidEmail1OriginalEntryId
		};
		/// <summary>
		/// Email2 Property group
		/// </summary>
		private ExtendedPropertyDefinition[] Email2PropertyGroup = new ExtendedPropertyDefinition[] {
			PidLidEmail2DisplayName,
			PidLidEmail2AddressType,
			PidLidEmail2Address,
			PidLidEmail2OriginalDisplayName,
			PidLidEmail2OriginalEntryId
		};
		/// <summary>
		/// Email3 Property group
		/// </summary>
		private ExtendedPropertyDefinition[] Email3PropertyGroup = new ExtendedPropertyDefinition[] {
			PidLidEmail3DisplayName,
			PidLidEmail3AddressType,
			PidLidEmail3Address,
			PidLidEmail3OriginalDisplayName,
			PidLidEmail3OriginalEntryId
		};
		/// <summary>
		/// Hack: Map resolved email address to proper property group. Resolved address is stored for each email address in contact
		/// </summary>
		private Dictionary<EmailAddressKey, ExtendedPropertyDefinition[]> EmailExtendedProperties = new Dictionary<EmailAddressKey, ExtendedPropertyDefinition[]>();

		/// <summary>
		/// On init read and bind property sets and known enum values
		/// </summary>
		private Hashtable knownEnumValues = new Hashtable();
		/// <summary>
		/// Per item type cache of public property name to property type name, filled lazily by
		/// GetExchangeFieldsList.
		/// </summary>
		private Hashtable itemProps = new Hashtable();
		/// <summary>
		/// Assigning the static Adapter here means the most recently constructed adapter is the one
		/// that static helpers such as ResolveSMTPAddress and Options use.
		/// </summary>
		public ExchangeAdapter(ExchangeConnector connector) {
			this.Connector = connector;
			Adapter = this;

			Init();
		}


		/// <summary>
		/// Only field names that start with "0x" or "{" are added, for both the read name
		/// (accessAs) and the write name (writeAs); plain names are left to the first-class base
		/// set. For example, a field with accessAs "0x23:BinaryArray" adds the extended definition
		/// parsed from that text.
		/// </summary>
		private void MakeModulePropertySet(PropertySet ps, ModuleInfo mi) {
			// Determine what fields for custom extended properties
			foreach (ModuleField f in mi.fields) {
				string name = f.name;
				if (!string.IsNullOrEmpty(f.accessAs)) {
					name = f.accessAs;
					if (IsExtendedPropertyDefinition(name)) {
						ps.Add(GetExtendedPropertyDefinitionByName(name));
					}
				}
				if (!string.IsNullOrEmpty(f.writeAs)) {
					name = f.writeAs;
					if (IsExtendedPropertyDefinition(name)) {
						ps.Add(GetExtendedPropertyDefinitionByName(name));
					}
				}
			}
		}

		/// <summary>
		/// Must run before any read or write, because every property set used by GetItemPropertySet
		/// and the selector enum table are built here from the module definitions returned by
		/// GetInfoFor.
		/// </summary>
		public void Init() {
			minimalPropertySet = new PropertySet(BasePropertySet.IdOnly, new PropertyDefinitionBase[] { 
				ItemSchema.LastModifiedTime,
				ItemSchema.Subject,
				ItemSchema.Categories,
				ItemSchema.Sensitivity
			});


			// Starts from first-class properties and lists the message fields explicitly, then
			// MakeModulePropertySet appends any extended properties named by the Emails module.
			emailPropertySet = new PropertySet(BasePropertySet.FirstClassProperties, new PropertyDefinitionBase[] { 
				EmailMessageSchema.From,
				ItemSchema.IsFromMe,
				EmailMessageSchema.ToRecipients,
				ItemSchema.Subject,
				EmailMessageSchema.CcRecipients,
				EmailMessageSchema.BccRecipients,
				ItemSchema.Body,
				EmailMessageSchema.InternetMessageId,
				ItemSchema.DateTimeCreated,
				ItemSchema.DateTimeReceived,
				ItemSchema.DateTimeSent,
				ItemSchema.Attachments,
				EmailMessageSchema.IsRead,
				EmailMessageSchema.ReceivedBy,
				EmailMessageSchema.ReceivedRepresenting
			});
			var emailModule = GetInfoFor("Emails");
			MakeModulePropertySet(emailPropertySet, emailModule);
			// Adds the display name, address type, address and original display name of each of
			// the three address slots; the original entry id members of the groups below appear
			// only in the removal groups.
			contactPropertySet = new PropertySet(
				BasePropertySet.FirstClassProperties,
				PidLidEmail1DisplayName,
				PidLidEmail1AddressType,
				PidLidEmail1Address,
				PidLidEmail1OriginalDisplayName,
				PidLidEmail2DisplayName,
				PidLidEmail2AddressType,
				PidLidEmail2Address,
				PidLidEmail2OriginalDisplayName,
				PidLidEmail3DisplayName,
				PidLidEmail3AddressType,
				PidLidEmail3Address,
				PidLidEmail3OriginalDisplayName);
			var contactModule = GetInfoFor("Contacts");
			MakeModulePropertySet(contactPropertySet, contactModule);

			// The clean global object id and AppointmentType are loaded for appointments so that
			// recurring masters and their occurrences can be matched.
			appointmentPropertySet = new PropertySet(BasePropertySet.FirstClassProperties, PidLidCleanGlobalObjectId);
			appointmentPropertySet.Add(AppointmentSchema.AppointmentType);

			var appointmentModule = GetInfoFor("Appointments");
			MakeModulePropertySet(appointmentPropertySet, appointmentModule);

			taskPropertySet = new PropertySet(BasePropertySet.FirstClassProperties);
			var taskModule = GetInfoFor("Tasks");
			MakeModulePropertySet(taskPropertySet, taskModule);

			// The table is filled only once per instance. Every enum exported by the assembly that
			// defines Contact is stored under "TypeName.ValueName", for example
			// "EmailAddressKey.EmailAddress1" mapping to that enum value, for
			// GetItemPropertySelector to look up.
			if (knownEnumValues.Keys.Count == 0) {
				Type[] allTypes = typeof(Contact).Assembly.GetExportedTypes();
				foreach (Type t in allTypes) {
					if (t.IsEnum) {
						string name = t.Name;
						foreach (object val in Enum.GetValues(t)) {
							String vName = Enum.GetName(t, val);
							knownEnumValues[name + "." + vName] = val;
						}
					}
				}
			}
			// UpdateContactAddress uses these groups to strip an address slot's extended
			// properties when it is cleared.
			EmailExtendedProperties[EmailAddressKey.EmailAddress1] = Email1PropertyGroup;
			EmailExtendedProperties[EmailAddressKey.EmailAddress2] = Email2PropertyGroup;
			EmailExtendedProperties[EmailAddressKey.EmailAddress3] = Email3PropertyGroup;
		}
		public void Finish() {
		}

		public override String RepositoryName {
			get { return "Exchange"; }
		}

		/// <summary>
		/// We have to use this static property, becouse there are delegates (temporary members pointing to outer functions), that don't have access to outer
		/// members.
		/// </summary>
		public static ExchangeAdapter Adapter { get; set; }

		public ExchangeConnector Connector { get; set; }

		/// <summary>
		/// Read through Connector on every access, so replacing Connector.Service takes effect
		/// immediately.
		/// </summary>
		private ExchangeService Service { get { return Connector.Service; } }

		/// <summary>
		/// Accounts share the contact type, Meetings and Calls share the appointment type, and any
		/// unrecognised type becomes an EmailMessage. New appointments get their time zone set with
		/// the new-item flag, which skips the organizer check in EnsureTimeZone.
		/// </summary>
		private Item GetNewItemForType(string itemType) {
			switch (itemType) {
				case "Accounts":
				case "Contacts":
					return new Contact(Service);
				case "Appointments":
				case "Meetings":
				case "Calls":
					Appointment appt = new Appointment(Service);
					EnsureTimeZone(appt, true);
					return appt;
				case "Tasks":
					return new Microsoft.Exchange.WebServices.Data.Task(Service);
				default:
					return new EmailMessage(Service);
			}
		}
		/// <summary>
		/// Folder class for each item type, grouped as in GetNewItemForType; unknown types map to
		/// the note folder class.
		/// </summary>
		private string GetFolderTypeFor(string itemType) {
			switch (itemType) {
				case "Accounts":
				case "Contacts":
					return "IPF.Contact";
				case "Meetings":
				case "Calls":
				case "Appointments":
					return "IPF.Appointment";
				case "Tasks":
					return "IPF.Task";
				default:
					return "IPF.Note";
			}
		}
		/// <summary>
		/// Message class for each item type; GetItemSearchFilter turns this into the item class
		/// condition of every search.
		/// </summary>
		private string GetItemTypeFor(string itemType) {
			switch (itemType) {
				case "Accounts":
				case "Contacts":
					return "IPM.Contact";
				case "Meetings":
				case "Calls":
				case "Appointments":
					return "IPM.Appointment";
				case "Tasks":
					return "IPM.Task";
				default:
					return "IPM.Note";
			}
		}

		/// <summary>
		/// The modifier is "mailbox address,root folder name" and is the same for both directions,
		/// since the flag is not used.
		/// </summary>
		public override string GetSynchModifier(bool from) {
			return Connector.Email + "," + Connector.RootFolder.FolderName;
		}
		/// <summary>
		/// Semicolons are treated as commas and the parts are not trimmed, so "A; B" yields "A" and
		/// " B"; callers trim each part and skip blanks.
		/// </summary>
		string[] SplitCategories(string categories) {
			return categories.Replace(";", ",").Split(new char[] { ',' });
		}
		/// <summary>
		/// Returns true only when at least one category was newly added, so MarkItemArchived can
		/// skip the server update when nothing changed. Blank parts are ignored, and names already
		/// present are left alone.
		/// </summary>
		public bool EnsureItemCategories(Item item, string categories) {
			bool res = false;
			foreach (var cat in categories.Replace(";", ",").Split(new char[] { ',' })) {
				var icat = cat.Trim();
				if (!string.IsNullOrEmpty(icat)) {
					if (!item.Categories.Contains(icat)) {
						item.Categories.Add(icat);
						res = true;
						if (GlobalOptions.VerboseFieldValues) {
							log.Debug("Assigning category: " + icat);
						}
					} else {
						if (GlobalOptions.VerboseFieldValues) {
							log.Debug("Already assigned category: " + icat);
						}
					}
				}
			}
			return res;
		}

		/// <summary>
		/// A new item is first saved empty to obtain its id, while an existing one is bound with
		/// its type's property set; then fields, categories and the unread flag are written, one
		/// update is sent, and the item is bound again to read the server's modification time.
		/// DemoMode and DontSave return before any server call.
		/// </summary>
		public override void SaveItem(DataItem item) {

			if (SynchAdapter.DemoMode)
				return;

			if (item.DontSave) {
				return;
			}

			try {
				if (GlobalOptions.VerboseFieldValues) {
					log.Debug("Saving " + item.ItemType);
				}
				var itemType = item.ItemType;

				if (itemType == "Folders") {
					SaveItemFolders(item);
					return;
				}

				Item eItem = null;
				var folder = Connector.RootFolder;
				bool isNewItem = false;
				// Saving before the fields are written gives the DataItem its server id at once;
				// appointments are saved with SendToNone so no invitations go out.
				if (item.Id == null) {
					eItem = GetNewItemForType(itemType);
					if (eItem is Appointment) {
						(eItem as Appointment).Save(folder, SendInvitationsMode.SendToNone);
					} else {
						eItem.Save(folder);
					}
					item.Id = eItem.Id.UniqueId;
					isNewItem = true;
				} else {
					// Binding with the full type property set loads the extended properties that
					// WriteItemDetails and UpdateContactAddress read before changing them.
					eItem = Item.Bind(Service, new ItemId(item.Id), GetItemPropertySet(itemType));
				}
				// The cached item is what DeleteItem, MarkItemArchived and IsItemDeleted reuse
				// instead of binding again.
				item["_Item"] = eItem;
				if (null != eItem) {
					if (eItem is Appointment) {
						// For existing appointments the organizer check in EnsureTimeZone decides
						// whether the time zone may be written.
						EnsureTimeZone(eItem as Appointment, isNewItem);
					}
					WriteItemDetails(item, eItem, GetItemPropertySet(item.ItemType), item.ItemType);
					// Categories are added after the field values, so a Categories field written
					// by WriteItemDetails is extended rather than replacing the configured ones.
					EnsureItemCategories(eItem, AdapterOptions.S("ExchangeAssignCategory"));
					// after import we have to mark items unread, to get attention.
					if (AdapterOptions.B("MarkUnread") && eItem is EmailMessage) {
						(eItem as EmailMessage).IsRead = false;
					}
					if (eItem is Appointment) {
						Appointment eAppointment = eItem as Appointment;
						// A master is rewritten as a daily pattern from NumberOfOccurrences and
						// Interval, starting at the appointment's start. int.Parse throws when
						// either field is missing or not a number. The outer catch then logs the
						// error and rethrows it, and the update is not sent.
						if (item["AppointmentType"] + "" == "RecurringMaster") {
							Recurrence.DailyPattern dp = new Recurrence.DailyPattern();
							dp.NumberOfOccurrences = int.Parse(item["NumberOfOccurrences"] + "");
							dp.Interval = int.Parse(item["Interval"] + "");
							dp.StartDate = eAppointment.Start;
							eAppointment.Recurrence = dp;
						}
					}
					// Retried according to the read retry options; a final failure is logged and
					// rethrown by the catch below.
					UpdateItem(eItem);
					// after saving we have to take actual time stamp of the item
					eItem = Item.Bind(Service, new ItemId(item.Id));
					item.LastModificationTime = eItem.LastModifiedTime;
					// The fresh time must be set on the DataItem before this call, because it is
					// copied into the history rows of the occurrences.
					UpdateRecurringItemsModTime(item, eItem);
				} else {
					log.Debug("Cannot create/bind an item: " + item.Id + ": " + item.ItemType);
				}
			} catch (Exception ex) {
				// The exception is logged and passed on, so the caller sees every save failure.
				log.Error("SaveItem", ex);
				throw;
			}
		}

		/// <summary>
		/// When a recurring master changes, every history row of its occurrences gets the master's
		/// new modification time. Occurrences are found through the "occurrenceGlobalId" history
		/// property matching the master's "0x23:BinaryArray" field, which ReadItemProperty stores
		/// as a hex string. Nothing happens when that field is empty or the DataItem carries no
		/// "_History" adapter.
		/// </summary>
		private void UpdateRecurringItemsModTime(DataItem item, Item eItem) {
			// special handling is need when master recurring item's modification time changes.
			if (eItem is Appointment && (eItem as Appointment).IsRecurring) {
				// we have to update modification attribute for all recurring associated items, otherwise instances will not be updated in ZenveRia stuff because thay are "unmodified" according  to history
				SQLiteHistoryAdapter historyAdapter = item["_History"] as SQLiteHistoryAdapter;
				string globalObjectId = item["0x23:BinaryArray"] + "";
				if (!string.IsNullOrEmpty(globalObjectId) && historyAdapter != null) {
					List<string> keys = historyAdapter.GetPropertiesByValue("occurrenceGlobalId", globalObjectId);
					int totalUpdated = 0;
					if (GlobalOptions.VerboseSynchronizer) {
						log.DebugFormat("Updating LastSyncTime for {0} known occurrencies for given globalid", keys.Count);
					}
					foreach (string key in keys) {
						// Each key may match several history rows; their counts are summed only
						// for the verbose log.
						int nEntries = historyAdapter.UpdateModTimeByTypeAndId(key, "Appointments", item.LastModificationTime);
						if (GlobalOptions.VerboseSynchronizer) {
							log.DebugFormat("Updated LastSyncTime for {0} entries for occurrence.", nEntries);
						}
						totalUpdated += nEntries;
					}
					if (GlobalOptions.VerboseSynchronizer) {
						log.DebugFormat("Updated LastSyncTime for {0} entries overall.", totalUpdated);
					}
				}
			}
		}

		/// <summary>
		/// Performs the timestamp refresh that ends SaveItem, for callers that changed the item
		/// elsewhere.
		/// </summary>
		public void SetLastModificationTime(DataItem item) {
			Item eItem = Item.Bind(Service, new ItemId(item.Id));
			item.LastModificationTime = eItem.LastModifiedTime;
			UpdateRecurringItemsModTime(item, eItem);
		}

		/// <summary>
		/// The cached "_Item" is preferred; otherwise the id is bound, and a not-found error counts
		/// as already deleted and returns true. Other service errors leave nothing to delete and
		/// return false, and a DataItem without id also returns false.
		/// </summary>
		public override bool DeleteItem(DataItem item) {
			Item itemToDelete = null;
			if (item.ContainsKey("_Item")) {
				itemToDelete = (Item)item["_Item"];
			}
			else if (item.Id != null) {
				try {
					itemToDelete = Item.Bind(Service, new ItemId(item.Id));
				}
				catch (ServiceResponseException ex) {
					if (ex.ErrorCode == ServiceError.ErrorItemNotFound) {
						return true;
					}
				}
			} else {
				return false;
			}
			if (itemToDelete != null) {
				DeleteMode mode = DeleteMode.MoveToDeletedItems;
				try {
					// The ExchangeDeleteMode option must be a DeleteMode member name; a missing or
					// unknown value makes Enum.Parse throw, which is swallowed so the
					// move-to-Deleted-Items default stays.
					mode = (DeleteMode)Enum.Parse(typeof(DeleteMode), AdapterOptions.S("ExchangeDeleteMode"));
				} catch (Exception) { }
				// Appointments are deleted with SendToNone so attendees receive no cancellations.
				if (itemToDelete is Appointment) {
					(itemToDelete as Appointment).Delete(mode, SendCancellationsMode.SendToNone);
				} else {
					itemToDelete.Delete(mode);
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Creates or renames a mail folder under the root folder. With GroupArchivingFolders, the
		/// folder goes into a subfolder named by the uppercased first character of its DisplayName,
		/// or "_" when it is empty, so "projects" goes under "P"; that subfolder is created when
		/// missing.
		/// </summary>
		private void SaveItemFolders(DataItem item) {
			try {
				if (GlobalOptions.VerboseFieldValues) {
					log.Debug("Saving Folder");
				}
				var itemType = item.ItemType;

				Folder eItem = null;
				var folder = Connector.RootFolder;
				FolderId subDir_id = null;

				if (AdapterOptions.B("GroupArchivingFolders")) {
					var dispName = item["DisplayName"] + "";
					var groupName = "_";
					if (dispName.Length > 0) {
						groupName = (dispName[0] + "").ToUpper();
					}
					var rootFolder = Folder.Bind(Service, Connector.RootFolder);
					var SearchInbox = new SearchFilter.IsEqualTo(FolderSchema.DisplayName, groupName);
					// The server filter is followed by an exact name check, and if several folders
					// match, the last one listed is used.
					foreach (var folderFound in rootFolder.FindFolders(SearchInbox, new FolderView(Int16.MaxValue))) {
						if (folderFound.DisplayName == groupName) {
							subDir_id = folderFound.Id;
						}
					}
					if (subDir_id == null) {
						Folder subDir = new Folder(Service);
						subDir.FolderClass = "IPF.Note";
						subDir.DisplayName = groupName;
						subDir.Save(folder);
						folder = new FolderId(subDir.Id.UniqueId);
					} else {
						folder = new FolderId(subDir_id.UniqueId);
					}
				}

				// A new folder gets a unique temporary name (item type plus a new GUID) for its
				// first save, and the real name is set by the rename loop below.
				if (item.Id == null) {
					eItem = new Folder(Service);
					eItem.FolderClass = "IPF.Note"; // Set the folder class without GetFolderTypeFor(item.ItemType)
					eItem.DisplayName = item.ItemType + Guid.NewGuid();
					eItem.Save(folder);
					item.Id = eItem.Id.UniqueId;
				} else {
					eItem = Folder.Bind(Service, new FolderId(item.Id));
				}
				if (null != eItem) {
					// Trying to make up with duplicated names in Exchange
					bool saved = false;
					int ix = 0;
					// Each Update that fails because the folder exists is taken to be a name clash,
					// and " (n)" is appended with n counting from 1. Other errors are rethrown to
					// the outer catch.
					while (!saved) {
						try {
							var DispNameAppendix = "";
							if (ix > 0)
								DispNameAppendix = " (" + ix + ")";
							// With DisplayName "Reports" the first try is "Reports", then "Reports
							// (1)", "Reports (2)" and so on until Update succeeds.
							eItem.DisplayName = item["DisplayName"] + DispNameAppendix;
							eItem.Update();
							saved = true;
							break;
						}
						catch (Exception ex) {
							ServiceResponseException sre = ex as ServiceResponseException;
							if (sre == null || sre.ErrorCode != ServiceError.ErrorFolderExists) {
								throw;
							}
							log.Debug("Duplicate folder: " + eItem.DisplayName);
						}
						ix++;
					}
				} else {
					log.Debug("Cannot create/bind an item: " + item.Id + ": " + item.ItemType);
				}
			} catch (Exception ex) {
				log.Error("SaveItem", ex);
				throw;
			}
		}

		/// <summary>
		/// Shorthand that always reads full item details.
		/// </summary>
		public override System.Collections.ArrayList GetItemsByType(string strItemType, string category, DateTime updatedSince) {
			return GetItemsByType(strItemType, category, updatedSince, true);
		}

		/// <summary>
		/// Folders are listed by their own path; every other type is searched in the connector's
		/// root folder only, through GetFolderItems.
		/// </summary>
		public override System.Collections.ArrayList GetItemsByType(string strItemType, string category, DateTime updatedSince, bool readItemDetails) {
			if (strItemType == "Folders") {
				return GetItemsByTypeFolders(strItemType, category, updatedSince);
			} else {
				ArrayList res = new ArrayList();
				var folder = Folder.Bind(Service, Connector.RootFolder);
				res = GetFolderItems(strItemType, category, folder, updatedSince, readItemDetails);
				if (res.Count > 0) {
					log.Debug("^^^ Exchange items found: " + res.Count + " " + strItemType);
				}
				return res;
			}
		}

		/// <summary>
		/// Lists the direct child folders of the root folder, up to Int16.MaxValue per view. The
		/// category and date arguments are not applied, and each DataItem is stamped with the local
		/// current time instead of a server time.
		/// </summary>
		public ArrayList GetItemsByTypeFolders(string strItemType, string category, DateTime updatedSince) {
			var res = new ArrayList();
			var module = GetInfoFor("Folders");
			foreach (Folder child in Folder.Bind(Service, Connector.RootFolder).FindFolders(new FolderView(Int16.MaxValue))) {
				DataItem itm = new DataItem(module, child.Id.UniqueId, DateTime.Now);
				itm.Name = child.DisplayName;
				res.Add(itm);
			}
			log.Debug("Total items count: " + res.Count);
			return res;
		}

		/// <summary>
		/// An item passes when ExchangeSelectCategory is empty or the item has at least one listed
		/// category, and fails if it has any ExchangeIgnoreCategory entry. For example, with select
		/// "A,B" and ignore "X", an item tagged B and X is rejected, one tagged B alone is accepted
		/// and one tagged C alone is rejected.
		/// </summary>
		private bool CheckItemCategories(Item item) {
			bool res = false;

			var strCategories = AdapterOptions.S("ExchangeSelectCategory"); // This setting can't be extracted from AppSettings because it is modified at run time by command line arguments
			if (!string.IsNullOrEmpty(strCategories)) {
				foreach (var phrase in SplitCategories(strCategories)) {
					// The trimmed phrase is compared with the categories, as in the filter built
					// for the server.
					if (!string.IsNullOrEmpty(phrase.Trim()) && item.Categories.Contains(phrase.Trim())) {
						res = true;
						break;
					}
				}
			} else {
				res = true;
			}
			var strIgCategories = AdapterOptions.S("ExchangeIgnoreCategory");
			bool ignoreCategory = true;
			if (!string.IsNullOrEmpty(strIgCategories)) {
				foreach (var phrase in SplitCategories(strIgCategories)) {
					if (!string.IsNullOrEmpty(phrase.Trim()) && item.Categories.Contains(phrase.Trim())) {
						ignoreCategory = false;
						break;
					}
				}
			}
			return res && ignoreCategory;
		}

		/// <summary>
		/// Private items are dropped unless ExchangeSyncPrivate is set; every other sensitivity
		/// passes.
		/// </summary>
		private bool CheckItemSensitivity(Item item) {
			if ((!AdapterOptions.B("ExchangeSyncPrivate")) && ((item.Sensitivity == Sensitivity.Private))) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Bind item properties and store bound item in DataItem["_Item"]
		/// This function just packs items into the collection
		/// </summary>
		private bool TryReadItem(ModuleInfo mod, string itemType, Item item, ArrayList res, bool readItemDetails) {

			// The select categories are also part of the server filter, but the ignore list is
			// applied only here, so both checks run on every found item.
			if (!CheckItemCategories(item)) {
				log.Debug("Skip, item categories do not match");
				return false;
			}

			if (!CheckItemSensitivity(item)) {
				log.Debug("Skip, item is private");
				return false;
			}

			// Defaults are 5 attempts, 5000 ms apart. The pause also happens after the last
			// failure, which then either rethrows or, with IgnoreExchangeReadFailure, logs the
			// item and returns false.
			int retryCount = AdapterOptions.I("MaxExchangeReadRetryCount", 5);
			int retryIntervalMs = AdapterOptions.I("ExchangeReadRetryInterval", 5000);

			for (int retry = 0; retry < retryCount; retry++) {
				try {
					DataItem obj = new DataItem(mod, item.Id.UniqueId, item.LastModifiedTime);
					if (readItemDetails) {
						ReadItemDetails(obj, item, GetItemPropertySet(itemType), itemType);
					} else {
						// Without details the DataItem holds only id and modification time and is
						// flagged dirty.
						obj.Dirty = true;
					}
					res.Add(obj);
					return true;
				} catch (Exception ex) {
					log.Debug("error: problem reading Exchange Item Details: attempt(" + (retry + 1) + "): " + ex.Message);
					System.Threading.Thread.Sleep(retryIntervalMs);
					if (retry + 1 == retryCount) {
						if (GlobalOptions.SharedInstance.IgnoreExchangeReadFailure) {
							log.Debug(item.Subject);
							log.Debug("Exchange item can not be read: " + item.Id.UniqueId);
							break;
						} else {
							throw ex;
						}
					}

				}
			}
			return false;
		}
		/// <summary>
		/// Applies only to Appointments and only when SyncRecurrentItems is a positive day count;
		/// empty and "n" disable it. For example, "30" gives nDays 30, adds AppointmentType to the
		/// passed property set and returns true, while "abc" or "0" logs the value and returns
		/// false with nDays left as parsed.
		/// </summary>
		private bool CheckSyncRecurItems(string itemType, out int nDays, PropertySet readProps) {
			nDays = -1;
			if (itemType == "Appointments") {
				string sSync = AdapterOptions.S("SyncRecurrentItems");
				if (!string.IsNullOrEmpty(sSync) && sSync != "n") {
					if (Int32.TryParse(sSync, out nDays) && nDays > 0) {
						readProps.Add(AppointmentSchema.AppointmentType);
						return true;
					}
					log.Debug("SyncRecurrentItems set to non-numeric value: " + sSync);
				}
			}
			return false;
		}

		/// <summary>
		/// Recursively searches folders
		/// </summary>
		private ArrayList GetFolderItems(string itemType, string category, Folder folder, DateTime updatedSince, bool readItemDetails) {
			// Results are paged 50 at a time, most recently modified first, from the given folder
			// only. The filter is an AND of optional category, date and item-class conditions, and
			// appointment occurrences may be added afterwards from the calendar.
			ArrayList res = new ArrayList();
			ItemView view = new ItemView(50, 0);
			view.OrderBy.Add(ItemSchema.LastModifiedTime, SortDirection.Descending);
			PropertySet readProps;
			if (readItemDetails) {
				// Full reads start from first-class properties only; TryReadItem loads the
				// complete type property set later through ReadItemDetails.
				readProps = new PropertySet(BasePropertySet.FirstClassProperties);
			} else {
				readProps = minimalPropertySet;
			}
			// Build search filter with multiple options
			SearchFilter.SearchFilterCollection searchFilter = new SearchFilter.SearchFilterCollection(LogicalOperator.And);
			// The base condition is "modified after updatedSince", used directly or inside the
			// type-specific groups below.
			SearchFilter.IsGreaterThan greaterSL = new SearchFilter.IsGreaterThan(ItemSchema.LastModifiedTime, updatedSince);

			// Check categories in Exchange
			var categories = AdapterOptions.S("ExchangeSelectCategory");
			if (!string.IsNullOrEmpty(categories)) {
				// Any one of the configured categories is enough; each entry is trimmed, matching
				// CheckItemCategories.
				SearchFilter.SearchFilterCollection catFilter = new SearchFilter.SearchFilterCollection(LogicalOperator.Or);
				foreach (var cat in SplitCategories(categories)) {
					SearchFilter.IsEqualTo ItemCat = new SearchFilter.IsEqualTo(ItemSchema.Categories, cat.Trim());
					catFilter.Add(ItemCat);
				}
				searchFilter.Add(catFilter);
			}
			// With MarkRead, unread messages are returned even when unchanged, so they keep being
			// picked up until marked read.
			if (itemType == "Emails" && AdapterOptions.B("MarkRead")) {
				SearchFilter.SearchFilterCollection timeLmtFilter = new SearchFilter.SearchFilterCollection(LogicalOperator.Or);
				timeLmtFilter.Add(greaterSL);
				SearchFilter.IsEqualTo ItemUnread = new SearchFilter.IsEqualTo(EmailMessageSchema.IsRead, false);
				timeLmtFilter.Add(ItemUnread);
				searchFilter.Add(timeLmtFilter);
			}
			// Set time slot for appointments 
			else if (itemType == "Appointments" && !string.IsNullOrEmpty(AdapterOptions.S("SkipAppointmentsStartBefore"))) {
				DateTime skipBefore = DateTime.MinValue;
				// An unparsable SkipAppointmentsStartBefore falls back to the plain
				// modification-time condition.
				if (DateTime.TryParse(AdapterOptions.S("SkipAppointmentsStartBefore"), out skipBefore)) {
					SearchFilter.SearchFilterCollection timeLmtFilter = new SearchFilter.SearchFilterCollection(LogicalOperator.And);
					timeLmtFilter.Add(greaterSL);
					SearchFilter.IsGreaterThanOrEqualTo greaterStart = new SearchFilter.IsGreaterThanOrEqualTo(AppointmentSchema.Start, skipBefore);
					timeLmtFilter.Add(greaterStart);
					searchFilter.Add(timeLmtFilter);
				} else {
					searchFilter.Add(greaterSL);
				}
			}
			// Only due dates or start dates or both are supported. Start or end values are not supported by EWS API.
			else if (itemType == "Tasks" && !string.IsNullOrEmpty(AdapterOptions.S("SkipTasksStartBefore"))) {
				DateTime skipBefore = DateTime.MinValue;
				if (DateTime.TryParse(AdapterOptions.S("SkipTasksStartBefore"), out skipBefore)) {
					// A task passes when it is modified after updatedSince and either has neither
					// start nor due date, or has a start or a due date on or after the limit.
					SearchFilter.SearchFilterCollection taskDateLimitFilter = new SearchFilter.SearchFilterCollection(LogicalOperator.And);
					// Notes don't have start or due date. They would be always updated.
					SearchFilter.Not dateNotExists = new SearchFilter.Not(new SearchFilter.Exists(TaskSchema.StartDate));
					SearchFilter.Not dueDateNotExists = new SearchFilter.Not(new SearchFilter.Exists(TaskSchema.DueDate));
					SearchFilter.SearchFilterCollection timeLmtFilter = new SearchFilter.SearchFilterCollection(LogicalOperator.Or);
					// Filter conditions can not be combined into single GE test, because due date may be less than start date (in this case valid
					// due date does not exist any more.
					SearchFilter.IsGreaterThanOrEqualTo greaterStart = new SearchFilter.IsGreaterThanOrEqualTo(TaskSchema.StartDate, skipBefore);
					SearchFilter.IsGreaterThanOrEqualTo greaterDue = new SearchFilter.IsGreaterThanOrEqualTo(TaskSchema.DueDate, skipBefore);

					SearchFilter.SearchFilterCollection hasSDorDDFilter = new SearchFilter.SearchFilterCollection(LogicalOperator.And);
					hasSDorDDFilter.Add(dateNotExists);
					hasSDorDDFilter.Add(dueDateNotExists);
					timeLmtFilter.Add(hasSDorDDFilter);
					timeLmtFilter.Add(greaterStart);
					timeLmtFilter.Add(greaterDue);
					taskDateLimitFilter.Add(timeLmtFilter);

					taskDateLimitFilter.Add(greaterSL);
					searchFilter.Add(taskDateLimitFilter);
				} else {
					searchFilter.Add(greaterSL);
				}
			} else {
				searchFilter.Add(greaterSL);
			}
			// itemType filter should go last, because order is important for logical ORs. Itemtype contains CLASS.or.CLASS variations, so order should be preserved
			searchFilter.Add(GetItemSearchFilter(itemType));
			// Module info is resolved for the requested type, so Accounts, Meetings and Calls are
			// read with their own field lists.
			var mod = GetInfoFor(itemType);
			int nDays = -1;
			// This may add AppointmentType to readProps before the view uses it; when details are
			// skipped that set is the shared minimal set.
			bool CheckSync = CheckSyncRecurItems(itemType, out nDays, readProps);

			view.PropertySet = readProps;
			FindItemsResults<Item> results;
			// Each page advances the offset to the server's next offset and reports progress; the
			// loop ends when the server says no more items are available.
			do {
				results = folder.FindItems(searchFilter, view);
				foreach (var item in results) {
					log.Debug("Exchange item found: " + item.Subject + ", LMT: " + GlobalOptions.MakeIsoDateTime(item.LastModifiedTime) + ", ID: " + item.Id);
					// Ensure all item details here
					if (CheckSync && item is Appointment && (item as Appointment).AppointmentType == AppointmentType.RecurringMaster) {
						log.Debug("Skip Recurring appointment master, will sync reccurrences ");
						continue;
					}
					TryReadItem(mod, itemType, item, res, readItemDetails);

					// DbgFirstOnly returns after the first item handed to TryReadItem, whether or
					// not it was accepted.
					if (AdapterOptions.B("DbgFirstOnly")) {
						log.Debug("Debug mode: limited to first item only");
						return res;
					}
				}
				if (results.NextPageOffset.HasValue) {
					view.Offset = results.NextPageOffset.Value;
					OnStatus("Read " + view.Offset + " of " + results.TotalCount);
				}
			} while (results.MoreAvailable);
			if (CheckSync) {
				// The window starts at updatedSince unless that is over a month ago, in which case
				// it starts 14 days before today. With updatedSince at MinValue and nDays 30, the
				// window runs from 14 days ago to 30 days ahead.
				var dtStart = updatedSince;
				if (updatedSince < DateTime.Now.AddMonths(-1)) {
					// too far in the past
					dtStart = DateTime.Now.Date.AddDays(-14);
				}
				var dtEnd = DateTime.Now.Date.AddDays(nDays);

				var calView = new CalendarView(dtStart, dtEnd);
				calView.PropertySet = readProps;
				// The calendar view reads the mailbox's default Calendar folder, not the root
				// folder, and only occurrences and exceptions in the window are kept, with no
				// modification-time filter.
				foreach (Appointment appt in Service.FindAppointments(WellKnownFolderName.Calendar, calView)) {
					if (appt.AppointmentType == AppointmentType.Occurrence || appt.AppointmentType == AppointmentType.Exception) {
						log.Debug("Exchange Calendar Occurrence item found: " + appt.Subject + ", LMT: " + GlobalOptions.MakeIsoDateTime(appt.LastModifiedTime) + ", ID: " + appt.Id);
						TryReadItem(mod, itemType, appt, res, readItemDetails);
					}
				}
			}
			return res;
		}

		/// <summary>
		/// Only Appointments, Contacts and Tasks have their own sets; every other type, including
		/// Accounts, Meetings and Calls, uses the email property set.
		/// </summary>
		private PropertySet GetItemPropertySet(string itemType) {
			switch (itemType) {
				case "Appointments":
					return appointmentPropertySet;
				case "Contacts":
					return contactPropertySet;
				case "Tasks":
					return taskPropertySet;
				default:
					return emailPropertySet;
			}
		}

		/// <summary>
		/// Meeting request, response and cancellation classes are accepted only when the localized
		/// short application name equals one particular value. Otherwise the accepted classes are
		/// plain and S/MIME notes, tasks, contacts, appointments and their subclasses, and the OLE
		/// class prefix.
		/// </summary>
		public static bool IsAcceptableItemClass(string itemClass) {
			if (VALRABEX.Common.Locale.Loc.SharedInstance.S("$appshortname") == "AESync365 Cloud") {
				if (itemClass == "IPM.Schedule.Meeting.Request"
					|| itemClass == "IPM.Schedule.Meeting.Resp.Neg"
					|| itemClass == "IPM.Schedule.Meeting.Resp.Pos"
					|| itemClass == "IPM.Schedule.Meeting.Resp.Tent"
					|| itemClass == "IPM.Schedule.Meeting.Canceled")
					return true;
			}
			return (itemClass == "IPM.Note"
				|| itemClass.StartsWith("IPM.Note.SMIME")
				|| itemClass == "IPM.Task"
				|| itemClass == "IPM.Contact"
				|| itemClass == "IPM.Appointment"
				|| itemClass.StartsWith("IPM.Appointment.")
				|| itemClass.StartsWith("IPM.OLE.CLASS"));
		}

		/// <summary>
		/// Binds each folder and recurses to its parent until the id is null or a folder has no
		/// display name, so a folder two levels below the top yields "\Top\Inbox". Each level costs
		/// one server call.
		/// </summary>
		public string GetFolderPath(FolderId fid) {
			if (fid == null) return "";
			var folder = Folder.Bind(Service, fid);
			var fName = folder.DisplayName;
			if (fName == null) return "";
			return GetFolderPath(folder.ParentFolderId) + "\\" + fName;
		}

		/// <summary>
		/// Any failure while walking the folder chain is logged and reported as "n/a".
		/// </summary>
		public string GetItemFolder(Item item) {
			try {
				var fid = item.ParentFolderId;
				return GetFolderPath(fid);
			}
			catch (Exception ex) {
				log.Debug("Error getting item folder: " + ex.Message);
			}
			return "n/a";
		}

		/// <summary>
		/// Binds the id with default properties and then lets ReadItemDetails load the type's
		/// property set. The result is null when the item fails the category, sensitivity, master,
		/// item class or folder checks, or when reading fails. A not-found item with SyncDeleted
		/// set instead yields a placeholder marked "_Deleted_".
		/// </summary>
		public override DataItem GetItemById(string strItemType, String id) {
			if (strItemType == "Folders") {
				return GetItemByIdFolders(strItemType, id);
			}

			DataItem item = null;
			PropertySet readProps = GetItemPropertySet(strItemType);
			int nDays;
			// CheckSyncRecurItems may add AppointmentType to the shared type property set returned
			// just above.
			bool CheckSync = CheckSyncRecurItems(strItemType, out nDays, readProps);
			var mod = GetInfoFor(strItemType);
			Item eItem = null;

			try {
				eItem = Item.Bind(Service, new ItemId(id));
				// Clearing eItem here makes the item look missing, so it produces no update.
				if (!CheckItemCategories(eItem)) {
					// This must be before change detection to prevent excessive updates
					log.Debug("Skipping Exchange item, categories do not match");
					if (GlobalOptions.VerboseSynchronizer) {
						log.Debug("Item Categories: " + eItem.Categories);
						log.Debug("ExchangeSelectCategory: " + AdapterOptions.S("ExchangeSelectCategory"));
						log.Debug("ExchangeIgnoreCategory: " + AdapterOptions.S("ExchangeIgnoreCategory"));
					}
					eItem = null;
				}
				if (eItem != null)
					if (!CheckItemSensitivity(eItem)) {
						log.Debug("Skipping Exchange item, item is private");
						eItem = null;
					}

				// The type test is false for a null eItem, so items already rejected above fall
				// through.
				if (CheckSync && eItem is Appointment && (eItem as Appointment).AppointmentType == AppointmentType.RecurringMaster) {
					log.Debug("Skip RecurringMaster, we sync only occurences.");
					eItem = null;
				}

			}
			catch (ServiceResponseException ex) {
				log.Debug("Exchange item not found or invalid, ID:" + id + ", reason: " + ex.Message);
				// ignore unfound records and remove from meta? Necessary in case of folder moves. Only when set SyncDeleted
				if (AdapterOptions.B("SyncDeleted") && ex.ErrorCode == ServiceError.ErrorItemNotFound) {
					// The placeholder has DontSave, so SaveItem ignores it, and its "_Deleted_"
					// key lets IsItemDeleted report it as deleted.
					item = new DataItem(mod, id, DateTime.Now);
					item.DontSave = true;
					item["_Deleted_"] = true;

					return item;
				}
				if (GlobalOptions.VerboseSynchronizer) {
					log.Debug(ex.Message, ex);
				}
			}
			catch (Exception ex) {
				log.Debug("Exchange item not found or invalid or connection problems, ID:" + id + ", reason: " + ex.Message);
				if (GlobalOptions.VerboseSynchronizer) {
					log.Debug(ex.Message, ex);
				}
			}
			if (eItem != null) {
				// Items of other classes found under a valid id are reported as not found.
				if (!IsAcceptableItemClass(eItem.ItemClass)) {
					return null;
				}
				// Verify item location.
				if (AdapterOptions.B("ExchangeMatchFolder") && Connector.RootFolder.UniqueId != eItem.ParentFolderId.UniqueId) {
					if (GlobalOptions.VerboseSynchronizer) {
						log.Debug("Item found, but in different folder. Assume it as removed, because ExchangeMatchFolder=y.");
					}
					item = null;
					return null;
				}
				item = new DataItem(mod, id, eItem.LastModifiedTime);
				try {
					ReadItemDetails(item, eItem, readProps, strItemType);
				} catch (Exception ex) {
					log.Debug(ex.Message);
					return null;
				}

				log.Debug("Exchange item found: " + eItem.Subject + ", LMT: " + GlobalOptions.MakeIsoDateTime(eItem.LastModifiedTime) + ", ID: " + eItem.Id);
			}

			return item;
		}

		/// <summary>
		/// Any bind failure gives null; a found folder yields a DataItem holding only its display
		/// name under "Name", stamped with the current local time.
		/// </summary>
		public DataItem GetItemByIdFolders(string strItemType, String id) {
			DataItem item = null;
			Folder eItem = null;
			try {
				eItem = Folder.Bind(Service, new FolderId(id));
			} catch (Exception ex) {
				log.Debug("GetItemByIdFolders: Item with id:" + id + " not found");
				if (GlobalOptions.VerboseSynchronizer) {
					log.Debug(ex.Message, ex);
				}
			}
			if (eItem != null) {
				item = new DataItem(GetInfoFor(strItemType), id, DateTime.Now);
				item["Name"] = eItem.DisplayName;
			}
			return item;
		}

		/// <summary>
		/// Property specs written as "0x..." or "{guid}..." are extended properties; any other name
		/// is a regular or pseudo property.
		/// </summary>
		static private bool IsExtendedPropertyDefinition(string propName) {
			return (propName.StartsWith("0x") || propName.StartsWith("{"));
		}


		/// <summary>
		/// Parses "0xID", "0xID:Type" or "{guid}:0xID:Type" into an extended property definition,
		/// with the type defaulting to String and a fixed default property-set GUID.
		/// "0x23:BinaryArray" gives id 35 of BinaryArray type within that GUID; "0x1000" gives id
		/// 4096 as a String defined by tag alone. A spec whose hex id does not parse returns null,
		/// and a type name that is not a MapiPropertyType member throws.
		/// </summary>
		static private ExtendedPropertyDefinition GetExtendedPropertyDefinitionByName(string propName) {
			Guid guid = new Guid("{00062004-0000-0000-C000-000000000046}");
			if (propName.StartsWith("{") && propName.IndexOf("}") > 0) {
				string guidValue = propName.Substring(0, propName.IndexOf("}") + 1);
				guid = new Guid(guidValue);
				// Skips the closing brace and the one separator after it, so "{guid}:0x8001"
				// leaves "0x8001".
				propName = propName.Substring(propName.IndexOf("}") + 2);
			}

			if (propName.StartsWith("0x")) {
				string[] parts = propName.Split(':');
				int propId;
				if (Int32.TryParse(parts[0].Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out propId)) {
					String typeName = "String";
					if (parts.Length > 1) {
						typeName = parts[1];
					}
					MapiPropertyType type = (MapiPropertyType)Enum.Parse(typeof(MapiPropertyType), typeName);
					ExtendedPropertyDefinition epd = null;
					// Ids of 32768 or more, and id 35, are built together with the GUID; lower ids
					// are built from the id alone.
					if (propId >= 32768 || propId == 35) {
						// Named properties must be defined with guid. This is required for lookup by Exchange.
						epd = new ExtendedPropertyDefinition(guid, propId, type);
					} else {
						epd = new ExtendedPropertyDefinition(propId, type);
					}
					return epd;
				}

			}
			return null;
		}

		/// <summary>
		/// Tries the spec parser first, then an extended definition in propSet whose string form
		/// equals the name, and otherwise falls back to a string property of that name in the
		/// PublicStrings set.
		/// </summary>
		static public ExtendedPropertyDefinition GetPropertyDefinitionByName(PropertySet propSet, String propName) {
			ExtendedPropertyDefinition epd = GetExtendedPropertyDefinitionByName(propName);
			if (null != epd)
				return epd;
			foreach (PropertyDefinitionBase pdb in propSet) {
				if (pdb is ExtendedPropertyDefinition) {
					ExtendedPropertyDefinition epd2 = pdb as ExtendedPropertyDefinition;
					if ((propName ?? "") == (epd2 + "")) {
						return epd2;
					}
				}
			}
			return new ExtendedPropertyDefinition(DefaultExtendedPropertySet.PublicStrings, propName, MapiPropertyType.String);
		}

		/// <summary>
		/// Reflects over the EWS class that matches the item type, using the same grouping as
		/// GetNewItemForType, and caches property name to type name per item type in itemProps.
		/// </summary>
		private Hashtable GetExchangeFieldsList(string itemType) {
			Hashtable items = (Hashtable)itemProps[itemType];
			if (items == null) {
				items = new Hashtable();
				Type t = null;
				if (itemType == "Accounts" || itemType == "Contacts")
					t = typeof(Contact);
				else if (itemType == "Tasks")
					t = typeof(Microsoft.Exchange.WebServices.Data.Task);
				else if (itemType == "Meetings" || itemType == "Calls" || itemType == "Appointments")
					t = typeof(Appointment);
				else
					t = typeof(EmailMessage);
				String fName;
				for (int i = 0; i < t.GetProperties().Length; i++) {
					fName = t.GetProperties()[i].Name.ToString();
					items[fName] = t.GetProperties()[i].PropertyType.ToString();
				}
				itemProps[itemType] = items;
			}
			return items;
		}

		private static string FixSmtpAddress(string str) {
			if (string.IsNullOrEmpty(str)) {
				return str;
			}
			if (str.ToUpper().StartsWith("SMTP:")) {
				str = str.Substring(5, str.Length - 5);
			}
			return str;
		}
		public static string ResolveSMTPAddress(EmailAddress addr) {
			if (addr == null)
				return "";
			// First things first, if the mailbox type is already SMTP, then return
			// the address
			if ("SMTP" == addr.RoutingType) {
				return FixSmtpAddress(addr.Address);
			}

			// If the address is null, what to do
			// Try to resolve the name
			if (addr.Address == null) {
				string name = addr.Name ?? "";
				int f = name.IndexOf("<");
				int t = name.IndexOf(">");
				int m = name.IndexOf("@");
				if (f >= 0 && t > 0 && m > 0 && t > m && m > f) {
					name = name.Substring(f + 1, t - f - 1);
				}
				return FixSmtpAddress(name);
			}

			// Try to resolve the address itself
			NameResolutionCollection coll = Adapter.Service.ResolveName(addr.Address);
			foreach (NameResolution res in coll) {
				if (res.Mailbox.RoutingType == "SMTP") {
					return FixSmtpAddress(res.Mailbox.Address);
				} else if (res.Mailbox.RoutingType == "EX") {
					if ((res.Mailbox.Name ?? "").IndexOf("@") > 0) {
						string name = res.Mailbox.Name;
						// Exchange 2003 format
						int f = name.IndexOf("(");
						int t = name.IndexOf(")");
						if (f >= 0 && t > 0 && t > f) {
							name = name.Substring(f + 1, t - f - 1);
						}

						return FixSmtpAddress(name);
					}
				}
			}
			// Else has to handled, uncaught is not supported
			if (addr.RoutingType == null && (!String.IsNullOrEmpty(addr.Address))) {
				return FixSmtpAddress(addr.Address);
			} else {
				return null;
			}
		}

		public static string ResolveSMTPName(EmailAddress addr) {
			if (addr == null)
				return "";

			string name = addr.Name;

			if (string.IsNullOrEmpty(name))	// !!! If there is no name, resolve it may resolve address, that should not be present in Name at all
															// In C# empty string is not null
				name = ResolveSMTPAddress(addr);
			name = name ?? "";

			if (name.IndexOf("<") > 0) {
				name = name.Substring(0, name.IndexOf("<"));
			}
			return name;
		}

		/// <summary>
		/// Produces "Name&lt;address&gt;" with no space; a null name gives just "&lt;address&gt;".
		/// </summary>
		public static string ResolveSMTPAddressName(EmailAddress addr) {
			if (addr == null)
				return "";
			return addr.Name + "<" + ResolveSMTPAddress(addr) + ">";
		}

		/// <summary>
		/// Joins resolved addresses with "; "; an entry that resolves to null adds an empty string
		/// after its separator.
		/// </summary>
		public static string ResolveSMTPAddresses(EmailAddressCollection addresses) {
			if (addresses == null)
				return "";
			String res = "";
			String pref = "";
			foreach (EmailAddress addr in addresses) {
				res += (pref + ResolveSMTPAddress(addr));
				pref = "; ";
			}
			return res;
		}
		/// <summary>
		/// Uses each display name, falling back to the resolved address when the name comes back
		/// empty, joined with "; ".
		/// </summary>
		public static string ResolveSMTPNames(EmailAddressCollection addresses) {
			if (addresses == null)
				return "";
			String res = "";
			String pref = "";
			foreach (EmailAddress addr in addresses) {
				string name = ResolveSMTPName(addr);
				if (string.IsNullOrEmpty(name)) {
					name = ResolveSMTPAddress(addr);
				}
				res += (pref + name);
				pref = "; ";
			}
			return res;
		}

		/// <summary>
		/// Joins "Name&lt;address&gt;" forms with "; ".
		/// </summary>
		public static string ResolveSMTPAddressNames(EmailAddressCollection addresses) {
			if (addresses == null)
				return "";
			String res = "";
			String pref = "";
			foreach (EmailAddress addr in addresses) {
				res += (pref + ResolveSMTPAddressName(addr));
				pref = "; ";
			}
			return res;
		}

		/// <summary>
		/// Static access to the options of the last constructed adapter.
		/// </summary>
		public static SynchAdapterOptions Options { get { return Adapter.AdapterOptions; } }

		/// <summary>
		/// Returns null when the contact has no entry for that slot, which ReadItemProperty stores
		/// as the field value.
		/// </summary>
		private String ResolveContactAddress(Contact contactItem, EmailAddressKey key) {
			EmailAddress address;
			if (contactItem.EmailAddresses.TryGetValue(key, out address)) {
				return ResolveSMTPAddress(address);
			}
			return null;

		}


		/// <summary>
		/// Compares the resolved current address, with null treated as empty, against the untrimmed
		/// new value. A different non-blank value replaces the slot's address; a blank value strips
		/// the slot's extended properties instead of removing the entry. When the slot is absent,
		/// only a non-blank value creates it.
		/// </summary>
		private void UpdateContactAddress(Contact contactItem, EmailAddressKey key, Object value) {
			EmailAddress address;
			string newValue = ("" + value).Trim();
			if (contactItem.EmailAddresses.TryGetValue(key, out address)) {
				if ((ResolveSMTPAddress(address) ?? "") != ("" + value)) {
					if (!string.IsNullOrEmpty(newValue)) {
						// Trying to remove address may cause exception later. Remove only additional attributes. ResolveSmtpAddress then return null.
						contactItem.EmailAddresses[key] = new EmailAddress("" + value);
					} else {
						// This approach was borrowed from ResolveAnrUpdateConflict()
						foreach (ExtendedPropertyDefinition epd in EmailExtendedProperties[key]) {
							contactItem.RemoveExtendedProperty(epd);
						}
					}
				}
			} else {
				if (!string.IsNullOrEmpty(newValue)) {
					contactItem.EmailAddresses[key] = new EmailAddress("" + value);
				}
			}
		}

		/// <summary>
		/// Parses the bracket of "Name[selector]". A quoted selector gives a string, a leading
		/// digit an int (0 when the rest does not parse), and a known "Enum.Value" key its enum
		/// value, so "PhoneNumbers[PhoneNumberKey.MobilePhone]" selects that key. The bracket must
		/// not be the first character; without a bracket, or with an unresolved selector, it
		/// returns null.
		/// </summary>
		private object[] GetItemPropertySelector(string propName, object exchangeItem, PropertySet propSet, string itemType) {
			int ix1 = propName.IndexOf("[");
			int ix2 = propName.IndexOf("]");
			if (ix1 > 0 && ix2 > ix1) {
				string property = propName.Substring(0, ix1); // Not used
				string selector = propName.Substring(ix1 + 1, ix2 - ix1 - 1);
				object selValue = null;
				// For now only strings and integeres are supported
				if (selector.IndexOf("\"") == 0 || selector.IndexOf("'") == 0) {
					selValue = selector.Trim('"', '\'');
				} else if (selector[0] >= '0' && selector[0] <= '9') {
					int tmp = 0;
					Int32.TryParse(selector, out tmp);
					selValue = tmp;
				} else if (knownEnumValues.Contains(selector)) {
					selValue = knownEnumValues[selector];
				}
				else {
					log.Debug("Unresolved selector: " + selector + " in property: " + propName);
					return null;
				}
				return new object[] { selValue };
			}
			return null;
		}

		/// <summary>
		/// Splits a path on dots outside brackets by turning inner dots into '&amp;' first and back
		/// afterwards. "PhysicalAddresses[PhysicalAddressKey.Business].City" becomes
		/// "PhysicalAddresses[PhysicalAddressKey.Business]" and "City".
		/// </summary>
		private string[] SplitPropertyParts(string propName) {
			bool insideBrackets = false;
			string prepared = "";
			for (int i = 0; i < propName.Length; i++) {
				var c = propName[i];
				if (c == '[') {
					insideBrackets = true;
				} else if (c == '.') {
					if (insideBrackets) {
						c = '&';
					}
				} else if (c == ']') {
					insideBrackets = false;
				}
				prepared += c;
			}
			string[] parts = prepared.Split('.');
			var togrep = new List<string>();
			foreach (string word in parts) {
				togrep.Add(word.Replace('&', '.'));
			}

			return togrep.ToArray();
		}

		/// <summary>
		/// Loads custom property
		/// </summary>
		/// <param name="propName"></param>
		/// <param name="exchangeItem"></param>
		/// <param name="propSet"></param>
		/// <returns></returns>
		private object ReadItemProperty(string propName, object exchangeItem, PropertySet propSet, string itemType, object[] selector) {
			// Plain read that never creates missing collection entries.
			return ReadItemProperty(propName, exchangeItem, propSet, itemType, selector, false);
		}

		/// <summary>
		/// Resolves one path step in this order: the three contact address pseudo-properties, then
		/// a public CLR property of the object, then an extended property of an Item. Reflection
		/// errors are logged only in verbose mode and leave the value null.
		/// </summary>
		private object ReadItemProperty(string propName, object exchangeItem, PropertySet propSet, string itemType, object[] selector, bool createEntryIfNeeded) {
			PropertyInfo pi = exchangeItem.GetType().GetProperty(propName);
			object value = null;
			if (propName == "Email1Address" && exchangeItem is Contact) {
				value = ResolveContactAddress(exchangeItem as Contact, EmailAddressKey.EmailAddress1);
			} else if (propName == "Email2Address" && exchangeItem is Contact) {
				value = ResolveContactAddress(exchangeItem as Contact, EmailAddressKey.EmailAddress2);
			} else if (propName == "Email3Address" && exchangeItem is Contact) {
				value = ResolveContactAddress(exchangeItem as Contact, EmailAddressKey.EmailAddress3);
			} else if (null != pi) {
				string retType = pi.PropertyType.ToString();
				//Hacks:
				try {
					// DateTime properties are read directly with whatever selector was passed; an
					// empty selector array reads the property normally.
					if (retType.Equals("System.DateTime")) { value = pi.GetValue(exchangeItem, selector); }
					else if (selector != null && selector.Length > 0) {
						if (pi.GetIndexParameters().Length > 0) {
							// ugly way to detect indexed property ========= !!! to be moved elsewhere
							value = pi.GetValue(exchangeItem, selector);
						} else {
							// For a non-indexed collection, the selector is checked with Contains
							// and the entry fetched through get_Item. When createEntryIfNeeded is
							// set, a missing entry is first created with the default constructor
							// of set_Item's value parameter type, which is how writes to nested
							// paths get a target.
							object collection = pi.GetValue(exchangeItem, new object[0]);
							if (collection != null) {
								MethodInfo mi = collection.GetType().GetMethod("Contains");
								if (null != mi) {
									bool hasEntry = (bool)mi.Invoke(collection, selector);
									if (!hasEntry && createEntryIfNeeded) {
										MethodInfo setItem = collection.GetType().GetMethod("set_Item");
										if (null != setItem && setItem.GetParameters().Count() == 2) {
											ConstructorInfo ci = setItem.GetParameters()[1].ParameterType.GetConstructor(new Type[0]);
											if (null != ci) {
												// Containing type has to have default constructor
												object newEntry = ci.Invoke(new object[0]);
												List<object> args = new List<object>();
												args.AddRange(selector);
												args.Add(newEntry);
												setItem.Invoke(collection, args.ToArray());
												hasEntry = true;
											}
										}
									}
									if (hasEntry) {
										value = collection.GetType().GetMethod("get_Item").Invoke(collection, selector);
									}
								}
							}
						}
					} else {
						// A null selector, which GetItemPropertySelector returns for an unresolved
						// bracket, reads the whole property.
						value = pi.GetValue(exchangeItem, selector);
					}
				} catch (Exception ex) {
					if (GlobalOptions.VerboseFieldValues) {
						log.Debug("Cannot read Exchange item property :" + propName + " ex:" + ex.Message);
					}
				}
			} else if (exchangeItem is Item) {
				// Extended property
				ExtendedPropertyDefinition epd = GetPropertyDefinitionByName(propSet, propName);
				if (null == epd) {
					//still null
					if (GlobalOptions.VerboseFieldValues) {
						log.Debug("Property not found: " + propName);
					}
				} else {
					object epdval;
					if ((exchangeItem as Item).TryGetProperty(epd, out epdval)) {
						if (GlobalOptions.VerboseFieldValues) {
							log.Debug(propName + "=E=" + epdval);
						}
						value = epdval;
					} else {
						// When the typed lookup fails for a named id or the clean global object
						// id, the loaded extended properties are scanned by id alone and the last
						// match wins. Byte arrays become lowercase hex with two characters per
						// byte, so bytes 0x0A and 0xFF give "0aff", the format FindItems and
						// GetObjectIdStringFromUid convert back.
						if ((exchangeItem as Item).ExtendedProperties.Count > 0 && (epd.Id >= 0x8000 || epd.Id == PidLidCleanGlobalObjectId.Id)) {
							// dirty hack for binary array.
							foreach (var ep in (exchangeItem as Item).ExtendedProperties) {
								if (ep.PropertyDefinition.Id == epd.Id) {
									if (ep.Value is byte[]) {
										byte[] bArr = (ep.Value as byte[]);
										StringBuilder hex = new StringBuilder(bArr.Length * 2);
										foreach (byte b in bArr) {
											hex.AppendFormat("{0:x2}", b);
										}
										value = hex.ToString();
									} else {
										value = ep.Value;

									}
								}
							}
						} else
							if (GlobalOptions.VerboseFieldValues) {
								log.Debug(propName + "=nil");
							}
					}
				}
			}
			return value;
		}

		/// <summary>
		/// Converts the value to the target type, then writes it through an indexed setter, a
		/// collection's set_Item, a writable property or a set_ method, in that order. Blank
		/// strings become null first. It returns true only for the address, attachment and attendee
		/// collection paths; other writes return false even on success, and errors are logged, not
		/// thrown.
		/// </summary>
		private bool SetItemProperty(string propName, object value, object exchangeItem, PropertySet propSet, string itemType, object[] selector) {
			PropertyInfo pi = exchangeItem.GetType().GetProperty(propName);
			if (propName == "Email1Address" && exchangeItem is Contact) {
				UpdateContactAddress(exchangeItem as Contact, EmailAddressKey.EmailAddress1, value);
			} else if (propName == "Email2Address" && exchangeItem is Contact) {
				UpdateContactAddress(exchangeItem as Contact, EmailAddressKey.EmailAddress2, value);
			} else if (propName == "Email3Address" && exchangeItem is Contact) {
				UpdateContactAddress(exchangeItem as Contact, EmailAddressKey.EmailAddress3, value);
			} else if (null != pi) {
				if (value is string && string.IsNullOrEmpty(("" + value).Trim())) {
					value = null;
				}
				string retType = pi.PropertyType.ToString();
				try {
					if (retType.Equals("System.DateTime")) {
						if (value is string) {
							// Convert.ToDateTime parses with the current culture.
							value = Convert.ToDateTime(value as string);	// DateTime always has a time part even if is an empty default value or was converted from date only.
						}
					} else if (retType.Equals("System.Nullable`1[System.DateTime]")) {
						// DBNull and null clear a nullable date; any other non-DateTime value is
						// parsed from its string form.
						if (value is System.DBNull || value == null) {
							value = null;
						} else {
							DateTime dt = DateTime.MinValue;
							if (value is DateTime) {
								dt = (DateTime)value;
							} else {
								dt = Convert.ToDateTime("" + value);	// DateTime always has a time part even if is an empty default value or was converted from date only.
							}
							value = dt;
						}
					} else if (retType.Equals("Microsoft.Exchange.WebServices.Data.MessageBody")) {
						// To prevent epmpty bodies
						if (!string.IsNullOrEmpty("" + value)) {
							// Non-empty text is always stored as an HTML body, and empty text
							// becomes null.
							value = new MessageBody { BodyType = BodyType.HTML, Text = "" + value };
						} else {
							value = null;
						}
					} else if (retType.Equals("Microsoft.Exchange.WebServices.Data.EmailAddress")) {
						if (value is string) {
							EmailAddress addr = new EmailAddress();
							addr.Address = value as String;
							value = addr;
						}
					} else if (retType.Equals("Microsoft.Exchange.WebServices.Data.EmailAddressCollection")) {
						if (value is string) {
							PropertyInfo piec = exchangeItem.GetType().GetProperty(propName);
							if (null != piec) {
								EmailAddressCollection ec = (EmailAddressCollection)piec.GetValue(exchangeItem, null);
								// To, Cc and Bcc strings are split on ',' and ';', and blank
								// entries are skipped. The collection is cleared first, so the
								// string replaces the whole list.
								ec.Clear();
								String[] addrs = (value as String).Split(new char[] { ',', ';' });
								foreach (String s in addrs) {
									String addr = s.Trim();
									// Various sources require emtpy addresses to be skipped
									if (addr.Length > 0) {
										ec.Add(new EmailAddress(addr));
									}
								}
								return true;
							}
						}
					} else if (retType.Equals("Microsoft.Exchange.WebServices.Data.AttachmentCollection")) {
						if (value is string) {
							PropertyInfo piec = exchangeItem.GetType().GetProperty(propName);
							if (null != piec) {
								AttachmentCollection ec = (AttachmentCollection)piec.GetValue(exchangeItem, null);
								// Each entry is taken as a file path for AddFileAttachment, and
								// the existing attachments are not cleared first.
								String[] addrs = (value as String).Split(new char[] { ',', ';' });
								foreach (String s in addrs) {
									String addr = s.Trim();
									if (addr.Length > 0) {
										ec.AddFileAttachment(addr);
									}
								}
								return true;
							}
						}
					} else if (retType.Equals("Microsoft.Exchange.WebServices.Data.AttendeeCollection")) {
						if (value is string) {
							PropertyInfo piec = exchangeItem.GetType().GetProperty(propName);
							if (null != piec) {
								AttendeeCollection ec = (AttendeeCollection)piec.GetValue(exchangeItem, null);
								// Like the address collections, attendees are cleared and rebuilt
								// from the string split on ',' and ';', skipping blanks.
								ec.Clear();
								String[] addrs = (value as String).Split(new char[] { ',', ';' });
								foreach (String s in addrs) {
									String addr = s.Trim();
									if (addr.Length > 0) {
										ec.Add(addr);
									}
								}
								return true;
							}
						}
					} else if (retType.Equals("System.Boolean")) {
						if (value is string) {
							// Convert.ToBoolean accepts only "True" or "False" in any case; other
							// text throws and is logged by the catch below.
							value = Convert.ToBoolean(value as string);
						}
					} else if (retType.Equals("System.Int32")) {
						if (value is string) {
							value = Convert.ToInt32(value as string);
						}
					}
					if (selector != null && selector.Length > 0) {
						if (pi.GetIndexParameters().Length > 0) {
							// ugly way to detect indexed property ========= !!! to be moved elsewhere
							pi.SetValue(exchangeItem, value, selector);
						} else {
							// A missing collection is created with its default constructor and
							// stored on the object before the entry is set.
							object collection = pi.GetValue(exchangeItem, new object[0]);
							if (collection == null) {
								// If the target object doesn't exist, create one
								ConstructorInfo ci = pi.PropertyType.GetConstructor(new Type[0]);
								if (null != ci) {
									collection = ci.Invoke(new object[0]);
									if (collection != null) {
										pi.SetValue(exchangeItem, collection, new object[0]);
									}
								}
							}
							if (collection != null) {
								// Contains only confirms the collection has keyed access; set_Item
								// is called whether or not the key already exists.
								MethodInfo mi = collection.GetType().GetMethod("Contains");
								if (null != mi) {
									List<object> args = new List<object>();
									args.AddRange(selector);
									args.Add(value);
									collection.GetType().GetMethod("set_Item").Invoke(collection, args.ToArray());
								}
							}
						}
					} else if (pi.CanWrite) {
						// String to enum hack
						// Enums have to be casted explicitly, otherwise Setting property as an Object
						// Will give "Invalid cast" exception
						if (pi.PropertyType.IsEnum && value is string) {
							value = Enum.Parse(pi.PropertyType, value as string);
						}
						pi.SetValue(exchangeItem, value, selector);
					} else {
						MethodInfo setter = exchangeItem.GetType().GetMethod("set_" + propName);
						if (null != setter) {
							setter.Invoke(exchangeItem, new Object[] { value });
						}
					}
				} catch (Exception ex) {
					log.Debug("Cannot set Exchange item property :" + propName + " ex:" + ex.Message);
				}
			} else if (exchangeItem is Item) {
				// Extended property
				ExtendedPropertyDefinition epd = GetPropertyDefinitionByName(propSet, propName);
				if (null == epd) {
					//still null
					log.Debug("Skip NULL Value: " + propName);
				} else {
					// A null value leaves an existing extended property unchanged rather than
					// removing it.
					if (value != null) {
						(exchangeItem as Item).SetExtendedProperty(epd, value);
					} else if (GlobalOptions.VerboseFieldValues) {
						log.Debug("Property not found: " + propName);
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Splits off a bracket selector, then reads the bare property name; createIfNeeded is
		/// passed on so nested writes can create missing collection entries.
		/// </summary>
		private object ReadItemPropertyPart(string propName, object exchangeItem, PropertySet propSet, string itemType, bool createIfNeeded) {
			object[] selector = new object[] { };
			if (propName.IndexOf("[") > 0) {
				selector = GetItemPropertySelector(propName, exchangeItem, propSet, itemType);
				propName = propName.Substring(0, propName.IndexOf("["));
			}
			return ReadItemProperty(propName, exchangeItem, propSet, itemType, selector, createIfNeeded);
		}

		/// <summary>
		/// Same selector handling as ReadItemPropertyPart, ending in the typed write.
		/// </summary>
		private bool SetItemPropertyPart(string propName, object value, object exchangeItem, PropertySet propSet, string itemType) {
			object[] selector = new object[] { };
			if (propName.IndexOf("[") > 0) {
				selector = GetItemPropertySelector(propName, exchangeItem, propSet, itemType);
				propName = propName.Substring(0, propName.IndexOf("["));
			}
			return SetItemProperty(propName, value, exchangeItem, propSet, itemType, selector);
		}

		/// <summary>
		/// Loads item property by name
		/// </summary>
		/// <param name="propName"></param>
		/// <param name="exchangeItem"></param>
		/// <param name="propSet"></param>
		/// <returns></returns>
		private object ReadItemProperty(string propName, object exchangeItem, PropertySet propSet, string itemType) {
			// Each path part is read from the previous part's result; once a part yields null the
			// rest are skipped and null is returned. For
			// "PhysicalAddresses[PhysicalAddressKey.Business].City" the collection entry is read
			// first, then its City.
			String[] parts = SplitPropertyParts(propName);
			object item = exchangeItem;

			foreach (var part in parts) {
				if (item != null) {
					item = ReadItemPropertyPart(part, item, propSet, itemType, false);
				}
			}
			return item;
		}
		/// <summary>
		/// Texts of 64 characters or more are cut to their first 64 plus "...", so a 70-character
		/// text becomes 67 characters.
		/// </summary>
		private string StrItemValue(string txt) {
			if (string.IsNullOrEmpty(txt))
				return txt;
			if (txt.Length < 64)
				return txt;
			var buf = txt.Substring(0, 64);
			return buf + "...";
		}

		/// <summary>
		/// Writes with AlwaysOverwrite, and for appointments with SendToNone, retrying under the
		/// same count and interval options as reads. On Exchange 2007 SP1 a non-master appointment
		/// without a start time zone first gets the service's time zone.
		/// </summary>
		public void UpdateItem(Item eItem) {
			int retryCount = AdapterOptions.I("MaxExchangeReadRetryCount", 5);
			int retryIntervalMs = AdapterOptions.I("ExchangeReadRetryInterval", 5000);

			for (int retry = 0; retry < retryCount; retry++) {
				try {
					if (eItem is Appointment) {
						var appt = eItem as Appointment;
						if (appt.Service.RequestedServerVersion == ExchangeVersion.Exchange2007_SP1 &&
							appt.StartTimeZone == null && appt.AppointmentType != AppointmentType.RecurringMaster) {
							appt.StartTimeZone = appt.Service.TimeZone;
						}
						appt.Update(ConflictResolutionMode.AlwaysOverwrite, SendInvitationsOrCancellationsMode.SendToNone);
					} else {
						eItem.Update(ConflictResolutionMode.AlwaysOverwrite);
					}
				}
				catch (Exception ex) {
					log.Debug("error: problem updating Exchange Item : attempt(" + (retry + 1) + "): " + ex.Message);
					System.Threading.Thread.Sleep(retryIntervalMs);
					if (retry + 1 == retryCount) {
						// After the last failed try the exception is rethrown, and SaveItem's
						// catch logs it and passes it on.
						throw ex;
					}
					continue;
				}
				break;
			}
		}
		/// <summary>
		/// For existing appointments the time zone is written only when the connection impersonates
		/// by SMTP address and the organizer's address equals it, ignoring case; errors in that
		/// check are logged and the zone is still set. The zone is the global one unless
		/// TimeZoneCode names a system zone, and the end zone is copied only for server versions
		/// other than 2007 SP1.
		/// </summary>
		private void EnsureTimeZone(Appointment appt, bool thisIsNewItem) {
			if (!thisIsNewItem) {
				// Invitations are read into context of an organizer.
				// Only organizer may change time zone.
				// Invitees should not try to save timezone
				// Same for Outlook: it grays out fields of the calendar item for invitees
				try {
					if (Connector.Service.ImpersonatedUserId.IdType == ConnectingIdType.SmtpAddress) {
						if (appt.Organizer != null && appt.Organizer.Address != null) {
							string connAddr = Connector.Service.ImpersonatedUserId.Id.ToLower();
							string organizer = appt.Organizer.Address.ToLower();
							if (connAddr != organizer) {
								return;
							}
						}
					}
				} catch (Exception ex) {
					log.Debug("error checking organizer of the appointment: " + ex.Message);
				}
			}
			try {
				TimeZoneInfo tmz = GlobalOptions.SharedInstance.GetTimeZone();
				if (AdapterOptions.IsSet("TimeZoneCode")) {
					tmz = TimeZoneInfo.FindSystemTimeZoneById(AdapterOptions.S("TimeZoneCode"));
				}
				appt.StartTimeZone = tmz;
				if (appt.Service.RequestedServerVersion != ExchangeVersion.Exchange2007_SP1) {
					appt.EndTimeZone = appt.StartTimeZone;
				}
			}
			catch (Exception ex) {
				if (GlobalOptions.VerboseRules) {
					log.Debug("Error setting time zone", ex);
				}
			}
		}

		/// <summary>
		/// Works only on the item cached by an earlier read or save. Categories and the read flag
		/// are applied, and a single update plus rebind happens only if one of them changed, which
		/// also refreshes the DataItem's modification time and cached item.
		/// </summary>
		public override void MarkItemArchived(DataItem dataItem) {
			bool MarkSaved = false;
			Item eItem = dataItem["_Item"] as Item;
			if (eItem == null) {
				return;
			}
			if (!string.IsNullOrEmpty(AdapterOptions.S("ExchangeAssignCategory"))) {
				if (EnsureItemCategories(eItem, AdapterOptions.S("ExchangeAssignCategory"))) {
					MarkSaved = true;
					log.Debug("Update Exchange item categories: " + AdapterOptions.S("ExchangeAssignCategory"));
				}
			}
			if (AdapterOptions.B("MarkRead") && eItem is EmailMessage && !(eItem as EmailMessage).IsRead) {
				(eItem as EmailMessage).IsRead = true;
				MarkSaved = true;
			}
			if (MarkSaved) {

				UpdateItem(eItem);
				eItem = Item.Bind(Service, new ItemId(dataItem.Id));
				dataItem.LastModificationTime = eItem.LastModifiedTime;
				dataItem["_Item"] = eItem;
				log.Debug("Exchange item updated: , LMT: " + GlobalOptions.MakeIsoDateTime(eItem.LastModifiedTime));
			}
		}

		/// <summary>
		/// Contacts and Leads are named "First Last Company", trimmed only at the ends, so a
		/// missing last name leaves two inner spaces. Other types use Subject, and Appointments
		/// append the local start time in parentheses when Start holds a DateTime.
		/// </summary>
		public override void SetDataItemName(DataItem dataItem) {
			var sitemType = dataItem.ItemType;
			if (sitemType == "Contacts" || sitemType == "Leads") {
				dataItem.Name = (dataItem["FirstName"] + " " + dataItem["LastName"] + " " + dataItem["CompanyName"]).Trim();
			} else {
				dataItem.Name = dataItem["Subject"] + "";
				if (sitemType == "Appointments") {
					if (dataItem["Start"] != null && dataItem["Start"] is DateTime) {
						dataItem.Name += " (" + ((DateTime)dataItem["Start"]).ToLocalTime() + ")";
					}
				}
			}
		}

		/// <summary>
		/// Caches the item, loads the type's property set onto it when that set is not the
		/// first-class base set, then stores each module field's value under field.name, read
		/// through accessAs when given.
		/// </summary>
		private void ReadItemDetails(DataItem dataItem, Item exchangeItem, PropertySet propSet, string itemType) {
			dataItem["_Item"] = exchangeItem;
			Hashtable htFieldsList = GetExchangeFieldsList(itemType);

			// Fetch custom extended properties
			if (!propSet.Equals(BasePropertySet.FirstClassProperties)) {
				exchangeItem.Load(propSet);
			}
			foreach (ModuleField field in dataItem.Module.fields) {
				String fieldName = field.name;
				if (!string.IsNullOrEmpty(field.accessAs)) {
					fieldName = field.accessAs;
				}
				object value = ReadItemProperty(fieldName, exchangeItem, propSet, itemType);
				dataItem[field.name] = value;
			}
			SetDataItemName(dataItem);
		}

		/// <summary>
		/// Walks the dotted path like the read version, but reads intermediate parts with entry
		/// creation turned on, so writing "PhysicalAddresses[PhysicalAddressKey.Business].City" can
		/// create the Business entry first. Only the last part is written.
		/// </summary>
		private object SetItemProperty(String propName, object value, object exchangeItem, PropertySet propSet, string itemType) {
			String[] parts = SplitPropertyParts(propName);
			object item = exchangeItem;

			int i = 0;
			foreach (var part in parts) {
				i++;
				if (i == parts.Length) {
					item = SetItemPropertyPart(part, value, item, propSet, itemType);
				} else if (item != null) {
					item = ReadItemPropertyPart(part, item, propSet, itemType, true);
				} else {
					log.Debug("Unable to set property: " + propName);
				}
			}

			return item;
		}

		/// <summary>
		/// The write target is writeAs, else accessAs, else the field name; writeAs "-" marks a
		/// read-only field that is skipped. Each field's error is logged and the loop continues
		/// with the next field.
		/// </summary>
		private void WriteItemDetails(DataItem dataItem, Item exchangeItem, PropertySet propSet, string itemType) {
			Hashtable htFieldsList = GetExchangeFieldsList(itemType);
			foreach (ModuleField Ifield in dataItem.Module.fields) {
				string name = Ifield.name;
				object value = dataItem[Ifield.name];
				if (!string.IsNullOrEmpty(Ifield.writeAs)) {
					name = Ifield.writeAs;
				} else if (!string.IsNullOrEmpty(Ifield.accessAs)) {
					name = Ifield.accessAs;
				}
				try {
					if (Ifield.writeAs == "-") continue;	// Do not write readonly fields
					SetItemProperty(name, value, exchangeItem, propSet, itemType);
					if (GlobalOptions.VerboseFieldValues) {
						log.Debug(name + "=" + Loc.Limit(value + "", 64, false));
					}
				} catch (Exception ex) {
					log.Debug("Error setting property: " + name + ": " + ex.Message);
				}
			}
		}

		#region ISynchAdapter Members
		/// <summary>
		/// Substring search on the first contact address only.
		/// </summary>
		public List<string> FindContactsByEmail(string emailAddr, int maxItems) {
			Hashtable hash = new Hashtable();
			hash["Email1Address"] = emailAddr;
			return new List<string>(FindItems("Contacts", hash, maxItems));
		}

		/// <summary>
		/// Messages match exactly one of three note classes; every other type matches its single
		/// class from GetItemTypeFor, so Accounts search contacts.
		/// </summary>
		private SearchFilter GetItemSearchFilter(string itemType) {
			var itemclass = GetItemTypeFor(itemType);
			if (itemclass == "IPM.Note") {
				SearchFilter.SearchFilterCollection orCollection = new SearchFilter.SearchFilterCollection(LogicalOperator.Or); //Build the collection with an “Or” operator
				SearchFilter.IsEqualTo sf = new SearchFilter.IsEqualTo(ItemSchema.ItemClass, "IPM.Note");
				orCollection.Add(sf);
				sf = new SearchFilter.IsEqualTo(ItemSchema.ItemClass, "IPM.Note.SMIME");
				orCollection.Add(sf);
				sf = new SearchFilter.IsEqualTo(ItemSchema.ItemClass, "IPM.Note.SMIME.MultipartSigned");
				orCollection.Add(sf);
				return orCollection;
			}
			return new SearchFilter.IsEqualTo(ItemSchema.ItemClass, itemclass);
		}
		/// <summary>
		/// Performs a search for items by the specified search criteria.
		/// </summary>
		/// <param name="searchValues">Collection of search values to use in FieldName/Value pairs</param>
		/// <returns>List of IDs of items found in the search</returns>
		public override string[] FindItems(string itemType, Hashtable searchValues, int maxItems) {
			List<string> ret = new List<string>();
			if (maxItems <= 0) {
				maxItems = 1000;
			}
			ItemView view = new ItemView(maxItems, 0);
			view.OrderBy.Add(ItemSchema.LastModifiedTime, SortDirection.Descending);
			PropertySet exProps = GetItemPropertySet(itemType);
			view.PropertySet = GetItemPropertySet(itemType);

			// Build search filter with multiple options
			SearchFilter.SearchFilterCollection searchFilter = new SearchFilter.SearchFilterCollection(LogicalOperator.And);
			searchFilter.Add(GetItemSearchFilter(itemType));
			foreach (string key in searchValues.Keys) {
				object value = searchValues[key];

				PropertyDefinitionBase epd = null;
				if (key == "Email1Address") {
					epd = ContactSchema.EmailAddress1;
				} else if (key == "Email2Address") {
					epd = ContactSchema.EmailAddress2;
				} else if (key == "Email3Address") {
					epd = ContactSchema.EmailAddress3;
				} else if (key == "Start" && itemType == "Appointments") {
					epd = AppointmentSchema.Start;
				} else if (key == "End" && itemType == "Appointments") {
					epd = AppointmentSchema.End;
				} else {
					epd = GetPropertyDefinitionByName(exProps, key);
				}

				// The global object id key is matched exactly, after turning its hex text into the
				// base64 form used in the filter.
				if (key == "0x23:BinaryArray") {
					SearchFilter.IsEqualTo filter = new SearchFilter.IsEqualTo();
					filter.PropertyDefinition = PidLidCleanGlobalObjectId;
					filter.Value = GetObjectIdStringFromUid("" + value);
					searchFilter.Add(filter);
				} else if (value is string) {
					SearchFilter.ContainsSubstring filter = new SearchFilter.ContainsSubstring(epd, value as string);
					searchFilter.Add(filter);
				} else {
					SearchFilter.IsEqualTo filter = new SearchFilter.IsEqualTo(epd, value);
					searchFilter.Add(filter);
				}
			}

			var mod = GetInfoFor(itemType);

			// Only the connector's root folder is searched, not its subfolders.
			Folder folder = Folder.Bind(Connector.Service, Connector.RootFolder);
			FindItemsResults<Item> results;
			do {
				results = folder.FindItems(searchFilter, view); // This serarch finds only first class props!
				foreach (var item in results) {
					ret.Add(item.Id.UniqueId);
				}
				if (results.NextPageOffset.HasValue) {
					view.Offset = results.NextPageOffset.Value;
				}
			} while (results.MoreAvailable);

			return ret.ToArray();
		}

		/// <summary>
		/// Reads hex pairs into bytes and encodes them as base64, so "0aff" gives bytes 0x0A and
		/// 0xFF and then "Cv8="; an odd trailing character is ignored.
		/// </summary>
		private string GetObjectIdStringFromUid(string id) {
			byte[] bytes = new byte[id.Length / 2];
			for (int i = 0; i < id.Length / 2; i++) {
				byte dByte = byte.Parse(id.Substring(i * 2, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
				bytes[i] = dByte;
			}
			return Convert.ToBase64String(bytes);
		}
		/// <summary>
		/// Copying or moving is delegated to the connector.
		/// </summary>
		public void CopyTo(Item item, string folder, bool move) {
			Connector.CopyTo(item, folder, move);
		}

		#endregion

		#region Relations
		/// <summary>
		/// Relations are accepted without any server change.
		/// </summary>
		public override bool RelateItems(string relationId, DataItem fromItem, DataItem toItem) {
			return true;

		}
		#endregion

		/// <summary>
		/// With a cached item, it counts as deleted only when its parent is the Deleted Items
		/// folder, which is bound on every call. Without one, the "_Deleted_" placeholder from
		/// GetItemById counts as deleted.
		/// </summary>
		public override bool IsItemDeleted(DataItem di) {
			Item ei = di["_Item"] as Item;
			if (ei != null) {
				Folder f = Folder.Bind(Service, WellKnownFolderName.DeletedItems);
				log.Debug("Exchange Item folder id is: " + ei.ParentFolderId);
				log.Debug("Deleted folder id is: " + f.Id);

				if (ei.ParentFolderId.UniqueId == f.Id.UniqueId) {
					// Item is in deleted items folder
					log.Debug("Exchange item was deleted!");
					return true;
				}
			}
			else if (di.ContainsKey("_Deleted_")) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Deletes one item by id, or every id listed one per line in ioFileName, or, when both are
		/// empty, every item in the root folder. Deletion is hard unless moveToDeletedItems is set.
		/// In file mode each failure is logged and skipped, and the summary compares successes with
		/// non-blank lines.
		/// </summary>
		public static void DeleteExchangeItems(String itemId, String ioFileName, SynchAdapter adapter, bool moveToDeletedItems) {
			DeleteMode mode = DeleteMode.HardDelete;
			if (moveToDeletedItems) {
				mode = DeleteMode.MoveToDeletedItems;
			}
			if (!string.IsNullOrEmpty(itemId)) {
				Item item = Item.Bind((adapter as ExchangeAdapter).Connector.Service, new ItemId(itemId));
				if (item != null) {
					if (item is Appointment) {
						(item as Appointment).Delete(mode, SendCancellationsMode.SendToNone);
					} else {
						item.Delete(mode);
					}
				}
			} else {
				if (!string.IsNullOrEmpty(ioFileName)) {

					string[] ids = File.ReadAllLines(ioFileName);

					int i = 1;
					int d = 0;
					foreach (var id in ids) {
						string tr = (id ?? "").Trim();
						if (!string.IsNullOrEmpty(tr)) {
							Console.WriteLine("Deleting E " + i);
							log.Debug("Deleting E: " + i + ":" + tr);
							i++;
							try {
								Item item = Item.Bind((adapter as ExchangeAdapter).Connector.Service, new ItemId(tr));
								if (item != null) {
									if (item is Appointment) {
										(item as Appointment).Delete(mode, SendCancellationsMode.SendToNone);
									} else {
										item.Delete(mode);
									}
									d++;
								} else {
									Console.WriteLine("Already deleted");
									log.Debug("Already deleted");
								}
							}
							catch (Exception ex) {
								log.Debug("Err: " + ex.Message);
								Console.WriteLine("Err: " + ex.Message);
							}
						}
					}
					log.Debug(d + " : of " + (i - 1) + " items deleted from Exchange");
					Console.WriteLine(d + " : of " + (i - 1) + " items deleted from Exchange");
				} else {
					// Nothing to delete?. Delete all items in cloud folder...
					var folder = Folder.Bind((adapter as ExchangeAdapter).Connector.Service, (adapter as ExchangeAdapter).Connector.RootFolder);
					// A single view of up to Int16.MaxValue ids is read, without paging.
					var view = new ItemView(Int16.MaxValue);
					view.PropertySet = BasePropertySet.IdOnly;
					foreach (var eItem in folder.FindItems(view)) {
						if (eItem is Appointment) {
							(eItem as Appointment).Delete(mode, SendCancellationsMode.SendToNone);
						} else {
							eItem.Delete(mode);
						}
					}
				}
			}
		}
		/// <summary>
		/// Hard-deletes every direct subfolder of the root folder found in one view of up to
		/// Int16.MaxValue folders.
		/// </summary>
		public static void DeleteExchangeFolders(SynchAdapter adapter) {
			var folder = Folder.Bind((adapter as ExchangeAdapter).Connector.Service, (adapter as ExchangeAdapter).Connector.RootFolder);
			var view = new FolderView(Int16.MaxValue);
			view.PropertySet = BasePropertySet.IdOnly;
			foreach (var subfolder in folder.FindFolders(view)) {
				subfolder.Delete(DeleteMode.HardDelete);
			}
		}

		#region Constant Properties and Property Values
		/// <summary>
		/// Shared logger, used by the static helpers as well as the instance methods.
		/// </summary>
		private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		// Named properties must have DefaultExtendedPropertySet.Common reportedly, but test with Address doesn't show any difference.

		public static ExtendedPropertyDefinition
			PidLidEmail1DisplayName = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Address, 32896, MapiPropertyType.String),
			PidLidEmail1AddressType = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Address, 32898, MapiPropertyType.String),
			PidLidEmail1Address = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Address, 32899, MapiPropertyType.String),
			PidLidEmail1OriginalDisplayName = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Address, 32900, MapiPropertyType.String),
			PidLidEmail1OriginalEntryId = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Address, 32901, MapiPropertyType.Binary),
			PidLidEmail2DisplayName = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Address, 32912, MapiPropertyType.String),
			PidLidEmail2AddressType = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Address, 32914, MapiPropertyType.String),
			PidLidEmail2Address = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Address, 32915, MapiPropertyType.String),
			PidLidEmail2OriginalDisplayName = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Address, 32916, MapiPropertyType.String),
			PidLidEmail2OriginalEntryId = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Address, 32917, MapiPropertyType.Binary),
			PidLidEmail3DisplayName = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Address, 32928, MapiPropertyType.String),
			PidLidEmail3AddressType = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Address, 32930, MapiPropertyType.String),
			PidLidEmail3Address = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Address, 32931, MapiPropertyType.String),
			PidLidEmail3OriginalDisplayName = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Address, 32932, MapiPropertyType.String),
			PidLidEmail3OriginalEntryId = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Address, 32933, MapiPropertyType.Binary),
			PidLidCleanGlobalObjectId = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Meeting, 0x0023, MapiPropertyType.Binary);
		#endregion
	}
}
