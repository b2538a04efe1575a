using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using log4net;
using VALRABEX.Common.Model;

namespace VALRABEX.Common.Sync {
    /// <summary>
    /// All conversion rule sets, keyed by module pair, direction (Description, e.g.
    /// "Sugar2Exchange") and template id (Action). A rules file is merged with its override files
    /// the way RepositoryInfo merges: a known rule set gets its same-named fields replaced in
    /// place and new fields appended, an unknown one is appended whole.
    /// </summary>
    [XmlRoot("ConversionInfo")]
    public class ConversionInfo {
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static ConversionInfo current;

        [XmlElement("ConversionRules")]
        public ConversionRules[] rules = new ConversionRules[0];

        public ConversionRules this[string forModule, string toModule, string description, string action] {
            get {
                foreach (ConversionRules r in rules) {
                    if (r.forModule == forModule && r.toModule == toModule && r.description == description && r.conversionAction == action) return r;
                }
                return null;
            }
        }

        /// <summary>
        /// The rules last loaded, or those of syncdefs/ExchangeConversionInfo.xml under the
        /// resource root when none were.
        /// </summary>
        public static ConversionInfo Init(ToolContext tc) {
            return current ?? Init(tc, ResMgr.GetResourceFullPath("syncdefs"), "ExchangeConversionInfo.xml", null, null);
        }

        /// <summary>
        /// Loads path/fileName and merges every file matching overridePattern in each override
        /// path, in listing order; the result becomes the current rules.
        /// </summary>
        public static ConversionInfo Init(ToolContext tc, string path, string fileName, string[] overridePaths, string overridePattern) {
            ConversionInfo ci = Load(Path.Combine(path, fileName));
            if (overridePaths != null) foreach (string overridePath in overridePaths) {
                foreach (string file in RepositoryInfo.FindFilesByPattern(overridePath, overridePattern)) {
                    log.Debug("Merging with:" + file);
                    ci.MergeOverride(Load(file));
                }
            }
            foreach (ConversionRules r in ci.rules) r.Init();
            current = ci;
            return ci;
        }

        private static ConversionInfo Load(string file) {
            using (Stream s = File.OpenRead(file)) {
                ConversionInfo ci = (ConversionInfo)new XmlSerializer(typeof(ConversionInfo)).Deserialize(s);
                // Init fills the default ToModule and Action, which the merge matches on.
                foreach (ConversionRules r in ci.rules) r.Init();
                return ci;
            }
        }

        public void MergeOverride(ConversionInfo another) {
            List<ConversionRules> all = new List<ConversionRules>(rules);
            foreach (ConversionRules other in another.rules) {
                ConversionRules found = this[other.forModule, other.toModule, other.description, other.conversionAction];
                if (found == null) {
                    all.Add(other);
                    continue;
                }
                List<DestinationField> fields = new List<DestinationField>();
                foreach (DestinationField f in found.forFields) fields.Add(other[f.name] ?? f);
                foreach (DestinationField f in other.forFields) {
                    if (found[f.name] == null) fields.Add(f);
                }
                found.forFields = fields.ToArray();
            }
            rules = all.ToArray();
        }
    }
}
