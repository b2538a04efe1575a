/*
 * Adapts the tree of TreeItemImpl objects to the ITreeModel interface of the Aga TreeViewAdv
 * control. GetChildren wraps each child item in a new SettingsTreeModelNode on every call, so node
 * objects are not stable between calls; an empty path yields a single node for SyncSettings. Each
 * node stores itself in its item's Tag, which lets GetPath start from an item, find its latest
 * node and build a path by walking Parent links. The OnNodes helpers raise change events with the
 * parent's path. ImageListSmall must be set before GetChildren is called, because building a node
 * reads its icon from it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Aga.Controls.Tree;
using VALRABEX.Common;
using VALRABEX.Sync.Settings;

namespace VALRABEX.Sync.SettingsTree
{
    #region public class SettingsTreeModel : ITreeModel ...
    public class SettingsTreeModel : ITreeModel
    {

        #region public ImageList ImageListSmall { get; set; }
        public System.Windows.Forms.ImageList ImageListSmall { get; set; }
        #endregion

        #region public Settings.ExchangeSugarSyncSettings SyncSettings { get; set; } ...
        public Settings.ExchangeSugarSyncSettings SyncSettings { get; set; }
        #endregion

        #region public static TreePath GetPath(Settings.TreeItemImpl item) ...
        /// <summary>
        /// Tag holds the node most recently created for this item. If the Tag is not a
        /// SettingsTreeModelNode, the cast gives null and the result is TreePath.Empty.
        /// </summary>
        public static TreePath GetPath(Settings.TreeItemImpl item)
        {
            return GetPath(item.Tag as SettingsTreeModelNode);
        }
        #endregion

        #region public TreePath GetPath(SettingsTreeModelNode item) ...
        public static TreePath GetPath(SettingsTreeModelNode item)
        {
            if (item == null)
                return TreePath.Empty;
            // Nodes are pushed leaf first, and Stack.ToArray returns them in pop order, so the
            // array starts at the root; root R, child A and leaf B give [R, A, B].
            Stack<object> stack = new Stack<object>();
            while (item != null) 
            {
                stack.Push(item);
                item = item.Parent;
            }
            return new TreePath(stack.ToArray());
        }
        #endregion

        #region public IEnumerable GetChildren(TreePath treePath)...
        public System.Collections.IEnumerable GetChildren(TreePath treePath)
        {
            List<SettingsTreeModelNode> list = new List<SettingsTreeModelNode>();
            // An empty path asks for the top level: one node wrapping SyncSettings, which is
            // passed as a TreeItemImpl.
            if (treePath.IsEmpty()) 
            {
                // Это корень. Нужно вывести все аккаунты
                SettingsTreeModelNode node = new SettingsTreeModelNode(SyncSettings, null, this);
                list.Add(node);
            }
            else
            {
                // Найдём ноду и затем нарисуем её потомков
                SettingsTreeModelNode parentNode = treePath.LastNode as SettingsTreeModelNode;
                // The count and each child both come from the item, so for folder items this call
                // may load the children from the server.
                int childCount = parentNode.TreeItem.GetChildrenCount();
                for (int i = 0; i < childCount; ++i)
                {
                    list.Add(new SettingsTreeModelNode(parentNode.TreeItem.GetChildAt(i), parentNode, this));
                }
            }
            return list;
        }
        #endregion

        #region public bool IsLeaf(TreePath treePath) ...
        public bool IsLeaf(TreePath treePath)
        {
            // Ищем ноду в модели на основе переданного treePath
            SettingsTreeModelNode node = treePath.LastNode as SettingsTreeModelNode;
            // When the last node is not a SettingsTreeModelNode, false is returned, so the view
            // treats it as expandable.
            if (node == null)
            {
                return false;
            }
            return node.TreeItem.GetChildrenCount() == 0;
        }
        #endregion

        #region Changed/Inserted/Removed/Structure
        public event EventHandler<TreeModelEventArgs> NodesChanged;

        public void OnNodesChanged(SettingsTreeModelNode item)
        {
            if (NodesChanged != null)
            {
                // The event carries the parent's path plus the node itself; a top-level node has
                // no Parent and gets TreePath.Empty.
                TreePath path = GetPath(item.Parent);
                NodesChanged(this, new TreeModelEventArgs(path, new object[] { item }));
            }
        }

        public event EventHandler<TreeModelEventArgs> NodesInserted;

        public void OnNodesInserted(SettingsTreeModelNode item)
        {
            if (NodesInserted != null)
            {
                TreePath path = GetPath(item.Parent);
                NodesInserted(this, new TreeModelEventArgs(path, new object[] { item }));
            }
        }

        public event EventHandler<TreeModelEventArgs> NodesRemoved;

        public event EventHandler<TreePathEventArgs> StructureChanged;

        public void OnStructureChanged()
        {
            if (StructureChanged != null)
            {
                // The args carry no path, which the view takes as the root, so the whole tree is
                // read again through GetChildren.
                StructureChanged(this, new TreePathEventArgs());
            }
        }
        #endregion
    }
    #endregion
}
