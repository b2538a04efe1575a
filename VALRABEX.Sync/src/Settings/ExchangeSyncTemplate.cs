using System.Xml.Serialization;
using VALRABEX.Common.Locale;

namespace VALRABEX.Sync.Settings {
	/// <summary>
	/// A kind of sync item: which module of which adapter is copied to which module of the other,
	/// in which direction, for which Exchange folder class, with which options. The conversion
	/// rules for it are the ConversionRules with ForModule=FromModule, ToModule=ToModule,
	/// Description=FromAdapter + "2" + ToAdapter and Action=Id.
	/// </summary>
	public class ExchangeSyncTemplate {
		public ExchangeSyncTemplate() {
			Options = new ExchangeSyncTemplateOptionsList();
		}

		[XmlAttribute]
		public string Id { get; set; }

		/// <summary>
		/// Id of the template whose options this one inherits; options of the same Id here win.
		/// </summary>
		[XmlAttribute]
		public string Base { get; set; }

		/// <summary>
		/// Repository names: "Exchange" or the CRM backend's Id (e.g. "Sugar").
		/// </summary>
		[XmlAttribute]
		public string FromAdapter { get; set; }

		[XmlAttribute]
		public string ToAdapter { get; set; }

		[XmlAttribute]
		public string FromModule { get; set; }

		[XmlAttribute]
		public string ToModule { get; set; }

		[XmlAttribute]
		public ExchangeSyncDirection SyncDirection { get; set; }

		/// <summary>
		/// Exchange folder class the template applies to ("IPF.Contact", "IPF.Appointment",
		/// "IPF.Task", "IPF.Note"), or the Id of the parent template for a nested one.
		/// </summary>
		[XmlAttribute]
		public string FolderType { get; set; }

		/// <summary>
		/// Loc key or plain text. Templates without one are offered only under other items.
		/// </summary>
		[XmlAttribute]
		public string DisplayName { get; set; }

		[XmlAttribute]
		public string Description { get; set; }

		/// <summary>
		/// Templates with the same ScopeId share the sync history of a folder, so items that one
		/// direction created are known to the other.
		/// </summary>
		[XmlAttribute]
		public string ScopeId { get; set; }

		[XmlElement("Option")]
		public ExchangeSyncTemplateOptionsList Options { get; set; }

		[XmlIgnore]
		public string DisplayNameText {
			get { return Loc.S(DisplayName); }
		}

		[XmlIgnore]
		public string DescriptionText {
			get { return Loc.S(Description); }
		}

		/// <summary>
		/// The id used in the item's history scope in place of the template Id.
		/// </summary>
		public string GetScopeId() {
			return string.IsNullOrEmpty(ScopeId) ? Id : ScopeId;
		}

		public override string ToString() {
			return Id + " (" + FromAdapter + ":" + FromModule + " -> " + ToAdapter + ":" + ToModule + ")";
		}
	}
}
