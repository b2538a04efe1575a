using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using log4net;

namespace VALRABEX.Sync.Settings {
	/// <summary>
	/// The sync templates: the shipped file in the templates folder, merged with the override files
	/// of the templates folder and then of the profile's folder. An override template replaces the
	/// one with the same Id; a new Id is added. Templates are offered for sync items; base templates
	/// only lend their options through Base.
	/// </summary>
	[XmlRoot("ExchangeSyncTemplatesInfo")]
	public class ExchangeSyncTemplatesInfo {
		private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public static string templatesInfoFileName = "SyncTemplates.xml";
		public static string templatesOverridePattern = "SyncTemplates.*.xml";

		/// <summary>
		/// Full path of the shipped templates file.
		/// </summary>
		public static string templatesInfoPath {
			get { return GlobalOptions.SharedInstance.ResolveTemplatesPath(templatesInfoFileName); }
		}

		public ExchangeSyncTemplatesInfo() {
			Templates = new List<ExchangeSyncTemplate>();
			BaseTemplates = new List<ExchangeSyncTemplate>();
		}

		[XmlElement("Template")]
		public List<ExchangeSyncTemplate> Templates { get; set; }

		[XmlElement("BaseTemplate")]
		public List<ExchangeSyncTemplate> BaseTemplates { get; set; }

		/// <summary>
		/// Looks in Templates, then in BaseTemplates; null when the id is unknown.
		/// </summary>
		public ExchangeSyncTemplate FindTemplate(string id) {
			foreach (var t in Templates) {
				if (t.Id == id)
					return t;
			}
			foreach (var t in BaseTemplates) {
				if (t.Id == id)
					return t;
			}
			return null;
		}

		public void MergeOverride(ExchangeSyncTemplatesInfo another) {
			Merge(Templates, another.Templates);
			Merge(BaseTemplates, another.BaseTemplates);
		}

		static void Merge(List<ExchangeSyncTemplate> into, List<ExchangeSyncTemplate> from) {
			foreach (var t in from) {
				int i = into.FindIndex(x => x.Id == t.Id);
				if (i >= 0)
					into[i] = t;
				else
					into.Add(t);
			}
		}

		/// <summary>
		/// Reads one templates file; a relative path is taken from the templates folder. Returns
		/// null, after logging, when the file cannot be read.
		/// </summary>
		public static ExchangeSyncTemplatesInfo Load(string path) {
			try {
				path = GlobalOptions.SharedInstance.ResolveTemplatesPath(path);
				using (Stream s = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
					return (ExchangeSyncTemplatesInfo)new XmlSerializer(typeof(ExchangeSyncTemplatesInfo)).Deserialize(s);
				}
			} catch (Exception e) {
				log.Debug("Could not load sync templates from: " + path, e);
			}
			return null;
		}

		/// <summary>
		/// The shipped templates merged with the overrides in the order of
		/// ResolveAllOverridePaths: templates folder first, then the profile's folder, so the
		/// profile's own templates win. Without settings only the shipped file is read.
		/// </summary>
		public static ExchangeSyncTemplatesInfo Load(ExchangeSugarSyncSettings settings) {
			GlobalOptions go = (settings != null ? settings.GO : null) ?? GlobalOptions.SharedInstance;
			ExchangeSyncTemplatesInfo info = Load(go.ResolveTemplatesPath(templatesInfoFileName));
			if (info == null || settings == null || settings.GO == null || settings.Path == null)
				return info;
			foreach (string file in settings.ResolveAllOverridePaths(templatesOverridePattern)) {
				ExchangeSyncTemplatesInfo another = Load(file);
				if (another != null) {
					log.Debug("Merging sync templates with: " + file);
					info.MergeOverride(another);
				}
			}
			return info;
		}
	}
}
