using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;

namespace VALRABEX.Sync.Settings
{
    /// <summary>
    /// Property-grid editor for an ObjectList of EditableCheckedListBoxItem: a drop-down
    /// EditableCheckedListBox where rows are switched on and off and their text edited in place.
    /// </summary>
    public class EditableCheckedListUIEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            var service = provider == null ? null : provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
            if (service == null)
                return value;

            var box = new EditableCheckedListBox() { ListValue = value as ObjectList ?? new ObjectList() };
            service.DropDownControl(box);
            return box.ListValue;
        }
    }
}
