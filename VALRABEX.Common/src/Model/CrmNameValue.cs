/*
 * Name/value pairs and field descriptions, with list types that find entries by a linear scan.
 * CrmFieldDescription holds a field's type, name, label and default, plus an options list of
 * CrmNameValue pairs, and CrmFieldsList looks fields up by Name.
 */
using System.Collections.Generic;

namespace VALRABEX.Common.Model
{
    public class CrmNameValue
    {
        public string Name
        {
            get;
            set;
        }
        public string Value
        {
            get;
            set;
        }
        /// <summary>
        /// Returns Value rather than Name, so any text display shows the value; null if Value was
        /// never set.
        /// </summary>
        public override string ToString()
        {
            return Value;
        }
    }

    public class CrmNameValueList : List<CrmNameValue>
    {
        /// <summary>
        /// Scans in list order and returns the first pair whose Name equals key by ordinal,
        /// case-sensitive ==, so a duplicate name is shadowed; null when none matches.
        /// </summary>
        public CrmNameValue Find(string key)
        {
            foreach (CrmNameValue nv in this)
                if (nv.Name == key)
                    return nv;

            return null;
        }
        /// <summary>
        /// Same first-match scan as Find, but compares Value.
        /// </summary>
        public CrmNameValue FindByValue(string key)
        {
            foreach (CrmNameValue nv in this)
                if (nv.Value == key)
                    return nv;

            return null;
        }
        /// <summary>
        /// True only if Find returns non-null; each call is a full scan.
        /// </summary>
        public bool HasKey(string key)
        {
            return (Find(key) != null);
        }

        public bool HasValue(string key)
        {
            return (FindByValue(key)!=null);
        }

        /// <summary>
        /// Builds a new list in list order, keeping duplicates and nulls.
        /// </summary>
        public List<string> GetNames()
        {
            List<string> res = new List<string>();
            foreach (CrmNameValue nv in this)
                    res.Add(nv.Name);

            return res;
        }

        public List<string> GetValues()
        {
            List<string> res = new List<string>();
            foreach (CrmNameValue nv in this)
                res.Add(nv.Value);

            return res;
        }
    }


    public class CrmFieldDescription
    {
        public CrmFieldDescription()
        {
            // Starts with an empty options list so callers can add to it without a null check.
            Options = new CrmNameValueList();
        }
        public CrmFieldTypeEnum FieldType
        {
            get;
            set;
        }
        public CrmNameValueList Options
        {
            get;
            set;
        }
        public string Name
        {
            get;
            set;
        }
        public string Label
        {
            get;
            set;
        }
        public string DefaultValue
        {
            get;
            set;
        }
        public override string ToString()
        {
            return Name;
        }
    }

    public class CrmFieldsList : List<CrmFieldDescription>
    {
        public CrmFieldDescription Find(string key)
        {
            foreach (CrmFieldDescription fd in this)
                if (fd.Name == key)
                    return fd;

            return null;
        }
        public bool HasKey(string key)
        {
            return (Find(key) != null);
        }
    }
}
