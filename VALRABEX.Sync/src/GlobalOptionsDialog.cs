/*
 * Shows the shared global options in a property grid, and grid edits change that shared object
 * directly. OK checks the SMTP fields, saves and closes. Cancel reloads the options from file. Any
 * other way of closing reloads them in OnFormClosed unless matchesFile says they already match.
 * The test button sends mail using the current values, even when they are not yet saved.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Drawing.Imaging;

using VALRABEX.Common;
using VALRABEX.Common.Locale;

namespace VALRABEX.Sync {
  public partial class GlobalOptionsDialog : Form {
    // True once the shared settings match the file again, after OK saved them or Cancel reloaded them.
    private bool matchesFile;

    public GlobalOptionsDialog() {
      InitializeComponent();
    }

    private void GlobalOptionsDialog_Load(object sender, EventArgs e) {
      Icon = Loc.I("App.ico");
      Loc.Localize(this, true);

      // The grid edits this live instance, so its changes are visible to the rest of the process
      // until they are saved or reloaded.
      propertyGridSettings.SelectedObject = Settings.GlobalOptions.SharedInstance;
    }

    /// <summary>
    /// The fields are checked only when a host is set, and an empty host always passes. All
    /// problems are collected so that one message box lists them together. For example, a missing
    /// user and a missing From give two lines plus the closing hint.
    /// </summary>
    private bool ValidateSmtpOptions() {
      string s = "";
      if (!String.IsNullOrEmpty(Settings.GlobalOptions.SharedInstance.SmtpHost)) {
        if (String.IsNullOrEmpty(Settings.GlobalOptions.SharedInstance.SmtpUser)) {
          s += "'Smtp User Name' is not set.\n";
        }
        if (String.IsNullOrEmpty(Settings.GlobalOptions.SharedInstance.SmtpFrom)) {
          s += "'Smtp From' email address is not set.\n";
        } else {
          if (!Settings.GlobalOptions.SharedInstance.SmtpFrom.Contains("@")) {
            s += "'Smtp From' address must be in the form <user>@<domain>.\n";
          }
        }
        if (String.IsNullOrEmpty(Settings.GlobalOptions.SharedInstance.SmtpTo)) {
          s += "Recepients list is empty.\n";
        }
      }

      if (s != "") {
        s += "\nIf you do not want to specify SMTP settings this time then clear 'Smtp Host' field.";
        MessageBox.Show(this, s, Loc.S("$appname"), MessageBoxButtons.OK);
        return false;
      }
      else {
        return true;
      }
    }

    private void buttonOk_Click(object sender, EventArgs e) {
      if (!ValidateSmtpOptions()) {
        return;
      }

      Settings.GlobalOptions.SharedInstance.Save();
      matchesFile = true;

      Close();
    }

    /// <summary>
    /// The designer gives this button DialogResult.Cancel, so the form closes after this handler
    /// runs. As the CancelButton it is also triggered by Esc.
    /// </summary>
    private void buttonCancel_Click(object sender, EventArgs e) {
      Settings.GlobalOptions.Reload();
      matchesFile = true;
    }

    protected override void OnFormClosed(FormClosedEventArgs e) {
      // Any other way of closing, such as the title-bar button, drops the unsaved grid edits too.
      if (!matchesFile) {
        Settings.GlobalOptions.Reload();
      }
      base.OnFormClosed(e);
    }

    private void buttonSendTestNotification_Click(object sender, EventArgs e) {
      if (!ValidateSmtpOptions()) {
        return;
      }

      Mailer m = new Mailer(Settings.GlobalOptions.SharedInstance, Loc.SharedInstance);
      m.SendNotification(Loc.S("$appshortname") + "/" + Loc.S("$ServiceId") + ":Test Notification", null, "TestNotification.tpl");
      if (!String.IsNullOrEmpty(m.ErrorMessage)) {
        MessageBox.Show(m.ErrorMessage, Loc.S("$appname"));
      }
      else {
        MessageBox.Show("Test email sent successfully", Loc.S("$appname"));
      }
    }
  }
}
