// Replacement for Aga.Controls.Tree.TreePathEventArgs, written from the product's callers.
using System;

namespace Aga.Controls.Tree
{
    /// <summary>Names the path a model change is under; with no path, the whole tree.</summary>
    public class TreePathEventArgs : EventArgs
    {
        public TreePathEventArgs() : this(TreePath.Empty)
        {
        }

        public TreePathEventArgs(TreePath path)
        {
            Path = path;
        }

        public TreePath Path { get; }
    }
}
