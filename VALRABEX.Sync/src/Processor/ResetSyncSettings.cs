/*
 * Dialog that sets a new sync begin time for one sync item and writes it as the last-update mark
 * in the history of each checked user. The caller sets SIS, and optionally ReadOnly, before
 * showing the form. Load fills the pickers from SIS and lists users via RefreshUserList. The Set
 * button saves the settings, resets the checked users, then relists them.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using VALRABEX.Common.Locale;
using VALRABEX.Sync.Settings;


namespace VALRABEX.Sync.Processor
{
    public partial class ResetSyncSettings : Form
    {

        /// <summary>
        /// The sync item being edited; Load does nothing when it is null, and buttonOk_Click uses
        /// it without a check.
        /// </summary>
        public SyncItemSetting SIS;
        /// <summary>
        /// Only disables the Set button on Load; the list and pickers stay editable.
        /// </summary>
        public bool ReadOnly = false;

        public ResetSyncSettings()
        {
            InitializeComponent();
            Icon = Loc.I("App.ico");
            Loc.Localize(this, true);
            // The column headers hold resource keys from the designer and are translated here.
            columnHeaderUserId.Text = Loc.S(columnHeaderUserId.Text);
            columnHeaderLastSyncTime.Text = Loc.S(columnHeaderLastSyncTime.Text);
        }

        private void ResetSyncSettings_Load(object sender, EventArgs e)
        {
            if (this.SIS == null) return;
            if (this.ReadOnly) buttonSet.Enabled = false;
            this.Text = Loc.SF("$resetSyncSettings", SIS.Name);
            // The date picker gets midnight of the begin day and the time picker the full value;
            // buttonOk_Click joins their parts again.
            dateTimePickerDate.Value = SIS.SyncBeginTime.Date;
            dateTimePickerTime.Value = SIS.SyncBeginTime;
            RefreshUserList();
        }

        private void buttonOk_Click(object sender, EventArgs e)
        {
            // Only the hour, minute and second of the time picker count, so a date part plus
            // 14:30:00 gives that day at 14:30.
            TimeSpan ts = new TimeSpan(dateTimePickerTime.Value.Hour, dateTimePickerTime.Value.Minute, dateTimePickerTime.Value.Second);
            SIS.SyncBeginTime = this.dateTimePickerDate.Value.Add(ts);
            // The new begin time is saved before any user is touched, so it persists even if a
            // user reset does not happen. When it cannot be saved, no user is reset.
            try
            {
                SIS.UserSyncSettings.ExchangeSugarSyncSettings.Save(SIS.UserSyncSettings.ExchangeSugarSyncSettings.Path);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Loc.S("$appname"));
                return;
            }

            foreach (ListViewItem lvi in listViewUsers.Items)
            {
                if (!lvi.Checked) continue;
                UserSyncSettings uss = lvi.Tag as UserSyncSettings;

                // Reset last update
                SQLiteHistoryAdapter ha = PerUserHistoryAdapter.InitHistoryAdapter(uss);
                if (ha != null)
                {
                    DateTime dt = DateTime.MinValue;
                    dt = SIS.SyncBeginTime;
                    // Marks the time as local without shifting its clock value.
                    dt = DateTime.SpecifyKind(dt, DateTimeKind.Local);
                    // Each user's own matching sync item supplies the history key, so it is looked
                    // up per user.
                    string eventIdentifier = uss.FindSyncItemSetting(SIS.GetFollowScope()).MakeSynchFullName();
                    ha.SetLastUpdate(dt, eventIdentifier);
                    ha.Finish();
                }
            }

            this.RefreshUserList();
        }

        private void checkBoxToggleSelection_CheckedChanged(object sender, EventArgs e)
        {
            foreach (ListViewItem lvi in listViewUsers.Items)
            {
                lvi.Checked = checkBoxToggleSelection.Checked;
            }
        }

        private void RefreshUserList()
        {
            this.checkBoxToggleSelection.Checked = false;
            listViewUsers.Items.Clear();
            foreach (UserSyncSettings uss in this.SIS.UserSyncSettings.ExchangeSugarSyncSettings.UserSyncSettings)
            {
                SQLiteHistoryAdapter ha = PerUserHistoryAdapter.InitHistoryAdapter(uss);
                SyncItemSetting item = uss.FindSyncItemSetting(SIS.GetFollowScope());
                string eventIdentifier = item.MakeSynchFullName();
                // Without a history adapter the user's item begin time is shown; both paths hold
                // UTC and are shown in local time below.
                DateTime lastSynched = ha != null ? ha.GetLastUpdate(eventIdentifier, item.SyncBeginTime.ToUniversalTime()) : item.SyncBeginTime.ToUniversalTime();
                ListViewItem lvi = new ListViewItem(new string[] { uss.SugarUserId, lastSynched.ToLocalTime().ToShortDateString() + " " + lastSynched.ToLocalTime().ToShortTimeString() });
                // buttonOk_Click reads the user settings back from Tag.
                lvi.Tag = uss;
                listViewUsers.Items.Add(lvi);
                lvi.Checked = false;
            }
        }
    }
}
