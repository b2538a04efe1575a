// Replacement for Aga.Controls.Tree.ITreeModel, written from the product's callers.
using System;
using System.Collections;

namespace Aga.Controls.Tree
{
    /// <summary>
    /// The data a TreeViewAdv shows: the children of a path (the empty path asks for the top level),
    /// whether a path is a leaf, and events telling the tree what changed under which parent path.
    /// </summary>
    public interface ITreeModel
    {
        IEnumerable GetChildren(TreePath treePath);

        bool IsLeaf(TreePath treePath);

        event EventHandler<TreeModelEventArgs> NodesChanged;

        event EventHandler<TreeModelEventArgs> NodesInserted;

        event EventHandler<TreeModelEventArgs> NodesRemoved;

        event EventHandler<TreePathEventArgs> StructureChanged;
    }
}
