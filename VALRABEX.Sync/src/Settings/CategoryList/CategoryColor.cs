namespace VALRABEX.Sync.Settings.CategoryList
{
    /// <summary>
    /// Colour of an Exchange category; the value is the preset number the master category list
    /// stores in its "color" attribute (-1 for none).
    /// </summary>
    public enum CategoryColor
    {
        None = -1,
        Teal = 5,
        Steel = 10,
        DarkMaroon = 24
    }
}
