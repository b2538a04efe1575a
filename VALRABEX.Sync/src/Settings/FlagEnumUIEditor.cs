/*
 * Drop-down editor for flag enums: shows one check box per non-zero member, then rebuilds the
 * value from the checked members, keeping unnamed bits.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace VALRABEX.Sync.Settings
{
    /// <summary>
    /// Property-grid editor for a [Flags] enum: a drop-down list with one check box per non-zero
    /// member. Bits that no member names are kept as they were.
    /// </summary>
    public class FlagEnumUIEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            var service = provider == null ? null : provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
            // The property's declared type comes first; the value's own type is used when there is
            // no descriptor.
            Type enumType = context != null && context.PropertyDescriptor != null ? context.PropertyDescriptor.PropertyType : (value == null ? null : value.GetType());
            if (service == null || enumType == null || !enumType.IsEnum)
                return value;

            long current = value == null ? 0 : Convert.ToInt64(value);
            long named = 0;
            var list = new CheckedListBox() { CheckOnClick = true, BorderStyle = BorderStyle.None };
            foreach (object member in Enum.GetValues(enumType))
            {
                long bits = Convert.ToInt64(member);
                // A zero member would always test as checked, since current & 0 == 0, so it gets
                // no box.
                if (bits == 0)
                    continue;
                named |= bits;
                // A combined member is checked only when all its bits are set; e.g. member 3 with
                // current 1 stays unchecked.
                list.Items.Add(member, (current & bits) == bits);
            }
            service.DropDownControl(list);

            // Clears every named bit and keeps the rest; e.g. current 0x85 with named 0x07 keeps
            // 0x80.
            long result = current & ~named;
            foreach (object member in list.CheckedItems)
                result |= Convert.ToInt64(member);
            return Enum.ToObject(enumType, result);
        }
    }
}
