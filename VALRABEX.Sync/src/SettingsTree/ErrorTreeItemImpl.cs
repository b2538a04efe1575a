/*
 * A tree item that shows an error. The First cell returns Text and every other cell returns
 * Comment. The icon index is fixed at 6.
 */
using System.Linq;

namespace VALRABEX.Sync.SettingsTree
{
    public class ErrorTreeItemImpl : Settings.TreeItemImpl
    {
        public string Text { get; set; }
        public string Comment { get; set; }

        public override string GetNodeCell(Settings.TreeNodeCells cell)
        {
            if (cell == Settings.TreeNodeCells.First)
            {
                return Text;
            }
            return Comment;
        }

        public override int GetIconIndex()
        {
            return 6;
        }
    }
}
