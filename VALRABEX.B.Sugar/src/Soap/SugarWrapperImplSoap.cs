/*
 * Carries out the wrapper's CRM requests over SOAP. It logs in, keeps the session id and the
 * protocol level, and turns each request (items, searches, relationships, e-mails, documents,
 * module metadata) into one or more calls on the service version that Connect chose. The calls go
 * through the private helpers Page, All, Entry, SetEntry, Related and Meta. These branch on proto,
 * convert older replies into the v4_1 proxy types with Cv, and let Values turn entries into
 * Hashtables. Connect must succeed first, because the helpers use sessionid and soap.
 * Impersonation changes that same session and the wrapper's UserId. Most public members record
 * failures in the wrapper's lastError through Fail and return a neutral value, while the item
 * readers and some searches rethrow.
 */
using System;
using System.IO;
using System.Net;
using System.Linq;
using System.Xml.Linq;
using System.Reflection;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Web.Services.Protocols;
using System.Windows.Forms;
using log4net;
using LorroRiaTools;
using VALRABEX.Common;
using VALRABEX.Common.Model;
using S2 = VALRABEX.B.Sugar.Soap2_1;
using S4 = VALRABEX.B.Sugar.Soap4_1;

namespace VALRABEX.B.Sugar.Soap
{
	/// <summary>
	/// Does the SOAP work behind SugarWrapper: uses the v4_1 service when the settings' protocol
	/// version allows it, else v2_1, else soap.php (v1). sudo_user, is_user_admin and the
	/// module-based relationship calls exist only in v1, which shares the session with the others.
	/// Results of every version are read as the v4_1 types. Records are Hashtables of name to
	/// text; DataItems of a module known to the "Sugar" repository get typed dates and numbers,
	/// dates in local time as DTUtils.parseSugarDateTime gives them.
	/// </summary>
	public class SugarWrapperImplSoap : SugarWrapperIf
	{
		private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		const string AppName = "VALRABEX";
		/// <summary>
		/// Records per request. All keeps requesting pages until one comes back with fewer records
		/// than this. The FindItems overloads cap their single page at this size when no other
		/// limit is given.
		/// </summary>
		const int PageSize = 200;

		public string sessionid;
		public sugarsoap soap;

		SugarWrapper wrapper;
		int proto = 1;				// 4 (v4_1), 2 (v2_1) or 1 (soap.php)
		string loginUserId;
		string impersonated;		// login the session acts as after sudo_user, null when none
		// Concurrent: FastArchive's parallel searches fill it at the same time.
		ConcurrentDictionary<string, S4.new_module_fields> meta = new ConcurrentDictionary<string, S4.new_module_fields>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Setting it also makes this the wrapper's Impl.
		/// </summary>
		public SugarWrapper SugarWrapper
		{
			get { return wrapper; }
			set
			{
				wrapper = value;
				if (value != null)
					value.Impl = this;
			}
		}

		SugarSettings Settings
		{
			// The settings come from the tool context's add-in options when there is a context and
			// those options are SugarSettings. Otherwise, including when there is no context, the
			// wrapper's own _settings are used. The property is read again on each use.
			get { return (wrapper.ToolContext != null ? wrapper.ToolContext.AddInOptions as SugarSettings : null) ?? wrapper._settings; }
		}

		#region Connection and users

		public bool Connect(IWin32Window owner, bool silent)
		{
			SugarSettings s = Settings;
			try
			{
				// Any previous session is ended first, so reconnecting does not leave an old
				// session logged in. Disconnect returns at once when there is no session.
				Disconnect();
				// Picks the highest protocol the settings allow. Example: settings that support
				// v2_1 but not v4_1 give proto 2. The choice holds until the next Connect and
				// steers every call below.
				proto = s.IsProtocolSupported(SugarSettings.ProtocolVersion.SoapV4_1) ? 4 : s.IsProtocolSupported(SugarSettings.ProtocolVersion.SoapV2_1) ? 2 : 1;
				soap = new sugarsoap(s.URL, this);
				if (s.httpAuth)
				{
					soap.Credentials = new NetworkCredential(s.httpUser, s.httpPassword);
					// With PreAuthenticate set, later requests send the Authorization header
					// without first waiting for the server's challenge.
					soap.PreAuthenticate = true;
				}
				// A proxy is used only when it is enabled and a server name is given. Proxy
				// credentials are set only when a proxy user is given.
				if (s.httpProxy && !string.IsNullOrEmpty(s.httpProxyServer))
				{
					WebProxy proxy = new WebProxy(s.httpProxyServer, s.httpProxyPort);
					if (!string.IsNullOrEmpty(s.httpProxyUser))
						proxy.Credentials = new NetworkCredential(s.httpProxyUser, s.httpProxyPassword);
					soap.Proxy = proxy;
				}
				// ServicePointManager settings are process-wide, so this value affects every HTTP
				// request in the process, not only this connection.
				ServicePointManager.Expect100Continue = s.expect100Continue;
				soap.ApplyCert();
				// The TraceExtension settings are static. DumpSoap follows the latest Connect, but
				// SoapFilter is replaced only by a non-empty value, so otherwise an earlier filter
				// stays in place.
				TraceExtension.DumpSoap = s.dumpSoap;
				if (!string.IsNullOrEmpty(s.soapFilter))
					TraceExtension.SoapFilter = s.soapFilter;
				// The metadata cache is emptied on every connect, so module fields, links and
				// table names are read again from the server now connected.
				meta.Clear();
				// Login throws on failure, which reaches the catch below and resets sessionid.
				sessionid = Login();
				// loginUserId keeps the configured login's own id, which Relogin and
				// ResolveImpersonateUser restore when impersonation ends. A null ImpersonateUserId
				// means no impersonation is active.
				wrapper.UserId = loginUserId = CurrentUserId();
				wrapper.ImpersonateUserId = null;
				// Any dbType other than MSSQL or Oracle counts as KDMySQL, which changes how Q
				// escapes values.
				wrapper.DbType = s.dbType == SugarSettings.DBType.MSSQL ? KnownDBs.KDMSSQL : s.dbType == SugarSettings.DBType.Oracle ? KnownDBs.KDOracle : KnownDBs.KDMySQL;
				// _settings is stored only after a successful login, so a failed connect leaves
				// the wrapper's previous settings in place.
				wrapper._settings = s;
				log.Info("Connected to " + s.URL + " as " + s.Login + " over SOAP v" + (proto == 4 ? "4_1" : proto == 2 ? "2_1" : "1"));
				return true;
			}
			catch (Exception e)
			{
				sessionid = null;
				// Fail stores the message in wrapper.lastError, which the message box then shows.
				// The exception Fail returns is not used here.
				Fail("Connecting to " + (s != null ? s.URL : "CRM (no settings)"), e);
				if (!silent)
					MessageBox.Show(owner, wrapper.lastError, wrapper.Name);
				return false;
			}
		}

		public bool Connect()
		{
			return wrapper.Connect();
		}

		public bool Disconnect()
		{
			// With no session there is nothing to end, so repeated Disconnect calls cost nothing.
			if (soap == null || sessionid == null)
				return true;
			try
			{
				Logout();
				return true;
			}
			catch (Exception e)
			{
				Fail("Logout", e);
				return false;
			}
			finally
			{
				// The session is dropped locally even when logout fails, so the next request needs
				// a fresh Login. Any impersonation ends with it.
				sessionid = null;
				impersonated = null;
			}
		}

		/// <summary>
		/// Asks the server, so an expired session reads as not connected.
		/// </summary>
		public bool IsConnected()
		{
			if (soap == null || sessionid == null)
				return false;
			try
			{
				string id = CurrentUserId();
				// The user id serves as a probe of the session. An empty id or "-1" is taken as an
				// invalid session.
				return !string.IsNullOrEmpty(id) && id != "-1";
			}
			catch (Exception e)
			{
				// Network and SOAP faults count as not connected. They are logged at debug level
				// only, not through Fail, so lastError is left unchanged.
				log.Debug("Session check failed: " + Msg(e));
				return false;
			}
		}

