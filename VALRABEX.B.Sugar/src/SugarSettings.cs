/*
 * Holds the connection, authentication, proxy and synchronization options for a CRM client, with
 * defaults set in the constructor. Values persist two ways: fields marked as XML attributes go
 * through XML serialization, while Load and Save copy most fields to and from a per-user registry
 * key, and Load also reads a few policy values from a machine-wide key. The shortcut properties
 * expose selected fields with display attributes for a property-browsing UI. The Password setter
 * passes input through SetPassword, whose result depends on useLDAP and LDAPAuthKey being set
 * first. S, ContainsKey and Set reach public fields by name through reflection, using the integer
 * value of enums.
 */
#region Using

using System;
using System.Collections;
using System.ComponentModel;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;
using VALRABEX.Common;
using VALRABEX.Common.Locale;
using VALRABEX.Common.Model;
using LorroRiaTools;
using Microsoft.Win32;
using log4net;
using System.Reflection;

#endregion

namespace VALRABEX.B.Sugar {
	#region SugarSettings
	public class SugarSettings : ToolContextOptions {
		/// <summary>
		/// Logger for the declaring type; SetPassword writes a debug line through it before
		/// encrypting.
		/// </summary>
		private static readonly ILog log=LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		#region Serializable Attributes
		/// <summary>
		/// Fields with XmlAttribute are written as XML attributes under the given names; XmlIgnore
		/// fields stay out of the XML and live only in memory or in the registry through Load and
		/// Save.
		/// </summary>
		[XmlAttribute(@"Address")]
		public string address;
		[XmlAttribute(@"Name")]
		public string name;
		/// <summary>
		/// Holds the already-transformed password from SetPassword (a GMTools.MMD result, the plain
		/// input, or hex ciphertext). Serialization reads and writes this field directly, so
		/// deserialization does not transform it again.
		/// </summary>
		[XmlAttribute(@"Password")]
		public string password;
		[XmlAttribute(@"UseLDAP")]
		public bool useLDAP;
		[XmlAttribute(@"LDAPAuthKey")]
		public string LDAPAuthKey;
		[XmlAttribute(@"ProtocolVersion")]
		public ProtocolVersion protocolVersion;
		[XmlAttribute(@"DBType")]
		public DBType dbType;
		/// <summary>
		/// Semicolon-delimited list where each entry is wrapped as ";name;", maintained by
		/// SelectModule and IsModuleSelected.
		/// </summary>
		[XmlIgnore]
		public String checkedModules;
		[XmlIgnore]
		public String checkedActivities;
		[XmlIgnore]
		public bool myOnly;
		[XmlIgnore]
		public bool todayOnly;
		[XmlIgnore]
		public bool playSound;
		[XmlIgnore]
		public bool skipAttendees;
		[XmlIgnore]
		public bool winmailProtection;
		[XmlIgnore]
		public bool publicContactsFolder;
		[XmlIgnore]
		public int remindIn;
		[XmlIgnore]
		public int refreshIn;
		[XmlAttribute(@"Culture")]
		public string culture;
		[XmlAttribute(@"HttpAuth")]
		public bool httpAuth;
		[XmlAttribute(@"HttpAuthUser")]
		public string httpUser;
		[XmlAttribute(@"HttpAuthPassword")]
		public string httpPassword;
		[XmlAttribute(@"Expect100Continue")]
		public bool expect100Continue;
		[XmlAttribute(@"HttpProxy")]
		public bool httpProxy;
		[XmlAttribute(@"HttpProxyServer")]
		public string httpProxyServer;
		[XmlAttribute(@"HttpProxyPort")]
		public int httpProxyPort;
		[XmlAttribute(@"HttpProxyUser")]
		public string httpProxyUser;
		[XmlAttribute(@"HttpProxyPassword")]
		public string httpProxyPassword;
		[XmlAttribute(@"ForceReLogin")]
		public bool forceReLogin;
		[XmlAttribute(@"EnableSyncExtension")]
		public bool enableSyncExtension;
		[XmlAttribute(@"EnableCRMLicenseValidation")]
		public bool enableCRMLicenseValidation;
		[XmlAttribute(@"OutlookCallsCategories")]
		public string outlookCallsCategories;
		[XmlAttribute(@"SynchOutlookCategories")]
		public string synchOutlookCategories;
		[XmlAttribute(@"SynchSugarCategories")]
		public string synchSugarCategories;
		[XmlAttribute(@"SynchSugarSkipCategories")]
		public string synchSugarSkipCategories;
		[XmlAttribute(@"DisableSsl3")]
		public bool disableSsl3;
		[XmlIgnore]
		public string outlookSynchFolderEntryId;
		[XmlIgnore]
		public string outlookSynchFolderStoreId;
		[XmlIgnore]
		public string outlookSynchFolderPath;
		[XmlIgnore]
		public String checkedUsers;
		[XmlIgnore]
		public SynchContacts synchContactsMode;
		[XmlIgnore]
		public SynchContactsAccounts synchContactsAccountsMode;
		[XmlIgnore]
		public bool forceFullSync;
		[XmlIgnore]
		public DateTime synchActivitiesMinDate;
		[XmlIgnore]
		public string assignArchivingCategories;
		[XmlIgnore]
		public SynchAttendeesO2SEnum synchAttendeesO2SMode;
		[XmlIgnore]
		public SynchAttendeesS2OEnum synchAttendeesS2OMode;
		[XmlAttribute(@"DumpSoap")]
		public bool dumpSoap;
		[XmlIgnore]
		public bool newEmailHashAlgorithm;
		[XmlIgnore]
		public bool autoArchivingEnabled;
		[XmlIgnore]
		public bool skipEmailHashSearch;
		[XmlIgnore]
		public bool enableVisualStyles;
		[XmlIgnore]
		public bool skipItemCount;
		[XmlIgnore]
		public bool skipSudoCheck;
		[XmlAttribute(@"SoapFilter")]
		public string soapFilter;
		/// <summary>
		/// Defaults to "1" in the constructor, but Load sets it to an empty string when the
		/// registry holds no value.
		/// </summary>
		[XmlAttribute(@"TeamId")]
		public string team_id;
		[XmlIgnore]
		public bool archiveFileAsDocument;
		/// <summary>
		/// These archive fields are policy values that are reset and reread from the machine-wide
		/// key on each Load and are not written by Save.
		/// </summary>
		[XmlIgnore]
		public string archiveFileAsDocumentCategoryFieldId="category_id";
		[XmlIgnore]
		public string archiveFileAsDocumentSubCategoryFieldId="subcategory_id";
		[XmlIgnore]
		public bool archiveFileAsDocumentSubCategoryFieldLinked;
		[XmlIgnore]
		public bool prependWildcardToSearch;
		#endregion

