/*
 * Holds the journal viewer records that the viewer passes to selection handlers.
 */
using System.Collections.Generic;

namespace VALRABEX.Sync.Journal
{
	public class JournalViewerRecordList : List<JournalViewerRecord> { }
}
