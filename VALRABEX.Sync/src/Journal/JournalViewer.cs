using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using VALRABEX.Sync.Settings;

namespace VALRABEX.Sync.Journal
{
    /// <summary>
    /// The journal list: a row of filters (one per column of JournalViewerRecord.GetMetadata, a
    /// text field or a choice of the column's values) over a sortable grid of the journal's
    /// records. With SiS set only the rows whose scope matches the rule's (as JournalFile matches
    /// scopes) are read. With Runtime set the journal is polled for new rows and RuntimeRefresh is
    /// raised after each poll.
    /// </summary>
    public class JournalViewer : UserControl
    {
        public delegate void SelectionChangedEvent(JournalViewerRecordList selected);
        public delegate void RuntimeRefreshEvent();

        /// <summary>Raised with the selected records whenever the grid selection changes.</summary>
        public event SelectionChangedEvent SelectionChanged;
        /// <summary>Raised after each poll while Runtime is set.</summary>
        public event RuntimeRefreshEvent RuntimeRefresh;

        private const int FilterHeight = 24;

        private readonly DataGridView grid;
        private readonly Panel filterPanel;
        private readonly List<Control> filters = new List<Control>();
        private readonly Timer pollTimer;
        private readonly List<JournalViewerRecord> records = new List<JournalViewerRecord>();
        private JournalViewerDataSource dataSource = new JournalViewerDataSource();
        private TabDelimitedFile file;
        private string scope;
        private string journalPath;
        private SyncItemSetting sis;

        public JournalViewer()
        {
            filterPanel = new Panel { Dock = DockStyle.Top, Height = FilterHeight };
            grid = new DataGridView
            {
                Dock = DockStyle.Fill,
                AutoGenerateColumns = false,
                ReadOnly = true,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                AllowUserToResizeRows = false,
                RowHeadersVisible = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                MultiSelect = true
            };
            foreach (JournalMetadata md in JournalViewerRecord.GetMetadata())
            {
                grid.Columns.Add(new DataGridViewTextBoxColumn
                {
                    Name = md.ColumnName,
                    HeaderText = md.ColumnName,
                    DataPropertyName = md.ColumnName,
                    Width = md.ColumnWidth,
                    SortMode = DataGridViewColumnSortMode.Automatic
                });
                Control filter;
                if (md.FilterType == JournalFilterType.Combo)
                {
                    ComboBox combo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
                    combo.Items.Add("");
                    combo.SelectedIndexChanged += delegate { ApplyFilter(); };
                    filter = combo;
                }
                else
                {
                    TextBox text = new TextBox();
                    text.TextChanged += delegate { ApplyFilter(); };
                    filter = text;
                }
                filter.Tag = md.ColumnName;
                filters.Add(filter);
                filterPanel.Controls.Add(filter);
            }
            grid.DataSource = dataSource;
            grid.SelectionChanged += grid_SelectionChanged;
            grid.ColumnWidthChanged += delegate { LayoutFilters(); };
            Controls.Add(grid);
            Controls.Add(filterPanel);
            LayoutFilters();

            pollTimer = new Timer { Interval = 5000 };
            pollTimer.Tick += delegate
            {
                ReadNewRecords();
                if (RuntimeRefresh != null) RuntimeRefresh();
            };
        }

        /// <summary>
        /// The rule whose rows are shown; null shows every row. Setting it reads the journal again.
        /// </summary>
        public SyncItemSetting SiS
        {
            get { return sis; }
            set
            {
                sis = value;
                scope = sis == null ? null : sis.GetScope() + sis.GetTemplate().SyncDirection;
                Reload();
            }
        }

        /// <summary>
        /// The journal file; setting it reads the file from the start. Null or a missing file
        /// shows no rows.
        /// </summary>
        public string JournalPath
        {
            get { return journalPath; }
            set
            {
                journalPath = value;
                Reload();
            }
        }

        /// <summary>
        /// While set, the journal is read for new rows every 5 seconds.
        /// </summary>
        public bool Runtime
        {
            get { return pollTimer.Enabled; }
            set { pollTimer.Enabled = value; }
        }

        /// <summary>
        /// Stops polling and releases the journal file.
        /// </summary>
        public void Close()
        {
            pollTimer.Stop();
            CloseFile();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Close();
                pollTimer.Dispose();
            }
            base.Dispose(disposing);
        }

