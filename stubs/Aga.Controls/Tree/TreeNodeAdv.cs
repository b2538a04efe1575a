// Replacement for Aga.Controls.Tree.TreeNodeAdv, written from the product's callers.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Aga.Controls.Tree
{
    /// <summary>
    /// One row of a TreeViewAdv, standing for one model object (its Tag). Children are asked from the
    /// model when the node is first expanded (or at once, without LoadOnDemand).
    /// </summary>
    public class TreeNodeAdv
    {
        internal readonly List<TreeNodeAdv> ChildList = new List<TreeNodeAdv>();

        internal TreeNodeAdv(TreeViewAdv tree, TreeNodeAdv parent, object tag)
        {
            Tree = tree;
            Parent = parent;
            Tag = tag;
            Level = parent == null ? 0 : parent.Level + 1;
            Children = ChildList.AsReadOnly();
        }

        internal TreeViewAdv Tree { get; }

        /// <summary>The parent node; top-level nodes have the tree's Root, whose Tag is null.</summary>
        public TreeNodeAdv Parent { get; }

        /// <summary>The model object this node shows.</summary>
        public object Tag { get; }

        public ReadOnlyCollection<TreeNodeAdv> Children { get; }

        /// <summary>Depth: 0 for the root, 1 for top-level nodes.</summary>
        internal int Level { get; }

        internal bool IsLeaf { get; set; }

        internal bool IsLoaded { get; set; }

        internal bool Expanded { get; set; }

        public bool IsExpanded
        {
            get { return Expanded; }
            set { Tree.SetExpanded(this, value); }
        }

        /// <summary>The tree has one selected node; selecting this node unselects the previous one.</summary>
        public bool IsSelected
        {
            get { return Tree.SelectedNode == this; }
            set
            {
                if (value)
                {
                    Tree.SelectedNode = this;
                }
                else if (IsSelected)
                {
                    Tree.SelectedNode = null;
                }
            }
        }

        public void Expand()
        {
            IsExpanded = true;
        }
    }
}
