/*
 * Defines how one destination column of a synchronized item gets its value, and keeps loaded
 * assemblies in a shared cache. A DestinationField, read from XML, holds a Rule and passes it
 * itself along with the destination and source items. CopyRule copies one named source value
 * across. AssemblyCache is a process-wide, string-keyed table with no removal.
 */
using System.Collections;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using VALRABEX.Common.Model;
using VALRABEX.Common;
using ILog = log4net.ILog;

namespace VALRABEX.Common.Sync {
	/// <summary>
	/// DestinationField defines the destination of each row(column
	/// name) and could provide the rule itself.
	/// </summary>
	public class DestinationField {		
		[XmlAttribute("Name")] public string name;
        [XmlAttribute("requiresId")]   public bool requiresId;
        [XmlAttribute("stopOnError")]  public bool stopOnError;
        public Rule rule=null;
        public string binCacheFolder;
        
        /// <summary>
        /// Returns false without touching dest when no rule is configured; otherwise returns the
        /// rule's own result.
        /// </summary>
        public bool Apply(DataItem dest,DataItem src) {
            return rule != null && rule.Apply(this,dest,src);
		}

		public DestinationField() {
		}		
	}	

	/// <summary>
	/// For ExprRule operation mechanism see next link:
	/// http://msdn2.microsoft.com/en-us/library/1w3tz980(production).aspx
	/// </summary>
    [XmlInclude(typeof(CopyRule))]
	[XmlInclude(typeof(ExprRule))]
	public abstract class Rule {
        /// <summary>
        /// RuleSet and LastError are runtime state and are left out of XML.
        /// </summary>
        [XmlIgnore] 
		public ConversionRules RuleSet { get; set; }
        [XmlIgnore] 
		public string LastError { get; set; }

		public abstract bool Apply(DestinationField fld,DataItem dest,DataItem src);

		protected Rule() { }

        static ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);
    }

	public class CopyRule : Rule {
		[XmlAttribute("Src")] public string srcField;

		public override bool Apply(DestinationField fld, DataItem dest,DataItem src) {
			// Writes the source value under the field's Name, even when the source has no such
			// value, and always reports success.
			dest[fld.name]=src[srcField];
			return true;
		}

		static ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);
    }

    public class AssemblyCache {
        static Hashtable assemblies=new Hashtable();
        
        private AssemblyCache() {
        }

       	public static bool ContainsKey(string key) {
       		return assemblies.ContainsKey(key);
       	}

       	/// <summary>
       	/// Hashtable.Add throws on an existing key, so check ContainsKey first; GetAssembly returns
       	/// null for an unknown key.
       	/// </summary>
       	public static void Add(Assembly ass, string key) {
       		assemblies.Add(key,ass);	       				       	
       	}

       	public static Assembly GetAssembly(string key) {
       		return (Assembly)assemblies[key];	       				       	
       	}       	       	
    }
}
