/*
 * Reads, writes, finds and deletes contacts, calendar events, mail messages, Outlook tasks and
 * mail folders in one mailbox through Microsoft Graph REST calls, for the synchronisation
 * framework. The public SynchAdapter overrides pick a per-type method by module name. Those
 * methods build URLs under the target user, send them through GraphGet, GraphPost, GraphPatch or
 * GraphDelete, and convert between Graph JSON and DataItem fields. A single HttpClient carries a
 * bearer token that is copied from the connector before each request, and most calls go through a
 * retry loop that waits on throttling replies. List reads follow @odata.nextLink page by page, and
 * event reads drop some items on the client by sensitivity and category.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Aga.Controls.Tree;

using VALRABEX.Common.Sync;
using VALRABEX.Common.Model;
using VALRABEX.Common;

using VALRABEX.Sync;

using log4net;
using System.Reflection;

using Microsoft.Exchange.WebServices.Data;

namespace VALRABEX.Sync {
	/// <summary>
	/// The adapter keeps little state of its own: the HTTP client and a cached task list id. The
	/// mailbox, token, time zone and current folder ids are read from Connector.GraphConnector each
	/// time they are used, so a change made on the connector applies from the next call onward.
	/// </summary>
	public class ExchangeAdapterGraph : SynchAdapter {
		
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		
		/// <summary>
		/// Every request URL starts from GraphUsersUrl, which ends with a slash, so URLs are built
		/// as GraphUsersUrl + TargetUser + "/..." with no separator added in between.
		/// </summary>
		private const string GraphBaseUrl = "https://graph.microsoft.com/v1.0";
		private const string GraphUsersUrl = GraphBaseUrl + "/users/";
		
		/// <summary>
		/// One client serves every request this adapter makes, and EnsureAuth overwrites its
		/// default Authorization header before each call. It is never disposed here.
		/// </summary>
		private HttpClient httpClient;
		/// <summary>
		/// This counts retries, not requests: a request that keeps being throttled is sent at most
		/// four times, once plus three retries.
		/// </summary>
		private const int MaxRetryAttempts = 3;
		
		public ExchangeConnector Connector { get; set; }

		/// <summary>
		/// The mailbox used as the path segment in every URL. Email wins when it is non-empty,
		/// otherwise User is used, and the value goes into the URL without encoding.
		/// GraphMessageToDataItem also compares the sender with it to set IsFromMe.
		/// </summary>
		private string TargetUser {
			get {
				var graphConnector = Connector.GraphConnector;
				string target = graphConnector.Email;
				if (string.IsNullOrEmpty(target)) target = graphConnector.User;
				return target;
			}
		}

		public string GraphTargetUser {
			get { return TargetUser; }
		}

		private string AccessToken {
			get { return Connector.GraphConnector.AccessToken; }
		}

		/// <summary>
		/// The Accept header is set once here. Each Graph call reads its token later through
		/// EnsureAuth, so building the adapter needs no token.
		/// </summary>
		public ExchangeAdapterGraph(ExchangeConnector connector) {
			this.Connector = connector;
			this.httpClient = new HttpClient();
			this.httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
		}

		public override string RepositoryName {
			get { return "Exchange"; }
		}

		/// <summary>
		/// Nothing is prepared or released around a sync run. The HTTP client is created in the
		/// constructor and the token is read per request.
		/// </summary>
		public void Init() {
		}

		public void Finish() {
		}

		/// <summary>
		/// Returns an empty modifier in both directions, whatever the value of from.
		/// </summary>
		public override string GetSynchModifier(bool from) {
			return "";
		}

		/// <summary>
		/// Converts HTML notes to plain text in four steps whose order matters. Example:
		/// "&lt;pre&gt;a&amp;amp;b&lt;br/&gt;c&lt;/pre&gt;" loses its pre tags, the br becomes
		/// "\n", the remaining tags are removed, and decoding gives "a&amp;b\nc". Converting br
		/// before the generic tag removal keeps the line breaks. Decoding last stops an encoded
		/// "&amp;lt;b&amp;gt;" in the text from being removed as a tag.
		/// </summary>
		private static string StripHtml(string html) {
			if (string.IsNullOrEmpty(html)) return "";
			string text = System.Text.RegularExpressions.Regex.Replace(html, @"</?pre[^>]*>", "");
			text = System.Text.RegularExpressions.Regex.Replace(text, @"<br\s*/?>", "\n");
			text = System.Text.RegularExpressions.Regex.Replace(text, @"<[^>]+>", "");
			return System.Net.WebUtility.HtmlDecode(text).Trim();
		}

		/// <summary>
		/// Returns the first of two keys whose value is non-null and not empty as a string,
		/// otherwise "". It never returns null. Example: FirstName unset and first_name "Ann" gives
		/// "Ann". The outgoing converters rely on this to accept both the Graph-style and the other
		/// field names.
		/// </summary>
		private static string GetField(DataItem item, string primaryKey, string fallbackKey) {
			if (item[primaryKey] != null && !string.IsNullOrEmpty(item[primaryKey].ToString()))
				return item[primaryKey].ToString();
			if (item[fallbackKey] != null && !string.IsNullOrEmpty(item[fallbackKey].ToString()))
				return item[fallbackKey].ToString();
			return "";
		}

		/// <summary>
		/// Gives the time zone id used in the Prefer header and in the timeZone field of outgoing
		/// event and task times. An adapter option that names an unknown zone is logged and
		/// skipped, and resolution moves on to the connector's zone, then the machine's local zone.
		/// The result is never null.
		/// </summary>
		private string GetUserTimeZone() {
			// 1. Check AdapterOptions
			if (AdapterOptions.IsSet("TimeZoneCode")) {
				string timezoneCode = AdapterOptions.S("TimeZoneCode");
				if (!string.IsNullOrEmpty(timezoneCode)) {
					try {
						TimeZoneInfo configTz = TimeZoneInfo.FindSystemTimeZoneById(timezoneCode);
						if (configTz != null) return configTz.Id;
					} catch (Exception ex) {
						log.Debug("GetUserTimeZone: Failed to find TimeZone for code " + timezoneCode + ": " + ex.Message);
					}
				}
			}
			
			// 2. Check Connector settings
			TimeZoneInfo timeZone = Connector.GraphConnector.TimeZone;
			if (timeZone != null) return timeZone.Id;
			
			// 3. Fallback to local
			return TimeZoneInfo.Local.Id;
		}

		/// <summary>
		/// Example: a zone id of "W. Europe Standard Time" gives Prefer: outlook.timezone="W.
		/// Europe Standard Time". This asks Graph to return event start and end as wall-clock
		/// values in that zone, and PopulateEventFields keeps them that way.
		/// </summary>
		private Dictionary<string, string> GetTimezoneHeaders() {
			string tzId = GetUserTimeZone();
			return new Dictionary<string, string> {
				{ "Prefer", "outlook.timezone=\"" + tzId + "\"" }
			};
		}

		/// <summary>
		/// "contacts" is returned as a marker for the default contacts folder. Callers compare
		/// against that exact string to choose between /contacts and /contactFolders/{id}/contacts.
		/// A dedicated contact folder id wins over the general current folder id.
		/// </summary>
		private string GetCurrentContactFolderId() {
			var graphConnector = Connector.GraphConnector;
			if (graphConnector != null) {
				if (!string.IsNullOrEmpty(graphConnector.CurrentContactFolderId))
					return graphConnector.CurrentContactFolderId;
				if (!string.IsNullOrEmpty(graphConnector.CurrentFolderId))
					return graphConnector.CurrentFolderId;
			}
			return "contacts";
		}

		/// <summary>
		/// Copies the connector's current token into the client's default header so a refreshed
		/// token is used. An empty token leaves whatever header was set before in place.
		/// </summary>
		private void EnsureAuth() {
			if (!string.IsNullOrEmpty(AccessToken)) {
				httpClient.DefaultRequestHeaders.Authorization = 
					new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", AccessToken);
			}
		}

		/// <summary>
		/// Sends requestFunc repeatedly while Graph answers 429 or 503 and returns the last
		/// response, success or not. requestFunc must build a new HttpRequestMessage on every call
		/// because a request message cannot be sent twice. Without a Retry-After header the waits
		/// are 10, 20 and 40 seconds, then the fourth throttled reply is returned. The calling
		/// thread is blocked with Thread.Sleep during each wait.
		/// </summary>
		private HttpResponseMessage ExecuteWithRetry(Func<HttpResponseMessage> requestFunc, string operationName) {
			HttpResponseMessage response = null;
			for (int attempt = 0; attempt <= MaxRetryAttempts; attempt++) {
				response = requestFunc();
				if (response.IsSuccessStatusCode) return response;

				int statusCode = (int)response.StatusCode;
				// Other failures such as 400, 401 or 404 come back at once, so the caller can log
				// the body and decide what they mean.
				if (statusCode != 429 && statusCode != 503) {
					return response;
				}

				if (attempt == MaxRetryAttempts) {
					log.Debug(string.Format("Graph: {0} - max retries ({1}) exhausted, status: {2}", operationName, MaxRetryAttempts, statusCode));
					return response;
				}

				int waitSeconds;
				if (response.Headers.Contains("Retry-After")) {
					// Retry-After is used only when it holds a whole number of seconds. Example:
					// "7" waits 7 s. A value that does not parse as an integer falls back to the
					// exponential wait for this attempt.
					if (!int.TryParse(response.Headers.GetValues("Retry-After").FirstOrDefault(), out waitSeconds)) {
						waitSeconds = (int)Math.Pow(2, attempt + 1) * 5; // 10s, 20s, 40s
					}
				} else {
					waitSeconds = (int)Math.Pow(2, attempt + 1) * 5;
				}
				log.Debug(string.Format("Graph: {0} - throttled ({1}), retrying in {2}s (attempt {3}/{4})", operationName, statusCode, waitSeconds, attempt + 1, MaxRetryAttempts));
				System.Threading.Thread.Sleep(waitSeconds * 1000);
			}
			return response;
		}

		private JObject GraphGet(string url) {
			return GraphGet(url, null);
		}

		/// <summary>
		/// GET with optional extra headers. It returns the parsed JSON object on success and null
		/// on any failed status once the retries are used up. Callers treat null as "not found" or
		/// as the end of paging. The body is read before the status check so a failure can be
		/// logged with Graph's error text. A successful body that is not a JSON object makes
		/// JObject.Parse throw.
		/// </summary>
		private JObject GraphGet(string url, Dictionary<string, string> additionalHeaders) {
			EnsureAuth();
			var response = ExecuteWithRetry(() => {
				var request = new HttpRequestMessage(HttpMethod.Get, url);
				if (httpClient.DefaultRequestHeaders.Authorization != null) {
					request.Headers.Authorization = httpClient.DefaultRequestHeaders.Authorization;
				}
				// Extra headers are added without validation so a value such as the quoted
				// outlook.timezone preference goes through as written.
				if (additionalHeaders != null) {
					foreach (var header in additionalHeaders) {
						request.Headers.TryAddWithoutValidation(header.Key, header.Value);
					}
				}
				return httpClient.SendAsync(request).Result;
			}, "GET");
			var body = response.Content.ReadAsStringAsync().Result;
			if (!response.IsSuccessStatusCode) {
				log.Debug(string.Format("Graph GET failed ({0}): {1}", response.StatusCode, body));
				return null;
			}
			return JObject.Parse(body);
		}

		/// <summary>
		/// The request body is wrapped in a new StringContent inside the lambda, so each retry
		/// sends its own content object. The POSTed JSON is logged only when the call fails.
		/// </summary>
		private JObject GraphPost(string url, string jsonBody) {
			EnsureAuth();
			var response = ExecuteWithRetry(() => httpClient.PostAsync(url, new StringContent(jsonBody, System.Text.Encoding.UTF8, "application/json")).Result, "POST");
			var body = response.Content.ReadAsStringAsync().Result;
			if (!response.IsSuccessStatusCode) {
				log.Debug("Graph POST request to " + url + ": " + jsonBody);
				log.Debug(string.Format("Graph POST failed ({0}): {1}", response.StatusCode, body));
				return null;
			}
			return JObject.Parse(body);
		}

		/// <summary>
		/// POST without retry.
		/// </summary>
		public bool GraphPostRaw(string url, string jsonBody) {
			// Sends a single POST with no retry and no response parsing, for callers that need
			// only success or failure. A throttled reply simply returns false.
			EnsureAuth();
			var content = new StringContent(jsonBody, System.Text.Encoding.UTF8, "application/json");
			var response = httpClient.PostAsync(url, content).Result;
			if (!response.IsSuccessStatusCode) {
				var body = response.Content.ReadAsStringAsync().Result;
				log.Debug(string.Format("Graph POST failed ({0}): {1}", response.StatusCode, body));
				return false;
			}
			return true;
		}

		/// <summary>
		/// Soft DELETE with retry (plain DELETE request, no permanentDelete attempt).
		/// </summary>
		public bool GraphDeleteSoft(string url) {
			// Uses the same retry loop as other calls but never tries permanentDelete, unlike
			// GraphPermanentDelete.
			EnsureAuth();
			var response = ExecuteWithRetry(() => httpClient.DeleteAsync(url).Result, "DELETE-SOFT");
			if (!response.IsSuccessStatusCode) {
				var body = response.Content.ReadAsStringAsync().Result;
				log.Debug(string.Format("Graph soft DELETE failed ({0}): {1}", response.StatusCode, body));
				return false;
			}
			return true;
		}

		/// <summary>
		/// Generic Graph GET for external callers.
		/// </summary>
		public JObject GraphGetPublic(string url) {
			// Returns null on failure, like the private GraphGet, and sends no time zone header.
			return GraphGet(url);
		}

		/// <summary>
		/// Generic Graph DELETE for external callers.
		/// </summary>
		public bool GraphDeletePublic(string url) {
			return GraphDelete(url);
		}

		/// <summary>
		/// Generic Graph event PATCH for external callers.
		/// </summary>
		public void PatchEvent(string eventId, JObject patchBody) {
			// Sends the given JSON as a PATCH on an event of the target user. The result is
			// discarded, so a failure shows up only in the log.
			var url = GraphUsersUrl + TargetUser + "/events/" + eventId;
			GraphPatch(url, patchBody.ToString());
		}

		/// <summary>
		/// Fetch lastModifiedDateTime for an event DataItem via individual GET.
		/// </summary>
		public void SetLastModificationTime(DataItem item) {
			// Leaves the item unchanged when it has no Id, when the GET fails or when the returned
			// value does not parse as a date.
			if (string.IsNullOrEmpty(item?.Id)) return;
			var url = GraphUsersUrl + TargetUser + "/events/" + item.Id + "?$select=lastModifiedDateTime";
			var res = GraphGet(url);
			if (res != null) {
				DateTime dt;
				if (DateTime.TryParse(res["lastModifiedDateTime"]?.ToString(), out dt)) {
					item.LastModificationTime = dt;
				}
			}
		}

		/// <summary>
		/// PATCH with retry, building content and request afresh for each attempt. The parsed
		/// response body is returned because the Save methods read lastModifiedDateTime from it.
		/// </summary>
		private JObject GraphPatch(string url, string jsonBody) {
			EnsureAuth();
			var response = ExecuteWithRetry(() => {
				var content = new StringContent(jsonBody, System.Text.Encoding.UTF8, "application/json");
				var request = new HttpRequestMessage(new HttpMethod("PATCH"), url) { Content = content };
				return httpClient.SendAsync(request).Result;
			}, "PATCH");
			var body = response.Content.ReadAsStringAsync().Result;
			if (!response.IsSuccessStatusCode) {
				log.Debug(string.Format("Graph PATCH failed ({0}): {1}", response.StatusCode, body));
				return null;
			}
			return JObject.Parse(body);
		}

		/// <summary>
		/// Plain DELETE with retry. Tasks go through here from DeleteItem, and GraphDeletePublic
		/// exposes it to other callers.
		/// </summary>
		private bool GraphDelete(string url) {
			EnsureAuth();
			var response = ExecuteWithRetry(() => httpClient.DeleteAsync(url).Result, "DELETE");
			if (!response.IsSuccessStatusCode) {
				var body = response.Content.ReadAsStringAsync().Result;
				log.Debug(string.Format("Graph DELETE failed ({0}): {1}", response.StatusCode, body));
				return false;
			}
			return true;
		}

		/// <summary>
		/// Tries POST {url}/permanentDelete first. On any failure, the failure is not logged and a
		/// plain DELETE is sent to the same item URL. Example: if permanentDelete answers 404 or
		/// 403, the soft DELETE decides the result. Neither request goes through the retry loop, so
		/// a throttled reply is final.
		/// </summary>
		private bool GraphPermanentDelete(string url) {
			EnsureAuth();
			string permanentUrl = url + "/permanentDelete";
			// Graph API uses POST for permanentDelete
			var response = httpClient.PostAsync(permanentUrl, null).Result;
			if (response.IsSuccessStatusCode) return true;
			// Fall back to regular deletion
			response = httpClient.DeleteAsync(url).Result;
			if (!response.IsSuccessStatusCode) {
				var body = response.Content.ReadAsStringAsync().Result;
				log.Debug(string.Format("Graph DELETE failed ({0}): {1}", response.StatusCode, body));
				return false;
			}
			return true;
		}
		
		
		// ==================== Items ====================

		public override ArrayList GetItemsByType(string itemType, string category, DateTime updatedSince) {
			// The short overload always asks for item details, which the long overload does not
			// read.
			return GetItemsByType(itemType, category, updatedSince, true);
		}

		/// <summary>
		/// Maps module names to Graph reads. "Accounts" is read from contacts and "Meetings" from
		/// events, and an unknown type gives an empty list with a log line. category is not used.
		/// </summary>
		public override ArrayList GetItemsByType(string itemType, string category, DateTime updatedSince, bool readItemDetails) {
			ArrayList results = new ArrayList();
			
			switch (itemType) {
				case "Contacts":
				case "Accounts":
					results = GetContacts(updatedSince);
					break;
					
				case "Appointments":
				case "Meetings":
					results = GetEvents(updatedSince);
					break;
					
				case "Emails":
					results = GetMessages(updatedSince);
					break;
					
				case "Tasks":
					results = GetTasks(updatedSince);
					break;


				case "Folders":
					results = GetFolders();
					break;

				default:
					// Any type starting with "Emails" reads the current mail folder from the
					// connector. The text after the prefix does not choose a folder.
					if (itemType.StartsWith("Emails")) { // Handle "Emails,Inbox" etc.
						results = GetMessages(updatedSince);
					} else {
						log.Debug("Graph: GetItemsByType not implemented for: " + itemType);
					}
					break;
			}
			
			return results;
		}

		/// <summary>
		/// Lists only the direct children of the current mail folder, and gives an empty list when
		/// no folder is set. Each item is stamped with DateTime.Now instead of a Graph modification
		/// time.
		/// </summary>
		private ArrayList GetFolders() {
			ArrayList results = new ArrayList();
			var parentId = GetCurrentMailFolderId();
			if (string.IsNullOrEmpty(parentId)) return results;

			var url = GraphUsersUrl + TargetUser + "/mailFolders/" + parentId + "/childFolders?$select=id,displayName,totalItemCount";
			
			while (!string.IsNullOrEmpty(url)) {
				var result = GraphGet(url);
				if (result == null) break;

				var folders = result["value"] as Newtonsoft.Json.Linq.JArray;
				if (folders != null) {
					ModuleInfo moduleInfo = GetInfoFor("Folders");
					foreach (var f in folders) {
						var id = f["id"]?.ToString();
						var displayName = f["displayName"]?.ToString() ?? "";
						
						// Without module info, a named DataItem is built and its Id set by hand,
						// because only the module constructor takes the id.
						DataItem di = moduleInfo != null 
							? new DataItem(moduleInfo, id, DateTime.Now) 
							: new DataItem("Folders");
						
						if (moduleInfo == null) di.Id = id;
						
						di["DisplayName"] = displayName;
						di.Name = displayName;
						
						results.Add(di);
					}
				}
				// nextLink is a full URL with the original query included, so the loop can request
				// it as is. Without one the loop ends.
				url = result["@odata.nextLink"]?.ToString();
			}

			return results;
		}

		/// <summary>
		/// Get all contacts via Graph API, with optional filter by lastModifiedDateTime.
		/// </summary>
		private ArrayList GetContacts(DateTime updatedSince) {
			// Reads every contact of the current contact folder, or only those changed since
			// updatedSince. DateTime.MinValue means a full read. A failed page stops the loop, and
			// the contacts gathered so far are still returned.
			ArrayList results = new ArrayList();
			string selectFields = "id,givenName,surname,middleName,title,emailAddresses,department,businessPhones,mobilePhone,homePhones,homeAddress,businessAddress,personalNotes,companyName,jobTitle,lastModifiedDateTime,categories,parentFolderId,birthday,assistantName";
			string filter = "";
			
			if (updatedSince > DateTime.MinValue) {
				// The cut-off is converted to UTC and written with a literal Z, for example
				// "lastModifiedDateTime ge yyyy-MM-ddTHH:mm:ssZ", so Graph compares it in UTC.
				filter = string.Format("&$filter=lastModifiedDateTime ge {0:yyyy-MM-ddTHH:mm:ssZ}", updatedSince.ToUniversalTime());
			}
			
			// Asks Graph to include just the two extended properties that GraphContactToDataItem
			// maps. The expand in GetContactById uses the same filter.
			string expandExt = "&$expand=singleValueExtendedProperties($filter=id eq 'String 0x3A2E' or id eq 'String 0x3A51')";
			
			// Use current contact folder if set, otherwise default "contacts" folder
			string folderId = GetCurrentContactFolderId();
			string url;
			if (!string.IsNullOrEmpty(folderId) && folderId != "contacts") {
				url = GraphUsersUrl + TargetUser + "/contactFolders/" + folderId + "/contacts?$select=" + selectFields + "&$top=100" + filter + expandExt;
			} else {
				url = GraphUsersUrl + TargetUser + "/contacts?$select=" + selectFields + "&$top=100" + filter + expandExt;
			}
			// Only the first 150 characters of the URL are logged.
			log.Debug("Graph: GetContacts URL: " + url.Substring(0, Math.Min(url.Length, 150)));

			while (!string.IsNullOrEmpty(url)) {
				var result = GraphGet(url);
				if (result == null) break;
				
				var contacts = result["value"] as Newtonsoft.Json.Linq.JArray;
				if (contacts != null) {
					foreach (var contact in contacts) {
						DataItem di = GraphContactToDataItem(contact);
						if (di != null) results.Add(di);
					}
				}
				url = result["@odata.nextLink"]?.ToString();
			}
			
			return results;
		}

		/// <summary>
		/// Get all calendar events via Graph API.
		/// </summary>
		private ArrayList GetEvents(DateTime updatedSince) {
			// Reads events changed since updatedSince, skipping private or confidential ones
			// unless ExchangeSyncPrivate is set and keeping only items that pass the category
			// options. With SyncRecurrentItems enabled, series masters are left out and their
			// occurrences and exceptions are added afterwards from the calendar view.
			ArrayList results = new ArrayList();
			string selectFields = "id,subject,start,end,location,body,attendees,organizer,lastModifiedDateTime,categories,isReminderOn,reminderMinutesBeforeStart,sensitivity,showAs,type,seriesMasterId";
			string filter = "";
			
			if (updatedSince > DateTime.MinValue) {
				filter = string.Format("&$filter=lastModifiedDateTime ge {0:yyyy-MM-ddTHH:mm:ssZ}", updatedSince.ToUniversalTime());
			}
			
			string url = GraphUsersUrl + TargetUser + "/events?$select=" + selectFields + "&$top=100" + filter;
			bool syncPrivate = AdapterOptions.B("ExchangeSyncPrivate");

			int nDays = 0;
			bool isRecurrentEnabled = false;
			// SyncRecurrentItems turns recurrence expansion on only when it parses as a positive
			// day count. Example: "30" reads occurrences up to 30 days ahead. An empty value, "n",
			// "0" or "abc" leaves it off, and non-numeric text is logged.
			string syncRecurrentVal = AdapterOptions.S("SyncRecurrentItems");
			if (!string.IsNullOrEmpty(syncRecurrentVal) && syncRecurrentVal != "n") {
				if (int.TryParse(syncRecurrentVal, out nDays) && nDays > 0) {
					isRecurrentEnabled = true;
					log.Debug("GetEvents: SyncRecurrentItems enabled, days=" + nDays);
				} else {
					log.Debug("GetEvents: SyncRecurrentItems set to non-numeric value: " + syncRecurrentVal);
				}
			}

			// Category filtering is done client-side
			string selectCat = AdapterOptions.S("ExchangeSelectCategory");
			// Both option lists are split on ';' and ',' with empty parts removed. Parts keep
			// their spaces here and are trimmed inside CheckItemCategories, so "A; B" works as A
			// and B.
			string[] selectCategories = !string.IsNullOrEmpty(selectCat) ? selectCat.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries) : null;
			string ignoreCat = AdapterOptions.S("ExchangeIgnoreCategory");
			string[] ignoreCategories = !string.IsNullOrEmpty(ignoreCat) ? ignoreCat.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries) : null;
			log.Debug("GetEvents: ExchangeSelectCategory=" + (selectCat ?? "(null)") + " ExchangeIgnoreCategory=" + (ignoreCat ?? "(null)") + " syncPrivate=" + syncPrivate);

			// The time zone headers are built once and reused for every page and for the
			// calendar-view pass, so all event times share one zone.
			Dictionary<string, string> timezoneHeaders = GetTimezoneHeaders();
			log.Debug("GetEvents: Using timezone=" + GetUserTimeZone() + " (TimeZoneCode option=" + (AdapterOptions.IsSet("TimeZoneCode") ? AdapterOptions.S("TimeZoneCode") : "(not set)") + ")");

			while (!string.IsNullOrEmpty(url)) {
				var result = GraphGet(url, timezoneHeaders);
				if (result == null) break;
				
				var events = result["value"] as Newtonsoft.Json.Linq.JArray;
				if (events != null) {
					foreach (var evt in events) {
						// A missing sensitivity counts as normal. Only private and confidential
						// items are skipped, and personal ones are kept.
						if (!syncPrivate) {
							var sensitivity = evt["sensitivity"]?.ToString() ?? "normal";
							if (sensitivity.Equals("private", StringComparison.OrdinalIgnoreCase) ||
								sensitivity.Equals("confidential", StringComparison.OrdinalIgnoreCase)) {
								continue;
							}
						}
						// Client-side category filter
						if (!CheckItemCategories(evt, selectCategories, ignoreCategories)) continue;
						
						// Skip RecurringMaster - occurrences are fetched via calendarView instead
						if (isRecurrentEnabled) {
							// Series masters are dropped only when recurrence expansion is on.
							// Otherwise a master passes through and is converted with
							// AppointmentType RecurringMaster.
							string evtType = evt["type"]?.ToString() ?? "";
							if (evtType.Equals("seriesMaster", StringComparison.OrdinalIgnoreCase)) {
								log.Debug("GetEvents: Skip RecurringMaster event, will sync occurrences via calendarView: " + (evt["subject"]?.ToString() ?? "(no subject)"));
								continue;
							}
						}
						
						DataItem di = GraphEventToDataItem(evt);
						if (di != null) results.Add(di);
					}
				}
				url = result["@odata.nextLink"]?.ToString();
			}

			// Fetch recurring event occurrences via calendarView
			if (isRecurrentEnabled) {
				// The occurrences are appended to the same list after the /events pass, so callers
				// get both in one result.
				GetRecurringEventOccurrences(results, updatedSince, nDays, syncPrivate, selectCategories, ignoreCategories, timezoneHeaders);
			}

			return results;
		}

		/// <summary>
		/// Fetch occurrences and exceptions of recurring events via the calendarView endpoint.
		/// </summary>
		private void GetRecurringEventOccurrences(ArrayList results, DateTime updatedSince, int nDays, bool syncPrivate, string[] selectCategories, string[] ignoreCategories, Dictionary<string, string> tzHeaders) {
			// Chooses the calendar-view window. The start is updatedSince unless that is more than
			// a month back, in which case it is today minus 14 days. Example: a full sync with
			// DateTime.MinValue and nDays 30 covers 14 days back to 30 days ahead. No lastModified
			// filter applies, so every occurrence in the window is returned.
			DateTime startDate = updatedSince;
			if (updatedSince < DateTime.Now.AddMonths(-1)) {
				startDate = DateTime.Now.Date.AddDays(-14);
			}
			DateTime endDate = DateTime.Now.Date.AddDays(nDays);
			
			log.Debug("GetRecurringEventOccurrences: startDate=" + startDate.ToString("yyyy-MM-dd") + " endDate=" + endDate.ToString("yyyy-MM-dd"));
			
			string selectFields = "id,subject,start,end,location,body,attendees,organizer,lastModifiedDateTime,categories,isReminderOn,reminderMinutesBeforeStart,sensitivity,showAs,type,seriesMasterId";
			// Both window ends are local dates converted to UTC and sent with a Z suffix.
			string startStr = startDate.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ");
			string endStr = endDate.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ");
			string url = GraphUsersUrl + TargetUser + "/calendarView?startDateTime=" + startStr + "&endDateTime=" + endStr + "&$select=" + selectFields + "&$top=100";
			
			while (!string.IsNullOrEmpty(url)) {
				var result = GraphGet(url, tzHeaders);
				if (result == null) break;
				
				var events = result["value"] as Newtonsoft.Json.Linq.JArray;
				if (events != null) {
					foreach (var evt in events) {
						// The /events pass has already collected single events in this window, so
						// only occurrences and exceptions are kept here to avoid listing them
						// twice.
						string evtType = evt["type"]?.ToString() ?? "";
						// Only occurrences and exceptions are taken from calendarView
						if (evtType.Equals("occurrence", StringComparison.OrdinalIgnoreCase) || 
							evtType.Equals("exception", StringComparison.OrdinalIgnoreCase)) {
							
							if (!syncPrivate) {
								var sensitivity = evt["sensitivity"]?.ToString() ?? "normal";
								if (sensitivity.Equals("private", StringComparison.OrdinalIgnoreCase) ||
									sensitivity.Equals("confidential", StringComparison.OrdinalIgnoreCase)) {
									continue;
								}
							}
							// Client-side category filter for recurring occurrences
							if (!CheckItemCategories(evt, selectCategories, ignoreCategories)) continue;
							
							log.Debug("GetRecurringEventOccurrences: Found " + evtType + ": " + (evt["subject"]?.ToString() ?? "(no subject)") + " at " + evt["start"]?["dateTime"]?.ToString());
							DataItem di = GraphEventToDataItem(evt);
							if (di != null) results.Add(di);
						}
					}
				}
				url = result["@odata.nextLink"]?.ToString();
			}
		}

		/// <summary>
		/// Add a single category to a message (preserves existing categories).
		/// </summary>
		public void AddMessageCategory(string messageId, string category) {
			// Get existing categories first
			var url = GraphUsersUrl + TargetUser + "/messages/" + messageId + "?$select=categories";
			// A read followed by a write: the current categories are fetched, and the message is
			// left as it is if that GET fails.
			var current = GraphGet(url);
			if (current == null) return;
			
			// A message without a categories array starts from an empty list, so the PATCH then
			// sends only the new category.
			var existingCats = ((current["categories"] as Newtonsoft.Json.Linq.JArray) ?? new Newtonsoft.Json.Linq.JArray())
				.Select(c => c.ToString()).ToList();
			
			// The check ignores case. Example: existing ["Red"] and category "red" sends no PATCH,
			// while "Blue" sends ["Red","Blue"].
			if (!existingCats.Contains(category, StringComparer.OrdinalIgnoreCase)) {
				existingCats.Add(category);
				var patchUrl = GraphUsersUrl + TargetUser + "/messages/" + messageId;
				var payload = new JObject { ["categories"] = new JArray(existingCats) };
				GraphPatch(patchUrl, payload.ToString());
			}
		}

		/// <summary>
		/// Returns true when the item carries at least one selected category, if any are selected,
		/// and none of the ignored ones. Names are trimmed and compared without regard to case.
		/// Example: select [A,B], ignore [C], item [a,c] gives selectPass true and ignorePass
		/// false, so the item is dropped. Null or empty lists pass everything.
		/// </summary>
		private bool CheckItemCategories(Newtonsoft.Json.Linq.JToken item, string[] selectCategories, string[] ignoreCategories) {
			// Extract item's categories into a HashSet
			var itemCategories = item["categories"] as Newtonsoft.Json.Linq.JArray;
			var itemCatSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			if (itemCategories != null) {
				foreach (var cat in itemCategories) {
					string c = cat.ToString();
					if (!string.IsNullOrEmpty(c)) itemCatSet.Add(c);
				}
			}

			// Select pass: item must have at least one of the selected categories (OR semantics)
			bool selectPass = true;
			if (selectCategories != null && selectCategories.Length > 0) {
				selectPass = false;
				foreach (string selectCat in selectCategories) {
					if (!string.IsNullOrEmpty(selectCat.Trim()) && itemCatSet.Contains(selectCat.Trim())) {
						selectPass = true; break;
					}
				}
				if (!selectPass) {
					log.Debug("CheckItemCategories: selectPass=false, item categories=[" + string.Join(",", itemCatSet) + "], required=[" + string.Join(",", selectCategories) + "]");
				}
			}

			// Ignore pass: item must NOT have any of the ignored categories
			bool ignorePass = true;
			if (ignoreCategories != null && ignoreCategories.Length > 0) {
				foreach (string ignoreCat in ignoreCategories) {
					if (!string.IsNullOrEmpty(ignoreCat.Trim()) && itemCatSet.Contains(ignoreCat.Trim())) {
						ignorePass = false;
						log.Debug("CheckItemCategories: ignorePass=false, item has ignored category: " + ignoreCat.Trim());
						break;
					}
				}
			}

			return selectPass && ignorePass;
		}

		/// <summary>
		/// Get all email messages via Graph API.
		/// </summary>
		private ArrayList GetMessages(DateTime updatedSince) {
			// Reads messages of the current mail folder and gives an empty list when no folder is
			// set. The select list here has no parentFolderId, so ParentFolderId comes out empty
			// for list reads and is filled only by GetMessageById.
			ArrayList results = new ArrayList();
			string mailFolderId = GetCurrentMailFolderId();

			if (string.IsNullOrEmpty(mailFolderId)) {
				log.Debug("Graph: GetMessages - no mail folder resolved");
				return results;
			}

			string selectFields = "id,subject,body,from,toRecipients,ccRecipients,bccRecipients,internetMessageId,createdDateTime,sentDateTime,lastModifiedDateTime,hasAttachments,isRead,categories";
			string filter = "";
			
			if (updatedSince > DateTime.MinValue) {
				filter = string.Format("&$filter=lastModifiedDateTime ge {0:yyyy-MM-ddTHH:mm:ssZ}", updatedSince.ToUniversalTime());
			}
			
			string url = GraphUsersUrl + TargetUser + "/mailFolders/" + mailFolderId + "/messages?$select=" + selectFields + "&$top=100" + filter;

			while (!string.IsNullOrEmpty(url)) {
				var result = GraphGet(url);
				if (result == null) break;
				
				var messages = result["value"] as Newtonsoft.Json.Linq.JArray;
				if (messages != null) {
					foreach (var msg in messages) {
						DataItem di = GraphMessageToDataItem(msg);
						if (di != null) results.Add(di);
					}
				}
				url = result["@odata.nextLink"]?.ToString();
			}

			return results;
		}

		/// <summary>
		/// Prefers the mail-specific folder id, then the general current folder id. It returns null
		/// instead of a default, so callers without a folder either skip or post to /messages.
		/// </summary>
		private string GetCurrentMailFolderId() {
			var graphConnector = Connector.GraphConnector;
			if (graphConnector != null && !string.IsNullOrEmpty(graphConnector.CurrentMailFolderId))
				return graphConnector.CurrentMailFolderId;
			if (graphConnector != null && !string.IsNullOrEmpty(graphConnector.CurrentFolderId))
				return graphConnector.CurrentFolderId;
			return null;
		}

		/// <summary>
		/// Get all tasks via Graph API.
		/// </summary>
		private ArrayList GetTasks(DateTime updatedSince) {
			// Reads Outlook tasks from the default task folder, or from /outlook/tasks when no
			// folder id resolves, using the same paging and lastModified filter as the other
			// readers.
			ArrayList results = new ArrayList();
			string selectFields = "id,subject,body,status,importance,dueDateTime,startDateTime,reminderDateTime,lastModifiedDateTime,isReminderOn";
			string filter = "";
			
			if (updatedSince > DateTime.MinValue) {
				filter = string.Format("&$filter=lastModifiedDateTime ge {0:yyyy-MM-ddTHH:mm:ssZ}", updatedSince.ToUniversalTime());
			}
			
			// Use the task list ID if available
			string taskListId = GetDefaultTaskListId();
			string url;
			if (!string.IsNullOrEmpty(taskListId)) {
				url = GraphUsersUrl + TargetUser + "/outlook/taskFolders/" + taskListId + "/tasks?$select=" + selectFields + "&$top=100" + filter;
			} else {
				url = GraphUsersUrl + TargetUser + "/outlook/tasks?$select=" + selectFields + "&$top=100" + filter;
			}

			while (!string.IsNullOrEmpty(url)) {
				var result = GraphGet(url);
				if (result == null) break;
				
				var tasks = result["value"] as Newtonsoft.Json.Linq.JArray;
				if (tasks != null) {
					foreach (var task in tasks) {
						DataItem di = GraphTaskToDataItem(task);
						if (di != null) results.Add(di);
					}
				}
				url = result["@odata.nextLink"]?.ToString();
			}

			return results;
		}

		/// <summary>
		/// Get the default task list ID for the target user.
		/// </summary>
		private string GetDefaultTaskListId() {
			// The first non-empty id found is cached for the life of the adapter. While the result
			// is null or empty, every call queries Graph again.
			if (!string.IsNullOrEmpty(defaultTaskListId)) return defaultTaskListId;
			
			var url = GraphUsersUrl + TargetUser + "/outlook/taskFolders?$select=id,name,isDefaultFolder";
			log.Debug("Graph: GetDefaultTaskListId URL: " + url);
			var result = GraphGet(url);
			if (result != null) {
				var taskLists = result["value"] as Newtonsoft.Json.Linq.JArray;
				if (taskLists != null) {
					foreach (var list in taskLists) {
						// A list with no isDefaultFolder value gives null, which does not equal
						// true, so it is not taken as the default.
						if (list["isDefaultFolder"]?.Value<bool>() == true) {
							defaultTaskListId = list["id"]?.ToString();
							return defaultTaskListId;
						}
					}
					// Fall back to first list if no default found
					if (taskLists.Count > 0) {
						defaultTaskListId = taskLists[0]["id"]?.ToString();
					}
				}
			}
			return defaultTaskListId;
		}

		private string defaultTaskListId = null;

		/// <summary>
		/// Convert Graph API task JSON to DataItem.
		/// </summary>
		private DataItem GraphTaskToDataItem(Newtonsoft.Json.Linq.JToken task) {
			// Falls back to a named DataItem when no Tasks module info exists, so tasks convert
			// even without module metadata. A missing or unparsable lastModifiedDateTime leaves
			// MinValue.
			ModuleInfo moduleInfo = GetInfoFor("Tasks");
			string id = task["id"]?.ToString();
			DateTime lastMod = DateTime.MinValue;
			if (task["lastModifiedDateTime"] != null) {
				DateTime.TryParse(task["lastModifiedDateTime"].ToString(), out lastMod);
			}
			
			DataItem di;
			if (moduleInfo != null) {
				di = new DataItem(moduleInfo, id, lastMod);
			} else {
				di = new DataItem("Tasks");
				di.Id = id;
				di.LastModificationTime = lastMod;
			}
			
			di["Subject"] = task["subject"]?.ToString() ?? "";
			
			// Body
			if (task["body"] != null) {
				string bodyContent = task["body"]?["content"]?.ToString() ?? "";
				string contentType = task["body"]?["contentType"]?.ToString() ?? "text";
				// The body type is kept, HTML or text, unlike events, whose HTML is converted to
				// text.
				if (contentType.ToLower() == "html") {
					di["Body"] = new MessageBody(BodyType.HTML, bodyContent);
				} else {
					di["Body"] = new MessageBody(BodyType.Text, bodyContent);
				}
			}
			
			string status = task["status"]?.ToString() ?? "notStarted";
			// Graph's camelCase status values become PascalCase names, and any other value is
			// stored unchanged. DataItemToGraphTask reverses this mapping.
			switch (status) {
				case "notStarted": di["Status"] = "NotStarted"; break;
				case "inProgress": di["Status"] = "InProgress"; break;
				case "completed": di["Status"] = "Completed"; break;
				case "waitingOnOthers": di["Status"] = "WaitingOnOthers"; break;
				case "deferred": di["Status"] = "Deferred"; break;
				default: di["Status"] = status; break;
			}
			
			string importance = task["importance"]?.ToString() ?? "normal";
			// Only "low" and "high" are mapped, so every other value, a missing one included,
			// becomes "Normal".
			switch (importance) {
				case "low": di["Importance"] = "Low"; break;
				case "high": di["Importance"] = "High"; break;
				default: di["Importance"] = "Normal"; break;
			}
			
			if (task["dueDateTime"] != null) {
				string dtStr = task["dueDateTime"]?["dateTime"]?.ToString();
				if (!string.IsNullOrEmpty(dtStr)) {
					DateTime dt;
					if (DateTime.TryParse(dtStr, out dt)) {
						// The returned timeZone field is not read. The wall-clock text is parsed
						// and marked Local without shifting its hours.
						dt = DateTime.SpecifyKind(dt, DateTimeKind.Local);
						di["DueDate"] = dt;
					}
				}
			}
			
			if (task["startDateTime"] != null) {
				string dtStr = task["startDateTime"]?["dateTime"]?.ToString();
				if (!string.IsNullOrEmpty(dtStr)) {
					DateTime dt;
					if (DateTime.TryParse(dtStr, out dt)) {
						dt = DateTime.SpecifyKind(dt, DateTimeKind.Local);
						di["StartDate"] = dt;
					}
				}
			}
			
			// Stored as the string "True" or "False". A missing isReminderOn gives "False".
			di["ReminderSet"] = (task["isReminderOn"]?.Value<bool>() ?? false).ToString();
			
			if (task["reminderDateTime"] != null) {
				string dtStr = task["reminderDateTime"]?["dateTime"]?.ToString();
				if (!string.IsNullOrEmpty(dtStr)) {
					DateTime dt;
					if (DateTime.TryParse(dtStr, out dt)) {
						di["ReminderTime"] = dt;
					}
				}
			}
			
			SetDataItemName(di);
			return di;
		}

		/// <summary>
		/// Save (create or update) a task via Graph API.
		/// </summary>
		private void SaveTask(DataItem item) {
			// An empty Id means create. The new task goes to the default task folder when one
			// resolves, and its Id is taken from the response. A failed POST leaves Id empty.
			// Updates PATCH /outlook/tasks/{id} and discard the result, so LastModificationTime is
			// not refreshed for tasks.
			var graphTask = DataItemToGraphTask(item);
			if (graphTask == null) return;
			
			if (string.IsNullOrEmpty(item.Id)) {
				// Create new task
				string taskListId = GetDefaultTaskListId();
				string url;
				if (!string.IsNullOrEmpty(taskListId)) {
					url = GraphUsersUrl + TargetUser + "/outlook/taskFolders/" + taskListId + "/tasks";
				} else {
					url = GraphUsersUrl + TargetUser + "/outlook/tasks";
				}
				var result = GraphPost(url, graphTask.ToString());
				if (result != null) {
					item.Id = result["id"]?.ToString();
				}
			} else {
				// Update existing task
				var url = GraphUsersUrl + TargetUser + "/outlook/tasks/" + item.Id;
				GraphPatch(url, graphTask.ToString());
			}
		}

		/// <summary>
		/// Convert DataItem to Graph API task JSON.
		/// </summary>
		private Newtonsoft.Json.Linq.JObject DataItemToGraphTask(DataItem item) {
			// Only non-empty values are written, and Graph PATCH leaves omitted properties
			// unchanged, so clearing a field locally does not clear it in the mailbox.
			var task = new Newtonsoft.Json.Linq.JObject();
			
			string subject = GetField(item, "Subject", "name");
			if (!string.IsNullOrEmpty(subject)) task["subject"] = subject;
			
			string body = GetField(item, "Body", "description");
			if (!string.IsNullOrEmpty(body)) {
				task["body"] = new Newtonsoft.Json.Linq.JObject {
					["contentType"] = BodyContentType(item["Body"]),
					["content"] = body
				};
			}
			
			string status = GetField(item, "Status", "status");
			if (!string.IsNullOrEmpty(status)) {
				switch (status) {
					case "NotStarted": task["status"] = "notStarted"; break;
					case "InProgress": task["status"] = "inProgress"; break;
					case "Completed": task["status"] = "completed"; break;
					case "WaitingOnOthers": task["status"] = "waitingOnOthers"; break;
					case "Deferred": task["status"] = "deferred"; break;
					// Unknown status text is only lowercased. Example: "Waiting" becomes
					// "waiting", which is sent as is.
					default: task["status"] = status.ToLower(); break;
				}
			}
			
			// The empty fallback key means only Importance is consulted. "High" is sent as "high".
			string importance = GetField(item, "Importance", "");
			if (!string.IsNullOrEmpty(importance)) {
				task["importance"] = importance.ToLower();
			}
			
			// A DateTime value is used directly, and text is parsed. A parse failure leaves
			// MinValue and the field is skipped. The time goes out as wall-clock text with the
			// user's zone name instead of being converted to UTC.
			if (item["DueDate"] != null && !string.IsNullOrEmpty(item["DueDate"].ToString())) {
				DateTime dt;
				if (item["DueDate"] is DateTime) dt = (DateTime)item["DueDate"];
				else DateTime.TryParse(item["DueDate"].ToString(), out dt);
				
				if (dt != DateTime.MinValue) {
					task["dueDateTime"] = new Newtonsoft.Json.Linq.JObject {
						["dateTime"] = dt.ToString("yyyy-MM-ddTHH:mm:ss"),
						["timeZone"] = GetUserTimeZone()
					};
				}
			}
			
			if (item["StartDate"] != null && !string.IsNullOrEmpty(item["StartDate"].ToString())) {
				DateTime dt;
				if (item["StartDate"] is DateTime) dt = (DateTime)item["StartDate"];
				else DateTime.TryParse(item["StartDate"].ToString(), out dt);
				
				if (dt != DateTime.MinValue) {
					task["startDateTime"] = new Newtonsoft.Json.Linq.JObject {
						["dateTime"] = dt.ToString("yyyy-MM-ddTHH:mm:ss"),
						["timeZone"] = GetUserTimeZone()
					};
				}
			}
			
			return task;
		}

		public override DataItem GetItemById(string itemType, string id) {
			// A null or empty id gives null without any request. Any type starting with "Emails"
			// reads a message.
			if (string.IsNullOrEmpty(id)) return null;

			switch (itemType) {
				case "Contacts":
					return GetContactById(id);
				case "Appointments":
				case "Meetings":
					return GetEventById(id);
				case "Emails":
					return GetMessageById(id);
				case "Tasks":
					return GetTaskById(id);
				case "Folders":
					return GetFolderById(id);
				default:
					if (itemType.StartsWith("Emails")) return GetMessageById(id);
					break;
			}
			log.Debug("Graph: GetItemById not implemented for: " + itemType);
			return null;
		}

		private DataItem GetFolderById(string id) {
			// Only id and displayName are requested. Like GetFolders, the item is stamped with the
			// current time.
			var url = GraphUsersUrl + TargetUser + "/mailFolders/" + id + "?$select=id,displayName";
			var result = GraphGet(url);
			if (result == null) return null;
			
			ModuleInfo moduleInfo = GetInfoFor("Folders");
			DataItem item = moduleInfo != null 
				? new DataItem(moduleInfo, id, System.DateTime.Now) 
				: new DataItem("Folders");
			
			if (moduleInfo == null) item.Id = id;
			item["DisplayName"] = result["displayName"]?.ToString() ?? "";
			item.Name = item["DisplayName"]?.ToString();
			return item;
		}

		private DataItem GetContactById(string id) {
			// Expands the same two extended properties as GetContacts, so a single read converts
			// to the same fields as a list read.
			var url = GraphUsersUrl + TargetUser + "/contacts/" + id + "?$expand=singleValueExtendedProperties($filter=id eq 'String 0x3A2E' or id eq 'String 0x3A51')";
			var result = GraphGet(url);
			if (result == null) return null;
			return GraphContactToDataItem(result);
		}

		/// <summary>
		/// Applies the same time zone header, sensitivity rule and category options as GetEvents.
		/// An event filtered out here returns null, just as a missing one does.
		/// </summary>
		private DataItem GetEventById(string id) {
			var url = GraphUsersUrl + TargetUser + "/events/" + id;
			var result = GraphGet(url, GetTimezoneHeaders());
			if (result == null) return null;

			// Apply sensitivity filter
			if (!AdapterOptions.B("ExchangeSyncPrivate")) {
				var sensitivity = result["sensitivity"]?.ToString() ?? "normal";
				if (sensitivity.Equals("private", StringComparison.OrdinalIgnoreCase) ||
					sensitivity.Equals("confidential", StringComparison.OrdinalIgnoreCase)) {
					log.Debug("GetEventById: skipping private event " + id);
					return null;
				}
			}

			// Apply category filter
			string selectCat = AdapterOptions.S("ExchangeSelectCategory");
			string[] selectCategories = !string.IsNullOrEmpty(selectCat) ? selectCat.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries) : null;
			string ignoreCat = AdapterOptions.S("ExchangeIgnoreCategory");
			string[] ignoreCategories = !string.IsNullOrEmpty(ignoreCat) ? ignoreCat.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries) : null;

			if (!CheckItemCategories(result, selectCategories, ignoreCategories)) {
				log.Debug("GetEventById: skipping event due to category filter: " + id);
				return null;
			}

			return GraphEventToDataItem(result);
		}

		private DataItem GetMessageById(string id) {
			// The select list includes parentFolderId, which list reads do not request, so
			// ParentFolderId is filled only on this path.
			var url = GraphUsersUrl + TargetUser + "/messages/" + id + "?$select=id,subject,body,from,toRecipients,ccRecipients,bccRecipients,internetMessageId,createdDateTime,sentDateTime,lastModifiedDateTime,hasAttachments,categories,parentFolderId";
			var result = GraphGet(url);
			if (result == null) return null;
			return GraphMessageToDataItem(result);
		}

		private DataItem GetTaskById(string id) {
			// No $select is sent, so every task property comes back and goes through the same
			// conversion as list reads.
			var url = GraphUsersUrl + TargetUser + "/outlook/tasks/" + id;
			var result = GraphGet(url);
			if (result == null) return null;
			return GraphTaskToDataItem(result);
		}

		public override void SaveItem(DataItem item) {
			// Null items and items flagged DontSave are ignored without logging.
			if (item == null) return;
			if (item.DontSave) return;
			
			string itemType = "";
			// The type comes from Module.name when a module is attached, otherwise from
			// ModuleName. With neither, the empty type reaches the default branch and is only
			// logged.
			if (item.Module != null) itemType = item.Module.name ?? "";
			else if (!string.IsNullOrEmpty(item.ModuleName)) itemType = item.ModuleName;
			
			switch (itemType) {
				case "Contacts":
					SaveContact(item);
					break;
				case "Appointments":
				case "Meetings":
					SaveEvent(item);
					break;
				case "Emails":
					SaveMessage(item);
					break;
				case "Tasks":
					SaveTask(item);
					break;
				case "Folders":
					SaveFolder(item);
					break;
				default:
					if (itemType.StartsWith("Emails")) {
						SaveMessage(item);
					} else {
						log.Debug("Graph: SaveItem not implemented for module: " + itemType);
					}
					break;
			}
		}

		/// <summary>
		/// Save (create or update) a contact via Graph API.
		/// </summary>
		private void SaveContact(DataItem item) {
			// Creates when Id is empty, into the current contact folder unless it is the
			// "contacts" marker, and otherwise PATCHes /contacts/{id}. A successful create sets Id
			// and LastModificationTime, the latter from the response or DateTime.UtcNow when it
			// does not parse. A failed POST leaves Id empty, so the next save tries to create
			// again.
			var graphContact = DataItemToGraphContact(item);
			if (graphContact == null) return;

			bool isNew = string.IsNullOrEmpty(item.Id);

			if (isNew) {
				// Create new contact — use current contact folder if available
				string folderId = GetCurrentContactFolderId();
				string url;
				if (!string.IsNullOrEmpty(folderId) && folderId != "contacts") {
					url = GraphUsersUrl + TargetUser + "/contactFolders/" + folderId + "/contacts";
				} else {
					url = GraphUsersUrl + TargetUser + "/contacts";
				}
				var result = GraphPost(url, graphContact.ToString());
				if (result != null) {
					item.Id = result["id"]?.ToString();
					DateTime dt;
					if (DateTime.TryParse(result["lastModifiedDateTime"]?.ToString(), out dt))
						item.LastModificationTime = dt;
					else
						item.LastModificationTime = DateTime.UtcNow;
				}
			} else {
				// Update existing contact
				var url = GraphUsersUrl + TargetUser + "/contacts/" + item.Id;
				var result = GraphPatch(url, graphContact.ToString());
				if (result != null) {
					DateTime dt;
					if (DateTime.TryParse(result["lastModifiedDateTime"]?.ToString(), out dt))
						item.LastModificationTime = dt;
				}
			}
		}

		/// <summary>
		/// Save (create or update) an event via Graph API.
		/// </summary>
		private void SaveEvent(DataItem item) {
			// Events always go to the default /events collection. LastModificationTime is handled
			// as for contacts, and after the write the DataItem's _Item is made to hold a
			// GraphAppointmentProxy bound to this adapter.
			var graphEvent = DataItemToGraphEvent(item);
			if (graphEvent == null) return;

			if (string.IsNullOrEmpty(item.Id)) {
				// Create new event
				var url = GraphUsersUrl + TargetUser + "/events";
				var result = GraphPost(url, graphEvent.ToString());
				if (result != null) {
					item.Id = result["id"]?.ToString();
					DateTime dt;
					if (DateTime.TryParse(result["lastModifiedDateTime"]?.ToString(), out dt))
						item.LastModificationTime = dt;
					else
						item.LastModificationTime = DateTime.UtcNow;
				}
			} else {
				// Update existing event
				var url = GraphUsersUrl + TargetUser + "/events/" + item.Id;
				var result = GraphPatch(url, graphEvent.ToString());
				if (result != null) {
					DateTime dt;
					if (DateTime.TryParse(result["lastModifiedDateTime"]?.ToString(), out dt))
						item.LastModificationTime = dt;
				}
			}
			
			// Ensure GraphAppointmentProxy is attached and current
			if (item["_Item"] == null || !(item["_Item"] is GraphAppointmentProxy)) {
				// A new proxy is attached only once an Id exists, so a failed create leaves _Item
				// as it was. An existing proxy gets the current Id, which matters after a create
				// gave the item its first Id.
				if (!string.IsNullOrEmpty(item.Id)) {
					item["_Item"] = new GraphAppointmentProxy() { 
						EventId = item.Id, 
						Adapter = this,
						Subject = item["Subject"]?.ToString() ?? ""
					};
				}
			} else {
				var proxy = item["_Item"] as GraphAppointmentProxy;
				if (proxy != null) {
					proxy.EventId = item.Id;
					proxy.Adapter = this;
				}
			}
		}

		/// <summary>
		/// Save (create or update) a message via Graph API.
		/// </summary>
		private void SaveMessage(DataItem item) {
			// Creates in the current mail folder when one is set, otherwise in /messages, and
			// keeps the returned Id. Updates PATCH the message and discard the response.
			var graphMsg = DataItemToGraphMessage(item);
			if (graphMsg == null) return;

			string mailFolderId = GetCurrentMailFolderId();

			if (string.IsNullOrEmpty(item.Id)) {
				string url;
				if (!string.IsNullOrEmpty(mailFolderId)) {
					url = GraphUsersUrl + TargetUser + "/mailFolders/" + mailFolderId + "/messages";
				} else {
					url = GraphUsersUrl + TargetUser + "/messages";
				}
				var result = GraphPost(url, graphMsg.ToString());
				if (result != null) {
					item.Id = result["id"]?.ToString();
				}
			} else {
				var url = GraphUsersUrl + TargetUser + "/messages/" + item.Id;
				GraphPatch(url, graphMsg.ToString());
			}
		}

		/// <summary>
		/// Works only under the current mail folder and does nothing without one. On create the
		/// name comes from DisplayName, then Subject, then "Folder_" plus eight hex characters from
		/// a new GUID. A child folder of the same name is looked up first, and its id is reused
		/// when found, so repeated saves do not create duplicates. Renames happen only when
		/// DisplayName is set.
		/// </summary>
		private void SaveFolder(DataItem item) {
			var parentId = GetCurrentMailFolderId();
			if (string.IsNullOrEmpty(parentId)) {
				log.Debug("Graph: SaveFolder - no parent folder context set");
				return;
			}

			if (string.IsNullOrEmpty(item.Id)) {
				// Create new folder
				string displayName = item["DisplayName"]?.ToString();
				if (string.IsNullOrEmpty(displayName)) {
					displayName = item["Subject"]?.ToString();
				}
				if (string.IsNullOrEmpty(displayName)) {
					displayName = "Folder_" + Guid.NewGuid().ToString("N").Substring(0, 8);
				}
				
				// First check if folder already exists by name
				var filterUrl = GraphUsersUrl + TargetUser + "/mailFolders/" + parentId + "/childFolders?$filter=displayName eq '" + Uri.EscapeDataString(displayName.Replace("'", "''")) + "'&$select=id";
				var existing = GraphGet(filterUrl);
				if (existing != null) {
					var existingValues = existing["value"] as Newtonsoft.Json.Linq.JArray;
					if (existingValues != null && existingValues.Count > 0) {
						item.Id = existingValues[0]["id"]?.ToString();
						log.Debug("Graph: Found existing folder '" + displayName + "' id=" + item.Id);
						return;
					}
				}
				
				// Create new folder
				var createBody = "{\"displayName\":\"" + displayName.Replace("\"", "\\\"") + "\"}";
				var createUrl = GraphUsersUrl + TargetUser + "/mailFolders/" + parentId + "/childFolders";
				var result = GraphPost(createUrl, createBody);
				if (result != null) {
					item.Id = result["id"]?.ToString();
					log.Debug("Graph: Created folder '" + displayName + "' id=" + item.Id);
				}
			} else {
				// Update existing folder
				var displayName = item["DisplayName"]?.ToString();
				if (!string.IsNullOrEmpty(displayName)) {
					var patchBody = "{\"displayName\":\"" + displayName.Replace("\"", "\\\"") + "\"}";
					var url = GraphUsersUrl + TargetUser + "/mailFolders/" + item.Id;
					GraphPatch(url, patchBody);
				}
			}
		}

		public override bool DeleteItem(DataItem item) {
			// Items without an Id return false with no request.
			if (item == null || string.IsNullOrEmpty(item.Id)) return false;
			
			string itemType = "";
			if (item.Module != null) itemType = item.Module.name ?? "";
			else if (!string.IsNullOrEmpty(item.ModuleName)) itemType = item.ModuleName;
			
			// Contacts, events and messages try a permanent delete with a soft fallback, and tasks
			// get a plain retried DELETE. Folders and other types are not deleted and return
			// false.
			switch (itemType) {
				case "Contacts":
					return GraphPermanentDelete(GraphUsersUrl + TargetUser + "/contacts/" + item.Id);
				case "Appointments":
				case "Meetings":
					return GraphPermanentDelete(GraphUsersUrl + TargetUser + "/events/" + item.Id);
				case "Emails":
					return GraphPermanentDelete(GraphUsersUrl + TargetUser + "/messages/" + item.Id);
				case "Tasks":
					return GraphDelete(GraphUsersUrl + TargetUser + "/outlook/tasks/" + item.Id);
				default:
					log.Debug("Graph: DeleteItem not implemented for module: " + itemType);
					return false;
			}
		}

		public override string[] FindItems(string itemType, Hashtable searchValues, int maxItems) {
			// For Graph API, we use $filter on endpoints.
			if ((itemType == "Contacts" || itemType == "Accounts") && searchValues != null) {
				return FindContacts(searchValues, maxItems);
			}
			if (itemType == "Appointments" && searchValues != null) {
				return FindEvents(searchValues, maxItems);
			}
			log.Debug("Graph: FindItems not implemented for: " + itemType);
			return new string[0];
		}

		/// <summary>
		/// Finds event ids by subject and exact start or end. Keys are matched case-insensitively,
		/// and date keys are also recognised by a "date_start" or "date_end" substring. A date
		/// value that is neither a DateTime nor parsable text is skipped, so that key adds no
		/// filter.
		/// </summary>
		private string[] FindEvents(Hashtable searchValues, int maxItems) {
			string subjectToMatch = null;
			DateTime? startDate = null;
			DateTime? endDate = null;

			foreach (string key in searchValues.Keys) {
				object val = searchValues[key];
				string lkey = key.ToLower();
				if (lkey == "subject" || lkey == "0x0037") {
					subjectToMatch = val?.ToString() ?? "";
				} else if (lkey == "start" || lkey.Contains("date_start")) {
					DateTime dt;
					if (val is DateTime) dt = (DateTime)val;
					else if (!DateTime.TryParse(val?.ToString() ?? "", out dt)) continue;
					startDate = dt;
				} else if (lkey == "end" || lkey.Contains("date_end")) {
					DateTime dt;
					if (val is DateTime) dt = (DateTime)val;
					else if (!DateTime.TryParse(val?.ToString() ?? "", out dt)) continue;
					endDate = dt;
				}
			}

			var filterParts = new List<string>();
			
			// Graph API event query by exact date/time
			if (startDate.HasValue) {
				// Graph returns event times with seven fractional digits, so the filter text
				// matches that shape, for example "...T09:30:00.0000000". The comparison is exact,
				// and the values are wall-clock times in the Prefer zone sent with the request.
				string startStr = startDate.Value.ToString("yyyy-MM-ddTHH:mm:ss.0000000");
				filterParts.Add("start/dateTime eq '" + startStr + "'");
			}
			if (endDate.HasValue) {
				string endStr = endDate.Value.ToString("yyyy-MM-ddTHH:mm:ss.0000000");
				filterParts.Add("end/dateTime eq '" + endStr + "'");
			}

			string filterStr = "";
			if (filterParts.Count > 0) {
				filterStr = string.Join(" and ", filterParts);
			}

			// Fetch the top 100 events from Graph API
			string url;
			if (filterStr != "") {
				url = GraphUsersUrl + TargetUser + "/events?$filter=" + filterStr + "&$select=id,subject,sensitivity&$top=100";
			} else {
				// If no date filters, but subject is specified, fetch top 100 to match subject locally
				if (string.IsNullOrEmpty(subjectToMatch)) {
					// With no dates and no subject there is nothing to search for, so no request
					// is made.
					return new string[0];
				}
				url = GraphUsersUrl + TargetUser + "/events?$select=id,subject,sensitivity&$top=100";
			}
			
			// Only the first page of at most 100 events is read. A subject-only search therefore
			// sees just those events, and later pages are not followed.
			var result = GraphGet(url, GetTimezoneHeaders());
			if (result == null) return new string[0];
			
			var values = result["value"] as Newtonsoft.Json.Linq.JArray;
			if (values == null) return new string[0];

			bool syncPrivate = AdapterOptions.B("ExchangeSyncPrivate");
			IEnumerable<Newtonsoft.Json.Linq.JToken> items = values;
			
			// Local filtering for sensitivity and subject
			if (!syncPrivate) {
				// The filters are chained lazily and run only when Select and ToArray enumerate
				// the items. maxItems is applied last, after the sensitivity and subject checks.
				items = items.Where(i => {
					var sensitivity = i["sensitivity"]?.ToString() ?? "normal";
					return !sensitivity.Equals("private", StringComparison.OrdinalIgnoreCase) &&
						   !sensitivity.Equals("confidential", StringComparison.OrdinalIgnoreCase);
				});
			}

			if (!string.IsNullOrEmpty(subjectToMatch)) {
				items = items.Where(i => string.Equals(i["subject"]?.ToString(), subjectToMatch, StringComparison.OrdinalIgnoreCase));
			}

			return items.Select(i => i["id"]?.ToString()).Where(id => !string.IsNullOrEmpty(id)).Take(maxItems).ToArray();
		}

		/// <summary>
		/// Builds an OData filter joined with " and " from the recognised keys and ignores the
		/// rest. Example: {"Email1Address": "a@x"} becomes emailAddresses/any(a:a/address eq
		/// 'a@x'). Quotes are doubled, then the value is URL-escaped. Empty values are skipped, and
		/// with no usable key no request is made. maxItems becomes $top and only one page is read.
		/// </summary>
		private string[] FindContacts(Hashtable searchValues, int maxItems) {
			// Build OData $filter from searchValues
			var filterParts = new List<string>();
			foreach (string key in searchValues.Keys) {
				string val = Uri.EscapeDataString((searchValues[key]?.ToString() ?? "").Replace("'", "''"));
				if (string.IsNullOrEmpty(val)) continue;
				
				string lkey = key.ToLower();
				if (lkey.Contains("email")) {
					filterParts.Add("emailAddresses/any(a:a/address eq '" + val + "')");
				} else if (lkey == "firstname" || lkey == "givenname" || lkey == "0x3a06") {
					filterParts.Add("givenName eq '" + val + "'");
				} else if (lkey == "lastname" || lkey == "surname" || lkey == "0x3a11") {
					filterParts.Add("surname eq '" + val + "'");
				} else if (lkey == "companyname" || lkey == "0x3a16") {
					filterParts.Add("companyName eq '" + val + "'");
				} else if (lkey == "department") {
					filterParts.Add("department eq '" + val + "'");
				}
			}
			
			if (filterParts.Count == 0) return new string[0];
			string filter = string.Join(" and ", filterParts);

			string folderId = GetCurrentContactFolderId();
			string url;
			if (!string.IsNullOrEmpty(folderId) && folderId != "contacts") {
				url = $"{GraphBaseUrl}/users/{TargetUser}/contactFolders/{folderId}/contacts?$filter={filter}&$select=id&$top={maxItems}";
			} else {
				url = $"{GraphBaseUrl}/users/{TargetUser}/contacts?$filter={filter}&$select=id&$top={maxItems}";
			}
			
			var result = GraphGet(url);
			if (result == null) return new string[0];
			
			var values = result["value"] as Newtonsoft.Json.Linq.JArray;
			if (values == null) return new string[0];
			
			return values.Select(i => i["id"]?.ToString()).Where(id => !string.IsNullOrEmpty(id)).ToArray();
		}

		/// <summary>
		/// Wraps FindContacts with one "email" key, which the substring check maps to the address
		/// filter.
		/// </summary>
		public List<string> FindContactsByEmail(string emailAddr, int maxItems) {
			var searchValues = new Hashtable();
			searchValues["email"] = emailAddr;
			return new List<string>(FindContacts(searchValues, maxItems));
		}

		// ==================== Graph JSON ↔ DataItem Conversion ====================

		/// <summary>
		/// Convert a Graph API contact JSON object to a VALRABEX DataItem.
		/// </summary>
		private DataItem GraphContactToDataItem(Newtonsoft.Json.Linq.JToken contact) {
			// Unlike the task, message and event converters, this returns null when no Contacts
			// module info exists. Every caller drops null results.
			ModuleInfo moduleInfo = GetInfoFor("Contacts");
			if (moduleInfo == null) return null;

			string id = contact["id"]?.ToString();
			DateTime lastMod = DateTime.MinValue;
			if (contact["lastModifiedDateTime"] != null) {
				DateTime.TryParse(contact["lastModifiedDateTime"].ToString(), out lastMod);
			}

			DataItem di = new DataItem(moduleInfo, id, lastMod);

			di["FirstName"] = contact["givenName"]?.ToString() ?? "";
			di["LastName"] = contact["surname"]?.ToString() ?? "";
			di["MiddleName"] = contact["middleName"]?.ToString() ?? "";
			di["Title"] = contact["title"]?.ToString() ?? "";
			di["Department"] = contact["department"]?.ToString() ?? "";
			di["CompanyName"] = contact["companyName"]?.ToString() ?? "";
			di["JobTitle"] = contact["jobTitle"]?.ToString() ?? "";
			// Body content - strip HTML that Graph API may include
			di["Body"] = StripHtml(contact["personalNotes"]?.ToString() ?? "");

			// Email addresses
			var emails = contact["emailAddresses"] as Newtonsoft.Json.Linq.JArray;
			// At most three addresses are mapped, in Graph's order, to Email1 to Email3. Display
			// names are dropped.
			if (emails != null && emails.Count > 0) {
				di["Email1Address"] = emails[0]?["address"]?.ToString() ?? "";
				if (emails.Count > 1) di["Email2Address"] = emails[1]?["address"]?.ToString() ?? "";
				if (emails.Count > 2) di["Email3Address"] = emails[2]?["address"]?.ToString() ?? "";
			}

			// Phone numbers
			var bizPhones = contact["businessPhones"] as Newtonsoft.Json.Linq.JArray;
			// The second business phone is stored as BusinessFaxNumber, and DataItemToGraphContact
			// writes the fax back into that same slot.
			if (bizPhones != null && bizPhones.Count > 0) {
				di["BusinessTelephoneNumber"] = bizPhones[0]?.ToString() ?? "";
				if (bizPhones.Count > 1) di["BusinessFaxNumber"] = bizPhones[1]?.ToString() ?? "";
			}
			di["MobileTelephoneNumber"] = contact["mobilePhone"]?.ToString() ?? "";

			var homePhones = contact["homePhones"] as Newtonsoft.Json.Linq.JArray;
			// The second home phone becomes OtherTelephoneNumber, and later home phones are
			// dropped.
			if (homePhones != null && homePhones.Count > 0) {
				di["HomeTelephoneNumber"] = homePhones[0]?.ToString() ?? "";
				if (homePhones.Count > 1) di["OtherTelephoneNumber"] = homePhones[1]?.ToString() ?? "";
			}

			di["AssistantName"] = contact["assistantName"]?.ToString() ?? "";
			
			// Extended properties: AssistantPhone (String 0x3A2E) and WebPage (String 0x3A51)
			var extProps = contact["singleValueExtendedProperties"] as Newtonsoft.Json.Linq.JArray;
			if (extProps != null) {
				foreach (var ep in extProps) {
					string propId = ep["id"]?.ToString() ?? "";
					// The id is matched by substring without regard to case, so both "String
					// 0x3A2E" and longer forms that contain it are found.
					if (propId.IndexOf("0x3a2e", StringComparison.OrdinalIgnoreCase) >= 0 ||
					    propId.IndexOf("0x3A2E", StringComparison.OrdinalIgnoreCase) >= 0) {
						di["AssistantTelephoneNumber"] = ep["value"]?.ToString() ?? "";
					} else if (propId.IndexOf("0x3a51", StringComparison.OrdinalIgnoreCase) >= 0 ||
					           propId.IndexOf("0x3A51", StringComparison.OrdinalIgnoreCase) >= 0) {
						di["WebPage"] = ep["value"]?.ToString() ?? "";
					}
				}
			}

			// Birthday (extract date portion only)
			if (contact["birthday"] != null && !string.IsNullOrEmpty(contact["birthday"].ToString())) {
				DateTime birthdayParsed;
				// Only the date is kept, written at midnight in the invariant "MM/dd/yyyy
				// HH:mm:ss" form that DataItemToGraphContact tries first when reading the field
				// back.
				if (DateTime.TryParse(contact["birthday"].ToString(), out birthdayParsed)) {
					di["Birthday"] = birthdayParsed.Date.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
				}
			}

			// Addresses
			var bizAddr = contact["businessAddress"];
			// An empty address object has no values and is skipped, so the address fields are left
			// unset instead of being blanked.
			if (bizAddr != null && bizAddr.HasValues) {
				di["BusinessAddressStreet"] = bizAddr["street"]?.ToString() ?? "";
				di["BusinessAddressCity"] = bizAddr["city"]?.ToString() ?? "";
				di["BusinessAddressState"] = bizAddr["state"]?.ToString() ?? "";
				di["BusinessAddressPostalCode"] = bizAddr["postalCode"]?.ToString() ?? "";
				di["BusinessAddressCountry"] = bizAddr["countryOrRegion"]?.ToString() ?? "";
			}
			var homeAddr = contact["homeAddress"];
			// Graph's home address is stored in the OtherAddress fields, and the outgoing
			// converter writes OtherAddress back to homeAddress.
			if (homeAddr != null && homeAddr.HasValues) {
				di["OtherAddressStreet"] = homeAddr["street"]?.ToString() ?? "";
				di["OtherAddressCity"] = homeAddr["city"]?.ToString() ?? "";
				di["OtherAddressState"] = homeAddr["state"]?.ToString() ?? "";
				di["OtherAddressPostalCode"] = homeAddr["postalCode"]?.ToString() ?? "";
				di["OtherAddressCountry"] = homeAddr["countryOrRegion"]?.ToString() ?? "";
			}
			var cats = contact["categories"] as Newtonsoft.Json.Linq.JArray;
			if (cats != null && cats.Count > 0) {
				// Categories become one comma-separated string. Contacts with none leave the field
				// unset.
				di["Categories"] = string.Join(",", cats.Select(c => c.ToString()));
			}

			SetDataItemName(di);
			return di;
		}

		/// <summary>
		/// Convert a DataItem back to Graph API JSON for create/update.
		/// </summary>
		private Newtonsoft.Json.Linq.JObject DataItemToGraphContact(DataItem item) {
			// Each field is read through GetField so either naming of the DataItem works, and only
			// non-empty values are sent. As with tasks, a value cleared locally is omitted and
			// survives in Graph on a PATCH.
			var contact = new Newtonsoft.Json.Linq.JObject();

			string firstName = GetField(item, "FirstName", "first_name");
			string lastName = GetField(item, "LastName", "last_name");
			string middleName = GetField(item, "MiddleName", "middle_name");
			string title = GetField(item, "Title", "salutation");
			string dept = GetField(item, "Department", "department");
			string company = GetField(item, "CompanyName", "account_name");
			string jobTitle = GetField(item, "JobTitle", "title");
			string body = GetField(item, "Body", "description");
			string assistant = GetField(item, "AssistantName", "assistant");

			if (!string.IsNullOrEmpty(firstName)) contact["givenName"] = firstName;
			if (!string.IsNullOrEmpty(lastName)) contact["surname"] = lastName;
			if (!string.IsNullOrEmpty(middleName)) contact["middleName"] = middleName;
			if (!string.IsNullOrEmpty(title)) contact["title"] = title;
			if (!string.IsNullOrEmpty(dept)) contact["department"] = dept;
			if (!string.IsNullOrEmpty(company)) contact["companyName"] = company;
			if (!string.IsNullOrEmpty(jobTitle)) contact["jobTitle"] = jobTitle;
			if (!string.IsNullOrEmpty(body)) contact["personalNotes"] = body;
			if (!string.IsNullOrEmpty(assistant)) contact["assistantName"] = assistant;

			// Birthday (date portion only)
			if (item["Birthday"] != null && !string.IsNullOrEmpty(item["Birthday"].ToString())) {
				DateTime birthday;
				// The exact invariant format produced on read is tried first, then a general
				// culture-dependent parse. Only the date part is sent, as "yyyy-MM-dd".
				if (DateTime.TryParseExact(item["Birthday"].ToString(), "MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out birthday)
						|| DateTime.TryParse(item["Birthday"].ToString(), out birthday)) {
					contact["birthday"] = birthday.ToString("yyyy-MM-dd");
				}
			}

			// Emails
			var emails = new Newtonsoft.Json.Linq.JArray();
			string email1 = GetField(item, "Email1Address", "email1");
			string email2 = GetField(item, "Email2Address", "email2");
			string email3 = GetField(item, "Email3Address", "");
			// The display name is set to the address itself, because the DataItem holds no
			// separate name.
			if (!string.IsNullOrEmpty(email1)) emails.Add(new Newtonsoft.Json.Linq.JObject { ["address"] = email1, ["name"] = email1 });
			if (!string.IsNullOrEmpty(email2)) emails.Add(new Newtonsoft.Json.Linq.JObject { ["address"] = email2, ["name"] = email2 });
			if (!string.IsNullOrEmpty(email3)) emails.Add(new Newtonsoft.Json.Linq.JObject { ["address"] = email3, ["name"] = email3 });
			if (emails.Count > 0) contact["emailAddresses"] = emails;

			// Phones
			var bizPhones = new Newtonsoft.Json.Linq.JArray();
			string bizPhone = GetField(item, "BusinessTelephoneNumber", "phone_work");
			string bizFax = GetField(item, "BusinessFaxNumber", "phone_fax");
			if (!string.IsNullOrEmpty(bizPhone)) bizPhones.Add(bizPhone);
			if (!string.IsNullOrEmpty(bizFax)) bizPhones.Add(bizFax);
			if (bizPhones.Count > 0) contact["businessPhones"] = bizPhones;

			string mobile = GetField(item, "MobileTelephoneNumber", "phone_mobile");
			if (!string.IsNullOrEmpty(mobile)) contact["mobilePhone"] = mobile;

			var homePhones = new Newtonsoft.Json.Linq.JArray();
			string homePhone = GetField(item, "HomeTelephoneNumber", "phone_home");
			string otherPhone = GetField(item, "OtherTelephoneNumber", "phone_other");
			// The empty primary key means only phone_alternate is read here, as a second source
			// for the other phone.
			if (string.IsNullOrEmpty(otherPhone)) otherPhone = GetField(item, "", "phone_alternate");
			// Home keeps index 0 so the other phone stays at index 1, which the reader maps back
			// to OtherTelephoneNumber. Example: home empty and other "B" sends ["", "B"].
			if (!string.IsNullOrEmpty(homePhone) || !string.IsNullOrEmpty(otherPhone)) {
				// Home phone always occupies the first slot
				homePhones.Add(homePhone ?? "");
				if (!string.IsNullOrEmpty(otherPhone)) homePhones.Add(otherPhone);
			}
			if (homePhones.Count > 0) contact["homePhones"] = homePhones;

			// AssistantPhone and WebPage via singleValueExtendedProperties (String 0x3A2E, String 0x3A51)
			string assistantPhone = GetField(item, "AssistantTelephoneNumber", "assistant_phone");
			string webPage = GetField(item, "WebPage", "website");
			// The extended properties array is sent only when at least one of the two values
			// exists, with the same ids that the read side expands.
			if (!string.IsNullOrEmpty(assistantPhone) || !string.IsNullOrEmpty(webPage)) {
				var extProps = new Newtonsoft.Json.Linq.JArray();
				if (!string.IsNullOrEmpty(assistantPhone))
					extProps.Add(new Newtonsoft.Json.Linq.JObject {
						["id"] = "String 0x3A2E", ["value"] = assistantPhone
					});
				if (!string.IsNullOrEmpty(webPage))
					extProps.Add(new Newtonsoft.Json.Linq.JObject {
						["id"] = "String 0x3A51", ["value"] = webPage
					});
				contact["singleValueExtendedProperties"] = extProps;
			}

			// Business address
			var addr = new Newtonsoft.Json.Linq.JObject();
			string street = GetField(item, "BusinessAddressStreet", "primary_address_street");
			string city = GetField(item, "BusinessAddressCity", "primary_address_city");
			string state = GetField(item, "BusinessAddressState", "primary_address_state");
			string zip = GetField(item, "BusinessAddressPostalCode", "primary_address_postalcode");
			string country = GetField(item, "BusinessAddressCountry", "primary_address_country");
			if (!string.IsNullOrEmpty(street)) addr["street"] = street;
			if (!string.IsNullOrEmpty(city)) addr["city"] = city;
			if (!string.IsNullOrEmpty(state)) addr["state"] = state;
			if (!string.IsNullOrEmpty(zip)) addr["postalCode"] = zip;
			if (!string.IsNullOrEmpty(country)) addr["countryOrRegion"] = country;
			if (addr.HasValues) contact["businessAddress"] = addr;

			// Home address
			var homeAddr = new Newtonsoft.Json.Linq.JObject();
			string hStreet = GetField(item, "OtherAddressStreet", "alt_address_street");
			string hCity = GetField(item, "OtherAddressCity", "alt_address_city");
			string hState = GetField(item, "OtherAddressState", "alt_address_state");
			string hZip = GetField(item, "OtherAddressPostalCode", "alt_address_postalcode");
			string hCountry = GetField(item, "OtherAddressCountry", "alt_address_country");
			if (!string.IsNullOrEmpty(hStreet)) homeAddr["street"] = hStreet;
			if (!string.IsNullOrEmpty(hCity)) homeAddr["city"] = hCity;
			if (!string.IsNullOrEmpty(hState)) homeAddr["state"] = hState;
			if (!string.IsNullOrEmpty(hZip)) homeAddr["postalCode"] = hZip;
			if (!string.IsNullOrEmpty(hCountry)) homeAddr["countryOrRegion"] = hCountry;
			if (homeAddr.HasValues) contact["homeAddress"] = homeAddr;

			return contact;
		}

		/// <summary>
		/// Convert a Graph API calendar event JSON to a VALRABEX DataItem.
		/// </summary>
		private DataItem GraphEventToDataItem(Newtonsoft.Json.Linq.JToken evt) {
			// Appointments module info is tried first, then Meetings. Without either, a DataItem
			// named "Appointments" is built by hand, and the same field mapping runs in both
			// cases.
			ModuleInfo moduleInfo = GetInfoFor("Appointments");
			if (moduleInfo == null) {
				moduleInfo = GetInfoFor("Meetings");
			}

			DataItem di;
			if (moduleInfo == null) {
				// Fallback when no module info is available
				string fallbackId = evt["id"]?.ToString();
				DateTime fallbackLastMod = DateTime.MinValue;
				if (evt["lastModifiedDateTime"] != null) {
					DateTime.TryParse(evt["lastModifiedDateTime"].ToString(), out fallbackLastMod);
				}
				di = new DataItem("Appointments");
				di.Id = fallbackId;
				di.LastModificationTime = fallbackLastMod;
				
				PopulateEventFields(di, evt);
				return di;
			}

			string id = evt["id"]?.ToString();
			DateTime lastMod = DateTime.MinValue;
			if (evt["lastModifiedDateTime"] != null) {
				DateTime.TryParse(evt["lastModifiedDateTime"].ToString(), out lastMod);
			}

			di = new DataItem(moduleInfo, id, lastMod);
			PopulateEventFields(di, evt);
			return di;
		}

		private void PopulateEventFields(DataItem di, Newtonsoft.Json.Linq.JToken evt) {
			// Fills the event fields and attaches a GraphAppointmentProxy, which mirrors the main
			// values as EWS-typed properties under _Item and keeps EventId and this adapter. start
			// and end stay MinValue when the text is missing or unparsable.
			di["Subject"] = evt["subject"]?.ToString() ?? "";

			// Start/End times
			DateTime start = DateTime.MinValue;
			DateTime end = DateTime.MinValue;
			if (evt["start"] != null) {
				DateTime dt;
				if (DateTime.TryParse(evt["start"]?["dateTime"]?.ToString(), null,
					System.Globalization.DateTimeStyles.RoundtripKind, out dt)) {
					// Graph sends dateTime with no offset, as wall-clock time in the requested
					// zone. Forcing Unspecified keeps a parsed Local or UTC kind from shifting it
					// later. Example: "...T09:00:00.0000000" stays 09:00.
					if (dt.Kind != DateTimeKind.Unspecified) dt = DateTime.SpecifyKind(dt, DateTimeKind.Unspecified);
					di["Start"] = dt;
					start = dt;
				}
			}
			if (evt["end"] != null) {
				DateTime dt;
				if (DateTime.TryParse(evt["end"]?["dateTime"]?.ToString(), null,
					System.Globalization.DateTimeStyles.RoundtripKind, out dt)) {
					if (dt.Kind != DateTimeKind.Unspecified) dt = DateTime.SpecifyKind(dt, DateTimeKind.Unspecified);
					di["End"] = dt;
					end = dt;
				}
			}

			// Duration is set only when both ends parsed. Example: 09:00 to 10:30 gives a TimeSpan
			// of 1:30.
			if (start != DateTime.MinValue && end != DateTime.MinValue) {
				di["Duration"] = end - start;
			}

			// Location
			if (evt["location"] != null) {
				di["Location"] = evt["location"]?["displayName"]?.ToString() ?? "";
			}

			// Body
			if (evt["body"] != null) {
				string bodyContent = evt["body"]?["content"]?.ToString() ?? "";
				string contentType = evt["body"]?["contentType"]?.ToString() ?? "text";
				// Event HTML is turned into plain text and always stored as a Text body, so an
				// outgoing event always sends contentType text.
				if (contentType.ToLower() == "html") {
					string text = VALRABEX.Common.Util.ConvertHTMLToText(bodyContent, false);
					di["Body"] = new MessageBody(BodyType.Text, text);
				} else {
					di["Body"] = new MessageBody(BodyType.Text, bodyContent);
				}
			}

			// Reminder
			bool isReminderOn = false;
			// 15 is used for the proxy when Graph omits the field. A value that does not parse
			// sets it to 0, because int.TryParse writes 0 on failure.
			int reminderMinutes = 15;
			if (evt["isReminderOn"] != null) {
				bool.TryParse(evt["isReminderOn"]?.ToString(), out isReminderOn);
				di["ReminderSet"] = isReminderOn;
			}
			if (evt["reminderMinutesBeforeStart"] != null) {
				int.TryParse(evt["reminderMinutesBeforeStart"]?.ToString(), out reminderMinutes);
				di["ReminderMinutesBeforeStart"] = reminderMinutes.ToString();
			}

			// Sensitivity (Private = sensitivity "private", Confidential = "confidential")
			Microsoft.Exchange.WebServices.Data.Sensitivity sens = Microsoft.Exchange.WebServices.Data.Sensitivity.Normal;
			// The proxy defaults to Normal. The DataItem field is written only when Graph sends a
			// sensitivity.
			if (evt["sensitivity"] != null) {
				string sensitivity = evt["sensitivity"]?.ToString() ?? "normal";
				switch (sensitivity.ToLower()) {
					case "private": sens = Microsoft.Exchange.WebServices.Data.Sensitivity.Private; break;
					case "confidential": sens = Microsoft.Exchange.WebServices.Data.Sensitivity.Confidential; break;
					case "personal": sens = Microsoft.Exchange.WebServices.Data.Sensitivity.Personal; break;
					default: sens = Microsoft.Exchange.WebServices.Data.Sensitivity.Normal; break;
				}
				di["Sensitivity"] = sens;
			}

			// Attendees
			var required = new Microsoft.Exchange.WebServices.Data.AttendeeCollection();
			var optional = new Microsoft.Exchange.WebServices.Data.AttendeeCollection();
			bool hasAttendees = false;

			// Attendees of type "optional" go to the optional lists, and every other type goes to
			// the required ones. Entries without an address are skipped, but hasAttendees is
			// already true for any non-empty array. The strings are joined with "; ".
			var attendees = evt["attendees"] as Newtonsoft.Json.Linq.JArray;
			if (attendees != null && attendees.Count > 0) {
				hasAttendees = true;
				var reqList = new List<string>();
				var optList = new List<string>();

				foreach (var att in attendees) {
					string addr = att["emailAddress"]?["address"]?.ToString() ?? "";
					string name = att["emailAddress"]?["name"]?.ToString() ?? addr;
					string attType = att["type"]?.ToString() ?? "required";

					if (!string.IsNullOrEmpty(addr)) {
						var ewsAtt = new Microsoft.Exchange.WebServices.Data.Attendee(name, addr);
						ewsAtt.RoutingType = "SMTP";
						
						if (attType == "optional") {
							optional.Add(ewsAtt);
							optList.Add(addr);
						} else {
							required.Add(ewsAtt);
							reqList.Add(addr);
						}
					}
				}
				di["RequiredAttendees"] = string.Join("; ", reqList);
				di["OptionalAttendees"] = string.Join("; ", optList);
			}

			// Organizer
			if (evt["organizer"] != null) {
				string organizerAddr = evt["organizer"]?["emailAddress"]?["address"]?.ToString() ?? "";
				di["Organizer"] = organizerAddr;
			}

			// Categories
			var categories = evt["categories"] as Newtonsoft.Json.Linq.JArray;
			if (categories != null && categories.Count > 0) {
				di["Categories"] = string.Join(",", categories.Select(c => c.ToString()));
			}

			// ShowAs / LegacyFreeBusyStatus
			if (evt["showAs"] != null && !string.IsNullOrEmpty(evt["showAs"].ToString())) {
				string showAs = evt["showAs"].ToString();
				string legacyFreeBusy = char.ToUpper(showAs[0]) + showAs.Substring(1);
				if (showAs == "oof") legacyFreeBusy = "OOF";
				di["LegacyFreeBusyStatus"] = legacyFreeBusy;
			}

			// Appointment Type
			AppointmentType aptType = AppointmentType.Single;
			string graphType = evt["type"]?.ToString() ?? "";
			// Graph types map to EWS appointment types, and anything unknown, including
			// "singleInstance", maps to Single.
			switch (graphType.ToLower()) {
				case "occurrence": aptType = AppointmentType.Occurrence; break;
				case "exception": aptType = AppointmentType.Exception; break;
				case "seriesmaster": aptType = AppointmentType.RecurringMaster; break;
				default: aptType = AppointmentType.Single; break;
			}

			// Create proxy and attach
			var proxy = new GraphAppointmentProxy() {
				AppointmentType = aptType,
				Sensitivity = sens,
				IsReminderSet = isReminderOn,
				ReminderMinutesBeforeStart = reminderMinutes,
				HasAttendees = hasAttendees,
				Subject = evt["subject"]?.ToString() ?? "",
				Location = evt["location"]?["displayName"]?.ToString() ?? "",
				Start = start,
				End = end,
				RequiredAttendees = required,
				OptionalAttendees = optional,
				EventId = di.Id,
				Adapter = this
			};
			
			// The organizer goes onto the proxy only when it has an address, with an empty name if
			// none is given.
			string orgAddr = evt["organizer"]?["emailAddress"]?["address"]?.ToString();
			if (!string.IsNullOrEmpty(orgAddr)) {
				string orgName = evt["organizer"]?["emailAddress"]?["name"]?.ToString() ?? "";
				proxy.Organizer = new Microsoft.Exchange.WebServices.Data.EmailAddress(orgName, orgAddr);
			}

			di["_Item"] = proxy;
			// Occurrences and exceptions carry the master's id here, and other events carry their
			// own, so every instance of a series shares one value under this key.
			string seriesId = evt["id"]?.ToString() ?? "";
			if (evt["seriesMasterId"] != null && !string.IsNullOrEmpty(evt["seriesMasterId"].ToString())) {
				seriesId = evt["seriesMasterId"].ToString();
			}
			di["0x23:BinaryArray"] = seriesId;

			// Runs last because the name is made from Subject and Start, which are set above.
			SetDataItemName(di);
		}

		/// <summary>
		/// Convert a DataItem back to Graph API JSON for create/update calendar events.
		/// </summary>
		private Newtonsoft.Json.Linq.JObject DataItemToGraphEvent(DataItem item) {
			// Builds the event JSON for create and update. Start and end are written as wall-clock
			// text with the user's zone name, and the body is always sent as text.
			var evt = new Newtonsoft.Json.Linq.JObject();

			if (item["Subject"] != null) evt["subject"] = item["Subject"].ToString();

			// Start/End times
			if (item["Start"] != null && !string.IsNullOrEmpty(item["Start"].ToString())) {
				DateTime startDt;
				if (item["Start"] is DateTime) startDt = (DateTime)item["Start"];
				else DateTime.TryParse(item["Start"].ToString(), out startDt);
				
				if (startDt != DateTime.MinValue) {
					evt["start"] = new Newtonsoft.Json.Linq.JObject {
						["dateTime"] = startDt.ToString("yyyy-MM-ddTHH:mm:ss"),
						["timeZone"] = GetUserTimeZone()
					};
				}
			}
			if (item["End"] != null && !string.IsNullOrEmpty(item["End"].ToString())) {
				DateTime endDt;
				if (item["End"] is DateTime) endDt = (DateTime)item["End"];
				else DateTime.TryParse(item["End"].ToString(), out endDt);
				
				if (endDt != DateTime.MinValue) {
					evt["end"] = new Newtonsoft.Json.Linq.JObject {
						["dateTime"] = endDt.ToString("yyyy-MM-ddTHH:mm:ss"),
						["timeZone"] = GetUserTimeZone()
					};
				}
			}

			// Location
			if (item["Location"] != null && !string.IsNullOrEmpty(item["Location"].ToString())) {
				evt["location"] = new Newtonsoft.Json.Linq.JObject {
					["displayName"] = item["Location"].ToString()
				};
			}

			// Body
			if (item["Body"] != null && !string.IsNullOrEmpty(item["Body"].ToString())) {
				evt["body"] = new Newtonsoft.Json.Linq.JObject {
					["contentType"] = "text",
					["content"] = item["Body"].ToString()
				};
			}

			// Reminder
			bool isReminderOn;
			// Reminder rules: with ReminderSet missing, the reminder is turned on at 15 minutes.
			// "False" turns it off. "True" with no minutes field uses 15. Text that is not a bool
			// sends no reminder fields.
			if (item["ReminderSet"] != null) {
				if (bool.TryParse(item["ReminderSet"].ToString(), out isReminderOn)) {
					evt["isReminderOn"] = isReminderOn;
					if (isReminderOn && item["ReminderMinutesBeforeStart"] == null) {
						// Default reminder 15 min before
						evt["reminderMinutesBeforeStart"] = 15;
					}
				}
			} else {
				// Default: always set reminder
				evt["isReminderOn"] = true;
				evt["reminderMinutesBeforeStart"] = 15;
			}

			// Reminder minutes value
			int reminderMin;
			// An explicit minute count overrides the defaults above. Example: ReminderSet missing
			// and "30" gives isReminderOn true at 30 minutes.
			if (item["ReminderMinutesBeforeStart"] != null
					&& !string.IsNullOrEmpty(item["ReminderMinutesBeforeStart"].ToString())
					&& int.TryParse(item["ReminderMinutesBeforeStart"].ToString(), out reminderMin)) {
				evt["reminderMinutesBeforeStart"] = reminderMin;
			}

			// Sensitivity using Graph API values instead of MSEWS enum
			if (item["Sensitivity"] != null && !string.IsNullOrEmpty(item["Sensitivity"].ToString())) {
				// The stored EWS enum name is lowercased. Example: Private becomes "private" and
				// Confidential becomes "confidential".
				evt["sensitivity"] = item["Sensitivity"].ToString().ToLower();
			}
			
			// ShowAs / LegacyFreeBusyStatus mapping
			if (item["LegacyFreeBusyStatus"] != null && !string.IsNullOrEmpty(item["LegacyFreeBusyStatus"].ToString())) {
				// The stored status is lowercased. Example: "OOF" becomes "oof" and "Busy" becomes
				// "busy".
				string freeBusy = item["LegacyFreeBusyStatus"].ToString().ToLower();
				if (freeBusy == "oof") freeBusy = "oof";
				evt["showAs"] = freeBusy;
			}

			// Categories
			string assignCat = AdapterOptions.S("ExchangeAssignCategory");
			// Categories here come only from the ExchangeAssignCategory option, split on ';' only
			// and trimmed. The item's own Categories field is not sent, and an update replaces the
			// event's categories with this list.
			if (!string.IsNullOrEmpty(assignCat)) {
				string[] assignCatArray = assignCat.Split(new[] { ';' });
				var catArray = new Newtonsoft.Json.Linq.JArray();
				foreach (var c in assignCatArray) {
					if (!string.IsNullOrEmpty(c.Trim()))
						catArray.Add(c.Trim());
				}
				if (catArray.Count > 0)
					evt["categories"] = catArray;
			}

			return evt;
		}

		/// <summary>
		/// Convert a Graph API message JSON to a VALRABEX DataItem.
		/// </summary>
		private DataItem GraphMessageToDataItem(Newtonsoft.Json.Linq.JToken msg) {
			// Falls back to a named DataItem without module info, then attaches a
			// GraphMessageProxy and the raw id in _ItemId, so later code can act on the message
			// through this adapter.
			ModuleInfo moduleInfo = GetInfoFor("Emails");

			string id = msg["id"]?.ToString();
			DateTime lastMod = DateTime.MinValue;
			if (msg["lastModifiedDateTime"] != null) {
				DateTime.TryParse(msg["lastModifiedDateTime"].ToString(), out lastMod);
			}

			DataItem di;
			if (moduleInfo != null) {
				di = new DataItem(moduleInfo, id, lastMod);
			} else {
				di = new DataItem("Emails");
				di.Id = id;
				di.LastModificationTime = lastMod;
			}

			// Create and attach a GraphMessageProxy to the DataItem, and store the id
			GraphMessageProxy proxy = new GraphMessageProxy() {
				MessageId = id,
				Adapter = this
			};
			di["_Item"] = proxy;
			di["_ItemId"] = id;
			di["ParentFolderId"] = msg["parentFolderId"]?.ToString() ?? "";

			di["Subject"] = msg["subject"]?.ToString() ?? "";
			
			// Body
			string bodyContent = msg["body"]?["content"]?.ToString() ?? "";
			string contentType = msg["body"]?["contentType"]?.ToString() ?? "text";
			// The body keeps its HTML or text type, and the text is passed unchanged.
			if (contentType.ToLower() == "html") {
				di["Body"] = new MessageBody(BodyType.HTML, bodyContent);
			} else {
				di["Body"] = new MessageBody(BodyType.Text, bodyContent);
			}

			// From
			string fromAddr = msg["from"]?["emailAddress"]?["address"]?.ToString() ?? "";
			string fromName = msg["from"]?["emailAddress"]?["name"]?.ToString() ?? fromAddr;
			if (!string.IsNullOrEmpty(fromAddr)) {
				var fromEa = new Microsoft.Exchange.WebServices.Data.EmailAddress(fromName, fromAddr);
				fromEa.RoutingType = "SMTP";
				di["From"] = fromEa;
			}
			// Stored as "True" or "False" by comparing the sender address with TargetUser,
			// ignoring case. A message without a sender gives "False" whenever TargetUser is
			// non-empty.
			di["IsFromMe"] = (fromAddr.Equals(TargetUser, StringComparison.OrdinalIgnoreCase)) ? "True" : "False";

			// Recipients
			var toRecipients = msg["toRecipients"] as Newtonsoft.Json.Linq.JArray;
			// Recipient fields are always set, as empty collections when Graph sends no array.
			di["ToRecipients"] = JsonRecipientsToEwsCollection(toRecipients);

			var ccRecipients = msg["ccRecipients"] as Newtonsoft.Json.Linq.JArray;
			di["CcRecipients"] = JsonRecipientsToEwsCollection(ccRecipients);

			var bccRecipients = msg["bccRecipients"] as Newtonsoft.Json.Linq.JArray;
			di["BccRecipients"] = JsonRecipientsToEwsCollection(bccRecipients);

			// InternetMessageId
			di["InternetMessageId"] = msg["internetMessageId"]?.ToString() ?? "";

			// Created/Sent dates
			if (msg["createdDateTime"] != null) {
				DateTime created;
				if (DateTime.TryParse(msg["createdDateTime"].ToString(), out created)) {
					di["DateTimeCreated"] = created;
				}
			}
			if (msg["sentDateTime"] != null) {
				DateTime sent;
				if (DateTime.TryParse(msg["sentDateTime"].ToString(), out sent)) {
					di["DateTimeSent"] = sent;
				}
			}

			// Attachments
			bool hasAttachments = msg["hasAttachments"]?.Value<bool>() ?? false;
			// Only a flag is stored: "Yes" or an empty string. Attachment contents are not read
			// here.
			di["Attachments"] = hasAttachments ? "Yes" : "";

			// Categories
			var categories = msg["categories"] as Newtonsoft.Json.Linq.JArray;
			if (categories != null && categories.Count > 0) {
				di["Categories"] = string.Join(",", categories.Select(c => c.ToString()));
			}

			SetDataItemName(di);
			return di;
		}

		/// <summary>
		/// Convert a Graph API recipients collection to EWS EmailAddressCollection.
		/// </summary>
		private Microsoft.Exchange.WebServices.Data.EmailAddressCollection JsonRecipientsToEwsCollection(Newtonsoft.Json.Linq.JArray recipients) {
			// Builds an EWS collection with SMTP routing, using the address as name when the name
			// is missing. Recipients without an address are dropped, and a null array gives an
			// empty collection.
			var collection = new Microsoft.Exchange.WebServices.Data.EmailAddressCollection();
			if (recipients != null) {
				foreach (var r in recipients) {
					string addr = r["emailAddress"]?["address"]?.ToString() ?? "";
					string name = r["emailAddress"]?["name"]?.ToString() ?? addr;
					if (!string.IsNullOrEmpty(addr)) {
						var ea = new Microsoft.Exchange.WebServices.Data.EmailAddress(name, addr);
						ea.RoutingType = "SMTP";
						collection.Add(ea);
					}
				}
			}
			return collection;
		}

		/// <summary>
		/// Convert a DataItem to Graph API message JSON for create/update.
		/// </summary>
		private Newtonsoft.Json.Linq.JObject DataItemToGraphMessage(DataItem item) {
			// Only the subject, body, sender, recipients and internet message id are sent. Dates,
			// read state and categories are not written back.
			var msg = new Newtonsoft.Json.Linq.JObject();

			if (item["Subject"] != null) msg["subject"] = item["Subject"].ToString();

			if (item["Body"] != null && !string.IsNullOrEmpty(item["Body"].ToString())) {
				msg["body"] = new Newtonsoft.Json.Linq.JObject {
					["contentType"] = BodyContentType(item["Body"]),
					["content"] = item["Body"].ToString()
				};
			}

			// Recipients
			if (item["From"] != null && !string.IsNullOrEmpty(item["From"].ToString())) {
				// The sender may be an EWS EmailAddress, from which only Address is taken, or any
				// other object, whose string form is used as the address.
				msg["from"] = new Newtonsoft.Json.Linq.JObject {
					["emailAddress"] = new Newtonsoft.Json.Linq.JObject {
						["address"] = (item["From"] is Microsoft.Exchange.WebServices.Data.EmailAddress)
							? ((Microsoft.Exchange.WebServices.Data.EmailAddress)item["From"]).Address
							: item["From"].ToString()
					}
				};
			}

			// Recipients make a round trip: a collection becomes a ";"-joined string, and
			// ParseRecipients turns that into Graph's array of address objects. Display names are
			// lost on the way.
			string toList = RecipientsToString(item["ToRecipients"]);
			if (!string.IsNullOrEmpty(toList)) {
				msg["toRecipients"] = ParseRecipients(toList);
			}
			string ccList = RecipientsToString(item["CcRecipients"]);
			if (!string.IsNullOrEmpty(ccList)) {
				msg["ccRecipients"] = ParseRecipients(ccList);
			}
			string bccList = RecipientsToString(item["BccRecipients"]);
			if (!string.IsNullOrEmpty(bccList)) {
				msg["bccRecipients"] = ParseRecipients(bccList);
			}

			if (item["InternetMessageId"] != null && !string.IsNullOrEmpty(item["InternetMessageId"].ToString())) {
				msg["internetMessageId"] = item["InternetMessageId"].ToString();
			}

			return msg;
		}

		/// <summary>
		/// A non-collection value is returned as its string form. Example: a collection of a@x and
		/// one entry with an empty address gives "a@x".
		/// </summary>
		private static string RecipientsToString(object value) {
			if (value == null) return "";
			var collection = value as Microsoft.Exchange.WebServices.Data.EmailAddressCollection;
			if (collection == null) return value.ToString();
			return string.Join(";", collection.Select(ea => ea.Address).Where(a => !string.IsNullOrEmpty(a)));
		}

		/// <summary>
		/// Returns "html" only for an HTML MessageBody with non-empty text. Plain strings and text
		/// bodies give "text".
		/// </summary>
		private static string BodyContentType(object body) {
			var mb = body as MessageBody;
			return (mb != null && mb.BodyType == BodyType.HTML && !string.IsNullOrEmpty(mb.ToString())) ? "html" : "text";
		}

		/// <summary>
		/// Splits on ';' and ',' and trims each part. Example: "a@x; b@y,," gives two recipients. A
		/// name containing a comma is split, since no quoting is recognised.
		/// </summary>
		private Newtonsoft.Json.Linq.JArray ParseRecipients(string recipientList) {
			var arr = new Newtonsoft.Json.Linq.JArray();
			if (string.IsNullOrEmpty(recipientList)) return arr;

			var parts = recipientList.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
			foreach (var p in parts) {
				string addr = p.Trim();
				if (!string.IsNullOrEmpty(addr)) {
					arr.Add(new Newtonsoft.Json.Linq.JObject {
						["emailAddress"] = new Newtonsoft.Json.Linq.JObject {
							["address"] = addr
						}
					});
				}
			}
			return arr;
		}

		/// <summary>
		/// Tag an item with the configured assign categories (via Graph API PATCH).
		/// </summary>
		public override void MarkItemArchived(DataItem dataItem) {
			// Merges the configured categories into the item's current ones, comparing without
			// regard to case, and PATCHes the full set. Example: existing "Red;Blue" and option
			// "blue,Green" give {Red, Blue, Green}. When every assigned category is already
			// present, nothing is sent. Items without an Id, or an empty option, are skipped.
			string categories = AdapterOptions.S("ExchangeAssignCategory");
			if (string.IsNullOrEmpty(categories) || string.IsNullOrEmpty(dataItem?.Id)) return;

			// Start from the existing categories to avoid overwriting them
			string existing = dataItem["Categories"]?.ToString() ?? "";
			var catSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			if (!string.IsNullOrEmpty(existing)) {
				foreach (var c in existing.Replace(";", ",").Split(',')) {
					if (!string.IsNullOrEmpty(c.Trim()))
						catSet.Add(c.Trim());
				}
			}

			// Add all assign categories (comma or semicolon separated)
			bool changed = false;
			foreach (var cat in categories.Replace(";", ",").Split(',')) {
				if (!string.IsNullOrEmpty(cat.Trim()) && catSet.Add(cat.Trim())) {
					changed = true;
				}
			}

			if (!changed) return;

			// Send full merged array via PATCH
			var catArray = new Newtonsoft.Json.Linq.JArray();
			foreach (var c in catSet) {
				catArray.Add(c);
			}
			Newtonsoft.Json.Linq.JObject patch = new Newtonsoft.Json.Linq.JObject();
			patch["categories"] = catArray;

			// The type falls back to ItemType when no module is attached. Anything other than
			// Appointments or Meetings is patched as a message.
			string itemType = dataItem.Module?.name ?? dataItem.ItemType ?? "";
			string url;
			if (itemType == "Appointments" || itemType == "Meetings") {
				url = GraphUsersUrl + TargetUser + "/events/" + dataItem.Id;
			} else {
				url = GraphUsersUrl + TargetUser + "/messages/" + dataItem.Id;
			}
			GraphPatch(url, patch.ToString());

			// Update the DataItem's Categories to reflect the change
			dataItem["Categories"] = string.Join(",", catSet);
		}

		/// <summary>
		/// Contacts get "First Last", falling back to the first_name and last_name fields. Example:
		/// "Ann" with no last name gives "Ann". Appointments and Emails use Subject with Start in
		/// parentheses when Start is set, so a message without Start gets just its subject. Every
		/// other type, Meetings included, uses Subject, then Name.
		/// </summary>
		public override void SetDataItemName(DataItem dataItem) {
			if (dataItem == null) return;

			string itemType = "";
			if (dataItem.Module != null) itemType = dataItem.Module.name ?? "";
			else if (!string.IsNullOrEmpty(dataItem.ModuleName)) itemType = dataItem.ModuleName;

			switch (itemType) {
				case "Contacts":
					string firstName = dataItem["FirstName"]?.ToString();
					if (firstName == null) firstName = dataItem["first_name"]?.ToString() ?? "";
					string lastName = dataItem["LastName"]?.ToString();
					if (lastName == null) lastName = dataItem["last_name"]?.ToString() ?? "";
					dataItem.Name = (firstName + " " + lastName).Trim();
					break;
				case "Appointments":
				case "Emails":
					string subject = dataItem["Subject"]?.ToString();
					if (subject == null) subject = "";
					string dateStr = dataItem["Start"]?.ToString() ?? "";
					dataItem.Name = string.IsNullOrEmpty(dateStr) ? subject : $"{subject} ({dateStr})";
					break;
				default:
					dataItem.Name = dataItem["Subject"]?.ToString();
					if (dataItem.Name == null) dataItem.Name = dataItem["Name"]?.ToString() ?? "";
					break;
			}
		}

		public override bool RelateItems(string relationId, DataItem fromItem, DataItem toItem) {
			// Relations are not supported and always return false.
			log.Debug("Graph: RelateItems not yet implemented");
			return false;
		}

		public override bool IsItemDeleted(DataItem di) {
			// An item without an Id is reported as deleted. An unknown type is reported as present
			// and no request is made.
			if (di == null || string.IsNullOrEmpty(di.Id)) return true;
			
			string itemType = "";
			if (di.Module != null) itemType = di.Module.name ?? "";
			else if (!string.IsNullOrEmpty(di.ModuleName)) itemType = di.ModuleName;
			
			string url;
			switch (itemType) {
				case "Contacts":
					url = GraphUsersUrl + TargetUser + "/contacts/" + di.Id + "?$select=id";
					break;
				case "Appointments":
				case "Meetings":
					url = GraphUsersUrl + TargetUser + "/events/" + di.Id + "?$select=id";
					break;
				case "Emails":
					url = GraphUsersUrl + TargetUser + "/messages/" + di.Id + "?$select=id";
					break;
				case "Tasks":
					url = GraphUsersUrl + TargetUser + "/outlook/tasks/" + di.Id + "?$select=id";
					break;
				default:
					return false;
			}
			
			EnsureAuth();
			// A GET of id only goes through the retry loop, so throttling is retried before the
			// result is judged.
			var response = ExecuteWithRetry(() => httpClient.GetAsync(url).Result, "GET");
			if (response.IsSuccessStatusCode) return false;
			// Only a 404 counts as deleted. Throttled, unauthorised or other failed requests
			// report the item as not deleted.
			return response.StatusCode == HttpStatusCode.NotFound;
		}
	}
}
