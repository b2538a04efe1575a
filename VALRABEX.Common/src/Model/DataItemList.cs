using System.Collections.Generic;

namespace VALRABEX.Common.Model
{
    /// <summary>
    /// simple list of dataitems
    /// </summary>
    public class DataItemList : List<DataItem>
    {
        /// <summary>
        /// returns a DataItem from the list with modulename and id specified
        /// null if no modulename or id matches
        /// </summary>
        /// <param name="module_name"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public DataItem ById(string module_name, string id)
        {
            // Linear scan that needs both the module name and the id to match exactly; ordinal
            // equality, so the match is case-sensitive.
            foreach (DataItem itm in this)
            {
                if (itm.ModuleName == module_name && itm.Id == id)
                {
                    return itm;
                }
            }
            return null;
        }

        /// <summary>
        /// returns wether item with given name and id is in the list
        /// </summary>
        /// <param name="module_name"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool ContainsDataItem(string module_name, string id)
        {
            // True only when ById finds a match, so both the module and the id must agree.
            return this.ById(module_name, id) != null;
        }
    }
}
