// Replacement for Aga.Controls.Tree.Node, written from the product's callers.
namespace Aga.Controls.Tree
{
    /// <summary>Base for model objects that carry a display text; subclasses may compute the text.</summary>
    public class Node
    {
        private string text;

        public Node(string text)
        {
            this.text = text;
        }

        public virtual string Text
        {
            get { return text; }
            set { text = value; }
        }

        public override string ToString()
        {
            return Text;
        }
    }
}
