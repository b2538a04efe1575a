/*
 * A field rule that computes its value by handing scriptText, the source and destination items,
 * and the owning set's codeNamespaces to ExpressionEngine. On success it stores the result under
 * the field's name and returns true. On any exception it logs the error, keeps a message in
 * LastError and returns false. It requires RuleSet to have been set by ConversionRules.Init.
 */
using System;
using System.Xml.Serialization;
using VALRABEX.Common.Model;
using System.Xml;
using System.Reflection;

namespace VALRABEX.Common.Sync {
	/// <summary>
	/// Conversion by script
	/// </summary>
	public class ExprRule : Rule {
        private static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		
		[XmlElement("ScriptText")]
		public string scriptText = "";

        /// <summary>
        /// Convenience property
        /// </summary>
        [XmlIgnore]
        public ConversionRules ConversionRules { get; set; }

		public ExprRule() {
		}


        public override string ToString() {
			return scriptText;
		}

        public override bool Apply(DestinationField fld, DataItem dest, DataItem src) {
			try {

                // The script text is also the engine's cache key, so rules with identical text
                // share one compiled assembly; a null codeNamespaces is passed as empty.
                object ret = ExpressionEngine.Evaluate(this.ToString(), src, dest, RuleSet.codeNamespaces ?? "", fld.binCacheFolder);

                if (ConversionRules.VerboseRules) {
                    log.Debug("Field:" + fld.name + " Result:" + VALRABEX.Common.Util.LimitString("" + ret, 64, false));
                }

                dest[fld.name] = ret;
                return true;
            } catch (Exception ex) {
                string err = "Error: " + ex.Message + " in rule for :" + fld.name + "\nRule text:\n" + fld.rule + "\n";
                
                log.Error("Problem applying rule for :"+fld.name+"\n Rule text:\n"+fld.rule+"\n", ex);

                this.LastError = err;
			}
			return false;

		}
		
	}
}
