namespace VALRABEX.Sync {
  partial class GlobalOptionsDialog {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing) {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GlobalOptionsDialog));
      this.buttonOk = new System.Windows.Forms.Button();
      this.buttonCancel = new System.Windows.Forms.Button();
      this.propertyGridSettings = new VALRABEX.Common.CustomPropertyGrid();
      this.buttonSendTestNotification = new System.Windows.Forms.Button();
      this.SuspendLayout();
      // 
      // buttonOk
      // 
      this.buttonOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.buttonOk.Location = new System.Drawing.Point(438, 407);
      this.buttonOk.Name = "buttonOk";
      this.buttonOk.Size = new System.Drawing.Size(75, 23);
      this.buttonOk.TabIndex = 0;
      this.buttonOk.Text = "$buttonOk";
      this.buttonOk.UseVisualStyleBackColor = true;
      this.buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
      // 
      // buttonCancel
      // 
      this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.buttonCancel.Location = new System.Drawing.Point(537, 407);
      this.buttonCancel.Name = "buttonCancel";
      this.buttonCancel.Size = new System.Drawing.Size(75, 23);
      this.buttonCancel.TabIndex = 1;
      this.buttonCancel.Text = "$buttonCancel";
      this.buttonCancel.UseVisualStyleBackColor = true;
      this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
      // 
      // propertyGridSettings
      // 
      this.propertyGridSettings.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                  | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.propertyGridSettings.Location = new System.Drawing.Point(12, 12);
      this.propertyGridSettings.Name = "propertyGridSettings";
      this.propertyGridSettings.PropertySort = System.Windows.Forms.PropertySort.Categorized;
      this.propertyGridSettings.Size = new System.Drawing.Size(600, 380);
      this.propertyGridSettings.TabIndex = 2;
      // 
      // buttonSendTestNotification
      // 
      this.buttonSendTestNotification.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.buttonSendTestNotification.Location = new System.Drawing.Point(12, 407);
      this.buttonSendTestNotification.Name = "buttonSendTestNotification";
      this.buttonSendTestNotification.Size = new System.Drawing.Size(171, 23);
      this.buttonSendTestNotification.TabIndex = 3;
      this.buttonSendTestNotification.Text = "$buttonSendTestNotification";
      this.buttonSendTestNotification.UseVisualStyleBackColor = true;
      this.buttonSendTestNotification.Click += new System.EventHandler(this.buttonSendTestNotification_Click);
      // 
      // GlobalOptionsDialog
      // 
      this.AcceptButton = this.buttonOk;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.buttonCancel;
      this.ClientSize = new System.Drawing.Size(624, 442);
      this.Controls.Add(this.buttonSendTestNotification);
      this.Controls.Add(this.propertyGridSettings);
      this.Controls.Add(this.buttonCancel);
      this.Controls.Add(this.buttonOk);
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.Name = "GlobalOptionsDialog";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "$buttonSettings";
      this.Load += new System.EventHandler(this.GlobalOptionsDialog_Load);
      this.ResumeLayout(false);

    }

    #endregion

    private System.Windows.Forms.Button buttonOk;
    private System.Windows.Forms.Button buttonCancel;
    private Common.CustomPropertyGrid propertyGridSettings;
    private System.Windows.Forms.Button buttonSendTestNotification;



  }
}
