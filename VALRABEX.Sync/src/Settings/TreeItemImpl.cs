/*
 * Base for settings-tree nodes. Subclasses supply cell text and may expose children; the defaults
 * describe a leaf that can be neither added to nor removed. Add, remove and child access throw
 * unless overridden. OnItemUpdated walks all children recursively through GetChildrenCount and
 * GetChildAt.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace VALRABEX.Sync.Settings
{
	public abstract class TreeItemImpl
	{
		[XmlIgnore]
		[Browsable(false)]
		public object Tag { get; set; }

		[XmlIgnore]
		[Browsable(false)]
		public virtual bool CanAddItems => false;

		[XmlIgnore]
		[Browsable(false)]
		public virtual bool CanRemove => false;

		public virtual TreeItemImpl AddTreeItem(string optValue) {
			throw new System.NotImplementedException();
		}

		public virtual void RemoveTreeItem() {
			throw new System.NotImplementedException();
		}

		public virtual int GetChildrenCount() {
			return 0;
		}

		public virtual TreeItemImpl GetChildAt(int index) {
			throw new System.NotImplementedException();
		}

		public abstract string GetNodeCell(TreeNodeCells cell);
		public override string ToString() => GetNodeCell(TreeNodeCells.First) + ":" + GetNodeCell(TreeNodeCells.Second);

		public virtual int GetIconIndex()
		{
			return 0;
		}

		public virtual void OnItemUpdated() {
			for(int c = 0; c < GetChildrenCount(); c++) {
				GetChildAt(c).OnItemUpdated();
			}
		}
	}
}
