// Replacement for Aga.Controls.Tree.ImageScaleMode, written from the product's callers.
namespace Aga.Controls.Tree
{
    /// <summary>How a NodeIcon fits its image into a row: Clip draws it at its own size, cut to the cell.</summary>
    public enum ImageScaleMode
    {
        Clip
    }
}
