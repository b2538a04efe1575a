/*
 * Describes how one CRM module is searched: its localized label, an icon index, which fields to
 * search and to display, and its relationship entries. All of these are public fields set once by
 * the constructor.
 */
using System.Windows.Forms;

namespace VALRABEX.Common.Model
{
    public class CrmSearchInfo
    {
        public string module, module_localized;
        public int icon_index;
        public string[] search_fields, display_fields;
        public CrmSearchRelationshipInfo[] relationships;
        public CrmSearchInfo(string module, string module_localized,
            int icon_index,
            string[] search_fields,
            string[] display_fields,
            CrmSearchRelationshipInfo[] relationships)
        {
            this.module = module;
            this.module_localized = module_localized;
            this.icon_index = icon_index;
            this.search_fields = search_fields;
            this.display_fields = display_fields;
            this.relationships = relationships;

        }
        /// <summary>
        /// Returns the localized name rather than the internal module name, so anything that shows
        /// the object by its string form shows that label.
        /// </summary>
        public override string ToString()
        {
            return module_localized;
        }
    }
}
