// Replacement for Aga.Controls.Tree.NodeControls.NodeIcon, written from the product's callers.
using System;
using System.Drawing;

namespace Aga.Controls.Tree.NodeControls
{
    /// <summary>Shows the bound Image property, at its own size, centred in the row height and cut to the cell.</summary>
    public class NodeIcon : BindableControl
    {
        public ImageScaleMode ScaleMode { get; set; } = ImageScaleMode.Clip;

        internal override int Draw(Graphics g, TreeNodeAdv node, Rectangle bounds, Font font, Color foreColor)
        {
            Image image = GetValue(node) as Image;
            if (image == null || bounds.Width <= 0)
            {
                return 0;
            }
            int width = Math.Min(image.Width, bounds.Width);
            int height = Math.Min(image.Height, bounds.Height);
            g.DrawImageUnscaledAndClipped(image, new Rectangle(bounds.X, bounds.Y + (bounds.Height - height) / 2, width, height));
            return width;
        }
    }
}
