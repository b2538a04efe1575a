using System;
using System.Xml.Serialization;
using System.Reflection;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using log4net;

using VALRABEX.Common;
using VALRABEX.Common.License;
using VALRABEX.Common.Locale;

using VALRABEX.Sync.Settings.CategoryList;

namespace VALRABEX.Sync.Settings
{
    /// <summary>
    /// Application settings.
    /// Values are stored in application setting file.
    /// </summary>
    public class GlobalOptions
    {
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static string dateISO8601Format = "yyyy-MM-dd HH:mm:ss,fff";

        private System.DateTime LastWriteTime = new System.DateTime();

        [XmlIgnore]
        [Browsable(false)]
        public Common.Locale.LocState LS { get; set; }

        [XmlIgnore]
        [Browsable(false)]
        public Common.License.GMLicenseManager LM { get; set; }

        #region isModified flags

        /// <summary>
        /// This flag will be set true if the XML file was modified
        /// from the time it was loaded and deserialized.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public bool IsModified
        {
            get
            {
                System.IO.FileInfo finfo = new System.IO.FileInfo(GetAppGlobalSettingsPath());
                // Any difference counts, not only a newer time. After SetModified stores
                // DateTime.MinValue, this returns true for any existing file.
                if (finfo.LastWriteTime != LastWriteTime)
                    return true;
                return false;
            }
        }

        public void SetModified()
        {
            // MinValue never equals a real file time, so IsModified reports true until the next
            // Load or Save records the actual time.
            this.LastWriteTime = System.DateTime.MinValue;
        }
        #endregion

        public GlobalOptions()
        {
            LS = Common.Locale.Loc.SharedInstance;
            ActiveSyncItems = new SyncFileInfoList();
            // 15 * 1000 ms is the 15-second default polling interval.
            IterationInterval = 15 * 1000;
            LookBackInterval = 0;
            VerboseLevel = (int)VerboseFlags.WindowsApplicationLog;
            MaxProfiles = 0;
            AuxAssign = false;
            UnsubscribeExchangeEventNotifications = true;
            RotateJournal = true;
            MessageFilter = new ObjectList();
            ExchangePullingMode = EAExchangePullingMode.Strict;

            SmtpNotificationFilter = (int)NotificationType.FatalErrors;
            SmtpHost = "";
            SmtpPort = 25;
            SmtpUser = "";
            SmtpPassword = "";
            SmtpSsl = false;
            SmtpTo = "";
            SmtpCc = "";
            SmtpNotificationDuplicateInterval = 60;

            Lite = false;
            Office365 = false;
            DeployCategories = CategoryList.ExchangeCategoryDeployOptions.CreateDefault();
            IgnoreExchangeReadFailure = false;

            // Runs last so the factory sees every default already set.
            CrmBackendFactory.Factory.OnGlobalOptionsCreated(this);
        }

        #region Lite
        [XmlAttribute]
        [Browsable(false)]
        public bool Lite
        {
            get; set;
        }
        #endregion

        #region Office 365
        [XmlIgnore]
        [Browsable(false)]
        public bool Office365 { get; set; }
        #endregion

        #region DataRoot
        /// <summary>
        /// Root Data folder for synchronization profiles.
        /// This folder has to be writeable.
        /// </summary>
        [XmlAttribute]
        [ReadOnly(true)]
        [Category("\t\t\tInfo")]
        [LDisplayName("$attrGsDataRoot")]
        [LDescription("$attrGsDataRootDescription")]
        public string DataRoot { get; set; }
        #endregion

        #region TemplatesRoot
        /// <summary>
        /// Root Templates folder for synchronization profile templates.
        /// This folder is Read-only. It gets created during installation process.
        /// </summary>
        [XmlAttribute]
        [ReadOnly(true)]
        [Category("\t\t\tInfo")]
        [LDisplayName("$attrGsTemplatesRoot")]
        [LDescription("$attrGsTemplatesRootDescription")]
        public string TemplatesRoot { get; set; }
        #endregion

        [XmlAttribute]
        [ReadOnly(true)]
        [Category("\t\t\tInfo")]
        [LDisplayName("$attrGsEndpointUrl")]
        [LDescription("$attrGsEndpointUrlDescription")]
        public string EndpointUrl { get; set; }

        #region IterationInterval
        /// <summary>
        /// The interval in miliseconds between iterations while monitoring Exchange/SugarCRM events.
        /// Default is 15 seconds.
        /// </summary>
        [XmlAttribute]
        [Category("\t\tRuntime")]
        [LDisplayName("$attrGsIterationInterval")]
        [LDescription("$attrGsIterationIntervalDescription")]
        [OnPremiseOnly]
        public int IterationInterval { get; set; }
        #endregion

        #region LookBackInterval
        /// <summary>
        /// Look-back interval in miliseconds.
        /// Where appropriate connectors will retrieve events that took place beyond the previous pooling period.
        /// This is useful if some events are missing or failed to process at the previous pooling iteration.
        /// Default is 0 seconds.
        /// </summary>
        [XmlAttribute]
        [Category("\t\tRuntime")]
        [LDisplayName("$attrGsLookBackInterval")]
        [LDescription("$attrGsLookBackIntervalDescription")]
        public int LookBackInterval { get; set; }
        #endregion

        #region VerboseLevel
        /// <summary>
        /// Verbosity level of the log messages.
        /// </summary>
        [XmlIgnore]
        [Category("\t\tRuntime")]
        [LDisplayName("$attrGsVerboseLevel")]
        [LDescription("$attrGsVerboseLevelDescription")]
        [Editor(typeof(FlagEnumUIEditor), typeof(UITypeEditor))]
        [OnPremiseOnly]
        public VerboseFlags _VerboseLevel
        {
            get { return (VerboseFlags)this.VerboseLevel; }
            set { this.VerboseLevel = (int)value; }
        }

