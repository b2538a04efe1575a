/*
 * Options of a sync template; HasOption finds an Id by exact, case-sensitive match.
 */
using System.Collections.Generic;

namespace VALRABEX.Sync.Settings {
	public class ExchangeSyncTemplateOptionsList : List<ExchangeSyncTemplateOption> {
		public bool HasOption(string id) {
			foreach (var o in this) {
				if (o.Id == id)
					return true;
			}
			return false;
		}
	}
}
