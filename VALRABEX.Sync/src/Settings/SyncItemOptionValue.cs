/*
 * Holds one option as an Id/Value pair; Comment is left out of XML serialization.
 */
using System.Xml.Serialization;

namespace VALRABEX.Sync.Settings {
	public class SyncItemOptionValue {
		public string Id { get; set; }

		public string Value { get; set; }

		[XmlIgnore]
		public string Comment { get; set; }
	}
}
