/*
 * Draws a checkbox for a property in a Windows Forms property grid and offers no editor of its
 * own. PaintValue finds the field named by the grid's CrmItemPropertyDescriptor and reads that
 * field's stored value from the adapter's item. It paints the box checked only when that value's
 * text is exactly "1".
 */
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Design;               // UITypeEditor
using System.Windows.Forms.Design;         // WindowsFormsComponentEditor
using System.ComponentModel;              // Component, PropertyDescriptor,
// ITypeDescriptorContext, TypeConverter
using log4net;

namespace VALRABEX.Common.Model.PropertyGrid
{
    public class CheckBoxInPropertyGridEditor : UITypeEditor
    {

        public CheckBoxInPropertyGridEditor()
        {
        }
        public override bool GetPaintValueSupported(ITypeDescriptorContext context)
   {
      return true;
   }
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
   {
      return UITypeEditorEditStyle.None;
   }

   public override void PaintValue (PaintValueEventArgs e)
   {
      CrmItemPropertyGridAdapter adapter = 
      e.Context.Instance as CrmItemPropertyGridAdapter;
      
      string fieldName = ((e.Context.PropertyDescriptor as CrmItemPropertyDescriptor)._field).Name;

      // The stored text decides the box here, not the typed bool from GetValue: "1" paints
      // checked, while "0", "on" or anything else paints unchecked.
      string s= adapter._CrmItem[fieldName].ToString();
      
      ControlPaint.DrawCheckBox(e.Graphics,
         e.Bounds,
         (s=="1" ? ButtonState.Checked : ButtonState.Normal));
   }

   private static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
