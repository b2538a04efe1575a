/*
 * Edits a synchronization configuration as a tree of users, folders and rules. On Load it reads
 * the settings and templates, builds the tree and fills the template list. Selecting a node fills
 * the property grid, sets which buttons are enabled and lists the templates that fit that node.
 * Edits, adds, removes, make-common and single-rule runs all finish in OnTreeChanged, which
 * re-initialises the settings, rebuilds the tree with its expansion kept, and marks the settings
 * modified. SetModified keeps the Save button and menu item in step with that flag, and closing
 * asks whether to save.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.OleDb;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Serialization;

using VALRABEX.Common.Sync;
using VALRABEX.Sync.Settings;
using VALRABEX.Sync.SettingsTree;
using VALRABEX.Common.Locale;

using VALRABEX.Common.License;

using VALRABEX.Sync.Processor;


using Aga.Controls.Tree;
using Aga.Controls.Tree.NodeControls;

namespace VALRABEX.Sync
{
	/// <summary>
	/// The current settings, templates and file path are shared state that every handler reads.
	/// Most actions replace or change SyncSettings and then rebuild the tree from it, so the tree
	/// is always a view over that one object.
	/// </summary>
	public class Configurator : Form
	{
        /// <summary>
        /// The logger category is taken from the declaring type, so it follows the class if it is
        /// renamed.
        /// </summary>
        private static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// True while there are edits that are not yet written. Only SetModified writes it, and
        /// DoCheckSave reads it when the form closes.
        /// </summary>
        private bool settingsModified;

        /// <summary>
        /// Owns the image list and the tooltip that InitializeComponent creates with it. Dispose
        /// releases them.
        /// </summary>
        private IContainer components;
        private RichTextBox richTextBoxLog;
        /// <summary>
        /// Shows the selected tree item itself, so grid edits change the settings object directly.
        /// Each committed value change leads to a tree rebuild.
        /// </summary>
        private PropertyGrid propertyGridUserPair;
        private Button buttonAddUser;
        private Button buttonRemoveUser;
        private TreeColumn treeColumn1;
        private TreeColumn treeColumn2;
        /// <summary>
        /// The icon and the two text controls take their data from the model nodes' Icon, First and
        /// Second properties, named by DataPropertyName in InitializeComponent. Icon and First
        /// share the first column.
        /// </summary>
        private NodeIcon nodeIcon;
        private NodeTextBox nodeTextBoxFirst;
        private NodeTextBox nodeTextBoxSecond;
        /// <summary>
        /// InitializeComponent fills this from resources and hands it to the Save, Refresh and
        /// Make-common buttons. InitStrings then points the field at Loc.TreeImages16, and only the
        /// tree model gets that list.
        /// </summary>
        private ImageList imageListTreeSmall;
        public TreeViewAdv treeViewAdvUserPairs;
        /// <summary>
        /// Each row shows a template's Id and its localized display name. The row's Tag holds the
        /// ExchangeSyncTemplate that DoAdd copies.
        /// </summary>
        private ListView listViewTemplates;
        private ColumnHeader columnHeaderName;
        private ColumnHeader columnHeaderDescription;
        private Button buttonAddSetting;
        private Button buttonSave;
        private Button buttonProcess;
        private StatusStrip statusStrip;
        private ToolStripStatusLabel toolStripStatusLabel;
        private Button buttonRefresh;
        private Button buttonMakeCommon;
        private MenuStrip menuStrip;
        private ToolStripMenuItem menuFileToolStripMenuItem;
        private ToolStripMenuItem menuFileSaveToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem menuFileExitToolStripMenuItem;
        private ToolStripMenuItem menuToolsToolStripMenuItem;
        private ToolStripMenuItem menuToolsSetLicenseToolStripMenuItem;
        private ToolStripMenuItem menuToolsMakeCommonToolStripMenuItem;
        private ToolStripMenuItem menuToolsWizardToolStripMenuItem;
        private Button buttonResetModtime;
        private ToolTip toolTip;

        /// <summary>
        /// The path given to ExchangeSugarSyncSettings.Load at start and to Save later. It starts
        /// as "DefaultSync" and takes the picked settings' Path in DoOpen.
        /// </summary>
        private string syncSettingsPath;
        public string SyncSettingsPath
        {
            get
            {
                return this.syncSettingsPath;
            }
            set
            {
                this.syncSettingsPath = value;
                // Every assignment rewrites the window title as app name plus path. InitStrings
                // runs after the constructor's assignment and replaces the title with the app name
                // alone.
                this.Text = Loc.S("$appnameconfig") + " - " + this.syncSettingsPath;
            }
        }
		///////////////////////////////////////////////////////////////////////
		public Configurator()
		{
            log.Debug("Main program starting up");

			// Required for Windows Form Designer support
			InitializeComponent();

            // Do what needs to be done
            this.SyncSettingsPath = "DefaultSync";
            // InitStrings needs the controls that InitializeComponent creates, so it must follow
            // that call.
            this.InitStrings();
        }

		///////////////////////////////////////////////////////////////////////
		/// <summary>
		///  Initialize Settings Form Form
		/// </summary>
		private void InitStrings()
		{
            // Replaces the icon that InitializeComponent read from the form's resources.
            this.Icon = Loc.I("App.ico");
            this.Text = Loc.S("$appnameconfig");
            this.columnHeaderName.Text = Loc.S("$syncTemplateName");
            this.columnHeaderDescription.Text = Loc.S("$syncTemplateDescription");
            // The designer texts such as "$menuFile" and "$syncTemplateName" have the same form as
            // the keys passed to Loc.S, and InitStrings turns them into display text.
            Loc.Localize(this, true);

            // Menu
            Loc.L(this.menuFileToolStripMenuItem);
            // Menu items are ToolStripItems rather than Controls, so each is passed to Loc.L on
            // its own. The separator gets no call.
            Loc.L(this.menuFileSaveToolStripMenuItem);
            Loc.L(this.menuFileExitToolStripMenuItem);
            Loc.L(this.menuToolsToolStripMenuItem);
            Loc.L(this.menuToolsWizardToolStripMenuItem);
            Loc.L(this.menuToolsSetLicenseToolStripMenuItem);
            Loc.L(this.menuToolsMakeCommonToolStripMenuItem);

            // Tree images
            this.imageListTreeSmall = Loc.TreeImages16;
		}

        ///////////////////////////////////////////////////////////////////////
        /// <summary>
        ///  Initialize Remote Settings
        /// </summary>
        private void ExchangeSettingsForm_Load(object sender, EventArgs e)
        {
            // Static event: connector log messages reach the status label and the log box of this
            // form.
            ExchangeConnector.LogEventHandler += new AdapterLogMessage(ExchangeConnector_LogEventHandler);

            // This dialog covers InitSettings and both list updates. It is stopped below on every
            // path that returns normally, including a failed template load.
            ProgressDialog.StartProgressDialog(this, this.Text, Loc.S("$progressUpdating"));

			// Init settings
			if( InitSettings() )
			{
				// User pairs
				UpdateTemplatesList();
				// The template list is filled first, while the tree has no selection yet, so it
				// starts empty. UpdateUserList then builds the model and expands the top level.
				UpdateUserList();
			}
			// Finish gracefully
			if(ProgressDialog.IsCancelled)
			{
				// SetStatus writes to the dialog and the log box, so it must run before the dialog
				// is stopped.
				SetStatus( Loc.S("$progressStatusCancelled") );
			}
			ProgressDialog.StopProgressDialog();

            // These handlers are attached only after the initial load, so the root expansions in
            // UpdateUserList do not start and stop a second dialog inside the load dialog.
            this.treeViewAdvUserPairs.Expanding += new EventHandler<TreeViewAdvEventArgs>(treeViewAdvUserPairs_Expanding);
            // From here on, every expansion, including the root expansions in OnTreeChanged, goes
            // through this Expanding/Expanded pair.
            this.treeViewAdvUserPairs.Expanded += new EventHandler<TreeViewAdvEventArgs>(treeViewAdvUserPairs_Expanded);
        }

        /// <summary>
        /// Pairs with Expanding. Expansion is synchronous and loads on demand, so the dialog stays
        /// open while the children are created.
        /// </summary>
        void treeViewAdvUserPairs_Expanded(object sender, TreeViewAdvEventArgs e)
        {
            ProgressDialog.StopProgressDialog();
        }

        /// <summary>
        /// When OnTreeChanged expands the roots, this pair starts and stops a dialog while that
        /// method's own dialog is still running.
        /// </summary>
        void treeViewAdvUserPairs_Expanding(object sender, TreeViewAdvEventArgs e)
        {
            ProgressDialog.StartProgressDialog(this, this.Text, Loc.S("$progressUpdating"));
        }

        ///////////////////////////////////////////////////////////////////////
        /// <summary>
        /// SyncSettings Settings
        /// </summary>
        public ExchangeSugarSyncSettings SyncSettings { get; set; }

        /// <summary>
        /// Set by InitSettings. UpdateTemplatesList reads it, and buttonProcess_Click hands it to
        /// the processor as TemplateInfo.
        /// </summary>
        public ExchangeSyncTemplatesInfo SyncTemplates { get; set; }

        ///////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Load settings and templates
        /// </summary>
        private bool InitSettings()
        {
            // The settings are resolved before the templates because
            // ExchangeSyncTemplatesInfo.Load takes the settings object.
            bool Result;

            // Data files
            this.SyncSettings = ExchangeSugarSyncSettings.Load(this.SyncSettingsPath);
            // Load yields null when there is nothing to read, and a fresh default configuration is
            // used instead.
            if (this.SyncSettings == null)
            {
                // Default config
                this.SyncSettings = ExchangeSugarSyncSettings.CreateNew();
            }

            // Templates
            this.SyncTemplates = ExchangeSyncTemplatesInfo.Load(this.SyncSettings);
            // Without templates the caller skips the tree and template lists, so the form stays
            // empty.
            if (this.SyncTemplates == null)
            {
                // This return comes before the new-settings check, so the profile picker is not
                // shown when the templates fail to load.
                MessageBox.Show("Error loading templates!");
                return false;
            }

            // New settings
            if (this.SyncSettings.IsNew)
            {
                // Choose
                DoOpen();
            }

            // Also true when the picker in DoOpen was cancelled. In that case the fresh default
            // settings stay in use.
            Result = true;
            return Result;
        }

		///////////////////////////////////////////////////////////////////////
		private void UpdateUserList()
		{
            // This runs on every rebuild, so changed CRM connection settings are applied before
            // Init and before the new model is built.
            CrmBackendFactory.Factory.InitConnector(this, this.SyncSettings.CrmConnectionSettings, true); 
            // This Init also makes later edits start from settings that are already initialised,
            // and OnTreeChanged runs it again on each rebuild.
            this.SyncSettings.Init();

			treeViewAdvUserPairs.ShiftFirstNode = true;
			// With load on demand, children exist only after a node is expanded. Roots are
			// expanded below so the first level is visible.
			treeViewAdvUserPairs.LoadOnDemand = true;
			// Expansion runs synchronously, so the roots expanded by the loop below have their
			// children loaded before UpdateUserList returns.
			treeViewAdvUserPairs.AsyncExpanding = false;
            // A new model drops all previous expansion and selection. OnTreeChanged saves and
            // restores that state itself.
            treeViewAdvUserPairs.Model = new SettingsTreeModel() { SyncSettings = this.SyncSettings, ImageListSmall = this.imageListTreeSmall };

			// Expand root nodes
			foreach(var iter in treeViewAdvUserPairs.Root.Children)
            {
                // Only the top level is opened here. Deeper levels load when the user expands
                // them.
                iter.Expand();
            }
		}

		///////////////////////////////////////////////////////////////////////
		private void UpdateTemplatesList()
		{
			// Cleared first, so the list is empty when nothing is selected or the node carries no
			// settings item.
			listViewTemplates.Items.Clear();

			// A tag that is not a SettingsTreeModelNode, for example on a node the model did not
			// create, leaves the list empty.
			if(treeViewAdvUserPairs.SelectedNode != null
            && treeViewAdvUserPairs.SelectedNode.Tag is SettingsTreeModelNode )
			{
                SettingsTreeModelNode selectedNode = (treeViewAdvUserPairs.SelectedNode.Tag as SettingsTreeModelNode);

                // A node's TreeItem may be a folder, a rule or another item type. Only the first
                // two produce templates.
                SettingsTreeUserFolder selectedFolder = selectedNode.TreeItem as SettingsTreeUserFolder;

                if (selectedFolder != null)
                {
                    // Example: a folder whose FolderType is "X" lists a template with FolderType
                    // "X" and DisplayName "$a". It skips a template with FolderType "X" and an
                    // empty DisplayName, and one with FolderType "Y".
                    foreach (var iter in SyncTemplates.Templates)
                    {
                        // Folder nodes offer only templates of the same folder type that have a
                        // display name.
                        if (iter.FolderType == selectedFolder.FolderType && !string.IsNullOrEmpty(iter.DisplayName))
                        {
                            // DisplayName is passed through Loc.S, so it is shown in the current
                            // language.
                            var item = listViewTemplates.Items.Add(new ListViewItem(new string[] { iter.Id, Loc.S(iter.DisplayName) }));
                            item.Tag = iter;
                        }
                    }
                }
                // Exchange rule
                VALRABEX.Sync.Settings.SyncItemSetting selectedItem = selectedNode.TreeItem as VALRABEX.Sync.Settings.SyncItemSetting;
                // Rule nodes under common settings, or without a resolved folder, get no
                // templates. Each template appears at most once because both type tests are
                // checked in one pass.
                if (selectedItem != null && !(selectedItem.UserSyncSettings is VALRABEX.Sync.Settings.CommonSyncSettings) && selectedItem.ResolvedFolder!=null)
                {
                    // Check resolved type and base type
                    foreach (var iter in SyncTemplates.Templates)
                    {
                        // Unlike the folder branch, no display-name test applies here. A template
                        // is listed when its FolderType equals the rule's TemplateId or the class
                        // of the rule's resolved folder.
                        if (iter.FolderType == selectedItem.TemplateId || iter.FolderType == selectedItem.ResolvedFolder.FolderClass)
                        {
                            var item = listViewTemplates.Items.Add(new ListViewItem(new string[] { iter.Id, Loc.S(iter.DisplayName) }));
                            item.Tag = iter;
                        }
                    }
                }
			}
		}

		///////////////////////////////////////////////////////////////////////
		private void propertyGridUserPair_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
		{
            TreeItemImpl item = null;
           
            // Only the grid's selected object is notified. If the sender is not a PropertyGrid, or
            // its object is not a TreeItemImpl, the rebuild still runs.
            if (s is PropertyGrid)
            {
                item = (s as PropertyGrid).SelectedObject as TreeItemImpl;
            }

            if (item != null)
            {
                // OnTreeChanged calls OnItemUpdated again on the tree selection, which
                // SelectionChanged made the grid's object.
                item.OnItemUpdated();
            }

            // Any property edit rebuilds the tree and marks the settings modified, which enables
            // Save.
            OnTreeChanged();
		}

		///////////////////////////////////////////////////////////////////////
		private void OnTreeChanged()
		{
			// Init runs before the state capture and the structure change, so the rebuilt model
			// reflects the current settings. SetModified comes last, after the dialog is stopped.
			Cursor.Current = Cursors.WaitCursor;
			ProgressDialog.StartProgressDialog(this, Loc.S("$progressUpdatingFolders"), Loc.S("$progressUpdatingFoldersStart"));

			// TreeView Changed
            // Save/restore state
            this.SyncSettings.Init();
            // State is captured before the structure change and applied after the roots are
            // expanded again. This restores the deeper expansions that the rebuild collapses.
            var state = TreeViewAdvStateSaver.Create(this.treeViewAdvUserPairs);

            // Notify to redraw
            TreeItemImpl item = GetSelectedTreeItem();
            // The selected item is told it changed before the model raises its structure change,
            // so the redraw picks up its new values.
            if (item != null) item.OnItemUpdated();
            (this.treeViewAdvUserPairs.Model as SettingsTreeModel).OnStructureChanged();
            foreach (var iter in treeViewAdvUserPairs.Root.Children)
            {
                iter.Expand();
            }

            state.ApplyState();

			// Finish gracefully
			if(ProgressDialog.IsCancelled)
			{
				SetStatus( Loc.S("$progressStatusCancelled") );
			}
            ProgressDialog.StopProgressDialog();
            // Every rebuild marks the settings modified, including Refresh and a single-rule run.
            this.SetModified(true);
        }

		///////////////////////////////////////////////////////////////////////
		private void treeViewAdvUserPairs_SelectionChanged(object sender, EventArgs e)
		{
			// Runs after every selection change, including the one caused by a rebuild, so
			// buttons, grid and template list follow the new node.
			TreeItemImpl item = GetSelectedTreeItem();
			if(item != null)
			{
				propertyGridUserPair.SelectedObject = item;

                buttonRemoveUser.Enabled = true;
                // Example: a folder that allows children enables Add. An item whose CanAddItems is
                // false leaves it off, even though Remove may be on.
                buttonAddUser.Enabled = item.CanAddItems;
                buttonRemoveUser.Enabled = item.CanRemove;

                // Process is enabled only for SyncItemSetting nodes, which is what
                // buttonProcess_Click relies on when it casts the selection.
                if (item is SyncItemSetting)
                {
                    SyncItemSetting syncItem = item as SyncItemSetting;
                    // A rule that sits in the common folder cannot be run on its own.
                    buttonProcess.Enabled = !syncItem.IsInCommonFolder();
                }
                else
                {
                    buttonProcess.Enabled = false;
                }


                // Common
                buttonMakeCommon.Enabled = false;
                // Make common is offered only for user settings that are not already
                // CommonSyncSettings.
                UserSyncSettings userSettings = item as UserSyncSettings;
                if (userSettings != null)
                {
                    CommonSyncSettings commonSettings = userSettings as CommonSyncSettings;
                    // Example: selecting a plain UserSyncSettings enables Make common, while
                    // selecting a CommonSyncSettings node leaves it off.
                    if (commonSettings == null)
                    {
                        buttonMakeCommon.Enabled = true;
                    }
                }
			}
			else
			{
                // With nothing usable selected, every action button is off and the grid shows
                // nothing.
                buttonAddUser.Enabled = false;
                buttonRemoveUser.Enabled = false;
                propertyGridUserPair.SelectedObject = null;
                buttonRemoveUser.Enabled = false;
                buttonMakeCommon.Enabled = false;
                buttonProcess.Enabled = false;
			}
            // Resetting the modification time is allowed exactly when running the rule is.
            buttonResetModtime.Enabled = buttonProcess.Enabled;
			// UpdateTemplatesList reads the new selection, so it must run after the grid and
			// buttons are set.
			UpdateTemplatesList();

			// The template list was just refilled with nothing selected. Its SelectedIndexChanged
			// handler enables Add again only when exactly one template is selected.
			buttonAddSetting.Enabled = false;
            // The Tools menu entry follows the button, so both ways to make settings common are
            // available together.
            menuToolsMakeCommonToolStripMenuItem.Enabled = buttonMakeCommon.Enabled;
		}

		///////////////////////////////////////////////////////////////////////
		private TreeItemImpl GetSelectedTreeItem()
		{
            if (this.treeViewAdvUserPairs.SelectedNode != null)
            {
                SettingsTreeModelNode node = this.treeViewAdvUserPairs.SelectedNode.Tag as SettingsTreeModelNode;
                if (node != null)
                {
                    return node.TreeItem;
                }
            }
			// Returns null when there is no selection or the node's tag is not a settings node.
			return null;
		}

		///////////////////////////////////////////////////////////////////////
		private TreeItemImpl GetSelectedTreeItemParent()
		{
            // Returns null when there is no selection, the selected node has no parent, or the
            // parent's tag is not a settings node.
            if (this.treeViewAdvUserPairs.SelectedNode != null && this.treeViewAdvUserPairs.SelectedNode.Parent != null)
            {
                SettingsTreeModelNode node = this.treeViewAdvUserPairs.SelectedNode.Parent.Tag as SettingsTreeModelNode;
                if (node != null)
                {
                    return node.TreeItem;
                }
            }
			return null;
		}

		///////////////////////////////////////////////////////////////////////
		private void buttonAddUser_Click(object sender, EventArgs e)
		{
			Cursor.Current = Cursors.WaitCursor;

			// The selected item decides what kind of child it adds. Null is passed as the
			// argument.
			TreeItemImpl item = GetSelectedTreeItem();
            if (item != null)
            {
                item.AddTreeItem(null);
            }

			// The tree is rebuilt and the settings are marked modified even when nothing was
			// selected.
			OnTreeChanged();
		}

		///////////////////////////////////////////////////////////////////////
		private void buttonRemoveUser_Click(object sender, EventArgs e)
		{
			Cursor.Current = Cursors.WaitCursor;

            TreeItemImpl item = GetSelectedTreeItem();
           
            if (item != null)
			{
                // The parent is taken from the view's selected node, which is rebuilt only in
                // OnTreeChanged below. The parent is then told it changed.
                item.RemoveTreeItem();
                TreeItemImpl parent = GetSelectedTreeItemParent();
                if (parent != null)
                {
                    parent.OnItemUpdated();
                }
			}

			OnTreeChanged();
		}

        /////////////////////////////////////////////////////////////////////
        /// 
        private void ExchangeConnector_LogEventHandler(string text)
        {
            // Each message replaces the status label and becomes its own line in the log box. The
            // caret is moved past the newest text.
            this.toolStripStatusLabel.Text = text;
            this.richTextBoxLog.AppendText(text);
            this.richTextBoxLog.AppendText("\n");
            // Keyboard focus moves to the log box with every message, away from the tree or the
            // grid.
            this.richTextBoxLog.Focus();
            this.richTextBoxLog.SelectionStart = this.richTextBoxLog.Text.Length;
        }

        /// <summary>
        /// Lets the form's own messages take the same path as connector messages, to the status
        /// label and the log box.
        /// </summary>
        private void Log(string text)
        {
            ExchangeConnector_LogEventHandler(text);          
        }

        /// <summary>
        /// Always returns true. It is also the status callback of SyncProcessor during a
        /// single-rule run.
        /// </summary>
        private bool SetStatus(string txt)
        {
            // The dialog is updated first and then the log, so both show the same text.
            ProgressDialog.UpdateProgressDialog(txt);
            Log(txt);
            return true;
        }

		///////////////////////////////////////////////////////////////////////
        /// 
		private void DoSave()
		{
            // Writes to SyncSettingsPath and clears the modified flag, which disables both Save
            // controls. A failed write is shown, and the settings stay modified.
            try
            {
                this.SyncSettings.Save(this.SyncSettingsPath);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Loc.S("$appname"));
                return;
            }
            SetModified(false);
        }

        /////////////////////////////////////////////////////////////////////
        /// 
        private void DoSaveAs()
        {
            FolderBrowserDialog dialog = new FolderBrowserDialog();
            // The localized description takes DataRoot as its {0} argument, and browsing starts in
            // that folder.
            dialog.Description = string.Format(Loc.S("$syncDataFolderChooser"), GlobalOptions.SharedInstance.DataRoot);
            dialog.SelectedPath = GlobalOptions.SharedInstance.DataRoot;
            dialog.ShowNewFolderButton = true;
            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                string path = dialog.SelectedPath;
                // Verify
                DoSaveTo(path);
            }
        }

        /////////////////////////////////////////////////////////////////////
        /// 
        private void DoSaveTo(string dstFolder)
        {
            // The chosen folder is turned into a sync data file path, and the user is asked before
            // an existing file there is overwritten.
            if (File.Exists(GlobalOptions.SharedInstance.ResolveSyncDataPath(dstFolder)))
            {
                // Any answer other than Yes leaves without saving.
                if (MessageBox.Show(Loc.S("$confirmSyncDataOverwrite"), Loc.S("$confirmSyncDataOverwriteCaption"), MessageBoxButtons.YesNo) != DialogResult.Yes)
                {
                    return;
                }
            }
            // Save
            DoSave();
        }

        /////////////////////////////////////////////////////////////////////
        /// 
        private void DoAdd()
        {
            // When a folder is selected, the new rule goes into that folder's UserSyncSettings.
            // When a rule is selected, the new rule is nested under it.
            TreeItemImpl item = GetSelectedTreeItem();

            // Make new = copy template (based of folder type)
            SettingsTreeUserFolder userFolder = item as SettingsTreeUserFolder;
            if (userFolder != null)
            {
                // SelectedItems[0] relies on the Add button being enabled only when exactly one
                // template is selected.
                ExchangeSyncTemplate template = listViewTemplates.SelectedItems[0].Tag as ExchangeSyncTemplate;
                // A new rule copies the template's id, name and description, and points at the
                // selected folder's path.
                userFolder.UserSyncSettings.AddSyncItem(
                        new SyncItemSetting()
                        {
                            TemplateId = template.Id,
                            Name = template.DisplayNameText,
                            Comment = template.DescriptionText,
                            ExchangeFolder = new ExchangeFolder() { Path = userFolder.FolderPath }
                        }
                    );
                OnTreeChanged();
            }

            // Both type tests run. An item that is neither a folder nor a rule adds nothing and
            // does not rebuild the tree.
            SyncItemSetting syncItemSetting = item as SyncItemSetting;
            if (syncItemSetting != null)
            {
                // Under an existing rule, the nested rule takes that rule's Exchange folder path.
                ExchangeSyncTemplate template = listViewTemplates.SelectedItems[0].Tag as ExchangeSyncTemplate;
                syncItemSetting.AddSyncItem(
                        new SyncItemSetting()
                        {
                            TemplateId = template.Id,
                            Name = template.DisplayNameText,
                            Comment = template.DescriptionText,
                            ExchangeFolder = new ExchangeFolder() { Path = syncItemSetting.ExchangeFolder.Path }
                        }
                    );
                OnTreeChanged();
            }
        }

        ///////////////////////////////////////////////////////////////////////
        /// 
        public void DoMakeCommon()
        {
            // Need correct user
           UserSyncSettings item = GetSelectedTreeItem() as UserSyncSettings;
            // Only user-settings nodes qualify. Selection rules keep the button and menu entry off
            // for CommonSyncSettings nodes.
            if (item != null)
            {
                SetStatus(Loc.S("Making synch settings common"));
                // The settings change first, and the tree is then rebuilt to show the moved rules.
                item.MakeMySettingsCommon();
                OnTreeChanged();
            }
        }

        /////////////////////////////////////////////////////////////////////
        /// 
        private void DoSetLicense()
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.DefaultExt = "xml";
            // Gives a filter such as "Name | *.xml".
            dialog.Filter = string.Format("{0} | *.xml", Loc.S("$fileTypeSyncData"));
            dialog.Title = Loc.S("$openLicenseTitle");
            // The dialog accepts only names of files that exist, so DeployLicenseFrom always gets
            // a path that was present when it was chosen.
            dialog.CheckFileExists = true;
            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                string path = dialog.FileName;
                // Try to set 
                this.SyncSettings.DeployLicenseFrom(path);
                // The tree is rebuilt so the deployed licence is shown.
                UpdateUserList();
            }
        }

        /////////////////////////////////////////////////////////////////////
        private void DoOpen()
        {
            // A null result, from a cancelled picker, keeps the current settings, path and tree.
            ExchangeSugarSyncSettings newSettings = ProfileManager.DoPickItem(this);
            if (newSettings != null)
            {
                // Picked settings start unmodified. The path follows the picked settings, so Save
                // writes back to where they came from.
                SetModified(false);
                this.SyncSettings = newSettings;
                this.SyncSettings.Init();
                // The property setter also rewrites the window title with the new path.
                this.SyncSettingsPath = this.SyncSettings.Path;
                UpdateUserList();
            }
        }

        public void DoShowWizard()
        {
            try
            {
                ProfileWizard.DoShowWizard(this, this.SyncSettings);
                // On success the settings count as unmodified. The tree is rebuilt below in both
                // outcomes.
                SetModified(false);
            }
            catch (Exception ex)
            {
                // The wizard's changes could not be written, so they stay to be saved.
                MessageBox.Show(ex.Message, Loc.S("$appname"));
                SetModified(true);
            }
            UpdateUserList();
        }

        /////////////////////////////////////////////////////////////////////
        /// 
        private void buttonAddSetting_Click(object sender, EventArgs e)
        {
            DoAdd();
        }

        /////////////////////////////////////////////////////////////////////
        /// 
        private void SetModified( bool modified )
        {
            // The flag and both Save controls always change together here, so no other code needs
            // to set them.
            this.settingsModified = modified;

            if (this.settingsModified == true)
            {
                buttonSave.Enabled = true;
                // These image keys come from the image list that InitializeComponent gave the
                // button.
                buttonSave.ImageKey = "Save16.png";
            }
            else
            {
                // Disable Save
                buttonSave.Enabled = false;
                buttonSave.ImageKey = "SaveGray16.png";
            }
            // The menu Save item mirrors the button's enabled state and image.
            this.menuFileSaveToolStripMenuItem.Enabled = buttonSave.Enabled;
            this.menuFileSaveToolStripMenuItem.ImageKey = buttonSave.ImageKey;
        }

        /////////////////////////////////////////////////////////////////////
        private void listViewTemplates_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Active only if single item is selected
            buttonAddSetting.Enabled = ( listViewTemplates.SelectedItems.Count == 1 );
        }

        ///////////////////////////////////////////////////////////////////////
        /// 
        private void buttonSave_Click(object sender, EventArgs e)
        {
            // Save is enabled only while the settings are modified, so this handler runs only with
            // pending edits.
            DoSave();
        }

        /////////////////////////////////////////////////////////////////////
        /// 
        private bool DoCheckSave()
        {
            // Yes saves and continues. No continues and discards the edits. Cancel returns false
            // so the close is aborted.
            if (settingsModified)
            {
                var dlgResult = MessageBox.Show(Loc.S("$confirmSaveModified"), Loc.S("$appname"), MessageBoxButtons.YesNoCancel);
                if (dlgResult == DialogResult.Yes)
                {
                    // Save settings
                    DoSave();
                }
                else if (dlgResult == DialogResult.Cancel)
                {
                    // Cancel close
                    return false;
                }
            }
            // Returns true without a prompt when nothing is modified.
            return true;
        }

        /////////////////////////////////////////////////////////////////////
        /// 
        private void ExchangeSynchronizerMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The File menu's Exit calls Close, so it passes through this prompt too.
            if (!DoCheckSave())
            {
                // Keeps the form open when the user cancels the save prompt.
                e.Cancel = true;
            }
        }

        ///////////////////////////////////////////////////////////////////////
        /// 
        private void buttonProcess_Click(object sender, EventArgs e)
        {
            // Every step below is called one after another on the UI thread, so the form does not
            // respond until the run ends.
            Cursor.Current = Cursors.WaitCursor;

            // The dialog covers the whole run and is stopped after the tree refresh.
            ProgressDialog.StartProgressDialog(this, Loc.S("$progressSynchronizing"), Loc.SF("$progressInitializing"));

            // A fresh processor for each click. It gets the in-memory settings, unsaved edits
            // included.
            SyncProcessor processor = new SyncProcessor();
            processor.TemplateInfo = this.SyncTemplates;
            processor.SyncSettings = this.SyncSettings;
            // The factory prepares the processor before the connectors are initialised, here
            // without an owner form.
            CrmBackendFactory.Factory.ProcessorInit(processor);

            // Init connectors
            CrmBackendFactory.Factory.InitConnector(null, this.SyncSettings.CrmConnectionSettings, true); 

            // Processor status messages go to the dialog and the log box through SetStatus.
            processor._OnStatus += new SynchAdapter.StatusEvent(SetStatus);

            // Generate licence slots
            GlobalOptions.SharedInstance.InitLicenseManagerSlots();
            // Add my own location
            this.SyncSettings.InitLicenseLocations();
            // Licences are loaded only after the slots are generated and this settings' own
            // locations are added.
            VALRABEX.Common.License.GMLicenseManager.SharedInstance.LoadLicenses(false);

            // The button is enabled only when the selection is a SyncItemSetting, so the cast is
            // expected to succeed.
            SyncItemSetting item = GetSelectedTreeItem() as SyncItemSetting;

            // The rule's scope text becomes the argument of the localized group caption.
            string scope = item.GetScope();
             ProgressDialog.UpdateProgressDialogGroup(Loc.SF("$progressSynchronizingTemplate", scope));

             // Start Monitors
             processor.StartMonitors(item.UserSyncSettings);

             // Init Cache
             ProgressDialog.UpdateProgressDialogGroup("Caching...");
             // The cache is prepared before the rule registers its entries and loaded after, so
             // processing sees the loaded data.
             processor.CrmCache.CachePrepare();

             // Cache item
             processor.CacheItem(item);
             // Load Cache
             ProgressDialog.UpdateProgressDialogGroup("Loading Cache");
             processor.CrmCache.CacheLoad();


            // Process item
            processor.ProcessItem(item, null);

             // Check if any pending notifications are pending
             processor.CheckPulls();

             // Process Pending Adds
             processor.ProcessPendingQueue(-1, true);
             // Process Pending updates
             processor.ProcessPendingQueue(-1);

            // Finish connectors
             processor.Finish();

            // Refreshes the tree with the results and marks the settings modified.
            OnTreeChanged();

            // OnTreeChanged has already started and stopped a dialog of its own before this call.
            ProgressDialog.StopProgressDialog();
        }

        private void buttonResetModtime_Click(object sender, EventArgs e)
        {
            // Only rule nodes have a modification time. The button is enabled just for those.
            SyncItemSetting item = GetSelectedTreeItem() as SyncItemSetting;
            if (item != null)
            {
                // Reassigning SelectedObject makes the grid re-read the values.
                // SelectedObjectsChanged then expands all items again.
                item.ResetLastModificationTime();
                // Refresh
                this.propertyGridUserPair.SelectedObject = this.propertyGridUserPair.SelectedObject;
            }
        }

        private void propertyGridUserPair_SelectedObjectsChanged(object sender, EventArgs e)
        {
            // Runs whenever the grid's object changes, so every category is shown expanded.
            propertyGridUserPair.ExpandAllGridItems();
        }

        /// <summary>
        /// Rebuilds the tree from the current settings without reloading anything from disk.
        /// </summary>
        private void buttonRefresh_Click(object sender, EventArgs e)
        {
            this.OnTreeChanged();
        }

        private void buttonMakeCommon_Click(object sender, EventArgs e)
        {
            DoMakeCommon();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            Close();
        }

        private void menuStrip_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // Both the File and Tools dropdowns use this handler. The case labels must match the
            // designer Name strings. Unknown names are only logged at debug level.
            switch (e.ClickedItem.Name)
            {
                case "menuFileSaveToolStripMenuItem":
                    DoSave();
                    break;

                // Close raises FormClosing, so unsaved changes are asked about before the form
                // closes.
                case "menuFileExitToolStripMenuItem":
                    this.Close();
                    break;

                // The wizard works on the current settings object, then the tree is rebuilt.
                case "menuToolsWizardToolStripMenuItem":
                    DoShowWizard();
                    break;

                case "menuToolsSetLicenseToolStripMenuItem":
                    DoSetLicense();
                    break;

                case "menuToolsMakeCommonToolStripMenuItem":
                    DoMakeCommon();
                    break;

                default:
                    log.DebugFormat("Menu item not recognized: {0}", e.ClickedItem.Name);
                    break;
            }
        }

        /// <summary>
        /// Disposing the container releases the image list and the tooltip created with it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the controls and connects Load, FormClosing, the grid's two events, the tree's
        /// SelectionChanged, the template list and both menu dropdowns. Expanding and Expanded are
        /// connected later in the Load handler. The "$" texts set here are replaced by InitStrings.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Configurator));
            this.richTextBoxLog = new System.Windows.Forms.RichTextBox();
            this.propertyGridUserPair = new System.Windows.Forms.PropertyGrid();
            this.buttonAddUser = new System.Windows.Forms.Button();
            this.buttonRemoveUser = new System.Windows.Forms.Button();
            this.treeViewAdvUserPairs = new Aga.Controls.Tree.TreeViewAdv();
            this.treeColumn1 = new Aga.Controls.Tree.TreeColumn();
            this.treeColumn2 = new Aga.Controls.Tree.TreeColumn();
            this.nodeIcon = new Aga.Controls.Tree.NodeControls.NodeIcon();
            this.nodeTextBoxFirst = new Aga.Controls.Tree.NodeControls.NodeTextBox();
            this.nodeTextBoxSecond = new Aga.Controls.Tree.NodeControls.NodeTextBox();
            this.imageListTreeSmall = new System.Windows.Forms.ImageList(this.components);
            this.listViewTemplates = new System.Windows.Forms.ListView();
            this.columnHeaderName = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderDescription = new System.Windows.Forms.ColumnHeader();
            this.buttonAddSetting = new System.Windows.Forms.Button();
            this.buttonSave = new System.Windows.Forms.Button();
            this.buttonProcess = new System.Windows.Forms.Button();
            this.statusStrip = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.buttonRefresh = new System.Windows.Forms.Button();
            this.buttonMakeCommon = new System.Windows.Forms.Button();
            this.menuStrip = new System.Windows.Forms.MenuStrip();
            this.menuFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuFileSaveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.menuFileExitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuToolsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuToolsWizardToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuToolsSetLicenseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuToolsMakeCommonToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.buttonResetModtime = new System.Windows.Forms.Button();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.statusStrip.SuspendLayout();
            this.menuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // richTextBoxLog
            // 
            this.richTextBoxLog.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.richTextBoxLog.Location = new System.Drawing.Point(12, 466);
            this.richTextBoxLog.Name = "richTextBoxLog";
            this.richTextBoxLog.Size = new System.Drawing.Size(969, 80);
            this.richTextBoxLog.TabIndex = 13;
            this.richTextBoxLog.Text = "";
            // 
            // propertyGridUserPair
            // 
            this.propertyGridUserPair.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.propertyGridUserPair.Location = new System.Drawing.Point(661, 27);
            this.propertyGridUserPair.Name = "propertyGridUserPair";
            this.propertyGridUserPair.PropertySort = System.Windows.Forms.PropertySort.Alphabetical;
            this.propertyGridUserPair.Size = new System.Drawing.Size(320, 296);
            this.propertyGridUserPair.TabIndex = 23;
            this.propertyGridUserPair.ToolbarVisible = false;
            this.propertyGridUserPair.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.propertyGridUserPair_PropertyValueChanged);
            this.propertyGridUserPair.SelectedObjectsChanged += new System.EventHandler(this.propertyGridUserPair_SelectedObjectsChanged);
            // 
            // buttonAddUser
            // 
            this.buttonAddUser.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonAddUser.Enabled = false;
            this.buttonAddUser.Location = new System.Drawing.Point(630, 210);
            this.buttonAddUser.Name = "buttonAddUser";
            this.buttonAddUser.Size = new System.Drawing.Size(25, 23);
            this.buttonAddUser.TabIndex = 25;
            this.buttonAddUser.Text = "+";
            this.toolTip.SetToolTip(this.buttonAddUser, "Add");
            this.buttonAddUser.UseVisualStyleBackColor = true;
            this.buttonAddUser.Click += new System.EventHandler(this.buttonAddUser_Click);
            // 
            // buttonRemoveUser
            // 
            this.buttonRemoveUser.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonRemoveUser.Enabled = false;
            this.buttonRemoveUser.Location = new System.Drawing.Point(630, 239);
            this.buttonRemoveUser.Name = "buttonRemoveUser";
            this.buttonRemoveUser.Size = new System.Drawing.Size(25, 23);
            this.buttonRemoveUser.TabIndex = 26;
            this.buttonRemoveUser.Text = "-";
            this.toolTip.SetToolTip(this.buttonRemoveUser, "Remove");
            this.buttonRemoveUser.UseVisualStyleBackColor = true;
            this.buttonRemoveUser.Click += new System.EventHandler(this.buttonRemoveUser_Click);
            // 
            // treeViewAdvUserPairs
            // 
            this.treeViewAdvUserPairs.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.treeViewAdvUserPairs.BackColor = System.Drawing.SystemColors.Window;
            this.treeViewAdvUserPairs.Columns.Add(this.treeColumn1);
            this.treeViewAdvUserPairs.Columns.Add(this.treeColumn2);
            this.treeViewAdvUserPairs.DefaultToolTipProvider = null;
            this.treeViewAdvUserPairs.DragDropMarkColor = System.Drawing.Color.Black;
            this.treeViewAdvUserPairs.FullRowSelect = true;
            this.treeViewAdvUserPairs.LineColor = System.Drawing.SystemColors.ControlDark;
            this.treeViewAdvUserPairs.Location = new System.Drawing.Point(12, 27);
            this.treeViewAdvUserPairs.Model = null;
            this.treeViewAdvUserPairs.Name = "treeViewAdvUserPairs";
            this.treeViewAdvUserPairs.NodeControls.Add(this.nodeIcon);
            this.treeViewAdvUserPairs.NodeControls.Add(this.nodeTextBoxFirst);
            this.treeViewAdvUserPairs.NodeControls.Add(this.nodeTextBoxSecond);
            this.treeViewAdvUserPairs.SelectedNode = null;
            this.treeViewAdvUserPairs.ShiftFirstNode = true;
            this.treeViewAdvUserPairs.Size = new System.Drawing.Size(612, 423);
            this.treeViewAdvUserPairs.TabIndex = 27;
            this.treeViewAdvUserPairs.Text = "treeViewAdvUserPairs";
            this.treeViewAdvUserPairs.UseColumns = true;
            this.treeViewAdvUserPairs.SelectionChanged += new System.EventHandler(this.treeViewAdvUserPairs_SelectionChanged);
            // 
            // treeColumn1
            // 
            this.treeColumn1.Header = "#";
            this.treeColumn1.SortOrder = System.Windows.Forms.SortOrder.None;
            this.treeColumn1.TooltipText = null;
            this.treeColumn1.Width = 400;
            // 
            // treeColumn2
            // 
            this.treeColumn2.Header = "";
            this.treeColumn2.SortOrder = System.Windows.Forms.SortOrder.None;
            this.treeColumn2.TooltipText = null;
            this.treeColumn2.Width = 200;
            // 
            // nodeIcon
            // 
            this.nodeIcon.DataPropertyName = "Icon";
            this.nodeIcon.LeftMargin = 0;
            this.nodeIcon.ParentColumn = this.treeColumn1;
            this.nodeIcon.ScaleMode = Aga.Controls.Tree.ImageScaleMode.Clip;
            // 
            // nodeTextBoxFirst
            // 
            this.nodeTextBoxFirst.DataPropertyName = "First";
            this.nodeTextBoxFirst.IncrementalSearchEnabled = true;
            this.nodeTextBoxFirst.LeftMargin = 1;
            this.nodeTextBoxFirst.ParentColumn = this.treeColumn1;
            this.nodeTextBoxFirst.Trimming = System.Drawing.StringTrimming.EllipsisCharacter;
            // 
            // nodeTextBoxSecond
            // 
            this.nodeTextBoxSecond.DataPropertyName = "Second";
            this.nodeTextBoxSecond.IncrementalSearchEnabled = true;
            this.nodeTextBoxSecond.LeftMargin = 3;
            this.nodeTextBoxSecond.ParentColumn = this.treeColumn2;
            this.nodeTextBoxSecond.Trimming = System.Drawing.StringTrimming.EllipsisCharacter;
            // 
            // imageListTreeSmall
            // 
            this.imageListTreeSmall.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListTreeSmall.ImageStream")));
            this.imageListTreeSmall.TransparentColor = System.Drawing.Color.Transparent;
            this.imageListTreeSmall.Images.SetKeyName(0, "Sync16.png");
            this.imageListTreeSmall.Images.SetKeyName(1, "User16.png");
            this.imageListTreeSmall.Images.SetKeyName(2, "UserGray16.png");
            this.imageListTreeSmall.Images.SetKeyName(3, "Folder16.png");
            this.imageListTreeSmall.Images.SetKeyName(4, "FolderOpen16.png");
            this.imageListTreeSmall.Images.SetKeyName(5, "Check16.png");
            this.imageListTreeSmall.Images.SetKeyName(6, "Cancel16.png");
            this.imageListTreeSmall.Images.SetKeyName(7, "Contact16.png");
            this.imageListTreeSmall.Images.SetKeyName(8, "Calendar16.png");
            this.imageListTreeSmall.Images.SetKeyName(9, "Tasks16.png");
            this.imageListTreeSmall.Images.SetKeyName(10, "Appointment16.png");
            this.imageListTreeSmall.Images.SetKeyName(11, "Save16.png");
            this.imageListTreeSmall.Images.SetKeyName(12, "SaveGray16.png");
            this.imageListTreeSmall.Images.SetKeyName(13, "SyncFrom16.png");
            this.imageListTreeSmall.Images.SetKeyName(14, "SyncTo16.png");
            this.imageListTreeSmall.Images.SetKeyName(15, "Refresh16.png");
            this.imageListTreeSmall.Images.SetKeyName(16, "MakeCommon16.png");
            this.imageListTreeSmall.Images.SetKeyName(17, "SyncFromCommon16.png");
            this.imageListTreeSmall.Images.SetKeyName(18, "SyncTo16.png");
            this.imageListTreeSmall.Images.SetKeyName(19, "Playing16.png");
            this.imageListTreeSmall.Images.SetKeyName(20, "Waiting16.png");
            // 
            // listViewTemplates
            // 
            this.listViewTemplates.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.listViewTemplates.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderName,
            this.columnHeaderDescription});
            this.listViewTemplates.FullRowSelect = true;
            this.listViewTemplates.Location = new System.Drawing.Point(661, 329);
            this.listViewTemplates.Name = "listViewTemplates";
            this.listViewTemplates.Size = new System.Drawing.Size(320, 121);
            this.listViewTemplates.TabIndex = 28;
            this.listViewTemplates.UseCompatibleStateImageBehavior = false;
            this.listViewTemplates.View = System.Windows.Forms.View.Details;
            this.listViewTemplates.SelectedIndexChanged += new System.EventHandler(this.listViewTemplates_SelectedIndexChanged);
            // 
            // columnHeaderName
            // 
            this.columnHeaderName.Text = "$syncTemplateName";
            this.columnHeaderName.Width = 134;
            // 
            // columnHeaderDescription
            // 
            this.columnHeaderDescription.Text = "$syncTemplateDescription";
            this.columnHeaderDescription.Width = 229;
            // 
            // buttonAddSetting
            // 
            this.buttonAddSetting.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonAddSetting.Enabled = false;
            this.buttonAddSetting.Location = new System.Drawing.Point(631, 329);
            this.buttonAddSetting.Name = "buttonAddSetting";
            this.buttonAddSetting.Size = new System.Drawing.Size(25, 23);
            this.buttonAddSetting.TabIndex = 32;
            this.buttonAddSetting.Text = "<-";
            this.toolTip.SetToolTip(this.buttonAddSetting, "Add synchronization rule based on template");
            this.buttonAddSetting.UseVisualStyleBackColor = true;
            this.buttonAddSetting.Click += new System.EventHandler(this.buttonAddSetting_Click);
            // 
            // buttonSave
            // 
            this.buttonSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonSave.Enabled = false;
            this.buttonSave.ImageKey = "SaveGray16.png";
            this.buttonSave.ImageList = this.imageListTreeSmall;
            this.buttonSave.Location = new System.Drawing.Point(630, 27);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new System.Drawing.Size(25, 23);
            this.buttonSave.TabIndex = 33;
            this.toolTip.SetToolTip(this.buttonSave, "Save");
            this.buttonSave.UseVisualStyleBackColor = true;
            this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
            // 
            // buttonProcess
            // 
            this.buttonProcess.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonProcess.Enabled = false;
            this.buttonProcess.Location = new System.Drawing.Point(630, 138);
            this.buttonProcess.Name = "buttonProcess";
            this.buttonProcess.Size = new System.Drawing.Size(25, 23);
            this.buttonProcess.TabIndex = 34;
            this.buttonProcess.Text = "!";
            this.toolTip.SetToolTip(this.buttonProcess, "Execute this rule only");
            this.buttonProcess.UseVisualStyleBackColor = true;
            this.buttonProcess.Click += new System.EventHandler(this.buttonProcess_Click);
            // 
            // statusStrip
            // 
            this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel});
            this.statusStrip.Location = new System.Drawing.Point(0, 549);
            this.statusStrip.Name = "statusStrip";
            this.statusStrip.Size = new System.Drawing.Size(998, 22);
            this.statusStrip.TabIndex = 35;
            this.statusStrip.Text = "statusStrip1";
            // 
            // toolStripStatusLabel
            // 
            this.toolStripStatusLabel.Name = "toolStripStatusLabel";
            this.toolStripStatusLabel.Size = new System.Drawing.Size(0, 17);
            // 
            // buttonRefresh
            // 
            this.buttonRefresh.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonRefresh.ImageKey = "Refresh16.png";
            this.buttonRefresh.ImageList = this.imageListTreeSmall;
            this.buttonRefresh.Location = new System.Drawing.Point(631, 85);
            this.buttonRefresh.Name = "buttonRefresh";
            this.buttonRefresh.Size = new System.Drawing.Size(25, 23);
            this.buttonRefresh.TabIndex = 36;
            this.toolTip.SetToolTip(this.buttonRefresh, "Refresh");
            this.buttonRefresh.UseVisualStyleBackColor = true;
            this.buttonRefresh.Click += new System.EventHandler(this.buttonRefresh_Click);
            // 
            // buttonMakeCommon
            // 
            this.buttonMakeCommon.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonMakeCommon.Enabled = false;
            this.buttonMakeCommon.ImageKey = "MakeCommon16.png";
            this.buttonMakeCommon.ImageList = this.imageListTreeSmall;
            this.buttonMakeCommon.Location = new System.Drawing.Point(630, 56);
            this.buttonMakeCommon.Name = "buttonMakeCommon";
            this.buttonMakeCommon.Size = new System.Drawing.Size(25, 23);
            this.buttonMakeCommon.TabIndex = 37;
            this.toolTip.SetToolTip(this.buttonMakeCommon, "Make common scenario");
            this.buttonMakeCommon.UseVisualStyleBackColor = true;
            this.buttonMakeCommon.Click += new System.EventHandler(this.buttonMakeCommon_Click);
            // 
            // menuStrip
            // 
            this.menuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuFileToolStripMenuItem,
            this.menuToolsToolStripMenuItem});
            this.menuStrip.Location = new System.Drawing.Point(0, 0);
            this.menuStrip.Name = "menuStrip";
            this.menuStrip.Size = new System.Drawing.Size(998, 24);
            this.menuStrip.TabIndex = 38;
            this.menuStrip.Text = "menuStripMain";
            // 
            // menuFileToolStripMenuItem
            // 
            this.menuFileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuFileSaveToolStripMenuItem,
            this.toolStripSeparator1,
            this.menuFileExitToolStripMenuItem});
            this.menuFileToolStripMenuItem.Name = "menuFileToolStripMenuItem";
            this.menuFileToolStripMenuItem.Size = new System.Drawing.Size(74, 20);
            this.menuFileToolStripMenuItem.Text = "$menuFile";
            this.menuFileToolStripMenuItem.DropDownItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.menuStrip_ItemClicked);
            // 
            // menuFileSaveToolStripMenuItem
            // 
            this.menuFileSaveToolStripMenuItem.Name = "menuFileSaveToolStripMenuItem";
            this.menuFileSaveToolStripMenuItem.Size = new System.Drawing.Size(153, 22);
            this.menuFileSaveToolStripMenuItem.Text = "$menuFileSave";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(150, 6);
            // 
            // menuFileExitToolStripMenuItem
            // 
            this.menuFileExitToolStripMenuItem.Name = "menuFileExitToolStripMenuItem";
            this.menuFileExitToolStripMenuItem.Size = new System.Drawing.Size(153, 22);
            this.menuFileExitToolStripMenuItem.Text = "$menuFileExit";
            // 
            // menuToolsToolStripMenuItem
            // 
            this.menuToolsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuToolsWizardToolStripMenuItem,
            this.menuToolsSetLicenseToolStripMenuItem,
            this.menuToolsMakeCommonToolStripMenuItem});
            this.menuToolsToolStripMenuItem.Name = "menuToolsToolStripMenuItem";
            this.menuToolsToolStripMenuItem.Size = new System.Drawing.Size(85, 20);
            this.menuToolsToolStripMenuItem.Text = "$menuTools";
            this.menuToolsToolStripMenuItem.DropDownItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.menuStrip_ItemClicked);
            // 
            // menuToolsWizardToolStripMenuItem
            // 
            this.menuToolsWizardToolStripMenuItem.Name = "menuToolsWizardToolStripMenuItem";
            this.menuToolsWizardToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
            this.menuToolsWizardToolStripMenuItem.Text = "$menuToolsWizard";
            // 
            // menuToolsSetLicenseToolStripMenuItem
            // 
            this.menuToolsSetLicenseToolStripMenuItem.Name = "menuToolsSetLicenseToolStripMenuItem";
            this.menuToolsSetLicenseToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
            this.menuToolsSetLicenseToolStripMenuItem.Text = "$menuToolsSetLicense";
            // 
            // menuToolsMakeCommonToolStripMenuItem
            // 
            this.menuToolsMakeCommonToolStripMenuItem.Name = "menuToolsMakeCommonToolStripMenuItem";
            this.menuToolsMakeCommonToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
            this.menuToolsMakeCommonToolStripMenuItem.Text = "$menuToolsMakeCommon";
            // 
            // buttonResetModtime
            // 
            this.buttonResetModtime.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonResetModtime.Enabled = false;
            this.buttonResetModtime.Location = new System.Drawing.Point(630, 167);
            this.buttonResetModtime.Name = "buttonResetModtime";
            this.buttonResetModtime.Size = new System.Drawing.Size(25, 23);
            this.buttonResetModtime.TabIndex = 39;
            this.buttonResetModtime.Text = "X";
            this.toolTip.SetToolTip(this.buttonResetModtime, "Reset Last synchronization time for this rule (force full synchronization once)");
            this.buttonResetModtime.UseVisualStyleBackColor = true;
            this.buttonResetModtime.Click += new System.EventHandler(this.buttonResetModtime_Click);
            // 
            // Configurator
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(998, 571);
            this.Controls.Add(this.buttonResetModtime);
            this.Controls.Add(this.buttonMakeCommon);
            this.Controls.Add(this.buttonRefresh);
            this.Controls.Add(this.statusStrip);
            this.Controls.Add(this.menuStrip);
            this.Controls.Add(this.buttonProcess);
            this.Controls.Add(this.buttonSave);
            this.Controls.Add(this.buttonAddSetting);
            this.Controls.Add(this.listViewTemplates);
            this.Controls.Add(this.treeViewAdvUserPairs);
            this.Controls.Add(this.buttonRemoveUser);
            this.Controls.Add(this.buttonAddUser);
            this.Controls.Add(this.propertyGridUserPair);
            this.Controls.Add(this.richTextBoxLog);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip;
            this.Name = "ExchangeSynchronizerMain";
            this.Text = "Exchange Synchronizer";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ExchangeSynchronizerMain_FormClosing);
            this.Load += new System.EventHandler(this.ExchangeSettingsForm_Load);
            this.statusStrip.ResumeLayout(false);
            this.statusStrip.PerformLayout();
            this.menuStrip.ResumeLayout(false);
            this.menuStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
