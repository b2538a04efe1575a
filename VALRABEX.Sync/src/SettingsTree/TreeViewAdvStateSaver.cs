/*
 * Takes a snapshot of the expanded and selected nodes of a TreeViewAdv and restores them later,
 * after the model has been rebuilt. Create records each expanded or selected node as the list of
 * display texts on its path from the root. ApplyState walks all nodes and reapplies the state
 * wherever the text paths are equal, so it works even when the node objects are different.
 * Matching is by text: siblings with the same text all match, and renamed nodes lose their state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aga.Controls.Tree;

namespace VALRABEX.Sync.SettingsTree
{
    #region TreePathStr...
    /// <summary>
    /// Equals compares count and then each string in order with ordinal ==. GetHashCode keeps the
    /// reference-based hash, so equal paths are found only by linear Equals scans like those below,
    /// not by hashed collections.
    /// </summary>
    public class TreePathStr : List<string>
    {
        public override bool Equals(object obj)
        {
            TreePathStr otherPath = obj as TreePathStr;
            if (otherPath != null)
            {
                if (otherPath.Count != this.Count)
                {
                    return false;
                }
                for (int i = 0; i < this.Count; ++i)
                {
                    if (this[i] != otherPath[i])
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    } 
    #endregion

    public class TreeViewAdvStateSaver
    {
        #region private List<TreePathStr> expandedNodes = new List<TreePathStr>(); ...
        private List<TreePathStr> expandedNodes = new List<TreePathStr>();
        #endregion

        #region private List<TreePathStr> selectedNodes = new List<TreePathStr>(); ...
        private List<TreePathStr> selectedNodes = new List<TreePathStr>();
        #endregion
        #region private TreeViewAdv Tree ...
        private TreeViewAdv Tree { get; set; }
        #endregion

        #region public void ApplyState() ...
        public void ApplyState()
        {
            // Применяем сохранённые значения
            foreach (TreeNodeAdv node in Tree.AllNodes)
            {
                // Each node is compared with every saved path, so the cost grows as the node count
                // times the saved count.
                TreePathStr nodePath = GetTreePathStr(Tree.GetPath(node));
                foreach (TreePathStr expandedPath in expandedNodes)
                {
                    if (expandedPath.Equals(nodePath))
                    {
                        node.IsExpanded = true;
                        break;
                    }
                }
                foreach (TreePathStr expandedPath in selectedNodes)
                {
                    if (expandedPath.Equals(nodePath))
                    {
                        node.IsSelected = true;
                        // The selected node is scrolled into view, and the tree gets focus after
                        // the loop.
                        Tree.EnsureVisible(node);
                        break;
                    }
                }
            }
            
            Tree.Focus();
        }
        #endregion

        #region public static TreePathStr GetTreePathStr(TreePath treePath) ...
        public static TreePathStr GetTreePathStr(TreePath treePath)
        {
            TreePathStr treePathStr = new TreePathStr();
            // Each path element is cast to Node; for SettingsTreeModelNode, Text is the item's
            // first cell.
            foreach (Node n in treePath.FullPath)
            {
                treePathStr.Add(n.Text);
            }
            return treePathStr;
        }
        #endregion

        #region public static TreeViewAdvStateSaver Create(TreeViewAdv tree) ...
        public static TreeViewAdvStateSaver Create(TreeViewAdv tree)
        {
            TreeViewAdvStateSaver saver ;
            saver = new TreeViewAdvStateSaver();
            saver.Tree = tree;
            foreach (TreeNodeAdv node in tree.AllNodes)
            {
                // The path is computed at most once per node, and that same object is shared by
                // both lists when a node is both expanded and selected.
                TreePathStr path = null;
                if (node.IsExpanded)
                {
                    path = GetTreePathStr(tree.GetPath(node));
                    saver.expandedNodes.Add(path);
                }
                if (node.IsSelected)
                {
                    if (path == null)
                    {
                        path = GetTreePathStr(tree.GetPath(node));
                    }
                    saver.selectedNodes.Add(path);
                }
            }
            return saver;
        }
        #endregion
    }
}
