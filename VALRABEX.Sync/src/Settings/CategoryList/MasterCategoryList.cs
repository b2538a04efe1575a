using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Exchange.WebServices.Data;

namespace VALRABEX.Sync.Settings.CategoryList
{
    /// <summary>
    /// A mailbox's master category list: the XML document of the "CategoryList" user configuration
    /// in the Calendar folder. Categories not named by this program are kept as they are.
    /// </summary>
    public class MasterCategoryList
    {
        private const string ConfigurationName = "CategoryList";
        private static readonly XNamespace ns = "CategoryList.xsd";

        private UserConfiguration configuration;
        private bool isNew;
        private XDocument document;

        /// <summary>
        /// True after UpdateCategory changed the list and until Update has written it.
        /// </summary>
        public bool Modified { get; private set; }

        /// <summary>
        /// Reads the list of the service's mailbox; a mailbox without one gets an empty list that
        /// Update creates.
        /// </summary>
        public static MasterCategoryList Bind(ExchangeService service)
        {
            var list = new MasterCategoryList();
            try
            {
                list.configuration = UserConfiguration.Bind(service, ConfigurationName, WellKnownFolderName.Calendar, UserConfigurationProperties.XmlData);
            }
            catch (ServiceResponseException ex) when (ex.ErrorCode == ServiceError.ErrorItemNotFound)
            {
                list.configuration = new UserConfiguration(service);
                list.isNew = true;
            }

            byte[] xml = list.configuration.XmlData;
            if (xml != null && xml.Length > 0)
            {
                using (var stream = new MemoryStream(xml))
                    list.document = XDocument.Load(stream);
            }
            else
            {
                list.document = new XDocument(new XElement(ns + "categories",
                    new XAttribute("default", ""),
                    new XAttribute("lastSavedSession", "0"),
                    new XAttribute("lastSavedTime", Now())));
            }
            return list;
        }

        /// <summary>
        /// Adds the category when no category has its name (compared without case). An existing
        /// one gets the given colour and shortcut only when overwrite is set.
        /// </summary>
        public void UpdateCategory(Category category, bool overwrite)
        {
            string color = ((int)category.Color).ToString(CultureInfo.InvariantCulture);
            string shortcut = ((int)category.Shortcut).ToString(CultureInfo.InvariantCulture);

            XElement existing = document.Root.Elements(ns + "category")
                .FirstOrDefault(e => string.Equals((string)e.Attribute("name"), category.Name, StringComparison.OrdinalIgnoreCase));
            if (existing == null)
            {
                document.Root.Add(new XElement(ns + "category",
                    new XAttribute("name", category.Name),
                    new XAttribute("color", color),
                    new XAttribute("keyboardShortcut", shortcut),
                    new XAttribute("guid", "{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}"),
                    new XAttribute("renameOnFirstUse", "0"),
                    new XAttribute("lastTimeUsed", Now()),
                    new XAttribute("lastSessionUsed", "0")));
                Modified = true;
            }
            else if (overwrite && ((string)existing.Attribute("color") != color || (string)existing.Attribute("keyboardShortcut") != shortcut))
            {
                existing.SetAttributeValue("color", color);
                existing.SetAttributeValue("keyboardShortcut", shortcut);
                Modified = true;
            }
        }

        /// <summary>
        /// Writes the list back to the mailbox, creating the configuration when it did not exist.
        /// </summary>
        public void Update()
        {
            document.Root.SetAttributeValue("lastSavedTime", Now());
            using (var stream = new MemoryStream())
            {
                using (var writer = XmlWriter.Create(stream, new XmlWriterSettings() { Encoding = new UTF8Encoding(false) }))
                    document.Save(writer);
                configuration.XmlData = stream.ToArray();
            }

            if (isNew)
            {
                configuration.Save(ConfigurationName, WellKnownFolderName.Calendar);
                isNew = false;
            }
            else
            {
                configuration.Update();
            }
            Modified = false;
        }

        private static string Now()
        {
            return DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);
        }
    }
}
