/*
 * Wraps one TreeItemImpl for display in the Aga tree. The cell texts are read from the item on
 * every access, while the icon is chosen once, at construction. The constructor writes the node
 * into item.Tag, linking the item back to this node so that SettingsTreeModel.GetPath can rebuild
 * its path. model.ImageListSmall must be set and must hold the item's icon index.
 */
using System.Linq;
using Aga.Controls.Tree;
using VALRABEX.Common;
using VALRABEX.Sync.Settings;
using VALRABEX.Sync.SettingsTree;

namespace VALRABEX.Sync.SettingsTree
{
    public class SettingsTreeModelNode : Node
    {
        #region public override string...
        /// <summary>
        /// The Text override reads the item's First cell, so the "???" passed to the base
        /// constructor is not what Text returns.
        /// </summary>
        public override string Text
        {
            get
            {
                return TreeItem.GetNodeCell(TreeNodeCells.First);
            }
        }
        #endregion

        #region public System.Drawing.Image Icon ...
        public System.Drawing.Image Icon { get; set; }
        #endregion

        #region public string First ...
        public string First
        {
            get
            {
                return TreeItem.GetNodeCell(TreeNodeCells.First);
            }
        }
        #endregion

        #region public string Second...
        public string Second
        {
            get
            {
                return TreeItem.GetNodeCell(TreeNodeCells.Second);
            }
        }
        #endregion

        #region private bool checked_ = false;
        /// <summary>
        /// The flag lives only on this node and is not passed to TreeItem. Nodes created again by
        /// GetChildren start unchecked.
        /// </summary>
        private bool _checked = false;
        #endregion

        #region public bool Checked...
        public bool Checked
        {
            get
            {
                return _checked;
            }
            set
            {
                _checked = value;
            }
        }
        #endregion

        #region public TreeItemImpl TreeItem { ...
        public TreeItemImpl TreeItem { get; set; }
        #endregion

        #region public SettingsTreeModel Model ...
        public SettingsTreeModel Model { get; set; }
        #endregion

        #region public SettingsTreeModelNode Parent { get; set; } .
        public SettingsTreeModelNode Parent { get; set; }
        #endregion

        #region public SettingsTreeModelNode(TreeItemImpl item, SettingsTreeModelNode parent, SettingsTreeModel model) : base("???") ...
        public SettingsTreeModelNode(TreeItemImpl item, SettingsTreeModelNode parent, SettingsTreeModel model) : base("???")
        {
            // Tag is overwritten, so the item always points to its newest wrapper node.
            item.Tag = this;
            TreeItem = item;
            Parent = parent;
            // The model is used only for its image list. For folder items, GetIconIndex may
            // contact the server.
            Icon = model.ImageListSmall.Images[item.GetIconIndex()];
        }
        #endregion
    }
}
