/*
 * Abstract base for a CRM backend that runs beside an Exchange mailbox, with one shared instance
 * built by reflection from a type name looked up through Loc.S. While that instance is created, a
 * temporary assembly-resolve hook loads the backend DLL from the folder of the executing assembly.
 * Derived classes supply the CRM side: connection settings, CRM adapters, license identity and
 * dump hooks. The base class supplies the Exchange side: it builds and tests connectors, creates
 * or reuses adapters, dumps fields and deletes items. ProcessorInit resets static rule and
 * repository state, so it has to run before conversion rules are used.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using VALRABEX.Common.Sync;
using VALRABEX.Common.Model;
using System.Reflection;
using System.ServiceProcess;
using VALRABEX.Sync.Settings;
using System.IO;
using VALRABEX.Sync.Processor;
using Microsoft.Win32;
using VALRABEX.Common;
using VALRABEX.Common.Locale;
using System.Xml;
using log4net;

namespace VALRABEX.Sync
{
    /// <summary>
    /// Both the Exchange adapter and the CRM adapter for a sync run come from this one object, and
    /// the abstract members are the hooks a backend must fill.
    /// </summary>
    public abstract class CrmBackendFactory
    {
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Key of the mail repository; the base class always answers Exchange.
        /// </summary>
        public virtual string MailRepositoryId { get { return "Exchange"; } }
        public abstract string Id { get; }
        public abstract Type CrmConnectionSettingsType { get; }
        /// <summary>
        /// Passed into ConversionInfo.Init by ProcessorInit, so it has to be set up, through
        /// InitializeToolContext, before that call.
        /// </summary>
        public ToolContext ToolContext { get; set; }


        /// <summary>
        /// Cached instance behind Factory; it stays null until the first read.
        /// </summary>
        private static CrmBackendFactory factory = null;
        /// <summary>
        /// The first read calls CreateFactory and keeps the result, so every later read returns the
        /// same object.
        /// </summary>
        public static CrmBackendFactory Factory
        {
            get
            {
                if (factory == null)
                {
                    factory = CreateFactory();
                }
                return factory;
            }
        }

        /// <summary>
        /// Builds the backend in four steps: look up the type name, hook assembly resolution,
        /// create the instance, and unhook again.
        /// </summary>
        public static CrmBackendFactory CreateFactory()
        {
            string asmName = Loc.S("$crmBackendFactory");
            // The resolve hook is attached only around CreateInstance, so only assembly loads set
            // off by creating the backend type fall through to the handler.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
            // If the type name does not resolve, Type.GetType returns null and Activator throws;
            // if the type is not a CrmBackendFactory, rv is null and the next call throws a
            // NullReferenceException.
            CrmBackendFactory rv = Activator.CreateInstance(Type.GetType(asmName)) as CrmBackendFactory;
            // A new delegate for the same static method compares equal to the one added, so this
            // removes the earlier subscription.
            AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(CurrentDomain_AssemblyResolve);
            // The tool context is set up before the instance is handed out, because ProcessorInit
            // depends on it.
            rv.InitializeToolContext();
            return rv;
        }
        /// <summary>
        /// Answers only when the requested name ends, compared case-insensitively, with the DLL
        /// name from Loc.S; it returns null for every other name, so the runtime's normal failure
        /// goes on.
        /// </summary>
        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            string expectedName = Loc.S("$crmBackendDll");
            if (args.Name.ToLower().EndsWith(expectedName.ToLower()))
            {
                // CodeBase is a URI; adding the fragment back before unescaping keeps a '#' in a
                // folder name, which UriBuilder would otherwise split off.
                UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                // The DLL is expected next to the executing assembly, not in the current working
                // directory.
                string path = Path.Combine(Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path + uri.Fragment)), expectedName);
                log.Debug("Loading backend assembly: " + path);
                return Assembly.LoadFrom(path);
            }
            return null;
        }
        public abstract bool InitializeToolContext();


        /// <summary>
        /// Builds the rule search paths: the shared template syncdefs folder always, plus the
        /// profile's own syncdefs folder when a processor with settings is given; the shared folder
        /// is also passed as the base path.
        /// </summary>
        public virtual ConversionInfo ProcessorInit(SyncProcessor p)
        {
            string baseResourcePath = GlobalOptions.SharedInstance.ResolveTemplatesPath("syncdefs");
            List<string> additionalPaths = new List<string>();
            additionalPaths.Add(baseResourcePath);
            if (p != null && p.SyncSettings != null)
            {
                additionalPaths.Add(p.SyncSettings.ResolveDataItemPath("syncdefs"));
            }

            // Copies the verbose switches into static fields, so they affect every later rule
            // evaluation, field dump and Sugar log, not only this processor.
            ConversionRules.VerboseRules = GlobalOptions.VerboseRules;
            DataItem.VerboseFieldValues = GlobalOptions.VerboseFieldValues;
            Verbose.VerboseSugarInfo = GlobalOptions.VerboseSugarInfo;



            // Both collections are cleared first, so repeated calls start from the same namespace
            // and alias set instead of piling entries on top.
            ExpressionEngine.RuleNamespaces.Clear();
            ExpressionEngine.RuleNamespaceAliases.Clear();
            ExpressionEngine.RuleNamespaces.Add("VALRABEX.Sync");
            ExpressionEngine.RuleNamespaceAliases.Add("ExchangeAdapter.ExchangeAdapter", "VALRABEX.Sync.ExchangeAdapter");
            ExpressionEngine.RuleNamespaceAliases.Add("ExchangeAdapter.Loc", "VALRABEX.Common.Locale.Loc");

            // Loads the named base conversion file plus any files that match the wildcard pattern
            // within the search paths.
            ConversionInfo conversionRules = ConversionInfo.Init(ToolContext, baseResourcePath, "ExchangeConversionInfo.xml", additionalPaths.ToArray(), "ExchangeConversionInfo.*.xml");
            // knownRepositories is static and keyed by name, so each call replaces the earlier
            // entries; if Id were also Exchange, the next line would overwrite this one.
            RepositoryInfo.knownRepositories["Exchange"] = RepositoryInfo.Init(baseResourcePath, additionalPaths.ToArray(), "Exchange");
            RepositoryInfo.knownRepositories[Id] = RepositoryInfo.Init(baseResourcePath, additionalPaths.ToArray(), Id);

            return conversionRules;
        }

        /// <summary>
        /// The cast throws InvalidCastException when the adapter's options are not
        /// ToolContextOptions.
        /// </summary>
        public virtual void SetAdapterOption(SynchAdapter adapter, string id, string value)
        {
            ((ToolContextOptions)adapter.AdapterOptions).AddAndExpand(id, value);
        }

        public abstract bool ProcessorInitCrmAdapter(SyncProcessor p, SyncItemSetting item, ExchangeSyncTemplate template);
        public abstract SynchAdapter CreateCrmAdapter(object crmConnectionSettings, string userId, bool forceFull);
        public abstract object CreateDefaultConnectionSettings();

        /// <summary>
        /// In demo mode the license manager is never asked. Otherwise the license is keyed by four
        /// values: CRM server identity, CRM user, Exchange URL and Exchange user.
        /// </summary>
        public virtual bool CheckLRights(UserSyncSettings user)
        {
            if (SynchAdapter.DemoMode)
            {
                return true;
            }

            if (VALRABEX.Common.License.GMLicenseManager.SharedInstance.IsFeatureMissing(VALRABEX.Common.License.ProductFeature.Sync,
                GetCrmServerIdentity(user.ExchangeSugarSyncSettings),
                user.SugarUserId,
                user.ExchangeSugarSyncSettings.ExchangeConnectionSettings.Url,
                user.ExchangeUserId))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Uses the same four-part key as CheckLRights, so both answer for the same license entry.
        /// </summary>
        public virtual int GetLRightsDays(UserSyncSettings s)
        {
            return VALRABEX.Common.License.GMLicenseManager.SharedInstance.GetDaysToExpire(GetCrmServerIdentity(s.ExchangeSugarSyncSettings), s.SugarUserId, s.ExchangeSugarSyncSettings.ExchangeConnectionSettings.Url, s.ExchangeUserId);            
        }

        public abstract bool InitConnector(IWin32Window parent, object connectionSettings, bool silent);
        public abstract bool TestConnection(object connectionSettings, out string errorMessage);
        public abstract bool TestUserConnection(UserSyncSettings uss, out string errorMessage);

        /// <summary>
        /// The user pairs the CRM lists for the profile; a CRM that keeps none gives no users.
        /// </summary>
        public virtual List<UserSyncSettings> LoadUsersFromCRM(ExchangeSugarSyncSettings esss, out string errorMessage)
        {
            // Sets the out value to null, so callers see no error alongside the empty list.
            errorMessage = null;
            return new List<UserSyncSettings>();
        }
        public virtual bool TestExchangeUserConnection(UserSyncSettings uss, out string errorMessage)
        {
            return ExchangeConnector.TestUserConnection(uss, out errorMessage);
        }

        public abstract string GetCrmServerIdentity(ExchangeSugarSyncSettings esss);

        public abstract void OnItemDump(string ioFileName, DataItem item, Dictionary<string, string> _item);
        public abstract object OnFieldDump(ModuleField mf, object obj);
        public abstract void OnItemImport(string ioFileName, DataItem item);

        /// <summary>
        /// Backends that cache connections override this; the base class has no cache to clear.
        /// </summary>
        public virtual void ResetConnectionCache() { }




        /// <summary>
        /// Null means the backend offers no fixed value list for the option.
        /// </summary>
        public virtual List<string> GetOptionValues(SyncItemSetting sis, string optionName)
        {
            return null;
        }
        public virtual void OnGlobalOptionsCreated(GlobalOptions newInstance)
        {

        }
        /// <summary>
        /// Joins the Exchange categories with bare commas, for example Red and Blue become
        /// Red,Blue; with no categories it writes an empty string.
        /// </summary>
        public virtual void OnExchangeItemDump(string ioFileName, DataItem item, Dictionary<string, string> _item)
        {
            string cats = "";
            // item["_Item"] must hold an EWS Item; any other value leaves exchItem null and the
            // loop throws.
            Microsoft.Exchange.WebServices.Data.Item exchItem = item["_Item"] as Microsoft.Exchange.WebServices.Data.Item;
            string sep = "";
            foreach (string c in exchItem.Categories)
            {
                cats += sep + c;
                sep = ",";
            }
            // Dictionary.Add throws if the Categories key is already present in the row.
            _item.Add("Categories", cats);
        }
        /// <summary>
        /// Turns an EWS value into dump text. The default is obj + "", which gives an empty string
        /// for null; the special types are bodies, address lists, a single address, attachments and
        /// attendees.
        /// </summary>
        public virtual string OnExchangeFieldDump(string ioFileName, object obj)
        {
            string rv = obj + "";
            if (obj is Microsoft.Exchange.WebServices.Data.MessageBody)
            {
                rv = Util.ConvertHTMLToText(obj + "");
            }
            else if (obj is Microsoft.Exchange.WebServices.Data.EmailAddressCollection)
            {
                rv = ExchangeAdapter.ResolveSMTPAddresses(obj as Microsoft.Exchange.WebServices.Data.EmailAddressCollection);
            }
            else if (obj is Microsoft.Exchange.WebServices.Data.EmailAddress)
            {
                // A single address is dumped by display name only, not by SMTP address.
                rv = (obj as Microsoft.Exchange.WebServices.Data.EmailAddress).Name;
            }
            else if (obj is Microsoft.Exchange.WebServices.Data.AttachmentCollection)
            {
                rv = "";
                // Only file attachments are written out; item attachments are skipped.
                foreach (Microsoft.Exchange.WebServices.Data.Attachment anyAtt in obj as Microsoft.Exchange.WebServices.Data.AttachmentCollection)
                {
                    Microsoft.Exchange.WebServices.Data.FileAttachment att = anyAtt as Microsoft.Exchange.WebServices.Data.FileAttachment;
                    if (att == null)
                    {
                        continue;
                    }
                    // Loads the attachment from the server so that Content is filled in before it
                    // is written.
                    att.Load();
                    string dumpDir = Path.GetDirectoryName(ioFileName);
                    // Base folder is the dump file's folder, or the current folder when ioFileName
                    // has none, as a full path with exactly one trailing separator. For example,
                    // out\items.csv gives C:\work\out\ when the current folder is C:\work.
                    string baseDir = Path.GetFullPath(string.IsNullOrEmpty(dumpDir) ? "." : dumpDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                    // GetFileName drops any folder parts in the attachment name, so only the bare
                    // name is joined to the base folder.
                    string attPath = Path.GetFullPath(Path.Combine(baseDir, Path.GetFileName(att.Name)));
                    // Skips the attachment when the resolved path is outside the base folder, or
                    // equals it because the name was empty; the trailing separator stops a sibling
                    // such as out2 from matching out.
                    if (!attPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase) || attPath.Length == baseDir.Length)
                    {
                        continue;
                    }
                    // FileMode.Create overwrites an existing file, so two attachments with the
                    // same name leave only the last one on disk, while both names are listed.
                    FileStream filestream = new FileStream(attPath, FileMode.Create);
                    var binaryWriter = new BinaryWriter(filestream);
                    binaryWriter.Write(att.Content);
                    binaryWriter.Close();

                    filestream.Close();
                    // Names are comma-joined in the order written; skipped attachments add
                    // nothing.
                    if (rv != "")
                    {
                        rv += ",";
                    }
                    rv += att.Name;
                }
            }
            else if (obj is Microsoft.Exchange.WebServices.Data.AttendeeCollection)
            {
                rv = "";
                foreach (Microsoft.Exchange.WebServices.Data.Attendee att in obj as Microsoft.Exchange.WebServices.Data.AttendeeCollection)
                {
                    if (!string.IsNullOrEmpty(rv))
                    {
                        rv += ",";
                    }
                    rv += att.Address;
                }
            }
            return rv;
        }

        /// <summary>
        /// Builds a connector from the profile's settings, but with Email taken from mUserName
        /// instead of the stored Exchange user. It connects, then points the adapter at the root
        /// folder and applies the override options.
        /// </summary>
        public virtual SynchAdapter CreateExchangeAdapter(ExchangeSugarSyncSettings SyncSettings, string moduleName, string mUserName, string folderPath, string overrideOptionValues)
        {
            ExchangeConnector mExchangeConnector = new ExchangeConnector()
            {
                ExchangeVersion = SyncSettings.ExchangeConnectionSettings.ExchangeVersion,
                Url = SyncSettings.ExchangeConnectionSettings.Url,
                Domain = SyncSettings.ExchangeConnectionSettings.Domain,
                Password = SyncSettings.ExchangeConnectionSettings.Password,
                User = SyncSettings.ExchangeConnectionSettings.User,
                Email = mUserName,
                HttpProxy = SyncSettings.ExchangeConnectionSettings.HttpProxy,
                HttpProxyUser = SyncSettings.ExchangeConnectionSettings.HttpProxyUser,
                HttpProxyPassword = SyncSettings.ExchangeConnectionSettings.HttpProxyPassword,
                HttpProxyServer = SyncSettings.ExchangeConnectionSettings.HttpProxyServer,
                HttpProxyPort = SyncSettings.ExchangeConnectionSettings.HttpProxyPort,
                DisableSsl3 = SyncSettings.ExchangeConnectionSettings.DisableSsl3,
            };
            bool b = false;
            // Exceptions from Connect are caught and handled like a false result, so the caller
            // only ever gets null on failure.
            try
            {
                b = mExchangeConnector.Connect();
            }
            catch (Exception)
            {
            }
            if (b)
            {
                ExchangeAdapter exchangeAdapter = new ExchangeAdapter(mExchangeConnector);
                // The folder path is read with '/' as the separator before it is used as the
                // adapter's root folder.
                StringList folderList = new StringList(); folderList.FromPath(folderPath, '/');
                exchangeAdapter.Connector.SetRootFolderByPath(folderList);
                exchangeAdapter.AdapterOptions.ApplyOverrideOptionValues(overrideOptionValues);
                return exchangeAdapter;
            }
            // Failure is reported on the console only; the caller gets null.
            Console.WriteLine("Error connecting to exchange: " + mExchangeConnector.LastError);
            return null;
        }
        /// <summary>
        /// Unlike CreateExchangeAdapter, exceptions from Connect propagate to the caller.
        /// </summary>
        public virtual bool TestExchangeConnection(ExchangeSugarSyncSettings ExchangeSugarSyncSettings, out string lastError)
        {
            ExchangeConnector mExchangeConnector = new ExchangeConnector();
            mExchangeConnector.ExchangeVersion = ExchangeSugarSyncSettings.ExchangeConnectionSettings.ExchangeVersion;
            mExchangeConnector.DisableSsl3 = ExchangeSugarSyncSettings.ExchangeConnectionSettings.DisableSsl3;
            mExchangeConnector.Url = ExchangeSugarSyncSettings.ExchangeConnectionSettings.Url;
            mExchangeConnector.Domain = ExchangeSugarSyncSettings.ExchangeConnectionSettings.Domain;
            mExchangeConnector.User = ExchangeSugarSyncSettings.ExchangeConnectionSettings.User;
            mExchangeConnector.Password = ExchangeSugarSyncSettings.ExchangeConnectionSettings.Password;
            mExchangeConnector.HttpProxy = ExchangeSugarSyncSettings.ExchangeConnectionSettings.HttpProxy;
            mExchangeConnector.HttpProxyUser = ExchangeSugarSyncSettings.ExchangeConnectionSettings.HttpProxyUser;
            mExchangeConnector.HttpProxyPassword = ExchangeSugarSyncSettings.ExchangeConnectionSettings.HttpProxyPassword;
            mExchangeConnector.HttpProxyServer = ExchangeSugarSyncSettings.ExchangeConnectionSettings.HttpProxyServer;
            mExchangeConnector.HttpProxyPort = ExchangeSugarSyncSettings.ExchangeConnectionSettings.HttpProxyPort;
            // lastError is read after Connect, so the connector's last error goes back to the
            // caller even when Connect succeeds.
            bool rv = mExchangeConnector.Connect();
            lastError = mExchangeConnector.LastError;
            return rv;
        }

        public virtual object GetExchangeConnectionSettingsForDisplay(ExchangeSugarSyncSettings ExchangeSugarSyncSettings)
        {
            return ExchangeSugarSyncSettings.ExchangeConnectionSettings;
        }

        /// <summary>
        /// Reuses the processor's Exchange adapter across sync items and creates one from the
        /// user's active connection only on first use; only a new adapter has its status events
        /// wired to the processor.
        /// </summary>
        public virtual bool ProcessorInitExchangeAdapter(SyncProcessor p, SyncItemSetting item, ExchangeSyncTemplate template)
        {
            p.OnStatus("$statusConnectingExchange");
            ExchangeAdapter exchangeAdapter = null;
            if (p.Adapters.ContainsKey("Exchange"))
            {
                // An entry under Exchange that is not an ExchangeAdapter gives null here, and a
                // new adapter then replaces it.
                exchangeAdapter = p.Adapters["Exchange"] as ExchangeAdapter;
            }
            ExchangeConnector ec = item.UserSyncSettings.ActiveConnection as ExchangeConnector;
            if (exchangeAdapter == null)
            {
                exchangeAdapter = new ExchangeAdapter(ec);
                p.Adapters["Exchange"] = exchangeAdapter;
                exchangeAdapter._OnStatus += new SynchAdapter.StatusEvent(p.OnStatus);
            }
            // The root folder is set for each item before any connect, so a reused adapter moves
            // to this item's folder.
            exchangeAdapter.Connector.SetRootFolderByPath(item.ExchangeFolder.Path);
            if (!exchangeAdapter.Connector.IsConnected)
            {
                exchangeAdapter.Connector.Connect();
                // Returns false, with the adapter still registered on the processor, when the
                // connection cannot be made.
                if (!exchangeAdapter.Connector.IsConnected)
                    return false;

                // workaround in order to set GlobalOptions-modified flags that that file gets saved
                VALRABEX.Sync.Settings.GlobalOptions.SharedInstance.SetModified();
            }

            // These values come from the user's connection ec, even when a reused adapter holds an
            // earlier connector.
            Dictionary<string, string> overrideOptions = new Dictionary<string, string>();
            overrideOptions["Exchange.User"] = ec.Email;
            overrideOptions["Exchange.Url"] = ec.Url;
            overrideOptions["Crm.User"] = item.UserSyncSettings.SugarUserId;
            p.SetOptions(exchangeAdapter, item, overrideOptions);

            (exchangeAdapter.AdapterOptions as ToolContextOptions).Add("TimeZoneCode", item.UserSyncSettings.GetTimeZone().Id);

            return true;
        }

        /// <summary>
        /// Makes sure the item's Exchange folder exists with the template's folder type, then calls
        /// Init only after ResolvedFolder is set.
        /// </summary>
        public virtual void ResolveExchangeFolder(SyncItemSetting sis)
        {
            StringList sl = sis.ExchangeFolder.Path;
            sis.ResolvedFolder = (sis.UserSyncSettings.ActiveConnection as ExchangeConnector).EnsureFolder(sl, sis.GetTemplate().FolderType);
            sis.Init();
        }

        public virtual UserFolderMonitor CreateUserFolderMonitor(SyncProcessor p, UserSyncSettings user)
        {
            return new UserFolderMonitorExchange() { User = user, Processor = p };
        }

        /// <summary>
        /// Caches one connector per user in activeMailServerConnection. A new connector is stored
        /// whatever Connect returns, and later calls return it without connecting again.
        /// </summary>
        public virtual object InitExchangeConnector(UserSyncSettings user)
        {
            ExchangeConnector mExchangeConnector = user.activeMailServerConnection as ExchangeConnector;
            if (mExchangeConnector == null)
            {
                mExchangeConnector = new ExchangeConnector()
                {
                    ExchangeVersion = user.ExchangeSugarSyncSettings.ExchangeConnectionSettings.ExchangeVersion,
                    DisableSsl3 = user.ExchangeSugarSyncSettings.ExchangeConnectionSettings.DisableSsl3,
                    Url = user.ExchangeSugarSyncSettings.ExchangeConnectionSettings.Url,
                    Domain = user.ExchangeSugarSyncSettings.ExchangeConnectionSettings.Domain,
                    Password = user.ExchangeSugarSyncSettings.ExchangeConnectionSettings.Password,
                    User = user.ExchangeSugarSyncSettings.ExchangeConnectionSettings.User,
                    Email = user.ExchangeUserId,
                    TimeZone = user.GetTimeZone(),
                    HttpProxy = user.ExchangeSugarSyncSettings.ExchangeConnectionSettings.HttpProxy,
                    HttpProxyUser = user.ExchangeSugarSyncSettings.ExchangeConnectionSettings.HttpProxyUser,
                    HttpProxyPassword = user.ExchangeSugarSyncSettings.ExchangeConnectionSettings.HttpProxyPassword,
                    HttpProxyServer = user.ExchangeSugarSyncSettings.ExchangeConnectionSettings.HttpProxyServer,
                    HttpProxyPort = user.ExchangeSugarSyncSettings.ExchangeConnectionSettings.HttpProxyPort,

                };
                // The result of Connect is not checked here; callers have to look at the
                // connector's own state.
                mExchangeConnector.Connect();
                user.activeMailServerConnection = mExchangeConnector;
            }
            return user.activeMailServerConnection;
        }

        /// <summary>
        /// The base class always allows deleting Exchange items.
        /// </summary>
        public virtual bool IsDeleteExchangeItemsSupported()
        {
            return true;
        }

        public virtual void DeleteExchangeItems(string moduleName, string itemId, string ioFileName, SynchAdapter adapter, bool moveToDeletedItems)
        {
            ExchangeAdapter.DeleteExchangeItems(itemId, ioFileName, adapter, moveToDeletedItems);
        }

        public virtual void DeleteExchangeFolder(SynchAdapter adapter)
        {
            ExchangeAdapter.DeleteExchangeFolders(adapter);
        }
    }
    /// <summary>
    /// Attribute constructors run when the attribute is read through reflection, for example while
    /// XML serialization inspects a type, so reading it creates the factory if it does not exist
    /// yet.
    /// </summary>
    public class CrmConnectionSettingsElementAttribute : System.Xml.Serialization.XmlElementAttribute
    {
        public CrmConnectionSettingsElementAttribute()
        {
            Type = CrmBackendFactory.Factory.CrmConnectionSettingsType;
            // The element name is the backend Id followed by CrmConnectionSettings, so an Id of X
            // gives XCrmConnectionSettings.
            ElementName = CrmBackendFactory.Factory.Id + "CrmConnectionSettings";
        }
    }
}
