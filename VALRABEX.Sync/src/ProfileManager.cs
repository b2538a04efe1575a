/*
 * A modal picker whose constructor fills a details list from
 * GlobalOptions.SharedInstance.GetSyncItems and tags each row with its SyncFileInfo. After the
 * dialog closes with OK, DoPickItem reads that tag back and loads the profile from its Path. OK is
 * enabled only while exactly one row is selected, and activating a row closes the dialog with OK
 * without using the button.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using VALRABEX.Common.Locale;
using VALRABEX.Sync.Settings;

namespace VALRABEX.Sync
{
    /// <summary>
    /// Lists the profiles found in the data root (GlobalOptions.GetSyncItems) and opens the one
    /// picked.
    /// </summary>
    public class ProfileManager : Form
    {
        private readonly ListView listViewProfiles;
        private readonly Button buttonOk;

        /// <summary>
        /// Shows the list; returns the picked profile loaded and initialised, or null on Cancel or
        /// when the picked file cannot be loaded.
        /// </summary>
        public static ExchangeSugarSyncSettings DoPickItem(IWin32Window owner)
        {
            // ShowDialog hides a modal form rather than disposing it, so the selection can still
            // be read after it returns; the using block disposes the form afterwards.
            using (ProfileManager dialog = new ProfileManager())
            {
                // Both tests must pass. Any other close, including OK with no single selection,
                // returns null without a message.
                if (dialog.ShowDialog(owner) != DialogResult.OK || dialog.listViewProfiles.SelectedItems.Count != 1)
                    return null;
                // The cast holds because the constructor stores a SyncFileInfo in every row's Tag.
                SyncFileInfo sfi = (SyncFileInfo)dialog.listViewProfiles.SelectedItems[0].Tag;
                ExchangeSugarSyncSettings settings = ExchangeSugarSyncSettings.Load(sfi.Path);
                // The message is only shown; the null is still returned, so the caller must handle
                // it.
                if (settings == null)
                    MessageBox.Show(owner, "The profile '" + sfi.Id + "' could not be loaded.", Loc.S("$appname"));
                return settings;
            }
        }

        private ProfileManager()
        {
            Text = Loc.S("$appnameconfig") + " - Profiles";
            Icon = Loc.I("App.ico");
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            ClientSize = new Size(460, 300);
            MinimumSize = new Size(300, 200);

            listViewProfiles = new ListView
            {
                Location = new Point(12, 12),
                Size = new Size(436, 241),
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                View = View.Details,
                FullRowSelect = true,
                MultiSelect = false,
                HideSelection = false
            };
            // The widths 150 + 280 = 430 fit inside the 436-pixel list.
            listViewProfiles.Columns.Add("Profile", 150);
            listViewProfiles.Columns.Add(Loc.S("$syncTemplateDescription"), 280);
            foreach (SyncFileInfo sfi in GlobalOptions.SharedInstance.GetSyncItems())
            {
                // A null Comment becomes "", so every row has a second-column cell.
                ListViewItem lvi = new ListViewItem(new string[] { sfi.Id, sfi.Comment ?? "" });
                lvi.Tag = sfi;
                listViewProfiles.Items.Add(lvi);
            }

            // Starts disabled because nothing is selected yet; the SelectedIndexChanged handler
            // below turns it on.
            buttonOk = new Button
            {
                Text = Loc.S("$buttonOk"),
                Location = new Point(292, 265),
                Size = new Size(75, 23),
                Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
                DialogResult = DialogResult.OK,
                Enabled = false
            };
            Button buttonCancel = new Button
            {
                Text = Loc.S("$buttonCancel"),
                Location = new Point(373, 265),
                Size = new Size(75, 23),
                Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
                DialogResult = DialogResult.Cancel
            };
            listViewProfiles.SelectedIndexChanged += delegate { buttonOk.Enabled = listViewProfiles.SelectedItems.Count == 1; };
            // Setting DialogResult on a modal form closes it, so activating a row acts like
            // pressing OK.
            listViewProfiles.ItemActivate += delegate { DialogResult = DialogResult.OK; };
            // Enter and Escape go to these buttons, whose DialogResult values close the dialog.
            AcceptButton = buttonOk;
            CancelButton = buttonCancel;
            Controls.AddRange(new Control[] { listViewProfiles, buttonOk, buttonCancel });
        }
    }
}
