using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using VALRABEX.Common.Locale;

namespace VALRABEX.Sync.Settings
{
    /// <summary>
    /// Check list of the common scenarios the profile can use (ResolveAllCommonScenarios); OK
    /// writes the checked ids into SyncSettings.CommonSettingsId. The caller rebuilds the
    /// profile's scenario list from that id list.
    /// </summary>
    public class ScenarioPicker : Form
    {
        private readonly CheckedListBox listScenarios;

        public ExchangeSugarSyncSettings SyncSettings { get; set; }

        public ScenarioPicker()
        {
            Text = Loc.S("$attrSyncSettings");
            Icon = Loc.I("App.ico");
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            ClientSize = new Size(420, 300);
            MinimumSize = new Size(300, 200);

            listScenarios = new CheckedListBox
            {
                Location = new Point(12, 12),
                Size = new Size(396, 241),
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                CheckOnClick = true,
                IntegralHeight = false
            };
            Button buttonOk = new Button
            {
                Text = Loc.S("$buttonOk"),
                Location = new Point(252, 265),
                Size = new Size(75, 23),
                Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
                DialogResult = DialogResult.OK
            };
            Button buttonCancel = new Button
            {
                Text = Loc.S("$buttonCancel"),
                Location = new Point(333, 265),
                Size = new Size(75, 23),
                Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
                DialogResult = DialogResult.Cancel
            };
            buttonOk.Click += delegate { Apply(); };
            AcceptButton = buttonOk;
            CancelButton = buttonCancel;
            Controls.AddRange(new Control[] { listScenarios, buttonOk, buttonCancel });
            Load += delegate { Fill(); };
        }

        private List<string> SelectedIds()
        {
            return (SyncSettings.CommonSettingsId ?? "").Split(',').Where(id => id != "").ToList();
        }

        private void Fill()
        {
            List<string> selected = SelectedIds();
            // The same id can come from several folders; the profile uses the first one found.
            HashSet<string> seen = new HashSet<string>();
            foreach (SyncFileInfo sfi in SyncSettings.ResolveAllCommonScenarios().OrderBy(s => s.Id))
            {
                if (!seen.Add(sfi.Id)) continue;
                listScenarios.Items.Add(new Entry(sfi), selected.Contains(sfi.Id));
            }
        }

        /// <summary>
        /// Kept ids stay in their order and newly checked ones follow; ids that are not in the list
        /// (missing scenarios) are kept as they are.
        /// </summary>
        private void Apply()
        {
            List<string> listed = listScenarios.Items.Cast<Entry>().Select(e => e.Info.Id).ToList();
            List<string> checkedIds = listScenarios.CheckedItems.Cast<Entry>().Select(e => e.Info.Id).ToList();
            List<string> ids = SelectedIds().Where(id => !listed.Contains(id) || checkedIds.Contains(id)).ToList();
            ids.AddRange(checkedIds.Where(id => !ids.Contains(id)));
            SyncSettings.CommonSettingsId = string.Join(",", ids);
        }

        private class Entry
        {
            public readonly SyncFileInfo Info;

            public Entry(SyncFileInfo info)
            {
                Info = info;
            }

            public override string ToString()
            {
                return string.IsNullOrEmpty(Info.Comment) ? Info.Id : Info.Id + " - " + Info.Comment;
            }
        }
    }
}
