using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;

namespace VALRABEX.Sync.Journal
{
	/// <summary>
	/// Describes one journal column: header name, width in pixels and the kind of filter offered
	/// for it.
	/// </summary>
	public class JournalMetadata
	{
		/// <summary>
		/// Gets or sets the name of the column.
		/// </summary>
		/// <value>The name of the column.</value>
		public string ColumnName { get; set; }
		/// <summary>
		/// Gets or sets the width of the column.
		/// </summary>
		/// <value>The width of the column.</value>
		public int ColumnWidth { get; set; }
		/// <summary>
		/// Gets or sets the type of the filter.
		/// </summary>
		/// <value>The type of the filter.</value>
		public JournalFilterType FilterType { get; set; }
	}

	public class JournalViewerRecord
	{
		/// <summary>
		/// Built on first call and cached; every caller gets the same list instance, so a change
		/// made by one caller is seen by all.
		/// </summary>
		private static List<JournalMetadata> metadata;

		/// <summary>
		/// Gets the metadata.
		/// </summary>
		public static List<JournalMetadata> GetMetadata()
		{
			if (metadata != null)
				return metadata;
			metadata = new List<JournalMetadata>();
			// Each ColumnName matches a property name of JournalViewerRecord.
			metadata.Add(new JournalMetadata() { ColumnName="Description",ColumnWidth=230,FilterType=JournalFilterType.Text });
			metadata.Add(new JournalMetadata() { ColumnName="User", ColumnWidth=170, FilterType=JournalFilterType.Combo });
			metadata.Add(new JournalMetadata() { ColumnName="Action", ColumnWidth=50, FilterType=JournalFilterType.Combo });
			metadata.Add(new JournalMetadata() { ColumnName="Direction", ColumnWidth=60, FilterType=JournalFilterType.Combo });
			metadata.Add(new JournalMetadata() { ColumnName="Module", ColumnWidth=80, FilterType=JournalFilterType.Combo });
			metadata.Add(new JournalMetadata() { ColumnName="Timestamp", ColumnWidth=100, FilterType=JournalFilterType.Text });
			return metadata;
		}

        public JournalViewerRecord(StringDictionary fields)
		{
			// If the timestamp does not parse, Timestamp keeps the raw string and _Timestamp stays
			// DateTime.MinValue.
			string dateTimeString = fields[JournalEntry.COL_TIMESTAMP];
			DateTime dt;
			if (DateTime.TryParseExact(dateTimeString, LogFileMonitor.dateISO8601Format, null, DateTimeStyles.None, out dt))
			{
				// The display text uses the current culture's short formats and drops seconds, so
				// sorting uses _Timestamp instead.
				dateTimeString = dt.ToShortDateString() + " " + dt.ToShortTimeString();
				_Timestamp = dt;
			}

		    // Duration defaults to 15 seconds when the column is absent. A present but unparsable
		    // value leaves 0, so no log lookup is made.
		    var seconds = "15.0";
            var duration = 15.0;
		    if(fields.ContainsKey(JournalEntry.COL_DURATION))
            {
                seconds = fields[JournalEntry.COL_DURATION];
            }
            // Parsed with the invariant culture: "2.5" gives 2.5 seconds whatever the user's
            // locale.
            Double.TryParse(seconds, NumberStyles.Number, CultureInfo.InvariantCulture.NumberFormat, out duration);
			_Duration = TimeSpan.FromSeconds(duration);

			string scope = fields[JournalEntry.COL_SCOPE];
			// At most three parts; only with exactly three are the first two kept: "a:b:c:d"
			// becomes "a/b". Fewer colons keep the scope as it is.
			string[] scopeParts = scope.Split(new[] { ':' }, 3);
			if (scopeParts.Length == 3)
			{
				scope = scopeParts[0] + "/" + scopeParts[1];
			}
            Timestamp = dateTimeString;
            User = scope;
			Module = fields[JournalEntry.COL_FROMMOD];
			Direction = fields[JournalEntry.COL_DIRECTION];
			Description = fields[JournalEntry.COL_NAME];
			Action = fields[JournalEntry.COL_ACTION];
			FromId = fields[JournalEntry.COL_FROMID];
			ToId = fields[JournalEntry.COL_TOID];
		}

	    /// <summary>
		/// Gets or sets the description.
		/// </summary>
		/// <value>The description.</value>
		public string Description { get; set; }
		/// <summary>
		/// Gets or sets the user.
		/// </summary>
		/// <value>The user.</value>
		public string User { get; set; }
		/// <summary>
		/// Gets or sets the action.
		/// </summary>
		/// <value>The action.</value>
		public string Action { get; set; }
		/// <summary>
		/// Gets or sets the direction.
		/// </summary>
		/// <value>The direction.</value>
		public string Direction { get; set; }
		/// <summary>
		/// Gets or sets the module.
		/// </summary>
		/// <value>The module.</value>
		public string Module { get; set; }
		/// <summary>
		/// Gets or sets the timestamp.
		/// </summary>
		/// <value>The timestamp.</value>
        public string Timestamp { get; set; }
	    /// <summary>
		/// Gets or sets from id.
		/// </summary>
		/// <value>From id.</value>
		public string FromId { get; set; }
		/// <summary>
		/// Gets or sets to id.
		/// </summary>
		/// <value>To id.</value>
		public string ToId { get; set; }

		/// <summary>
		/// Gets or sets the _ timestamp.
		/// </summary>
		/// <value>The _ timestamp.</value>
		public DateTime _Timestamp { get; set; }
		internal TimeSpan _Duration { get; set; }

		/// <summary>
		/// Fetches log entries for this journal entry.
		/// </summary>
		/// <param name="basePath">Base path of the log file (with or without wildcards).</param>
		public LogRangeGroup GetLogEntries(string basePath)
		{
			// set up the range
			LogRangeGroup range = null;
			// The log range covers _Timestamp up to _Timestamp + _Duration, 15 seconds by default;
			// a zero or negative duration returns null.
			if (_Duration.Ticks > 0)
			{
				DateTime dtBegin = _Timestamp;
				DateTime dtEnd = _Timestamp + _Duration;
				LogFileSet set = new LogFileSet(basePath);
				range = set.FindRange(dtBegin, dtEnd);
			}
			return range;
		}
	}
}
