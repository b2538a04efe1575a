using System;
using System.Collections.Generic;

namespace VALRABEX.Sync
{
    /// <summary>
    /// Folder path as its list of names, e.g. [Inbox, Projects]; written to XML as one element per
    /// name.
    /// </summary>
    public class StringList : List<string>
    {
        /// <summary>
        /// Replaces the contents with the parts of path split at separator; empty parts (leading,
        /// trailing or doubled separators) are dropped.
        /// </summary>
        public void FromPath(string path, char separator = '/')
        {
            Clear();
            AddRange((path ?? "").Split(new[] { separator }, StringSplitOptions.RemoveEmptyEntries));
        }

        public string ToPath()
        {
            return ToPath('/');
        }

        public string ToPath(char separator)
        {
            return ToPath(separator.ToString());
        }

        /// <summary>
        /// Joins the names with separator, e.g. "Inbox\Projects" or "a, b".
        /// </summary>
        public string ToPath(string separator)
        {
            return string.Join(separator, this);
        }

        /// <summary>
        /// True when both lists hold the same names in the same order. Names are compared without
        /// regard to case, as Exchange compares folder names.
        /// </summary>
        public bool IsSameList(StringList other)
        {
            if (other == null || other.Count != Count)
                return false;
            for (int i = 0; i < Count; i++)
            {
                if (!string.Equals(this[i], other[i], StringComparison.OrdinalIgnoreCase))
                    return false;
            }
            return true;
        }
    }
}