		public bool IsUserAlreadyImpersonated()
		{
			// True only while a live session acts as exactly the wrapper's current
			// ImpersonateUserLogin, compared case-insensitively. No session or no impersonation
			// gives false.
			return sessionid != null && impersonated != null && string.Equals(impersonated, wrapper.ImpersonateUserLogin, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// True for the configured login itself, else when that login is an administrator.
		/// </summary>
		public bool IsSudoAvailable(string login)
		{
			try
			{
				if (string.Equals(login, Settings.Login, StringComparison.OrdinalIgnoreCase))
					return true;
				// is_user_admin answers for the session's user, so an impersonating session is
				// first replaced by a fresh login of the configured user. Only the value 1 counts
				// as administrator.
				if (impersonated != null)
					Relogin();
				return soap.is_user_admin(sessionid) == 1;
			}
			catch (Exception e)
			{
				Fail("Checking sudo rights", e);
				return false;
			}
		}

		/// <summary>
		/// Makes the session act as the wrapper's ImpersonateUserLogin (the configured login when
		/// empty) and sets the wrapper's UserId and ImpersonateUserId to that user's id. A session
		/// already acting as someone else is replaced by a fresh login first, since sudo_user is
		/// open to administrators only.
		/// </summary>
		public bool ResolveImpersonateUser()
		{
			string login = wrapper.ImpersonateUserLogin;
			try
			{
				// This is thrown so that it reaches Fail and lastError like any other failure.
				if (sessionid == null)
					throw new InvalidOperationException("not connected");
				// When the session already acts as this login, nothing happens, which avoids a
				// relogin on every call.
				if (IsUserAlreadyImpersonated())
					return true;
				// Switching from one impersonated user to another, or back to the configured
				// login, first needs the configured login's own session again.
				if (impersonated != null)
					Relogin();
				// In both of these cases the login's own id is restored and ImpersonateUserId is
				// cleared, with no SOAP call.
				if (string.IsNullOrEmpty(login) || string.Equals(login, Settings.Login, StringComparison.OrdinalIgnoreCase))
				{
					wrapper.UserId = loginUserId;
					wrapper.ImpersonateUserId = null;
					return true;
				}
				// Check throws on a non-zero error number, so impersonated is set only after
				// sudo_user succeeds.
				Check(soap.sudo_user(sessionid, login));
				impersonated = login;
				// The id is read back from the server after sudo_user, so both ids become the
				// impersonated user's.
				wrapper.UserId = wrapper.ImpersonateUserId = CurrentUserId();
				return true;
			}
			catch (Exception e)
			{
				Fail("Impersonating " + login, e);
				return false;
			}
		}

		/// <summary>
		/// (Exchange user, CRM login) per active user: the e-mail address, or the login when the
		/// user has none.
		/// </summary>
		public List<Tuple<string, string>> GMSyncLoadUsers()
		{
			List<Tuple<string, string>> res = new List<Tuple<string, string>>();
			foreach (Hashtable u in All("Users", "", "users.user_name", new string[] { "id", "user_name", "email1", "status", "is_group", "portal_only" }, 0, 0))
			{
				string name = u["user_name"] as string, mail = u["email1"] as string, status = u["status"] as string;
				// Skips records without a user name, group users and portal-only users (flag "1"),
				// and users whose status is set to anything other than "Active". An empty status
				// counts as active.
				if (string.IsNullOrEmpty(name) || (u["is_group"] as string) == "1" || (u["portal_only"] as string) == "1" || (!string.IsNullOrEmpty(status) && status != "Active"))
					continue;
				// Example: a user with user_name u1 and an empty email1 gives (u1, u1).
				res.Add(Tuple.Create(string.IsNullOrEmpty(mail) ? name : mail, name));
			}
			return res;
		}

		public Hashtable GetUserInfo()
		{
			try
			{
				// Passing null reads all fields. With no impersonation ImpersonateUserId is null,
				// and Entry then returns null without calling the server.
				return Entry("Users", wrapper.ImpersonateUserId, null);
			}
			catch (Exception e)
			{
				Fail("Reading user " + wrapper.ImpersonateUserId, e);
				return null;
			}
		}

		public string GetUserNameById(string id)
		{
			try
			{
				Hashtable u = Entry("Users", id, new string[] { "user_name" });
				// A missing user gives an empty string, just as a failure does.
				return u != null ? u["user_name"] as string : "";
			}
			catch (Exception e)
			{
				Fail("Reading user " + id, e);
				return "";
			}
		}

		public string GetImpersonatedUserId()
		{
			return wrapper.GetImpersonatedUserId();
		}

		public string GetImpersonatedUserName()
		{
			return wrapper.GetImpersonatedUserName();
		}

		public string GetCrmVersion()
		{
			try
			{
				// v2_1 and v4_1 ask get_server_info. soap.php uses get_server_version instead.
				return proto == 4 ? soap.v4_1.get_server_info().version : proto == 2 ? soap.v2_1.get_server_info().version : soap.get_server_version();
			}
			catch (Exception e)
			{
				Fail("Reading server version", e);
				return "";
			}
		}

		public string GetLastProtocolRequest()
		{
			// These are static fields of TraceExtension, so they show the last exchange made by
			// any instance in the process.
			return TraceExtension.lastRequest;
		}

		public string GetLastProtocolResponse()
		{
			return TraceExtension.lastResponse;
		}

		#endregion

		#region Items

		public DataItem GetItem(string module, string id)
		{
			return GetItem(module, id, null);
		}

		/// <summary>
		/// The record's fields as the server sends them (text), or null when it does not exist or
		/// is deleted.
		/// </summary>
		public DataItem GetItem(string module, string id, string[] fieldNames)
		{
			try
			{
				// Entry returns null for an empty id and for an entry that Values drops, so each
				// of these cases gives null here.
				Hashtable h = Entry(module, id, fieldNames);
				if (h == null)
					return null;
				DataItem di = new DataItem(module);
				// Values stay text here. Unlike the ModuleInfo overload, this overload does not
				// type fields.
				di.Append(h);
				di.Id = id;
				di.LastModificationTime = DTUtils.parseSugarDateTime(h["date_modified"] as string);
				return di;
			}
			catch (Exception e)
			{
				// Unlike most members, the readers rethrow. Fail's exception wraps the original,
				// so callers see both the action and the cause.
				throw Fail("Reading " + module + " " + id, e);
			}
		}

		public DataItem GetItem(ModuleInfo mi, string id)
		{
			try
			{
				// FieldNames limits the read to the repository module's fields. For a module the
				// repository lacks, it passes an empty list.
				Hashtable h = Entry(mi.name, id, FieldNames(mi));
				return h != null ? MakeItem(mi.name, mi, h) : null;
			}
			catch (Exception e)
			{
				throw Fail("Reading " + mi.name + " " + id, e);
			}
		}

		/// <summary>
		/// Live items modified since the date, plus the deleted ones (deleted = "1") when a date
		/// is given.
		/// </summary>
		public ArrayList GetItemsByType(string module, DateTime updatedSince)
		{
			try
			{
				// Info returns null for a module missing from the repository, and MakeItem then
				// builds an untyped item.
				ModuleInfo mi = Info(module);
				string[] fields = FieldNames(mi);
				// Since returns "" for dates before year 1000, such as DateTime.MinValue, which
				// means no date filter. Ordering by date_modified returns the oldest change first.
				string since = Since(module, updatedSince), order = Table(module) + ".date_modified";
				ArrayList res = new ArrayList();
				foreach (Hashtable h in All(module, since, order, fields, 0, 0))
					res.Add(MakeItem(module, mi, h));
				// Deleted records are fetched only when a date is given. In this second pass All
				// asks with deleted = 1, and each record's deleted field is set to "1" so callers
				// can tell these records apart.
				if (since != "")
				{
					foreach (Hashtable h in All(module, since, order, fields, 1, 0))
					{
						h["deleted"] = "1";
						res.Add(MakeItem(module, mi, h));
					}
				}
				return res;
			}
			catch (Exception e)
			{
				throw Fail("Reading " + module + " modified since " + updatedSince, e);
			}
		}

		public List<DataItem> GetItems(string module, string[] fieldNames, int readOffset, int readCount, DateTime updatedSince, bool deleted, string subQuery, string order_by)
		{
			try
			{
				ModuleInfo mi = Info(module);
				string[] fields = fieldNames ?? FieldNames(mi);
				string query = And(Since(module, updatedSince), subQuery);
				// readCount > 0 reads a single page of that size starting at readOffset. Otherwise
				// All reads every page from readOffset on. Example: readOffset 400 with readCount
				// 0 reads pages at 400, 600 and so on, until a page has fewer than 200 records.
				List<Hashtable> list = readCount > 0 ? Page(module, query, order_by, readOffset, fields, readCount, deleted ? 1 : 0) : All(module, query, order_by, fields, deleted ? 1 : 0, readOffset);
				return list.Select(h => MakeItem(module, mi, h)).ToList();
			}
			catch (Exception e)
			{
				throw Fail("Reading " + module, e);
			}
		}

		public int GetItemsCount(string module, DateTime updatedSince, bool deleted, string subQuery)
		{
			try
			{
				string query = And(Since(module, updatedSince), subQuery);
				// Check is applied only to soap.php replies, whose results carry an error value.
				if (proto == 4)
					return soap.v4_1.get_entries_count(sessionid, module, query, deleted ? 1 : 0).result_count;
				if (proto == 2)
					return soap.v2_1.get_entries_count(sessionid, module, query, deleted ? 1 : 0).result_count;
				get_entries_count_result r = soap.get_entries_count(sessionid, module, query, deleted ? 1 : 0);
				Check(r.error);
				return r.result_count;
			}
			catch (Exception e)
			{
				throw Fail("Counting " + module, e);
			}
		}

		/// <summary>
		/// Creates the record when data has no "id", else updates it; deletes it when data holds
		/// deleted = 1. Returns the record's id, or null on failure.
		/// </summary>
		public string SetItem(string module, Hashtable data)
		{
			try
			{
				return SetEntry(module, data);
			}
			catch (Exception e)
			{
				// data["id"] may be null, which prints as nothing in the message.
				Fail("Saving " + module + " " + data["id"], e);
				return null;
			}
		}

		/// <summary>
		/// Returns "0" on success, else an error number with its text in errText.
		/// </summary>
		public string RelateTo(string module1, string id1, string module2, string id2, out string errText)
		{
			try
			{
				// v2_1 and v4_1 relate through a link field of module1. When module1 has no link
				// to module2, or with soap.php, the module-based set_relationship of soap.php is
				// used instead.
				string link = proto > 1 ? Link(module1, module2) : null;
				if (link != null)
				{
					int failed = proto == 4 ? soap.v4_1.set_relationship(sessionid, module1, id1, link, new string[] { id2 }, new S4.name_value[0], 0).failed
						: soap.v2_1.set_relationship(sessionid, module1, id1, link, new string[] { id2 }, new S2.name_value[0], 0).failed;
					// Link calls report only a count of failures, so the error text is built here
					// and "-1" stands in as the error number.
					errText = failed == 0 ? "" : "Could not relate " + module1 + " " + id1 + " to " + module2 + " " + id2 + " by link " + link;
					return failed == 0 ? "0" : "-1";
				}
				error_value r = soap.set_relationship(sessionid, new set_relationship_value { module1 = module1, module1_id = id1, module2 = module2, module2_id = id2 });
				errText = r.description;
				// An empty error number counts as success and is reported as "0".
				return string.IsNullOrEmpty(r.number) ? "0" : r.number;
			}
			catch (Exception e)
			{
				// The error text is Fail's message: the action followed by the exception's text.
				errText = Fail("Relating " + module1 + " " + id1 + " to " + module2 + " " + id2, e).Message;
				return "-1";
			}
		}

		public ArrayList GetRelatedNotes(string module, string itemId, string[] fieldNames)
		{
			try
			{
				// An empty query returns all notes of the record. A failure gives an empty list
				// with lastError set.
				return new ArrayList(Related(module, itemId, "Notes", fieldNames, ""));
			}
			catch (Exception e)
			{
				Fail("Reading notes of " + module + " " + itemId, e);
				return new ArrayList();
			}
		}

		/// <summary>
		/// Creates a note with the file under the parent record; returns the note's id, or null.
		/// </summary>
		public string ArchiveCrmAttachment(string parentType, string parentId, string attachmentName, string fileName, string attachmentContentType, byte[] attachmentData)
		{
			try
			{
				// The note record is created first without the file. Its id then ties the
				// attachment upload below to it.
				Hashtable note = new Hashtable();
				note["name"] = attachmentName;
				note["filename"] = fileName;
				note["file_mime_type"] = attachmentContentType;
				note["parent_type"] = parentType;
				note["parent_id"] = parentId;
				note["assigned_user_id"] = wrapper.ImpersonateUserId;
				string id = SetEntry("Notes", note);
				// The attachment is built as the v4_1 type and converted with Cv for the older
				// versions. Null data uploads an empty file.
				S4.new_note_attachment a = new S4.new_note_attachment { id = id, filename = fileName, file = Convert.ToBase64String(attachmentData ?? new byte[0]), related_module_id = parentId, related_module_name = parentType };
				if (proto == 4)
					return soap.v4_1.set_note_attachment(sessionid, a).id;
				if (proto == 2)
					return soap.v2_1.set_note_attachment(sessionid, Cv<S2.new_note_attachment>(a)).id;
				set_entry_result r = soap.set_note_attachment(sessionid, Cv<note_attachment>(a));
				Check(r.error);
				return r.id;
			}
			catch (Exception e)
			{
				Fail("Archiving attachment " + fileName + " to " + parentType + " " + parentId, e);
				return null;
			}
		}

		public string GetAttendees(string module_name, string id)
		{
			try
			{
				XElement root = new XElement("attendees");
				// Only related modules that the server lists as available are queried, so a
				// missing module is skipped instead of failing the whole list.
				List<string> modules = GetAvailableModules();
				foreach (string rel in new string[] { "Users", "Contacts", "Leads" })
				{
					if (!modules.Contains(rel))
						continue;
					foreach (Hashtable h in Related(module_name, id, rel, new string[] { "id", "first_name", "last_name", "email1" }, ""))
						root.Add(new XElement("attendee", new XElement("id", h["id"]), new XElement("first_name", h["first_name"]), new XElement("last_name", h["last_name"]), new XElement("email1", h["email1"])));
				}
				// Gives an attendees root element with one attendee element per related record.
				// The root alone is returned when nothing is related, and null on failure.
				return root.ToString();
			}
			catch (Exception e)
			{
				Fail("Reading attendees of " + module_name + " " + id, e);
				return null;
			}
		}

		public AttendeesInfo GetAttendeesInfo(string module_name, string id)
		{
			string xml = GetAttendees(module_name, id);
			// A null from GetAttendees means failure, and it is passed on instead of becoming an
			// empty AttendeesInfo.
			if (xml == null)
				return null;
			AttendeesInfo ai = new AttendeesInfo();
			ai.Init(xml);
			return ai;
		}

		#endregion

		#region Search

		/// <summary>
		/// Ids of items whose fields equal the values (e-mail fields match any address of the
		/// record).
		/// </summary>
		public string[] FindItems(string itemType, Hashtable searchValues, int maxItems)
		{
			try
			{
				List<string> conds = new List<string>();
				foreach (DictionaryEntry e in searchValues)
				{
					string field = e.Key.ToString();
					// Only the part after the last dot names the field. Example:
					// "contacts.last_name" becomes "last_name", and a key without a dot stays
					// whole.
					field = field.Substring(field.LastIndexOf('.') + 1);
					string v = Str(e.Value);
					// For a non-e-mail field, an empty value matches either NULL or an empty
					// string. An e-mail field always goes through Cond's address subquery.
					// Example: last_name "X" on Contacts gives the table name followed by
					// .last_name = 'X'.
					conds.Add(v == "" && !IsEmailField(field) ? "(" + Table(itemType) + "." + field + " IS NULL OR " + Cond(itemType, field, "=", "") + ")" : Cond(itemType, field, "=", v));
				}
				// Only one page is read: maxItems of 0 or less means at most PageSize (200) ids.
				// Conditions are joined with AND, and empty searchValues gives no filter at all.
				return Page(itemType, And(conds.ToArray()), "", 0, new string[] { "id" }, maxItems > 0 ? maxItems : PageSize, 0).Select(h => h["id"] as string).ToArray();
			}
			catch (Exception e)
			{
				throw Fail("Searching " + itemType, e);
			}
		}

		public List<string> SearchCrmItemsByEmail(string moduleName, string email)
		{
			try
			{
				// Collects all matches across pages. Cond turns email1 into a case-insensitive
				// match on any address of the record.
				return All(moduleName, Cond(moduleName, "email1", "=", email), "", new string[] { "id" }, 0, 0).Select(h => h["id"] as string).ToList();
			}
			catch (Exception e)
			{
				throw Fail("Searching " + moduleName + " by e-mail " + email, e);
			}
		}

		public string SearchItemByEmail(string moduleName, string email)
		{
			// Returns an empty string, not null, when no record matches.
			return SearchCrmItemsByEmail(moduleName, email).FirstOrDefault() ?? "";
		}

		/// <summary>
		/// Items whose search fields start with the name (or contain it, with
		/// prependWildcardToSearch).
		/// </summary>
		public List<CrmItemInfo> FindItems(CrmSearchInfo sinf, string name)
		{
			try
			{
				// Example: name "ab" gives LIKE 'ab%', or '%ab%' when prependWildcardToSearch is
				// set. Cond quotes the text with Q.
				string like = (Settings.prependWildcardToSearch ? "%" : "") + name + "%";
				// The search fields are joined with OR. A sinf with no search fields gives an
				// empty query, which reads records without a filter.
				string query = string.Join(" OR ", sinf.search_fields.Select(f => Cond(sinf.module, f, "LIKE", like)));
				// Reads at most one page of PageSize records, each reduced by ItemInfo to its id
				// and display name.
				return Page(sinf.module, query, "", 0, DisplayFields(sinf), PageSize, 0).Select(h => ItemInfo(sinf, h)).ToList();
			}
			catch (Exception e)
			{
				Fail("Searching " + sinf.module + " for " + name, e);
				return new List<CrmItemInfo>();
			}
		}

		public List<CrmItemInfo> FindItems(string modType, string name)
		{
			CrmSearchInfo sinf = null;
			try
			{
				// An exception here is only logged. Both an exception and a null result lead to
				// the default search settings below.
				sinf = wrapper.GetSearchInfo(modType);
			}
			catch (Exception e)
			{
				log.Debug("No search settings for " + modType + ": " + e.Message);
			}
			if (sinf == null)
			{
				// Modules with a last_name field search and display last and first name, and all
				// others use name. GetModuleFields returns an empty list on failure, which selects
				// name.
				string[] fields = GetModuleFields(modType).HasKey("last_name") ? new string[] { "last_name", "first_name" } : new string[] { "name" };
				sinf = new CrmSearchInfo(modType, modType, 0, fields, fields, new CrmSearchRelationshipInfo[0]);
			}
			return FindItems(sinf, name);
		}

		public CrmItemInfo GetSearchItem(CrmSearchInfo sinf, string itemId)
		{
			try
			{
				// Reads only the display fields plus id.
				Hashtable h = Entry(sinf.module, itemId, DisplayFields(sinf));
				return h != null ? ItemInfo(sinf, h) : null;
			}
			catch (Exception e)
			{
				Fail("Reading " + sinf.module + " " + itemId, e);
				return null;
			}
		}

		public List<CrmItemInfo> GetRelatedSearchItems(string module, string id, CrmSearchInfo relModuleSearchInfo)
		{
			try
			{
				// The related module's search settings choose both the fields that are read and
				// the display name built for each record.
				return Related(module, id, relModuleSearchInfo.module, DisplayFields(relModuleSearchInfo), "").Select(h => ItemInfo(relModuleSearchInfo, h)).ToList();
			}
			catch (Exception e)
			{
				Fail("Reading " + relModuleSearchInfo.module + " related to " + module + " " + id, e);
				return new List<CrmItemInfo>();
			}
		}

		public CrmSearchInfo[] GetSearchInfo()
		{
			return wrapper.GetSearchInfo();
		}

		public CrmSearchInfo GetSearchInfo(string modType)
		{
			return wrapper.GetSearchInfo(modType);
		}

		#endregion

		#region Module definitions

		/// <summary>
		/// The module's fields with their Sugar types mapped to CrmFieldTypeEnum; empty on failure.
		/// </summary>
		public CrmFieldsList GetModuleFields(string moduleName)
		{
			CrmFieldsList res = new CrmFieldsList();
			try
			{
				// Meta caches each module, so repeated calls cost one server request per module
				// per connection. Missing field or option arrays count as empty.
				foreach (S4.field f in Meta(moduleName).module_fields ?? new S4.field[0])
				{
					// FieldType maps the server's type text, and any unlisted type becomes
					// CFTString.
					CrmFieldDescription d = new CrmFieldDescription { Name = f.name, Label = f.label, DefaultValue = f.default_value, FieldType = FieldType(f.type) };
					foreach (S4.name_value o in f.options ?? new S4.name_value[0])
						d.Options.Add(new CrmNameValue { Name = o.name, Value = o.value });
					res.Add(d);
				}
			}
			catch (Exception e)
			{
				// On failure, the fields read so far are returned with lastError set.
				Fail("Reading fields of " + moduleName, e);
			}
			return res;
		}

		public List<string> GetAvailableModules()
		{
			try
			{
				if (proto == 4)
					return (soap.v4_1.get_available_modules(sessionid, "all").modules ?? new S4.module_list_entry[0]).Select(m => m.module_key).ToList();
				if (proto == 2)
					return new List<string>(soap.v2_1.get_available_modules(sessionid).modules ?? new string[0]);
				module_list r = soap.get_available_modules(sessionid);
				Check(r.error);
				return new List<string>(r.modules ?? new string[0]);
			}
			catch (Exception e)
			{
				Fail("Reading available modules", e);
				return new List<string>();
			}
		}

		/// <summary>
		/// The key of the option whose label (or key) is enumValue; the value itself when none is.
		/// </summary>
		public string GetEnumKey(DataItem itm, string fieldName, object enumValue)
		{
			// Concatenating with "" turns null into an empty string and any other object into its
			// ToString() text.
			string v = enumValue + "";
			CrmFieldDescription f = GetModuleFields(itm.Module != null ? itm.Module.name : itm.ModuleName).Find(fieldName);
			// The option is looked up by label (FindByValue) first and then by key (Find). So a
			// value that is already a key still finds its option, and the name is returned.
			CrmNameValue nv = f == null ? null : f.Options.FindByValue(v) ?? f.Options.Find(v);
			return nv != null ? nv.Name : v;
		}

		/// <summary>
		/// The label of the option whose key (or label) is enumKey; the key itself when none is.
		/// </summary>
		public string GetEnumValue(DataItem itm, string fieldName, object enumKey)
		{
			string k = enumKey + "";
			CrmFieldDescription f = GetModuleFields(itm.Module != null ? itm.Module.name : itm.ModuleName).Find(fieldName);
			// The lookup order is the reverse of GetEnumKey: key first, then label.
			CrmNameValue nv = f == null ? null : f.Options.Find(k) ?? f.Options.FindByValue(k);
			return nv != null ? nv.Value : k;
		}

		#endregion

		#region Dates

		/// <summary>
		/// Date conversions are left to the wrapper, and this class only forwards them.
		/// </summary>
		public string MakeCrmDateTime(DateTime dt)
		{
			return wrapper.MakeCrmDateTime(dt);
		}

		public string MakeCrmDate(DateTime dt)
		{
			return wrapper.MakeCrmDate(dt);
		}

		public string MakeCrmTime(DateTime dt)
		{
			return wrapper.MakeCrmTime(dt);
		}

		public DateTime ParseCrmDateTime(string strdt)
		{
			return wrapper.ParseCrmDateTime(strdt);
		}

		public DateTime ParseCrmDate(string strdt)
		{
			return wrapper.ParseCrmDate(strdt);
		}

		public DateTime ParseCrmTime(string strdt)
		{
			return wrapper.ParseCrmTime(strdt);
		}

		#endregion

		#region E-mails and documents

		/// <summary>
		/// Creates the e-mail record, relates it to the given items (and, with autoAssignContacts,
		/// to the contacts of its addresses) and stores its attachments as notes.
		/// </summary>
		public void ArchiveEmail(ToolContext tc, MailItemInfo item, CrmItemInfo[] pinf, bool sent, bool autoAssignContacts, string subject, string body, CrmItem additionalProps, bool includeAttachments)
		{
			try
			{
				Hashtable data = new Hashtable();
				// The additional properties are copied first, so the fields set below overwrite
				// any of the same name.
				if (additionalProps != null)
					foreach (DictionaryEntry e in additionalProps)
						data[e.Key] = e.Value;
				data["name"] = subject;
				data["description"] = body;
				data["description_html"] = item.BodyHTML;
				data["from_addr_name"] = item.FromAddr;
				data["to_addrs_names"] = item.AddrTo;
				data["cc_addrs_names"] = item.AddrCC;
				data["bcc_addrs_names"] = item.AddrBCC;
				data["message_id"] = item.MessageId;
				data["status"] = sent ? SugarWrapper.sugarSentEmailStatus : SugarWrapper.sugarReceivedEmailStatus;
				data["type"] = sent ? SugarWrapper.sugarSentEmailType : SugarWrapper.sugarReceivedEmailType;
				data["assigned_user_id"] = wrapper.ImpersonateUserId;
				// The type test means an unset message date leaves date_sent out. Str later sends
				// a set date as UTC text.
				if (item["MessageDate"] is DateTime)
					data["date_sent"] = item.MessageDate;
				// Only the first item becomes the e-mail's parent, while every item is related
				// below.
				if (pinf != null && pinf.Length > 0)
				{
					data["parent_type"] = pinf[0].itemType;
					data["parent_id"] = pinf[0].id;
				}
				// SetEntry throws when no id comes back, so nothing is related to or attached to
				// an e-mail that was not saved.
				string id = SetEntry("Emails", data);
				// RelateBoth tries the link from the Emails side first and then from the other
				// module's side. A failure of both is not reported.
				foreach (CrmItemInfo p in pinf ?? new CrmItemInfo[0])
					RelateBoth("Emails", id, p.itemType, p.id);
				// Every contact that has any address equal to a sender or recipient address is
				// related, so one address can relate several contacts.
				if (autoAssignContacts && item.SenderAndRecepientEmailAddresses != null)
					foreach (string address in item.SenderAndRecepientEmailAddresses)
						foreach (string contactId in SearchCrmItemsByEmail("Contacts", address))
							RelateBoth("Emails", id, "Contacts", contactId);
				if (includeAttachments && item.Attachments != null)
				{
					foreach (MailAttachmentInfo a in item.Attachments)
					{
						string contentType;
						// Each attachment becomes a note under the e-mail. A failure inside
						// ArchiveCrmAttachment only sets lastError, and the loop goes on.
						byte[] bytes = a.ToByteArray(out contentType);
						ArchiveCrmAttachment("Emails", id, a.Name, a.FileName, contentType, bytes);
					}
				}
			}
			catch (Exception e)
			{
				// Errors go only to lastError. Records created before the error stay on the
				// server.
				Fail("Archiving e-mail " + subject, e);
			}
		}

		/// <summary>
		/// Stores the file as a new revision of document docid, or of a new document named docname
		/// when docid is empty, and relates the document to pinf.
		/// </summary>
		public void ArchiveFile(FileInfo file, CrmItemInfo pinf, string docname, string docid, DataItem additionalProps)
		{
			try
			{
				Hashtable data = new Hashtable();
				if (additionalProps != null)
					data = new Hashtable(additionalProps);
				// id is set even when it is empty. SetEntry drops an empty id, so an empty docid
				// creates a new document.
				data["id"] = docid;
				data["document_name"] = docname;
				string revision = "1";
				// For an existing document the new revision is one more than the stored one, for
				// example "3" becomes "4". A missing or non-numeric revision leaves "1".
				if (!string.IsNullOrEmpty(docid))
				{
					Hashtable doc = Entry("Documents", docid, new string[] { "revision" });
					int n;
					if (doc != null && int.TryParse(doc["revision"] as string, out n))
						revision = (n + 1).ToString(CultureInfo.InvariantCulture);
				}
				else
				{
					// A new document gets Active status, today's date in the CRM's date format,
					// and the impersonated user as its owner.
					data["status_id"] = "Active";
					data["active_date"] = wrapper.MakeCrmDate(DateTime.Today);
					data["assigned_user_id"] = wrapper.ImpersonateUserId;
				}
				// The id returned here is used for the revision, so a new document receives its
				// first revision below.
				docid = SetEntry("Documents", data);
				// The whole file is read into memory and sent base64-encoded.
				S4.document_revision d = new S4.document_revision { id = docid, document_name = docname, revision = revision, filename = file.Name, file = Convert.ToBase64String(File.ReadAllBytes(file.FullName)) };
				if (proto == 4)
					soap.v4_1.set_document_revision(sessionid, d);
				else if (proto == 2)
					soap.v2_1.set_document_revision(sessionid, Cv<S2.document_revision>(d));
				else
					Check(soap.set_document_revision(sessionid, Cv<document_revision>(d)).error);
				if (pinf != null)
					RelateBoth("Documents", docid, pinf.itemType, pinf.id);
			}
			catch (Exception e)
			{
				Fail("Archiving file " + file.Name, e);
			}
		}

		public string FindRelatedDocumentWithSameName(CrmItemInfo pinf, string docname)
		{
			try
			{
				// The name match is case-insensitive among the record's related documents. The
				// first match wins, and null is returned when none matches.
				return Related(pinf.itemType, pinf.id, "Documents", new string[] { "id", "document_name" }, "")
					.Where(h => string.Equals(h["document_name"] as string, docname, StringComparison.OrdinalIgnoreCase)).Select(h => h["id"] as string).FirstOrDefault();
			}
			catch (Exception e)
			{
				Fail("Searching documents of " + pinf.itemType + " " + pinf.id, e);
				return null;
			}
		}

		/// <summary>
		/// A document whose name starts with docname (without its extension), or null.
		/// </summary>
		public string FindSimilarDocument(CrmItemInfo pinf, string docname)
		{
			try
			{
				// The search covers every document by name prefix, reading at most one id.
				// Example: "report.pdf" searches document_name LIKE 'report%'.
				return Page("Documents", Cond("Documents", "document_name", "LIKE", Path.GetFileNameWithoutExtension(docname) + "%"), "", 0, new string[] { "id" }, 1, 0)
					.Select(h => h["id"] as string).FirstOrDefault();
			}
			catch (Exception e)
			{
				Fail("Searching documents named " + docname, e);
				return null;
			}
		}

		public List<DocumentInfo> GetDocuments()
		{
			try
			{
				// Lists all documents sorted by name. is_template is true only for the text "1".
				return All("Documents", "", "documents.document_name", new string[] { "id", "document_name", "revision", "document_revision_id", "category_id", "subcategory_id", "is_template" }, 0, 0)
					.Select(h => new DocumentInfo
					{
						id = h["id"] as string,
						name = h["document_name"] as string,
						revision = h["revision"] as string,
						revisionId = h["document_revision_id"] as string,
						category = h["category_id"] as string,
						subcategory = h["subcategory_id"] as string,
						is_template = (h["is_template"] as string) == "1"
					}).ToList();
			}
			catch (Exception e)
			{
				Fail("Reading documents", e);
				return new List<DocumentInfo>();
			}
		}

		/// <summary>
		/// Writes the document's revision to the temp folder and returns the file's path (with a
		/// .doc extension when forceDoc), or null.
		/// </summary>
		public string GetDocumentAsFile(DocumentInfo di, bool forceDoc)
		{
			try
			{
				string revId = di.revisionId;
				// When di has no revision id, the document's current document_revision_id is read.
				// A missing document leaves it null.
				if (string.IsNullOrEmpty(revId))
					revId = (Entry("Documents", di.id, new string[] { "document_revision_id" }) ?? new Hashtable())["document_revision_id"] as string;
				S4.document_revision r;
				if (proto == 4)
					r = soap.v4_1.get_document_revision(sessionid, revId).document_revision;
				else if (proto == 2)
					r = Cv<S4.document_revision>(soap.v2_1.get_document_revision(sessionid, revId).document_revision);
				else
				{
					return_document_revision r1 = soap.get_document_revision(sessionid, revId);
					Check(r1.error);
					r = Cv<S4.document_revision>(r1.document_revision);
				}
				// Path.GetFileName drops any directory part of the server's file name, so the file
				// is written directly into the temp folder. di.name is used when the revision has
				// no file name.
				string name = Path.GetFileName(string.IsNullOrEmpty(r.filename) ? di.name : r.filename);
				// Example: "plan.odt" becomes "plan.doc".
				if (forceDoc)
					name = Path.ChangeExtension(name, ".doc");
				string path = Path.Combine(Path.GetTempPath(), name);
				// An existing temp file with the same name is overwritten. A revision with no
				// content gives an empty file.
				File.WriteAllBytes(path, Convert.FromBase64String(r.file ?? ""));
				return path;
			}
			catch (Exception e)
			{
				Fail("Reading document " + di.name, e);
				return null;
			}
		}

		/// <summary>
		/// Ids of the sri.relModule items related to the record; only the first when sri is single.
		/// </summary>
		public string[] GetRelatedTemplateItems(string module, string id, CrmSearchRelationshipInfo sri)
		{
			try
			{
				string[] ids = Related(module, id, sri.relModule, new string[] { "id" }, "").Select(h => h["id"] as string).ToArray();
				// relSingle keeps only the first id in server order, or none when nothing is
				// related.
				return sri.relSingle ? ids.Take(1).ToArray() : ids;
			}
			catch (Exception e)
			{
				Fail("Reading " + sri.relModule + " related to " + module + " " + id, e);
				return new string[0];
			}
		}

		#endregion

		#region SOAP calls: every protocol version answered as the v4_1 types

		string Login()
		{
			SugarSettings s = Settings;
			// The settings keep the MD5 hash when the password went through SugarSettings.Password;
			// a plain password (e.g. typed into the profile) is hashed here. LDAP logins pass as
			// stored.
			string pwd = s.useLDAP || IsMd5(s.password) ? s.password : GMTools.MMD(s.password ?? "");
			string id;
			if (proto == 4)
				id = soap.v4_1.login(new S4.user_auth { user_name = s.Login, password = pwd }, AppName, new S4.name_value[0]).id;
			else if (proto == 2)
				id = soap.v2_1.login(new S2.user_auth { user_name = s.Login, password = pwd }, AppName, new S2.name_value[0]).id;
			else
			{
				// soap.php takes a version field, and its errors arrive in the result, so they go
				// through Check.
				set_entry_result r = soap.login(new user_auth { user_name = s.Login, password = pwd, version = "1.0" }, AppName);
				Check(r.error);
				id = r.id;
			}
			// An empty id or "-1" counts as a failed login on every protocol version.
			if (string.IsNullOrEmpty(id) || id == "-1")
				throw new ApplicationException("Login of " + s.Login + " failed");
			return id;
		}

		void Logout()
		{
			if (proto == 4)
				soap.v4_1.logout(sessionid);
			else if (proto == 2)
				soap.v2_1.logout(sessionid);
			else
				Check(soap.logout(sessionid));
		}

		void Relogin()
		{
			// Disconnect clears sessionid and impersonated, and the new login is of the configured
			// user, so the wrapper's ids return to that user's. Unlike Connect, this keeps the
			// metadata cache.
			Disconnect();
			sessionid = Login();
			wrapper.UserId = loginUserId;
			wrapper.ImpersonateUserId = null;
		}

		string CurrentUserId()
		{
			return proto == 4 ? soap.v4_1.get_user_id(sessionid) : proto == 2 ? soap.v2_1.get_user_id(sessionid) : soap.get_user_id(sessionid);
		}

		/// <summary>
		/// One page of records, without the ones the server reports missing.
		/// </summary>
		List<Hashtable> Page(string module, string query, string order, int offset, string[] fields, int max, int deleted)
		{
			S4.entry_value[] list;
			// A null query, order or field list is sent as an empty value. The v4_1 call also
			// passes empty link lists and a final false.
			if (proto == 4)
				list = soap.v4_1.get_entry_list(sessionid, module, query ?? "", order ?? "", offset, fields ?? new string[0], new S4.link_name_to_fields_array[0], max, deleted, false).entry_list;
			else if (proto == 2)
				list = Cv<S4.entry_value[]>(soap.v2_1.get_entry_list(sessionid, module, query ?? "", order ?? "", offset, fields ?? new string[0], new S2.link_name_to_fields_array[0], max, deleted).entry_list);
			else
			{
				get_entry_list_result r = soap.get_entry_list(sessionid, module, query ?? "", order ?? "", offset, fields ?? new string[0], max, deleted);
				Check(r.error);
				list = Cv<S4.entry_value[]>(r.entry_list);
			}
			// Values drops placeholder entries, so a page may hold fewer records than the server
			// sent.
			return Values(list);
		}

		List<Hashtable> All(string module, string query, string order, string[] fields, int deleted, int offset)
		{
			List<Hashtable> res = new List<Hashtable>();
			// Loops until a page has fewer than PageSize records, moving offset on by the records
			// received. Example: 450 matches are read as pages of 200, 200 and 50 at offsets 0,
			// 200 and 400. An exact multiple of 200 costs one more call that returns an empty
			// page.
			for (List<Hashtable> page = null; page == null || page.Count == PageSize; offset += page.Count)
			{
				page = Page(module, query, order, offset, fields, PageSize, deleted);
				res.AddRange(page);
			}
			return res;
		}

		Hashtable Entry(string module, string id, string[] fields)
		{
			S4.entry_value[] list;
			// With no id, no request is made and null is returned.
			if (string.IsNullOrEmpty(id))
				return null;
			if (proto == 4)
				list = soap.v4_1.get_entry(sessionid, module, id, fields ?? new string[0], new S4.link_name_to_fields_array[0], false).entry_list;
			else if (proto == 2)
				list = Cv<S4.entry_value[]>(soap.v2_1.get_entry(sessionid, module, id, fields ?? new string[0], new S2.link_name_to_fields_array[0]).entry_list);
			else
			{
				get_entry_result r = soap.get_entry(sessionid, module, id, fields ?? new string[0]);
				Check(r.error);
				list = Cv<S4.entry_value[]>(r.entry_list);
			}
			// An entry that Values drops, such as one carrying a warning field, gives null here.
			return Values(list).FirstOrDefault();
		}

		string SetEntry(string module, Hashtable data)
		{
			// An "id" key with an empty value is left out, so the server creates a new record.
			// Every value goes through Str, for example a DateTime becomes UTC text and true
			// becomes "1".
			S4.name_value[] nvl = data.Cast<DictionaryEntry>().Where(e => !("id".Equals(e.Key) && Str(e.Value) == ""))
				.Select(e => new S4.name_value { name = e.Key.ToString(), value = Str(e.Value) }).ToArray();
			string id;
			if (proto == 4)
				id = soap.v4_1.set_entry(sessionid, module, nvl).id;
			else if (proto == 2)
				id = soap.v2_1.set_entry(sessionid, module, Cv<S2.name_value[]>(nvl)).id;
			else
			{
				set_entry_result r = soap.set_entry(sessionid, module, Cv<name_value[]>(nvl));
				Check(r.error);
				id = r.id;
			}
			if (string.IsNullOrEmpty(id) || id == "-1")
				throw new ApplicationException("The server returned no id");
			return id;
		}

		/// <summary>
		/// Records of relModule related to the record: through the module's link to relModule
		/// (v2_1/v4_1), else through soap.php's module-based get_relationships.
		/// </summary>
		List<Hashtable> Related(string module, string id, string relModule, string[] fields, string query)
		{
			// Link reads the module's metadata through Meta, which caches it.
			string link = proto > 1 ? Link(module, relModule) : null;
			if (link != null && proto == 4)
				return Values(soap.v4_1.get_relationships(sessionid, module, id, link, query, fields ?? new string[0], new S4.link_name_to_fields_array[0], 0, "", 0, 0).entry_list);
			if (link != null)
				return Values(Cv<S4.entry_value[]>(soap.v2_1.get_relationships(sessionid, module, id, link, query, fields ?? new string[0], new S2.link_name_to_fields_array[0], 0).entry_list));
			// soap.php returns only ids with a deleted flag. The live ids are then read in a
			// single get_entries call, and the query goes only to get_relationships.
			get_relationships_result r = soap.get_relationships(sessionid, module, id, relModule, query, 0);
			Check(r.error);
			string[] ids = (r.ids ?? new id_mod[0]).Where(m => m.deleted == 0).Select(m => m.id).ToArray();
			// get_entries is skipped when nothing live is related.
			if (ids.Length == 0)
				return new List<Hashtable>();
			get_entry_result e = soap.get_entries(sessionid, relModule, ids, fields ?? new string[0]);
			Check(e.error);
			return Values(Cv<S4.entry_value[]>(e.entry_list));
		}

		/// <summary>
		/// get_module_fields of the module, kept per connection.
		/// </summary>
		S4.new_module_fields Meta(string module)
		{
			S4.new_module_fields m;
			// Two threads that miss the same module may both ask the server, and the later result
			// replaces the earlier one in the cache.
			if (meta.TryGetValue(module, out m))
				return m;
			if (proto == 4)
				m = soap.v4_1.get_module_fields(sessionid, module, new string[0]);
			else if (proto == 2)
				m = Cv<S4.new_module_fields>(soap.v2_1.get_module_fields(sessionid, module, new string[0]));
			else
			{
				module_fields r = soap.get_module_fields(sessionid, module);
				Check(r.error);
				// The soap.php reply has no link fields or table name. Its module_fields1 are
				// copied into the v4_1 field type.
				m = new S4.new_module_fields { module_name = r.module_name, module_fields = Cv<S4.field[]>(r.module_fields1) };
			}
			meta[module] = m;
			return m;
		}

		/// <summary>
		/// The module's link field to relModule (the one named like it first), or null.
		/// </summary>
		string Link(string module, string relModule)
		{
			S4.link_field[] links = Meta(module).link_fields ?? new S4.link_field[0];
			// A link whose name equals the related module, compared case-insensitively (for
			// example link "contacts" for Contacts), is preferred over any other link to that
			// module. Otherwise the first link to that module in server order wins.
			S4.link_field l = links.FirstOrDefault(x => string.Equals(x.module, relModule, StringComparison.OrdinalIgnoreCase) && string.Equals(x.name, relModule, StringComparison.OrdinalIgnoreCase))
				?? links.FirstOrDefault(x => string.Equals(x.module, relModule, StringComparison.OrdinalIgnoreCase));
			return l != null ? l.name : null;
		}

		/// <summary>
		/// Copies a proxy object into the same-named type of another proxy version, field by field
		/// by name (arrays item by item).
		/// </summary>
		static object Cv(object src, Type t)
		{
			// An object that already has the target type is returned as is, so v4_1 replies,
			// strings and numbers pass through without copying. Null stays null.
			if (src == null || t.IsInstanceOfType(src))
				return src;
			if (t.IsArray)
			{
				Array a = (Array)src, r = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++)
					r.SetValue(Cv(a.GetValue(i), t.GetElementType()), i);
				return r;
			}
			object o = Activator.CreateInstance(t);
			// Only public fields are copied, and each value is converted recursively, so nested
			// proxy objects and arrays of them are converted too. A target field with no
			// same-named source field keeps its default value.
			foreach (FieldInfo f in t.GetFields())
			{
				FieldInfo sf = src.GetType().GetField(f.Name);
				if (sf != null)
					f.SetValue(o, Cv(sf.GetValue(src), f.FieldType));
			}
			return o;
		}

		static T Cv<T>(object src)
		{
			return (T)Cv(src, typeof(T));
		}

		/// <summary>
		/// Records as name to value, skipping the ones the server reports deleted or missing
		/// (a "warning" entry).
		/// </summary>
		static List<Hashtable> Values(S4.entry_value[] list)
		{
			List<Hashtable> res = new List<Hashtable>();
			foreach (S4.entry_value e in list ?? new S4.entry_value[0])
			{
				Hashtable h = new Hashtable();
				foreach (S4.name_value nv in e.name_value_list ?? new S4.name_value[0])
					h[nv.name] = nv.value ?? "";
				if (h.Count == 0 || h.ContainsKey("warning"))
					continue;
				// The entry's id, when it has one, overrides any id field from the name-value
				// list.
				if (!string.IsNullOrEmpty(e.id))
					h["id"] = e.id;
				res.Add(h);
			}
			return res;
		}

		static void Check(error_value e)
		{
			// A null, empty or "0" error number means success.
			if (e != null && !string.IsNullOrEmpty(e.number) && e.number != "0")
				throw new ApplicationException("Error " + e.number + " " + e.name + ": " + e.description);
		}

		#endregion

		#region Helpers

		/// <summary>
		/// Sets the wrapper's lastError, logs it and returns it as an exception to throw.
		/// </summary>
		Exception Fail(string what, Exception e)
		{
			// Each call overwrites the previous lastError, so it only ever describes the latest
			// failure.
			wrapper.lastError = what + ": " + Msg(e);
			log.Error(wrapper.lastError);
			return new ApplicationException(wrapper.lastError, e);
		}

		static string Msg(Exception e)
		{
			SoapException se = e as SoapException;
			// SOAP faults get their detail text appended in parentheses. Other exceptions give
			// only their message.
			return se != null && se.Detail != null && !string.IsNullOrEmpty(se.Detail.InnerText) ? se.Message + " (" + se.Detail.InnerText + ")" : e.Message;
		}

		static bool IsMd5(string s)
		{
			// Only lowercase hex passes, so an uppercase hex string is not taken as a hash.
			return s != null && s.Length == 32 && s.All(c => (c >= '0' && c <= '9') || (c >= 'a' && c <= 'f'));
		}

		/// <summary>
		/// A value as the server takes it: dates as UTC "yyyy-MM-dd HH:mm:ss", numbers invariant,
		/// booleans as 1/0.
		/// </summary>
		static string Str(object v)
		{
			// ToUniversalTime treats Unspecified values as local time and leaves Utc values
			// unchanged.
			if (v is DateTime)
				return ((DateTime)v).ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
			if (v is bool)
				return (bool)v ? "1" : "0";
			// Numbers are written in the invariant culture, so 1.5 becomes "1.5" and not "1,5".
			// Null becomes an empty string through concatenation.
			return v is IFormattable ? ((IFormattable)v).ToString(null, CultureInfo.InvariantCulture) : v + "";
		}

		string Q(string v)
		{
			// Single quotes are doubled for every database, for example it's becomes it''s.
			// Backslashes are doubled only for KDMySQL, whose string literals treat a backslash as
			// an escape.
			v = (v ?? "").Replace("'", "''");
			return wrapper.DbType == KnownDBs.KDMySQL ? v.Replace("\\", "\\\\") : v;
		}

		static string And(params string[] conds)
		{
			// Empty conditions are dropped and the rest are wrapped in parentheses. Example:
			// And("a=1", "", "b=2") gives "(a=1) AND (b=2)", and all-empty input gives "".
			return string.Join(" AND ", conds.Where(c => !string.IsNullOrEmpty(c)).Select(c => "(" + c + ")"));
		}

		string Table(string module)
		{
			// A table name is taken from metadata only with v4_1. Otherwise, or when that name is
			// empty, the lowercased module name is used, for example Contacts becomes contacts.
			string table = proto == 4 ? Meta(module).table_name : null;
			return string.IsNullOrEmpty(table) ? module.ToLowerInvariant() : table;
		}

		static bool IsEmailField(string field)
		{
			return field == "email" || field == "email1" || field == "email2";
		}

		/// <summary>
		/// "table.field op 'value'"; for an e-mail field, a match on any address of the record.
		/// </summary>
		string Cond(string module, string field, string op, string value)
		{
			if (IsEmailField(field))
				return Table(module) + ".id IN (SELECT eabr.bean_id FROM email_addr_bean_rel eabr JOIN email_addresses ea ON (ea.id = eabr.email_address_id) WHERE eabr.deleted=0 AND ea.email_address_caps " + op + " '" + Q(value).ToUpperInvariant() + "')";
			return Table(module) + "." + field + " " + op + " '" + Q(value) + "'";
		}

		string Since(string module, DateTime since)
		{
			// A date before year 1000, such as DateTime.MinValue, means no date filter.
			if (since.Year < 1000)
				return "";
			// Matches strictly later changes, with the date sent as UTC text like every other
			// date.
			return Table(module) + ".date_modified > '" + since.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
		}

		bool RelateBoth(string module1, string id1, string module2, string id2)
		{
			string err;
			// The reverse direction is tried only when the first fails, and it looks up the link
			// on the other module. The result is true when either direction succeeds.
			return RelateTo(module1, id1, module2, id2, out err) == "0" || RelateTo(module2, id2, module1, id1, out err) == "0";
		}

		static CrmFieldTypeEnum FieldType(string sugarType)
		{
			switch (sugarType)
			{
				case "int": case "integer": case "long": case "tinyint": return CrmFieldTypeEnum.CFTInt;
				case "float": case "decimal": case "double": case "currency": return CrmFieldTypeEnum.CFTFloat;
				case "bool": return CrmFieldTypeEnum.CFTBool;
				case "enum": case "multienum": case "radioenum": case "dynamicenum": return CrmFieldTypeEnum.CFTEnum;
				case "datetime": case "datetimecombo": return CrmFieldTypeEnum.CFTDateTime;
				case "date": return CrmFieldTypeEnum.CFTDate;
				case "time": return CrmFieldTypeEnum.CFTTime;
				case "relate": case "link": case "parent": return CrmFieldTypeEnum.CFTLink;
				case "assigned_user_name": return CrmFieldTypeEnum.CFTUserId;
			}
			// Any type not listed above maps to CFTString.
			return CrmFieldTypeEnum.CFTString;
		}

		static ModuleInfo Info(string module)
		{
			// Typed fields come only from the repository registered as "Sugar". Without that
			// repository, or without its modules, every module is untyped.
			RepositoryInfo rep = RepositoryInfo.Get("Sugar");
			return rep != null && rep.modules != null ? rep[module] : null;
		}

		/// <summary>
		/// The repository module's fields plus id, date_modified and deleted; none (all fields)
		/// for a module the repository lacks.
		/// </summary>
		static string[] FieldNames(ModuleInfo mi)
		{
			if (mi == null || mi.fields == null)
				return new string[0];
			// Example: repository fields name and status give name, status, id, date_modified and
			// deleted, and Distinct removes any repeats.
			return mi.fields.Select(f => f.name).Concat(new string[] { "id", "date_modified", "deleted" }).Distinct().ToArray();
		}

		static DataItem MakeItem(string module, ModuleInfo mi, Hashtable h)
		{
			// A repository module gives a typed item, and any other module a plain item named
			// after it.
			DataItem di = mi != null ? new DataItem(mi, null, DateTime.MinValue) : new DataItem(module);
			di.Id = h["id"] as string;
			di.LastModificationTime = DTUtils.parseSugarDateTime(h["date_modified"] as string);
			foreach (DictionaryEntry e in h)
				di[e.Key] = Typed(mi, (string)e.Key, e.Value as string);
			return di;
		}

		static object Typed(ModuleInfo mi, string name, string v)
		{
			ModuleField f = mi != null && mi.fields != null ? mi[name] : null;
			// Empty values, and fields unknown to the repository, stay as strings.
			if (f == null || string.IsNullOrEmpty(v))
				return v;
			int i;
			double d;
			switch (f.GetFieldType())
			{
				case ModuleField.FieldType.DateTime: return DTUtils.parseSugarDateTime(v);
				case ModuleField.FieldType.Date: return DTUtils.parseSugarDate(v);
				case ModuleField.FieldType.Time: return DTUtils.parseSugarTime(v);
				// A number that fails to parse keeps its text, so the read does not fail.
				case ModuleField.FieldType.IntType: return int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? (object)i : v;
				case ModuleField.FieldType.FloatType:
				case ModuleField.FieldType.CurrencyType: return double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? (object)d : v;
			}
			return v;
		}

		static string[] DisplayFields(CrmSearchInfo sinf)
		{
			return sinf.display_fields.Concat(new string[] { "id" }).Distinct().ToArray();
		}

		static CrmItemInfo ItemInfo(CrmSearchInfo sinf, Hashtable h)
		{
			// Non-empty display fields are joined with spaces in their configured order, for
			// example "A" and "B" give "A B". When all are empty, the name falls back to last name
			// plus first name, then to name, then to "?".
			string name = string.Join(" ", sinf.display_fields.Select(f => h[f] as string).Where(v => !string.IsNullOrEmpty(v)));
			if (name == "")
				name = h["last_name"] != null ? (h["last_name"] + " " + h["first_name"]).Trim() : h["name"] as string ?? "?";
			return new CrmItemInfo(h["id"] as string, name, sinf.module);
		}

		#endregion
	}
}
