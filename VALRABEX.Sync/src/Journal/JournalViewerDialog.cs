/*
 * Shows a journal in a dialog, together with the profile and rule it belongs to and the log text
 * behind the selected entries. The public constructor gets a status list, looks up the running
 * profile by id, takes sync settings from the rule and then from that profile, fills the info
 * labels, and hands the rule and journal path to the embedded viewer. When the viewer reports a
 * new selection, each record's time range is looked up in the agent log and written into the
 * detail box along with its From and To ids. When the viewer raises a runtime refresh, the status
 * list is read again and the profile label, notification links and iteration flag are rebuilt.
 * Clicking a notification link shows the notifications of that link's type, taken from the list
 * stored in its Tag.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using VALRABEX.Sync;
using VALRABEX.Sync.Settings;
using VALRABEX.Sync.Processor;
using VALRABEX.Common.Locale;

namespace VALRABEX.Sync.Journal
{
	/// <summary>
	/// Summary description for JournalViewerDialog.
	/// </summary>
	public class JournalViewerDialog : Form
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		/// <summary>
		/// The embedded journal control. SiS, JournalPath and Runtime only forward to it, so the
		/// dialog keeps no copy of those values.
		/// </summary>
		private JournalViewer viewer;
		private Button closeButton;
		private RichTextBox detailTextBox;
	    private Label profileInfoLabel;
	    private Label ruleInfoLabel;
	    private Panel eventsPanel;
	    private LinkLabel errorLinkLabel;
	    private LinkLabel warningLinkLabel;
	    private LinkLabel infoLinkLabel;
	    private ToolTip infoToolTip;
	    private ToolTip warningToolTip;
	    private ToolTip errorToolTip;
        /// <summary>
        /// Kept so that ShowDefaultMessage can write the message again each time a new selection
        /// clears the detail box.
        /// </summary>
        private string defaultMessageText;

        /// <summary>
	    /// The ESSS
	    /// </summary>
	    public ExchangeSugarSyncSettings ESSS { get; set; }

	    /// <summary>
	    /// Gets or sets the sis.
	    /// </summary>
	    /// <value>The sis.</value>
	    public SyncItemSetting SiS
	    {
	        // Reads and writes the viewer's rule setting directly, so a value assigned here is the
	        // one the viewer uses.
	        get { return viewer.SiS; }
	        set { viewer.SiS = value; }
	    }

	    /// <summary>
	    /// Gets or sets the journal path.
	    /// </summary>
	    /// <value>The journal path.</value>
	    public string JournalPath
	    {
	        get { return viewer.JournalPath; }
	        set { viewer.JournalPath = value; }
	    }

	    /// <summary>
	    /// Gets or sets the status list.
	    /// </summary>
	    /// <value>The status list.</value>
	    public ProcessMonitorAgentStatusList StatusList { get; set; }

		public string ProfileId { get; set; }

	    /// <summary>
	    /// Gets or sets a value indicating whether this <see cref="JournalViewerDialog"/> is runtime.
	    /// </summary>
	    /// <value><c>true</c> if runtime; otherwise, <c>false</c>.</value>
	    public bool Runtime
	    {
	        get { return viewer.Runtime; }
	        set { viewer.Runtime = value; }
	    }

	    /// <summary>
	    /// Gets or sets a value indicating whether this instance has complete iterations.
	    /// </summary>
	    /// <value>
	    /// 	<c>true</c> if this instance has complete iterations; otherwise, <c>false</c>.
	    /// </value>
	    public bool HasCompleteIterations
	    {
	        // Set only by UpdateProfileInfoLabel, and true only when the profile's iteration text
	        // parses to a number above zero. While it is true, ShowDefaultMessage writes nothing.
	        get; set;
	    }

        /// <summary>
        /// Gets or sets the default message.
        /// </summary>
        /// <value>The default message.</value>
        public string DefaultMessage
        {
            set
            {
                // The value is stored before the box is shown, so later selection changes can
                // write it again. Null or empty stores the value but shows nothing.
                defaultMessageText = value;
                if(!string.IsNullOrEmpty(defaultMessageText))
                {
                    MessageBox.Show(this, defaultMessageText, Loc.S("$appname"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    // Unlike the message box, this write is skipped when HasCompleteIterations is
                    // true.
                    ShowDefaultMessage();
                }
            }
        }

        /// <summary>
        /// Shows the default message.
        /// </summary>
        private void ShowDefaultMessage()
        {
            // Writes only when there is a message and no completed iteration. In that case it also
            // clears the box; otherwise the box is left as it is.
            if (!string.IsNullOrEmpty(defaultMessageText) && !HasCompleteIterations)
            {
                detailTextBox.Clear();
                detailTextBox.AppendText(defaultMessageText);
                // The box was just cleared, so SelectAll covers only the message, and only the
                // message is coloured and made bold.
                detailTextBox.SelectAll();
                detailTextBox.SelectionColor = Color.Brown;
                var fnt = new Font(Font, FontStyle.Bold);
                detailTextBox.SelectionFont = fnt;
                detailTextBox.AppendText(Environment.NewLine);
            }
        }

        /// <summary>
        /// Builds only the controls. None of the public constructor's steps run, so StatusList,
        /// ESSS, ProfileId and the labels stay at their designer defaults.
        /// </summary>
        private JournalViewerDialog()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="JournalViewerDialog"/> class.
		/// </summary>
		/// <param name="journalPath">The journal path.</param>
		/// <param name="sis">The sis.</param>
		/// <param name="statusList">The status list.</param>
		/// <param name="profileId">The profile id.</param>
		public JournalViewerDialog(string journalPath, SyncItemSetting sis, ProcessMonitorAgentStatusList statusList, string profileId)
		{
			InitializeComponent();
			Icon = Loc.I("App.ico");
			Loc.Localize(this, true);
			// Hides all three notification links first, so they stay hidden unless
			// UpdateProfileInfoLabel finds notifications of their type.
			HideNotificationInfo();
			// With no list given, a new one is created and filled once here. This keeps StatusList
			// non-null for viewer_RuntimeRefresh.
			if (statusList == null)
			{
				statusList = new ProcessMonitorAgentStatusList();
				statusList.UpdateStatus();
			}
			StatusList = statusList;
			ProfileId = profileId;
			ProcessMonitorAgentStatus pmas = null;
			if (!string.IsNullOrEmpty(profileId))
			{
			    // Without a profile id, pmas stays null and the profile label reports that no info
			    // is available.
			    pmas = StatusList.BySyncId(profileId);
			}
			SiS = sis;
			if (SiS != null)
			{
				// Settings from the rule come first; a running profile found below replaces them.
				ESSS = SiS.UserSyncSettings.ExchangeSugarSyncSettings;
				// The rule name and its scope text are joined with no separator.
				ruleInfoLabel.Text = SiS.Name + SiS.GetScope();
			}
			else
			{
                ruleInfoLabel.Text = "All Rules";
			}
			if (pmas != null)
				ESSS = pmas.GetSyncSettings();
			UpdateProfileInfoLabel(pmas);
			// Set last, after the rule and the labels, and passed straight to the viewer.
			JournalPath = journalPath;
		}

        /// <summary>
        /// Updates the profile info label.
        /// </summary>
        /// <param name="pmas">The PMAS.</param>
        private void UpdateProfileInfoLabel(ProcessMonitorAgentStatus pmas)
        {
            // Reset on every call, so a refresh that no longer finds the profile, or finds
            // iteration zero, clears the flag.
            HasCompleteIterations = false;
            if (pmas != null)
            {
                profileInfoLabel.Text = "Profile: " + pmas.SyncId + ", Current iteration: " + pmas.Iteration + ", Running since: " + pmas.RunningSince;
                int iter = -1;
                // For example, Iteration "3" sets the flag; "0", an empty string or non-numeric
                // text leave it false.
                if (int.TryParse(pmas.Iteration, out iter) && iter > 0)
                {
                    HasCompleteIterations = true;
                }
                // Each step of the chain is checked, because any of them can be null. When one is
                // missing, all links are hidden.
                if (pmas.ActualStatus != null && pmas.ActualStatus.AgentStatus != null && pmas.ActualStatus.AgentStatus.NotificationCache != null)
                {
                    List<Notification> notifications = pmas.ActualStatus.AgentStatus.NotificationCache;
                    int notifCount = NotificationService.GetNotificationCount(notifications,
                                                                              NotificationEntryType.Information);
                    if (notifCount > 0)
                    {
                        infoLinkLabel.Visible = true;
                        infoLinkLabel.Text = "Info: " + notifCount;
                        // Each visible link keeps the whole notification list in its Tag. The
                        // click handlers choose the entry type, not the list.
                        infoLinkLabel.Tag = notifications;
                        infoToolTip.SetToolTip(infoLinkLabel, NotificationService.GetNotificationTooltipText(notifications, NotificationEntryType.Information));
                    }

                    notifCount = NotificationService.GetNotificationCount(notifications, NotificationEntryType.Warning);
                    if (notifCount > 0)
                    {
                        warningLinkLabel.Visible = true;
                        warningLinkLabel.Text = "Warnings: " + notifCount;
                        warningLinkLabel.Tag = notifications;
                        warningToolTip.SetToolTip(warningLinkLabel, NotificationService.GetNotificationTooltipText(notifications, NotificationEntryType.Warning));
                    }

                    notifCount = NotificationService.GetNotificationCount(notifications, NotificationEntryType.Error);
                    if (notifCount > 0)
                    {
                        errorLinkLabel.Visible = true;
                        errorLinkLabel.Text = "Errors: " + notifCount;
                        errorLinkLabel.Tag = notifications;
                        errorToolTip.SetToolTip(errorLinkLabel, NotificationService.GetNotificationTooltipText(notifications, NotificationEntryType.Error));
                    }
                }
                else
                {
                    HideNotificationInfo();
                }
            }
            else
            {
                profileInfoLabel.Text = "Profile info is not available";
                // With no profile, the iteration flag also stays false, so the default message can
                // be shown.
                HideNotificationInfo();
            }
        }

        /// <summary>
        /// Hides the notification info.
        /// </summary>
        private void HideNotificationInfo()
        {
            infoLinkLabel.Visible = false;
            errorLinkLabel.Visible = false;
            warningLinkLabel.Visible = false; 
        }

        /// <summary>	
        /// Clean up any resources being used.
	    /// </summary>
	    protected override void Dispose( bool disposing )
		{
			// components holds the three tooltips, which were created with it in
			// InitializeComponent. Disposing it releases them.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(JournalViewerDialog));
			this.closeButton = new System.Windows.Forms.Button();
			this.detailTextBox = new System.Windows.Forms.RichTextBox();
			this.profileInfoLabel = new System.Windows.Forms.Label();
			this.ruleInfoLabel = new System.Windows.Forms.Label();
			this.eventsPanel = new System.Windows.Forms.Panel();
			this.infoLinkLabel = new System.Windows.Forms.LinkLabel();
			this.warningLinkLabel = new System.Windows.Forms.LinkLabel();
			this.errorLinkLabel = new System.Windows.Forms.LinkLabel();
			this.viewer = new VALRABEX.Sync.Journal.JournalViewer();
			this.infoToolTip = new System.Windows.Forms.ToolTip(this.components);
			this.warningToolTip = new System.Windows.Forms.ToolTip(this.components);
			this.errorToolTip = new System.Windows.Forms.ToolTip(this.components);
			this.eventsPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// closeButton
			// 
			this.closeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.closeButton.Location = new System.Drawing.Point(722, 470);
			this.closeButton.Name = "closeButton";
			this.closeButton.Size = new System.Drawing.Size(75, 23);
			this.closeButton.TabIndex = 1;
			this.closeButton.Text = "Close";
			this.closeButton.UseVisualStyleBackColor = true;
			this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
			// 
			// detailTextBox
			// 
			this.detailTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.detailTextBox.Location = new System.Drawing.Point(18, 471);
			this.detailTextBox.Name = "detailTextBox";
			this.detailTextBox.ReadOnly = true;
			this.detailTextBox.Size = new System.Drawing.Size(698, 118);
			this.detailTextBox.TabIndex = 2;
			this.detailTextBox.Text = "";
			// 
			// profileInfoLabel
			// 
			this.profileInfoLabel.AutoSize = true;
			this.profileInfoLabel.Location = new System.Drawing.Point(18, 9);
			this.profileInfoLabel.Name = "profileInfoLabel";
			this.profileInfoLabel.Size = new System.Drawing.Size(57, 13);
			this.profileInfoLabel.TabIndex = 3;
			this.profileInfoLabel.Text = "Profile Info";
			// 
			// ruleInfoLabel
			// 
			this.ruleInfoLabel.AutoSize = true;
			this.ruleInfoLabel.Location = new System.Drawing.Point(18, 31);
			this.ruleInfoLabel.Name = "ruleInfoLabel";
			this.ruleInfoLabel.Size = new System.Drawing.Size(50, 13);
			this.ruleInfoLabel.TabIndex = 3;
			this.ruleInfoLabel.Text = "Rule Info";
			// 
			// eventsPanel
			// 
			this.eventsPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.eventsPanel.Controls.Add(this.errorLinkLabel);
			this.eventsPanel.Controls.Add(this.warningLinkLabel);
			this.eventsPanel.Controls.Add(this.infoLinkLabel);
			this.eventsPanel.Location = new System.Drawing.Point(573, 5);
			this.eventsPanel.Name = "eventsPanel";
			this.eventsPanel.Size = new System.Drawing.Size(224, 28);
			this.eventsPanel.TabIndex = 4;
			// 
			// infoLinkLabel
			// 
			this.infoLinkLabel.AutoSize = true;
			this.infoLinkLabel.LinkColor = System.Drawing.Color.Blue;
			this.infoLinkLabel.Location = new System.Drawing.Point(16, 4);
			this.infoLinkLabel.Name = "infoLinkLabel";
			this.infoLinkLabel.Size = new System.Drawing.Size(37, 13);
			this.infoLinkLabel.TabIndex = 0;
			this.infoLinkLabel.TabStop = true;
			this.infoLinkLabel.Text = "Info: 0";
			this.infoLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.infoLinkLabel_LinkClicked);
			// 
			// warningLinkLabel
			// 
			this.warningLinkLabel.AutoSize = true;
			this.warningLinkLabel.LinkColor = System.Drawing.Color.Magenta;
			this.warningLinkLabel.Location = new System.Drawing.Point(81, 4);
			this.warningLinkLabel.Name = "warningLinkLabel";
			this.warningLinkLabel.Size = new System.Drawing.Size(64, 13);
			this.warningLinkLabel.TabIndex = 0;
			this.warningLinkLabel.TabStop = true;
			this.warningLinkLabel.Text = "Warnings: 0";
			this.warningLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.warningLinkLabel_LinkClicked);
			// 
			// errorLinkLabel
			// 
			this.errorLinkLabel.AutoSize = true;
			this.errorLinkLabel.LinkColor = System.Drawing.Color.Red;
			this.errorLinkLabel.Location = new System.Drawing.Point(167, 4);
			this.errorLinkLabel.Name = "errorLinkLabel";
			this.errorLinkLabel.Size = new System.Drawing.Size(46, 13);
			this.errorLinkLabel.TabIndex = 0;
			this.errorLinkLabel.TabStop = true;
			this.errorLinkLabel.Text = "Errors: 0";
			this.errorLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.errorLinkLabel_LinkClicked);
			// 
			// viewer
			// 
			this.viewer.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.viewer.JournalPath = null;
			this.viewer.Location = new System.Drawing.Point(7, 47);
			this.viewer.MinimumSize = new System.Drawing.Size(800, 415);
			this.viewer.Name = "viewer";
			this.viewer.Runtime = false;
			this.viewer.SiS = null;
			this.viewer.Size = new System.Drawing.Size(800, 415);
			this.viewer.TabIndex = 0;
			this.viewer.SelectionChanged += new VALRABEX.Sync.Journal.JournalViewer.SelectionChangedEvent(this.viewer_SelectionChanged);
			this.viewer.RuntimeRefresh += new VALRABEX.Sync.Journal.JournalViewer.RuntimeRefreshEvent(this.viewer_RuntimeRefresh);
			// 
			// JournalViewerDialog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(814, 602);
			this.Controls.Add(this.eventsPanel);
			this.Controls.Add(this.ruleInfoLabel);
			this.Controls.Add(this.profileInfoLabel);
			this.Controls.Add(this.detailTextBox);
			this.Controls.Add(this.closeButton);
			this.Controls.Add(this.viewer);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MinimumSize = new System.Drawing.Size(830, 640);
			this.Name = "JournalViewerDialog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Journal Viewer";
			this.eventsPanel.ResumeLayout(false);
			this.eventsPanel.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Handles the Click event of the closeButton control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void closeButton_Click(object sender, EventArgs e)
		{
			// The viewer is closed before the form itself closes.
			viewer.Close();
			Close();
		}

		/// <summary>
		/// Handles the SelectionChanged event of the viewer control.
		/// </summary>
		/// <param name="jl">The jl.</param>
		private void viewer_SelectionChanged(JournalViewerRecordList jl)
		{
			// Cleared before ShowDefaultMessage, so if that method writes nothing, the box starts
			// empty for the new selection.
			detailTextBox.Clear();
		    ShowDefaultMessage();
			// The log path is resolved from ESSS, which the constructor takes from the rule or the
			// running profile; without either, the log beside the journal is used.
			string logLocation = ESSS != null ? ESSS.ResolveDataItemPath("agent.log")
				: System.IO.Path.Combine(System.IO.Path.GetDirectoryName(JournalPath), "agent.log");
			// Each record's block is appended in list order. An empty selection leaves only the
			// default message, if any.
			foreach (JournalViewerRecord jvr in jl)
			{
				// Returns null when the record's duration is not positive. Otherwise it returns
				// the range from the record's timestamp to timestamp plus duration; for example,
				// 10:00:00 with the default 15 seconds searches 10:00:00 to 10:00:15.
				LogRangeGroup lrg = jvr.GetLogEntries(logLocation);
				if (lrg != null)
				{
					detailTextBox.AppendText(lrg.ToString());
					detailTextBox.AppendText(Environment.NewLine);
				}
				else
				{
					detailTextBox.AppendText("No log entries for journal entry.");
					detailTextBox.AppendText(Environment.NewLine);
				}
				detailTextBox.AppendText("From: ");
				detailTextBox.AppendText(jvr.FromId);
				detailTextBox.AppendText(Environment.NewLine);
				detailTextBox.AppendText("To: ");
				detailTextBox.AppendText(jvr.ToId);
				// The dump goes after a line break only when a range was found, so a record
				// without one ends right after its To id.
				if (lrg != null)
				{
					detailTextBox.AppendText(Environment.NewLine);
					detailTextBox.AppendText(lrg.Dump());
				}
			}
		}

		/// <summary>
		/// Handles the RuntimeRefresh event of the viewer control.
		/// </summary>
		private void viewer_RuntimeRefresh()
		{
			// StatusList is never null here, because the constructor replaces a null list with a
			// new one.
			StatusList.UpdateStatus();
			if (!string.IsNullOrEmpty(ProfileId))
			{
				ProcessMonitorAgentStatus pmas = StatusList.BySyncId(ProfileId);
				// Rebuilds the profile label, the iteration flag and the notification links from
				// the newly read status.
				UpdateProfileInfoLabel(pmas);
			}
		}

	    private void infoLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
	    {
	        // The Tag holds the list stored by UpdateProfileInfoLabel. The text shown is the same
	        // information-only text used for the tooltip.
	        NotificationService.DisplayNotifications(
	            NotificationService.GetNotificationTooltipText(
	            (sender as LinkLabel).Tag as List<Notification>, NotificationEntryType.Information));
	    }

	    private void warningLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
	    {
            // Same as the info handler, but only warning entries are shown.
            NotificationService.DisplayNotifications(
                NotificationService.GetNotificationTooltipText(
                (sender as LinkLabel).Tag as List<Notification>, NotificationEntryType.Warning));
	    }

	    private void errorLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
	    {
            // Same as the info handler, but only error entries are shown.
            NotificationService.DisplayNotifications(
                NotificationService.GetNotificationTooltipText(
                (sender as LinkLabel).Tag as List<Notification>, NotificationEntryType.Error));
	    }
	}
}
