using System;
using System.Drawing;
using System.Windows.Forms;

using VALRABEX.Common.Locale;

namespace VALRABEX.Sync
{
    /// <summary>
    /// One modeless progress window for work that runs on the UI thread: a group line, a detail
    /// line, a moving bar and Cancel. Each update pumps the message queue, so the window repaints
    /// and a Cancel click is seen by the next IsCancelled check. Calls made while no window is
    /// open do nothing.
    /// </summary>
    public class ProgressDialog : Form
    {
        private static ProgressDialog current;
        private static bool cancelled;

        private readonly Label groupLabel;
        private readonly Label textLabel;
        private readonly Button cancelButton;
        private Form disabledOwner;

        /// <summary>
        /// True after Cancel was pressed in the open window; cleared by Start and Stop.
        /// </summary>
        public static bool IsCancelled
        {
            get { return cancelled; }
        }

        /// <summary>
        /// Opens the window over owner, or retitles the one already open (a nested start).
        /// </summary>
        public static void StartProgressDialog(IWin32Window owner, string title, string text)
        {
            if (current == null)
            {
                cancelled = false;
                current = new ProgressDialog();
                // The owner is disabled while the window is open, so the pumped messages cannot
                // start other work in it.
                Form ownerForm = owner as Form;
                if (ownerForm != null && ownerForm.Visible)
                {
                    current.StartPosition = FormStartPosition.CenterParent;
                    current.disabledOwner = ownerForm;
                    ownerForm.Enabled = false;
                }
                current.Show(owner);
            }
            current.Text = title;
            current.groupLabel.Text = text;
            current.textLabel.Text = "";
            Pump();
        }

        /// <summary>
        /// Sets the group line and clears the detail line.
        /// </summary>
        public static void UpdateProgressDialogGroup(string text)
        {
            if (current == null) return;
            current.groupLabel.Text = text;
            current.textLabel.Text = "";
            Pump();
        }

        /// <summary>
        /// Sets the detail line.
        /// </summary>
        public static void UpdateProgressDialog(string text)
        {
            if (current == null) return;
            current.textLabel.Text = text;
            Pump();
        }

        public static void StopProgressDialog()
        {
            if (current == null) return;
            ProgressDialog dialog = current;
            current = null;
            cancelled = false;
            if (dialog.disabledOwner != null)
            {
                dialog.disabledOwner.Enabled = true;
                dialog.disabledOwner.Activate();
            }
            dialog.Close();
            dialog.Dispose();
        }

        private static void Pump()
        {
            current.Refresh();
            Application.DoEvents();
        }

        private ProgressDialog()
        {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(420, 128);

            groupLabel = new Label { Location = new Point(12, 12), Size = new Size(396, 18), AutoEllipsis = true };
            textLabel = new Label { Location = new Point(12, 34), Size = new Size(396, 18), AutoEllipsis = true };
            ProgressBar bar = new ProgressBar { Location = new Point(12, 58), Size = new Size(396, 18), Style = ProgressBarStyle.Marquee };
            cancelButton = new Button { Location = new Point(333, 92), Size = new Size(75, 23), Text = Loc.S("$buttonCancel") };
            cancelButton.Click += delegate
            {
                cancelled = true;
                cancelButton.Enabled = false;
            };
            Controls.AddRange(new Control[] { groupLabel, textLabel, bar, cancelButton });
        }
    }
}
