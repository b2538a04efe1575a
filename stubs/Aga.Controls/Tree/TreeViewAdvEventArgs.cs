// Replacement for Aga.Controls.Tree.TreeViewAdvEventArgs, written from the product's callers.
using System;

namespace Aga.Controls.Tree
{
    /// <summary>The node an expansion event is about.</summary>
    public class TreeViewAdvEventArgs : EventArgs
    {
        public TreeViewAdvEventArgs(TreeNodeAdv node)
        {
            Node = node;
        }

        public TreeNodeAdv Node { get; }
    }
}
