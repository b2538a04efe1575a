// Replacement for the EWS Managed API backed by a local mailbox store (the Exchange server's stand-in): folder user configurations (such as the calendar's CategoryList).
using System;
using System.IO;
using System.Xml.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    [Flags]
    public enum UserConfigurationProperties { Id = 1, Dictionary = 2, XmlData = 4, BinaryData = 8, All = 15 }

    /// <summary>A named configuration object of a folder, kept in config/FOLDERID/NAME.xml of the mailbox.</summary>
    public class UserConfiguration
    {
        public UserConfiguration(ExchangeService service) { Service = service; }

        public ExchangeService Service { get; private set; }
        public string Name { get; private set; }
        public FolderId ParentFolderId { get; private set; }
        public ItemId ItemId { get; private set; }
        public byte[] XmlData { get; set; }
        public byte[] BinaryData { get; set; }

        static string PathOf(StoreMailbox box, string folderId, string name)
        {
            if (string.IsNullOrEmpty(name) || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || name.StartsWith("."))
                throw new ServiceResponseException(ServiceError.ErrorInvalidOperation, "The user configuration name is not valid.");
            return Path.Combine(box.Dir, "config", folderId, name + ".xml");
        }

        public static UserConfiguration Bind(ExchangeService service, string name, WellKnownFolderName parentFolderName, UserConfigurationProperties properties)
        {
            return Bind(service, name, new FolderId(parentFolderName), properties);
        }

        /// <summary>
        /// The properties argument is ignored in this stub, so both the stored XmlData and
        /// BinaryData always come back, whatever flags are passed; the EWS Managed API loads only
        /// the parts the flags request. The stub also has no Dictionary support, so the Dictionary
        /// flag loads nothing.
        /// </summary>
        public static UserConfiguration Bind(ExchangeService service, string name, FolderId parentFolderId, UserConfigurationProperties properties)
        {
            var box = service.Mailbox("GetUserConfiguration " + name);
            string folder = Folder.Resolve(box, parentFolderId);
            var x = Store.ReadFile(PathOf(box, folder, name));
            if (x == null) throw new ServiceResponseException(ServiceError.ErrorItemNotFound, "The specified object was not found in the store.");
            return new UserConfiguration(service)
            {
                Name = name,
                ParentFolderId = new FolderId(folder),
                ItemId = new ItemId((string)x.Attribute("id")),
                XmlData = x.Element("xml") == null ? null : Convert.FromBase64String(x.Element("xml").Value),
                BinaryData = x.Element("binary") == null ? null : Convert.FromBase64String(x.Element("binary").Value)
            };
        }

        public void Save(string name, WellKnownFolderName parentFolderName) { Save(name, new FolderId(parentFolderName)); }

        public void Save(string name, FolderId parentFolderId)
        {
            var box = Service.Mailbox("CreateUserConfiguration " + name);
            string folder = Folder.Resolve(box, parentFolderId);
            if (File.Exists(PathOf(box, folder, name)))
                throw new ServiceResponseException(ServiceError.ErrorInvalidOperation, "A user configuration with the name " + name + " already exists.");
            Name = name;
            ParentFolderId = new FolderId(folder);
            ItemId = new ItemId(Store.NewId());
            Write(box);
        }

        public void Update()
        {
            var box = Service.Mailbox("UpdateUserConfiguration " + Name);
            if (Name == null || !File.Exists(PathOf(box, Folder.Resolve(box, ParentFolderId), Name)))
                throw new ServiceResponseException(ServiceError.ErrorItemNotFound, "The specified object was not found in the store.");
            Write(box);
        }

        public void Delete()
        {
            var box = Service.Mailbox("DeleteUserConfiguration " + Name);
            string path = PathOf(box, Folder.Resolve(box, ParentFolderId), Name);
            if (!File.Exists(path)) throw new ServiceResponseException(ServiceError.ErrorItemNotFound, "The specified object was not found in the store.");
            File.Delete(path);
        }

        void Write(StoreMailbox box)
        {
            var x = new XElement("configuration", new XAttribute("id", ItemId.UniqueId), new XAttribute("name", Name));
            if (XmlData != null) x.Add(new XElement("xml", Convert.ToBase64String(XmlData)));
            if (BinaryData != null) x.Add(new XElement("binary", Convert.ToBase64String(BinaryData)));
            Store.WriteFile(PathOf(box, ParentFolderId.UniqueId, Name), x);
        }
    }
}
