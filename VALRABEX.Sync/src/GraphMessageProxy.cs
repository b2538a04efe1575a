using System;
using System.Collections.Generic;
using log4net;
using Microsoft.Exchange.WebServices.Data;
using Newtonsoft.Json.Linq;

namespace VALRABEX.Sync
{
    /// <summary>
    /// Message proxy using native Graph API instead of EWS.
    /// Lazy-loads attachments from Graph when Attachments is accessed.
    /// </summary>
    public class GraphMessageProxy
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(GraphMessageProxy));

        public string MessageId { get; set; }

        public ExchangeAdapterGraph Adapter { get; set; }

        private GraphAttachmentCollection attachments;

        public GraphAttachmentCollection Attachments
        {
            get
            {
                // The first successful read loads from Graph and caches the result; a failed load
                // throws and caches nothing, so a later read retries the request.
                if (attachments == null)
                {
                    attachments = LoadAttachments();
                }
                return attachments;
            }
        }

        private GraphAttachmentCollection LoadAttachments()
        {
            var collection = new GraphAttachmentCollection();
            // Every exit but a failed load returns a collection rather than null, so callers can
            // always enumerate the result.
            if (Adapter == null || string.IsNullOrEmpty(MessageId))
            {
                log.Warn("GraphMessageProxy.LoadAttachments: no adapter or message ID");
                return collection;
            }

            try
            {
                string url = $"https://graph.microsoft.com/v1.0/users/{Adapter.GraphTargetUser}/messages/{MessageId}/attachments";
                var json = Adapter.GraphGetPublic(url);
                if (json == null)
                {
                    log.Debug($"GraphMessageProxy: no attachments response for message {MessageId}");
                    return collection;
                }

                var attachmentArray = json["value"] as JArray;
                if (attachmentArray == null || attachmentArray.Count == 0)
                {
                    log.Debug($"GraphMessageProxy: 0 attachments for message {MessageId}");
                    return collection;
                }

                foreach (JToken att in attachmentArray)
                {
                    // A missing "@odata.type" becomes an empty string, which fails the match
                    // below, so untyped entries are skipped too.
                    string odataType = (att["@odata.type"])?.ToString() ?? "";
                    // Only handle file attachments (skip item attachments, reference attachments)
                    if (odataType != "#microsoft.graph.fileAttachment")
                    {
                        log.Debug($"GraphMessageProxy: skipping non-file attachment type: {odataType}");
                        continue;
                    }

                    var item = new GraphAttachmentItem
                    {
                        Name = (att["name"])?.ToString() ?? "",
                        ContentType = (att["contentType"])?.ToString() ?? "application/octet-stream",
                        Size = (att["size"])?.Value<int>() ?? 0,
                    };

                    string contentBytes = (att["contentBytes"])?.ToString();
                    // Content stays non-null: absent or empty "contentBytes" yields a zero-length
                    // array.
                    if (!string.IsNullOrEmpty(contentBytes))
                    {
                        // Malformed base64 throws here; the catch rethrows, so no partial result
                        // is cached.
                        item.Content = Convert.FromBase64String(contentBytes);
                    }
                    else
                    {
                        item.Content = new byte[0];
                    }

                    collection.Add(item);
                }

                log.Debug($"GraphMessageProxy: loaded {collection.Count} file attachments for message {MessageId}");
            }
            catch (Exception ex)
            {
                log.Error($"GraphMessageProxy.LoadAttachments error: {ex.Message}", ex);
                throw;
            }

            return collection;
        }
    }

    /// <summary>
    /// Represents a file attachment from Graph API, mimicking the EWS attachment item interface
    /// </summary>
    public class GraphAttachmentItem
    {
        public string Name { get; set; }
        public string ContentType { get; set; }
        public int Size { get; set; }
        public byte[] Content { get; set; }

        /// <summary>
        /// Does nothing because content is decoded when the collection is built; it exists so
        /// EWS-style calls still compile.
        /// </summary>
        public void Load()
        {
            // Content already loaded from Graph response
        }
    }

    /// <summary>
    /// Collection wrapper mimicking EWS AttachmentCollection for enumeration
    /// </summary>
    public class GraphAttachmentCollection : System.Collections.Generic.IEnumerable<GraphAttachmentItem>
    {
        /// <summary>
        /// Items keep the order in the Graph response minus skipped non-file entries; the indexer
        /// throws on an index outside 0 to Count-1.
        /// </summary>
        private List<GraphAttachmentItem> items = new List<GraphAttachmentItem>();

        public int Count => items.Count;

        public void Add(GraphAttachmentItem item)
        {
            items.Add(item);
        }

        public GraphAttachmentItem this[int index] => items[index];

        public IEnumerator<GraphAttachmentItem> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }
}
