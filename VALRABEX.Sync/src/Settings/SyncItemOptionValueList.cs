/*
 * A list of option values searched linearly by Id. A lookup can append a new empty entry, and
 * entries can be removed by Id prefix.
 */
using System.Collections.Generic;

namespace VALRABEX.Sync.Settings {
	public class SyncItemOptionValueList : List<SyncItemOptionValue> {

		public bool HasValueWithId(string id) {
			foreach (var v in this) {
				if (v.Id == id)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Returns the first entry whose Id matches. If none matches and autoCreate is true, it
		/// appends and returns an entry with an empty Value; otherwise it returns null.
		/// </summary>
		public SyncItemOptionValue GetOptionValueById(string id, bool autoCreate) {
			foreach (var v in this) {
				if (v.Id == id)
					return v;
			}

			SyncItemOptionValue created = null;
			if (autoCreate) {
				created = new SyncItemOptionValue {Id = id, Value = string.Empty};
				Add(created);
			}

			return created;
		}

		public string GetValueById(string id) {
			foreach (var v in this) {
				if (v.Id == id)
					return v.Value;
			}
			return null;
		}

		public void RemoveByPrefix(string prefix) {
			// Matches are gathered first because removing while enumerating with foreach would
			// throw. The match is a plain string prefix.
			var toRemove = new SyncItemOptionValueList();
			foreach (var v in this) {
				if (v.Id.StartsWith(prefix)) {
					toRemove.Add(v);
				}
			}

			foreach (var v in toRemove) {
				Remove(v);
			}
		}
	}
}
