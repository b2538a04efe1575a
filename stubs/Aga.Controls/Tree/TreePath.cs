// Replacement for Aga.Controls.Tree.TreePath, written from the product's callers.
namespace Aga.Controls.Tree
{
    /// <summary>The model objects from a top-level object down to one object; empty for the invisible root.</summary>
    public class TreePath
    {
        public static readonly TreePath Empty = new TreePath(new object[0]);

        public TreePath(object[] path)
        {
            FullPath = path;
        }

        public object[] FullPath { get; }

        /// <summary>The object the path leads to; null for the empty path.</summary>
        public object LastNode
        {
            get { return FullPath.Length > 0 ? FullPath[FullPath.Length - 1] : null; }
        }

        public bool IsEmpty()
        {
            return FullPath.Length == 0;
        }
    }
}
