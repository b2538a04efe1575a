/*
 * An immutable value for MasterCategoryList.UpdateCategory. The constructor sets the name, colour
 * and shortcut once, and the private setters keep them from changing afterwards.
 */
namespace VALRABEX.Sync.Settings.CategoryList
{
    /// <summary>
    /// One entry of a mailbox's master category list.
    /// </summary>
    public class Category
    {
        public Category(string name, CategoryColor color, CategoryKeyboardShortcut shortcut)
        {
            Name = name;
            Color = color;
            Shortcut = shortcut;
        }

        public string Name { get; private set; }

        public CategoryColor Color { get; private set; }

        public CategoryKeyboardShortcut Shortcut { get; private set; }
    }
}
