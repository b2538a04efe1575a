/*
 * Lets a property grid show a CrmItem by building property descriptors from its module's display
 * fields each time the grid asks. A display field whose name the module cannot resolve to a field
 * description is skipped.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace VALRABEX.Common.Model.PropertyGrid
{
    /// <summary>
    /// Shows a CrmItem in a property grid: one property per display field of its module, with the
    /// field's category.
    /// </summary>
    public class CrmItemPropertyGridAdapter : CustomTypeDescriptor
    {
        public CrmItem _CrmItem;

        public CrmItemPropertyGridAdapter(CrmItem item)
        {
            _CrmItem = item;
        }

        public override PropertyDescriptorCollection GetProperties()
        {
            List<PropertyDescriptor> props = new List<PropertyDescriptor>();
            foreach (CrmDisplayField df in _CrmItem.module.displayFields ?? new CrmDisplayField[0])
            {
                CrmFieldDescription field = _CrmItem.module.FindField(df.name);
                if (field != null) props.Add(new CrmItemPropertyDescriptor(_CrmItem, df, field));
            }
            return new PropertyDescriptorCollection(props.ToArray());
        }

        public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            // Attribute filters are ignored, so the grid gets the same properties whatever it
            // filters by.
            return GetProperties();
        }

        public override object GetPropertyOwner(PropertyDescriptor pd)
        {
            // The adapter is reported as owner; the descriptors were given the CrmItem directly.
            return this;
        }
    }
}
