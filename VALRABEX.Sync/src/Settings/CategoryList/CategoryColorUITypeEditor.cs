using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;

namespace VALRABEX.Sync.Settings.CategoryList
{
    /// <summary>
    /// Shows a category's colour as a swatch beside its text in a property grid or collection
    /// editor. The value may be an ExchangeCategoryInfo or a CategoryColor; None paints nothing.
    /// </summary>
    public class CategoryColorUITypeEditor : UITypeEditor
    {
        public override bool GetPaintValueSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override void PaintValue(PaintValueEventArgs e)
        {
            CategoryColor color = CategoryColor.None;
            if (e.Value is ExchangeCategoryInfo)
                color = ((ExchangeCategoryInfo)e.Value).Color;
            else if (e.Value is CategoryColor)
                color = (CategoryColor)e.Value;

            Color swatch;
            switch (color)
            {
                case CategoryColor.Teal: swatch = Color.Teal; break;
                case CategoryColor.Steel: swatch = Color.SteelBlue; break;
                case CategoryColor.DarkMaroon: swatch = Color.Maroon; break;
                default: return;
            }
            using (var brush = new SolidBrush(swatch))
                e.Graphics.FillRectangle(brush, e.Bounds);
        }
    }
}
