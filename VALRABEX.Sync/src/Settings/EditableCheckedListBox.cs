/*
 * A ListView set up as a single-column, checkbox, label-editable list whose rows mirror
 * EditableCheckedListBoxItem objects stored in each row's Tag. Assigning ListValue clears the rows
 * and adds one row per item. Checking a row or editing its label writes straight back into the
 * tagged item. Reading ListValue builds a fresh ObjectList of those same item objects, with their
 * current Enabled and Text. Every element of the assigned list must be an
 * EditableCheckedListBoxItem, because the foreach in FillListMembers casts each one.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Microsoft.Exchange.WebServices.Data;
using System.ComponentModel;

namespace VALRABEX.Sync.Settings
{
    public class EditableCheckedListBox : ListView
    {
        public EditableCheckedListBox()
        {
            InitializeComponent();
        }
        #region private Container components ...
        private Container components = null;
        #endregion



        #region protected override void Dispose(bool disposing) ...
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region private void InitializeComponent() ...
        /// <summary>
        /// Field initializers run before the constructor body, so PreferredWidth is already 500
        /// here. Changing the field later does not resize the column.
        /// </summary>
        private void InitializeComponent()
        {
            this.Columns.AddRange(new System.Windows.Forms.ColumnHeader[]
		        {
			        new ColumnHeader()
				        {
                            Text="Filter",
					        Width = PreferredWidth
				        }
		        });
            this.View = System.Windows.Forms.View.Details;
            this.MultiSelect = false;
            this.CheckBoxes = true;
            this.LabelEdit = true;
            this.AfterLabelEdit += new LabelEditEventHandler(EditableCheckedListBox_AfterLabelEdit);

        }
        #endregion

        #region protected override void OnItemCheck(ItemCheckEventArgs e) ...
        protected override void OnItemCheck(ItemCheckEventArgs e)
        {
            base.OnItemCheck(e);
            (Items[e.Index].Tag as EditableCheckedListBoxItem).Enabled = e.NewValue == CheckState.Checked;
        }
        #endregion

        #region private void EditableCheckedListBox_AfterLabelEdit(object sender, LabelEditEventArgs e) ...
        private void EditableCheckedListBox_AfterLabelEdit(object sender, LabelEditEventArgs e)
        {
            // Label is null when the edit is cancelled or left unchanged; returning early keeps
            // the item's old Text.
            if (e.Label == null)
            {
                return;
            }
            int index = e.Item;
            (Items[index].Tag as EditableCheckedListBoxItem).Text = e.Label;
        }
        #endregion

        #region public ObjectList GetCurrentValue() ...
        public ObjectList GetCurrentValue()
        {
            ObjectList objList = new ObjectList();
            // A new list is built on each call, but its elements are the same item objects held in
            // the row Tags, so changing them changes the rows' backing data.
            foreach (ListViewItem item in this.Items)
            {
                objList.Add(item.Tag as EditableCheckedListBoxItem);
            }
            return objList;
        }
        #endregion

        #region private void FillListMembers() ..
        private void FillListMembers()
        {
            foreach (EditableCheckedListBoxItem item in listValue)
            {
                ListViewItem it = new ListViewItem(item.Text);
                it.Checked = item.Enabled;
                it.Tag = item;
                Items.Add(it);
            }
        }
        #endregion

        #region private ObjectList listValue
        private ObjectList listValue;
        #endregion

        #region [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)] public ObjectList ListValue ...
        /// <summary>
        /// Hidden keeps the designer from writing the list into generated form code.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ObjectList ListValue
        {
            get
            {
                return GetCurrentValue();
            }
            set
            {
                // Rows are cleared first so that assigning again replaces the rows instead of
                // appending to them.
                Items.Clear();
                listValue = value;
                FillListMembers();
            }
        }
        #endregion

        #region public int PreferredWidth = 500
        public int PreferredWidth = 500;
        #endregion



    }

    public class EditableCheckedListBoxItem
    {
        public bool Enabled;
        public string Text;

        public override string ToString()
        {
            return Text;
        }
    }
}
