/*
 * A facade implementing SugarWrapperIf that forwards most CRM operations to Impl, another
 * SugarWrapperIf chosen by the caller. It handles a few things itself. Impersonation ids fall back
 * to UserId. Search-module metadata is read from the ArchiveSettings.xml resource, filtered by the
 * modules Impl reports, and cached. Date and SQL date text are chosen by DbType.
 * TraceExtension.ExpectedError is raised around RelateTo. Impl must be assigned, and Init must
 * supply the ToolContext, before calls that use them.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Web.Mail;
using VALRABEX.Common;
using VALRABEX.Common.Model;
using log4net;
using log4net.Config;
using System.Reflection;
using System.Windows.Forms;

namespace VALRABEX.B.Sugar
{
	public class SugarWrapper : SugarWrapperIf
	{                
		public SugarSettings _settings = null;

		public static TimeSpan serverTimeDifference = new TimeSpan(0);

        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Backing store for ImpersonateUserId; null or empty means no impersonation and the getter
        /// falls back to UserId.
        /// </summary>
        private string impersonateUserId;
		
		/// <summary>
		/// Stays null until the first GetSearchInfo call and is never rebuilt afterwards, so later
		/// changes to the resource or to the available modules are not picked up by this instance.
		/// </summary>
		private CrmSearchInfo[] searchInfoCache = null;

		/// <summary>
		/// Static defaults shared by every instance; GetSearchInfo overwrites them from the
		/// ArchiveOptions element of ArchiveSettings.xml.
		/// </summary>
		public static string sugarSentEmailStatus = "sent";
		public static string sugarSentEmailType = "out";
		public static string sugarReceivedEmailStatus = "read";
		public static string sugarReceivedEmailType = "inbound";

        /// <summary>
        /// Selects the SQL and zero-date formats below; an unset value is KDMySQL, because that
        /// member is the enum's zero value.
        /// </summary>
        public KnownDBs DbType { get; set; }

        public String lastError;

		public ToolContext ToolContext { get; set; }


        // Sugar implementation (soap|rest)
        public SugarWrapperIf Impl { get; set; }

        public String Name { get; set; }

        /// <summary>
        /// Only Name is set here; Impl and ToolContext remain null, so a forwarding call or
        /// GetSearchInfo made before they are assigned throws NullReferenceException.
        /// </summary>
        public SugarWrapper()
        {
            Name = "SugarCRM";            
        }

        /// <summary>
        /// Stores the context that GetSearchInfo uses to open the ArchiveSettings.xml resource.
        /// </summary>
        public void Init(ToolContext tc)
        {
            this.ToolContext = tc;

        }

        public string GetCrmVersion()
        {
            return Impl.GetCrmVersion();
        }

        /// <summary>
        /// ApplyPolicy runs before Impl connects, so whatever it configures is already in place for
        /// the connection.
        /// </summary>
        public bool Connect(IWin32Window owner, bool silent)
        {
			HttpsPolicy.ApplyPolicy();
            return Impl.Connect(owner, silent);
        }

        // Added for interface compatibility.
        public bool Connect()
        {
            // The parameterless overload connects with no owner window and with silent set to
            // true.
            return Connect(null, true);
        }

        public bool Disconnect()
        {
            return Impl.Disconnect();
        }

        public bool IsConnected()
        {
            return Impl.IsConnected();
        }

        public string UserId { get; set; }

        public string ImpersonateUserLogin { get; set; }

        /// <summary>
        /// Example: with UserId "u1" and nothing assigned, the getter returns "u1"; after assigning
        /// "x" it returns "x"; assigning "" brings back "u1".
        /// </summary>
        public string ImpersonateUserId
        {
            get
            {
                if (String.IsNullOrEmpty(impersonateUserId))
                {
                    return UserId;
                }
                else
                {
                    return impersonateUserId;
                }
            }
            set { impersonateUserId = value; }
        }
        
        public bool IsUserAlreadyImpersonated()
        {
            return Impl.IsUserAlreadyImpersonated();
        }

        public bool IsSudoAvailable(string login)
        {
            return Impl.IsSudoAvailable(login);
        }

        public bool ResolveImpersonateUser()
        {
            return Impl.ResolveImpersonateUser();
        }

        /// <summary>
        /// This and the other one-line members below hand their arguments to Impl unchanged, so
        /// null handling, errors and results are whatever Impl does.
        /// </summary>
        public DataItem GetItem(string module, string id, string[] fieldNames)
        {

            return Impl.GetItem(module, id, fieldNames);
        }

        public DataItem GetItem(string module, string id)
        {
            return Impl.GetItem(module, id);
        }

        public DataItem GetItem(ModuleInfo mi, String id)
        {
            return Impl.GetItem(mi, id);
        }

        /// <summary>
        /// The overloads chain down to the eight-argument form, filling in "" for both subQuery and
        /// order_by.
        /// </summary>
        public List<DataItem> GetItems(String module, String[] fieldNames, int readOffset, int readCount, DateTime updatedSince, bool deleted)
        {
            return GetItems(module, fieldNames, readOffset, readCount, updatedSince, deleted, "");
        }
        
        public List<DataItem> GetItems(String module, String[] fieldNames, int readOffset, int readCount, DateTime updatedSince, bool deleted, String subQuery)
        {
            return GetItems(module, fieldNames, readOffset, readCount, updatedSince, deleted, subQuery, "");
        }
        
        public List<DataItem> GetItems(String module, String[] fieldNames, int readOffset, int readCount, DateTime updatedSince, bool deleted, String subQuery, String order_by)
        {
            return Impl.GetItems(module, fieldNames, readOffset, readCount, updatedSince, deleted, subQuery, order_by);
        }

        public int GetItemsCount(String module, DateTime updatedSince, bool deleted)
        {
            // Passes "" as the subQuery, matching the shorter GetItems overloads.
            return Impl.GetItemsCount(module, updatedSince, deleted, "");
        }
        public int GetItemsCount(String module, DateTime updatedSince, bool deleted, String subQuery)
        {
            return Impl.GetItemsCount(module, updatedSince, deleted, subQuery);
        }

        public String RelateTo(string module1, string id1, string module2, string id2)
        {
            // Calls the full overload and discards its error text.
            string q;
            return this.RelateTo(module1, id1, module2, id2, out q);
        }

        /// <summary>
        /// Raises the static ExpectedError flag only for the duration of Impl.RelateTo, so a
        /// non-XML reply to this call is not debug-logged by TraceExtension.
        /// </summary>
        public String RelateTo(string module1, string id1, string module2, string id2, out string errText)
        {
			VALRABEX.B.Sugar.Soap.TraceExtension.ExpectedError = true;
				String result = Impl.RelateTo(module1, id1, module2, id2, out errText);
			VALRABEX.B.Sugar.Soap.TraceExtension.ExpectedError = false;
            return result;
        }

        public String SetItem(String module, Hashtable data)
        {
            return Impl.SetItem(module, data);
        }

        public ArrayList GetRelatedNotes(String module, String itemId, string[] fieldNames)
        {
            return Impl.GetRelatedNotes(module, itemId, fieldNames);
        }

        /// <summary>
        /// Builds the cached list of searchable modules on the first call and returns the same
        /// array on every later call.
        /// </summary>
        public CrmSearchInfo[] GetSearchInfo()
        {
            if (searchInfoCache == null)
            {
                List<CrmSearchInfo> crmList = new List<CrmSearchInfo>();

                // Needs ToolContext from Init to locate the resource.
                var resStream = ResMgr.OpenResourceStream(ToolContext, "ArchiveSettings.xml");
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(resStream);

                XmlNodeList asolist = xmlDoc.GetElementsByTagName("ArchiveOptions");

                // The attributes are applied only when exactly one ArchiveOptions element exists;
                // with none or several, the static defaults stay as they are, and unknown
                // attribute names are ignored.
                if (asolist.Count == 1)
                {
                    foreach (XmlAttribute attr in asolist.Item(0).Attributes)
                    {
                        if (attr.Name == "sugarSentEmailStatus")
                        {
                            sugarSentEmailStatus = attr.Value;
                        }
                        if (attr.Name == "sugarSentEmailType")
                        {
                            sugarSentEmailType = attr.Value;
                        }
                        if (attr.Name == "sugarReceivedEmailStatus")
                        {
                            sugarReceivedEmailStatus = attr.Value;
                        }
                        if (attr.Name == "sugarReceivedEmailType")
                        {
                            sugarReceivedEmailType = attr.Value;
                        }
                    }
                }
                // Each Module element becomes one CrmSearchInfo. The name and icon attributes are
                // required: a missing one causes a NullReferenceException, and a non-numeric icon
                // causes a FormatException from int.Parse.
                XmlNodeList list = xmlDoc.GetElementsByTagName("Module");
                for (int nodeIndex = 0; nodeIndex < list.Count; nodeIndex++)
                {
                    XmlNode modulesNode = list.Item(nodeIndex);
                    string name = modulesNode.Attributes["name"].Value;
                    string localizedModuleName = name;
                    int icon = int.Parse(modulesNode.Attributes["icon"].Value);
                    ArrayList searchFields = new ArrayList();
                    ArrayList displayFields = new ArrayList();
                    ArrayList relationships = new ArrayList();

                    // Every child node of SearchFields, and of DisplayFields below, must carry a
                    // name attribute; the names are kept in document order.
                    XmlNode searchNode = modulesNode.SelectSingleNode("SearchFields");
                    if (searchNode != null)
                    {
                        foreach (XmlNode fieldNode in searchNode.ChildNodes)
                        {
                            string fieldName = fieldNode.Attributes["name"].Value;
                            searchFields.Add(fieldName);
                        }
                        
                    }

                    XmlNode displayNode = modulesNode.SelectSingleNode("DisplayFields");
                    if (displayNode != null)
                    {
                        foreach (XmlNode fieldNode in displayNode.ChildNodes)
                        {
                            string fieldName = fieldNode.Attributes["name"].Value;
                            displayFields.Add(fieldName);
                        }
                        
                    }

                    XmlNode relationshipsNode = modulesNode.SelectSingleNode("Relationships");
                    if (relationshipsNode != null)
                    {
                        // Each relationship requires a module attribute; name defaults to "" and
                        // single defaults to true. When single is present, only the exact text
                        // "true" gives true, so "True" gives false.
                        foreach (XmlNode node in relationshipsNode.ChildNodes)
                        {
                            string relModuleName = node.Attributes["module"].Value;
                            string relationshipName = "";
                            bool relSingle = true;
                            if (node.Attributes["name"] != null)
                            {
                                relationshipName = node.Attributes["name"].Value;                                
                            }
                            if (node.Attributes["single"] != null)
                            {
                                relSingle = node.Attributes["single"].Value == "true";
                            }
                            CrmSearchRelationshipInfo searchRelInfo = new CrmSearchRelationshipInfo {
                                relModule = relModuleName,
                                relName = relationshipName,
                                relSingle = relSingle
                            };
                            relationships.Add(searchRelInfo);
                        }   
                    }

                    // An explicit localizedName wins. Otherwise CrmItemInfo.GetModuleNameByType
                    // receives the module name twice, because localizedModuleName still holds name
                    // at this point.
                    if (modulesNode.Attributes["localizedName"] != null)
                    {
                        localizedModuleName = modulesNode.Attributes["localizedName"].Value;
                    }
                    else
                    {
                        localizedModuleName = CrmItemInfo.GetModuleNameByType(name, localizedModuleName);
                    }

                    // The untyped ArrayLists are converted to the typed arrays that the
                    // CrmSearchInfo constructor takes.
                    CrmSearchInfo sinf = new CrmSearchInfo(name, localizedModuleName, icon, (String[])searchFields.ToArray(typeof(String)), (String[])displayFields.ToArray(typeof(String)), (CrmSearchRelationshipInfo[])relationships.ToArray(typeof(CrmSearchRelationshipInfo)));
                    crmList.Add(sinf);
                }

				// Drops modules that Impl does not report as available, using a case-sensitive
				// Contains. Removal happens in a second loop because removing from crmList while
				// iterating it with foreach would throw InvalidOperationException. This is the
				// only step that calls Impl, so the first call depends on Impl.
				var removeSinfos = new List<CrmSearchInfo>();
				var mods = this.GetAvailableModules();
				foreach ( var sinf in crmList )
				{
					if ( ! mods.Contains( sinf.module ))
						removeSinfos.Add ( sinf );
				}

				foreach ( var sinf in removeSinfos )
				{
					crmList.Remove( sinf );
				}

                // For Server and Win32 clients to safely manipulate
                searchInfoCache = crmList.ToArray();
            }
            // Callers share this one array instance, so changing its elements changes the cache
            // for everyone.
            return searchInfoCache;
        }

        /// <summary>
        /// Case-insensitive lookup over the cached array; returns the first match, or null when no
        /// module matches.
        /// </summary>
        public CrmSearchInfo GetSearchInfo(string modType)
        {
            CrmSearchInfo[] sinfoArray = GetSearchInfo();
            foreach (CrmSearchInfo sinfo in sinfoArray)
            {
                if (sinfo.module.ToLower() == modType.ToLower())
                    return sinfo;
            }
            return null;
        }
        
        public ArrayList GetItemsByType(String module, DateTime updatedSince)
        {
            return Impl.GetItemsByType(module, updatedSince);
        }


        public CrmItemInfo GetSearchItem( CrmSearchInfo sinf, String itemId)
        {
            return Impl.GetSearchItem(sinf, itemId);
        }

        public string GetAttendees(String module_name, string id)
        {
                return Impl.GetAttendees(module_name, id);
        }

        public string GetEnumKey(DataItem itm, String fieldName, Object enumValue)
        {
            return Impl.GetEnumKey(itm, fieldName, enumValue);
        }

        public string GetEnumValue(DataItem itm, String fieldName, Object enumKey)
        {
            return Impl.GetEnumValue(itm, fieldName, enumKey);
        }

        public List<String> SearchCrmItemsByEmail(string moduleName, string email)
        {            
            return Impl.SearchCrmItemsByEmail(moduleName, email);
        }

        public String SearchItemByEmail(string moduleName, string email)
        {
            return Impl.SearchItemByEmail(moduleName, email);
        }      

        public string[] FindItems(string itemType, Hashtable searchValues, int maxItems)
        {
            return Impl.FindItems(itemType, searchValues, maxItems);
        }

        public string ArchiveCrmAttachment(string parentType, string parentId, string attachmentName, string fileName, string attachmentContentType, byte[] attachmentData)
        {
            return Impl.ArchiveCrmAttachment(parentType, parentId, attachmentName, fileName, attachmentContentType, attachmentData);
        }


        public List<CrmItemInfo> FindItems(CrmSearchInfo sinf, string name)
        {
            return Impl.FindItems(sinf, name);
        }

        public List<CrmItemInfo> FindItems(string modType, string name)
        {
            return Impl.FindItems(modType, name);
        }

        public List<CrmItemInfo> GetRelatedSearchItems(string module, string id, CrmSearchInfo relModuleSearchInfo)
        {
            return Impl.GetRelatedSearchItems(module, id, relModuleSearchInfo);
        }

        public void ArchiveEmail(ToolContext tc, MailItemInfo item, CrmItemInfo[] pinf, Boolean sent, Boolean autoAssignContacts, String subject, String body, CrmItem additionalProps, Boolean includeAttachments)
        {
            Impl.ArchiveEmail(tc, item, pinf, sent, autoAssignContacts, subject, body, additionalProps, includeAttachments);
        }

        /// <summary>
        /// Only MySQL gets a zero literal; MSSQL, Oracle and any other value yield null.
        /// MakeCrmDateTime passes the result to DTUtils as the zero value.
        /// </summary>
        public string MakeZeroDateTime()
        {
            if (this.DbType == KnownDBs.KDMySQL)
                return "0000-00-00 0:0:0";
            if (this.DbType == KnownDBs.KDMSSQL)
                return null;
            return null;
        }

        /// <summary>
        /// Same choice as MakeZeroDateTime, but date-only.
        /// </summary>
        public string MakeZeroDate()
        {
            if (this.DbType == KnownDBs.KDMySQL)
                return "0000-00-00";
            if (this.DbType == KnownDBs.KDMSSQL)
                return null;
            return null;
        }

        /// <summary>
        /// Formats hours, minutes and seconds without padding, so 9:05:07 is written as "9:5:7".
        /// MySQL gets DATE_FORMAT, Oracle gets to_date, and everything else, including MSSQL, gets
        /// CONVERT with style 120. The surrounding spaces let the result be concatenated directly
        /// into query text.
        /// </summary>
        public String GetSQLDateString(DateTime date)
        {
            if (this.DbType == KnownDBs.KDMySQL)
                return " DATE_FORMAT('" + date.ToString("yyyy-MM-dd H:m:s") + "' , '%Y-%m-%d %H:%i:%s') ";
            if ( this.DbType == KnownDBs.KDOracle)
                return " to_date('" + date.ToString("yyyy-MM-dd H:m:s") + "' , 'YYYY-MM-DD HH24:MI:SS') ";
            return " CONVERT(varchar(20), '" + date.ToString("yyyy-MM-dd H:m:s") + "' , 120) ";
        }

        public CrmFieldsList GetModuleFields(String moduleName)
        {
            return Impl.GetModuleFields(moduleName);
        }

        public Hashtable GetUserInfo()
        {
            return Impl.GetUserInfo();
        }

        /// <summary>
        /// Goes through ImpersonateUserId, so it falls back to UserId; the name getter below has no
        /// such fallback.
        /// </summary>
        public string GetImpersonatedUserId()
        {
            return ImpersonateUserId;
        }

        public string GetImpersonatedUserName()
        {
            return ImpersonateUserLogin;
        }
        
        public string GetUserNameById(string id)
        {
            return Impl.GetUserNameById(id);
        }

        public String MakeCrmDateTime(DateTime dt)
        {
            // The DbType-dependent zero value is passed along, so conversion of an empty date can
            // differ between databases.
            return DTUtils.makeSugarDateTime(dt, this.MakeZeroDateTime());
        }

        public String MakeCrmDate(DateTime dt)
        {
            return DTUtils.makeSugarDate(dt, this.MakeZeroDate());
        }

        public String MakeCrmTime(DateTime dt)
        {
            // Time values take no zero placeholder, unlike the date and date-time forms.
            return DTUtils.makeSugarTime(dt);
        }

        public DateTime ParseCrmDateTime(String strdt)
        {
            return DTUtils.parseSugarDateTime(strdt);
        }

        public DateTime ParseCrmDate(String strdt)
        {
            return DTUtils.parseSugarDate(strdt);
        }

        public DateTime ParseCrmTime(String strdt)
        {
            return DTUtils.parseSugarTime(strdt);
        }

        public List<String> GetAvailableModules()
        {
            return Impl.GetAvailableModules();
        }

        /// <summary>
        /// Returns the position in the filtered, cached search-info array using a case-sensitive
        /// match, unlike GetSearchInfo(string); it returns -1 when nothing matches. Positions move
        /// whenever that filtering removes modules.
        /// </summary>
        public int GetItemTypeInd(string itemType)
        {
            log.Debug("GetItemTypeInd:" + this);
            CrmSearchInfo[] m = this.GetSearchInfo();
            for (int j=0;j<m.Length;j++)
                if ( m[j].module.Equals (itemType)) return j;            
            return -1;
        }

        #region CrmWrapperDocuments Members

        public string FindRelatedDocumentWithSameName(CrmItemInfo pinf, string docname)
        {
            return Impl.FindRelatedDocumentWithSameName(pinf, docname);
        }

        public void ArchiveFile(FileInfo file, CrmItemInfo pinf, String docname, String docid, DataItem additionalProps)
        {
            Impl.ArchiveFile(file, pinf, docname, docid, additionalProps);
        }

        public String FindSimilarDocument(CrmItemInfo pinf, String docname)
        {
            return Impl.FindSimilarDocument(pinf, docname);
        }

        /// <summary>
        /// Both protocol getters return Impl's own record, not TraceExtension's static fields.
        /// </summary>
        public String GetLastProtocolResponse()
        {
            return Impl.GetLastProtocolResponse();
        }

        public String GetLastProtocolRequest()
        {
            return Impl.GetLastProtocolRequest();
        }

        public List<DocumentInfo> GetDocuments()
        {
            return Impl.GetDocuments();
        }

        public string GetDocumentAsFile(DocumentInfo di, bool forceDoc)
        {
            return Impl.GetDocumentAsFile(di, forceDoc);
        }

        public string[] GetRelatedTemplateItems(string module, string id, CrmSearchRelationshipInfo sri)
        {
            return Impl.GetRelatedTemplateItems(module, id, sri);
        }

        #endregion

        #region CrmWrapperAddIn Members


        public AttendeesInfo GetAttendeesInfo(string module_name, string id)
        {
            return Impl.GetAttendeesInfo(module_name, id);
        }

		#endregion
	}
}
