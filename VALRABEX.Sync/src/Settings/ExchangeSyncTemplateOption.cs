using System.Collections.Generic;
using System.Xml.Serialization;

namespace VALRABEX.Sync.Settings {
	/// <summary>
	/// An option a sync template offers. Its Id is the adapter option name the resolved value is
	/// set under; DisplayName and Description are Loc keys or plain text.
	/// </summary>
	public class ExchangeSyncTemplateOption {
		public ExchangeSyncTemplateOption() {
			OptionValues = new List<ExchangeSyncEnumValueComment>();
		}

		[XmlAttribute]
		public string Id { get; set; }

		[XmlAttribute]
		public string DisplayName { get; set; }

		[XmlAttribute]
		public string Description { get; set; }

		/// <summary>
		/// Used when the sync item holds no value. Kept non-null, because the CRM backend expands
		/// every resolved value as a string.
		/// </summary>
		[XmlAttribute]
		public string DefaultValue { get; set; } = "";

		/// <summary>
		/// When true only the listed values can be chosen.
		/// </summary>
		[XmlAttribute]
		public bool EnumOnly { get; set; }

		/// <summary>
		/// "crm" asks the CRM backend for the choices instead of OptionValues.
		/// </summary>
		[XmlAttribute]
		public string Dynamic { get; set; }

		[XmlElement("EnumValue")]
		public List<ExchangeSyncEnumValueComment> OptionValues { get; set; }

		/// <summary>
		/// The display name, or the Id when the template gives none.
		/// </summary>
		public string GetDisplayName() {
			return string.IsNullOrEmpty(DisplayName) ? Id : DisplayName;
		}
	}
}