        [XmlAttribute]
        [Browsable(false)]
        public int VerboseLevel { get; set; }
        #endregion

        #region TimeZone
        [XmlAttribute]
        [Browsable(false)]
        public string TimeZoneCode { get; set; }

        [XmlIgnore]
        [Category("\t\tRuntime")]
        [LDisplayName("$attrGsTimeZone")]
        [LDescription("$attrGsTimeZoneDescription")]
        [TypeConverter(typeof(TimeZoneConverter))]
        public string TimeZone
        {
            get
            {
                return GetTimeZone().DisplayName;
            }
            set
            {
                // Cleared first so an unmatched value falls back to the local zone. When several
                // zones match, the last one found wins.
                this.TimeZoneCode = "";
                foreach (var timeZone in TimeZoneInfo.GetSystemTimeZones())
                    if (timeZone.DisplayName == value || timeZone.Id == value)
                        this.TimeZoneCode = timeZone.Id;
            }
        }

        public TimeZoneInfo GetTimeZone()
        {
            if (String.IsNullOrEmpty(TimeZoneCode))
                return TimeZoneInfo.Local;
            return TimeZoneInfo.FindSystemTimeZoneById(TimeZoneCode);
        }
        #endregion

        [XmlAttribute]
        [Category("\t\tRuntime")]
        [LDisplayName("$attrGsPulling")]
        [LDescription("$attrGsPullingDescription")]
        public EAExchangePullingMode ExchangePullingMode { get; set; }

        #region MaxProfiles
        /// <summary>
        /// The maximum number of synchronization profiles allowed.
        /// If not specified or 0 then any number is allowed.
        /// </summary>
        [XmlAttribute]
        [Browsable(false)]
        public int MaxProfiles { get; set; }
        #endregion

        #region AuxAssign
        /// <summary>
        /// Whether to assign a sugar user to the exchange meeting organizer
        /// when corresponding SugarCRM user to the organizer is inactive or non existant. 
        /// </summary>
        [XmlAttribute]
        [Browsable(false)]
        public bool AuxAssign { get; set; }
        #endregion

        #region UnsubscribeExchangeEventNotifications
        /// <summary>
        /// When the application is terminated we need to unsubscribe from event notifications by calling 
        /// ExchangeAssistant.UnsubscribeForEventsFolder .
        /// Heavy traffic load may cause a performance hit while unsubscribing.
        /// Default is True, and you should not change this, but in some cases, for debugging purposes,
        /// you may want to set it to False as not to waste time with UnsubscribeForEventsFolder.
        /// </summary>
        [XmlAttribute]
        [Category("\t\tRuntime")]
        [LDisplayName("$attrGsUnsubscribeExchangeEventNotifications")]
        [LDescription("$attrGsUnsubscribeExchangeEventNotificationsDescription")]
        public bool UnsubscribeExchangeEventNotifications { get; set; }
        #endregion

        #region RotateJournal
        /// <summary>
        /// Whether to keep old journal info (in the file) that is no longer relevant to the server.
        /// </summary>
        [XmlAttribute]
        [Category("\t\tRuntime")]
        [LDisplayName("$attrGsRotateJournal")]
        [LDescription("$attrGsRotateJournalDescription")]
        public bool RotateJournal { get; set; }
        #endregion

        #region SMTP settings
        private string smtpHost;
        /// <summary>
        /// SMTP server host name.
        /// </summary>
        [XmlAttribute]
        [Category("\tSMTP")]
        [LDisplayName("$attrGsSmtpHost")]
        [LDescription("$attrGsSmtpHostDescription")]
        [OnPremiseOnly]
        public string SmtpHost
        {
            get { return this.smtpHost; }
            // Null becomes an empty string and whitespace is trimmed, so the getter never returns
            // null once the property has been set.
            set
            { this.smtpHost = (value ?? "").Trim(); }
        }
        /// <summary>
        /// SMTP server port number.
        /// </summary>
        [XmlAttribute]
        [Category("\tSMTP")]
        [LDisplayName("$attrGsSmtpPort")]
        [LDescription("$attrGsSmtpPortDescription")]
        [OnPremiseOnly]
        public int SmtpPort { get; set; }
        private string smtpUser;
        /// <summary>
        /// SMTP user name.
        /// </summary>
        [XmlAttribute]
        [Category("\tSMTP")]
        [LDisplayName("$attrGsSmtpUser")]
        [LDescription("$attrGsSmtpUserDescription")]
        [OnPremiseOnly]
        public string SmtpUser
        {
            get { return this.smtpUser; }
            set { this.smtpUser = (value ?? "").Trim(); }
        }
        /// <summary>
        /// SMTP user password.
        /// </summary>
        [XmlAttribute]
        [Category("\tSMTP")]
        [LDisplayName("$attrGsSmtpPassword")]
        [LDescription("$attrGsSmtpPasswordDescription")]
        [PasswordPropertyText(true)]
        [OnPremiseOnly]
        public string SmtpPassword { get; set; }
        /// <summary>
        /// Whether SMTP connection requires SSL authentication.
        /// </summary>
        [XmlAttribute]
        [Category("\tSMTP")]
        [LDisplayName("$attrGsSmtpSsl")]
        [LDescription("$attrGsSmtpSslDescription")]
        [OnPremiseOnly]
        public bool SmtpSsl { get; set; }
        private string smtpFrom;
        /// <summary>
        /// SMTP sender e-mail.
        /// </summary>
        [XmlAttribute]
        [Category("\tSMTP")]
        [LDisplayName("$attrGsSmtpFrom")]
        [LDescription("$attrGsSmtpFromDescription")]
        [OnPremiseOnly]
        public string SmtpFrom
        {
            get { return this.smtpFrom; }
            set { this.smtpFrom = (value ?? "").Trim(); }
        }
        private string smtpTo;
        /// <summary>
        /// SMTP receiving e-mails. Semi-colon (;) separated.
        /// </summary>
        [XmlAttribute]
        [Category("\tSMTP")]
        [LDisplayName("$attrGsSmtpTo")]
        [LDescription("$attrGsSmtpToDescription")]
        public string SmtpTo
        {
            get { return this.smtpTo; }
            set
            { this.smtpTo = (value ?? "").Trim(); }
        }
        private string smtpCc;
        /// <summary>
        /// SMTP receiving e-mails in carbon-copy. Semi-colon (;) separated.
        /// </summary>
        [XmlAttribute]
        [Category("\tSMTP")]
        [LDisplayName("$attrGsSmtpCc")]
        [LDescription("$attrGsSmtpCcDescription")]
        public string SmtpCc
        {
            get { return this.smtpCc; }
            set { this.smtpCc = (value ?? "").Trim(); }
        }
        /// <summary>
        /// SMTP notification filter.
        /// </summary>
        [XmlIgnore]
        [Category("\tSMTP")]
        [LDisplayName("$attrGsSmtpNotificationFilter")]
        [LDescription("$attrGsSmtpNotificationFilterDescription")]
        [Editor(typeof(FlagEnumUIEditor), typeof(UITypeEditor))]
        [OnPremiseOnly]
        public NotificationType _SmtpNotificationFilter
        {
            get { return (NotificationType)this.SmtpNotificationFilter; }
            set { this.SmtpNotificationFilter = (int)value; }
        }

