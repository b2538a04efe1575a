/*
 * Polls Microsoft Graph delta queries for registered folders and turns each returned change into a
 * PendingItem whose Reason is "Deleted" or "Modified". Folders are first paired with sync settings
 * through RegisterFolder. InitializeDeltaLinks then walks every pair once to store a starting
 * delta link, and CheckAllDeltas later resumes each pair from its stored link, falling back to a
 * fresh full query when none exists. Every request goes through one shared HttpClient whose bearer
 * header UpdateToken sets. GetDeltaChanges follows paging links and writes the final delta link
 * into deltaLinks, the state all methods share.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;
using log4net;
using System.Reflection;
using VALRABEX.Sync.Settings;

namespace VALRABEX.Sync.Processor
{
    public class GraphDeltaMonitor
    {
        private HttpClient httpClient;
        private ExchangeConnectorGraph graphConnector;
        private string userEmail;
        /// <summary>
        /// Keys are "messages:", "contacts:" or "events:" plus the folder id and the setting's sync
        /// name, so one folder id holds separate links per item kind and per setting.
        /// </summary>
        private Dictionary<string, string> deltaLinks = new Dictionary<string, string>();
        /// <summary>
        /// Maps a Graph folder id to the settings watching it. RegisterFolder fills it, and both
        /// InitializeDeltaLinks and CheckAllDeltas iterate it.
        /// </summary>
        private Dictionary<string, List<SyncItemSetting>> folderMonitors = new Dictionary<string, List<SyncItemSetting>>();
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const string GraphBaseUrl = "https://graph.microsoft.com/v1.0";

        /// <summary>
        /// Only the Accept header is set here, so requests carry no Authorization header until
        /// UpdateToken is called.
        /// </summary>
        public GraphDeltaMonitor(ExchangeConnectorGraph connector, string email)
        {
            this.graphConnector = connector;
            this.userEmail = email;
            this.httpClient = new HttpClient();
            this.httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        }

        public void UpdateToken(string accessToken)
        {
            // Replaces the header on the shared client, so the new token applies to every later
            // request, including pages of an already stored link.
            this.httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
        }

        /// <summary>
        /// A setting already in the folder's list, judged by the setting's equality, is not added
        /// again, so CheckAllDeltas queries each pair once per pass.
        /// </summary>
        public void RegisterFolder(string graphFolderId, SyncItemSetting syncItem)
        {
            if (!folderMonitors.ContainsKey(graphFolderId))
            {
                folderMonitors[graphFolderId] = new List<SyncItemSetting>();
            }
            if (!folderMonitors[graphFolderId].Contains(syncItem))
            {
                folderMonitors[graphFolderId].Add(syncItem);
            }
        }

        public List<PendingItem> CheckMessagesDelta(string folderId, SyncItemSetting syncItem)
        {
            List<PendingItem> results = new List<PendingItem>();
            // Built exactly as in InitializeDeltaLinks' default case, so a link stored there is
            // found here.
            string deltaKey = "messages:" + folderId + ":" + syncItem.MakeSynchFullName();
            string url;

            if (deltaLinks.ContainsKey(deltaKey))
            {
                url = deltaLinks[deltaKey];
            }
            else
            {
                // With no stored link this is a full initial query, so every existing message in
                // the folder is reported as "Modified".
                url = GraphBaseUrl + "/users/" + userEmail + "/mailFolders/" + folderId + "/messages/delta?$select=id,subject,lastModifiedDateTime,parentFolderId";
            }

            try
            {
                var changes = GetDeltaChanges(url, deltaKey);
                foreach (var item in changes)
                {
                    string itemId = item["id"]?.ToString();
                    // Graph marks deleted items with an "@removed" property. Anything else,
                    // including newly created items, counts as "Modified".
                    string reason = item["@removed"] != null ? "Deleted" : "Modified";
                    if (!string.IsNullOrEmpty(itemId))
                    {
                        results.Add(new PendingItem { ItemId = itemId, FolderId = folderId, SyncItemSetting = syncItem, Reason = reason });
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged at debug level, so an empty result can mean either no
                // changes or a failed query.
                log.Debug("Graph delta query error (messages): " + ex.Message);
            }

            return results;
        }

        public List<PendingItem> CheckContactsDelta(string folderId, SyncItemSetting syncItem)
        {
            List<PendingItem> results = new List<PendingItem>();
            string deltaKey = "contacts:" + folderId + ":" + syncItem.MakeSynchFullName();
            string url;

            if (deltaLinks.ContainsKey(deltaKey))
            {
                url = deltaLinks[deltaKey];
            }
            else
            {
                // The literal id "contacts" selects the user's default contacts collection instead
                // of a contactFolders path. InitializeDeltaLinks applies the same rule.
                if (folderId == "contacts")
                {
                    url = GraphBaseUrl + "/users/" + userEmail + "/contacts/delta?$select=id,displayName,lastModifiedDateTime";
                }
                else
                {
                    url = GraphBaseUrl + "/users/" + userEmail + "/contactFolders/" + folderId + "/contacts/delta?$select=id,displayName,lastModifiedDateTime";
                }
            }

            try
            {
                var changes = GetDeltaChanges(url, deltaKey);
                foreach (var item in changes)
                {
                    string itemId = item["id"]?.ToString();
                    string reason = item["@removed"] != null ? "Deleted" : "Modified";
                    if (!string.IsNullOrEmpty(itemId))
                    {
                        results.Add(new PendingItem { ItemId = itemId, FolderId = folderId, SyncItemSetting = syncItem, Reason = reason });
                    }
                }
            }
            catch (Exception ex)
            {
                log.Debug("Graph delta query error (contacts): " + ex.Message);
            }

            return results;
        }

        public List<PendingItem> CheckEventsDelta(string folderId, SyncItemSetting syncItem)
        {
            List<PendingItem> results = new List<PendingItem>();
            string deltaKey = "events:" + folderId + ":" + syncItem.MakeSynchFullName();
            string url;

            if (deltaLinks.ContainsKey(deltaKey))
            {
                url = deltaLinks[deltaKey];
            }
            else
            {
                // A fresh query covers 30 days before to 365 days after the current UTC time, in
                // invariant ISO format. A stored link is reused as is and computes no new window.
                string startDateTime = DateTime.UtcNow.AddDays(-30).ToString("yyyy-MM-ddTHH:mm:ssZ", System.Globalization.CultureInfo.InvariantCulture);
                string endDateTime = DateTime.UtcNow.AddDays(365).ToString("yyyy-MM-ddTHH:mm:ssZ", System.Globalization.CultureInfo.InvariantCulture);
                // The path uses the user's calendarView rather than folderId, so folderId only
                // shapes the key and the returned items.
                url = string.Format("{0}/users/{1}/calendarView/delta?$select=id,subject,lastModifiedDateTime&startDateTime={2}&endDateTime={3}",
                    GraphBaseUrl, userEmail, startDateTime, endDateTime);
            }

            try
            {
                var changes = GetDeltaChanges(url, deltaKey);
                foreach (var item in changes)
                {
                    string itemId = item["id"]?.ToString();
                    string reason = item["@removed"] != null ? "Deleted" : "Modified";
                    if (!string.IsNullOrEmpty(itemId))
                    {
                        results.Add(new PendingItem { ItemId = itemId, FolderId = folderId, SyncItemSetting = syncItem, Reason = reason });
                    }
                }
            }
            catch (Exception ex)
            {
                log.Debug("Graph delta query error (events): " + ex.Message);
            }

            return results;
        }

        /// <summary>
        /// Each Check method catches its own errors, so one failing folder or setting does not stop
        /// the others from being collected.
        /// </summary>
        public List<PendingItem> CheckAllDeltas()
        {
            List<PendingItem> results = new List<PendingItem>();

            foreach (var kvp in folderMonitors)
            {
                string graphFolderId = kvp.Key;
                List<SyncItemSetting> syncItems = kvp.Value;

                foreach (var syncItem in syncItems)
                {
                    string folderType = syncItem.GetTemplate().FolderType;

                    List<PendingItem> items;
                    switch (folderType)
                    {
                        // Folder types select the query kind. "IPF.Task" folders produce no items,
                        // and any other type, including null, is treated as a mail folder.
                        case "IPF.Contact":
                            items = CheckContactsDelta(graphFolderId, syncItem);
                            break;
                        case "IPF.Appointment":
                            items = CheckEventsDelta(graphFolderId, syncItem);
                            break;
                        case "IPF.Task":
                            items = new List<PendingItem>();
                            break;
                        default:
                            items = CheckMessagesDelta(graphFolderId, syncItem);
                            break;
                    }

                    results.AddRange(items);
                }
            }

            return results;
        }

        /// <summary>
        /// Runs each query only to reach the latest delta link and discards the returned items.
        /// Changes made before this call are therefore never reported by CheckAllDeltas.
        /// </summary>
        public void InitializeDeltaLinks()
        {
            foreach (var kvp in folderMonitors)
            {
                string graphFolderId = kvp.Key;
                List<SyncItemSetting> syncItems = kvp.Value;

                foreach (var syncItem in syncItems)
                {
                    string folderType = syncItem.GetTemplate().FolderType;
                    string deltaKey;
                    string url;

                    switch (folderType)
                    {
                        case "IPF.Contact":
                            deltaKey = "contacts:" + graphFolderId + ":" + syncItem.MakeSynchFullName();
                            if (graphFolderId == "contacts")
                            {
                                // Only ids are selected because the items are thrown away.
                                url = GraphBaseUrl + "/users/" + userEmail + "/contacts/delta?$select=id";
                            }
                            else
                            {
                                url = GraphBaseUrl + "/users/" + userEmail + "/contactFolders/" + graphFolderId + "/contacts/delta?$select=id";
                            }
                            break;
                        case "IPF.Appointment":
                            deltaKey = "events:" + graphFolderId + ":" + syncItem.MakeSynchFullName();
                            string startDateTime = DateTime.UtcNow.AddDays(-30).ToString("yyyy-MM-ddTHH:mm:ssZ", System.Globalization.CultureInfo.InvariantCulture);
                            string endDateTime = DateTime.UtcNow.AddDays(365).ToString("yyyy-MM-ddTHH:mm:ssZ", System.Globalization.CultureInfo.InvariantCulture);
                            url = string.Format("{0}/users/{1}/calendarView/delta?$select=id&startDateTime={2}&endDateTime={3}",
                                GraphBaseUrl, userEmail, startDateTime, endDateTime);
                            break;
                        // Every type not named above, "IPF.Task" included, gets a messages key and
                        // a mail folder query here.
                        default:
                            deltaKey = "messages:" + graphFolderId + ":" + syncItem.MakeSynchFullName();
                            url = GraphBaseUrl + "/users/" + userEmail + "/mailFolders/" + graphFolderId + "/messages/delta?$select=id";
                            break;
                    }

                    try
                    {
                        // The link is stored as a side effect of GetDeltaChanges. A 410 response
                        // removes any link already stored for the key.
                        GetDeltaChanges(url, deltaKey);
                        log.Debug("Graph: Delta link initialized for " + deltaKey);
                    }
                    catch (Exception ex)
                    {
                        log.Debug("Graph: Error initializing delta link for " + deltaKey + ": " + ex.Message);
                    }
                }
            }
        }

        private List<JObject> GetDeltaChanges(string url, string deltaKey)
        {
            List<JObject> changes = new List<JObject>();

            while (!string.IsNullOrEmpty(url))
            {
                // Blocks on the async calls, so transport failures surface as exceptions that each
                // caller catches.
                HttpResponseMessage response = httpClient.GetAsync(url).Result;
                string content = response.Content.ReadAsStringAsync().Result;

                // On a failed status the loop stops and returns items from earlier pages without
                // storing a new link, so the next call retries from the previous link.
                if (!response.IsSuccessStatusCode)
                {
                    log.Debug("Graph delta query failed: " + response.StatusCode + " " + content);
                    // 410 Gone means the delta token is no longer valid. Dropping the key makes
                    // the next Check call start a fresh full query.
                    if (response.StatusCode == System.Net.HttpStatusCode.Gone)
                    {
                        log.Debug("Graph: Delta token expired, removing cached link for: " + deltaKey);
                        deltaLinks.Remove(deltaKey);
                    }
                    break;
                }

                // Non-JSON content throws here and propagates to the caller's catch.
                JObject jsonResult = JObject.Parse(content);
                JArray value = jsonResult["value"] as JArray;

                if (value != null)
                {
                    foreach (JToken item in value)
                    {
                        // A token that is not an object is added as null.
                        changes.Add(item as JObject);
                    }
                }

                string nextLink = jsonResult["@odata.nextLink"]?.ToString();
                string deltaLink = jsonResult["@odata.deltaLink"]?.ToString();

                if (!string.IsNullOrEmpty(nextLink))
                {
                    url = nextLink;
                }
                else
                {
                    // If the last page carries neither link, the previously stored link stays
                    // unchanged.
                    if (!string.IsNullOrEmpty(deltaLink))
                    {
                        deltaLinks[deltaKey] = deltaLink;
                    }
                    url = null;
                }
            }

            return changes;
        }

        public string GetDeltaLink(string deltaKey)
        {
            // Returns null when no link is stored for the key.
            if (deltaLinks.ContainsKey(deltaKey))
                return deltaLinks[deltaKey];
            return null;
        }

        public void SetDeltaLink(string deltaKey, string deltaLink)
        {
            // Overwrites any existing link without checks. The next Check call for that key
            // resumes from this value.
            deltaLinks[deltaKey] = deltaLink;
        }

        public IEnumerable<string> GetRegisteredDeltaKeys()
        {
            // Returns the live key collection, so enumerating it while a query adds or removes a
            // link throws InvalidOperationException.
            return deltaLinks.Keys;
        }

        public bool HasAnyDeltaLinks()
        {
            // True once any query has stored a link or SetDeltaLink has been called, and false
            // again only if 410 responses remove every link.
            return deltaLinks.Count > 0;
        }
    }
}
