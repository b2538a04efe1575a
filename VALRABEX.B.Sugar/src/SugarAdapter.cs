/*
 * Connects the synchronization core to the Sugar CRM through the SugarWrapper that the tool
 * context holds. Reads name each item as it arrives. Saves turn every editable field into a string
 * inside a Hashtable and send it to SetItem. After a successful save, the code relates the record
 * to the impersonated user when configured, reads the record's server modification time back, and
 * links any listed invitees. Deletion only sets a deleted flag, and IsItemDeleted reads that same
 * flag. The SugarWrapper property goes back to ToolContext on every access, so the context must be
 * set before any other member is used.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Collections.Generic;
using log4net;
using System.Reflection;
using VALRABEX.Common;
using VALRABEX.Common.Model;
using VALRABEX.Common.Sync;

namespace VALRABEX.B.Sugar
{
    /// <summary>
    /// An adapter between the synchronization core and Sugar
    /// </summary>
	public class SugarAdapter : SynchAdapter
	{
		public override string RepositoryName { get { return "Sugar";}}

		/// <summary>
		/// The "as" cast gives null when CrmWrapper is some other wrapper type, and every member
		/// below that goes through SugarWrapper relies on a Sugar wrapper being in the context.
		/// </summary>
		public SugarWrapper SugarWrapper { get { return ToolContext.CrmWrapper as SugarWrapper; } }

        /// <summary>
        /// for testing capabilities
        /// </summary>
        public static void Test()
		{
	           SugarAdapter sa = new SugarAdapter(null);
	            log.Debug("********** Contacts *********");

	            // DateTime.MinValue sets no lower date bound, so this reads every Contacts item
	            // and names each one.
	            sa.GetItemsByType("Contacts", DateTime.MinValue);
		}

        public void Init()
        {
        }

        /// <summary>
        /// to create an instance of a sugarapapter
        /// </summary>
        /// <param name="tc"></param>
        public SugarAdapter(ToolContext tc)
        {
            // SugarWrapper is resolved through this context on every access, so the context stored
            // here decides which CRM connection all later calls use.
            ToolContext = tc;
            Init();
        }

        /// <summary>
        /// based on Sugar item fields return item name
        /// </summary>
        /// <param name="di"></param>
        public override void SetDataItemName(VALRABEX.Common.Model.DataItem di)
        {
            // "?" stays as the name when neither last_name nor name is present.
            string newDiName = "?";

            if (di["last_name"] != null)
            {
                // Example: last_name "Smith", first_name "Ann" and salutation "Dr." give "Smith
                // Ann Dr.". A null first_name concatenates as empty and leaves "Smith ".
                newDiName = di["last_name"] + " " + di["first_name"];
                // Appending "" turns a null salutation into an empty string, so a missing
                // salutation adds nothing.
                if (!string.IsNullOrEmpty(di["salutation"] + ""))
                {
                    newDiName += " " + di["salutation"];
                }
            }
            else if (di["name"] != null)
            {
                // Items without last_name fall back to name, which is also turned into a string by
                // appending "".
                newDiName = di["name"]+"";
                if (di["date_start"] != null)
                {
                    if (di["date_start"] is System.DateTime)
                    {
                        // The date is shown in local time, and the implicit ToString follows the
                        // current culture's date format.
                        newDiName += " (" + ((DateTime)di["date_start"]).ToLocalTime()+ ")";
                    }
                }

            }

            di.Name = newDiName;
        }

        /// <summary>
        /// Saves an item 
        /// </summary>
        /// <param name="item"></param>
		public override void SaveItem(DataItem item)
        {
            // Demo mode and DontSave items return before anything is sent, leaving Id and
            // LastModificationTime unchanged.
            if (DemoMode) return;
            if (item.DontSave) return;
            Hashtable data = new Hashtable();
            // The id always travels with the field values so that SetItem can address the record.
            data.Add("id", item.Id);
            //when we are saving - date_modified will remain as is - will have the same time as on server

            if (item.parent != null)
            {
                // The parent link is written onto the item itself as well as into the payload.
                item["parent_id"] = item.parent.Id;
                data.Add("parent_id", item["parent_id"]);
            }

            // Each field is tested in order for DateTime, Date, Time and double before the raw
            // value is used, and continue makes the first match win.
            foreach (ModuleField rdi in item.Module.fields)
            {
                //readonly fields are not going to be saved
                if (rdi.displayOnly) continue;

                if (rdi.GetFieldType() == ModuleField.FieldType.DateTime)
                {//format the date
                    // The value goes through + "" first, so a null field reaches the formatter as
                    // an empty string. A DateTime is sent in UTC, as the CRM keeps it and as
                    // DTUtils.parseSugarDateTime reads it back (into local time).
                    string val = item[rdi.name] is DateTime
                        ? DTUtils.makeSugarDateTime(((DateTime)item[rdi.name]).ToUniversalTime(), SugarWrapper.MakeZeroDateTime())
                        : DTUtils.makeSugarDateTime(item[rdi.name]+"", SugarWrapper.MakeZeroDateTime());

                    if (Verbose.VerboseSugarInfo)
                    {
                        log.Debug("Saving Sugar " + rdi.name + " as DateTime:" + val);
                    }
                    data[rdi.name] = val;
                    continue;
                }

                if (rdi.GetFieldType() == ModuleField.FieldType.Date)
                {//convert to Sugar format (only). Note - if it is Date field and came as UTC with time - converting it in the same way
                    string val = DTUtils.makeSugarDate(item[rdi.name]+"", SugarWrapper.MakeZeroDate());

                    if (Verbose.VerboseSugarInfo)
                    {
                        log.Debug("Saving Sugar " + rdi.name + " as Date:" + val);
                    }

                    data[rdi.name] = val;
                    continue;
                }

                if (rdi.GetFieldType() == ModuleField.FieldType.Time)
                {//convert to Sugar format (only)
                    string val = DTUtils.makeSugarTime(item[rdi.name]+"");
                    if (Verbose.VerboseSugarInfo)
                    {
                        log.Debug("Saving Sugar " + rdi.name + " as Time:" + val);
                    }
                    data[rdi.name] = val;

                    continue;
                }

                // Example: 3.5 is sent as "3.5" even under a culture that would write "3,5".
                if (item[rdi.name] is double)//convert from double - local settings may expect a comma here for a number decimal separator
                {
                    double val = (double)item[rdi.name];
                    data[rdi.name] = val.ToString(CultureInfo.InvariantCulture.NumberFormat);
                    continue;
                }

   
                //otherwise - assume it is string
                data[rdi.name] = item[rdi.name];
            }

            if (Verbose.VerboseSugarInfo)
            {
                log.Debug("Preparing for setItem. item module:" + item.Module);
            }
            string moduleName = item.Module.name;

            if (Verbose.VerboseSugarInfo)
            {
                log.Debug("setItem. module:" + moduleName + " #of fields:" + data.Keys.Count);
            }

            // A null or empty id from SetItem skips the block below, so Id and
            // LastModificationTime keep their old values.
            string id = SugarWrapper.SetItem(moduleName, data);
            if ((id != null) && (id.Length > 0))
            {
                //relate the item to USER
                if ( (moduleName.Equals("Contacts") && (ToolContext.AnyOptionI("synchContactsMode") == (int)SugarSettings.SynchContacts.SCSyncToOutlook)) 
                    || AdapterOptions.B("SetSyncToOutlook")
                    )
                {
                    // The record is related to the impersonated user when contacts sync in the
                    // to-Outlook mode, or whenever the adapter option SetSyncToOutlook is on,
                    // whatever the module.
                    SugarWrapper.RelateTo(moduleName, id, "Users", SugarWrapper.ImpersonateUserId);
                }
                //just get MODIFIED time so that we wont do it again
                DateTime mod_dt = DTUtils.parseSugarDateTime((SugarWrapper.GetItem(moduleName, id, new String[] { "date_modified" }))["date_modified"].ToString());
                // Storing the returned id means a newly created record is addressed by its server
                // id from now on.
                item.Id = id;
                item.LastModificationTime = mod_dt;

            }

            // The invitees value is split into lines of the form id>type|name. For example,
            // "u1>Users|n1" yields userId "u1", userType "Users" and userName "n1", which are
            // passed to RelateTo together with the saved item's id.
            if (data["invitees"] != null)
            {
                string[] invitees = (data["invitees"] as string).Split(new char[] { '\n' });
                foreach (string invitee in invitees)
                {
                    // Empty lines, such as the one a trailing newline leaves, and any line
                    // containing a comma are skipped.
                    if (invitee == "") continue;
                    if (invitee.IndexOf(",") > -1) continue;
                    int userIdIdx = invitee.IndexOf(">");
                    string userId = invitee.Substring(0, userIdIdx);
                    int userTypeIdx = invitee.IndexOf("|");
                    string userType = invitee.Substring(userIdIdx+1, userTypeIdx - userIdIdx - 1);
                    string userName = invitee.Substring(userTypeIdx+1, invitee.Length-userTypeIdx - 1);
                    SugarWrapper.RelateTo(userId, item.Id, userType, userName);
                }
            }
        }

        /// <summary>
        /// mark an item as deleted
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public override bool DeleteItem(VALRABEX.Common.Model.DataItem item)
        {
            // Nothing is removed. The record is sent again with deleted set to "1", and success
            // means SetItem returned a non-empty id.
            Hashtable data = new Hashtable();
            data["id"] = item.Id;
            data["deleted"] = "1";
            return (!string.IsNullOrEmpty(SugarWrapper.SetItem(item.Module.name, data)));
        }

        /// <summary>
        /// These private helpers forward to DTUtils, passing the connection's MakeZeroDateTime or
        /// MakeZeroDate result as the second argument where DTUtils takes one.
        /// </summary>
        private DateTime parseSugarDateTime(string dt)
        {
            return DTUtils.parseSugarDateTime(dt);
        }

        private string makeSugarDateTime(DateTime date)
        {
            return DTUtils.makeSugarDateTime(date, SugarWrapper.MakeZeroDateTime());
        }

        private string makeSugarDateTime(string dt)
        {
            return DTUtils.makeSugarDateTime(dt, SugarWrapper.MakeZeroDateTime());
        }

        private string makeSugarDate(DateTime date)
        {
            return DTUtils.makeSugarDate(date, SugarWrapper.MakeZeroDate());
        }

        private string makeSugarDate(string dt)
        {
            return DTUtils.makeSugarDate(dt, SugarWrapper.MakeZeroDate());
        }

        private string makeSugarTime(DateTime date)
        {
            return DTUtils.makeSugarTime(date);
        }

        private string makeSugarTime(string dt)
        {
            return DTUtils.makeSugarTime(dt);
        }


        #region SynchPlugin Members

        /// <summary>
        /// The category is ignored, and items are fetched by module type only.
        /// </summary>
        public override ArrayList GetItemsByType(string type, string category, DateTime updatedSince)
        {
            return GetItemsByType(type, updatedSince);
        }


        public override DataItem GetItemById(string itemType, string id)
        {
            // A found item is named the same way as items read in bulk, and a null result is
            // returned as it is.
            DataItem item = SugarWrapper.GetItem(GetInfoFor(itemType), id);
            if (item != null) SetDataItemName(item);
            return item;
        }

        private ArrayList GetItemsByType(string module, DateTime updatedSince)
        {
            // Items are named as they are read, like the Exchange adapter's, for the journal.
            ArrayList items = SugarWrapper.GetItemsByType(module, updatedSince);
            foreach (DataItem item in items) SetDataItemName(item);
            return items;
        }

        #endregion

        #region SupportsFindItemsCapability Members

        public override string[] FindItems(string itemType, Hashtable searchValues, int maxItems)
        {
            // The search is passed straight to the wrapper, which returns the matching results as
            // strings.
            return SugarWrapper.FindItems(itemType, searchValues, maxItems);
        }

        #endregion

        #region SupportsRelatingItemsCapability Members

        public override bool RelateItems(string relationId, DataItem fromItem, DataItem toItem)
        {
            // The loaded Module is preferred, and ModuleName is used only when Module is null.
            string relationFrom = (fromItem.Module != null) ? fromItem.Module.name : fromItem.ModuleName;
            string relationTo = (toItem.Module != null) ? toItem.Module.name : toItem.ModuleName;

            log.Debug(GetHashCode() + ": Relating " + relationFrom + ":" + fromItem.Id + " to:" + relationTo + ":" + toItem.Id + " via: " + relationId);

            // RelateTo returns "0" on success. When the first direction fails, the reverse
            // direction is tried, and errorMessage then holds the second attempt's message.
            string errorFrom = "0"; string errorMessage;
            //to sugar's "Relationship" class - add two records - one for each module
            errorFrom = SugarWrapper.RelateTo(relationFrom, fromItem.Id, relationTo, toItem.Id, out errorMessage);
            if (errorFrom != "0")
            {
                errorFrom = SugarWrapper.RelateTo(relationTo, toItem.Id, relationFrom, fromItem.Id, out errorMessage);
            }
                
            // This is logged only when both directions returned a non-zero code.
            if (("0" != errorFrom))
            {
                log.Debug("Relationship set: " + errorFrom + "/" + errorMessage);
            }

            bool retVal = (errorFrom == "0");
            if (retVal)
            {
                // Listeners hear about the relation only when it succeeded.
                FireRelateItem(relationId, fromItem, toItem);
            }

            return retVal; //non-zero returns mean that we are not inheriting from it, so SynchManager should handle its relations
        }

        #endregion

        public override string GetEnumKey(DataItem itm, string fieldName)
        {
            // The key is looked up from the field's current value on the item.
            return SugarWrapper.GetEnumKey(itm, fieldName, itm[fieldName]);
        }

        public object GetEnumValue(DataItem itm, string fieldName)
        {
            // The display value is looked up from the field's current value, the counterpart of
            // GetEnumKey.
            return SugarWrapper.GetEnumValue(itm, fieldName, itm[fieldName]);
        }



        public String SearchItemByEmail(string moduleName, string email)
        {
            // This returns a single match, while SearchCrmItemsByEmail returns every match as a
            // list.
            return SugarWrapper.SearchItemByEmail(moduleName, email);
        }

        public string ArchiveCrmEmailAttachment(string emailId, string attachmentName, string attachmentContentType, byte[] attachmentData)
        {
            // The attachment name fills both name arguments, and the attachment is stored under
            // the Emails module.
            return SugarWrapper.ArchiveCrmAttachment("Emails", emailId, attachmentName, attachmentName, attachmentContentType, attachmentData);
        }

        public List<string> SearchCrmItemsByEmail(string moduleName, string email)
        {
            return SugarWrapper.SearchCrmItemsByEmail(moduleName, email);
        }

        #region SupportsCrmLogAndLink Members

        public VALRABEX.Common.Model.AttendeesInfo GetAttendees(VALRABEX.Common.Model.DataItem item)
        {
            // Only Calls and Meetings have attendees here, and any other module gets null.
            if (item.Module.name == "Calls" || item.Module.name == "Meetings")
            {
                return SugarWrapper.GetAttendeesInfo(item.Module.name, item.Id);
            }
            return null;
        }


        #endregion

        public override bool IsItemDeleted(DataItem di)
        {
            // A null item or a missing key counts as not deleted. A string "1" or a number 1 both
            // give "1" after appending "" and so count as deleted.
            return di != null && di.ContainsKey("deleted") && (di["deleted"]+"") == "1";
        }

        /// <summary>
        /// One static logger named after this class is shared by all instances, including the
        /// static Test method.
        /// </summary>
        private static readonly ILog log =
        LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public override string GetSynchModifier(bool from)
        {
            if (from)
            {
                // The integer option is cast to SynchContacts and its enum name is returned. A
                // value with no matching member is returned as its digits.
                return "" + (SugarSettings.SynchContacts)ToolContext.AddInOptions.I("synchContactsMode");
            }
            else
            {
                // The other direction carries no modifier.
                return "";
            }
        }
    }
}
