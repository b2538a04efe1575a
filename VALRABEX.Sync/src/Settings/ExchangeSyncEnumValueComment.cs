using System.Xml.Serialization;

namespace VALRABEX.Sync.Settings {
	/// <summary>
	/// One allowed value of a template option. Value is the stored text (a Loc key or plain text,
	/// shown through Loc.S); Comment says what it means.
	/// </summary>
	public class ExchangeSyncEnumValueComment {
		[XmlAttribute]
		public string Value { get; set; }

		[XmlAttribute]
		public string Comment { get; set; }
	}
}