        [XmlAttribute]
        [Browsable(false)]
        public int SmtpNotificationFilter { get; set; }
        /// <summary>
        /// SMTP duplicate notification interval.
        /// </summary>
        [XmlAttribute]
        [Category("\tSMTP")]
        [LDisplayName("$attrGsSmtpNotificationDuplicateInterval")]
        [LDescription("$attrGsSmtpNotificationDuplicateIntervalDescription")]
        public int SmtpNotificationDuplicateInterval { get; set; }
        #endregion

        #region MessageFilter
        [XmlIgnore]
        [Category("\tSMTP")]
        [LDisplayName("$attrGsMessageFilter")]
        [LDescription("$attrGsMessageFilterDescription")]
        [Editor(typeof(EditableCheckedListUIEditor), typeof(UITypeEditor))]
        [OnPremiseOnly]
        public ObjectList MessageFilter { get; set; }
        #endregion

        #region ActiveSyncItems
        /// <summary>
        /// List of available profiles.
        /// </summary>
        [XmlElement("ActiveSyncItems")]
        [Browsable(false)]
        public SyncFileInfoList ActiveSyncItems { get; set; }
        #endregion

        #region DeployCategories
        /// <summary>
        /// Options for exchange default categories configuration.
        /// </summary>
        [XmlElement("DeployCategories")]
        [Category("Exchange")]
        [LDisplayName("$attrGsStandardCategories")]
        [LDescription("$attrGsStandardCategoriesDescription")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        [OnPremiseOnly]
        public ExchangeCategoryDeployOptions DeployCategories { get; set; }
        #endregion

        [XmlAttribute]
        [Browsable(false)]
        public bool IgnoreExchangeReadFailure { get; set; }

        /// <summary>
        /// Searches folder for files matching the specified pattern.
        /// Pattern symbols: '?' - char match, '*' - any char match.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="pattern">The pattern.</param>
        /// <returns></returns>
        public static string[] FindFilesByPattern(string path, string pattern)
        {
            string[] files = new string[] { };
            // Any error, such as a missing folder or a bad pattern, gives an empty array instead
            // of an exception.
            try { files = Directory.GetFiles(path, pattern); }
            catch { }
            return files;
        }

        public Boolean IsItemActive(String id)
        {
            foreach (SyncFileInfo sfi in ActiveSyncItems)
                if (sfi.Id == id) return true;
            return false;
        }



        /// <summary>
        /// Returns The list of common scenarios profiles from the specified folder.
        /// Use this method to get list of available common scenarios to copy into user profiles.
        /// </summary>
        /// <param name="rootPath">The root path.</param>
        /// <returns></returns>
        public SyncFileInfoList GetCommonScenariosList(string rootPath)
        {
            SyncFileInfoList result = new SyncFileInfoList();

            DirectoryInfo di = new System.IO.DirectoryInfo(this.TemplatesRoot);
            FileInfo[] filist = di.GetFiles();

            foreach (string filename in FindFilesByPattern(rootPath, "*.xml"))
            {
                // The match is on a substring of the full path, so any file whose path contains
                // this name is skipped.
                if (!filename.Contains("ArchiveSettings.xml"))
                {
                    try
                    {
                        CommonSyncSettings profile = CommonSyncSettings.Load(filename);
                        if (profile != null)
                        {
                            String profileId = Path.GetFileNameWithoutExtension(filename);
                            SyncFileInfo sfi = new SyncFileInfo() { Id = profileId, Path = filename, Comment = profile.GetComment() };
                            // A later file with the same id replaces the earlier entry instead of
                            // adding a duplicate.
                            if (result[sfi.Id] != null)
                                result[sfi.Id] = sfi;
                            else
                                result.Add(sfi);
                        }
                    }
                    catch (Exception e)
                    {
                        log.DebugFormat("File {0} is not a common settings file: {1}", filename, e.Message);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns The list of profiles in the DataRoot folder.
        /// </summary>
        /// <returns></returns>
        public SyncFileInfoList GetSyncItems()
        {
            return GetSyncItems(false);
        }

        /// <summary>
        /// Replaces LM with a new manager each call, so any slots taken before are discarded. Every
        /// location points at the same site license file under DataRoot and differs only in allowed
        /// scope and priority.
        /// </summary>
        public void InitLicenseManagerSlots()
        {
            /* add license locations */
            String serviceId = LS.S("$ServiceId");
            LM = new VALRABEX.Common.License.GMLicenseManager(serviceId);

            LicenseLocation lLoc = null;
            // ServiceUser scope is allowed only when a service id is defined.
            if (!String.IsNullOrEmpty(serviceId))
            {
                lLoc = new LicenseLocation()
                {
                    AllowedScope = LicenseFile.Scope.ServiceUser | LicenseFile.Scope.ServiceSite | LicenseFile.Scope.Global | LicenseFile.Scope.Local,
                    LocalPath = ResolveDataPath(LS.S("$siteLicenseFileName")),
                    LocationPriority = LicenseLocation.LLPriority.VeryHigh,
                    LocationType = LicenseLocation.LLType.LocalPath
                };
                LM.AddLocation(lLoc);
            }
            else
            {
                lLoc = new LicenseLocation()
                {
                    AllowedScope = LicenseFile.Scope.ServiceSite | LicenseFile.Scope.Global | LicenseFile.Scope.Local,
                    LocalPath = ResolveDataPath(LS.S("$siteLicenseFileName")),
                    LocationPriority = LicenseLocation.LLPriority.VeryHigh,
                    LocationType = LicenseLocation.LLType.LocalPath
                };
                LM.AddLocation(lLoc);
            }

            lLoc = new LicenseLocation()
            {
                AllowedScope = (LicenseFile.Scope)3,
                LocalPath = ResolveDataPath(LS.S("$siteLicenseFileName")),
                LocationPriority = LicenseLocation.LLPriority.High,
                LocationType = LicenseLocation.LLType.LocalPath
            };
            LM.AddLocation(lLoc);

            lLoc = new LicenseLocation()
            {
                AllowedScope = 0,
                LocalPath = ResolveDataPath(LS.S("$siteLicenseFileName")),
                LocationPriority = LicenseLocation.LLPriority.High,
                LocationType = LicenseLocation.LLType.LocalPath
            };
            LM.AddLocation(lLoc);

            lLoc = new LicenseLocation()
            {
                AllowedScope = (LicenseFile.Scope)2,
                LocalPath = ResolveDataPath(LS.S("$siteLicenseFileName")),
                LocationPriority = LicenseLocation.LLPriority.High,
                LocationType = LicenseLocation.LLType.LocalPath
            };
            LM.AddLocation(lLoc);
        }

        public SyncFileInfoList GetSyncItems(bool validateLicenses)
        {
            SyncFileInfoList result = new SyncFileInfoList();
            // Starts valid and is cleared only by license failures. When validateLicenses is false
            // it stays true.
            result.LicenseGloballyValid = true;
            bool preloaded = false;
            if (validateLicenses)
            {
                InitLicenseManagerSlots();
                preloaded = LM.LoadLicenses(false);
            }

            DirectoryInfo di = new System.IO.DirectoryInfo(this.DataRoot);
            if (!di.Exists)
                System.IO.Directory.CreateDirectory(this.DataRoot);
            // di was created before the directory existed. Creating the directory here still lets
            // GetDirectories find it, because DirectoryInfo checks the disk on that call.
            DirectoryInfo[] folders = di.GetDirectories();

            foreach (DirectoryInfo fi in folders)
            {
                try
                {
                    string filename = Path.Combine(fi.FullName, LS.S("$syncConfigFileName"));
                    log.Debug("Loading profile info: " + fi.Name);
                    ExchangeSugarSyncSettings profile = ExchangeSugarSyncSettings.Load(filename, false, this);
                    if (profile != null)
                    {
                        String profileId = fi.Name;
                        SyncFileInfo sfi = new SyncFileInfo() { Id = profileId, Path = filename, Comment = profile.Description };
                        result.Add(sfi);

                        if (validateLicenses)
                        {
                            bool needReloadLics = false;
                            // If the global license load found nothing, this profile's own license
                            // locations are added to fresh slots and loaded. needReloadLics then
                            // resets preloaded so the next profile starts over rather than using
                            // this profile's licenses.
                            if (!preloaded)
                            {
                                InitLicenseManagerSlots();
                                profile.InitLicenseLocations();
                                preloaded = LM.LoadLicenses(false);
                                needReloadLics = true;
                            }

                            sfi.AppendLicenseLoadSummary(Environment.NewLine + "Loaded licenses for profile: " + profileId);
                            sfi.AppendLicenseLoadSummary(LM.LastLoadMessages);

                            String crmServerIdentity = CrmBackendFactory.Factory.GetCrmServerIdentity(profile);
                            String exchangeServerType = profile.ExchangeConnectionSettings.Url;
                            bool isValid = true;
                            int numUsers = 0;
                            foreach (UserSyncSettings iter in profile.UserSyncSettings)
                            {
                                String crmUserId = iter.SugarUserId;
                                String exchangeUserIdentity = iter.ExchangeUserId;

                                // Each user takes a slot, so slots used by earlier profiles in
                                // this loop count against later ones. Profile order can therefore
                                // decide which profile runs short.
                                if (!LM.TakeLicenseSlot(crmServerIdentity, exchangeServerType, crmUserId, exchangeUserIdentity))
                                {
                                    isValid = false;
                                    sfi.AppendLicenseLoadSummary("License not found for: " + crmUserId + "/" + exchangeUserIdentity);
                                }
                                else
                                    numUsers++;
                            }

                            if (isValid)
                            {
                                sfi.AppendLicenseLoadSummary("License valid for all " + numUsers + " users");
                            }
                            else
                            {
                                // Failures are recorded globally here only when licenses were
                                // already preloaded. A profile that needed its own license
                                // locations affects only its own entry, unless it is also an
                                // active item (see the check below).
                                if (!needReloadLics)
                                    result.LicenseGloballyValid = false;
                                sfi.AppendLicenseLoadSummary("----------------------------------------");
                                sfi.AppendLicenseLoadSummary("ERROR: not all users have valid license.");
                            }
                            sfi.LicenseValid = isValid;
                            sfi.LicensedUsers = numUsers;
                            if (needReloadLics)
                                preloaded = false;
                        }
                        // Only the active entry's path and comment are refreshed. Its license
                        // flags stay on the new result entry, which is why validity is checked
                        // through sfi.
                        SyncFileInfo sfi2 = this.ActiveSyncItems[profileId];
                        if (sfi2 != null)
                        {
                            sfi2.Path = sfi.Path;
                            sfi2.Comment = sfi.Comment;
                            if (validateLicenses)
                            {
                                // An active profile that lacks licenses marks the whole result
                                // invalid, even when it was judged against its own license
                                // locations.
                                if (!sfi.LicenseValid)
                                    result.LicenseGloballyValid = false;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    log.DebugFormat("Directory {0} does not contain SyncData: {1}", fi.FullName, e.Message);
                }
            }

            return result;
        }
        public String ResolveDataPath(String path)
        {
            // Rooted paths pass through unchanged. Relative ones are joined to DataRoot, so "abc"
            // becomes DataRoot\abc.
            if (Path.IsPathRooted(path))
                return path;
            return Path.Combine(this.DataRoot, path);
        }

        public String ResolveSyncDataPath(String path)
        {
            path = ResolveDataPath(path);
            // A missing path ending in ".xml" is taken as a file path; any other missing path is
            // treated as a profile folder, and the config file name is appended.
            if (!File.Exists(path))
            {
                if (path.EndsWith(".xml"))
                    return path;
                return Path.Combine(path, LS.S("$syncConfigFileName"));
            }
            else
                if ((File.GetAttributes(path) & FileAttributes.Directory) == FileAttributes.Directory)
                    path = Path.Combine(path, LS.S("$syncConfigFileName"));
            return path;
        }

        public Stream OpenDataResourceStream(String path)
        {
            String fullpath = ResolveDataPath(path);
            // Returns null instead of throwing when the file is missing; callers must check for
            // null and dispose the stream.
            if (File.Exists(fullpath))
            {
                log.Debug("Reading data: " + fullpath);
                return File.OpenRead(fullpath);
            }
            else
            {
                log.Debug("Cannot open data stream: " + fullpath + "\nFile not found.");
                return null;
            }
        }

        public String ResolveTemplatesPath(String path)
        {
            if (Path.IsPathRooted(path))
                return path;
            return Path.Combine(this.TemplatesRoot, path);
        }

        public Stream OpenTemplatesResourceStream(String path)
        {
            String fullpath = ResolveTemplatesPath(path);
            if (File.Exists(fullpath))
            {
                log.Debug("Reading template: " + fullpath);
                return File.OpenRead(fullpath);
            }
            else
            {
                log.Debug("Cannot open template stream: " + fullpath + "\nFile not found.");
                return null;
            }
        }

        #region SharedInstance

        static GlobalOptions sharedInstance = null;

        public static GlobalOptions SharedInstance
        {
            get
            {
                // Load never returns null; a failed read still yields a default instance, so this
                // branch runs once per reset.
                if (sharedInstance == null)
                {
                    // Lazy and not locked, so concurrent first access may load twice; the last
                    // assignment wins.
                    sharedInstance = GlobalOptions.Load(VALRABEX.Common.Locale.Loc.SharedInstance);
                }
                return sharedInstance;
            }
            set
            {
                sharedInstance = value;
            }
        }
        #endregion

        /// <summary>
        /// Check if teh argument is known but not handled.
        /// </summary>
        /// <param name="argname"></param>
        /// <returns></returns>
        public static bool IsKnownCmdOption(string argname)
        {
            string argn = argname.ToLower();
            if (argn == "/serviceid" || argn == "-serviceid" || argn == "--serviceid")
                return true;
            return false;
        }

        /// <summary>
        /// Reloads application configuration with respect to the command line parameters.
        /// </summary>
        /// <param name="args"></param>
        public static bool Reload(String[] args)
        {
            GlobalOptions res = Reload(args, Common.Locale.Loc.SharedInstance);
            if (res == null)
                return false;
            sharedInstance = res;
            return true;
        }

        public static GlobalOptions ReloadWeb(String[] args)
        {
            return Reload(args, new LocState());
        }

        /// <summary>
        /// Parses name:value arguments. For serviceid, a second colon splits off the port. For
        /// example, "/serviceid:abc:9000" gives the service "abc" on port "9000", and
        /// "/serviceid:abc" keeps the default port 8283.
        /// </summary>
        private static GlobalOptions Reload(String[] args, LocState LS)
        {
            string serviceId = "";
            string portNumber = "8283"; /* default port number */

            foreach (string a in args)
            {
                string argn = a;
                string argv = "";
                int i = a.IndexOf(":");
                // i > 0, so an argument that starts with a colon is treated as a whole name with
                // no value.
                if (i > 0)
                {
                    argn = a.Substring(0, i);
                    argv = a.Substring(i + 1);
                }

                string argNameL = argn.ToLower();
                if (argNameL == "/serviceid" || argNameL == "-serviceid" || argNameL == "--serviceid")
                {
                    int j = argv.IndexOf(":");
                    if (j >= 0)
                    {
                        serviceId = argv.Substring(0, j);
                        portNumber = argv.Substring(j + 1);
                    }
                    else
                        serviceId = argv;
                }
            }

            try
            {
                // The values must be defined before ReInit and Load, because the settings paths
                // and license names are looked up through LS.
                LS.DefineValue("ServiceId", serviceId);
                LS.DefineValue("EndpointPort", portNumber);
                LS.ReInit(Enum.GetNames(typeof(VALRABEX.Common.TreeNodeIcons)));
                GlobalOptions go = GlobalOptions.Load(LS);
                go.InitLicenseManagerSlots();
                return go;
            }
            catch (Exception e)
            {
                log.Debug(e.Message);
                return null;
            }
        }

        /// <summary>
        /// Reloads application configuration from default locations.
        /// </summary>
        public static bool Reload()
        {
            try
            {
                sharedInstance = GlobalOptions.Load(Common.Locale.Loc.SharedInstance);
            }
            catch (Exception e)
            {
                log.Debug(e.Message);
                return false;
            }
            return true;
        }

        #region GetAppGlobalSettingsFolder
        public string GetAppGlobalSettingsFolder()
        {
            return GetAppGlobalSettingsFolder(LS);
        }
        public static string GetAppGlobalSettingsFolder(LocState LS)
        {
            string folder = System.Environment.ExpandEnvironmentVariables(LS.S("$globalSettingsFolder"));
            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);
            return folder;
        }
        #endregion
        #region GetAppGlobalSettingsPath
        public string GetAppGlobalSettingsPath()
        {
            return GetAppGlobalSettingsPath(LS);
        }
        public static string GetAppGlobalSettingsPath(LocState LS)
        {
            string folder = System.Environment.ExpandEnvironmentVariables(LS.S("$globalSettingsFolder"));
            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);
            return Path.Combine(folder, LS.S("$globalOptionsFile"));
        }
        #endregion

        #region DirectoryCopy
        /// <summary>
        /// Copies the contents of one directory to another
        /// </summary>
        /// <param name="sourceDirName">Source directory</param>
        /// <param name="destDirName">Destination directory</param>
        /// <param name="copySubDirs">Copy all subdirectories also</param>
        private static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            log.Debug("Copy directory: " + sourceDirName + " to: " + destDirName);
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);
            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + sourceDirName);
            }
            DirectoryInfo[] dirs = dir.GetDirectories();

            // If the destination directory doesn't exist, create it.
            if (!Directory.Exists(destDirName))
                Directory.CreateDirectory(destDirName);

            // Get the files in the directory and copy them to the new location.
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                string tempPath = Path.Combine(destDirName, file.Name);
                // overwrite is false, so an existing file at the destination makes the copy throw.
                file.CopyTo(tempPath, false);
                log.DebugFormat("{0} -> {1}", file.FullName, tempPath);
            }

            // If copying subdirs, copy them and their contents to new location.
            if (copySubDirs == true)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string tempPath = Path.Combine(destDirName, subdir.Name);
                    DirectoryCopy(subdir.FullName, tempPath, copySubDirs);
                }
            }
        }
        #endregion
        #region LoadMessageFilter
        private static ObjectList LoadMessageFilter(LocState LS)
        {
            ObjectList result = new ObjectList();
            string folder = GetAppGlobalSettingsFolder(LS);
            folder = Path.Combine(folder, LS.S("$globalMessageFilterFile"));
            if (File.Exists(folder))
            {
                try
                {
                    // Each line is a status character followed by the text. Only a leading '+'
                    // enables the filter; any other first character disables it. Lines are split
                    // on Environment.NewLine only, so a file with bare LF line endings is read as
                    // a single line.
                    string[] lines = File.ReadAllText(folder, Encoding.UTF8).Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
                    foreach (string line in lines)
                    {
                        // Empty lines are skipped. A one-character line gives a filter with empty
                        // text.
                        if (!string.IsNullOrEmpty(line))
                        {
                            char firstChar = line[0];
                            string text = line.Substring(1);
                            result.Add(new TextFilter()
                            {
                                Enabled = firstChar == '+',
                                Text = text
                            });
                        }
                    }
                    result.Sort(new TextFilterComparer());
                    return result;
                }
                catch (Exception e)
                {
                    log.Debug("error reading '" + folder + "': " + e.Message);
                }
            }
            return result;
        }
        #endregion
        #region SaveMessageFilter
        public void SaveMessageFilter()
        {
            string folder = this.GetAppGlobalSettingsFolder();
            folder = Path.Combine(folder, LS.S("$globalMessageFilterFile"));
            try
            {
                this.MessageFilter.Sort(new TextFilterComparer());
                string data = "";
                foreach (TextFilter tf in this.MessageFilter)
                    data += (tf.Enabled ? "+" : "-") + tf.Text + Environment.NewLine;
                File.WriteAllText(folder, data, Encoding.UTF8);
            }
            catch (Exception e)
            {
                log.Debug("error writing '" + folder + "':" + e.Message);
            }
        }
        #endregion
        #region Load
        private static GlobalOptions Load(LocState LS)
        {
            string sAppConfigPath = GetAppGlobalSettingsPath(LS);
            GlobalOptions go = null;

            try
            {
                if (File.Exists(sAppConfigPath))
                {
                    /*
                     * https://msdn.microsoft.com/en-us/library/system.io.file.open.aspx
                     * The access that is requested by the FileStream must not conflict 
                     * with the access that is specified by the file and file system 
                     * security permissions. For example, if you request Read access 
                     * while specifying Windows file and folder security to deny 
                     * Read access, an exception is thrown.
                     */
                    Stream strm = File.Open(sAppConfigPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

                    XmlSerializer xs = new XmlSerializer(typeof(GlobalOptions));
                    go = (GlobalOptions)xs.Deserialize(strm);
                    strm.Close();

                    if (go != null)
                    {
                        // remove non-existant items from active items list.
                        SyncFileInfoList invalidItems = new SyncFileInfoList();
                        foreach (SyncFileInfo sfi in go.ActiveSyncItems)
                        {
                            // Active entries whose profile folder under DataRoot is gone are
                            // dropped. They are collected first because the list cannot change
                            // while it is being enumerated.
                            if (!Directory.Exists(go.ResolveDataPath(sfi.Id)))
                                invalidItems.Add(sfi);
                        }
                        foreach (SyncFileInfo sfi in invalidItems)
                            go.ActiveSyncItems.Remove(sfi);

                        // set timestamp
                        System.IO.FileInfo finfo = new FileInfo(GlobalOptions.GetAppGlobalSettingsPath(LS));
                        // Records the file time just read so IsModified stays false until another
                        // process rewrites the file. This branch runs only for a deserialized
                        // file; the created-file branch gets its timestamp from Save.
                        go.LastWriteTime = finfo.LastWriteTime;
                    }
                }
                else
                {
                    // config file does not exist
                    go = CreateDefault(LS);
                    go.LS = LS;
                    if (!Directory.Exists(go.DataRoot))
                    {
                        Directory.CreateDirectory(go.DataRoot);
                        log.Debug("Creating DataRoot: " + go.DataRoot);
                    }
                    if (!Directory.Exists(go.TemplatesRoot))
                    {
                        Directory.CreateDirectory(go.TemplatesRoot);
                        log.Debug("Creating TemplatesRoot: " + go.TemplatesRoot);
                    }
                    // Save writes the defaults to the file and records its timestamp, so a first
                    // run leaves the file on disk.
                    go.Save();
                }
            }
            catch (Exception e)
            {
                log.Error("Could not load 'GlobalOptions' from: " + sAppConfigPath, e);
                // Falls back to defaults with the default DataRoot and TemplatesRoot. This covers a corrupt
                // file and a failed first-run save alike. An existing file is copied aside first, so a later
                // save does not lose its contents.
                if (File.Exists(sAppConfigPath))
                {
                    try { File.Copy(sAppConfigPath, sAppConfigPath + ".bak", true); }
                    catch (Exception ce) { log.Error("Could not copy '" + sAppConfigPath + "'", ce); }
                }
                go = CreateDefault(LS);
            }
            // MessageFilter is [XmlIgnore], so it is always read from its own text file here,
            // including on the fallback path after a failed load. Setting LS after the try covers
            // the deserialized and fallback instances, whose constructor left the shared LocState
            // in place.
            go.MessageFilter = LoadMessageFilter(LS);
            go.LS = LS;
            return go;
        }

        private static GlobalOptions CreateDefault(LocState LS)
        {
            return new GlobalOptions()
            {
                DataRoot = Environment.ExpandEnvironmentVariables(LS.S("$globalDataFolder")),
                TemplatesRoot = Environment.ExpandEnvironmentVariables(LS.S("$globalTemplatesFolder")),
                EndpointUrl = LS.S("$globalEndpointUrl"),
            };
        }
        #endregion

        #region Save
        /*
         https://msdn.microsoft.com/uk-ua/library/system.io.file.open.aspx
         * System.IO.IOException 	
         *     An existing file was opened with FileMode.CreateNew, but the file already exists.
         *     -or- FileAccess is Read, but the mode is not FileMode.Open. -or- FileMode is Append, and the mode is not FileAccess.Write.-or- An I/O error, such as specifying FileMode.CreateNew... 
         * System.ArgumentException 	
         *     Path is a zero-length string, contains only white space, or contains one or more invalid characters as defined by InvalidPathChars. -or- The system is running Windows 98 or Windows 98 Second Edition and share is set to FileShare.Delete. -or- access is set to... 
         * System.ArgumentNullException 	
         *     path is null. 
         * System.ArgumentOutOfRangeException 	
         *     mode contains an invalid value. 
         * System.IO.FileNotFoundException 	
         *     The file cannot be found, such as FileMode.Truncate or FileMode.Open, and it does not exist. Or mode is FileMode.CreateNew, FileMode.Create... 
         * System.IO.DirectoryNotFoundException 	
         *     The specified path is invalid, such as it is on an unmapped drive. 
         * System.UnauthorizedAccessException 	
         *     share specifies FileShare.Write or FileShare.ReadWrite and the file or directory is set for read-only access. -or- The system is running Windows 98 or Windows 98... 
         * System.IO.PathTooLongException 	
         *     The specified path, file name, or both exceed the system-defined maximum length. For example, for enumeration operations, if the path parameter is longer than 260... 
         * System.NotSupportedException 	
         *     Path refers to a non-file device, such as "con:", "com1:", "lpt1:", 
         */
        public void Save()
        {
            string sAppConfigPath = this.GetAppGlobalSettingsPath();
            try
            {
                XmlSerializer s = new XmlSerializer(typeof(GlobalOptions));
                // FileMode.Create truncates an existing file. If serialization throws partway, the
                // file may be left partial and the exception is only logged.
                Stream stream = File.Open(sAppConfigPath, FileMode.Create);
                s.Serialize(stream, this);
                stream.Close();

                // The filter list is [XmlIgnore], so it must be written separately. It is sorted
                // in place there before writing.
                this.SaveMessageFilter();
                log.Debug("Global options saved to: " + sAppConfigPath);

                // remember last write time in the class instance
                System.IO.FileInfo finfo = new FileInfo(GetAppGlobalSettingsPath());
                // Read after the stream is closed and the filter file is written, so the stored
                // time matches the settings file as it was last flushed.
                this.LastWriteTime = finfo.LastWriteTime;
            }
            catch (Exception e)
            {
                log.Debug("Could not save 'GlobalOptions'", e);
            }
        }
        #endregion


        #region MakeIsoDateTime
        /// <summary>
        /// Formats specified DateTime value into string 
        /// using ISO 8601 formatting considering specific
        /// log file timestamp format.
        /// </summary>
        /// <param name="dt">DateTime value.</param>
        /// <returns></returns>
        public static String MakeIsoDateTime(DateTime dt)
        {
            // For example, 2000-01-02 03:04:05.006 formats as "2000-01-02 03:04:05,006", with a
            // comma before the milliseconds.
            return dt.ToString(dateISO8601Format);
        }
        #endregion

        #region Verbosity

        /// <summary>
        /// If true, VerboseLevel contains VerboseFlags.EventNotify bit.
        /// </summary>
        public static bool VerboseEvents
        {
            get
            {
                // These static flags read SharedInstance, so the first use may load the settings
                // from disk.
                return (SharedInstance.VerboseLevel & ((int)VerboseFlags.EventNotify)) == ((int)VerboseFlags.EventNotify); 
            }
        }

        /// <summary>
        /// If true, VerboseLevel does not contains VerboseFlags.NoSynchronizerFieldValues bit.
        /// </summary>
        public static bool VerboseFieldValues
        {
            // Inverted: the flag is true when the No* bit is clear.
            get { return ((SharedInstance.VerboseLevel & (int)VerboseFlags.NoSynchronizerFieldValues) == 0); }
        }

        /// <summary>
        /// If true, VerboseLevel does not contain VerboseFlags.NoRules bit.
        /// </summary>
        public static bool VerboseRules
        {
            get { return ((SharedInstance.VerboseLevel & (int)VerboseFlags.NoRules) == 0); }
        }

        /// <summary>
        /// If true, VerboseLevel contains VerboseFlags.SynchronizerMessages bit.
        /// </summary>
        public static bool VerboseSynchronizer
        {
            get { return ((SharedInstance.VerboseLevel & (int)VerboseFlags.SynchronizerMessages) == (int)VerboseFlags.SynchronizerMessages); }
        }


        /// <summary>
        /// If true, VerboseLevel contains VerboseFlags.DebugInfo bit.
        /// </summary>
        public static bool VerboseDebug
        {
            get { return ((SharedInstance.VerboseLevel & (int)VerboseFlags.DebugInfo) == (int)VerboseFlags.DebugInfo); }
        }

        /// <summary>
        /// If true, VerboseLevel contains VerboseFlags.EWS bit.
        /// </summary>
        public static bool VerboseEWS
        {
            get { return ((SharedInstance.VerboseLevel & (int)VerboseFlags.EWS) == (int)VerboseFlags.EWS); }
        }


        /// <summary>
        /// If true, VerboseLevel contains VerboseFlags.DebugInfo bit.
        /// </summary>
        public static bool VerboseSugarInfo
        {
            get { return ((SharedInstance.VerboseLevel & (int)VerboseFlags.DebugInfo) == (int)VerboseFlags.DebugInfo); }
        }

        public static bool VerboseWindowsEventLog
        {
            get { return ((SharedInstance.VerboseLevel & (int)VerboseFlags.WindowsApplicationLog) == (int)VerboseFlags.WindowsApplicationLog); }
        }

        /// <summary>
        /// If true, VerboseLevel contains VerboseFlags.CRM bit.
        /// </summary>
        public static bool VerboseCRM
        {
            get { return ((SharedInstance.VerboseLevel & (int)VerboseFlags.CRM) == (int)VerboseFlags.CRM); }
        }
        #endregion

    }

    [XmlRoot("Item")]
    public class SyncFileInfo
    {
        [XmlAttribute]
        public string Id { get; set; }
        [XmlIgnore]
        public string Comment { get; set; }
        [XmlIgnore]
        public string Path { get; set; }

        private string licenseLoadSummary = "";
        public string GetLicenseLoadSummary()
        {
            return licenseLoadSummary;
        }
        public void AppendLicenseLoadSummary(string info)
        {
            // Every entry ends with a newline, so the summary is never empty after an append.
            licenseLoadSummary += info + Environment.NewLine;
        }

        [XmlIgnore]
        public bool LicenseValid { get; set; }

        [XmlIgnore]
        public int TotalUsers { get; set; }

        [XmlIgnore]
        public int LicensedUsers { get; set; }
    }
}
