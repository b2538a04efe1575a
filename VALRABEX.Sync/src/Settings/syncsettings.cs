/*
 * Holds the settings types for syncing with Exchange Web Services. A scheduled item pairs a
 * SyncItemSetting with its last run time and an ItemScheduleSettings, and IsReady passes both to
 * that schedule. ItemScheduleSettingsCustom answers from either one basic interval or one of 24
 * per-hour intervals chosen by the current local hour. CommonSyncSettings is a named, shared
 * settings set that is read from and written to an XML file and shown as tree nodes. Its Id is the
 * file name, set by Load before Init runs and by Save after serializing.
 * ExchangeConnectionSettings keeps passwords in plain text in memory, but the XML attributes hold
 * them only in encrypted form.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Exchange.WebServices.Data;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Text.RegularExpressions;
using VALRABEX.Common;
using VALRABEX.Common.Locale;
using System.Windows.Forms;
using System.Web;
using log4net;
using System.Reflection;

namespace VALRABEX.Sync.Settings
{
    /// <summary>
    /// List of SyncFileInfo that adds a lookup by the string Id next to List's own int indexer,
    /// plus a LicenseGloballyValid flag.
    /// </summary>
    public class SyncFileInfoList : List<SyncFileInfo>
    {
        /// <summary>
        /// Compares Id with string ==, so the match is ordinal and case-sensitive. Returns the
        /// first match, or null when none matches or the list is empty.
        /// </summary>
        public SyncFileInfo this[string id]
        {
            get
            {
                foreach (SyncFileInfo item in this)
                {
                    if (item.Id == id) return item;
                }
                return null;
            }

            // Replaces the first item whose Id matches, otherwise appends. Example: with ids "a"
            // and "b", list["b"] = x overwrites index 1, while list["c"] = y makes Count 3.
            set
            {
                for (int i = 0; i < Count; i++)
                {
                    // i is an int, so this[i] here is List's positional indexer and does not
                    // recurse into the string indexer.
                    if (this[i].Id == id)
                    {
                        this[i] = value;
                        return;
                    }
                }
                this.Add(value);
            }
        }

        public bool LicenseGloballyValid { get; set; }
    }

    /// <summary>
    /// Property-grid converter that takes a string as it is and offers a drop-down of the system
    /// time zones. Because exclusive is true, the grid limits entry to the listed values.
    /// </summary>
    public class TimeZoneConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string)) return true;
            return base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // Strings pass through unchanged, with no check against the list of zones.
            if (value is string) return value;
            return base.ConvertFrom(context, culture, value);
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        /// <summary>
        /// The list is rebuilt from TimeZoneInfo.GetSystemTimeZones on each call. It holds
        /// DisplayName values, not zone Ids, so a property using this converter stores display
        /// names.
        /// </summary>
        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            List<string> list = new List<string>();
            foreach (TimeZoneInfo zoneInfo in TimeZoneInfo.GetSystemTimeZones())
                list.Add(zoneInfo.DisplayName);
            return new StandardValuesCollection(list);
        }
    }

    /// <summary>
    /// Orders TextFilter objects by their Text. A null sorts before any filter, and two nulls
    /// compare equal.
    /// </summary>
    public class TextFilterComparer : IComparer<Object>
    {

        public int Compare(Object x, Object y)
        {
            if (x == null && y == null) return 0;
            if (y == null) return 1;
            if (x == null) return -1;
            // Both non-null arguments must be TextFilter instances. The string comparison uses the
            // current culture.
            return (x as TextFilter).Text.CompareTo((y as TextFilter).Text);
        }
    }

    public class TextFilter : EditableCheckedListBoxItem
    {
        /// <summary>
        /// Hands the filter's Text as the first argument and the candidate as the second to
        /// Util.MatchString, which decides the matching rules.
        /// </summary>
        public bool Match(string value)
        {
            return Util.MatchString(Text, value);
        }
    }

    /// <summary>
    /// One sync item waiting to run, with the time it last ran and the schedule that decides when
    /// it is due again.
    /// </summary>
    public class ScheduledItem
    {
        public ScheduledItem()
        {
            // MinValue marks an item that has never run. The elapsed time then comes out huge, so
            // the first check is ready for every timed interval.
            LastUpdate = DateTime.MinValue;
        }

        public SyncItemSetting SyncItem { get; set; }
        public DateTime LastUpdate { get; set; }
        public ItemScheduleSettings ScheduleSettings { get; set; }

        /// <summary>
        /// ScheduleSettings must be set before this is called. The schedule reads the clock itself,
        /// so the result can change between calls.
        /// </summary>
        public virtual bool IsReady()
        {
            return ScheduleSettings.IsReady(SyncItem, LastUpdate);
        }

        public override string ToString()
        {
            // Calls IsReady, so each log line shows readiness at the moment it is formatted.
            return "Scheduled item: " + SyncItem + " Ready: " + IsReady() + " LastUpdate: " + LastUpdate;
        }
    }

    public class ScheduledItemList : List<ScheduledItem>
    {
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// This hides List.Add rather than overriding it. Only calls made through a
        /// ScheduledItemList reference get the debug line when GlobalOptions.VerboseCRM is on;
        /// calls through a List&lt;ScheduledItem&gt; reference skip it.
        /// </summary>
        public void Add(ScheduledItem item)
        {
            if (GlobalOptions.VerboseCRM)
            {
                log.Debug("Scheduling Sync item: " + item);
            }
            base.Add(item);
        }
    }

    /// <summary>
    /// Decides whether a sync item is due, given the time it was last updated.
    /// </summary>
    public abstract class ItemScheduleSettings
    {
        public abstract bool IsReady(SyncItemSetting item, DateTime lastUpdate);
    }
    
    /// <summary>
    /// In Basic mode, BasicInterval applies around the clock. Any other IntervalType uses the
    /// per-hour property that matches the current local hour.
    /// </summary>
    public class ItemScheduleSettingsCustom : ItemScheduleSettings
    {
        public ItemScheduleSettingsCustom()
        {
            // By default the schedule is Basic with Auto, which is ready at every check.
            IntervalType = ItemScheduleCustomIntervalType.Basic;
            BasicInterval = ItemScheduleBasicInterval.Auto;
        }

        [LDisplayName("$attrScheduleBasic")]
        [LDescription("$attrScheduleBasicDescription")]
        public ItemScheduleBasicInterval BasicInterval { get; set; }


        /// <summary>
        /// Hidden from the property grid but still serialized, since it has no XmlIgnore.
        /// </summary>
        [Browsable(false)]
        [LDisplayName("$attrScheduleIntervalType")]
        [LDescription("$attrScheduleIntervalTypeDescription")]
        public ItemScheduleCustomIntervalType IntervalType { get; set; }

        /// <summary>
        /// Never gives false and Auto gives true. The timed values compare the local time elapsed
        /// since lastUpdate with their threshold. Example with Every5Minutes and lastUpdate at
        /// 10:00:00: at 10:04:59, TotalMinutes is about 4.98, so the result is false; at 10:05:00
        /// it is exactly 5, so true. Any other enum value falls through to false.
        /// </summary>
        private bool IsReady(ItemScheduleBasicInterval intervalType, SyncItemSetting item, DateTime lastUpdate)
        {
            switch (intervalType)
            {
                case ItemScheduleBasicInterval.Never: return false;
                case ItemScheduleBasicInterval.Auto: return true;
                // The comparison is >=, so reaching the threshold exactly counts as ready.
                case ItemScheduleBasicInterval.Every10Seconds: return (DateTime.Now - lastUpdate).TotalSeconds >= 10;
                case ItemScheduleBasicInterval.Every30Seconds: return (DateTime.Now - lastUpdate).TotalSeconds >= 30;
                case ItemScheduleBasicInterval.Every60Seconds: return (DateTime.Now - lastUpdate).TotalSeconds >= 60;
                case ItemScheduleBasicInterval.Every5Minutes: return (DateTime.Now - lastUpdate).TotalMinutes >= 5;
                case ItemScheduleBasicInterval.Every15Minutes: return (DateTime.Now - lastUpdate).TotalMinutes >= 15;
                case ItemScheduleBasicInterval.Every30Minutes: return (DateTime.Now - lastUpdate).TotalMinutes >= 30;
                case ItemScheduleBasicInterval.EveryHour: return (DateTime.Now - lastUpdate).TotalMinutes >= 60;
            }
            return false;
        }

        public override bool IsReady(SyncItemSetting item, DateTime lastUpdate)
        {
            // Any IntervalType other than Basic takes the hourly path below.
            if (this.IntervalType == ItemScheduleCustomIntervalType.Basic)
            {
                return IsReady(BasicInterval, item, lastUpdate);
            }

            // DateTime.Now.Hour is always 0 to 23, so each hour picks exactly one property. S0001
            // covers 00:00 to 00:59 and S2324 covers 23:00 to 23:59. For example, at 14:30 S1415
            // decides.
            switch (DateTime.Now.Hour)
            {
                case 0: return IsReady(S0001, item, lastUpdate);
                case 1: return IsReady(S0102, item, lastUpdate);
                case 2: return IsReady(S0203, item, lastUpdate);
                case 3: return IsReady(S0304, item, lastUpdate);
                case 4: return IsReady(S0405, item, lastUpdate);
                case 5: return IsReady(S0506, item, lastUpdate);
                case 6: return IsReady(S0607, item, lastUpdate);
                case 7: return IsReady(S0708, item, lastUpdate);
                case 8: return IsReady(S0809, item, lastUpdate);
                case 9: return IsReady(S0910, item, lastUpdate);
                case 10: return IsReady(S1011, item, lastUpdate);
                case 11: return IsReady(S1112, item, lastUpdate);
                case 12: return IsReady(S1213, item, lastUpdate);
                case 13: return IsReady(S1314, item, lastUpdate);
                case 14: return IsReady(S1415, item, lastUpdate);
                case 15: return IsReady(S1516, item, lastUpdate);
                case 16: return IsReady(S1617, item, lastUpdate);
                case 17: return IsReady(S1718, item, lastUpdate);
                case 18: return IsReady(S1819, item, lastUpdate);
                case 19: return IsReady(S1920, item, lastUpdate);
                case 20: return IsReady(S2021, item, lastUpdate);
                case 21: return IsReady(S2122, item, lastUpdate);
                case 22: return IsReady(S2223, item, lastUpdate);
                case 23: return IsReady(S2324, item, lastUpdate);
            }

            return false;
        }

        /// <summary>
        /// The 24 hourly intervals are not set by the constructor. They keep the enum's default
        /// value until they are assigned, deserialized, or filled by PropagateBasicInterval.
        /// </summary>
        [LDisplayName("$schedule0001")]
        [LDescription("$schedule0001Description")]
        public ItemScheduleBasicInterval S0001 { get; set; }

        [LDisplayName("$schedule0102")]
        [LDescription("$schedule0102Description")]
        public ItemScheduleBasicInterval S0102 { get; set; }

        [LDisplayName("$schedule0203")]
        [LDescription("$schedule0203Description")]
        public ItemScheduleBasicInterval S0203 { get; set; }

        [LDisplayName("$schedule0304")]
        [LDescription("$schedule0304Description")]
        public ItemScheduleBasicInterval S0304 { get; set; }

        [LDisplayName("$schedule0405")]
        [LDescription("$schedule0405Description")]
        public ItemScheduleBasicInterval S0405 { get; set; }

        [LDisplayName("$schedule0506")]
        [LDescription("$schedule0506Description")]
        public ItemScheduleBasicInterval S0506 { get; set; }

        [LDisplayName("$schedule0607")]
        [LDescription("$schedule0607Description")]
        public ItemScheduleBasicInterval S0607 { get; set; }

        [LDisplayName("$schedule0708")]
        [LDescription("$schedule0708Description")]
        public ItemScheduleBasicInterval S0708 { get; set; }

        [LDisplayName("$schedule0809")]
        [LDescription("$schedule0809Description")]
        public ItemScheduleBasicInterval S0809 { get; set; }

        [LDisplayName("$schedule0910")]
        [LDescription("$schedule0910Description")]
        public ItemScheduleBasicInterval S0910 { get; set; }

        [LDisplayName("$schedule1011")]
        [LDescription("$schedule1011Description")]
        public ItemScheduleBasicInterval S1011 { get; set; }

        [LDisplayName("$schedule1112")]
        [LDescription("$schedule1112Description")]
        public ItemScheduleBasicInterval S1112 { get; set; }

        [LDisplayName("$schedule1213")]
        [LDescription("$schedule1213Description")]
        public ItemScheduleBasicInterval S1213 { get; set; }

        [LDisplayName("$schedule1314")]
        [LDescription("$schedule1314Description")]
        public ItemScheduleBasicInterval S1314 { get; set; }

        [LDisplayName("$schedule1415")]
        [LDescription("$schedule1415Description")]
        public ItemScheduleBasicInterval S1415 { get; set; }

        [LDisplayName("$schedule1516")]
        [LDescription("$schedule1516Description")]
        public ItemScheduleBasicInterval S1516 { get; set; }

        [LDisplayName("$schedule1617")]
        [LDescription("$schedule1617Description")]
        public ItemScheduleBasicInterval S1617 { get; set; }

        [LDisplayName("$schedule1718")]
        [LDescription("$schedule1718Description")]
        public ItemScheduleBasicInterval S1718 { get; set; }

        [LDisplayName("$schedule1819")]
        [LDescription("$schedule1819Description")]
        public ItemScheduleBasicInterval S1819 { get; set; }

        [LDisplayName("$schedule1920")]
        [LDescription("$schedule1920Description")]
        public ItemScheduleBasicInterval S1920 { get; set; }

        [LDisplayName("$schedule2021")]
        [LDescription("$schedule2021Description")]
        public ItemScheduleBasicInterval S2021 { get; set; }

        [LDisplayName("$schedule2122")]
        [LDescription("$schedule2122Description")]
        public ItemScheduleBasicInterval S2122 { get; set; }

        [LDisplayName("$schedule2223")]
        [LDescription("$schedule2223Description")]
        public ItemScheduleBasicInterval S2223 { get; set; }


        [LDisplayName("$schedule2324")]
        [LDescription("$schedule2324Description")]
        public ItemScheduleBasicInterval S2324 { get; set; }




        /// <summary>
        /// Shows only the mode, not the interval values.
        /// </summary>
        public override string ToString()
        {
            return "" + IntervalType;
        }

        /// <summary>
        /// Copies BasicInterval into all 24 hourly slots. Hourly mode then behaves as basic mode
        /// did until single hours are edited.
        /// </summary>
        public void PropagateBasicInterval()
        {
            S0001 = BasicInterval;
            S0102 = BasicInterval;
            S0203 = BasicInterval;
            S0304 = BasicInterval;
            S0405 = BasicInterval;
            S0506 = BasicInterval;
            S0607 = BasicInterval;
            S0708 = BasicInterval;
            S0809 = BasicInterval;
            S0910 = BasicInterval;
            S1011 = BasicInterval;
            S1112 = BasicInterval;
            S1213 = BasicInterval;
            S1314 = BasicInterval;
            S1415 = BasicInterval;
            S1516 = BasicInterval;
            S1617 = BasicInterval;
            S1718 = BasicInterval;
            S1819 = BasicInterval;
            S1920 = BasicInterval;
            S2021 = BasicInterval;
            S2122 = BasicInterval;
            S2223 = BasicInterval;
            S2324 = BasicInterval;
        }
    }
    
    /// <summary>
    /// Shared settings set identified by its file name. The per-user members it overrides are
    /// excluded from XML and return fixed empty or false values, so a shared file carries none of
    /// them.
    /// </summary>
    public class CommonSyncSettings : UserSyncSettings
    {
        /// <summary>
        /// new hides the base class's logger, so messages from this class are logged under this
        /// type's name.
        /// </summary>
        new private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [Browsable(false)]
        [LDisplayName("$attrCommonSettingsComment")]
        [LDescription("$attrCommonSettingsCommentDescription")]
        public string Comment { get; set; }

        /// <summary>
        /// An explicit Comment wins. Otherwise the localized comment of each SyncItemSetting is
        /// joined with ";". For example, items commented A and B give "A;B", and no items give "".
        /// </summary>
        public string GetComment()
        {
            if (!String.IsNullOrEmpty(Comment)) return Comment;
            string result = "";
            string separator = "";
            foreach (SyncItemSetting item in SyncItemSettings)
            {
                result = result + separator + Loc.S(item.Comment);
                separator = ";";
            }
            return result;
        }

        /// <summary>
        /// Not stored in the XML. It comes from the file name, set by Load and by Save.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public string Id { get; set; }

        [XmlIgnore]
        [Browsable(false)]
        public override string ExchangeUserId { get; set; }

        [XmlIgnore]
        [Browsable(false)]
        public override string SugarUserId { get; set; }

        /// <summary>
        /// Fixed to an empty string, and read-only here.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public override string DaysToExpire
        {
            get
            {
                return "";
            }
        }

        [XmlIgnore]
        [Browsable(false)]
        public override bool UseCommonSettings
        {
            get
            {
                return false;
            }
        }

        [XmlIgnore]
        [Browsable(false)]
        public override string HistoryStorageId
        {
            get
            {
                return "";
            }
        }

        [XmlIgnore]
        [Browsable(false)]
        public override string TimeZone
        {
            get
            {
                return "";
            }
        }

        /// <summary>
        /// The tree children are the sync item settings. The index must be within 0..Count-1, or
        /// List throws ArgumentOutOfRangeException.
        /// </summary>
        public override TreeItemImpl GetChildAt(int index)
        {
            return SyncItemSettings[index];
        }

        public override int GetChildrenCount()
        {
            return SyncItemSettings.Count;
        }

        public override bool CanRemove
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Removal goes through the owning ExchangeSugarSyncSettings, identified by this set's Id.
        /// </summary>
        public override void RemoveTreeItem()
        {
            this.ExchangeSugarSyncSettings.RemoveCommonSettingId(Id);
        }

        public override int GetIconIndex()
        {
            // Index into the tree's image list.
            return 16;
        }

        /// <summary>
        /// The LABEL0 cell shows the Id. Every other cell shows the item count in parentheses, for
        /// example "(3)".
        /// </summary>
        public override string GetNodeCell(TreeNodeCells cell)
        {
            switch (cell)
            {
                case TreeNodeCells.LABEL0: return Id;
                default: return "(" + SyncItemSettings.Count + ")";
            }
        }

        /// <summary>
        /// Returns null on any failure, such as a missing file, bad XML or Init throwing; the
        /// exception is only logged at debug level. FileShare.ReadWrite allows reading while
        /// another handle has the file open for writing. Id is taken from the path, so
        /// "C:\cfg\Default.xml" gives "Default", and Init runs only after Id is set.
        /// </summary>
        public static CommonSyncSettings Load(string path)
        {
            CommonSyncSettings commonSettings = null;
            try
            {
                Stream xmlStream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                var ser = new XmlSerializer(typeof(CommonSyncSettings));
                commonSettings = (CommonSyncSettings)ser.Deserialize(xmlStream);
                xmlStream.Close();
                commonSettings.Id = Path.GetFileNameWithoutExtension(path);
                commonSettings.Init();
            }
            catch (Exception e)
            {
                log.Debug("Could not load 'CommonSyncSettings' from: " + path, e);
            }
            return commonSettings;
        }

        public void Save(string path)
        {
            try
            {
                var ser = new XmlSerializer(typeof(CommonSyncSettings));
                // FileMode.Create truncates an existing file. Id changes only if serializing
                // succeeded; failures are logged and passed on.
                Stream xmlStream = File.Open(path, FileMode.Create);
                ser.Serialize(xmlStream, this);
                xmlStream.Close();
                this.Id = Path.GetFileNameWithoutExtension(path);
            }
            catch (Exception e)
            {
                log.Debug("Could not save 'CommonSyncSettings'", e);
                throw;
            }
        }
    }
    
    /// <summary>
    /// HasId does a linear scan with ordinal string equality. Null matches only an item whose Id is
    /// null.
    /// </summary>
    public class CommonSyncSettingsList : List<CommonSyncSettings>
    {

        public bool HasId(string id)
        {
            foreach (CommonSyncSettings commonSettings in this)
                if (commonSettings.Id == id) return true;
            return false;
        }

    }
    
    /// <summary>
    /// Tree node that groups the shared settings of one ExchangeSugarSyncSettings. SyncSettings
    /// must be assigned before any node method is called.
    /// </summary>
    public class CommonSyncSettingsListTreeItem : TreeItemImpl
    {
        [Browsable(false)]
        public ExchangeSugarSyncSettings SyncSettings { get; set; }

        public override string GetNodeCell(TreeNodeCells cell)
        {
            switch (cell)
            {
                case TreeNodeCells.LABEL0: return Loc.S("$exchangeCommonFolder");
                // The second cell shows the CommonSettingsId currently chosen on the owning
                // settings.
                default: return "(" + SyncSettings.CommonSettingsId + ")";
            }
        }

        public override int GetChildrenCount()
        {
            return SyncSettings.CommonSettings.Count;
        }

        public override TreeItemImpl GetChildAt(int index)
        {
            return SyncSettings.CommonSettings[index];
        }

        public override int GetIconIndex()
        {
            return 4;
        }

        public override bool CanAddItems
        {
            get
            {
                return true;
            }
        }

        public override bool CanRemove
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Opens ScenarioPicker as a modal dialog bound to SyncSettings. It returns null whatever
        /// the dialog does, so the caller receives no new node from here.
        /// </summary>
        public override TreeItemImpl AddTreeItem(string optValue)
        {
            ScenarioPicker fmScenarioPicker = new ScenarioPicker();
            fmScenarioPicker.SyncSettings = SyncSettings;

            fmScenarioPicker.ShowDialog();

            return null;
        }

        /// <summary>
        /// Opens the same modal ScenarioPicker that adding does.
        /// </summary>
        public override void RemoveTreeItem()
        {
            ScenarioPicker fmScenarioPicker = new ScenarioPicker();
            fmScenarioPicker.SyncSettings = SyncSettings;

            fmScenarioPicker.ShowDialog();
        }
    }
    
    /// <summary>
    /// Connection and proxy settings for Exchange Web Services, stored as XML attributes. Passwords
    /// are ignored by XML as plain properties and written only through their encrypted
    /// counterparts.
    /// </summary>
    public class ExchangeConnectionSettings
    {
        
        /// <summary>
        /// XmlSerializer runs this constructor before applying attributes. Files without
        /// ExchangeVersion, HttpProxyPort or DisableSsl3 therefore get Exchange2010_SP1, 8080 and
        /// true.
        /// </summary>
        public ExchangeConnectionSettings()
        {
            ExchangeVersion = ExchangeVersion.Exchange2010_SP1;
            HttpProxyPort = 8080;
            DisableSsl3 = true;
        }

        [XmlAttribute]
        [LDisplayName("$attrExchangeUrl")]
        [LDescription("$attrExchangeUrlDescription")]
        public string Url { get; set; }

        [XmlAttribute]
        [LDisplayName("$attrExchangeDomain")]
        [LDescription("$attrExchangeDomainDescription")]
        public string Domain { get; set; }

        [XmlAttribute]
        [LDisplayName("$attrExchangeVersion")]
        [LDescription("$attrExchangeVersionDescription")]
        public ExchangeVersion ExchangeVersion { get; set; }

        [XmlAttribute]
        [LDisplayName("$attrExchangeTenantId")]
        [LDescription("$attrExchangeTenantIdDescription")]
        public string TenantId { get; set; }

        [XmlAttribute]
        [LDisplayName("$attrExchangeRBACforApps")]
        [LDescription("$attrExchangeRBACforAppsDescription")]
        public bool RBACforApps { get; set; }

        [XmlAttribute]
        [LDisplayName("$attrExchangeUser")]
        [LDescription("$attrExchangeUserDescription")]
        public string User { get; set; }

        /// <summary>
        /// Round-trips through PasswordEnc, whose attribute is named "Password".
        /// </summary>
        [XmlIgnore]
        [LDisplayName("$attrExchangePassword")]
        [LDescription("$attrExchangePasswordDescription")]
        [PasswordPropertyText(true)]
        public string Password { get; set; }

        [Category("Web Proxy")]
        [XmlAttribute("HttpProxy")]
        [LDisplayName("$attrHttpProxy")]
        [LDescription("$attrHttpProxyDescription")]
        public bool HttpProxy { get; set; }

        [Category("Web Proxy")]
        [XmlAttribute("HttpProxyServer")]
        [LDisplayName("$attrHttpProxyServer")]
        [LDescription("$attrHttpProxyServerDescription")]
        public string HttpProxyServer { get; set; }

        [Category("Web Proxy")]
        [XmlAttribute("HttpProxyPort")]
        [LDisplayName("$attrHttpProxyPort")]
        [LDescription("$attrHttpProxyPortDescription")]
        public int HttpProxyPort { get; set; }

        [Category("Web Proxy")]
        [XmlAttribute("HttpProxyUser")]
        [LDisplayName("$attrHttpProxyUser")]
        [LDescription("$attrHttpProxyUserDescription")]
        public string HttpProxyUser { get; set; }

        [PasswordPropertyText(true)]
        [Category("Web Proxy")]
        [XmlIgnore]
        [LDisplayName("$attrHttpProxyPassword")]
        [LDescription("$attrHttpProxyPasswordDescription")]
        public string HttpProxyPassword { get; set; }

        /// <summary>
        /// Reads the plain text that older files hold; it is never written again.
        /// </summary>
        [Browsable(false)]
        [XmlAttribute("HttpProxyPassword")]
        public string HttpProxyPasswordPlain
        {
            // The getter returns null, so XmlSerializer never writes this attribute. The setter
            // moves a plain-text value from an older file into HttpProxyPassword.
            get { return null; }
            set { HttpProxyPassword = value; }
        }

        /// <summary>
        /// The proxy password is stored encrypted, as the Password attribute is.
        /// </summary>
        [Browsable(false)]
        [XmlAttribute("HttpProxyPasswordEnc")]
        public string HttpProxyPasswordEnc
        {
            // An empty or null password yields null, so no attribute is written. On read, an empty
            // attribute becomes "" and any other value is decrypted.
            get { return String.IsNullOrEmpty(HttpProxyPassword) ? null : Crypto.EncryptStringAES(HttpProxyPassword, "<PASSWORD_ENCRYPTION_KEY>"); }
            set { HttpProxyPassword = String.IsNullOrEmpty(value) ? "" : Crypto.DecryptStringAES(value, "<PASSWORD_ENCRYPTION_KEY>"); }
        }

        [Browsable(false)]
        [XmlAttribute("Password")]
        public string PasswordEnc
        {
            // Unlike the proxy password, an empty password is written as an empty "Password"
            // attribute instead of being left out.
            get
            {
                if (String.IsNullOrEmpty(Password)) return "";
                return Crypto.EncryptStringAES(Password ?? "", "<PASSWORD_ENCRYPTION_KEY>");
            }
            set
            {
                // An empty or missing-value attribute clears Password to "" without calling
                // decryption.
                if (String.IsNullOrEmpty(value))
                {
                    Password = "";
                    return;
                }
                Password = Crypto.DecryptStringAES(value, "<PASSWORD_ENCRYPTION_KEY>");
            }
        }

        [XmlAttribute]
        [Category("HTTP")]
        [LDisplayName("$attrHttpDisableSsl3")]
        [LDescription("$attrHttpDisableSsl3Description")]
        public bool DisableSsl3 { get; set; }

        /// <summary>
        /// Shows the Url, which may be null before it is configured.
        /// </summary>
        public override string ToString()
        {
            return Url;
        }
    }
}
