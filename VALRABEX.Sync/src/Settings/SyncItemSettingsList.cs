/*
 * A list of sync items with tree-wide lookups by follow scope or full scope. It also has a deep
 * copy made by an XML round trip.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;

namespace VALRABEX.Sync.Settings {
	public class SyncItemSettingsList : List<SyncItemSetting> {

		/// <summary>
		/// Members marked XmlIgnore, and the non-public parent link, come back unset until Init
		/// runs.
		/// </summary>
		public SyncItemSettingsList Clone() {
			var ser = new XmlSerializer(typeof(SyncItemSettingsList));
			var ms = new MemoryStream(32768);
			ser.Serialize(ms, this);
			ms.Seek(0, SeekOrigin.Begin);
			return ser.Deserialize(ms) as SyncItemSettingsList;
		}


		public SyncItemSetting FindByFollowScope(string followScope) {
			foreach(var c in this) {
				var f = c.FindByFollowScope(followScope);
				if (f != null)
					return f;
			}
			return null;
		}

		public SyncItemSetting FindByScope(string scope) {
			foreach (var c in this) {
				var f = c.FindByScope(scope);
				if (f != null)
					return f;
			}
			return null;
		}


		/// <summary>
		/// Checks only top-level items. Every item reached must have a template, since its fields
		/// are read without a null check.
		/// </summary>
		public SyncItemSetting FindByFromRepoAndMod(string fromRepo, string fromMod) {
			foreach (var si in this) {
				var t = si.GetTemplate();
				if(t.FromModule == fromMod && t.FromAdapter == fromRepo) {
					return si;
				}
			}
			return null;
		}

	}
}
