/*
 * Lets the user pick a related record for a link field in a modal picker and writes the choice
 * into the item. EditValue asks the add-in wrapper for a picker over the display field's related
 * module. It reads the id and the comma-separated name fields from the returned table and stores
 * the id and the joined name in the item's id and display fields. It then hands the grid the id or
 * the name, depending on which field this property shows.
 */
using System;
using System.Drawing.Design;               // UITypeEditor
using System.Windows.Forms;
using System.Windows.Forms.Design;         // WindowsFormsComponentEditor
using System.ComponentModel;              // Component, PropertyDescriptor,
// ITypeDescriptorContext, TypeConverter
using log4net;

namespace VALRABEX.Common.Model.PropertyGrid
{
    public class CrmLinkUITypeEditor : UITypeEditor
    {
        public CrmLinkUITypeEditor()
        {
			if (Verbose.VerboseSugarInfo) log.Debug("Creating CrmLinkUITypeEditor");
        }
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
			if (Verbose.VerboseSugarInfo) log.Debug("GetEditStyle");
            // Modal makes the grid show a button that calls EditValue.
            return UITypeEditorEditStyle.Modal;
        }
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
			if (Verbose.VerboseSugarInfo) log.Debug("EditValue");
			CrmItemPropertyGridAdapter adapter =
                context.Instance as CrmItemPropertyGridAdapter;

            string fieldName =
                ((context.PropertyDescriptor as CrmItemPropertyDescriptor))._field.Name;
            CrmDisplayField displayField =
              ((context.PropertyDescriptor as CrmItemPropertyDescriptor))._displayField;

            System.Collections.Hashtable result=
                adapter._CrmItem.ToolContext.AddInWrapper.ShowPopupPicker(adapter._CrmItem.ToolContext, displayField.relatedModule);

            if (result != null)
            {
                //selected id...               


                string id = result[displayField.relatedIdField] + "";
                string display = "";
                // Name fields are trimmed and joined by spaces. For example, the list "a, b" with
                // values "X" and "Y" gives "X Y".
                foreach (string s in (displayField.relatedNameFields??"").Split(new char[] { ',' }))
                {
                    display += result[s.Trim()] + " ";
                }
                display = display.Trim();
                // A cancelled picker (null result) or an empty id leaves the item untouched and
                // returns the old value.
                if (id.Length > 0)
                {
                    adapter._CrmItem[displayField.idField] = id;
                    adapter._CrmItem[displayField.displayField] = display;

                    // When this property is the id field itself, the grid gets the id; otherwise
                    // it gets the shown name.
                    if (displayField.name == displayField.idField)
                    {
                        return id;
                    }
                    return display;
                }

            }

            return value;
        }

        private static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    }


}
