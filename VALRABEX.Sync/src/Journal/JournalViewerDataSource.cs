/*
 * Gives journal viewer records a list that can be sorted, filtered and bound.
 */
namespace VALRABEX.Sync.Journal
{
    public class JournalViewerDataSource : SortableBindingList<JournalViewerRecord>
    {
    }
}
