// Replacement for Aga.Controls.Tree.NodeControls.NodeControl, written from the product's callers.
using System.Drawing;

namespace Aga.Controls.Tree.NodeControls
{
    /// <summary>
    /// One part of a row (icon, text, ...), drawn in its ParentColumn after LeftMargin pixels of space;
    /// the parts of a column are drawn left to right in the tree's NodeControls order.
    /// </summary>
    public abstract class NodeControl
    {
        public TreeColumn ParentColumn { get; set; }

        public int LeftMargin { get; set; }

        /// <summary>Draws the node's part inside bounds and returns the width it took.</summary>
        internal abstract int Draw(Graphics g, TreeNodeAdv node, Rectangle bounds, Font font, Color foreColor);
    }
}