		#region Shortcut Properties
		[XmlIgnore]
		[DisplayName("CRM URL")]
		public string URL {
			get { return address; }
			set {
				String u=value ?? "";
				if(u.IndexOf("/soap.php")>0) {
					u=u.Substring(0, u.IndexOf("/soap.php"));
				}
				if(u.IndexOf("/index.php")>0) {
					u=u.Substring(0, u.IndexOf("/index.php"));
				}
				u=u.TrimEnd(new Char[] {'/'})+"/";

				address=u;
			}
		}
		[XmlIgnore]
		[DisplayName("CRM Login")]
		public string Login {
			get { return name; }
			set { name=value; }
		}
		/// <summary>
		/// The setter routes through SetPassword, so the stored value depends on UseLDAP and
		/// LDAPAuthenticationKey at the moment of assignment; set those first. XmlIgnore keeps this
		/// transformation out of deserialization, which fills the password field instead.
		/// </summary>
		[PasswordPropertyText(true)]
		[XmlIgnore]
		[DisplayName("CRM Password")]
		public string Password {
			get { return password; }
			set { SetPassword(value); }
		}
		/// <summary>
		/// Upper bound that IsProtocolSupported compares requested versions against.
		/// </summary>
		[XmlIgnore]
		[Category("HTTP")]
		[DisplayName("Protocol")]
		[Description("Max protocol version allowed for communication")]
		public ProtocolVersion ProtocolMaxVersion {
			get { return protocolVersion; }
			set { protocolVersion=value; }
		}
		[Category("HTTP")]
		[DisplayName("DB Type")]
		[Description("CRM DB Type")]
		public DBType CrmDBType {
			get { return dbType; }
			set { dbType=value; }
		}
		[XmlIgnore]
		[Category("Basic Authentication")]
		[DisplayName("HTTP Auth Enable")]
		public bool HttpAuth {
			get { return httpAuth; }
			set { httpAuth=value; }
		}
		[XmlIgnore]
		[Category("Basic Authentication")]
		[DisplayName("HTTP Auth User")]
		public string HttpUser {
			get { return httpUser; }
			set { httpUser=value; }
		}
		[XmlIgnore]
		[PasswordPropertyText(true)]
		[Category("Basic Authentication")]
		[DisplayName("HTTP Auth Password")]
		public string HttpPassword {
			get { return httpPassword; }
			set { httpPassword=value; }
		}
		[XmlIgnore]
		[Category("HTTP")]
		[DisplayName("Use Expect-100-Continue")]
		public bool Expect100Continue {
			get { return expect100Continue; }
			set { expect100Continue=value; }
		}
		[XmlIgnore]
		[Category("HTTP")]
		[DisplayName("Force Re-Login")]
		[Description("Let synchronizer login for every operation. Don't cache connections (slower operation and more CRM server load).")]
		public bool ForceReLogin {
			get { return forceReLogin; }
			set { forceReLogin=value; }
		}
		[XmlIgnore]
		[Category("HTTP")]
		[DisplayName("Enable FastSync Extension")]
		[Description("Use LorroRia FastSync extension. Requires 'gmsync' module to be installed for a given SugarCRM instance.")]
		public bool EnableSyncExtension {
			get { return enableSyncExtension; }
			set { enableSyncExtension=value; }
		}
		/// <summary>
		/// Browsable(false) hides this option from the property UI, while it remains settable in
		/// code and persisted as an XML attribute.
		/// </summary>
		[XmlIgnore]
		[Category("HTTP")]
		[Browsable(false)]
		[DisplayName("CRM License Validation")]
		[Description("Enable CRM-based license validation (requires gmsync module to be installed)")]
		public bool EnableCRMLicenseValidation {
			get { return enableCRMLicenseValidation; }
			set { enableCRMLicenseValidation=value; }
		}
		[XmlIgnore]
		[Category("HTTP")]
		[DisplayName("Disable SSL3")]
		[Description("Don't allow SSL3 connections. This may be needed to access servers with the patch for the POODLE exploit.")]
		public bool DisableSsl3 {
			get { return disableSsl3; }
			set { disableSsl3=value; }
		}
		[XmlIgnore]
		[Category("Web Proxy")]
		[DisplayName("Proxy Enabled")]
		public bool HttpProxy {
			get { return httpProxy; }
			set { httpProxy=value; }
		}
		[XmlIgnore]
		[Category("Web Proxy")]
		[DisplayName("Proxy Address")]
		public string HttpProxyServer {
			get { return httpProxyServer; }
			set { httpProxyServer=value; }
		}
		[XmlIgnore]
		[Category("Web Proxy")]
		[DisplayName("Proxy Port")]
		public int HttpProxyPort {
			get { return httpProxyPort; }
			set { httpProxyPort=value; }
		}
		[XmlIgnore]
		[Category("Web Proxy")]
		[DisplayName("Proxy User")]
		public string HttpProxyUser {
			get { return httpProxyUser; }
			set { httpProxyUser=value; }
		}
		[XmlIgnore]
		[PasswordPropertyText(true)]
		[Category("Web Proxy")]
		[DisplayName("Proxy Password")]
		public string HttpProxyPassword {
			get { return httpProxyPassword; }
			set { httpProxyPassword=value; }
		}
		[XmlIgnore]
		[Category("LDAP")]
		[DisplayName("Use LDAP")]
		public bool UseLDAP {
			get { return useLDAP; }
			set { useLDAP=value; }
		}
		[XmlIgnore]
		[Category("LDAP")]
		[DisplayName("LDAP Key")]
		[Description("Optional LDAP Auth Key")]
		public string LDAPAuthenticationKey {
			get { return LDAPAuthKey; }
			set { LDAPAuthKey=value; }
		}
		/// <summary>
		/// Auto-property hidden from the UI, excluded from XML and not written by Save.
		/// </summary>
		[XmlIgnore]
		[Browsable(false)]
		public Boolean FastConnect { get; set; }
		public override String ToString() {
			return name+"@"+address;
		}
		#endregion


