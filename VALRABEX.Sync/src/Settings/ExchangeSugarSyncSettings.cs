/*
 * Holds one sync configuration that is stored as XML through XmlSerializer and shown as a tree
 * node. The node's first child is the common-scenario list and the user pairs follow it. Load
 * deserializes the file, sets Path and GO, applies the static overrides and then optionally calls
 * Init. Init records the file's write time for IsModified, resolves CommonSettingsId against
 * scenario files found under the templates and data folders, and links every common setting and
 * user pair back to this object. Path and GO are not serialized, so they must be set before Init,
 * Active, ResolveDataItemPath or any scenario lookup is used.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using log4net;
using VALRABEX.Common.Locale;
using VALRABEX.Common;
using VALRABEX.Common.License;

namespace VALRABEX.Sync.Settings
{
    public class ExchangeSugarSyncSettings : TreeItemImpl
    {
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static string scenariosPattern = "*.xml";
        /// <summary>
        /// Subfolder name added both to the templates root and to this item's data folder when
        /// ResolveAllCommonScenarios collects scenario files.
        /// </summary>
        public static string scenariosOverridePrefix = "scenarios";
        /// <summary>
        /// Write time of the file at Path as captured by Init; IsModified compares the file's
        /// current time against this value.
        /// </summary>
        private DateTime LastWriteTime;

        private ExchangeSyncTemplatesInfo exchangeSyncTemplatesInfo;

        /// <summary>
        /// XmlSerializer runs this constructor before it applies the XML, so these defaults survive
        /// for any element the file lacks. IsNew stays true until Load or Save clears it.
        /// </summary>
        public ExchangeSugarSyncSettings()
        {
            SugarSchedule = new ItemScheduleSettingsCustom();
            UserSyncSettings = new List<UserSyncSettings>();
            ExchangeConnectionSettings = new ExchangeConnectionSettings
            {
                Domain = "",
                User = Loc.S("$defaultExchangeUser"),
                Password = "",
                Url = Loc.S("$defaultExchangeUrl")
            };
            CrmConnectionSettings = CrmBackendFactory.Factory.CreateDefaultConnectionSettings();
            CommonSettings = new CommonSyncSettingsList();
            OptionValues = new SyncItemOptionValueList();
            IsNew = true;
            Version = EAFileVersion.V100;
        }

        /// <summary>
        /// Not serialized; CreateNew and Load set it. Active, Save, GetTimeZone and the scenario
        /// and override lookups all read it.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public GlobalOptions GO { get; set; }

        [Browsable(false)]
        [XmlIgnore]
        public bool IsModified
        {
            // Reads the file system on every call, and any difference from the captured time
            // counts, earlier or later.
            get
            {
                FileInfo fileInfo = new FileInfo(this.Path);
                if (fileInfo.LastWriteTime != LastWriteTime)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Clears and rebuilds CommonSettings on each call, so the repeated calls from
        /// AddCommonSettingId, RemoveCommonSettingId and AddTreeItem do not pile up entries.
        /// </summary>
        public void Init()
        {
            FileInfo fileInfo = new FileInfo(this.Path);
            this.LastWriteTime = fileInfo.LastWriteTime;
            CommonSettings.Clear();
            if (!string.IsNullOrEmpty(CommonSettingsId))
            {
                // Split keeps empty entries and does not trim, so "a,,b" looks up an empty id like
                // any other.
                string[] ids = CommonSettingsId.Split(',');
                SyncFileInfoList sfil = ResolveAllCommonScenarios();
                foreach (string id in ids)
                {
                    SyncFileInfo sfi = sfil[id];
                    CommonSyncSettings css = null;
                    if (sfi != null)
                    {
                        css = CommonSyncSettings.Load(sfi.Path);
                    }
                    // A missing id, or a file that CommonSyncSettings.Load cannot return, gets a
                    // placeholder with Id "Missing" and the error text as Comment, so the list
                    // keeps one entry per id in the given order.
                    if (css == null)
                    {
                        string msg = string.Format(Loc.S("$errorLoadingCommonSettings"), id);
                        log.Debug(msg);
                        css = new CommonSyncSettings();
                        css.Id = "Missing";
                        css.Comment = msg;
                    }
                    CommonSettings.Add(css);
                    // Each common setting gets its back-reference before its own Init runs.
                    css.ExchangeSugarSyncSettings = this;
                    css.Init();
                }
            }
            foreach (UserSyncSettings uss in UserSyncSettings)
            {
                uss.ExchangeSugarSyncSettings = this;
                uss.Init();
            }
        }

        public static ExchangeSugarSyncSettings CreateNew()
        {
            return CreateNew(GlobalOptions.SharedInstance);
        }

        public static ExchangeSugarSyncSettings CreateNew(GlobalOptions go)
        {
            // Path comes from GlobalOptions resolving the localized default folder name.
            ExchangeSugarSyncSettings ess = new ExchangeSugarSyncSettings
                                                {
                                                    Path = go.ResolveSyncDataPath(Loc.S("$defaultSyncFolderName"))
                                                };
            // Init runs before GO is set. This works because a new object has an empty
            // CommonSettingsId and no user pairs, so Init never reaches ResolveAllCommonScenarios.
            ess.Init();
            ess.GO = go;
            return ess;
        }

        /// <summary>
        /// Returns the template matches first and the data-folder matches after them. Nothing is
        /// deduplicated, so a name found in both places appears twice. GO must be set.
        /// </summary>
        public List<string> ResolveAllOverridePaths(string pattern)
        {
            string templatesPath = this.GO.ResolveTemplatesPath("");
            string dataPath = this.ResolveDataItemPath("");
            string[] templatesFiles = GlobalOptions.FindFilesByPattern(templatesPath, pattern);
            string[] dataFiles = GlobalOptions.FindFilesByPattern(dataPath, pattern);
            List<string> result = new List<string>();
            result.AddRange(templatesFiles);
            result.AddRange(dataFiles);
            return result;
        }

        /// <summary>
        /// Concatenates three sources in this order: the templates root, the templates root's
        /// scenarios subfolder, and this item's data folder's scenarios subfolder.
        /// </summary>
        public SyncFileInfoList ResolveAllCommonScenarios()
        {
            SyncFileInfoList sfi = this.GO.GetCommonScenariosList(GO.TemplatesRoot);
            SyncFileInfoList sfi2 = this.GO.GetCommonScenariosList(System.IO.Path.Combine(GO.TemplatesRoot, scenariosOverridePrefix));
            SyncFileInfoList sfi3 = this.GO.GetCommonScenariosList(System.IO.Path.Combine(this.ResolveDataItemPath(""), scenariosOverridePrefix));
            sfi.AddRange(sfi2);
            sfi.AddRange(sfi3);
            return sfi;
        }

        [Browsable(false)]
        public SyncItemOptionValueList OptionValues { get; set; }

        [Browsable(false)]
        [XmlAttribute]
        public EAFileVersion Version { get; set; }

        /// <summary>
        /// Not serialized; the constructor sets it to true, and Load or Save sets it to false once
        /// it succeeds.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public bool IsNew { get; set; }

        [LDisplayName("$attrDescription")]
        [LDescription("$attrDescriptionDescription")]
        public string Description { get; set; }

        [Browsable(false)]
        [LDisplayName("$attrActive")]
        [LDescription("$attrActiveDescription")]
        [XmlIgnore]
        public bool Active
        {
            // Active state is kept in GO.ActiveSyncItems and keyed by GetSyncSettingsId, not in
            // this item's own file.
            get
            {
                return GO.IsItemActive(GetSyncSettingsId());
            }
            set
            {
                // Adds an entry only when none exists and value is true, and removes one only when
                // it exists and value is false. GO.Save runs only when the list changes. A new
                // entry records the Path and Description current at that moment.
                SyncFileInfo sfi = GO.ActiveSyncItems[GetSyncSettingsId()];
                if (sfi == null)
                {
                    if (value)
                    {
                        GO.ActiveSyncItems.Add(new SyncFileInfo { Id = GetSyncSettingsId(), Path = Path, Comment = Description });
                        GO.Save();
                    }
                }
                else
                {
                    if (!value)
                    {
                        GO.ActiveSyncItems.Remove(sfi);
                        GO.Save();
                    }
                }
            }
        }

        /// <summary>
        /// Full path of the settings file; excluded from the XML, so Load and Save set it.
        /// </summary>
        [LDisplayName("$attrPath")]
        [LDescription("$attrPathDescription")]
        [XmlIgnore]
        [ReadOnly(true)]
        public string Path { get; set; }

        /// <summary>
        /// The id is the name of the folder that holds the file: Path "C:\data\sales\settings.xml"
        /// gives "sales".
        /// </summary>
        public string GetSyncSettingsId()
        {
            return System.IO.Path.GetFileName(System.IO.Path.GetDirectoryName(Path));
        }

        /// <summary>
        /// Rooted paths are returned as given, and relative ones are joined to the folder of Path.
        /// With Path "C:\data\sales\settings.xml", "lic.xml" gives "C:\data\sales\lic.xml", and ""
        /// gives the folder itself.
        /// </summary>
        public string ResolveDataItemPath(string path)
        {
            if (System.IO.Path.IsPathRooted(path))
                return path;
            return System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Path), path);
        }

        /// <summary>
        /// Derived data that Init rebuilds; CommonSettingsId is the form that gets persisted.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public CommonSyncSettingsList CommonSettings { get; set; }

        [LDisplayName("$attrSyncSettings")]
        [LDescription("$attrSyncSettingsDescription")]
        [XmlAttribute]
        public string CommonSettingsId { get; set; }

        [LDisplayName("$attrSugarScheduleSettings")]
        [LDescription("$attrSugarScheduleSettingsDescription")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public ItemScheduleSettingsCustom SugarSchedule { get; set; }

        [Browsable(false)]
        [XmlIgnore]
        public ExchangeSyncTemplatesInfo ExchangeSyncTemplatesInfo
        {
            get
            {
                // Loaded lazily on the first get. Setting null makes the next get load it again.
                if ( exchangeSyncTemplatesInfo == null)
                {
                    exchangeSyncTemplatesInfo = VALRABEX.Sync.Settings.ExchangeSyncTemplatesInfo.Load(this);
                }

                return exchangeSyncTemplatesInfo;
            }
            set { exchangeSyncTemplatesInfo = value; }
        }

        [LDisplayName("$attrCRMConnectionSettings")]
        [LDescription("$attrCRMConnectionSettingsDescription")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        [CrmConnectionSettingsElement]
        public Object CrmConnectionSettings { get; set; }

        [LDisplayName("$attrExchangeConnectionSettings")]
        [LDescription("$attrExchangeConnectionSettingsDescription")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public ExchangeConnectionSettings ExchangeConnectionSettings { get; set; }

        [Browsable(false)]
        [XmlElement("UserPair")]
        public List<UserSyncSettings> UserSyncSettings { get; set; }

        public void AddCommonSettingId(string id)
        {
            string delimiter = "";
            // Empty entries are dropped for the duplicate check. delimiter becomes "," once any id
            // exists: null plus "b" gives "b", "a" plus "b" gives "a,b", and "a" plus "a" returns
            // without change or Init.
            string[] ids = (CommonSettingsId ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string existingId in ids)
            {
                if (existingId == id)
                    return;
                delimiter = ",";
            }
            CommonSettingsId = CommonSettingsId + delimiter + id;
            Init();
        }

        public void RemoveCommonSettingId(string id)
        {
            string delimiter = "";
            // Rebuilds the list without every occurrence of id, so "a,b,a" minus "a" gives "b".
            // Init then reloads the common settings.
            string[] ids = CommonSettingsId.Split(',');
            CommonSettingsId = "";
            foreach (string existingId in ids)
            {
                if (existingId == id)
                    continue;
                CommonSettingsId = CommonSettingsId + delimiter + existingId;
                delimiter = ",";
            }
            Init();
        }

        public void DeployLicenseFrom(string path)
        {
            // Stages the file at path as a temporary license, then deploys it through the shared
            // license manager; no state of this object is involved.
            GMLicenseManager.SharedInstance.SetTempLicense(path);
            GMLicenseManager.SharedInstance.DeployTempLicense();
        }

        public void InitLicenseLocations()
        {
            // Registers the same license file in this item's data folder three times, once each
            // for the Instance, Product and Customer scopes.
            LicenseLocation lib = new LicenseLocation();
            lib.LocalPath = this.ResolveDataItemPath(Loc.S("$licenseFileName"));
            lib.AllowedScope = LicenseFile.Scope.Instance;
            lib.LocationType = LicenseLocation.LLType.Exe;
            GMLicenseManager.SharedInstance.AddLocation(lib);
            lib = new LicenseLocation();
            lib.LocalPath = this.ResolveDataItemPath(Loc.S("$licenseFileName"));
            lib.AllowedScope = LicenseFile.Scope.Product;
            lib.LocationType = LicenseLocation.LLType.Exe;
            GMLicenseManager.SharedInstance.AddLocation(lib);
            lib = new LicenseLocation();
            lib.LocalPath = this.ResolveDataItemPath(Loc.S("$licenseFileName"));
            lib.AllowedScope = LicenseFile.Scope.Customer;
            lib.LocationType = LicenseLocation.LLType.Exe;
            GMLicenseManager.SharedInstance.AddLocation(lib);
        }

        /// <summary>
        /// Process-wide values that Load applies to every file it reads. A non-empty
        /// RestrictScenarios replaces the loaded CommonSettingsId.
        /// </summary>
        public static string RestrictScenarios { get; set; }
        public static string OverrideOptionValues { get; set; }

        public void ApplyOverrideOptionValues()
        {
            // Expects "name=value" items separated by ';' or ','. Items without '=' are skipped,
            // only the first '=' splits, so "a=b=c" sets "a" to "b=c", and nothing is trimmed.
            string[] opts = (OverrideOptionValues ?? "").Split(new char[]{';', ','});
            foreach (string opt in opts)
            {
                int i = opt.IndexOf('=');
                if (i == -1) continue;
                string name = opt.Substring(0, i);
                string val = opt.Substring(i + 1);
                OptionValues.GetOptionValueById(name, true).Value = val;
                log.DebugFormat("Overriding {0}={1}", name, val);
            }
        }

        public static ExchangeSugarSyncSettings Load(string path)
        {
            // Uses init true and the shared GlobalOptions.
            return Load(path, true);
        }

        public static ExchangeSugarSyncSettings Load(string path, Boolean init)
        {
            return Load(path, init, GlobalOptions.SharedInstance);
        }

        public static ExchangeSugarSyncSettings Load(string path, Boolean init, GlobalOptions go)
        {
            // Any failure is logged at Debug level and the method returns null when
            // deserialization did not succeed. If a later step throws, the partly set-up object is
            // returned with IsNew still true.
            ExchangeSugarSyncSettings ess = null;
            try
            {
                path = go.ResolveSyncDataPath(path);
                // FileShare.ReadWrite lets the file be read while another handle has it open for
                // writing.
                Stream r = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                XmlSerializer s = new XmlSerializer(typeof(ExchangeSugarSyncSettings ));
                ess = (ExchangeSugarSyncSettings)s.Deserialize(r);
                r.Close();
                // Path keeps the resolved form, which later drives GetSyncSettingsId and
                // ResolveDataItemPath.
                ess.Path = path;
                ess.GO = go;
                // The overrides are applied before Init so that Init resolves the restricted
                // scenario ids and sees the overridden option values.
                if (!string.IsNullOrEmpty(RestrictScenarios))
                {
                    ess.CommonSettingsId = RestrictScenarios;
                }
                if (!string.IsNullOrEmpty(OverrideOptionValues))
                {
                    ess.ApplyOverrideOptionValues();
                }
                if (init)
                ess.Init();
                ess.IsNew = false;
            }
            catch (Exception e)
            {
                log.Debug("Could not load 'ExchangeSugarSyncSettings' from: " + path, e);
            }
            return ess;
        }

        /// <summary>
        /// Errors are logged and passed on to the caller. Path and IsNew change only after a
        /// successful write.
        /// </summary>
        public void Save(string path)
        {
            try
            {
                // Relative paths are resolved through GO, which therefore must be set.
                path = GO.ResolveSyncDataPath(path);
                string dir = System.IO.Path.GetDirectoryName(path);
                if (!System.IO.Directory.Exists(dir))
                {
                    log.DebugFormat("Creating directory: {0}", dir);
                    System.IO.Directory.CreateDirectory(dir);
                }
                XmlSerializer s = new XmlSerializer(typeof (ExchangeSugarSyncSettings));
                // FileMode.Create truncates an existing file before the new XML is written.
                FileStream w = File.Open(path, FileMode.Create, FileAccess.Write);
                s.Serialize(w, this);
                w.Flush();
                w.Close();
                Path = path;
                IsNew = false;
            }
            catch (Exception e)
            {
                log.Debug("Could not save 'ExchangeSugarSyncSettings'", e);
                throw;
            }
        }

        public override string GetNodeCell(TreeNodeCells cell)
        {
            // Combined shows the Exchange URL; every other cell shows the CRM server identity from
            // the backend factory.
            if (cell == TreeNodeCells.Combined)
            {
                return ExchangeConnectionSettings.Url;
            }
            else
            {
                return CrmBackendFactory.Factory.GetCrmServerIdentity(this);
            }
        }

        public override int GetChildrenCount()
        {
            // The extra child is the common-settings node at index 0: two user pairs give 3
            // children, and index 1 maps to UserSyncSettings[0].
            return UserSyncSettings.Count + 1;
        }

        public override TreeItemImpl GetChildAt(int index)
        {
            if (index == 0)
            {
                // A new wrapper is created on each call.
                return new CommonSyncSettingsListTreeItem { SyncSettings = this };
            }
            else
            {
                return UserSyncSettings[index - 1];
            }
        }

        public override bool CanAddItems
        {
            get { return true; }
        }

        public override TreeItemImpl AddTreeItem(string optValue)
        {
            // An empty value becomes "???" for both ids. Init then runs again for the whole item,
            // reloading the common settings and re-initializing every pair.
            if (string.IsNullOrEmpty(optValue))
                optValue = "???";
            UserSyncSettings uss = new UserSyncSettings
                                       {
                                           ExchangeUserId = optValue,
                                           SugarUserId = optValue,
                                           ExchangeSugarSyncSettings = this
                                       };
            UserSyncSettings.Add(uss);
            Init();
            return uss;
        }

        /// <summary>
        /// Persisted time-zone id; an empty value means the GlobalOptions zone is used.
        /// </summary>
        [XmlAttribute]
        [Browsable(false)]
        public string TimeZoneCode { get; set; }

        [XmlIgnore]
        [LDisplayName("$attrGsTimeZone")]
        [LDescription("$attrGsTimeZoneDescription")]
        [TypeConverter(typeof(TimeZoneConverter))]
        public string TimeZone
        {
            get { return GetTimeZone().DisplayName; }
            set
            {
                // Accepts either a display name or an id, and the last matching system zone wins.
                // With no match the code stays "" and GetTimeZone falls back to GO.
                TimeZoneCode = "";
                foreach (TimeZoneInfo tz in TimeZoneInfo.GetSystemTimeZones())
                {
                    if (tz.DisplayName == value || tz.Id == value)
                        TimeZoneCode = tz.Id;
                }
            }
        }

        public TimeZoneInfo GetTimeZone()
        {
            if (string.IsNullOrEmpty(TimeZoneCode))
            {
                return GO.GetTimeZone();
            }
            // A stored id is looked up among the system time zones on every call.
            return TimeZoneInfo.FindSystemTimeZoneById(TimeZoneCode);
        }

        internal void RemoveDuplicateItems()
        {
            List<UserSyncSettings> dups = new List<UserSyncSettings>();
            // Walks from the end and compares each pair only with earlier ones, so the first
            // occurrence is kept. For [A, B, A'] only A' is marked; with three equal pairs,
            // indexes 2 and 1 are marked and 0 stays.
            for (int i = UserSyncSettings.Count - 1; i >= 0; i--)
            {
                UserSyncSettings t1 = UserSyncSettings[i];
                for (int j = 0; j < i; j++)
                {
                    UserSyncSettings t2 = UserSyncSettings[j];
                    if (t1.ExchangeUserId == t2.ExchangeUserId && t1.SugarUserId == t2.SugarUserId)
                    {
                        log.Info("Remove duplicate item from sync: " + t1);
                        dups.Add(t1);
                        break;
                    }
                }
            }
            // Removal happens after the scan so indices stay valid during the comparison loops. It
            // goes by reference, as Remove would take the first pair that Equals a later one.
            foreach (UserSyncSettings uss in dups)
            {
                UserSyncSettings.RemoveAll(u => ReferenceEquals(u, uss));
            }
        }
    }
}
