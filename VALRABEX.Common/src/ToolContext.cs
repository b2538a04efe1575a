using System;
using System.Collections.Generic;
using VALRABEX.Common.Model;
using VALRABEX.Common.License;

namespace VALRABEX.Common {
	public class ToolContext {
		/// <summary>
		/// Options for VALRABEX AddIn
		/// </summary>
		public ToolContextOptions AddInOptions { get; set; }

		/// <summary>
		/// Options for CRM
		/// </summary>
		public ToolContextOptions CrmOptions { get; set; }

		/// <summary>
		/// Options for mail system
		/// </summary>
		public ToolContextOptions MailOptions { get; set; }

		/// <summary>
		/// Options of the hosting program, as the CRM backend factory hands them on
		/// </summary>
		public static ToolContextOptions GlobalOptions { get; set; }

		/// <summary>
		/// AddIn wrapper instance
		/// </summary>
		public AddInWrapper AddInWrapper { get; set; }

		/// <summary>
		/// CRM connector instance
		/// </summary>
		public CrmWrapper CrmWrapper { get; set; }

        /// <summary>
        /// Mail backend instance
        /// </summary>
        public BackendWrapper MailWrapper { get; set; }

		/// <summary>
		/// Root repository directory
		/// </summary>
		public List<string> RepositoryLoadRoots { get; set; }

		/// <summary>
		/// Root for data
		/// </summary>
		public List<string> DataLoadRoots { get; set; }

		/// <summary>
		/// Root for license
		/// </summary>
		public List<string> LicenseLoadRoots { get; set; }

        /// <summary>
        /// The event is static, so handlers receive every context's license-missing notices and tc
        /// identifies the source.
        /// </summary>
        public delegate void OnLicenseMissingDelegate(ToolContext tc, string message);
        public static event OnLicenseMissingDelegate OnLicenseMissing;
        public static void FireLicenseMissing(ToolContext tc, string message) {
          if (OnLicenseMissing != null) OnLicenseMissing(tc, message);
        }


    public string AnyOptionS(string key) {
			// Lookup precedence is mail options, then CRM options, then add-in options. The first
			// set containing the key wins, even when a later set holds a different value.
			if (MailOptions != null && MailOptions.ContainsKey(key)) return MailOptions.S(key);
			else if (CrmOptions != null && CrmOptions.ContainsKey(key)) return CrmOptions.S(key);
			else if (AddInOptions != null && AddInOptions.ContainsKey(key)) return AddInOptions.S(key);
			// A key found in none of the sets gives "" here, false for AnyOptionB, -1 for
			// AnyOptionI and null for AnyOptionE; callers cannot tell these apart from stored
			// values.
			return "";
		}

		public bool AnyOptionB(string key) {
			if (MailOptions != null && MailOptions.ContainsKey(key)) return MailOptions.B(key);
			else if (CrmOptions != null && CrmOptions.ContainsKey(key)) return CrmOptions.B(key);
			else if (AddInOptions != null && AddInOptions.ContainsKey(key)) return AddInOptions.B(key);
			return false;
		}

		public int AnyOptionI(string key) {
			if (MailOptions != null && MailOptions.ContainsKey(key)) return MailOptions.I(key);
			else if (CrmOptions != null && CrmOptions.ContainsKey(key)) return CrmOptions.I(key);
			else if (AddInOptions != null && AddInOptions.ContainsKey(key)) return AddInOptions.I(key);
			return -1;
		}

		public object AnyOptionE(Type enumType, string key) {
			if (MailOptions != null && MailOptions.ContainsKey(key)) return MailOptions.E(enumType, key);
			else if (CrmOptions != null && CrmOptions.ContainsKey(key)) return CrmOptions.E(enumType, key);
			else if (AddInOptions != null && AddInOptions.ContainsKey(key)) return AddInOptions.E(enumType, key);
			return null;
		}

		/// <summary>
		/// Create connections to objects (contact, projects service and singly users list)
		/// </summary>
		/// <returns>True if succeeded</returns>
		public virtual bool InitConnections(bool silent) {
			return true;
		}

		public virtual String Url { 
			// Unlike the AnyOption methods, Url and Login read only AddInOptions, with no null
			// check on it.
			get { return AddInOptions.S("url"); } 
		}

		public virtual String Login { 
			get { return AddInOptions.S("login"); } 
		}

		/// <summary>
		/// Arrangment for ResourceWrapper
		/// </summary>
		public Type ResourceWrapper { get; set; }

		/// <summary>
		/// For any user-tags
		/// </summary>
		public object ContextTag { get; set; }

		/// <summary>
		/// Tags for addons
		/// </summary>
		public Dictionary<string, object> Tags = new Dictionary<string, object>();
	}
}
