namespace VALRABEX.Sync.Settings.CategoryList
{
    /// <summary>
    /// Keyboard shortcut of an Exchange category; the value is the number the master category list
    /// stores in its "keyboardShortcut" attribute (1 to 11 for Ctrl+F2 to Ctrl+F12).
    /// </summary>
    public enum CategoryKeyboardShortcut
    {
        None = 0,
        CtrlF12 = 11
    }
}