		/// <summary>
		/// Most-recently-used CRM items, newest first, held as CrmItemInfo objects.
		/// SetLastSugarItem keeps at most MAX_ARRAY_SIZE of them, and Load and Save map them to
		/// numbered ItemN, ItemIdN and ItemTypeN registry values.
		/// </summary>
		[XmlIgnore]
		public ArrayList lastSugarItems=new ArrayList();
		/// <summary>
		/// Static, so all instances share it; the constructor reassigns the same value.
		/// </summary>
		static int MAX_ARRAY_SIZE=30;

		/// <summary>
		/// Stored in the registry as its integer value, so reordering members changes the meaning
		/// of saved settings.
		/// </summary>
		public enum DBType {
			AutoDetect,
			MySQL,
			MSSQL,
			Oracle
		}

		/// <summary>
		/// Member order defines the ranking used by IsProtocolSupported (SoapV1 is 0, SoapV4_1 is
		/// 6), and the registry stores that integer. New versions therefore go at the end, in
		/// ascending order.
		/// </summary>
		public enum ProtocolVersion {		// int values should matter
			SoapV1,
			SoapV2,
			SoapV2_1,
			SoapV3,
			SoapV3_1,
			SoapV4,
			SoapV4_1
		}

		/// <summary>
		/// Like the other option enums, persisted by integer value, so member order matters.
		/// </summary>
		public enum SynchAttendeesO2SEnum {
			DoNotSyncAttendees,
			FindAttendees,
			FindCreateAttendees
		}

		public enum SynchAttendeesS2OEnum {
			DoNotSyncAttendees,
			SyncAttendees
		}

