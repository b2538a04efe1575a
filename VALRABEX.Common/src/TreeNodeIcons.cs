namespace VALRABEX.Common
{
    /// <summary>
    /// Names of the tree images, in the order of the indexes that GetIconIndex returns.
    /// </summary>
    public enum TreeNodeIcons
    {
        Default, User, UserUnlicensed, MailFolder, CommonProfiles, Profiles, Error, ContactsFolder,
        CalendarFolder, TasksFolder, Folder, Module, Field, SyncItem, SyncItemS2E, SyncItemE2S,
        CommonUser, CommonSyncItem, CommonSyncItemS2E, CommonSyncItemE2S, Template, Option,
        Journal, Agent, DisabledSyncItem, DisabledSyncItemS2E
    }
}
