// Replacement for Aga.Controls.Tree.TreeColumn, written from the product's callers.
using System.Windows.Forms;

namespace Aga.Controls.Tree
{
    /// <summary>A column of a TreeViewAdv: header text, width in pixels, header tooltip and the sort mark its header shows.</summary>
    public class TreeColumn
    {
        public string Header { get; set; } = "";

        public int Width { get; set; } = 50;

        public string TooltipText { get; set; }

        public SortOrder SortOrder { get; set; } = SortOrder.None;
    }
}
