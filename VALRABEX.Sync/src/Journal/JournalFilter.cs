/*
 * Holds criteria for journal queries; GetJournalByScope matches rows against CrmId.
 */
namespace VALRABEX.Sync.Journal {
    public class JournalFilter {
        public string CrmId { get; set; }
        public string ExchangeId { get; set; }
    }
}
