// Replacement for Aga.Controls.Tree.NodeControls.NodeTextBox, written from the product's callers.
using System;
using System.Drawing;

namespace Aga.Controls.Tree.NodeControls
{
    /// <summary>
    /// Shows the bound property as text on one line, trimmed to the cell as Trimming says. With
    /// IncrementalSearchEnabled, typing in the tree selects the next row whose text starts with the typed letters.
    /// </summary>
    public class NodeTextBox : BindableControl
    {
        public bool IncrementalSearchEnabled { get; set; }

        public StringTrimming Trimming { get; set; } = StringTrimming.None;

        internal string GetText(TreeNodeAdv node)
        {
            return GetValue(node)?.ToString() ?? "";
        }

        internal override int Draw(Graphics g, TreeNodeAdv node, Rectangle bounds, Font font, Color foreColor)
        {
            string text = GetText(node);
            if (text.Length == 0 || bounds.Width <= 0)
            {
                return 0;
            }
            using (StringFormat format = new StringFormat(StringFormatFlags.NoWrap) { Trimming = Trimming, LineAlignment = StringAlignment.Center })
            using (Brush brush = new SolidBrush(foreColor))
            {
                int width = Math.Min((int)Math.Ceiling(g.MeasureString(text, font, int.MaxValue, format).Width), bounds.Width);
                g.DrawString(text, font, brush, new RectangleF(bounds.X, bounds.Y, width, bounds.Height), format);
                return width;
            }
        }
    }
}
