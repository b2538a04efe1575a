/*
 * Drives two forms through their controls, the way a user would. The Configurator is opened on a
 * saved default profile, edited by clicking its buttons, and checked by loading the profile back
 * from disk. The journal viewer dialog is opened on a journal file written just before it, and its
 * grid is read. The field reads the shared global options when each test instance is built, after
 * the SyncService class fixture exists, and the settings and journal files go under those options'
 * data root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Aga.Controls.Tree;
using VALRABEX.Sync;
using VALRABEX.Sync.Journal;
using VALRABEX.Sync.Processor;
using VALRABEX.Sync.Settings;
using VALRABEX.Sync.SettingsTree;
using Xunit;

/// <summary>
/// The Configurator window and the journal viewer dialog, shown as the programs show them (these
/// need a display: .ci/run runs the tests under xvfb-run).
/// </summary>
[Collection("Product")]
public class ConfiguratorTests : IClassFixture<SyncService>
{
    /// <summary>
    /// Read when each test instance is built. xunit creates the class fixture first, so this is
    /// whatever shared instance is in place at that point.
    /// </summary>
    private readonly GlobalOptions go = GlobalOptions.SharedInstance;

    /// <summary>
    /// Walks the control tree depth first, yielding each control before its children, so controls
    /// nested inside panels, such as the dialog's grid, are found.
    /// </summary>
    private static IEnumerable<Control> AllControls(Control parent)
    {
        foreach (Control c in parent.Controls)
        {
            yield return c;
            foreach (Control child in AllControls(c)) yield return child;
        }
    }

    /// <summary>
    /// Searches the whole control tree for the name and clicks the first match. It throws if
    /// nothing has that name, and the cast fails if the match is not a Button.
    /// </summary>
    private static void Click(Form form, string buttonName)
    {
        ((Button)form.Controls.Find(buttonName, true)[0]).PerformClick();
    }

    [Fact]
    public void ConfiguratorLoadsTheDefaultProfileIntoItsTreeAndSaveWritesItBack()
    {
        // The profile the Configurator opens without asking: DefaultSync.
        ExchangeSugarSyncSettings ess = ExchangeSugarSyncSettings.CreateNew(go);
        // The test only saves and reloads the profile, so this URL is never connected to.
        ess.ExchangeConnectionSettings.Url = "file:///nowhere";
        UserSyncSettings uss = new UserSyncSettings { ExchangeUserId = "alice@example.test", SugarUserId = "alice", ExchangeSugarSyncSettings = ess };
        ess.UserSyncSettings.Add(uss);
        // The folder path list starts empty and is filled from the path string on the next line.
        SyncItemSetting rule = new SyncItemSetting { TemplateId = "ContactsS2E", Name = "Contacts from CRM", ExchangeFolder = new ExchangeFolder { Path = new StringList() } };
        rule.ExchangeFolder.Path.FromPath("Contacts");
        uss.AddSyncItem(rule);
        // Saved under the name the Configurator opens when it starts.
        ess.Save("DefaultSync");

        using (Configurator form = new Configurator())
        {
            form.Show();
            // The first child of the tree's root is the profile's node. Its children are the user
            // pairs, each tagged with a model node whose TreeItem is the settings object.
            TreeNodeAdv root = form.treeViewAdvUserPairs.Root.Children[0];
            Assert.Contains(root.Children, n => ((n.Tag as SettingsTreeModelNode).TreeItem as UserSyncSettings)?.ExchangeUserId == "alice@example.test");

            // A new user pair under the profile's node, then Save.
            form.treeViewAdvUserPairs.SelectedNode = root;
            Click(form, "buttonAddUser");
            Click(form, "buttonSave");
            form.Close();
        }

        // Worked result: the original pair stays first with its single rule, and the pair added
        // through the button makes the count two.
        ExchangeSugarSyncSettings saved = ExchangeSugarSyncSettings.Load("DefaultSync");
        Assert.Equal(2, saved.UserSyncSettings.Count);
        Assert.Equal("alice@example.test", saved.UserSyncSettings[0].ExchangeUserId);
        Assert.Equal("Contacts from CRM", saved.UserSyncSettings[0].SyncItemSettings.Single().Name);
    }

    [Fact]
    public void JournalViewerDialogListsTheRowsOfAJournalFile()
    {
        // A unique file name under the data root, so the dialog never reads another test's
        // journal.
        string path = Path.Combine(go.DataRoot, Guid.NewGuid().ToString("N") + ".txt");
        Directory.CreateDirectory(go.DataRoot);
        JournalFile journal = new JournalFile(path, go);
        journal.AttachWrite();
        journal.WriteJournal("alice:sally:[Contacts]:/Contacts", JournalActions.New, DateTime.Now, TimeSpan.FromSeconds(1), "Ann Lee", ExchangeSyncDirection.S2E, "Contacts", "Contacts", "crm-1", "ews-1");
        journal.WriteJournal("alice:sally:[Contacts]:/Contacts", JournalActions.Merge, DateTime.Now, TimeSpan.FromSeconds(1), "Bob Ray", ExchangeSyncDirection.E2S, "Contacts", "Contacts", "crm-2", "ews-2");
        journal.CloseJournal();

        using (JournalViewerDialog dialog = new JournalViewerDialog(path, null, new ProcessMonitorAgentStatusList(), null))
        {
            dialog.Show();
            DataGridView grid = AllControls(dialog).OfType<DataGridView>().Single();
            // The grid's first column shows each row's description, the fifth WriteJournal
            // argument, in the order the rows were written.
            Assert.Equal(new object[] { "Ann Lee", "Bob Ray" }, grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[0].Value));
            dialog.Close();
        }
    }
}
