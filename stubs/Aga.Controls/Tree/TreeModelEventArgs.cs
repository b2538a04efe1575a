// Replacement for Aga.Controls.Tree.TreeModelEventArgs, written from the product's callers.
namespace Aga.Controls.Tree
{
    /// <summary>The children of the parent path that were changed, inserted or removed.</summary>
    public class TreeModelEventArgs : TreePathEventArgs
    {
        public TreeModelEventArgs(TreePath parent, object[] children) : base(parent)
        {
            Children = children;
        }

        public object[] Children { get; }
    }
}