		public enum SynchContacts {
			SCAllMy,
			SCSyncToOutlook,
			SCAll
		}

		public enum SynchContactsAccounts {
			SCAIgnoreAccounts,
			SCASearchMatching,
			SCASearchAndCreate
		}

		/// <summary>
		/// Sets defaults for a fresh instance. When the per-user key exists, Load overwrites most
		/// of them; XML deserialization overwrites the attribute fields.
		/// </summary>
		public SugarSettings():base() {
			address="http://sugarcrm/";
			password=name="";
			useLDAP=false;
			LDAPAuthKey="";
			MAX_ARRAY_SIZE=30;
			checkedModules="";
			checkedUsers="";
			// Seeds the delimited activity list so Calls and Meetings start selected.
			checkedActivities=";Calls;Meetings;";
			culture=null;
			httpAuth=false;
			httpUser="";
			httpPassword="";
			protocolVersion=ProtocolVersion.SoapV4_1;
			dbType=DBType.AutoDetect;
			expect100Continue=false;
			httpProxy=false;
			httpProxyServer="";
			httpProxyPort=8080;
			httpProxyUser="";
			httpProxyPassword="";
			forceReLogin=false;
			enableSyncExtension=false;
			enableCRMLicenseValidation=false;
			forceFullSync=false;
			synchActivitiesMinDate=new DateTime(2001, 1, 2);
			assignArchivingCategories="";
			dumpSoap=false;
			newEmailHashAlgorithm=true;
			autoArchivingEnabled=false;
			skipEmailHashSearch=true;
			enableVisualStyles=true;
			skipItemCount=false;
			soapFilter="[^\\x09\\x0A\\x0D\\x20-\\uD7FF\\uE000-\\uFFFD\\uD800-\\uDFFF]|[\\uD800-\\uDBFF](?![\\uDC00-\\uDFFF])|(?<![\\uD800-\\uDBFF])[\\uDC00-\\uDFFF]|\\&\\#x\\d\\;";
			// The same expression serves as the fallback for this value in Load.
			outlookCallsCategories=ml.ml_string(123, "Phone Call");
			synchOutlookCategories="";
			synchSugarCategories="";
			synchSugarSkipCategories="";
			disableSsl3=true;	// better safe than sorry... 
			outlookSynchFolderEntryId="";
			outlookSynchFolderStoreId="";
			outlookSynchFolderPath="";
			myOnly=true;
			winmailProtection=false;
			publicContactsFolder=false;
			todayOnly=true;
			playSound=true;
			skipAttendees=true;
			remindIn=0;
			refreshIn=0;
			synchContactsMode=SynchContacts.SCAllMy;
			synchContactsAccountsMode=SynchContactsAccounts.SCASearchMatching;
			team_id="1";    // This should be the default on Sugar
		}

		/// <summary>
		/// Compares enum ordinals. With the default SoapV4_1 (6), asking about SoapV3 (3) returns
		/// true; with SoapV2_1 (2) configured, SoapV3 returns false.
		/// </summary>
		public bool IsProtocolSupported(ProtocolVersion pv) {
			return (int)protocolVersion>=(int)pv;
		}

		/// <summary>
		/// Selecting appends ";name;" only when the token is absent: on an empty list, selecting A
		/// then B gives ";A;;B;". Deselecting A then removes every ";A;" occurrence, leaving ";B;".
		/// </summary>
		public void SelectModule(string name, bool select) {
			if(select) {
				if(!IsModuleSelected(name)) {
					checkedModules=checkedModules+";"+name+";";
				}
			} else {
				string tofind=";"+name+";";
				checkedModules=checkedModules.Replace(tofind, "");
			}
		}

		/// <summary>
		/// Searches for the wrapped token, so "Call" does not match an entry stored as ";Calls;".
		/// </summary>
		public bool IsModuleSelected(string name) {
			return (checkedModules.IndexOf(";"+name+";")!=-1);
		}

		/// <summary>
		/// Same token scheme as SelectModule, applied to user ids in checkedUsers.
		/// </summary>
		public void SelectUser(String id, bool select) {
			if(select) {
				if(!IsUserSelected(id)) {
					checkedUsers=checkedUsers+";"+id+";";
				}
			} else {
				String tofind=";"+id+";";
				checkedUsers=checkedUsers.Replace(tofind, "");
			}
		}

		public bool IsUserSelected(String id) {
			return (checkedUsers.IndexOf(";"+id+";")!=-1);
		}

