/*
 * Represents one Exchange mailbox folder in the settings tree, reached through the user's
 * ExchangeConnector and its EWS service. The root instance has no Folder and no Parent; GetFolder
 * binds it to the mailbox message root the first time it is needed. Children are built lazily in
 * SubFolders. First come the existing SyncItemSetting entries whose Exchange folder matches this
 * folder by id or by path, then one child per subfolder of an accepted class. That list is cached
 * until OnItemUpdated or AddTreeItem clears it. Name, TotalCount and FolderType are shown through
 * their display-name attributes and fall back to a localized message or zero when the connector
 * reports no connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALRABEX.Sync.Settings;
using Microsoft.Exchange.WebServices.Data;
using System.Windows.Forms;
using System.ComponentModel;
using VALRABEX.Common;
using log4net;
using System.Reflection;

namespace VALRABEX.Sync.SettingsTree
{
    public class SettingsTreeUserFolder : TreeItemImpl
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region private ExchangeConnector ExchangeConnector ...
        /// <summary>
        /// ActiveConnection must be an ExchangeConnector. Otherwise the cast gives null, and
        /// Service and IsConnected throw NullReferenceException.
        /// </summary>
        private ExchangeConnector ExchangeConnector
        {
            get
            {
                return UserSyncSettings.ActiveConnection as ExchangeConnector;
            }
        }
        #endregion

        #region private ExchangeService Service ...
        private ExchangeService Service
        {
            get
            {
                return ExchangeConnector.Service;
            }
        }
        #endregion

        #region private bool IsConnected...
        private bool IsConnected
        {
            get
            {
                return ExchangeConnector.IsConnected;
            }
        }
        #endregion

        #region [LDisplayName("$attrFolderName")] public string Name ...
        [LDisplayName("$attrFolderName")]        
        public string Name
        {
            get
            {
                // When connected, Folder must already be set; an unbound root has no Folder yet.
                if (IsConnected)
                {
                    return Folder.DisplayName;
                }
                return Common.Locale.Loc.S("$errorConnectionFailedExchange");
            }
            set
            {
                // Update sends the new name to the Exchange server at once.
                Folder.DisplayName = value;
                Folder.Update();
            }
        } 
        #endregion

        #region [LDisplayName("$attrFolderItemsCount")] public int TotalCount...
        [LDisplayName("$attrFolderItemsCount")]
        public int TotalCount
        {
            get
            {
                if (IsConnected)
                {
                    return Folder.TotalCount;
                }
                return 0;
            }
        } 
        #endregion

        #region [LDisplayName("$attrFolderType")] public string FolderType ...
        [LDisplayName("$attrFolderType")]
        public string FolderType
        {
            get
            {
                if (IsConnected)
                {
                    // Unlike Name, this checks Folder for null, so an unbound root also returns
                    // the message text.
                    if (Folder != null)
                    {
                        return Folder.FolderClass;
                    }
                }
                return Common.Locale.Loc.S("$errorConnectionFailedExchange");
            }
        }
        #endregion

        #region private StringList folderPath;
        private StringList folderPath;
        #endregion

        #region [Browsable(false)] public SettingsTreeUserFolder Parent ...
        [Browsable(false)]
        public SettingsTreeUserFolder Parent { get; set; } 
        #endregion

        #region [Browsable(false)] public UserSyncSettings UserSyncSettings ...
        [Browsable(false)]
        public UserSyncSettings UserSyncSettings { get; set; } 
        #endregion

        #region [Browsable(false)] public Folder Folder ...
        [Browsable(false)]
        public Folder Folder { get; set; } 
        #endregion

        #region [Browsable(false)] public StringList FolderPath ...
        [Browsable(false)]
        public StringList FolderPath
        {
            get
            {
                // The path is built once and cached. It lists display names from the top-level
                // child down to this folder and leaves out the root, whose Parent is null; root,
                // Inbox, Projects gives ["Inbox", "Projects"]. A later rename does not refresh it,
                // and a disconnected read stores the error message as a name.
                if (folderPath == null)
                {
                    folderPath = new StringList();
                    SettingsTreeUserFolder folder = this;
                    while (folder != null && folder.Parent != null)
                    {
                        folderPath.Insert(0, folder.Name);
                        folder = folder.Parent;
                    }
                }
                return folderPath;
            }
        } 
        #endregion

        #region private List<TreeItemImpl> subFolders;
        private List<TreeItemImpl> subFolders;
        #endregion

        #region public Folder GetFolder() ...
        // Определяет текущий Folder-объект или получает корневую папку
        public Folder GetFolder()
        {
            // The root folder is fetched from the server once and stored in Folder, so later calls
            // and Name reuse it.
            if (Folder == null)
            {
                log.Debug("Getting root folder");
                Folder = Folder.Bind(Service, WellKnownFolderName.MsgFolderRoot);
            }
            return Folder;
        }
        #endregion

        #region public SettingsTreeUserFolder(UserSyncSettings userSettings) ...
        public SettingsTreeUserFolder(UserSyncSettings userSettings)
        {
            UserSyncSettings = userSettings;
        }
        #endregion

        #region public SettingsTreeUserFolder(UserSyncSettings userSettings, SettingsTreeUserFolder parent, Folder folder) ...
        public SettingsTreeUserFolder(UserSyncSettings userSettings, SettingsTreeUserFolder parent, Folder folder)
        {
            UserSyncSettings = userSettings;
            Parent = parent;
            Folder = folder;
        }
        #endregion
        #region private string GetUserId() ...

        private string GetUserId()
        {
            return UserSyncSettings.SugarUserId;
        }
        #endregion

        #region public override string GetNodeCell(TreeNodeCells cell) ...
        public override string GetNodeCell(TreeNodeCells cell)
        {
            // The root shows a localized root label instead of a folder name; the second cell is
            // always the same generic label.
            if (cell == TreeNodeCells.First)
            {
                if (Parent == null)
                {
                    return Common.Locale.Loc.S("$exchangeFolderRoot");
                }
                return Folder.DisplayName;
                
            }
            else
            {
                return Common.Locale.Loc.S("$exchangeFolder");
            }
        }
        #endregion

        #region public override void OnItemUpdated() ...
        public override void OnItemUpdated()
        {
            // Dropping the cache makes the next GetChildrenCount or GetChildAt reload the children
            // from the server.
            if (subFolders != null)
            {
                subFolders = null;
            }
        }
        #endregion

        #region private bool IsAcceptedType(string folderType) ...
        private bool IsAcceptedType(string folderType)
        {
            // The comparison is exact, so a class with any suffix after these four values is not
            // accepted.
            if (folderType == "IPF.Note" ||
                folderType == "IPF.Appointment" ||
                folderType == "IPF.Contact" ||
                folderType == "IPF.Task")
            {
                return true;
            }
            return false;
        }
        #endregion

        #region private List<TreeItemImpl> SubFolders ...
        private List<TreeItemImpl> SubFolders
        {
            get
            {
                if (subFolders == null)
                {
                    
                    // The progress group is updated before the cache is built. If the user has
                    // cancelled, an empty list is cached and stays until OnItemUpdated.
                    ProgressDialog.UpdateProgressDialogGroup(Common.Locale.Loc.SF("$progressUpdatingUserData", new object[] { UserSyncSettings.ExchangeUserId }));

                    subFolders = new List<TreeItemImpl>();
                    if (ProgressDialog.IsCancelled)
                    {
                        return subFolders;
                    }

                    // A disconnected account also caches an empty list.
                    if (!(UserSyncSettings.ActiveConnection as ExchangeConnector).IsConnected)
                    {
                        return subFolders;
                    }

                    try
                    {
                        Folder folder = GetFolder();
                        if (folder == null)
                        {
                            return subFolders;
                        }

                        // Добавим в список уже имеющиеся папки
                        foreach (SyncItemSetting d in UserSyncSettings.AllSyncSettings)
                        {

                            // A setting that matches by id is not also tested by path, so the
                            // else-if adds each setting at most once. Each match gets this folder
                            // as ResolvedFolder and is initialized before it is listed, ahead of
                            // the real subfolders.
                            if (d.ExchangeFolder.CheckId(Folder))
                            {
                                subFolders.Add(d);
                                d.ResolvedFolder = Folder;
                                d.Init();
                            }
                            else if (d.ExchangeFolder.Path.IsSameList(FolderPath))
                            {
                                subFolders.Add(d);
                                d.ResolvedFolder = Folder;
                                d.Init();
                            }
                        }
                        
                        
                        log.Debug("Getting subfolders of: " + Name);
                        ProgressDialog.UpdateProgressDialog(Name);
                        // The second call returns the same Folder cached by the first call.
                        folder = GetFolder();
                        if (folder.ChildFolderCount > 0)
                        {
                            // The view asks for up to Int32.MaxValue results, so every subfolder
                            // comes back in one request.
                            foreach (Folder fld in folder.FindFolders(new FolderView(Int32.MaxValue)))
                            {
                                if (IsAcceptedType(fld.FolderClass))
                                {
                                    // The child gets this as Parent, which gives it a FolderPath
                                    // and lets it be removed.
                                    SettingsTreeUserFolder childFolder = new SettingsTreeUserFolder(UserSyncSettings, this, fld);
                                    subFolders.Add(childFolder);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Any exception stops loading. Entries added before it stay, followed by
                        // one error item holding the exception message, and that list stays
                        // cached.
                        subFolders.Add(new ErrorTreeItemImpl()
                        {
                            Text = Common.Locale.Loc.S("$exchangeConnectionError"),
                            Comment = e.Message
                        });
                    }
                    
                }
                return subFolders;
            }
        }
        #endregion

        #region public override int GetChildrenCount() ...
        public override int GetChildrenCount()
        {
            // Both this and GetChildAt go through the lazy property, so whichever is called first
            // triggers the load. The index must be within the cached list.
            return SubFolders.Count;
        }
        #endregion
        #region public override TreeItemImpl GetChildAt(int index) ...
        public override TreeItemImpl GetChildAt(int index)
        {
            return SubFolders[index];
        }
        #endregion

        #region public override int GetIconIndex() ...
        public override int GetIconIndex()
        {
            try
            {
                if (IsConnected)
                {
                    // With no Folder, FolderType returns the message text, which falls to the
                    // default icon 3.
                    switch (FolderType)
                    {
                        case "IPF.Task":
                            return 9;
                        case "IPF.Appointment":
                            return 8;
                        case "IPF.Contact":
                            return 7;
                        default:
                            return 3;
                    }
                }
                else
                {
                    return 6;
                }
            }
            catch (Exception)
            {
                // Any exception, for example one from a missing connector, gives icon 6, the same
                // index ErrorTreeItemImpl uses.
                return 6;
            }
        }
        #endregion

        #region public override bool CanAddItems ...
        public override bool CanAddItems
        {
            get
            {
                return true;
            }
        } 
        #endregion

        #region public override TreeItemImpl AddTreeItem(string optValue) ...
        public override TreeItemImpl AddTreeItem(string optValue)
        {
            if (String.IsNullOrEmpty(optValue))
            {
                // A null or empty name is replaced by a localized default.
                optValue = Common.Locale.Loc.S("$createExchangeFolderDefaultName");
            }

            // The new folder uses this folder's service and inherits its class, or "IPF.Note" when
            // this folder has none.
            Folder folder = new Folder(Folder.Service);
            folder.DisplayName = optValue;
            if (String.IsNullOrEmpty(Folder.FolderClass))
            {
                folder.FolderClass = "IPF.Note";
            }
            else
            {
                folder.FolderClass = Folder.FolderClass;
            }
            // Save with this folder's Id creates the new folder under it on the server.
            folder.Save(Folder.Id);
            folder.Update();
            // The cache is cleared so the next child read reloads the list and includes the new
            // folder; the returned item is a separate object from that list.
            subFolders = null;
            return new SettingsTreeUserFolder(UserSyncSettings, this, folder);
        } 
        #endregion

        #region public override bool CanRemove ...
        public override bool CanRemove
        {
            get
            {
                // Только главная папка не может быть удалена. 
                // Остальные удаляются командой Folder.Delete

                bool canRemove = false;
                // Only the root, which has no Parent, refuses removal.
                if (Parent != null)
                {
                    canRemove = true;
                }
                return canRemove;
            }
        } 
        #endregion
        #region public override void RemoveTreeItem() ...
        public override void RemoveTreeItem()
        {
            // The folder is soft-deleted on the server; the parent's cached child list is not
            // cleared here.
            Folder.Delete(DeleteMode.SoftDelete);
        }
        #endregion
    }
}
