/*
 * A three-page modal wizard that edits a profile's settings in place. The first two pages are
 * PropertyGrids bound to an object from GetExchangeConnectionSettingsForDisplay and to the CRM
 * connection settings, each with a button that runs the factory's connection test. The third page
 * shows the common settings id and opens ScenarioPicker on the same settings. On Finish,
 * DoShowWizard saves to settings.Path; any other result calls Revert. The pages array, the page
 * index and the title keys in ShowPage must stay in the same order.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using VALRABEX.Common.Locale;
using VALRABEX.Sync.Settings;

namespace VALRABEX.Sync
{
    /// <summary>
    /// Steps through the profile's setup: Exchange connection, CRM connection (each with a
    /// connection test) and the common sync settings. Finish saves the profile to its file;
    /// Cancel puts back the values saved in that file.
    /// </summary>
    public class ProfileWizard : Form
    {
        /// <summary>
        /// The caller's object itself, not a copy; the grids and the picker change it directly.
        /// </summary>
        private readonly ExchangeSugarSyncSettings settings;
        private readonly Panel[] pages;
        private readonly Label titleLabel;
        private readonly Button buttonBack;
        private readonly Button buttonNext;
        private readonly Label scenariosLabel;
        /// <summary>
        /// Index of the visible page, 0 to pages.Length - 1, set only by ShowPage.
        /// </summary>
        private int page;

        public static void DoShowWizard(IWin32Window owner, ExchangeSugarSyncSettings settings)
        {
            using (ProfileWizard wizard = new ProfileWizard(settings))
            {
                // Only Finish sets OK; Cancel and closing the window give other results, and every
                // one of those goes to Revert.
                if (wizard.ShowDialog(owner) == DialogResult.OK)
                    settings.Save(settings.Path);
                else
                    wizard.Revert();
            }
        }

        private ProfileWizard(ExchangeSugarSyncSettings settings)
        {
            this.settings = settings;
            // Removes the menu mnemonic ampersand from the menu caption.
            Text = Loc.S("$appnameconfig") + " - " + Loc.S("$menuToolsWizard").Replace("&", "");
            Icon = Loc.I("App.ico");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            ClientSize = new Size(480, 400);

            titleLabel = new Label { Location = new Point(12, 12), Size = new Size(456, 20), Font = new Font(Font, FontStyle.Bold) };

            // The order must match the title keys in ShowPage; a page added here without a key
            // there makes the key lookup throw.
            pages = new Panel[]
            {
                ConnectionPage(CrmBackendFactory.Factory.GetExchangeConnectionSettingsForDisplay(settings), TestExchange),
                ConnectionPage(settings.CrmConnectionSettings, TestCrm),
                new Panel()
            };
            scenariosLabel = new Label { Location = new Point(0, 0), Size = new Size(456, 60) };
            Button buttonScenarios = new Button { Text = Loc.S("$attrSyncSettings") + "...", Location = new Point(0, 70), Size = new Size(150, 23) };
            // The picker works on the same settings object, so the label is rebuilt after it
            // closes to show any new CommonSettingsId.
            buttonScenarios.Click += delegate
            {
                using (ScenarioPicker picker = new ScenarioPicker { SyncSettings = settings })
                    picker.ShowDialog(this);
                ShowScenarios();
            };
            pages[2].Controls.AddRange(new Control[] { scenariosLabel, buttonScenarios });
            // All panels share one rectangle; ShowPage keeps only one visible.
            foreach (Panel p in pages)
            {
                p.Location = new Point(12, 40);
                p.Size = new Size(456, 310);
                Controls.Add(p);
            }

            buttonBack = new Button { Text = "< Back", Location = new Point(231, 365), Size = new Size(75, 23) };
            buttonNext = new Button { Text = "Next >", Location = new Point(312, 365), Size = new Size(75, 23) };
            Button buttonCancel = new Button { Text = Loc.S("$buttonCancel"), Location = new Point(393, 365), Size = new Size(75, 23), DialogResult = DialogResult.Cancel };
            // ShowPage disables Back on page 0, so index -1 is never reached.
            buttonBack.Click += delegate { ShowPage(page - 1); };
            buttonNext.Click += delegate
            {
                // On the last page the button reads Finish, and setting DialogResult closes the
                // modal dialog with OK.
                if (page == pages.Length - 1)
                    DialogResult = DialogResult.OK;
                else
                    ShowPage(page + 1);
            };
            CancelButton = buttonCancel;
            Controls.AddRange(new Control[] { titleLabel, buttonBack, buttonNext, buttonCancel });
            // Fills the third page's text before the first page is shown.
            ShowScenarios();
            ShowPage(0);
        }

        private Panel ConnectionPage(object connectionSettings, EventHandler test)
        {
            Panel p = new Panel();
            PropertyGrid grid = new PropertyGrid
            {
                Location = new Point(0, 0),
                Size = new Size(456, 275),
                ToolbarVisible = false,
                PropertySort = PropertySort.Categorized,
                SelectedObject = connectionSettings
            };
            Button buttonTest = new Button { Text = "Test connection", Location = new Point(0, 285), Size = new Size(120, 23) };
            buttonTest.Click += test;
            p.Controls.AddRange(new Control[] { grid, buttonTest });
            return p;
        }

        private void ShowPage(int index)
        {
            page = index;
            for (int i = 0; i < pages.Length; i++)
                pages[i].Visible = i == index;
            // For example, index 1 gives "2/3: " followed by the CRM connection title.
            titleLabel.Text = string.Format("{0}/{1}: {2}", index + 1, pages.Length,
                Loc.S(new[] { "$attrExchangeConnectionSettings", "$attrCRMConnectionSettings", "$attrSyncSettings" }[index]));
            buttonBack.Enabled = index > 0;
            buttonNext.Text = index == pages.Length - 1 ? "Finish" : "Next >";
        }

        private void ShowScenarios()
        {
            // A null or empty id is shown as "(none)".
            scenariosLabel.Text = Loc.S("$attrSyncSettingsDescription") + Environment.NewLine + Environment.NewLine +
                (string.IsNullOrEmpty(settings.CommonSettingsId) ? "(none)" : settings.CommonSettingsId);
        }

        private void TestExchange(object sender, EventArgs e)
        {
            string error;
            bool ok;
            // The wait cursor shows while the test call blocks the UI thread.
            Cursor.Current = Cursors.WaitCursor;
            // Exceptions become a failed result, shown with their message.
            try
            {
                // Gets the whole profile, while the CRM test below gets only its connection
                // settings.
                ok = CrmBackendFactory.Factory.TestExchangeConnection(settings, out error);
            }
            catch (Exception ex)
            {
                ok = false;
                error = ex.Message;
            }
            ShowTestResult(ok, error);
        }

        private void TestCrm(object sender, EventArgs e)
        {
            string error;
            Cursor.Current = Cursors.WaitCursor;
            bool ok = CrmBackendFactory.Factory.TestConnection(settings.CrmConnectionSettings, out error);
            ShowTestResult(ok, error);
        }

        private void ShowTestResult(bool ok, string error)
        {
            MessageBox.Show(this, ok ? "Connection succeeded." : "Connection failed: " + error, Loc.S("$appname"),
                MessageBoxButtons.OK, ok ? MessageBoxIcon.Information : MessageBoxIcon.Error);
        }

        /// <summary>
        /// The pages edit the profile in place, so Cancel reloads the edited values from the
        /// profile's file; a profile never saved keeps the edits.
        /// </summary>
        private void Revert()
        {
            if (string.IsNullOrEmpty(settings.Path) || !File.Exists(settings.Path))
                return;
            // If the file cannot be loaded, null is returned and the edits stay.
            ExchangeSugarSyncSettings saved = ExchangeSugarSyncSettings.Load(settings.Path, false);
            if (saved == null)
                return;
            // Whole objects are swapped in rather than copied field by field, so anything still
            // holding the old connection settings objects keeps the edited values.
            settings.ExchangeConnectionSettings = saved.ExchangeConnectionSettings;
            settings.CrmConnectionSettings = saved.CrmConnectionSettings;
            settings.CommonSettingsId = saved.CommonSettingsId;
        }
    }
}