		/// <summary>
		/// Splits on ';' and drops the empty pieces that doubled delimiters produce, so ";1;;abc;"
		/// yields {"1","abc"} and an empty list yields an empty array.
		/// </summary>
		public String[] GetSelectedUsers() {
			String[] ret;
			String[] users=checkedUsers.Split(new Char[] {';'});
			ArrayList arrList=new ArrayList();
			for(int i=0;i<users.Length; i++) {
				if(users[i].Length>0) {
					arrList.Add(users[i]);
				}
			}
			ret=(String[])arrList.ToArray(typeof(String));
			return ret;
		}

		/// <summary>
		/// Same token scheme as SelectModule, applied to checkedActivities.
		/// </summary>
		public void SelectActivity(string name, bool select) {
			if(select) {
				if(!IsActivitySelected(name)) {
					checkedActivities=checkedActivities+";"+name+";";
				}
			} else {
				string tofind=";"+name+";";
				checkedActivities=checkedActivities.Replace(tofind, "");
			}
		}

		public bool IsActivitySelected(string name) {
			return (checkedActivities.IndexOf(";"+name+";")!=-1);
		}

		/// <summary>
		/// Reads the per-user key; if it is absent, current values remain (constructor defaults on
		/// a fresh instance). Each value falls back to the given default when missing. Flags are
		/// compared to "1" through ToString, while numeric and enum values are unboxed with an int
		/// cast, so those must be stored as integer values, as Save writes them.
		/// </summary>
		public virtual void Load() {
			RegistryKey r=Registry.CurrentUser.OpenSubKey("Software\\LorroRia\\SugarOutlook");
			if(r!=null) {
				address=r.GetValue("address", "http://sugarcrm/").ToString();
				name=r.GetValue("name", "").ToString();
				password=r.GetValue("pwd", "").ToString();
				useLDAP=(r.GetValue("useLDAP", "0").ToString().Equals("1"));
				LDAPAuthKey=r.GetValue("LDAPAuthKey", "").ToString();
				checkedModules=r.GetValue("checkedModules", ";Accounts;Contacts;").ToString();
				checkedUsers=r.GetValue("checkedUsers", ";1;").ToString();
				checkedActivities=r.GetValue("checkedActivities", ";Calls;Meetings;").ToString();
				// Assigned only when the value exists, so a missing value keeps the current
				// culture instead of clearing it.
				Object c=r.GetValue("culture");
				if(c!=null) {
					culture=""+c;
				}
				httpAuth=r.GetValue("httpAuth", "0").ToString().Equals("1");
				httpUser=r.GetValue("httpUser", "").ToString();
				httpPassword=r.GetValue("httpPassword", "").ToString();
				// A missing value falls back to SoapV2_1 here, not to the constructor's SoapV4_1.
				protocolVersion=(ProtocolVersion)(int)r.GetValue("protocolVersion", (int)ProtocolVersion.SoapV2_1);
				dbType=(DBType)(int)r.GetValue("dbType", (int)DBType.AutoDetect);
				expect100Continue=(r.GetValue("expect100Continue", "0").ToString().Equals("1"));
				httpProxy=r.GetValue("httpProxy", "0").ToString().Equals("1");
				httpProxyServer=r.GetValue("httpProxyServer", "").ToString();
				httpProxyPort=(int)r.GetValue("httpProxyPort", 8080);
				httpProxyUser=r.GetValue("httpProxyUser", "").ToString();
				httpProxyPassword=r.GetValue("httpProxyPassword", "").ToString();
				outlookCallsCategories=r.GetValue("outlookCallsCategories", ml.ml_string(123, "Phone Call")).ToString();
				synchOutlookCategories=r.GetValue("synchOutlookCategories", "").ToString();
				synchSugarCategories=r.GetValue("synchSugarCategories", "").ToString();
				synchSugarSkipCategories=r.GetValue("synchSugarSkipCategories", "").ToString();
				disableSsl3=r.GetValue("disableSsl3", "1").ToString().Equals("1");
				outlookSynchFolderEntryId=r.GetValue("outlookSynchFolderEntryId", "").ToString();
				outlookSynchFolderStoreId=r.GetValue("outlookSynchFolderStoreId", "").ToString();
				outlookSynchFolderPath=r.GetValue("outlookSynchFolderPath", "").ToString();
				forceFullSync=r.GetValue("forceFullSync", "0").ToString().Equals("1");
				// Concatenating with "" turns a missing value into an empty string before it
				// reaches DTUtils.parseSugarDate.
				synchActivitiesMinDate=DTUtils.parseSugarDate(""+r.GetValue("synchActivitiesMinDate"));
				assignArchivingCategories=r.GetValue("assignArchivingCategories", "").ToString();
				dumpSoap=r.GetValue("dumpSoap", "0").ToString().Equals("1");
				newEmailHashAlgorithm=r.GetValue("newEmailHashAlgorithm", "1").ToString().Equals("1");
				autoArchivingEnabled=r.GetValue("autoArchivingEnabled", "0").ToString().Equals("1");
				skipEmailHashSearch=r.GetValue("skipEmailHashSearch", "1").ToString().Equals("1");
				enableVisualStyles=r.GetValue("enableVisualStyles", "0").ToString().Equals("1");
				skipItemCount=r.GetValue("skipItemCount", "0").ToString().Equals("1");
				myOnly=((int)r.GetValue("myOnly", 1))!=0;
				winmailProtection=((int)r.GetValue("winmailProtection", 0))!=0;
				publicContactsFolder=((int)r.GetValue("publicContactsFolder", 0))!=0;
				todayOnly=((int)r.GetValue("todayOnly", 1))!=0;
				playSound=((int)r.GetValue("playSound", 1))!=0;
				skipAttendees=((int)r.GetValue("skipAttendees", 1))!=0;
				remindIn=(int)r.GetValue("remindIn", 0);
				refreshIn=(int)r.GetValue("refreshIn", 0);
				synchContactsMode=(SynchContacts)(int)r.GetValue("synchContactsMode", (int)SynchContacts.SCAllMy);
				synchContactsAccountsMode=(SynchContactsAccounts)(int)r.GetValue("synchContactsAccountsMode", (int)SynchContactsAccounts.SCASearchMatching);
				team_id=r.GetValue("team_id", "").ToString();
				// Reads up to MAX_ARRAY_SIZE numbered entries and stops at the first index whose
				// name or id is empty, so entries after a gap are ignored. Items are appended to
				// lastSugarItems in stored order, which Save writes newest first.
				for(int i=0;i<MAX_ARRAY_SIZE; i++) {
					String itemName, id, type;
					itemName=r.GetValue("Item"+i, "").ToString();
					id=r.GetValue("ItemId"+i, "").ToString();
					type=r.GetValue("ItemType"+i, "").ToString();
					if(itemName.Length==0 || id.Length==0) {
						break;
					}
					CrmItemInfo crmItemInfo=new CrmItemInfo();
					crmItemInfo.name=itemName;
					crmItemInfo.id=id;
					crmItemInfo.itemType=type;
					lastSugarItems.Add(crmItemInfo);
				}//for
			}
			// global settings (Policies)
			archiveFileAsDocument=false;
			archiveFileAsDocumentCategoryFieldId="category_id";
			archiveFileAsDocumentSubCategoryFieldId="subcategory_id";
			archiveFileAsDocumentSubCategoryFieldLinked=false;
			// Policy fields were reset just above, so without the machine key they take those
			// defaults regardless of earlier values.
			r=Registry.LocalMachine.OpenSubKey("Software\\LorroRia\\SugarOutlook");
			if(r!=null) {
				archiveFileAsDocument=r.GetValue("archiveFileAsDocument", "0").ToString().Equals("1");
				archiveFileAsDocumentCategoryFieldId=r.GetValue("archiveFileAsDocumentCategoryFieldId", "category_id").ToString();
				archiveFileAsDocumentSubCategoryFieldId=r.GetValue("archiveFileAsDocumentSubCategoryFieldId", "subcategory_id").ToString();
				archiveFileAsDocumentSubCategoryFieldLinked=r.GetValue("archiveFileAsDocumentSubCategoryFieldLinked", "0").ToString().Equals("1");
			}//if(r...
			// Follows the same reset-then-read pattern against the machine-wide key.
			prependWildcardToSearch=false;
			r=Registry.LocalMachine.OpenSubKey("Software\\LorroRia\\SugarOutlook");
			if(r!=null) {
				prependWildcardToSearch=r.GetValue("prependWildcardToSearch", "0").ToString().Equals("1");
			}//if(r...
		}//Load()

