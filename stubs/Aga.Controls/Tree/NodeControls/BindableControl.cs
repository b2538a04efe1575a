// Replacement for Aga.Controls.Tree.NodeControls.BindableControl, written from the product's callers.
using System.ComponentModel;

namespace Aga.Controls.Tree.NodeControls
{
    /// <summary>A node control whose value is the property named DataPropertyName of the node's model object.</summary>
    public abstract class BindableControl : NodeControl
    {
        public string DataPropertyName { get; set; }

        internal object GetValue(TreeNodeAdv node)
        {
            if (node.Tag == null || string.IsNullOrEmpty(DataPropertyName))
            {
                return null;
            }
            PropertyDescriptor property = TypeDescriptor.GetProperties(node.Tag).Find(DataPropertyName, false);
            return property?.GetValue(node.Tag);
        }
    }
}
