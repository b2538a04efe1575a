namespace VALRABEX.Sync.Settings
{
    /// <summary>
    /// Cell of a settings-tree row asked from TreeItemImpl.GetNodeCell. The tree shows two
    /// columns; LABEL0 and Combined are the label (first) column under other names.
    /// </summary>
    public enum TreeNodeCells
    {
        First = 0,
        Second = 1,
        LABEL0 = First,
        Combined = First
    }
}
