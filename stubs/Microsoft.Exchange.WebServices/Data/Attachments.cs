// Replacement for the EWS Managed API backed by a local mailbox store (the Exchange server's stand-in): attachments.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public abstract class Attachment
    {
        internal Attachment(Item owner) { Owner = owner; }

        internal Item Owner { get; private set; }
        public string Id { get; internal set; }
        public string Name { get; set; }
        public string ContentType { get; set; }
        public string ContentId { get; set; }
        public string ContentLocation { get; set; }
        public int Size { get; internal set; }
        public bool IsInline { get; set; }
        public DateTime LastModifiedTime { get; internal set; }

        /// <summary>Fetches the attachment's content from the stored item.</summary>
        public void Load()
        {
            if (Id == null || Owner == null || Owner.IsNew) return;
            var stored = Item.Bind(Owner.Service, Owner.Id);
            var same = stored.Attachments.FirstOrDefault(a => a.Id == Id);
            if (same == null)
                throw new ServiceResponseException(ServiceError.ErrorAttachmentNotFound, "The attachment could not be found.");
            CopyContentFrom(same);
        }

        internal abstract void CopyContentFrom(Attachment other);
        internal abstract void WriteContent(XElement x);
        internal abstract void ReadContent(XElement x, ExchangeService service);
    }

    public sealed class FileAttachment : Attachment
    {
        internal FileAttachment(Item owner) : base(owner) { }

        public string FileName { get; internal set; }
        public byte[] Content { get; internal set; }
        public bool IsContactPhoto { get; set; }

        public void Load(string fileName)
        {
            Load();
            File.WriteAllBytes(fileName, Content ?? new byte[0]);
        }

        public void Load(Stream stream)
        {
            Load();
            var c = Content ?? new byte[0];
            stream.Write(c, 0, c.Length);
        }

        internal override void CopyContentFrom(Attachment other) { Content = ((FileAttachment)other).Content; Size = Content == null ? 0 : Content.Length; }
        internal override void WriteContent(XElement x)
        {
            x.Add(new XAttribute("kind", "file"));
            if (IsContactPhoto) x.Add(new XAttribute("photo", "true"));
            x.Add(Convert.ToBase64String(Content ?? new byte[0]));
        }
        internal override void ReadContent(XElement x, ExchangeService service)
        {
            IsContactPhoto = (string)x.Attribute("photo") == "true";
            Content = Convert.FromBase64String(x.Value);
        }
    }

    public class ItemAttachment : Attachment
    {
        internal ItemAttachment(Item owner) : base(owner) { }

        public Item Item { get; internal set; }

        internal override void CopyContentFrom(Attachment other) { Item = ((ItemAttachment)other).Item; }
        internal override void WriteContent(XElement x)
        {
            x.Add(new XAttribute("kind", "item"));
            if (Item != null) x.Add(Item.ToXml("", "", "0"));
        }
        internal override void ReadContent(XElement x, ExchangeService service)
        {
            var inner = x.Element("item");
            if (inner != null) Item = Item.FromXml(service, inner, false);
        }
    }

    public sealed class ItemAttachment<TItem> : ItemAttachment where TItem : Item
    {
        internal ItemAttachment(Item owner, TItem item) : base(owner) { base.Item = item; }

        public new TItem Item { get { return (TItem)base.Item; } }
    }

    public sealed class AttachmentCollection : IEnumerable<Attachment>
    {
        readonly List<Attachment> items = new List<Attachment>();

        internal AttachmentCollection(Item owner) { Owner = owner; }

        internal Item Owner { get; private set; }
        public int Count { get { return items.Count; } }
        public Attachment this[int index] { get { return items[index]; } }
        public IEnumerator<Attachment> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        /// <summary>Attaches a local file; its content is read now.</summary>
        public FileAttachment AddFileAttachment(string fileName) { return AddFileAttachment(Path.GetFileName(fileName), fileName); }

        public FileAttachment AddFileAttachment(string name, string fileName)
        {
            var a = AddFileAttachment(name, File.ReadAllBytes(fileName));
            a.FileName = fileName;
            return a;
        }

        /// <summary>
        /// The stream is copied to the end at once, so later changes to it are not seen; the
        /// library keeps the stream and reads it only when the owning item is saved.
        /// </summary>
        public FileAttachment AddFileAttachment(string name, Stream contentStream)
        {
            var ms = new MemoryStream();
            contentStream.CopyTo(ms);
            return AddFileAttachment(name, ms.ToArray());
        }

        public FileAttachment AddFileAttachment(string name, byte[] content)
        {
            // ContentType is guessed from the file extension here; the library leaves it unset on
            // add. Size is set from the content here, while the library gets it from the server.
            var a = new FileAttachment(Owner) { Name = name, Content = content, Size = content.Length, ContentType = GuessType(name) };
            items.Add(a);
            return a;
        }

        public ItemAttachment<TItem> AddItemAttachment<TItem>() where TItem : Item
        {
            var item = (TItem)Activator.CreateInstance(typeof(TItem), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic,
                null, new object[] { Owner.Service }, null);
            var a = new ItemAttachment<TItem>(Owner, item);
            items.Add(a);
            return a;
        }

        public void Clear() { items.Clear(); }
        public bool Remove(Attachment attachment) { return items.Remove(attachment); }
        public void RemoveAt(int index) { items.RemoveAt(index); }

        static string GuessType(string name)
        {
            switch ((Path.GetExtension(name ?? "") ?? "").ToLowerInvariant())
            {
                case ".txt": return "text/plain";
                case ".htm": case ".html": return "text/html";
                case ".pdf": return "application/pdf";
                case ".png": return "image/png";
                case ".jpg": case ".jpeg": return "image/jpeg";
                case ".gif": return "image/gif";
                case ".xml": return "text/xml";
                case ".zip": return "application/zip";
                default: return "application/octet-stream";
            }
        }

        internal XElement ToXml()
        {
            var x = new XElement("attachments");
            foreach (var a in items)
            {
                if (a.Id == null) { a.Id = Store.NewId(); a.LastModifiedTime = DateTime.UtcNow; }
                var e = new XElement("a", new XAttribute("id", a.Id), new XAttribute("lmt", Store.ToUtc(a.LastModifiedTime).ToString("o")));
                if (a.Name != null) e.Add(new XAttribute("name", a.Name));
                if (a.ContentType != null) e.Add(new XAttribute("type", a.ContentType));
                if (a.ContentId != null) e.Add(new XAttribute("cid", a.ContentId));
                if (a.IsInline) e.Add(new XAttribute("inline", "true"));
                a.WriteContent(e);
                x.Add(e);
            }
            return x;
        }

        internal void ReadXml(XElement x, ExchangeService service)
        {
            items.Clear();
            if (x == null) return;
            foreach (var e in x.Elements("a"))
            {
                Attachment a = (string)e.Attribute("kind") == "item" ? (Attachment)new ItemAttachment(Owner) : new FileAttachment(Owner);
                a.Id = (string)e.Attribute("id");
                a.Name = (string)e.Attribute("name");
                a.ContentType = (string)e.Attribute("type");
                a.ContentId = (string)e.Attribute("cid");
                a.IsInline = (string)e.Attribute("inline") == "true";
                a.LastModifiedTime = Store.ToLocal(DateTime.Parse((string)e.Attribute("lmt"), null, System.Globalization.DateTimeStyles.RoundtripKind));
                a.ReadContent(e, service);
                var fa = a as FileAttachment;
                a.Size = fa != null && fa.Content != null ? fa.Content.Length : 0;
                items.Add(a);
            }
        }
    }
}
