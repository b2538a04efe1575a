namespace VALRABEX.Sync.Processor
{
    partial class ResetSyncSettings
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ResetSyncSettings));
            this.buttonSet = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.listViewUsers = new System.Windows.Forms.ListView();
            this.columnHeaderUserId = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderLastSyncTime = new System.Windows.Forms.ColumnHeader();
            this.checkBoxToggleSelection = new System.Windows.Forms.CheckBox();
            this.labelInfo = new System.Windows.Forms.Label();
            this.dateTimePickerDate = new System.Windows.Forms.DateTimePicker();
            this.dateTimePickerTime = new System.Windows.Forms.DateTimePicker();
            this.labelSyncTime = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // buttonSet
            // 
            this.buttonSet.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonSet.Location = new System.Drawing.Point(537, 382);
            this.buttonSet.Name = "buttonSet";
            this.buttonSet.Size = new System.Drawing.Size(75, 23);
            this.buttonSet.TabIndex = 6;
            this.buttonSet.Text = "$buttonSet";
            this.buttonSet.UseVisualStyleBackColor = true;
            this.buttonSet.Click += new System.EventHandler(this.buttonOk_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(537, 411);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 7;
            this.buttonCancel.Text = "$buttonClose";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // listViewUsers
            // 
            this.listViewUsers.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.listViewUsers.CheckBoxes = true;
            this.listViewUsers.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderUserId,
            this.columnHeaderLastSyncTime});
            this.listViewUsers.FullRowSelect = true;
            this.listViewUsers.Location = new System.Drawing.Point(13, 76);
            this.listViewUsers.Name = "listViewUsers";
            this.listViewUsers.Size = new System.Drawing.Size(599, 300);
            this.listViewUsers.TabIndex = 4;
            this.listViewUsers.UseCompatibleStateImageBehavior = false;
            this.listViewUsers.View = System.Windows.Forms.View.Details;
            // 
            // columnHeaderUserId
            // 
            this.columnHeaderUserId.Text = "$attrSugarUserId";
            this.columnHeaderUserId.Width = 272;
            // 
            // columnHeaderLastSyncTime
            // 
            this.columnHeaderLastSyncTime.Text = "$columnLastSyncTime";
            this.columnHeaderLastSyncTime.Width = 238;
            // 
            // checkBoxToggleSelection
            // 
            this.checkBoxToggleSelection.AutoSize = true;
            this.checkBoxToggleSelection.Location = new System.Drawing.Point(19, 53);
            this.checkBoxToggleSelection.Name = "checkBoxToggleSelection";
            this.checkBoxToggleSelection.Size = new System.Drawing.Size(103, 17);
            this.checkBoxToggleSelection.TabIndex = 3;
            this.checkBoxToggleSelection.Text = "$buttonSelectAll";
            this.checkBoxToggleSelection.UseVisualStyleBackColor = true;
            this.checkBoxToggleSelection.CheckedChanged += new System.EventHandler(this.checkBoxToggleSelection_CheckedChanged);
            // 
            // labelInfo
            // 
            this.labelInfo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelInfo.Location = new System.Drawing.Point(12, 382);
            this.labelInfo.Name = "labelInfo";
            this.labelInfo.Size = new System.Drawing.Size(503, 51);
            this.labelInfo.TabIndex = 5;
            this.labelInfo.Text = "$resetSyncSettingsInfo";
            // 
            // dateTimePickerDate
            // 
            this.dateTimePickerDate.CustomFormat = "";
            this.dateTimePickerDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dateTimePickerDate.Location = new System.Drawing.Point(118, 19);
            this.dateTimePickerDate.Name = "dateTimePickerDate";
            this.dateTimePickerDate.Size = new System.Drawing.Size(137, 20);
            this.dateTimePickerDate.TabIndex = 1;
            // 
            // dateTimePickerTime
            // 
            this.dateTimePickerTime.CustomFormat = "HH:mm";
            this.dateTimePickerTime.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateTimePickerTime.Location = new System.Drawing.Point(261, 19);
            this.dateTimePickerTime.Name = "dateTimePickerTime";
            this.dateTimePickerTime.ShowUpDown = true;
            this.dateTimePickerTime.Size = new System.Drawing.Size(83, 20);
            this.dateTimePickerTime.TabIndex = 2;
            // 
            // labelSyncTime
            // 
            this.labelSyncTime.AutoSize = true;
            this.labelSyncTime.Location = new System.Drawing.Point(10, 23);
            this.labelSyncTime.Name = "labelSyncTime";
            this.labelSyncTime.Size = new System.Drawing.Size(102, 13);
            this.labelSyncTime.TabIndex = 0;
            this.labelSyncTime.Text = "$attrSyncBeginTime";
            // 
            // ResetSyncSettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(624, 442);
            this.Controls.Add(this.labelSyncTime);
            this.Controls.Add(this.dateTimePickerTime);
            this.Controls.Add(this.dateTimePickerDate);
            this.Controls.Add(this.labelInfo);
            this.Controls.Add(this.checkBoxToggleSelection);
            this.Controls.Add(this.listViewUsers);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonSet);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ResetSyncSettings";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "$resetSyncSettings";
            this.Load += new System.EventHandler(this.ResetSyncSettings_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Button buttonSet;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.ListView listViewUsers;
        private System.Windows.Forms.ColumnHeader columnHeaderUserId;
        private System.Windows.Forms.ColumnHeader columnHeaderLastSyncTime;
        private System.Windows.Forms.CheckBox checkBoxToggleSelection;
        private System.Windows.Forms.Label labelInfo;
        private System.Windows.Forms.DateTimePicker dateTimePickerDate;
        private System.Windows.Forms.DateTimePicker dateTimePickerTime;
        private System.Windows.Forms.Label labelSyncTime;
    }
}
