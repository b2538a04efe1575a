/*
 * Adapts a mailbox folder, reached through the EWS managed API, to the SynchAdapter contract: it
 * lists, reads, writes, searches and deletes contacts, appointments, tasks, emails and subfolders
 * under the connector's root folder. Each module field maps to a dotted property path with
 * optional [selector] parts. The path is resolved by reflection on the EWS item classes, or as an
 * extended MAPI property when a name starts with "0x" or "{". The constructor runs Init, which
 * builds the per-type property sets and the enum-selector table that every read and write depends
 * on. The static Adapter property holds the most recently constructed instance, and the static
 * address resolvers and Options reach the service through it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;

using log4net;

using VALRABEX.Common;
using VALRABEX.Common.Model;
using VALRABEX.Common.Locale;
using VALRABEX.Common.Sync;
using VALRABEX.Sync.Settings;

using Microsoft.Exchange.WebServices.Data;

namespace VALRABEX.Sync
{
    public class ExchangeAdapter : SynchAdapter
    {
        /// <summary>
        /// Named string and binary properties in the Address property set, five per contact email
        /// slot. The slot ids step by 0x10 (0x8080, 0x8090, 0x80A0), and inside a slot each member
        /// keeps the same offset, so slot 2's Address is 0x8090 + 3 = 0x8093.
        /// </summary>
        public static ExtendedPropertyDefinition PidLidEmail1DisplayName = new ExtendedPropertyDefinition(
            DefaultExtendedPropertySet.Address,
            0x8080, MapiPropertyType.String);

        public static ExtendedPropertyDefinition PidLidEmail1AddressType = new ExtendedPropertyDefinition(
            DefaultExtendedPropertySet.Address,
            0x8082, MapiPropertyType.String);

        public static ExtendedPropertyDefinition PidLidEmail1Address = new ExtendedPropertyDefinition(
            DefaultExtendedPropertySet.Address,
            0x8083, MapiPropertyType.String);

        public static ExtendedPropertyDefinition PidLidEmail1OriginalDisplayName = new ExtendedPropertyDefinition(
            DefaultExtendedPropertySet.Address,
            0x8084, MapiPropertyType.String);

        public static ExtendedPropertyDefinition PidLidEmail1OriginalEntryId = new ExtendedPropertyDefinition(
            DefaultExtendedPropertySet.Address,
            0x8085, MapiPropertyType.Binary);


        public static ExtendedPropertyDefinition PidLidEmail2DisplayName = new ExtendedPropertyDefinition(
            DefaultExtendedPropertySet.Address,
            0x8090, MapiPropertyType.String);

        public static ExtendedPropertyDefinition PidLidEmail2AddressType = new ExtendedPropertyDefinition(
            DefaultExtendedPropertySet.Address,
            0x8092, MapiPropertyType.String);

        public static ExtendedPropertyDefinition PidLidEmail2Address = new ExtendedPropertyDefinition(
            DefaultExtendedPropertySet.Address,
            0x8093, MapiPropertyType.String);

        public static ExtendedPropertyDefinition PidLidEmail2OriginalDisplayName = new ExtendedPropertyDefinition(
            DefaultExtendedPropertySet.Address,
            0x8094, MapiPropertyType.String);

        public static ExtendedPropertyDefinition PidLidEmail2OriginalEntryId = new ExtendedPropertyDefinition(
            DefaultExtendedPropertySet.Address,
            0x8095, MapiPropertyType.Binary);
        

        public static ExtendedPropertyDefinition PidLidEmail3DisplayName = new ExtendedPropertyDefinition(
            DefaultExtendedPropertySet.Address,
            0x80A0, MapiPropertyType.String);

        public static ExtendedPropertyDefinition PidLidEmail3AddressType = new ExtendedPropertyDefinition(
            DefaultExtendedPropertySet.Address,
            0x80A2, MapiPropertyType.String);

        public static ExtendedPropertyDefinition PidLidEmail3Address = new ExtendedPropertyDefinition(
            DefaultExtendedPropertySet.Address,
            0x80A3, MapiPropertyType.String);

        public static ExtendedPropertyDefinition PidLidEmail3OriginalDisplayName = new ExtendedPropertyDefinition(
            DefaultExtendedPropertySet.Address,
            0x80A4, MapiPropertyType.String);

        public static ExtendedPropertyDefinition PidLidEmail3OriginalEntryId = new ExtendedPropertyDefinition(
            DefaultExtendedPropertySet.Address,
            0x80A5, MapiPropertyType.Binary);

        /// <summary>
        /// Built once in Init and handed out by GetItemPropertySet according to item type. Callers
        /// that pass one of these on to CheckSyncRecurItems let it add AppointmentType to the
        /// shared instance.
        /// </summary>
        private PropertySet contactPropertySet;
        private PropertySet appointmentPropertySet;
        private PropertySet taskPropertySet;
        private PropertySet emailPropertySet;
        /// <summary>
        /// Used when listings skip details. It holds only the id plus LastModifiedTime, Subject,
        /// Categories and Sensitivity, which the DataItem constructor and the category and privacy
        /// checks read.
        /// </summary>
        private PropertySet minimalPropertySet;
        
        /// <summary>
        /// Requested for every appointment. FindItems also uses it as the search property when the
        /// search key is "0x23:BinaryArray".
        /// </summary>
        public static ExtendedPropertyDefinition PidLidCleanGlobalObjectId = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Meeting, 0x23, MapiPropertyType.Binary);
        
        /// <summary>
        /// Requested for every appointment. GetLinkedContacts parses the hex text that
        /// ReadItemProperty produces for binary values like this one.
        /// </summary>
        public static ExtendedPropertyDefinition PidLidContactLinkEntry = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Common, 0x8585, MapiPropertyType.Binary);

        public void Test()
        {
            GetItemsByType("Contacts", "", DateTime.MinValue);
        }

        /// <summary>
        /// UpdateContactAddress reaches these groups through EmailExtendedProperties, so that
        /// clearing an address slot removes all five of its properties together.
        /// </summary>
        ExtendedPropertyDefinition[] Email1PropertyGroup = new ExtendedPropertyDefinition[] {
            PidLidEmail1DisplayName,
            PidLidEmail1AddressType,
            PidLidEmail1Address,
            PidLidEmail1OriginalDisplayName,
            PidLidEmail1OriginalEntryId,
        };

        ExtendedPropertyDefinition[] Email2PropertyGroup = new ExtendedPropertyDefinition[] {
            PidLidEmail2DisplayName,
            PidLidEmail2AddressType,
            PidLidEmail2Address,
            PidLidEmail2OriginalDisplayName,
            PidLidEmail2OriginalEntryId,
        };

        ExtendedPropertyDefinition[] Email3PropertyGroup = new ExtendedPropertyDefinition[] {
            PidLidEmail3DisplayName,
            PidLidEmail3AddressType,
            PidLidEmail3Address,
            PidLidEmail3OriginalDisplayName,
            PidLidEmail3OriginalEntryId,
        };

        /// <summary>
        /// Maps each EmailAddressKey slot to its five-property group. Init fills it, so it is empty
        /// until Init has run.
        /// </summary>
        Dictionary<EmailAddressKey, ExtendedPropertyDefinition[]> EmailExtendedProperties = new Dictionary<EmailAddressKey, ExtendedPropertyDefinition[]>();

        private Hashtable knownEnumValues = new Hashtable();
        /// <summary>
        /// Cache of item type to a table of reflected property name and property type name, filled
        /// lazily by GetExchangeFieldsList.
        /// </summary>
        private Hashtable itemProps = new Hashtable();

        /// <summary>
        /// Sets Connector before Init runs, and replaces the static Adapter with this instance, so
        /// the last adapter constructed is the one the static helpers use.
        /// </summary>
        public ExchangeAdapter(ExchangeConnector connector)
        {
						this.Connector = connector;
            ExchangeAdapter.Adapter = this;
            Init();
        }
        
        /// <summary>
        /// For each module field, adds an extended definition to the given set for its accessAs and
        /// writeAs names when they start with "0x" or "{". Plain names are left out because
        /// reflection reaches them as first-class properties. For example, accessAs "0x8085:Binary"
        /// adds a named Binary property with id 0x8085 in the default property set.
        /// </summary>
        private void MakeModulePropertySet(PropertySet ps, ModuleInfo mi)
        {
            foreach (ModuleField fi in mi.fields)
            {
                string pName = fi.name;
                if (!string.IsNullOrEmpty(fi.accessAs))
                {
                    pName = fi.accessAs ;
                    if (IsExtendedPropertyDefinition(pName))
                    {
                        ps.Add(GetExtendedPropertyDefinitionByName(pName));
                    }
                }
                if (!string.IsNullOrEmpty(fi.writeAs))
                {
                    pName = fi.writeAs;
                    if (IsExtendedPropertyDefinition(pName))
                    {
                        ps.Add(GetExtendedPropertyDefinitionByName(pName));
                    }
                }
            }
            return;
        }

        static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Builds the property sets that reads and writes use, in a fixed order: fixed base members
        /// first, then the extras that the module fields name. It then fills the selector enum
        /// table once per instance and links each email slot to its property group. GetInfoFor must
        /// already answer for "Emails", "Contacts", "Appointments" and "Tasks" at this point.
        /// </summary>
        public void Init()
        {
            minimalPropertySet = new PropertySet(BasePropertySet.IdOnly, new PropertyDefinitionBase[] {
                ItemSchema.LastModifiedTime,
                ItemSchema.Subject,
                ItemSchema.Categories,
	            ItemSchema.Sensitivity
                });

            // For emails, the first-class properties plus the sender, the recipient lists, the
            // body, the timestamps and the read state. After that, every extended property that
            // the Emails module fields name is added.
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
            
            ModuleInfo mi =  this.GetInfoFor("Emails");
            MakeModulePropertySet(emailPropertySet, mi);

            // For contacts, only the display name, address type, address and original display name
            // of each of the three slots are requested; the OriginalEntryId members are not.
            contactPropertySet = new PropertySet(BasePropertySet.FirstClassProperties, new PropertyDefinitionBase[] { PidLidEmail1DisplayName, 
                PidLidEmail1AddressType,  PidLidEmail1Address, PidLidEmail1OriginalDisplayName, PidLidEmail2DisplayName, 
                PidLidEmail2AddressType,  PidLidEmail2Address, PidLidEmail2OriginalDisplayName,PidLidEmail3DisplayName, 
                PidLidEmail3AddressType,  PidLidEmail3Address, PidLidEmail3OriginalDisplayName});
            ModuleInfo mi2 = this.GetInfoFor("Contacts");
            MakeModulePropertySet(contactPropertySet, mi2);

            // Appointments always carry PidLidCleanGlobalObjectId, PidLidContactLinkEntry and
            // AppointmentType. The global id lets FindItems and UpdateRecurringItemsModTime match
            // occurrences to their series.
            appointmentPropertySet = new PropertySet(BasePropertySet.FirstClassProperties, new PropertyDefinitionBase[] { PidLidCleanGlobalObjectId,  PidLidContactLinkEntry });
            appointmentPropertySet.Add(AppointmentSchema.AppointmentType);
            ModuleInfo mi3 = this.GetInfoFor("Appointments");
            MakeModulePropertySet(appointmentPropertySet, mi3);
            // Tasks get no fixed extras: first-class properties plus whatever the Tasks module
            // fields name.
            taskPropertySet = new PropertySet(BasePropertySet.FirstClassProperties);
            ModuleInfo mi4 = this.GetInfoFor("Tasks");
            MakeModulePropertySet(taskPropertySet, mi4);

            // Keys have the form TypeName.ValueName, for example EmailAddressKey.EmailAddress1. They are
            // used to resolve [..] selectors. The table is filled only once.
            if (this.knownEnumValues.Keys.Count == 0)
            {
                // Scans the exported enum types of the EWS assembly that defines Contact. Each
                // value is stored under "TypeName.ValueName", which is the form
                // GetItemPropertySelector looks up.
                foreach (Type t in typeof(Contact).Assembly.GetExportedTypes())
                {
                    if (t.IsEnum)
                    {
                        string tn = t.Name;
                        foreach (object enumValue in Enum.GetValues(t))
                        {
                            string n = Enum.GetName(t, enumValue);
                            string knownName = tn + "." + n;
                            knownEnumValues[knownName] = enumValue;
                        }
                    }
                }
            }

            // Filled after the property sets. UpdateContactAddress needs these entries whenever it
            // clears a slot.
            EmailExtendedProperties[EmailAddressKey.EmailAddress1] = Email1PropertyGroup;
            EmailExtendedProperties[EmailAddressKey.EmailAddress2] = Email2PropertyGroup;
            EmailExtendedProperties[EmailAddressKey.EmailAddress3] = Email3PropertyGroup;

        }

        public void Finish()
        {
        }

        public override String RepositoryName
        {
            get
            {
                return "Exchange";
            }
        }

				/// <summary>
				/// Static so that the static address-resolution helpers can reach a service. Those
				/// helpers work only after an adapter has been constructed.
				/// </summary>
				public static ExchangeAdapter Adapter { get; set; }

	  	public ExchangeConnector Connector { get; set; }
	
		/// <summary>
		/// Reads Connector.Service on every access, so a service that the connector replaces is
		/// picked up without any change here.
		/// </summary>
		private Microsoft.Exchange.WebServices.Data.ExchangeService Service {
				get {
						return	Connector.Service;
				}
		}

	/// <summary>
	/// Creates an unsaved item of the kind that matches a module name. Accounts share the contact
	/// kind; Meetings and Calls share the appointment kind; any other name becomes an email. New
	/// appointments get the configured time zone right away: passing true skips the organizer check
	/// in EnsureTimeZone.
	/// </summary>
	private Item GetNewItemForType(String itemType)
	{
	    switch(itemType)	  
	    {
	    case "Accounts":
	    case "Contacts":
		return new Contact(Service);
	    case "Appointments":
	    case "Meetings":
	    case "Calls":
		Appointment ret = new Appointment(Service);
		EnsureTimeZone(ret, true);
		return ret;
	    case "Tasks":
		return new Task(Service);
	    default:
		return new EmailMessage(Service);
	    }
	}

        /// <summary>
        /// Maps module names to folder classes with the same grouping as GetNewItemForType; unknown
        /// names fall back to the note folder class.
        /// </summary>
        private string GetFolderTypeFor(string itemType)
        {
            switch (itemType)
            {
                case "Accounts":
                case "Contacts": return "IPF.Contact";
                case "Meetings":
                case "Calls":
                case "Appointments": return "IPF.Appointment";
                case "Tasks": return "IPF.Task";
                default: return "IPF.Note";
            }
        }

    /// <summary>
    /// Maps module names to item classes. GetItemSearchFilter turns the result into the item-class
    /// restriction used by listings and FindItems.
    /// </summary>
    private string GetItemTypeFor(string itemType)
        {
            switch (itemType)
            {
                case "Accounts":
                case "Contacts": return "IPM.Contact";
                case "Meetings":
                case "Calls":
                case "Appointments": return "IPM.Appointment";
                case "Tasks": return "IPM.Task";
                default: return "IPM.Note";
            }
        }

	/// <summary>
	/// Returns the connector's mailbox plus the root folder name, joined by a comma. The direction
	/// flag does not change the result.
	/// </summary>
	public override string GetSynchModifier(bool from)
	{
	    return this.Connector.Email + "," + this.Connector.RootFolder.FolderName;
	}

	/// <summary>
	/// Treats ';' and ',' alike, so "A; B,C" yields "A", " B" and "C". The pieces are not trimmed
	/// here; callers trim each one.
	/// </summary>
	String[] SplitCategories(String categories)
	{
	    String cats = categories.Replace(";", ",");
	    return cats.Split(',');
	}

	/// <summary>
	/// Adds each listed category that the item lacks. It returns true only if at least one was
	/// added, and callers use that to decide whether an update is needed. For example, with "Sync;
	/// Done" and an item already tagged "Sync", only "Done" is added and the result is true. Empty
	/// pieces such as those from ";;" are skipped.
	/// </summary>
	public bool EnsureItemCategories(Item item, String categories)
	{
	    bool res = false;
	    if (string.IsNullOrEmpty(categories))
		return res;
	    String[] cats = categories.Replace(";", ",").Split(',');
	    foreach (String uCategory in cats)
	    {
		String category = uCategory.Trim();
		if (!string.IsNullOrEmpty(category))
		{
		    if (!item.Categories.Contains(category))
		    {
			item.Categories.Add(category);
			res = true;
			if (VALRABEX.Sync.Settings.GlobalOptions.VerboseFieldValues)
			    log.Debug("Assigning category: " + category);
		    }
		    else
		    {
			if (VALRABEX.Sync.Settings.GlobalOptions.VerboseFieldValues)
			    log.Debug("Already assigned category: " + category);
		    }
		}
	    }
	    return res;
	}
	
	/// <summary>
	/// Turns a hex string into bytes, taking two characters at each even index, so "0AFF" gives
	/// 0x0A, 0xFF. It then reads an entry count at byte 0 and a total size at byte 4. Entries start
	/// at byte 8, and each one holds an id length at offset 36 and the id bytes at offset 40. Each
	/// id is converted to an EWS id for the connector's mailbox. The step between entries is size /
	/// count: count 2 and size 200 put the entries at bytes 8 and 108. Any exception ends the parse
	/// and returns the ids collected so far.
	/// </summary>
	public string[] GetLinkedContacts(string hex)
	{
	    List<string> res = new List<string>();
	    try
	    {
		if (!string.IsNullOrEmpty(hex))
		{
		    byte[] AsBytes = Enumerable.Range(0, hex.Length).Where(x => x % 2 == 0).Select(x => Convert.ToByte(hex.Substring(x, 2), 16)).ToArray();

		    int count = BitConverter.ToInt32(AsBytes, 0);

		    int size = BitConverter.ToInt32(AsBytes, 4);

		    int pos = 8;
		    for (int idx = 0; idx < count; idx++)
		    {
			int _EntryIDLength = BitConverter.ToInt32(AsBytes, pos + 36);
			string _EntryID = BitConverter.ToString(AsBytes, pos + 40, _EntryIDLength).Replace("-", "");
			AlternateId dd = new AlternateId();
			dd.Format = IdFormat.HexEntryId;
			dd.Mailbox = this.Connector.Email;
			dd.UniqueId = _EntryID;

			// Each conversion is a separate ConvertId call to the server, so an entry that fails
			// to convert stops the loop through the catch below.
			AlternateId ss = (AlternateId)this.Connector.Service.ConvertId(dd, IdFormat.EwsId);

			res.Add(ss.UniqueId);
			pos += size / count ;
		    }
		}
	    }
	    catch (System.Exception)
	    {
	       
	    }
	    return res.ToArray();
	}
	
	/// <summary>
	/// Writes one DataItem to the mailbox. Demo mode and items flagged DontSave return without any
	/// server call, and folders go to SaveItemFolders. A new item is first saved empty to obtain an
	/// id; an existing one is bound with its type's property set. Then the fields are written,
	/// categories and read state applied, the item updated, and the item re-bound to pick up the
	/// server's modification time. Any exception is logged and rethrown.
	/// </summary>
	public override void SaveItem(DataItem item)
	{
	    if (VALRABEX.Common.Sync.SynchAdapter.DemoMode)
		return;

	    if (item.DontSave)
	      return;

	    try
	    {
		if (VALRABEX.Sync.Settings.GlobalOptions.VerboseFieldValues)
		    log.Debug("Saving " + item.ItemType);

		String itOrg = item.ItemType;
		if (itOrg == "Folders")
		{
		    SaveItemFolders(item);
		    return ;
		}

		Item eItem = null;
		// New items are always created directly in the connector's root folder.
		FolderId fId = this.Connector.RootFolder;

		bool isNewItem = false;
		if (item.Id == null)
		{
		    eItem = GetNewItemForType(itOrg);
		    
		    if (eItem is Appointment)
		    {
			(eItem as Appointment).Save(fId, SendInvitationsMode.SendToNone); //saving appointment has to be different due Exchange 2007
		    }                 
		    else
		    {
			eItem.Save(fId);
		    }
		    // The id is stored before the fields are written because the re-bind after the update
		    // looks the item up by item.Id.
		    item.Id = eItem.Id.UniqueId;
		    isNewItem = true;
		}
		else
		{
		    eItem = Item.Bind(Service, new ItemId(item.Id), GetItemPropertySet(itOrg));
		}

		// Cached so that MarkItemArchived, DeleteItem and IsItemDeleted can work on this instance
		// without another bind.
		item["_Item"] = eItem;

		if (eItem != null)
		{
		    if (eItem is Appointment)
		    {
			// For a new appointment this is the second call, since GetNewItemForType already set
			// the zone; for an existing one, EnsureTimeZone decides from the organizer whether to
			// touch it.
			EnsureTimeZone(eItem as Appointment, isNewItem);                 
		    }

		    WriteItemDetails(item, eItem, GetItemPropertySet(item.ItemType), item.ItemType);
		    String cat = AdapterOptions.S("ExchangeAssignCategory");
		    log.Debug("SaveItem: ExchangeAssignCategory=" + (cat ?? "(null)") + " for item " + item.ItemType);
		    // Runs on every save. An empty or unset ExchangeAssignCategory makes it a no-op.
		    EnsureItemCategories(eItem, cat);
		    if (AdapterOptions.B("MarkUnread"))
		    {
			if (eItem is EmailMessage)
			{
			    (eItem as EmailMessage).IsRead = false;
			}
		    }

		    if (eItem is Appointment)
		    {
			Appointment eAppt = eItem as Appointment;
			string type = item["AppointmentType"]?.ToString() ?? "";
			// A RecurringMaster always gets a daily pattern starting at the appointment start.
			// Missing or non-numeric NumberOfOccurrences or Interval make int.Parse throw, which
			// the outer catch logs and rethrows, and the item is then not updated.
			if (type == "RecurringMaster")
			{
			    // The daily pattern always starts on the appointment's own start, which
			    // WriteItemDetails has just set from the item's fields.
			    Recurrence.DailyPattern rec = new Recurrence.DailyPattern();
			    rec.NumberOfOccurrences = new int?(int.Parse(item["NumberOfOccurrences"]?.ToString() ?? ""));
			    rec.Interval = int.Parse(item["Interval"]?.ToString() ?? "");
			    rec.StartDate = eAppt.Start;
			    eAppt.Recurrence = rec;
			}
			
		    }

                    // Invitations or updates go out only for existing items; the first update of a
                    // newly created item uses SendToNone.
                    UpdateItem(eItem, !isNewItem);

                    // The re-bind uses the default property set and only serves to read back the
                    // server's LastModifiedTime after the update.
                    eItem = Item.Bind(Service, new ItemId(item.Id));
                    item.LastModificationTime = eItem.LastModifiedTime;

		    UpdateRecurringItemsModTime(item, eItem);

		}
		else
		{
		    log.Debug("Cannot create/bind an item: " + item.Id + ": " + item.ItemType);
		}

	    }
	    catch (System.Exception ex)
	    {
		log.Error("SaveItem", ex);
		throw;
	    }
	}
        
    /// <summary>
    /// For a recurring appointment, takes the history store from "_History" and the global object
    /// id from "0x23:BinaryArray". It asks the store for ids whose "occurrenceGlobalId" property
    /// holds that value, and sets each one's Appointments modification time to the series'
    /// LastModificationTime. When either input is missing, nothing happens.
    /// </summary>
    private void UpdateRecurringItemsModTime(DataItem item, Item eItem)
        {
        if (eItem is Appointment && (eItem as Appointment).IsRecurring)
	    {

	        Processor.SQLiteHistoryAdapter ha = item["_History"] as Processor.SQLiteHistoryAdapter;
            string globalId = item["0x23:BinaryArray"]?.ToString() ?? "";
	        if(!string.IsNullOrEmpty(globalId) && ha != null)
            {
                //load all occurrencies with this globalId and set their _LastSyncTime to current
                List<string> occurrence = ha.GetPropertiesByValue("occurrenceGlobalId", globalId);
                int nCount = 0;
                if (VALRABEX.Sync.Settings.GlobalOptions.VerboseSynchronizer)
                    log.DebugFormat("Updating LastSyncTime for {0} known occurrencies for given globalid", occurrence.Count);
                foreach (string id in occurrence)
                { 
		            int nUpdated = ha.UpdateModTimeByTypeAndId(id, "Appointments", item.LastModificationTime);
                    if (VALRABEX.Sync.Settings.GlobalOptions.VerboseSynchronizer)
                        log.DebugFormat("Updated LastSyncTime for {0} entries for occurrence.", nUpdated);
                    nCount += nUpdated;
                }
                if (VALRABEX.Sync.Settings.GlobalOptions.VerboseSynchronizer)
                    log.DebugFormat("Updated LastSyncTime for {0} entries overall.", nCount);
            }
	    }
        }

    /// <summary>
    /// Refreshes the DataItem's modification time from the server without writing anything, and
    /// passes it on to known occurrences just as SaveItem does.
    /// </summary>
    public void SetLastModificationTime(DataItem item)
        {
                Item eItem = Item.Bind(Service, new ItemId(item.Id));
                item.LastModificationTime = eItem.LastModifiedTime;
                UpdateRecurringItemsModTime(item, eItem);
        }
    /// <summary>
    /// Deletes the item, preferring the cached "_Item" over a new bind. An item that is already
    /// gone (ErrorItemNotFound) counts as deleted and returns true. Other service errors leave
    /// nothing to delete and return false, and so does an item with neither a cache entry nor an
    /// id. Exceptions other than ServiceResponseException propagate.
    /// </summary>
    public override bool DeleteItem(DataItem item)
	{
	    bool retVal = false;
	    Item eItem = null;

	    if (item.ContainsKey("_Item"))
	    {
		eItem = (Item)item["_Item"];
	    }
	    else if (item.Id != null)
	    {
		try
		{
		    eItem = Item.Bind(Service, new ItemId(item.Id));
		}
		catch (ServiceResponseException ex)
		{
		    if (ex.ErrorCode == ServiceError.ErrorItemNotFound)
		    {// already deleted
			return true;
		    }
		}
	    }
	    else
	    {
		return retVal;
	    }

	    if (eItem != null)
	    {
		// MoveToDeletedItems is the default. An ExchangeDeleteMode option that is unset or not a
		// DeleteMode name keeps that default, because the parse failure is swallowed.
		DeleteMode mode = DeleteMode.MoveToDeletedItems;
		try
		{
		    mode = (DeleteMode)Enum.Parse(typeof(DeleteMode), AdapterOptions.S("ExchangeDeleteMode"));
		}
		catch (System.Exception)
		{
		}
		if (eItem is Appointment)
		{
		    // Appointments also need a cancellation mode. It comes from
		    // ExchangeSendCancellationsMode, and SendToNone stays when the option is missing or
		    // invalid.
		    SendCancellationsMode scmode = SendCancellationsMode.SendToNone;
		    try
		    {
			scmode = (SendCancellationsMode)Enum.Parse(typeof(SendCancellationsMode), AdapterOptions.S("ExchangeSendCancellationsMode"));
		    }
		    catch (System.Exception)
		    {
		    }

		    (eItem as Appointment).Delete(mode, scmode);
		}              
		else
		{
		    eItem.Delete(mode);
		}
		retVal = true;
	    }

	    return retVal;
	}
    /// <summary>
    /// Creates or renames a subfolder. With GroupArchivingFolders set, a new folder goes under a
    /// parent named after the upper-cased first character of its DisplayName, or "_" when the name
    /// is empty, and that parent is created when missing: "invoices" lands under "I". A new folder
    /// is saved under a temporary unique name and then renamed to DisplayName, adding " (n)" on
    /// clashes. An existing folder is bound by id, and only its name changes.
    /// </summary>
    private void SaveItemFolders(DataItem item)
    {
        try
        {
            if (VALRABEX.Sync.Settings.GlobalOptions.VerboseFieldValues)
                log.Debug("Saving Folder");

            Microsoft.Exchange.WebServices.Data.Folder eItem = null;
            FolderId fId = this.Connector.RootFolder;

            if (AdapterOptions.B("GroupArchivingFolders"))
            {
                string dispName = item["DisplayName"]?.ToString() ?? "";
                string rfld = "_";
                if (dispName.Length > 0)
                {
                    char nameChar = dispName[0];
                    rfld = (nameChar.ToString() ?? "").ToUpper();
                }
                FolderId fIdParent = null;
                Microsoft.Exchange.WebServices.Data.Folder foRoot = Microsoft.Exchange.WebServices.Data.Folder.Bind(Service, this.Connector.RootFolder);
                SearchFilter.IsEqualTo searchFilter = new SearchFilter.IsEqualTo(FolderSchema.DisplayName, rfld);
                // Only the first page of up to 32767 matches is scanned. The DisplayName check is
                // repeated client-side, and the last exact match wins.
                foreach (Microsoft.Exchange.WebServices.Data.Folder fldr in foRoot.FindFolders(searchFilter, new FolderView(32767)))
                {
                    if (fldr.DisplayName == rfld)
                    {
                        fIdParent = fldr.Id;
                    }
                }
                if (fIdParent == null)
                {
                    Microsoft.Exchange.WebServices.Data.Folder nf = new Microsoft.Exchange.WebServices.Data.Folder(Service);
                    nf.FolderClass = "IPF.Note";
                    nf.DisplayName = rfld;
                    nf.Save(fId);
                    fId = nf.Id;
                }
                else
                {
                    fId = fIdParent;
                }

            }

            if (item.Id == null)
            {
                eItem = new Microsoft.Exchange.WebServices.Data.Folder(Service);
                eItem.FolderClass = "IPF.Note";
                // The temporary name is the item type plus a new GUID, so the first save cannot
                // clash with an existing folder name; the rename loop below handles clashes.
                eItem.DisplayName = item.ItemType + System.Guid.NewGuid().ToString();                      
                eItem.Save(fId);
                item.Id = eItem.Id.UniqueId;
            }
            else
            {
                eItem = Microsoft.Exchange.WebServices.Data.Folder.Bind(Service, new FolderId(item.Id));
            }

            if (eItem != null)
            {
                bool bFolderCreated = false;
                int copyCount = 0;
                // A duplicate name on rename tries the next suffix: "Name", then "Name (1)", then "Name
                // (2)", and so on. Other failures leave the loop through the outer catch.
                while (!bFolderCreated)
                {
                    // Every attempt sets the name again from DisplayName, so the suffix replaces
                    // the previous one and does not accumulate.
                    try
                    {
                        string copySuffix = "";
                        if (copyCount > 0)
                        {
                            copySuffix = " (" + copyCount.ToString() + ")";
                        }
                        eItem.DisplayName = item["DisplayName"]?.ToString() + copySuffix;
                        eItem.Update();
                        bFolderCreated = true;
                        break;
                    }
                    catch (ServiceResponseException ex) when (ex.ErrorCode == ServiceError.ErrorFolderExists)
                    {
                        log.Debug("Duplicate folder: " + eItem.DisplayName);
                    }
                    copyCount++;
                }
            }
            else
            {
                log.Debug("Cannot create/bind an item: " + item.Id + ": " + item.ItemType);
            }
        }
        catch (System.Exception ex)
        {
            log.Error("SaveItem", ex);
            throw;
        }
    }

    /// <summary>
    /// Reads full details by default. Callers that only need ids and timestamps use the overload
    /// with readItemDetails false.
    /// </summary>
    public override System.Collections.ArrayList GetItemsByType(string strItemType, string category, System.DateTime updatedSince)
	{
	    return GetItemsByType(strItemType, category, updatedSince, true);
    }

    /// <summary>
    /// Folders are listed separately. For any other type, the root folder is bound on every call
    /// and searched by GetFolderItems.
    /// </summary>
    public override System.Collections.ArrayList GetItemsByType(string strItemType, string category, System.DateTime updatedSince, bool readItemDetails)
    {
        if (strItemType == "Folders")
        {
            return GetItemsByTypeFolders(strItemType, category, updatedSince);
        }

        System.Collections.ArrayList attachedMsg = new System.Collections.ArrayList();
        Microsoft.Exchange.WebServices.Data.Folder folder = Microsoft.Exchange.WebServices.Data.Folder.Bind(Service, this.Connector.RootFolder);

        attachedMsg = GetFolderItems(strItemType, category, folder, updatedSince, readItemDetails);
          
        if (attachedMsg.Count > 0)
            log.Debug("^^^ Exchange items found: " + attachedMsg.Count + " " + strItemType);

        return attachedMsg;

    }

    /// <summary>
    /// Lists the root folder's direct subfolders as DataItems named after their display names. The
    /// category and date arguments are ignored, and each item gets the current time as its
    /// timestamp, not a server modification time.
    /// </summary>
    public System.Collections.ArrayList GetItemsByTypeFolders(string strItemType, string category, System.DateTime updatedSince)
    {
        System.Collections.ArrayList res = new System.Collections.ArrayList();
        ModuleInfo mi = this.GetInfoFor("Folders");
        var exFolder = Microsoft.Exchange.WebServices.Data.Folder.Bind(Service, Connector.RootFolder);
        foreach (var fld in exFolder.FindFolders(new FolderView(32767)))
        {
            DataItem di = new DataItem(mi, fld.Id.UniqueId, System.DateTime.Now);
            di.Name = fld.DisplayName;
            res.Add(di);
        }
        log.Debug("Total items count: " + res.Count);
        return res;
    }
    
    /// <summary>
    /// An item passes when ExchangeSelectCategory is empty or the item has at least one of its
    /// categories, and when it has none of the ExchangeIgnoreCategory categories. catIgnore stays
    /// true while no ignored category has been found. For example, select "A;B" with ignore "X"
    /// rejects an item tagged {B, X}: catMatch is true but catIgnore turns false.
    /// </summary>
    private bool CheckItemCategories(Item item)
    {
        string selectCategory;
        bool catMatch = false;
        selectCategory = this.AdapterOptions.S("ExchangeSelectCategory");
        if (!string.IsNullOrEmpty(selectCategory))
        {
            foreach (string category in SplitCategories(selectCategory))
            {
                if (!string.IsNullOrEmpty(category.Trim()) && item.Categories.Contains(category.Trim()))
                {
                    catMatch = true;
                    break;
                }
            }
        }
        else
            catMatch = true;

        string ignoreCategory;
        bool catIgnore = true;
        ignoreCategory = this.AdapterOptions.S("ExchangeIgnoreCategory");
        if (!string.IsNullOrEmpty(ignoreCategory))
        {
            foreach (string category in SplitCategories(ignoreCategory))
            {
                if (!string.IsNullOrEmpty(category.Trim()) && item.Categories.Contains(category.Trim()))
                {
                    catIgnore = false;
                    break;
                }
            }
        }

        return catMatch && catIgnore;
    }

    /// <summary>
    /// Items marked Private are skipped unless ExchangeSyncPrivate is set; all other sensitivities
    /// pass.
    /// </summary>
    private bool CheckItemSensitivity(Item item)
    {
        if (!this.AdapterOptions.B("ExchangeSyncPrivate"))
        {
            if (item.Sensitivity == Sensitivity.Private)
                return false;
        }   
        return true;
    }

    /// <summary>
    /// Applies the category and privacy filters, then builds the DataItem and adds it to res,
    /// retrying up to MaxExchangeReadRetryCount times (default 5). It sleeps
    /// ExchangeReadRetryInterval ms (default 5000) after every failure, the last one included. Once
    /// retries are exhausted, it either skips the item (IgnoreExchangeReadFailure) or rethrows. It
    /// returns whether the item was added; a count of zero or less makes no attempt and returns
    /// false.
    /// </summary>
    private bool TryReadItem(ModuleInfo mi, string itemType, Item item, ArrayList res, bool readItemDetails)
	{
	    if (!CheckItemCategories(item))
	    {
		log.Debug("Skip, item categories do not match");
		return false;
	    }

	    if (!CheckItemSensitivity(item))
	    {
		log.Debug("Skip, item is private");
		return false;
	    }

	    int maxRetryCount = this.AdapterOptions.I("MaxExchangeReadRetryCount", 5);
	    int retryInterval = this.AdapterOptions.I("ExchangeReadRetryInterval", 5000);
        int attempt = 0;
        bool bRetVal = false;
	    while (attempt < maxRetryCount)
	    {
		try
		{
		    DataItem di = new DataItem(mi, item.Id.UniqueId, item.LastModifiedTime);
		    if (readItemDetails == true)
		    {
			ReadItemDetails(di, item, GetItemPropertySet(itemType), itemType);
		    }
		    else
		    {
			// Without details, the item carries only its id and timestamp, and is flagged Dirty.
			di.Dirty = true;
		    }
		    res.Add(di);
		    bRetVal = true;
		    break;
		}
		catch (System.Exception ex)
		{
		    log.Debug("error: problem reading Exchange Item Details: attempt(" + (attempt + 1) + "): " + ex.Message);

		    Thread.Sleep(retryInterval) ;

		    if (attempt + 1 == maxRetryCount )
		    {
			if (VALRABEX.Sync.Settings.GlobalOptions.SharedInstance.IgnoreExchangeReadFailure)
			{
			    log.Debug(item.Subject);
			    log.Debug("Exchange item can not be read: " + item.Id.UniqueId);
			    break;
			}
			throw ex;
		    }
		}
		attempt++;
	    }
        return bRetVal;
	}

	/// <summary>
	/// Decides whether recurring appointments are synced as single occurrences. That holds only for
	/// Appointments with SyncRecurrentItems set to a positive whole number, which becomes nDays,
	/// the look-ahead in days. In that case AppointmentType is added to the caller's property set,
	/// so masters can be recognized. "n", an empty value, or any other type return false. "0" or
	/// text that does not parse also returns false, after a log entry.
	/// </summary>
	private bool CheckSyncRecurItems(string itemType, out int nDays, PropertySet readProps)
	{
	    nDays = -1;
	    if (itemType == "Appointments")
	    {
		string syncRecurrentItems = this.AdapterOptions.S("SyncRecurrentItems");
		if (!string.IsNullOrEmpty(syncRecurrentItems) && syncRecurrentItems != "n")
		{
		    if (int.TryParse(syncRecurrentItems, out nDays) && nDays > 0)
		    {
			readProps.Add(AppointmentSchema.AppointmentType);
			return true;
		    }
		    log.Debug("SyncRecurrentItems set to non-numeric value: " + syncRecurrentItems);
		}
	    }
	    return false;

	}

	/// <summary>
	/// Lists matching items in a folder, newest first, in pages of 50. The server-side filter ANDs
	/// together: an optional modification window, an optional category choice, a per-type
	/// modified-since rule, and the item-class restriction. Each item then goes through
	/// TryReadItem. When occurrence sync is on, recurring masters are skipped, and occurrences and
	/// exceptions in a date window are read from the calendar instead.
	/// </summary>
	private ArrayList GetFolderItems(string itemType, string category, Microsoft.Exchange.WebServices.Data.Folder folder, DateTime updatedSince, bool readItemDetails)
	{
	    ArrayList res = new ArrayList();
	    ItemView view = new ItemView(50);
	    view.OrderBy.Add(ItemSchema.LastModifiedTime, SortDirection.Descending);

	    PropertySet readPropSet;
	    // Even with details, the search itself requests only first-class properties;
	    // ReadItemDetails later loads the type's full set for each item.
	    if (readItemDetails == true)
	    {
		readPropSet = BasePropertySet.FirstClassProperties;
	    }
	    else
	    {
		readPropSet = this.minimalPropertySet;
	    }

	    SearchFilter.SearchFilterCollection lastSynchronized = new SearchFilter.SearchFilterCollection(LogicalOperator.And);
	    string minMod = AdapterOptions.S("ProcessModifiedAfter");
	    string maxMod = AdapterOptions.S("ProcessModifiedBefore");
	    // Both ProcessModifiedAfter and ProcessModifiedBefore must be set and parse. The window
	    // then runs from the after value, inclusive, to the before value, exclusive, and
	    // updatedSince is replaced by the after value for the modified-since filter and the
	    // occurrence window.
	    if (!string.IsNullOrEmpty(minMod) && !string.IsNullOrEmpty(maxMod))
	    {
		DateTime pModTime = DateTime.MinValue, mModTime = DateTime.Now;
		if (DateTime.TryParse(minMod, out pModTime) && DateTime.TryParse(maxMod, out mModTime))
		{
		    SearchFilter.SearchFilterCollection dtCol = new SearchFilter.SearchFilterCollection(LogicalOperator.And);
		    var psg = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.LastModifiedTime, pModTime);
		    var mlg = new SearchFilter.IsLessThan(ItemSchema.LastModifiedTime, mModTime);

		    dtCol.Add(psg);
		    dtCol.Add(mlg);
		    lastSynchronized.Add(dtCol);
		    updatedSince = pModTime;
		}
	    }

	    // Define a filter for items that were created or modified since the
	    // last synchronization.
	    var modifiedSinceFilter = new SearchFilter.IsGreaterThan(ItemSchema.LastModifiedTime, updatedSince);
	    

	    string selectCategory;
	    selectCategory = this.AdapterOptions.S("ExchangeSelectCategory");
	    // The category choice is an OR of exact Categories matches, one for each trimmed piece.
	    // TryReadItem checks the categories again client-side, together with the ignore list.
	    if (!string.IsNullOrEmpty(selectCategory))
	    {
		SearchFilter.SearchFilterCollection cats = new SearchFilter.SearchFilterCollection(LogicalOperator.Or);
		foreach (string sCat in SplitCategories(selectCategory))
		{
		    var cat = new SearchFilter.IsEqualTo(ItemSchema.Categories, sCat.Trim());
		    cats.Add(cat);
		}
		lastSynchronized.Add(cats);
	    }
	    
	    // With MarkRead, an email qualifies when it is modified since the last sync or still
	    // unread. An old unread message is therefore returned on every run until MarkItemArchived
	    // marks it read.
	    if (itemType == "Emails" && AdapterOptions.B("MarkRead"))
	    {
		SearchFilter.SearchFilterCollection mailsOnly = new SearchFilter.SearchFilterCollection(LogicalOperator.Or);
		mailsOnly.Add(modifiedSinceFilter);
		var onlyUnread = new SearchFilter.IsEqualTo(EmailMessageSchema.IsRead, false);
		mailsOnly.Add(onlyUnread);

		lastSynchronized.Add(mailsOnly);
	    }
	    else if (itemType == "Appointments" && !string.IsNullOrEmpty(this.AdapterOptions.S("SkipAppointmentsStartBefore")))
	    {
		// Appointments must be modified since the last sync and start on or after
		// SkipAppointmentsStartBefore. A date that fails to parse falls back to the modified-since
		// filter alone.
		DateTime skipAppoBefore = DateTime.MinValue;
		if (DateTime.TryParse(this.AdapterOptions.S("SkipAppointmentsStartBefore"), out skipAppoBefore))
		{
		    SearchFilter.SearchFilterCollection appo = new SearchFilter.SearchFilterCollection(LogicalOperator.And);
		    appo.Add(modifiedSinceFilter);
		    var startFilter = new SearchFilter.IsGreaterThanOrEqualTo(AppointmentSchema.Start, skipAppoBefore);
		    appo.Add(startFilter);
		    
		    lastSynchronized.Add(appo);
		   
		}
		else
		{
		    lastSynchronized.Add(modifiedSinceFilter);
		}
	    }
	    else if (itemType == "Tasks" && !string.IsNullOrEmpty(this.AdapterOptions.S("SkipTasksStartBefore")) && this.Connector.ExchangeVersion != ExchangeVersion.Exchange2007_SP1 )
            {
		// Task filtering is not used on an Exchange2007_SP1 connection. A task passes when it is
		// modified since the last sync and either has neither a start nor a due date, or has a
		// start or due date on or after the limit. A task due after the limit passes even if it
		// started before it.
		DateTime skipTasksBefore = DateTime.MinValue;
		if (DateTime.TryParse(this.AdapterOptions.S("SkipTasksStartBefore"), out skipTasksBefore))
		{
		    SearchFilter.SearchFilterCollection task = new SearchFilter.SearchFilterCollection(LogicalOperator.And);
		    SearchFilter.Not emptyStartNot = new SearchFilter.Not(new SearchFilter.Exists(TaskSchema.StartDate));
		    SearchFilter.Not emptyDueNot = new SearchFilter.Not(new SearchFilter.Exists(TaskSchema.DueDate));

		    SearchFilter.SearchFilterCollection startDueLimit = new SearchFilter.SearchFilterCollection(LogicalOperator.Or);

		    var startFilter = new SearchFilter.IsGreaterThanOrEqualTo(TaskSchema.StartDate, skipTasksBefore);
		    var dueFilter = new SearchFilter.IsGreaterThanOrEqualTo(TaskSchema.DueDate, skipTasksBefore);

		    SearchFilter.SearchFilterCollection notEmpty = new SearchFilter.SearchFilterCollection(LogicalOperator.And);
		    notEmpty.Add(emptyStartNot);
		    notEmpty.Add(emptyDueNot);
		    startDueLimit.Add(notEmpty);
		    startDueLimit.Add(startFilter);
		    startDueLimit.Add(dueFilter);

		    task.Add(startDueLimit);

		    task.Add(modifiedSinceFilter);

		    lastSynchronized.Add(task);
		    
		}
		else
		{
		    lastSynchronized.Add(modifiedSinceFilter);
		}
	    }
	    else
	    {
		lastSynchronized.Add(modifiedSinceFilter);
	    }

	    // Added last, so every branch above is also restricted to the item class of the requested
	    // type.
	    lastSynchronized.Add(GetItemSearchFilter(itemType));

	    ModuleInfo mi = this.GetInfoFor(itemType);

	    // Exchange 2007 has a limitation of reading the Start and End properties of a master appointment.
	    // Here we read the appointmentType and if set to master we read the Occurrence appointments
	    int nDays;
	    // The returned flag and nDays drive both the master skip inside the paging loop and the
	    // calendar pass after it.
	    bool syncRecurItems = CheckSyncRecurItems(itemType, out nDays, readPropSet);
	    
	    view.PropertySet = readPropSet;
	    FindItemsResults<Item> items;
	    // NextPageOffset moves the view to the next page, and the loop ends when the server
	    // reports no more items; each page also raises a status message.
	    do
	    {
		items = folder.FindItems(lastSynchronized, view);
		foreach (Item item in items)
		{
		    log.Debug("Exchange item found: " + item.Subject + ", LMT: " + VALRABEX.Sync.Settings.GlobalOptions.MakeIsoDateTime(item.LastModifiedTime) + ", ID: " + item.Id);
		    
		    if (syncRecurItems == true && item is Appointment && (item as Appointment).AppointmentType == AppointmentType.RecurringMaster)
		    {
			log.Debug("Skip Recurring appointment master, will sync reccurrences ");
		    }
		    else
		    {
			TryReadItem(mi, itemType, item, res, readItemDetails);
			// DbgFirstOnly returns after the first non-master item has been tried, whether or not
			// TryReadItem accepted it.
			if (AdapterOptions.B("DbgFirstOnly"))
			{
			    log.Debug("Debug mode: limited to first item only");
			    return res; //only first - debug mode
			}
		    }

		}

		if (items.NextPageOffset.HasValue)
		{
		    view.Offset = items.NextPageOffset.Value;
		    OnStatus("Read " + view.Offset + " of " + items.TotalCount );
		}
	    }
	    while (items.MoreAvailable);

	    if (syncRecurItems == true)
	    {
		//read next calendar occurances
		DateTime from = updatedSince ;
		// The window starts at updatedSince, unless that lies more than a month back; then it
		// starts at today minus 14 days. It ends at today plus nDays. With updatedSince at
		// MinValue and nDays 30, it covers today - 14 to today + 30.
		if (from < DateTime.Now.AddMonths(-1))
		{
		    from = DateTime.Now.Date.AddDays(-14);
		}
		DateTime to = DateTime.Now.Date.AddDays(nDays);
		CalendarView calendarView = new CalendarView(from, to);
		calendarView.PropertySet = readPropSet;
	       
		// This pass searches the mailbox's default Calendar folder, not the connector's root
		// folder.
		foreach (Appointment appointment in this.Service.FindAppointments(WellKnownFolderName.Calendar, calendarView))
		{
		    // Only occurrences and modified occurrences are taken; single appointments were
		    // already read in the paging loop.
		    if (appointment.AppointmentType == AppointmentType.Occurrence || appointment.AppointmentType == AppointmentType.Exception)
		    {
			log.Debug("Exchange Calendar Occurrence item found: " + appointment.Subject + ", LMT: " + VALRABEX.Sync.Settings.GlobalOptions.MakeIsoDateTime(appointment.LastModifiedTime) + ", ID: " + appointment.Id);
			TryReadItem(mi, itemType, appointment, res, readItemDetails);
		    }
		}
	    }
	    return res;
	}

        /// <summary>
        /// Appointments, Contacts and Tasks get their own sets. Every other name, Accounts,
        /// Meetings and Calls included, gets the email set.
        /// </summary>
        private PropertySet GetItemPropertySet(string itemType)
	{
	    if (itemType == "Appointments")
	    {
		return this.appointmentPropertySet;
	    }
	    else if (itemType == "Contacts")
	    {
		return this.contactPropertySet;
	    }
	    else if (itemType == "Tasks")
	    {
		return this.taskPropertySet;
	    }
	    else
	    {
		return this.emailPropertySet;
	    }
	}

	/// <summary>
	/// Accepts plain notes, classes beginning with "IPM.Note.SMIME", tasks, contacts, appointments,
	/// classes beginning with "IPM.Appointment.", and classes beginning with "IPM.OLE.CLASS". Under
	/// one specific application short name, meeting request, response and cancellation classes are
	/// accepted as well. Other note subclasses such as "IPM.Note.Custom" are rejected.
	/// </summary>
	public static bool IsAcceptableItemClass(string itemClass)
	{
	    // only read IPM.Notes, IPM.Tasks, IPM.Contacts or IPM.Appointments        

	    if (Loc.SharedInstance.S("$appshortname") == "AESync365 Cloud")
	    {
		if (itemClass == "IPM.Schedule.Meeting.Request" ||
		    itemClass == "IPM.Schedule.Meeting.Resp.Neg" ||
		    itemClass == "IPM.Schedule.Meeting.Resp.Pos" ||
		    itemClass == "IPM.Schedule.Meeting.Resp.Tent" ||
		    itemClass == "IPM.Schedule.Meeting.Canceled")
		{

		    return true;
		}
	    }

	    return (itemClass == "IPM.Note" || itemClass.StartsWith("IPM.Note.SMIME") || itemClass == "IPM.Task" || itemClass == "IPM.Contact" ||
	    itemClass == "IPM.Appointment" || itemClass.StartsWith("IPM.Appointment.") || itemClass.StartsWith("IPM.OLE.CLASS"));
	}

	/// <summary>
	/// Builds a backslash-separated path by binding each parent folder in turn, one server call per
	/// level. The walk stops at a null id or at a folder without a display name, so a folder
	/// "Inbox" under "Top", whose own parent has no name, gives "\Top\Inbox".
	/// </summary>
	public string GetFolderPath( FolderId fid)
	{
	    if (fid == null)
	    {
		return "";
	    }
	    Microsoft.Exchange.WebServices.Data.Folder f = Microsoft.Exchange.WebServices.Data.Folder.Bind(Service, fid);
	    string name = f.DisplayName;
	    if (name == null) { return ""; }
	    return this.GetFolderPath(f.ParentFolderId) + "\\" + name;
	}

	/// <summary>
	/// Any error while walking the folders is logged and reported as "n/a" instead of being thrown.
	/// </summary>
	public string GetItemFolder(Item item)
	{
	    try
	    {
		FolderId fid = item.ParentFolderId;
		return GetFolderPath (fid);
	    }
	    catch (System.Exception ex)
	    {
		log.Debug("Error getting item folder: " + ex.Message);
	    }
	    return "n/a";
	}

        /// <summary>
        /// Reads one item by id, or returns null when the adapter is not connected, the item is
        /// filtered out by category, privacy or master rules, it cannot be bound, its class is not
        /// accepted, it lies outside the root folder while ExchangeMatchFolder is set, or reading
        /// its details fails. With SyncDeleted set, a missing item comes back as a DontSave
        /// DataItem flagged "_Deleted_", which IsItemDeleted then reports as deleted.
        /// </summary>
        public override DataItem GetItemById(string strItemType, string id)
        {
            if (!this.Connector.IsConnected)
            {
                log.Debug("GetItemById: ExchanngeConnector is not connected");
                return null;
            }

	    if (strItemType == "Folders")
            {
                return GetItemByIdFolders(strItemType, id);
            }

            DataItem di = null;

	    PropertySet readPropSet = GetItemPropertySet(strItemType);

	    int nDays;
	    // The property set passed here is the shared one for the type, so CheckSyncRecurItems adds
	    // AppointmentType to it, which appointmentPropertySet already contains.
	    bool syncRecurItems = CheckSyncRecurItems(strItemType, out nDays, readPropSet);

            ModuleInfo mi = this.GetInfoFor(strItemType);
            Item exchangeItem = null;
            try
            {
                // The bind uses the default property set; the type's full set is loaded later, in
                // ReadItemDetails.
                exchangeItem = Item.Bind(Service, new ItemId(id));
		if (!CheckItemCategories(exchangeItem))
		{
		    log.Debug("Skipping Exchange item, categories do not match");
		    if (VALRABEX.Sync.Settings.GlobalOptions.VerboseSynchronizer)
		    {
			log.Debug("Item Categories: " + exchangeItem.Categories);
			log.Debug("ExchangeSelectCategory: " + this.AdapterOptions.S("ExchangeSelectCategory"));
			log.Debug("ExchangeIgnoreCategory: " + this.AdapterOptions.S("ExchangeIgnoreCategory"));
		    }
		    exchangeItem = null;
		}
		if (exchangeItem != null)
		{
		    if (!CheckItemSensitivity(exchangeItem))
		    {
			log.Debug("Skipping Exchange item, item is private");
			exchangeItem = null;
		    }
		} 

		if (exchangeItem != null)
		{
		    // While occurrences are synced, a master fetched by id is treated as not found, which
		    // matches how GetFolderItems skips masters.
		    if (syncRecurItems == true && exchangeItem is Appointment && (exchangeItem as Appointment).AppointmentType == AppointmentType.RecurringMaster)
		    {
			log.Debug("Skip RecurringMaster, we sync only occurences.");
			exchangeItem = null;
		    }
		}
            }
            catch (ServiceResponseException ex)
            {
                log.Debug("Exchange item not found or invalid, ID:" + id + ", reason: " + ex.Message);
			    if (this.AdapterOptions.B("SyncDeleted") && ex.ErrorCode == ServiceError.ErrorItemNotFound)
			    {
				    di = new DataItem(mi, id, DateTime.Now);
				    di.DontSave = true;
				    di["_Deleted_"] = true;
				    return di;
			    }
                if (VALRABEX.Sync.Settings.GlobalOptions.VerboseSynchronizer)
                {
                    log.Debug(ex.Message, ex);
                }
            }
            catch (System.Exception ex)
            {
                log.Debug("Exchange item not found or invalid or connection problems, ID:" + id + ", reason: " + ex.Message);
                if (VALRABEX.Sync.Settings.GlobalOptions.VerboseSynchronizer)
                {
                    log.Debug(ex.Message, ex);
                }
            }
            if (exchangeItem != null)
            {
                if (!IsAcceptableItemClass(exchangeItem.ItemClass))
                {
                    return null;
                }
				if (this.AdapterOptions.B("ExchangeMatchFolder"))
				{
					// Only the direct parent counts, so an item in a subfolder of the root is
					// treated as removed too.
					if (this.Connector.RootFolder.UniqueId != exchangeItem.ParentFolderId.UniqueId)
					{
						if (VALRABEX.Sync.Settings.GlobalOptions.VerboseSynchronizer)
							log.Debug("Item found, but in different folder. Assume it as removed, because ExchangeMatchFolder=y.");
						return null;

					}
				}
                di = new DataItem(mi, id, exchangeItem.LastModifiedTime);
                // A read failure returns null, so no half-filled item is taken as valid.
                try
                {
                    ReadItemDetails(di, exchangeItem, readPropSet, strItemType);

                }
                catch (System.Exception ex)
                {
                    log.Debug(ex.Message);
                    return null;
                }
                log.Debug("Exchange item found: " + exchangeItem.Subject + ", LMT: " + VALRABEX.Sync.Settings.GlobalOptions.MakeIsoDateTime(exchangeItem.LastModifiedTime) + ", ID: " + exchangeItem.Id);
            }
            return di;
        }


        /// <summary>
        /// Returns a DataItem whose "Name" field holds the folder's display name, or null when the
        /// bind fails for any reason. The timestamp is the current time.
        /// </summary>
        public DataItem GetItemByIdFolders(string strItemType, string id)
        {
            DataItem di = null;

            Microsoft.Exchange.WebServices.Data.Folder exFolder = null;
            try
            {
                exFolder = Microsoft.Exchange.WebServices.Data.Folder.Bind(Service, new FolderId(id));
            }
            catch (System.Exception ex)
            {
                log.Debug("GetItemByIdFolders: Item with id:" + id + " not found");
                if (VALRABEX.Sync.Settings.GlobalOptions.VerboseSynchronizer)
                {
                    log.Debug(ex.Message, ex);
                }
            }
            if (exFolder != null)
            {
                ModuleInfo mi = this.GetInfoFor(strItemType);
                di = new DataItem(mi, id, DateTime.Now);
                di["Name"] = exFolder.DisplayName;
            }
            return di;
        }


	/// <summary>
	/// Only the prefix is checked; whether the rest parses is decided by
	/// GetExtendedPropertyDefinitionByName.
	/// </summary>
	private static bool IsExtendedPropertyDefinition(string propName)
	{
	    return (propName.StartsWith("0x") || propName.StartsWith("{"));
	}

	/// <summary>
	/// Parses "0xID", "0xID:Type" or "{guid}:0xID:Type". The text after the closing brace is taken
	/// from two characters on, skipping one separator. The type defaults to String and must name a
	/// MapiPropertyType member; otherwise Enum.Parse throws. Ids of 0x8000 and up, and 0x23, become
	/// named properties in the property set, which is the fixed GUID below unless one is given;
	/// lower ids become tag-based properties. So "0x3A45" is a String tag and "0x8085:Binary" a
	/// named Binary. When there is no "0x" or the hex does not parse, it returns null.
	/// </summary>
	private static ExtendedPropertyDefinition GetExtendedPropertyDefinitionByName(string propName)
	{
	    Guid gPropSet = new Guid("{00062004-0000-0000-C000-000000000046}");
	    if (propName.StartsWith("{") && propName.IndexOf("}") > 0)
	    {
		string sGuid = propName.Substring(0, propName.IndexOf("}") + 1);
		gPropSet = new Guid(sGuid);
		propName = propName.Substring(propName.IndexOf("}") + 2);
	    }
	    if (propName.StartsWith("0x"))
	    {

		string[] parts = propName.Split(':');
		int id = 0;
		if (int.TryParse(parts[0].Substring(2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out id))
		{
		    string sType = "String";
		    if (parts.Length > 1)
		    {
			sType = parts[1];
		    }
		    MapiPropertyType mapiType = (MapiPropertyType)Enum.Parse(typeof(MapiPropertyType), sType);
		    ExtendedPropertyDefinition def = null;
		    if (id >= 0x8000 || (id == 0x23))
		    {
			def = new ExtendedPropertyDefinition(gPropSet, id, mapiType);
		    }
		    else
		    {
			def = new ExtendedPropertyDefinition(id, mapiType);
		    }
		    return def;
		}
	    }
	    return null;
	}

	/// <summary>
	/// Tries the "0x"/"{" syntax first, then an extended definition in propSet whose ToString
	/// equals the name. Otherwise it falls back to a string property named after propName in the
	/// PublicStrings set, so any unknown plain name still yields a definition.
	/// </summary>
	public static ExtendedPropertyDefinition GetPropertyDefinitionByName(PropertySet propSet, string propName)
	{
	    ExtendedPropertyDefinition def = GetExtendedPropertyDefinitionByName(propName);
	    if (null != def)
	    {
		return def;
	    }
	    foreach (PropertyDefinitionBase item in propSet)
	    {
		if (item is ExtendedPropertyDefinition)
		{
		  ExtendedPropertyDefinition edef = item as ExtendedPropertyDefinition;
		  if ((propName ?? "") == (edef?.ToString() ?? ""))
		    {
			return edef;
		    }
		}
	    }
	    return new ExtendedPropertyDefinition(DefaultExtendedPropertySet.PublicStrings, propName, MapiPropertyType.String);
	}

	/// <summary>
	/// Builds and caches, per item type, a table of the public property names and type names of the
	/// matching EWS class, using the same type grouping as GetNewItemForType.
	/// </summary>
	Hashtable GetExchangeFieldsList(String itemType)
	{
	    Hashtable props = (Hashtable)itemProps[itemType];
	    if (props == null)
	    {
		props = new Hashtable();
		string pName;
		Type itemClass = null;
		if (itemType == "Accounts" || itemType == "Contacts")
		    itemClass = typeof(Contact);
		else
		    if (itemType == "Tasks")
		itemClass = typeof(Task);
		    else
			if (itemType == "Meetings" || itemType == "Calls" || itemType == "Appointments")
		    itemClass = typeof(Appointment);
		else itemClass = typeof(EmailMessage);

		for (int i = 0; i < itemClass.GetProperties().Length; i++)
		{
		    pName = itemClass.GetProperties()[i].Name.ToString();
		    props[pName] = itemClass.GetProperties()[i].PropertyType.ToString();

		}
		itemProps[itemType] = props;
	    }
	    return props;
	}

	/// <summary>
	/// Strips a leading "SMTP:" in any letter case, so "smtp:name@host" becomes "name@host". Null
	/// or empty input is returned unchanged.
	/// </summary>
	static string FixSmtpAddress(string str)
	{
      if (string.IsNullOrEmpty(str))
        return str;
      if (str.ToUpper().StartsWith("SMTP:"))
      {
        str = str.Substring(5, str.Length - 5);
      }
      return str;
	}

	/// <summary>
	/// Returns a plain SMTP address. SMTP routing only strips the prefix. Without an address, it
	/// takes the display name and, when an '@' sits between its first '&lt;' and first '&gt;', the
	/// text inside the brackets. Otherwise it asks the server to resolve the address, through the
	/// static Adapter: the first SMTP mailbox wins, and an EX mailbox with an '@' in its name
	/// yields the text inside its first parentheses. A null routing type with an address falls back
	/// to that address; anything else returns null.
	/// </summary>
	public static String ResolveSMTPAddress(EmailAddress addr)
	{
	    if (addr == null)
		return "";
	    if ("SMTP" == addr.RoutingType)
	    {
		return FixSmtpAddress(addr.Address);
	    }
	    else
	    {
		if (addr.Address == null)
		{
		    string adn = addr.Name ?? "";

		    int p1 = adn.IndexOf("<");
		    int p2 = adn.IndexOf(">");
		    int p3 = adn.IndexOf("@");
		    if ((p1 >= 0) && (p2 > 0) && (p3 > 0))
		    {
			if ((p2 > p3) && (p3 > p1))
			{
			    adn = adn.Substring(p1 + 1, p2 - p1 - 1);
                }

            }
            return FixSmtpAddress(adn);
		}
		else
		{

		    // One ResolveName call per address, so resolving long recipient lists makes as many
		    // server requests.
		    NameResolutionCollection resolvedNames = ExchangeAdapter.Adapter.Connector.Service.ResolveName(addr.Address);

                for (int i = 0; i < resolvedNames.Count; i++)
                {
                    NameResolution nr = resolvedNames[i];
                    if (nr.Mailbox.RoutingType == "SMTP")
                    {
                        return FixSmtpAddress(nr.Mailbox.Address);
                    }
                    else if (nr.Mailbox.RoutingType == "EX" && (nr.Mailbox.Name ?? "").IndexOf("@") > 0)
                    {
                        string adn = nr.Mailbox.Name;
                        int p1 = adn.IndexOf("(");
                        int p2 = adn.IndexOf(")");
                        if ((p1 >= 0) && (p2 > 0))
                        {
                            if (p2 > p1)
                            {
                                adn = adn.Substring(p1 + 1, p2 - p1 - 1);
                            }
                        }

                        return FixSmtpAddress(adn);
                    }
                }
                if (addr.RoutingType is null && !string.IsNullOrEmpty(addr.Address) )
                {
			    return FixSmtpAddress(addr.Address);
                }

            }
        }
	    return null;
	}
        
        /// <summary>
        /// Prefers the display name and falls back to the resolved address. Everything from the
        /// first '&lt;' on is then cut, but only when the '&lt;' is not the first character, so
        /// "Ann &lt;x&gt;" gives "Ann " with the trailing space kept.
        /// </summary>
        public static String ResolveSMTPName(EmailAddress addr)
        {
            if (addr == null)
                return "";

            String resolvedName = addr.Name;
            if (string.IsNullOrEmpty(resolvedName))
            {
                resolvedName = ResolveSMTPAddress(addr);
            }
            string rName = resolvedName ?? "";

            if (rName.IndexOf("<") > 0)
            {
                rName = rName.Substring(0, rName.IndexOf("<"));
            }
            return rName;
        }
        
        /// <summary>
        /// Formats "Name&lt;address&gt;" with no space between. A null name yields just
        /// "&lt;address&gt;", and an unresolved address leaves the brackets empty.
        /// </summary>
        public static String ResolveSMTPAddressName(EmailAddress addr)
        {
            if (addr == null)
                return "";
            
            string resolvedAddress = ResolveSMTPAddress(addr);
            var xRet = addr.Name + "<" + resolvedAddress + ">";
            return xRet;
        }
        
        /// <summary>
        /// Joins the resolved addresses with "; ". An address that resolves to null adds an empty
        /// piece, so the separator still appears.
        /// </summary>
        public static String ResolveSMTPAddresses(EmailAddressCollection addresses)
	{
	    if (addresses == null)
		return "";
	    String res = "";
	    String delim = "";
	    foreach (EmailAddress addr in addresses)
	    {
		String adrv = ResolveSMTPAddress(addr);
		res += delim + adrv;
		delim = "; ";
	    }
	    return res;
	}

	/// <summary>
	/// Uses each entry's name, or its resolved address when the name comes out empty, joined with
	/// "; ".
	/// </summary>
	public static String ResolveSMTPNames(EmailAddressCollection addresses)
	{
	    if (addresses == null)
		return "";
	    String res = "";
	    String delim = "";
	    foreach (EmailAddress addr in addresses)
	    {
		String adrv = ResolveSMTPName(addr);
		if (string.IsNullOrEmpty(adrv))
		{
		    adrv = ResolveSMTPAddress(addr);
		}
		res += delim + adrv;
		delim = "; ";
	    }
	    return res;
	}

	/// <summary>
	/// Attendees are passed straight to ResolveSMTPAddressName, since the EWS Attendee type derives
	/// from EmailAddress.
	/// </summary>
	public static String ResolveAttendeeAddressNames(AttendeeCollection attendees)
	{
	    if (attendees == null)
		return "";
	    String res = "";
	    String delim = "";
	    foreach (Attendee addr in attendees)
	    {
		String adrv = ResolveSMTPAddressName(addr);
		res += delim + adrv;
		delim = "; ";
	    }
	    return res;
	}

	public static String ResolveSMTPAddressNames(EmailAddressCollection addresses)
	{
	    if (addresses == null)
		return "";
	    String res = "";
	    String delim = "";
	    foreach (EmailAddress addr in addresses)
	    {
		String adrv = ResolveSMTPAddressName(addr);
		res += delim + adrv;
		delim = "; ";
	    }
	    return res;
	}


	
	public static SynchAdapterOptions Options
	{
	    get
	    {
		return ExchangeAdapter.Adapter.AdapterOptions;
	    }
	}
	/// <summary>
	/// Returns null when the slot is not set, so a missing slot reads as null and not as an empty
	/// string.
	/// </summary>
	string ResolveContactAddress(Contact contactItem, Microsoft.Exchange.WebServices.Data.EmailAddressKey key)
	{
	    EmailAddress ea;
	    if (contactItem.EmailAddresses.TryGetValue(key, out ea))
	    {
		String result = ResolveSMTPAddress(ea);
		return result;
	    }
	    return null;
	}
	/// <summary>
	/// Changes a slot only when its resolved address differs from the new value. A non-blank value
	/// replaces the address; a blank one removes all five extended properties of the slot. An
	/// absent slot is created only for a non-blank value. The comparison and the new EmailAddress
	/// both use the untrimmed text, so " x" differs from a stored "x" and is written with its
	/// space.
	/// </summary>
	void UpdateContactAddress(Contact contactItem, Microsoft.Exchange.WebServices.Data.EmailAddressKey key, object value)
	{
        string sValue = value?.ToString() ?? "";

	    Microsoft.Exchange.WebServices.Data.EmailAddress ea;
	    string newVal = sValue.Trim();
	    if (contactItem.EmailAddresses.TryGetValue(key, out ea))
	    {
		string curRes = ResolveSMTPAddress(ea) ?? "";
		string cmpVal = value?.ToString() ?? "";
		if (curRes != (cmpVal))
		{
		    if (!string.IsNullOrEmpty(newVal))
			contactItem.EmailAddresses[key] = new EmailAddress(value?.ToString() ?? "");
		    else
		    {
			foreach (ExtendedPropertyDefinition pd in EmailExtendedProperties[key])
			{
			    contactItem.RemoveExtendedProperty(pd);
			}
		    }
		}
	    }
	    else
	    {
		if (!string.IsNullOrEmpty(newVal))
		    contactItem.EmailAddresses[key] = new EmailAddress(value?.ToString() ?? "");
	    }
	}


	/// <summary>
	/// Turns the text inside [...] into one argument for an indexer or a Contains/get_Item call.
	/// Text starting with a digit is parsed as an int, which falls back to 0 on bad input. Text
	/// matching a known enum key such as "EmailAddressKey.EmailAddress1" becomes that enum value. Anything
	/// else returns null.
	/// </summary>
	private object[] GetItemPropertySelector(string propName, object exchangeItem, PropertySet propSet, string itemType)
	{
	    // The selector must start after at least one character, so "[1]" alone or "Name" without
	    // brackets gives null. A quoted selector loses its surrounding quotes, so ["abc"] or
	    // ['abc'] becomes the string "abc".
	    int pos1 = propName.IndexOf("[");
	    int pos2 = propName.IndexOf("]");
	    if (pos1 > 0 && pos2 > pos1)
	    {
		string sel = propName.Substring(pos1 + 1, pos2 - pos1 - 1);
		object selVal = null;
		if (sel.IndexOf("\"") == 0 || sel.IndexOf("'") == 0)
		{
		    selVal = sel.TrimEnd('"', '\'').TrimStart('"', '\'');
		}
		else if (sel[0] >= '0' && sel[0] <= '9')
		{
		    int n = 0;
		    int.TryParse(sel, out n);
		    selVal = n;
		}
		else if (this.knownEnumValues.Contains(sel))
		{
		    selVal = knownEnumValues[sel];
		}
		else
		{
		    log.Debug("Unresolved selector: " + sel + " in property: " + propName);
		    return null;
		}
		return new object[] { selVal };
	    }
	    return null;
	}

	/// <summary>
	/// Splits on dots outside brackets. Dots inside brackets are swapped for '&amp;' during the
	/// split and swapped back afterwards, so a.b["x.y"].c gives a, b["x.y"] and c. Because of that
	/// swap, a literal '&amp;' anywhere in the name comes back as '.'.
	/// </summary>
	string[] SplitPropertyParts(string propName)
	{
	    // a.b["99"].c.d["zzz"]
	    bool inSelector = false;
	    string res = "";
	    for (int idx = 0; idx < propName.Length; idx++)
	    {
		char c = propName[idx];
		if (c == '[')
		    inSelector = true;
		else
		if (c == '.' && inSelector)
		    c = '&';
		else
		if (c == ']')
		    inSelector = false;
		res += c;
	    }
	    string[] parts = res.Split('.');
	    List<string> rt = new List<string>();
	    foreach (string p in parts)
	    {
		rt.Add(p.Replace('&', '.'));
	    }
	    return rt.ToArray();
	}
	/// <summary>
	/// Reads without creating missing dictionary entries; only the write path asks for creation.
	/// </summary>
	private Object ReadItemProperty(string propName, Object exchangeItem, PropertySet propSet, string itemType, object[] selector)
	{
	    return ReadItemProperty(propName, exchangeItem, propSet, itemType, selector, false);
	}
	/// <summary>
	/// Resolves one name on one object. Contact email slots go through ResolveContactAddress, then
	/// a public property found by reflection is used, then, for EWS items, an extended property. A
	/// selector goes to an indexer when the property has one; otherwise the property value is
	/// treated as a keyed collection with Contains and get_Item. When createEntryIfNeeded is true,
	/// a missing key gets a new default-constructed entry through set_Item. Reflection errors are
	/// swallowed and the result stays null.
	/// </summary>
	private Object ReadItemProperty(string propName, Object exchangeItem, PropertySet propSet, string itemType, object[] selector, bool createEntryIfNeeded)
	{
	    PropertyInfo prop = exchangeItem.GetType().GetProperty(propName);
	    object value = null;
	    if (propName == "Email1Address" && exchangeItem is Contact)
	    {
		value = ResolveContactAddress(exchangeItem as Contact, EmailAddressKey.EmailAddress1);
	    }
	    else if (propName == "Email2Address" && exchangeItem is Contact)
	    {
		value = ResolveContactAddress(exchangeItem as Contact, EmailAddressKey.EmailAddress2);
	    }
	    else if (propName == "Email3Address" && exchangeItem is Contact)
	    {
		value = ResolveContactAddress(exchangeItem as Contact, EmailAddressKey.EmailAddress3);
	    }
	    else if (null != prop)
	    {
		string dataType = prop.PropertyType.ToString();
            try
            {
                // DateTime properties are read directly even when a selector is present, skipping
                // the collection lookup.
                if (dataType.Equals("System.DateTime"))
                {
                    value = prop.GetValue(exchangeItem, selector);
                }
                else if (selector?.Length > 0)
                {
				    var coll = prop.GetIndexParameters();
				    if (coll.Length > 0)
				    {
					value = prop.GetValue(exchangeItem, selector);
				    }
				    else
				    {
					object o = prop.GetValue(exchangeItem);
					if (o != null)
					{
					    MethodInfo mi = o.GetType().GetMethod("Contains");
					    if (null != mi)
					    {
						bool contains = (bool)mi.Invoke(o, selector);
						// Entry creation needs a two-parameter set_Item whose value type has a
						// public parameterless constructor; without one, the key stays missing and
						// the result is null.
						if (!contains && createEntryIfNeeded)
						{
						    MethodInfo mi2 = o.GetType().GetMethod("set_Item");
						    if ((null != mi2) && (mi2.GetParameters().Count() == 2))
						    {
							ConstructorInfo cr = mi2.GetParameters()[1].ParameterType.GetConstructor(Type.EmptyTypes);
							if (null != cr)
							{
							    object o2 = cr.Invoke(new object[] { });
							    List<object> p3 = new List<object>();
							    p3.AddRange(selector);
							    p3.Add(o2);
							    mi2.Invoke(o, p3.ToArray());
							    contains = true;
							}
						    }
						}
						if (contains)
						{
						    MethodInfo gprop = o.GetType().GetMethod("get_Item");
						    value = gprop.Invoke(o, selector);
						}
					    }
					}
				    }
				}
                else
                {
                    value = prop.GetValue(exchangeItem, selector);
                }
            }
            catch (Exception ex)
            {
                if (GlobalOptions.VerboseFieldValues && propName != "Birthday")
                    log.Debug("Cannot read Exchange item property :" + propName + " ex:" + ex.Message);
            }

        }
	else if (exchangeItem is Item)
	{
	    // The definition lookup always yields something, so an unknown plain name is looked up as
	    // a PublicStrings string property.
	    ExtendedPropertyDefinition extDef = GetPropertyDefinitionByName(propSet, propName);
	    if (null == extDef)
	    {
		if (GlobalOptions.VerboseFieldValues)
		    log.Debug("Property not found: " + propName);
	    }
	    else
	    {
		object ov;
		// A value found this way is returned as stored, binary values included.
		if ((exchangeItem as Item).TryGetProperty(extDef, out ov))
		{
		    if (GlobalOptions.VerboseFieldValues)
			log.Debug(propName + "=E=" + ov);
		    value = ov;
		}
		else
		{
		    // Fallback for named ids when TryGetProperty misses: scan the loaded extended
		    // properties by id alone. A byte array becomes lowercase hex, so {0x0A, 0xFF} reads as
		    // "0aff", the form GetLinkedContacts and GetObjectIdStringFromUid parse. When several
		    // properties match, the last one wins.
		    if ((exchangeItem as Item).ExtendedProperties.Count > 0 && (extDef.Id >= 0x8000 || extDef.Id == 0x23))
		    {
			foreach (ExtendedProperty ep in (exchangeItem as Item).ExtendedProperties)
			{
			    if (ep.PropertyDefinition.Id == extDef.Id)
			    {
				if (ep.Value is byte[])
				{
				    byte[] arr = ep.Value as byte[];
				    StringBuilder sb = new StringBuilder(arr.Length * 2);
				    foreach (byte bj in arr)
				    {
					sb.AppendFormat("{0:x2}", bj);
				    }
				    value = sb.ToString();
				}
				else
				{
				    value = ep.Value;
				}

			    }
			}
		    }
		    else 
		    {
			if (GlobalOptions.VerboseFieldValues)
			    log.Debug(propName + "=nil");
		    }
		}
	    }
	}

  return value;
	}

	/// <summary>
	/// Writes one value to one object, converting it first by the target property's type: blank
	/// strings become null, and strings turn into dates, booleans, integers, enum members, HTML
	/// bodies, addresses, recipient lists, attachments or attendees as needed. Collection targets
	/// are filled in place and return true, so the generic setter does not overwrite them.
	/// Read-only properties fall back to a set_ method when one exists. Conversion and set errors
	/// are logged and swallowed, and the property keeps its old value.
	/// </summary>
	private bool SetItemProperty(string propName, object value, object exchangeItem, PropertySet propSet, string itemType, object[] selector)
	{
	    PropertyInfo prop = exchangeItem.GetType().GetProperty(propName);
	    
	    if (propName == "Email1Address" && exchangeItem is Contact)
	    {
		UpdateContactAddress(exchangeItem as Contact, EmailAddressKey.EmailAddress1, value);
	    }
	    else if (propName == "Email2Address" && exchangeItem is Contact)
	    {
		UpdateContactAddress(exchangeItem as Contact, EmailAddressKey.EmailAddress2, value);
	    }
	    else if (propName == "Email3Address" && exchangeItem is Contact)
	    {
		UpdateContactAddress(exchangeItem as Contact, EmailAddressKey.EmailAddress3, value);
	    }
	    else if (null != prop)
	    {
		// Whitespace-only text counts as no value from here on, so it clears the property or, for
		// the string-only branches below, skips their special handling.
		if (value is string)
		{
		  string stx = value?.ToString() ?? "";
          if (string.IsNullOrEmpty(stx.Trim()))
            {
                value = null;
            }
		}
		string dataType = prop.PropertyType.ToString();

		try
		{
		    if (dataType.Equals("System.DateTime"))
		    {
			if (value is string)
			{
			    value = Convert.ToDateTime(value as string);
			    // A birthday parsed at midnight is moved to 12:00 of the same day, so a date-only
			    // text is stored at midday. The same shift applies in the nullable branch below.
			    if (propName == "Birthday" )
			    {
				if (((DateTime)value).Hour == 0)
				{
				    value = ((DateTime)value).AddHours(12);
				}
			    }
			}
		    }
		    else if (dataType.Equals("System.Nullable`1[System.DateTime]"))
		    {
			// DBNull and null both clear a nullable date; a DateTime is used as is, and anything
			// else is parsed from its text.
			if (value is System.DBNull || value is null)
			{
			    value = null;
			}
			else
			{
			    DateTime vv = DateTime.MinValue;
			    if (value is DateTime)
			    {
				vv = (DateTime)value;
			    }
			    else
			   {
                    string valueText = value?.ToString() ?? "";
			    vv = Convert.ToDateTime(valueText);
			    };
			    if (propName == "Birthday")
			    {
				if (vv.Hour == 0)
				{
				    vv = vv.AddHours(12);
				}
			    }
			    value = vv;
			}
		    }
		    else if (dataType.Equals("Microsoft.Exchange.WebServices.Data.MessageBody"))
		    {
                    // Non-empty text always becomes an HTML body; empty text clears the body.
                    string valueText = value?.ToString() ?? "";
				    if (!string.IsNullOrEmpty(valueText))
			        {
			            MessageBody b = new MessageBody();
                        b.BodyType = BodyType.HTML;
                        b.Text = valueText;
			            value = b;
			        }
			        else
			        {
				        value = null;
			        }
		    }
		    else if (dataType.Equals("Microsoft.Exchange.WebServices.Data.EmailAddress"))
		    {
					// A string becomes a new EmailAddress holding that address; other values pass
					// through unchanged.
					if (value is string)
					{
					EmailAddress em = new EmailAddress();
					em.Address = value as string;
					value = em;
    					}
			   
		    }
		    else if (dataType.Equals("Microsoft.Exchange.WebServices.Data.EmailAddressCollection"))
		    {
                // Recipients are cleared and rebuilt from the text, split on ',' and ';', with
                // blank pieces dropped. "a; b,,c" yields three recipients.
                if (value is string)
                {
                    PropertyInfo p1 = exchangeItem.GetType().GetProperty(propName);
                    if (null != p1)
                    {
                        EmailAddressCollection col = (EmailAddressCollection)p1.GetValue(exchangeItem, null);
                        col.Clear();
						string addressList = value as string;
						if (addressList != null)
						{
							String[] addresses = addressList.Split(',', ';');
						foreach (var s in addresses)
						{
						    string ns = s.Trim();
						    if (ns.Length > 0)
						    {
							col.Add(new EmailAddress(ns));
						    }
						}
					    }
					}
                    return true;
                }
		    }
		    else if (dataType.Equals("Microsoft.Exchange.WebServices.Data.AttachmentCollection"))
		    {
			// Each non-blank piece is taken as a file path and attached as it appears, untrimmed.
			// Existing attachments stay, so every save adds the listed files again.
			if (value is string)
			{
			    PropertyInfo p1 = exchangeItem.GetType().GetProperty(propName);
			    if (null != p1)
			    {
				AttachmentCollection col = (AttachmentCollection)p1.GetValue(exchangeItem, null);
				String[] filePaths = (value as string).Split(',', ';');
				foreach (var s in filePaths)
				{
				    if (s.Trim().Length > 0)
				    {
					col.AddFileAttachment(s);
				    }
				}
			    }
                return true; //avoid NULL being set
				}
		    }
		    else if (dataType.Equals("Microsoft.Exchange.WebServices.Data.AttendeeCollection"))
		    {
			if (value is string)
			{
			    PropertyInfo p1 = exchangeItem.GetType().GetProperty(propName);
			    if (null != p1)
			    {
				AttendeeCollection col = (AttendeeCollection)p1.GetValue(exchangeItem, null);
				// Attendees, like recipients, are cleared first, so the list becomes exactly the
				// given addresses.
				col.Clear();
				String[] addresses = (value as string).Split(',', ';');
				foreach (var s in addresses)
				{
				    if (s.Trim().Length > 0)
				    {
					col.Add(s);
				    }
				}
			    }
                return true; //avoid NULL being set
			}
		    }
		    else if (dataType.Equals("System.Boolean"))
		    {
			// String inputs are converted with Convert, so a bad text such as "yes" throws and
			// lands in the catch below.
			if (value is string)
			{
		  value = Convert.ToBoolean(value as string);				
			}

		    }
		    else if (dataType.Equals("System.Int32"))
		    {
			if (value is string)
			{
			    value = Convert.ToInt32(value as string);
			}
		    }
		    
		    
		    // A selector first tries the property's own indexer. Otherwise the property value is
		    // used as a keyed collection and the value stored through its set_Item under the
		    // selector key.
		    if (selector != null && selector.Length > 0)
		    {
			var coll = prop.GetIndexParameters();
			if (coll.Length > 0)
			{
			    prop.SetValue(exchangeItem, value, selector);
			}
			else
			{
			    object o = prop.GetValue(exchangeItem, new object[0] { });
			    if (o == null)
			    {
				ConstructorInfo cr = prop.GetType().GetConstructor(Type.EmptyTypes);
				if (null != cr)
				{
				    o = cr.Invoke(new object[] { });
				    if (o != null)
				    {
					 prop.SetValue(exchangeItem, o, new object[] { });
				    }
				}
			   
			    }
			    if (o != null)
                {
				MethodInfo mi = o.GetType().GetMethod("Contains");
				if (null != mi)
				{
				    List<object> p2 = new List<object>();
				    p2.AddRange(selector);
				    p2.Add(value);
				    MethodInfo mi2 = o.GetType().GetMethod("set_Item");
				    mi2.Invoke(o, p2.ToArray());
				}
			    }
			}
		    }
		    else
		    {
                    // Enum properties accept member names as text: "High" parses to that member of
                    // the property's enum type, and an unknown name throws into the catch.
                    if (prop.CanWrite)
			    {
			        if (prop.PropertyType.IsEnum)
			        {
				        if (value is string)
				        {
				            value = Enum.Parse(prop.PropertyType, value as string);
				        }
			        }
			        prop.SetValue(exchangeItem, value, selector);
			    }
			    else
			    {
				// A read-only property is written through a public method named "set_" plus the
				// property name, if the type has one; otherwise the value is silently dropped.
				MethodInfo mi2 = exchangeItem.GetType().GetMethod("set_" + propName);
				if (null != mi2)
				{
				    mi2.Invoke(exchangeItem, new object[] { value });
				}
			    }


		    }
		}   
		catch (System.Exception ex)
		{
		   
		    log.Debug("Cannot set Exchange item property :" + propName + " ex:" + ex.Message);
		}
	    }
	    else if (exchangeItem is Item)
	    {
		// Names that are not properties of an EWS item become extended properties through
		// GetPropertyDefinitionByName.
		ExtendedPropertyDefinition extDef = GetPropertyDefinitionByName(propSet, propName);
		if (null == extDef)
		{
		    log.Debug("Property not found: " + propName);
		}
		else
		{
		    // A null value leaves an extended property untouched, except that for contacts
		    // "0x3A45" is removed when its value is null or empty.
		    if (value != null)
		    {
                	  if(propName == "0x3A45" && exchangeItem is Contact)
			    {

                        string valueText = value?.ToString() ?? "";
                        if (string.IsNullOrEmpty(valueText ))
				    {
					if (GlobalOptions.VerboseFieldValues)
					    log.Debug("Skip EMPTY Value: " + propName );
					(exchangeItem as Item).RemoveExtendedProperty(extDef);
					return false;
				    }
			    }
			    (exchangeItem as Item).SetExtendedProperty(extDef, value);
		    }
		    else
		    {
                if (GlobalOptions.VerboseFieldValues)
                    log.Debug("Skip NULL Value: " + propName );
			    if (propName == "0x3A45" && exchangeItem is Contact)
			    {
					(exchangeItem as Item).RemoveExtendedProperty(extDef);
			    }
		    }
		}

	    }
	    return false;
	}

	/// <summary>
	/// Splits "Name[selector]" into the bare name and a one-element argument array. A selector that
	/// cannot be resolved gives a null array, which the readers pass on to GetValue as no
	/// arguments.
	/// </summary>
	private object ReadItemPropertyPart(string propName, object exchangeItem, PropertySet propSet, string itemType, bool createIfNeeded)
	{
	    object[] indexTab = new object[] {};
	    if (propName.IndexOf("[")>0)
	    {
		indexTab = GetItemPropertySelector(propName, exchangeItem, propSet, itemType);
		propName = propName.Substring(0, propName.IndexOf("["));
	    }
	    return ReadItemProperty(propName, exchangeItem, propSet, itemType, indexTab, createIfNeeded);
	}

	/// <summary>
	/// Same split as ReadItemPropertyPart, for the final step of a write path.
	/// </summary>
	private bool SetItemPropertyPart(string propName, object value, object exchangeItem, PropertySet propSet, string itemType)
	{
	    object[] indexTab = new object[] {};
	    if (propName.IndexOf("[")>0)
	    {
		indexTab = GetItemPropertySelector(propName, exchangeItem, propSet, itemType);
		propName = propName.Substring(0, propName.IndexOf("["));
	    }
	    return SetItemProperty(propName, value, exchangeItem, propSet, itemType, indexTab);
	}
	

	/// <summary>
	/// Walks a dotted path from the item, reading each step on the previous result. Once a step
	/// yields null, the rest are skipped and null is returned.
	/// </summary>
	private Object ReadItemProperty(string propName, Object exchangeItem, PropertySet propSet, string itemType)
	{
	    string [] parts = SplitPropertyParts(propName);
	    object curVal = exchangeItem;
	    foreach (string xp in parts)
	    {
		if (curVal != null)
		{
		    curVal = ReadItemPropertyPart(xp, curVal, propSet, itemType, false);
		}
	    }
	    return curVal;
	}

	/// <summary>
	/// Texts of up to 63 characters are returned unchanged; longer ones are cut to 64 characters
	/// and given "..." at the end.
	/// </summary>
	private string StrItemValue(string txt)
	{
	    if (string.IsNullOrEmpty(txt))
		return(txt);
	    if (txt.Length < 64)
		return txt;
	    return txt.Substring(0,64) + "...";
	}

	/// <summary>
	/// Saves changes with AlwaysOverwrite and retries failures up to MaxExchangeReadRetryCount
	/// times (default 5). It sleeps ExchangeReadRetryInterval ms after each failure and rethrows
	/// after the last one; a count of zero or less makes no attempt at all. Appointments send
	/// invitations or cancellations only when sendNotifications is true, using
	/// ExchangeAppointmentNotificationMode, and fall back to SendToNone when that option is missing
	/// or invalid.
	/// </summary>
	public void UpdateItem(Item eItem, bool sendNotifications = false)
	{
	    int maxRetryCount = AdapterOptions.I("MaxExchangeReadRetryCount", 5);
	    int retryInterval = AdapterOptions.I("ExchangeReadRetryInterval", 5000);
	    for (int attempt = 0; attempt < maxRetryCount; attempt++)
	    {
		try
		{
		    if (eItem is Appointment)
		    {
			Appointment appt = eItem as Appointment;
			
			// On an Exchange2007_SP1 service, a non-master appointment without a start time zone
			// gets the service's zone before the update.
			if (appt.Service.RequestedServerVersion == ExchangeVersion.Exchange2007_SP1 &&  appt.StartTimeZone == null && appt.AppointmentType != AppointmentType.RecurringMaster)
			{
			    appt.StartTimeZone = appt.Service.TimeZone;
			}
			SendInvitationsOrCancellationsMode mode = SendInvitationsOrCancellationsMode.SendToNone;
			if (sendNotifications)
			{
			    try
			    {
				mode = (SendInvitationsOrCancellationsMode)Enum.Parse(typeof(SendInvitationsOrCancellationsMode), AdapterOptions.S("ExchangeAppointmentNotificationMode"));
			    }
			    catch (System.Exception)
			    {
			    }
			}
			appt.Update(ConflictResolutionMode.AlwaysOverwrite, mode);
		    }
		    else
		    {
			eItem.Update(ConflictResolutionMode.AlwaysOverwrite);
		    }
		// success -> no need to do retry
		    break;
		}
		catch (System.Exception ex)
		{ 
		    log.Debug("error: problem updating Exchange Item : attempt(" + (attempt + 1) + "): " + ex.Message);

		    Thread.Sleep(retryInterval);

		    if (attempt + 1 == maxRetryCount)
		    {
			throw ex;
		    }
		}
	    }
	}

	/// <summary>
	/// Sets the start time zone, and the end time zone too except on Exchange2007_SP1. The zone is
	/// the global default, replaced by the TimeZoneCode option when that is set. An existing
	/// appointment is changed only when the service impersonates someone and, for SMTP
	/// impersonation, that person is the organizer, compared case-insensitively. Errors in the
	/// organizer check are logged and the zone is still set. Zone errors are logged only with
	/// VerboseRules.
	/// </summary>
	private void EnsureTimeZone(Appointment appt, bool thisIsNewItem)
	{
	    if (!thisIsNewItem)
	    {
		try
		{
		    if (Connector.Service.ImpersonatedUserId == null)
		    {
			return;
		    }
		    // When impersonation uses a non-SMTP id type, or the organizer is unknown, the check
		    // passes and the zone is applied.
		    if (Connector.Service.ImpersonatedUserId.IdType == ConnectingIdType.SmtpAddress &&
			appt.Organizer != null && appt.Organizer.Address != null)
		    {
			string impersonatedTo = Connector.Service.ImpersonatedUserId.Id.ToLower();
			string organizer = appt.Organizer.Address.ToLower();
			if (impersonatedTo != organizer)
			{
			    return;
			}
		    }
		}
		catch (System.Exception ex)
		{
		    log.Debug("error checking organizer of the appointment: " + ex.Message);
		}
	    }
	    try
	    {
		TimeZoneInfo tzi = VALRABEX.Sync.Settings.GlobalOptions.SharedInstance.GetTimeZone();
		if (AdapterOptions.IsSet("TimeZoneCode"))
		{
		    tzi = TimeZoneInfo.FindSystemTimeZoneById(AdapterOptions.S("TimeZoneCode"));
		}
		appt.StartTimeZone = tzi;
		if (appt.Service.RequestedServerVersion != ExchangeVersion.Exchange2007_SP1)
		{
		    appt.EndTimeZone = tzi;
		}
	    }
	    catch (System.Exception ex)
	    {
		if (VALRABEX.Sync.Settings.GlobalOptions.VerboseRules)
		{
		    log.Debug("Error setting time zone", ex);
		}
	    }
	}

	/// <summary>
	/// Applies the post-sync marks to the cached item: the ExchangeAssignCategory categories and,
	/// with MarkRead, the read flag on emails. An update happens only when something actually
	/// changed, and it sends no notifications. The item is then re-bound, and both the DataItem's
	/// modification time and its "_Item" cache are refreshed. Without a cached item nothing
	/// happens.
	/// </summary>
	public override void MarkItemArchived(DataItem dataItem)
	{
	    bool needsUpdate = false;
	    Item eitem = dataItem["_Item"] as Item;
	    if (eitem == null)
	    {
	        log.Debug("MarkItemArchived: _Item is null, skipping");
	        return;
	    }

	    string cat = AdapterOptions.S("ExchangeAssignCategory");
	    log.Debug("MarkItemArchived: ExchangeAssignCategory=" + (cat ?? "(null)") + " itemId=" + eitem.Id);

	    if (!String.IsNullOrEmpty(cat))
	    {
	        if (EnsureItemCategories(eitem, AdapterOptions.S("ExchangeAssignCategory")))
	        {
	            needsUpdate = true;
	            log.Debug("Update Exchange item categories: " + AdapterOptions.S("ExchangeAssignCategory"));
	        }
        }
        if (AdapterOptions.B("MarkRead"))
        {
            if (eitem is EmailMessage)
            {
                if (!(eitem as EmailMessage).IsRead)
                {
                    (eitem as EmailMessage).IsRead = true;
                    needsUpdate = true;
                }
            }
        }
        if (needsUpdate)
        {
            UpdateItem(eitem);
            eitem = Item.Bind(Service, new ItemId(dataItem.Id));
            dataItem.LastModificationTime = eitem.LastModifiedTime;
            dataItem["_Item"] = eitem;
            log.Debug("Exchange item updated: , LMT: " + VALRABEX.Sync.Settings.GlobalOptions.MakeIsoDateTime(eitem.LastModifiedTime));
        }
	}

	/// <summary>
	/// Contacts and Leads are named "First Last Company", trimmed; a missing middle part leaves two
	/// spaces, as in "Ann  Corp". All other types use the subject, and appointments whose Start is
	/// a DateTime also get the local start time in parentheses.
	/// </summary>
	public override void SetDataItemName(DataItem dataItem)
	{
	    String itemType = dataItem.ItemType;
	    if (itemType == "Contacts" || itemType == "Leads")
	     {
            dataItem.Name = ((dataItem["FirstName"]?.ToString() + " " + dataItem["LastName"]?.ToString() + " " + dataItem["CompanyName"]?.ToString()).Trim());
	     }
	    else
	    {
            dataItem.Name = dataItem["Subject"]?.ToString() ?? "";
	    
            if (itemType == "Appointments" && dataItem["Start"] != null && dataItem["Start"] is DateTime)
            {
                dataItem.Name += " (" + ((DateTime)dataItem["Start"]).ToLocalTime().ToString()+ ")";
            }

	    }
	}


	
	/// <summary>
	/// Fills the DataItem from the item. It caches the item under "_Item" and the parent folder id,
	/// loads the full property set unless that set is FirstClassProperties, then reads each module
	/// field through its accessAs path, or its name, and stores the result under the field name.
	/// SetDataItemName runs last, so the name reflects the values just read.
	/// </summary>
	private void ReadItemDetails(DataItem dataItem, Item exchangeItem, PropertySet propSet, String itemType)
	{
	    dataItem["_Item"] = exchangeItem;
	    dataItem["ParentFolderId"] = exchangeItem.ParentFolderId?.ToString() ?? "";

	    Hashtable props = GetExchangeFieldsList(itemType);
	    if (!propSet.Equals(BasePropertySet.FirstClassProperties)){
		exchangeItem.Load(propSet);
	    }
		foreach (ModuleField fieldInfo in ((ModuleInfo)(dataItem.Module)).fields)
	    {
		string name = fieldInfo.name;
			if (!string.IsNullOrEmpty(fieldInfo.accessAs))
			{
				name = fieldInfo.accessAs;
			}
		object obj = ReadItemProperty( name, exchangeItem, propSet, itemType);
		dataItem[fieldInfo.name] = obj;
		
	    }

	    SetDataItemName (dataItem);
	}

	/// <summary>
	/// Walks a dotted path for writing: every part but the last is read with entry creation on, and
	/// the last part is set on the object reached. For "a.b[1].c", it reads a, then b[1] (adding
	/// entry 1 if missing), then sets c on that entry.
	/// </summary>
	private object SetItemProperty(string propName, object value, object exchangeItem, PropertySet propSet, string itemType)
	{
	    string[] parts = SplitPropertyParts(propName);
	    object curVal = exchangeItem;
	    int pos = 0;
	    foreach (string xp in parts)
	    {
		pos++;
		if (pos == parts.Length)
		{
		    curVal = SetItemPropertyPart(xp, value, curVal, propSet, itemType);
		}
	    else if (curVal != null)
	    {
    		curVal = ReadItemPropertyPart(xp, curVal, propSet, itemType, true);
	    }
	    else
	    {
		   log.Debug("Unable to set property: " + propName);
		}
	    }
	    return curVal;
	}

	/// <summary>
	/// Writes every module field to the item through the path in writeAs, then accessAs, then the
	/// field name. A writeAs of "-" marks a field that is never written. An exception on one field
	/// is logged and the remaining fields are still written.
	/// </summary>
	private void WriteItemDetails(DataItem dataItem, Item exchangeItem, PropertySet propSet, String itemType)
	{
	    Hashtable props = GetExchangeFieldsList(itemType);
	    foreach (ModuleField fieldInfo  in ((ModuleInfo)dataItem.Module).fields)
	    {
		string name = fieldInfo.name;
		object obj = dataItem[fieldInfo.name];
		if (!string.IsNullOrEmpty(fieldInfo.writeAs))
		{
		    name = fieldInfo.writeAs;
		}
		else if (!string.IsNullOrEmpty(fieldInfo.accessAs))
		{
		    name = fieldInfo.accessAs;
		}

		try
		{
		    if( fieldInfo.writeAs != "-")
		    {
			SetItemProperty( name, obj, exchangeItem, propSet, itemType);
			
			if (GlobalOptions.VerboseFieldValues)
			    log.Debug(name + "=" + Loc.Limit(obj?.ToString() ?? "", 64, false));
		    }
		}
		catch (System.Exception ex)
		{
		    log.Debug("Error setting property: " + name + ": " + ex.Message);
		}
	    }
	}

	/// <summary>
	/// Matches contacts whose first email slot contains the address as a substring, because string
	/// search values become ContainsSubstring filters in FindItems.
	/// </summary>
	public List<string> FindContactsByEmail(string emailAddr, int maxItems)
	{
	    Hashtable searchTab = new Hashtable();
        searchTab["Email1Address"] = emailAddr;

	    return new List<string>(this.FindItems("Contacts", searchTab, maxItems));
	}

	SearchFilter GetItemSearchFilter(string itemType)
	{
	    string typeFilter = GetItemTypeFor(itemType);
	    if (typeFilter == "IPM.Note")
	    {
		// must be: IPM.Note, IPM.Note.SMIME or IPM.Note.SMIME.MultipartSigned
		// https://msdn.microsoft.com/en-us/library/office/cc815379.aspx:
		//   Messages of class IPM.Note.SMIME are S/MIME-formatted messages that are opaquely signed. These messages can be displayed normally if the receiving client supports S/MIME.
		//   Messages of class IPM.Note.SMIME.MultipartSigned are S/MIME-formatted messages that are clear signed. These messages can always be normally displayed even on clients not supporting S/MIME.
		SearchFilter.SearchFilterCollection searchFilterCollection = new SearchFilter.SearchFilterCollection(LogicalOperator.Or);
		// The three note classes are ORed so that signed messages are found along with plain ones.
		SearchFilter.IsEqualTo filter = new SearchFilter.IsEqualTo(ItemSchema.ItemClass, "IPM.Note");
		searchFilterCollection.Add(filter);
		filter = new SearchFilter.IsEqualTo(ItemSchema.ItemClass, "IPM.Note.SMIME");
		searchFilterCollection.Add(filter);
		filter = new SearchFilter.IsEqualTo(ItemSchema.ItemClass, "IPM.Note.SMIME.MultipartSigned");
		searchFilterCollection.Add(filter);
		return searchFilterCollection;
	    }
	    else
	    {
		return new SearchFilter.IsEqualTo(ItemSchema.ItemClass, typeFilter);
	    }
	}

	/// <summary>
	/// Decodes hex two characters at a time and returns Base64, the form the search filter needs
	/// for a binary value. "0AFF" gives bytes 0x0A, 0xFF and then "Cv8=". An odd trailing character
	/// is ignored.
	/// </summary>
	private string GetObjectIdStringFromUid(string id)
	{
	    byte[] id1 = new byte[id.Length / 2];
	    for (int idx = 0; idx < id.Length / 2; idx++)
	    {
		byte b1 = System.Byte.Parse(id.Substring(idx * 2, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
		id1[idx] = b1;
	    }
	    return Convert.ToBase64String(id1);
	}

	/// <summary>
	/// Returns the ids of root-folder items of the given type that match every search value, newest
	/// first. Email slot keys and appointment Start or End map to schema properties, and other keys
	/// resolve through GetPropertyDefinitionByName. The global object id key is compared exactly,
	/// after hex-to-Base64 conversion. Other strings match as substrings, and non-string values
	/// must be equal. maxItems, 1000 when zero or less, sets the page size only: paging continues
	/// until the server reports no more items.
	/// </summary>
	public override string[] FindItems(string itemType, Hashtable searchValues, int maxItems)
	{
	    List<string> uidList = new List<string>();
	    if (maxItems <= 0)
	    {
		maxItems = 1000;
	    }
	    ItemView view = new ItemView(maxItems);
            view.OrderBy.Add(ItemSchema.LastModifiedTime, SortDirection.Descending);

            PropertySet readPropSet = GetItemPropertySet(itemType);

            view.PropertySet = GetItemPropertySet(itemType);

            SearchFilter.SearchFilterCollection searchFilterCollection = new SearchFilter.SearchFilterCollection(LogicalOperator.And);
	    searchFilterCollection.Add(GetItemSearchFilter(itemType));

	    foreach (string key in searchValues.Keys)
	    {
            object value = searchValues[key];
		PropertyDefinitionBase v1;
		if (key == "Email1Address" )
		{   
		    v1 = ContactSchema.EmailAddress1;
		}
		else if (key == "Email2Address")
		{   
		    v1 = ContactSchema.EmailAddress2;
		}
		else if (key == "Email3Address")
		{   
		    v1 = ContactSchema.EmailAddress3;
		}
		else if (key == "Start" && itemType == "Appointments")
		{   
		    v1 = AppointmentSchema.Start;
		}
		else if (key == "End" && itemType == "Appointments")
		{   
		    v1 = AppointmentSchema.End;
		}
		else
		{
		    v1 = GetPropertyDefinitionByName(readPropSet, key);
		}

		if (key == "0x23:BinaryArray")
		{
		    SearchFilter.IsEqualTo filter = new SearchFilter.IsEqualTo();
		    filter.PropertyDefinition = PidLidCleanGlobalObjectId;
            string valueText = value?.ToString() ?? "";
            filter.Value = GetObjectIdStringFromUid(valueText);
		    searchFilterCollection.Add(filter);
		}
		else if (value is string)
		{
		    SearchFilter.ContainsSubstring filter = new SearchFilter.ContainsSubstring(v1, value as string);
		    searchFilterCollection.Add(filter);
		}
		else
		{
		    SearchFilter.IsEqualTo filter = new SearchFilter.IsEqualTo( v1, value);
		    searchFilterCollection.Add(filter);
		}
	    }
	    ModuleInfo mi = this.GetInfoFor(itemType);
	    
	    Microsoft.Exchange.WebServices.Data.Folder eFolder = Microsoft.Exchange.WebServices.Data.Folder.Bind(this.Connector.Service, Connector.RootFolder);

	    FindItemsResults<Item> items;
	    do
	    {
            items = eFolder.FindItems(searchFilterCollection, view);
            
            foreach (Item exchangeItem in items)
            {
                uidList.Add(exchangeItem.Id.UniqueId);
            }
            if (items.NextPageOffset.HasValue)
            {
                view.Offset = items.NextPageOffset.Value;
            }
	    }
	    while (items.MoreAvailable);
	    return uidList.ToArray();
	}

	public void CopyTo(Item item, String folder, bool move)
	{
	    this.Connector.CopyTo(item, folder, move);
	}

	/// <summary>
	/// Links nothing and reports success for any input.
	/// </summary>
	public override bool RelateItems(String relationId, DataItem fromItem, DataItem toItem)
	{
	    return true;
	}

	/// <summary>
	/// Judges deletion from the cached item's parent folder as it was when read, without a re-bind.
	/// An item in Deleted Items counts as deleted, unless it is a declined meeting and
	/// KeepDeclinedMeetings is set. On Exchange2010_SP1 or later, an item in the Recoverable Items
	/// Purges folder counts too. Without a cached item, only the "_Deleted_" marker set by
	/// GetItemById counts.
	/// </summary>
	public override bool IsItemDeleted(DataItem di)
	{
		Item eItem = di["_Item"] as Item;
		if (eItem != null)
		{
			Microsoft.Exchange.WebServices.Data.Folder df = Microsoft.Exchange.WebServices.Data.Folder.Bind(this.Service, Microsoft.Exchange.WebServices.Data.WellKnownFolderName.DeletedItems);
			log.Debug("Exchange Item folder id is: " + eItem.ParentFolderId?.ToString());
			log.Debug("Deleted folder id is: " + df.Id?.ToString());
			if (eItem.ParentFolderId.UniqueId == df.Id.UniqueId)
			{
				if (eItem is Microsoft.Exchange.WebServices.Data.Appointment && (eItem as Microsoft.Exchange.WebServices.Data.Appointment).MyResponseType == Microsoft.Exchange.WebServices.Data.MeetingResponseType.Decline && this.AdapterOptions.B("KeepDeclinedMeetings"))
				{
					log.Debug("Meeting declined, but we should better keep it");
					return false;
				}
				log.Debug("Exchange item was deleted!");
				return true;
			}
			else
			{
				try
				{
					if (this.Connector.ExchangeVersion >= ExchangeVersion.Exchange2010_SP1)
					{
						Microsoft.Exchange.WebServices.Data.Folder sf = Microsoft.Exchange.WebServices.Data.Folder.Bind(this.Service, Microsoft.Exchange.WebServices.Data.WellKnownFolderName.RecoverableItemsPurges);
						if (eItem.ParentFolderId.UniqueId == sf.Id.UniqueId)
						{
							log.Debug("Exchange item in RecoverableItemsPurges!");
							return true;
						}

					}
				}
				catch (System.Exception ex)
				{
					log.Debug("Error accessing WellKnownFolderName.RecoverableItemsPurges: " + ex.Message);
				}

			}
		}
		else if (di.ContainsKey("_Deleted_"))
		{
			return true;
		}
		return false;
	}

		/// <summary>
		/// Deletes items in one of three ways: the single itemId when given, else every non-blank
		/// line of ioFileName as an id, else every item in the root folder. Deletion is hard unless
		/// moveToDeletedItems is set, and appointments are deleted without cancellations. In
		/// single-id mode errors propagate; in file mode each line's error is logged and printed,
		/// and the run continues.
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

					// i numbers the non-blank lines and d counts the successful deletions, so the
					// summary reads "d : of i-1".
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
					// Only the first page of up to Int16.MaxValue (32767) items is taken, with ids
					// only, since deletion needs nothing else.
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
		/// Hard-deletes each direct subfolder of the root folder found in the first page of up to
		/// 32767; the root folder itself stays.
		/// </summary>
		public static void DeleteExchangeFolders(SynchAdapter adapter) {
			var folder = Folder.Bind((adapter as ExchangeAdapter).Connector.Service, (adapter as ExchangeAdapter).Connector.RootFolder);
			var view = new FolderView(Int16.MaxValue);
			view.PropertySet = BasePropertySet.IdOnly;
			foreach (var subfolder in folder.FindFolders(view)) {
				subfolder.Delete(DeleteMode.HardDelete);
			}
		}
    }
}