		/// <summary>
		/// Deletes the per-user key (no error if absent) and recreates it. This ensures values not
		/// written this time, such as ItemN entries beyond the current list or culture when null,
		/// do not linger for Load. Booleans are written as integers 1 or 0, which Load reads back
		/// through ToString or an int cast.
		/// </summary>
		public virtual void Save() {
			RegistryKey r=Registry.CurrentUser;
			r.DeleteSubKey("Software\\LorroRia\\SugarOutlook", false);
			RegistryKey sk=r.CreateSubKey("Software\\LorroRia\\SugarOutlook");
			sk.SetValue("address", address);
			sk.SetValue("name", name);
			sk.SetValue("pwd", password);
			sk.SetValue("useLDAP", (useLDAP ? 1 : 0));
			sk.SetValue("LDAPAuthKey", LDAPAuthKey);
			sk.SetValue("checkedModules", checkedModules);
			sk.SetValue("checkedActivities", checkedActivities);
			if(culture!=null) {
				sk.SetValue("culture", "" + culture);
			}
			sk.SetValue("httpAuth", (httpAuth ? 1 : 0));
			sk.SetValue("httpUser", httpUser);
			sk.SetValue("httpPassword", httpPassword);
			sk.SetValue("protocolVersion", (int)protocolVersion);
			sk.SetValue("dbType", (int)dbType);
			sk.SetValue("expect100Continue", (expect100Continue ? 1 : 0));
			sk.SetValue("httpProxy", (httpProxy ? 1 : 0));
			sk.SetValue("httpProxyServer", httpProxyServer);
			sk.SetValue("httpProxyPort", httpProxyPort);
			sk.SetValue("httpProxyUser", httpProxyUser);
			sk.SetValue("httpProxyPassword", httpProxyPassword);
			sk.SetValue("outlookCallsCategories", outlookCallsCategories);
			sk.SetValue("synchOutlookCategories", synchOutlookCategories);
			sk.SetValue("synchSugarCategories", synchSugarCategories);
			sk.SetValue("synchSugarSkipCategories", synchSugarSkipCategories);
			sk.SetValue("disableSsl3", (disableSsl3 ? 1 : 0));
			sk.SetValue("outlookSynchFolderEntryId", outlookSynchFolderEntryId);
			sk.SetValue("outlookSynchFolderStoreId", outlookSynchFolderStoreId);
			sk.SetValue("outlookSynchFolderPath", outlookSynchFolderPath);
			sk.SetValue("checkedUsers", checkedUsers);
			sk.SetValue("forceFullSync", (forceFullSync ? 1 : 0));
			// Written as text through DTUtils.makeSugarDate; Load parses it back with
			// DTUtils.parseSugarDate.
			sk.SetValue("synchActivitiesMinDate", DTUtils.makeSugarDate(synchActivitiesMinDate, "0000-00-00"));
			sk.SetValue("assignArchivingCategories", assignArchivingCategories);
			sk.SetValue("dumpSoap", (dumpSoap ? 1 : 0));
			sk.SetValue("newEmailHashAlgorithm", (newEmailHashAlgorithm ? 1 : 0));
			sk.SetValue("autoArchivingEnabled", (autoArchivingEnabled ? 1 : 0));
			sk.SetValue("skipEmailHashSearch", (skipEmailHashSearch ? 1 : 0));
			sk.SetValue("enableVisualStyles", (enableVisualStyles ? 1 : 0));
			sk.SetValue("skipItemCount", (skipItemCount ? 1 : 0));
			sk.SetValue("myOnly", (myOnly ? 1 : 0));
			sk.SetValue("winmailProtection", (winmailProtection ? 1 : 0));
			sk.SetValue("publicContactsFolder", (publicContactsFolder ? 1 : 0));
			sk.SetValue("todayOnly", (todayOnly ? 1 : 0));
			sk.SetValue("playSound", (playSound ? 1 : 0));
			sk.SetValue("skipAttendees", (skipAttendees ? 1 : 0));
			sk.SetValue("remindIn", remindIn);
			sk.SetValue("refreshIn", refreshIn);
			sk.SetValue("synchContactsMode", (int)synchContactsMode);
			sk.SetValue("synchContactsAccountsMode", (int)synchContactsAccountsMode);
			sk.SetValue("team_id", team_id);
			// Writes items at indexes 0 to Count-1 in list order, newest first, matching the order
			// Load reads them back.
			for(int i=0;i<lastSugarItems.Count; i++) {
				CrmItemInfo c=(CrmItemInfo)lastSugarItems[i];
				sk.SetValue("Item"+i, c.name);
				sk.SetValue("ItemId"+i, c.id);
				sk.SetValue("ItemType"+i, c.itemType);
			}
		}//Save()