        private void CloseFile()
        {
            if (file != null)
            {
                file.Close();
                file = null;
            }
        }

        private void Reload()
        {
            CloseFile();
            records.Clear();
            dataSource = new JournalViewerDataSource();
            if (!string.IsNullOrEmpty(journalPath) && File.Exists(journalPath))
            {
                file = new TabDelimitedFile(journalPath);
                if (!file.AttachRead())
                    CloseFile();
            }
            ReadNewRecords();
            // A fresh list takes the current filter (the list keeps the filter it was given).
            ApplyFilter();
            grid.DataSource = dataSource;
        }

        private void ReadNewRecords()
        {
            if (file == null) return;
            int before = records.Count;
            file.ReadNew(AddRecord);
            if (records.Count != before)
                FillChoices();
        }

        private void AddRecord(StringDictionary fields)
        {
            if (!fields.ContainsKey(JournalEntry.COL_SCOPE) || string.IsNullOrEmpty(fields[JournalEntry.COL_ACTION]))
                return;
            if (fields[JournalEntry.COL_SCOPE] == JournalEntry.COL_SCOPE)
            {
                // A header row written by a later attach: its columns apply from here on.
                file.ResetColumns();
                return;
            }
            if (scope != null && !JournalFile.CompareScopes(scope, fields[JournalEntry.COL_SCOPE] + fields[JournalEntry.COL_DIRECTION], true))
                return;
            JournalViewerRecord record = new JournalViewerRecord(fields);
            records.Add(record);
            dataSource.Add(record);
        }

        /// <summary>
        /// The choice filters offer every value found in their column, sorted, after an empty
        /// entry that means "any".
        /// </summary>
        private void FillChoices()
        {
            foreach (ComboBox combo in filters.OfType<ComboBox>())
            {
                var property = typeof(JournalViewerRecord).GetProperty((string)combo.Tag);
                object selected = combo.SelectedItem;
                var values = records.Select(r => (string)property.GetValue(r, null) ?? "").Where(v => v != "").Distinct().OrderBy(v => v).ToArray();
                if (values.SequenceEqual(combo.Items.Cast<string>().Skip(1)))
                    continue;
                combo.BeginUpdate();
                combo.Items.Clear();
                combo.Items.Add("");
                combo.Items.AddRange(values);
                combo.SelectedItem = selected != null && values.Contains((string)selected) ? selected : "";
                combo.EndUpdate();
            }
        }

        /// <summary>
        /// Builds "Column = 'value' AND ..." from the filled filters for the list's Filter; a value
        /// the filter syntax cannot hold (quotes, '=') is cut at that character.
        /// </summary>
        private void ApplyFilter()
        {
            List<string> parts = new List<string>();
            foreach (Control filter in filters)
            {
                string value = filter.Text.Split('\'', '=')[0].Replace(" AND ", " ").Trim();
                if (value != "")
                    parts.Add(filter.Tag + " = '" + value + "'");
            }
            try
            {
                if (parts.Count == 0)
                    dataSource.RemoveFilter();
                else
                    dataSource.Filter = string.Join(" AND ", parts);
            }
            catch (ArgumentException)
            {
                // Text the filter syntax does not accept (such as a leading '.') clears the filter,
                // so every row shows until the text changes.
            }
        }

        private void LayoutFilters()
        {
            int x = 0;
            for (int i = 0; i < filters.Count; i++)
            {
                int width = grid.Columns[i].Width;
                filters[i].SetBounds(x, 1, width - 1, FilterHeight - 2);
                x += width;
            }
        }

        private void grid_SelectionChanged(object sender, EventArgs e)
        {
            if (SelectionChanged == null) return;
            JournalViewerRecordList selected = new JournalViewerRecordList();
            // SelectedRows lists the rows last selected first; the list is given in grid order.
            foreach (DataGridViewRow row in grid.SelectedRows.Cast<DataGridViewRow>().OrderBy(r => r.Index))
            {
                JournalViewerRecord record = row.DataBoundItem as JournalViewerRecord;
                if (record != null)
                    selected.Add(record);
            }
            SelectionChanged(selected);
        }
    }
}
