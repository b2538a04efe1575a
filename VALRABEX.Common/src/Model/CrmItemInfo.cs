using System;

namespace VALRABEX.Common.Model
{
    /// <summary>
    /// simple structure that represents any item found in
    /// some search global or further on
    /// consists of:
    /// id - item unique id
    /// name - item name
    /// itemType - type of item as it defined in crm module definition,
    /// one of "Contacts","Accounts","Bugs","Opportunties","Cases" etc.
    /// </summary>
    public class CrmItemInfo
    {
        /// <summary>
        /// Defalt constructs just an instance
        /// </summary>
        public CrmItemInfo() { }
        /// <summary>
        /// use it like that:
        /// Item itm = new Item();
        /// itm.Init("123","Name","Tag");
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        /// <param name="itemType"></param>
        public void Init(string id, string name, string itemType)
        {
            this.id = id;
            this.name = name;
            this.itemType = itemType;
        }

        /// <summary>
        /// as large costructor just in the single call:
        /// Item itm = new Item("123","Name","Tag");
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        /// <param name="itemType"></param>
        public CrmItemInfo(string id, string name, string itemType)
        {
            Init(id, name, itemType);
        }

        public CrmItemInfo(string id, string name, string itemType, bool reserved)
        {
            Init(id, name, itemType);
            this.reserved=reserved;
        }
        /// <summary>
        /// returns the type of crm item passed
        /// </summary>
        /// <param name="tc"></param>
        /// <returns></returns>
        public int GetItemTypeInd(ToolContext tc)
        {
            // Returns the position of this item's type in the search info array, or -1 when no
            // entry's module equals itemType. The comparison is case-sensitive.
            log.Debug("GetItemTypeInd:"+this);
            CrmSearchInfo[] csis = tc.CrmWrapper.GetSearchInfo();
            for (int i = 0; i < csis.Length; i++)
            {
                if (csis[i].module.Equals(itemType)) return i;
            }
            return -1;
        }

        /// <summary>
        /// public static string GetModuleNameByType
        /// returns a localized type name
        /// </summary>
        /// <param name="itemType"></param>
        /// <param name="defName"></param>
        /// <returns></returns>
        public static string GetModuleNameByType(string itemType, string defName)
         {
            // Maps a known module type to its localized label. Any other type falls back to
            // defName, and a null itemType throws.
            string itmName = "";
            //solve bugged ItemType names
            if (itemType.Equals("Contacts")) itmName = VALRABEX.Common.Locale.ml.ml_string(1, "Contacts");
            if (itemType.Equals("Accounts")) itmName = VALRABEX.Common.Locale.ml.ml_string(88, "Accounts");
            if (itemType.Equals("Opportunities")) itmName = VALRABEX.Common.Locale.ml.ml_string(89, "Opportunities");
            if (itemType.Equals("Cases")) itmName = VALRABEX.Common.Locale.ml.ml_string(90, "Cases");
            if (itemType.Equals("Bugs")) itmName = VALRABEX.Common.Locale.ml.ml_string(91, "Bugs");
            // The type key here is the singular "Project" while the fallback label is the plural
            // "Projects"; matching is on the key.
            if (itemType.Equals("Project")) itmName = VALRABEX.Common.Locale.ml.ml_string(69, "Projects");
            if (itemType.Equals("ProjectTask")) itmName = VALRABEX.Common.Locale.ml.ml_string(92, "Project Tasks");
            if (itemType.Equals("Documents")) itmName = VALRABEX.Common.Locale.ml.ml_string(93, "Documents");
            if (itemType.Equals("Leads")) itmName = VALRABEX.Common.Locale.ml.ml_string(94, "Leads");
            // An empty localized string also counts as not found, so defName is used.
            if (itmName.Length == 0) itmName = defName;
            return itmName;
         }
        /// <summary>
        /// returns localized name of the module type
        /// </summary>
        /// <returns></returns>
        public string GetItemTypeName()
        {
            // With an unknown type the raw itemType string is shown as its own name.
            return GetModuleNameByType(itemType, itemType);
        }

        /// <summary>
        /// Does item1 point to the same crm entry as item2
        /// ignoring name/description etc
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // Only the exact type matches, so a subclass instance is never equal even with the
            // same id. A null id on this side's argument throws.
            if ((obj == null) || !obj.GetType().Equals(typeof(CrmItemInfo)))
            {
                return false;
            }
            else
            {
                return ((CrmItemInfo)obj).id.Equals(this.id);
            }
        }

        /// <summary>
        /// simple identifier
        /// </summary>
        public string id;
        /// <summary>
        /// name (like caption)
        /// </summary>
        public string name;
        /// <summary>
        /// type
        /// </summary>
        public string itemType;
        /// <summary>
        /// identifies that item was created by somebody else
        /// while sync between 2 crm-s (to avoid looping when we create on crm1 and restore on crm2 then again create on crm2 and restore back on crm1)
        /// </summary>
        public bool reserved;

        /// <summary>
        /// toString function
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return "CrmItemInfo."+ " name:"+name+ " type:"+itemType+ " id:"+id;
        }

        /// <summary>
        /// The hash is based on the id, matching Equals, so equal items hash the same.
        /// </summary>
        public override int GetHashCode()
        {
            return id == null ? 0 : id.GetHashCode();
        }

        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);
    }
}