		/// <summary>
		/// ArrayList.IndexOf uses Equals, so every entry equal to info is removed before info goes
		/// to the front; [A, B, C] with B becomes [B, A, C]. Each call adds one item, so dropping a
		/// single tail entry keeps the count at most MAX_ARRAY_SIZE.
		/// </summary>
		public void SetLastSugarItem(CrmItemInfo info) {
			int index=lastSugarItems.IndexOf(info);
			while(index>=0) {
				lastSugarItems.RemoveAt(index);
				index=lastSugarItems.IndexOf(info);
			}
			lastSugarItems.Insert(0, info);
			if(lastSugarItems.Count>MAX_ARRAY_SIZE) {
				lastSugarItems.RemoveAt(lastSugarItems.Count-1);
			}
		}

		/// <summary>
		/// Applies items in array order, so the last element ends up first: {X, Y} on an empty list
		/// gives [Y, X].
		/// </summary>
		public void SetLastSugarItems(CrmItemInfo[] info) {
			for(int i=0;i<info.Length; i++) {
				SetLastSugarItem(info[i]);
			}
		}

		public string GetAddress() {
			return address.TrimEnd(new Char[] {'/'});
		}

		/// <summary>
		/// Looks up a public field by exact name through reflection (properties such as URL are not
		/// found) and returns its text. Enums become their integer first, so protocolVersion at
		/// SoapV4_1 gives "6", and booleans give "True" or "False". Unknown names and null field
		/// values both give "".
		/// </summary>
		public override String S(String id) {
			FieldInfo fi=GetType().GetField(id);
			if(fi!=null) {
				Type type=fi.FieldType;
				Object val=fi.GetValue(this);
				if(type.IsEnum)
					val=(int)val;
				return ""+val;
			}
			return "";
		}

