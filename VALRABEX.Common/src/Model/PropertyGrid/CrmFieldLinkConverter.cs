/*
 * Handles an edit of a linked field in a property grid by opening a picker instead of parsing
 * text. ConvertFrom reads the field and its display settings from the grid's descriptor and opens
 * a popup picker on the related module, seeded with a label and the current value as ID. When an
 * ID is chosen, it writes the joined display text and that ID into the item and returns the text.
 * Otherwise it returns an empty string. A flag makes a nested call return its value unchanged
 * while the picker is open.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections;
using System.Globalization;
using System.Drawing.Design;
using System.ComponentModel.Design;
using System.Reflection;

namespace VALRABEX.Common.Model.PropertyGrid
{
    public class CrmFieldLinkConverter : StringConverter
    {
        public CrmItemPropertyDescriptor _prop;
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// While set, ConvertFrom returns its input unchanged, so a nested call cannot open a
        /// second picker.
        /// </summary>
        bool isInConvertFrom;

        public CrmFieldLinkConverter(CrmItemPropertyDescriptor prop)
        {
            this._prop = prop;
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (isInConvertFrom) return value;
            isInConvertFrom = true;

            CrmItemPropertyGridAdapter parent = context.Instance as CrmItemPropertyGridAdapter;
            CrmFieldDescription field = (context.PropertyDescriptor as CrmItemPropertyDescriptor)._field;
            string fieldName = (context.PropertyDescriptor as CrmItemPropertyDescriptor)._field.Name;
            CrmDisplayField displayField = (context.PropertyDescriptor as CrmItemPropertyDescriptor)._displayField;
            CrmFieldDescription f = parent._CrmItem.module.FindField(fieldName);
            string currentId = value?.ToString() ?? "";
            // The field's own label is the default; a linked display field found in the module
            // supplies the label instead.
            string currentLabel = f.Label;
            if (displayField.link && !string.IsNullOrEmpty(displayField.displayField))
            {
                CrmFieldDescription f2 = parent._CrmItem.module.FindField(displayField.displayField);
                if (f2 != null)
                {
                    currentLabel = f2.Label;
                }
            }
            Hashtable res = null;
            res = parent._CrmItem.ToolContext.AddInWrapper.ShowPopupPicker(parent._CrmItem.ToolContext, displayField.relatedModule, currentLabel, currentId);

            if (res != null)
            {

                string linkedId2Result = res[displayField.relatedIdField]?.ToString() ?? "";
                string linkedDisplay2Result = "";
                // Each name field in the comma list adds its value and a space, e.g. "first,last"
                // with Ann and Lee gives "Ann Lee"; a missing value adds only the space.
                foreach (string s in (displayField.relatedNameFields ?? "").Split(','))
                {
                    linkedDisplay2Result += res[s.Trim()]?.ToString() + " ";

                }
                linkedDisplay2Result = linkedDisplay2Result.Trim();

                // Only a non-empty ID counts as a choice; otherwise the item stays unchanged.
                if (!string.IsNullOrEmpty(linkedId2Result))
                {
                    parent._CrmItem[displayField.displayField] = linkedDisplay2Result;
                    parent._CrmItem[displayField.idField] = linkedId2Result;
                    log.Debug("User selected(2): displayField: " + displayField.displayField + "=" + linkedDisplay2Result + " ID Field: " + displayField.idField + "=" + linkedId2Result);

                    // Cleared on both return paths so the next edit can open the picker again.
                    isInConvertFrom = false;
                    return linkedDisplay2Result;
                }
            }
            log.Debug("No res, returning: field :" + displayField.displayField + " returning nothing");
            isInConvertFrom = false;
            return "";

        }///////////////// CONVERTER FROM ENDS
    }
}
