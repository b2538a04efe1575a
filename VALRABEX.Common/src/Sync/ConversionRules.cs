/*
 * Holds an XML-serialized set of rules that says how each named destination field is filled when
 * data moves from the module in forModule to the one in toModule. After deserialization, Init must
 * run before the rules are applied. It fills in default values and points each field's rule back
 * at this set through RuleSet, which ExprRule reads for codeNamespaces. The string indexer finds a
 * field rule by destination name. TestInit builds a small sample set with one copy rule and one
 * script rule and writes it to disk.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Xml;

using VALRABEX.Common.Model;

using log4net;
using System.Reflection;

namespace VALRABEX.Common.Sync {
	/// <summary>
	/// Serializable set of fields transfer rules for a sugar table
	/// </summary>
	[XmlRoot("ConversionRules")]
	public class ConversionRules {
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		[XmlAttribute("ForModule")]
		public string forModule;
        [XmlAttribute("ToModule")]
        public string toModule;

        [XmlAttribute("Action")]
        public string conversionAction;

		/// <summary>
		/// Description of what this conversion rule does
		/// </summary>
		[XmlAttribute("Description")]
		public string description;

		/// <summary>
		/// Localized group name
		/// </summary>
		[XmlAttribute("LocalizedName")]
		public string localizedName;

        [XmlAttribute("CodeNamespaces")]
        public string codeNamespaces;
		
		[XmlElement("FieldRule")]
		public DestinationField[] forFields;

        /// <summary>
        /// ExprRule reads this flag to log each computed field value at debug level.
        /// </summary>
        public static bool VerboseRules = true;


		/// <summary>
		/// Access by the name of the dest field
		/// </summary>
		public DestinationField this[string index] {
			get {
				// Linear scan where the first entry with a matching name wins, so a duplicated
				// name hides its later entries; an unknown name gives null.
				foreach(DestinationField itm in forFields) {
					if(itm.name == index) return itm;
				}
				return null;
			}
		}

        /// <summary>
        /// generate a basic rule set
        /// </summary>
        public static void TestInit() {
            try {
                ConversionRules rule = new ConversionRules();
                rule.description = "Sugar2Outlook";
                rule.forModule = "Contacts";

                DestinationField f = new DestinationField();
                f.name = "FirstName";
                {
                    CopyRule r = new CopyRule();
                    r.srcField = "first_name";
                    f.rule = r;
                }
                DestinationField f2 = new DestinationField();
                f2.name = "ComplexName";
                {
                

                    ExprRule r2 = new ExprRule();
                    // This is sample text that is only serialized here and never compiled.
                    r2.scriptText = "78\n\ta=8;\"q\"<wah>";
                    f2.rule = r2;
                }
                rule.forFields = new DestinationField[] { f, f2 };

                XmlSerializer serializer = new XmlSerializer(typeof(ConversionRules));
                // File.Create uses a path relative to the current working directory and overwrites
                // an existing file; any failure in this method is only logged.
                Stream outf = File.Create("Outlook2Sugar.xml");
                serializer.Serialize(outf, rule);
                outf.Close();


            } catch (Exception ex) {
                log.Error("TestInit:", ex);
            }
        }

        public void Init() {
            // An empty or missing ToModule attribute means the conversion stays inside the same
            // module.
            if (String.IsNullOrEmpty(toModule)) {
                toModule = forModule;
            }
            // "2" is the action used when the Action attribute is empty or missing.
            if (String.IsNullOrEmpty(conversionAction)) 
                conversionAction = "2";
            // Each field must already have a non-null rule; this back-link is what lets a rule
            // reach codeNamespaces during Apply.
            foreach (DestinationField dest in forFields) {
                dest.rule.RuleSet = this;
            }
        }
        /// <summary>
        /// These are static, so each slot is shared by the whole process rather than held per
        /// instance.
        /// </summary>
        public static ConversionRules contactsSugar2Outlook;
        public static ConversionRules contactsOutlook2Sugar;
        public static ConversionRules accountsSugar2Outlook;
        public static ConversionRules accountsOutlook2Sugar;
	}
}