		/// <summary>
		/// True when a public field with this exact name exists, the same lookup S uses.
		/// </summary>
		public override bool ContainsKey(String id) {
			FieldInfo fi=GetType().GetField(id);
			return fi!=null;
		}

		/// <summary>
		/// Parses value by field type. Bool and int fields take an integer converted with
		/// Convert.ChangeType, so "0" sets false and any other integer sets true; enum fields need
		/// an integer equal to a defined member's value; strings are assigned as given. Unknown
		/// names or failed parsing return false with a console message, while fields of other types
		/// are left unchanged and still return true.
		/// </summary>
		public bool Set(String name, String value) {
			bool ret=true;
			FieldInfo fi=GetType().GetField(name);
			if(fi!=null) {
				Type type=fi.FieldType;
				if(type==typeof(bool) || type==typeof(int)) {
					int v=0;
					try {
						// Text such as "true" fails int.Parse and lands in the catch, so booleans
						// must be passed as digits.
						v=int.Parse(value);
						fi.SetValue(this, Convert.ChangeType(v, type));
					} catch(Exception) {
						Console.WriteLine("Error setting option: "+name+". '"+value+"' is not a valid integer");
						ret=false;
					}
				} else if(type.IsEnum) {
					try {
						bool found=false;
						// For protocolVersion, "6" selects SoapV4_1, while "7" matches no member
						// and returns false.
						foreach(object o0 in Enum.GetValues(type)) {
							int a=0;
							a=int.Parse(value);
							if((int)o0==a) {
								fi.SetValue(this, o0);
								found=true;
							}
						}
						if(!found) {
							ret=false;
							Console.WriteLine("This value of: "+name+". Is not allowed:'"+value+"'");
						}
					} catch(Exception) {
						ret=false;
						Console.WriteLine("Error setting enum option: "+name+". '"+value+"' is not a valid integer");
					}
				} else if(type==typeof(string)) {
					fi.SetValue(this, value);
				}
			} else {
				ret=false;
				Console.WriteLine("Option not recognized: "+name);
			}
			return ret;
		}

		// Triple DES based encryption
		public String EncryptTripleDES(String text, String password) {
			// The 24-byte key is the first 24 characters of GMTools.MMD applied to the given
			// password, encoded as ASCII.
			password=GMTools.MMD(password).Substring(0, 24); // 24-byte key
			byte[] key=Encoding.ASCII.GetBytes(password);
			byte[] iv=Encoding.ASCII.GetBytes("password"); // base_convert(time(), 10, 36) == 'password' always (Since PHP 4.0.1).
			byte[] arrText=Encoding.ASCII.GetBytes(text);

			TripleDES tDes=TripleDES.Create();
			// TripleDES works on 8-byte blocks, so the IV must be exactly eight bytes, which the
			// ASCII literal above supplies.
			tDes.IV=iv;
			tDes.Key=key;
			tDes.Mode=CipherMode.CBC;
			// Zero padding fills the final block with zero bytes, so the ciphertext length is the
			// text length rounded up to a multiple of 8. Text already a multiple of 8 gets no
			// extra block, and non-ASCII characters become '?' during the ASCII encoding.
			tDes.Padding=PaddingMode.Zeros;
			byte[] encrypted=tDes.CreateEncryptor().TransformFinalBlock(arrText, 0, arrText.Length);
			String retv="";
			// Renders each byte as two lowercase hex digits, so a 16-byte ciphertext becomes a
			// 32-character string.
			foreach(byte b in encrypted) {
				retv+=string.Format("{0:x2}", b);
			}
			return retv;
		}

		/// <summary>
		/// Chooses the stored form by mode. Without LDAP, the input goes through GMTools.MMD; with
		/// LDAP and no auth key, it is kept as given; with LDAP and a key, it is Triple DES
		/// encrypted with that key and hex encoded.
		/// </summary>
		public void SetPassword(String srcpassword) {
			if(!this.useLDAP) {
				password=LorroRiaTools.GMTools.MMD(srcpassword);
				return;
			}
			if(this.LDAPAuthKey==null || this.LDAPAuthKey.Length==0) {
				password=srcpassword;
				return;
			}
			log.Debug("Encrypting password using auth key");
			password=EncryptTripleDES(srcpassword, this.LDAPAuthKey);
		}


	}
	#endregion
}
