/*
 * Wraps an EWS ExchangeService for one mailbox: settings are set through properties, Connect
 * applies them and checks access by binding the message root, and later calls resolve or create
 * folders by path and copy or move items into them. The service is built lazily on first use of
 * Service, so proxy, trace and version settings must be set before that. Resolved folder ids are
 * cached in a static map shared by every instance and keyed by mailbox and path. Init, Connect and
 * Autodiscover change process-wide ServicePointManager settings, which affect every HTTP
 * connection in the process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;

using VALRABEX.Sync.Settings;
using System.Net;
using System.Net.Security;


using Microsoft.Exchange.WebServices.Autodiscover;
using Microsoft.Exchange.WebServices.Data;
using log4net;

namespace VALRABEX.Sync
{
    public class ExchangeConnector : ITraceListener
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public string Url { get; set; }
        public string Password { get; set; }
        public string Domain { get; set; }
        public string User { get; set; }
        public string Email { get; set; }

        #region HTTP PROXY Support
        public bool HttpProxy { get; set; }
        public string HttpProxyServer { get; set; }
        public int HttpProxyPort { get; set; }
        public string HttpProxyUser { get; set; }
        public string HttpProxyPassword { get; set; }
        #endregion
        #region DisableSsl3
        public bool DisableSsl3 { get; set; }
        #endregion

        private FolderId rootFolder;
        /// <summary>
        /// Falls back to the mailbox's Root well-known folder when nothing has been assigned,
        /// creating the id once and reusing it.
        /// </summary>
        public FolderId RootFolder
        {
            get
            {
                if ( rootFolder == null )
                {
                    rootFolder = new FolderId( WellKnownFolderName.Root );
                }
                return rootFolder;
            }
            set
            {
                rootFolder = value;
            }
        }

        /// <summary>
        /// Static, so every connector in the process shares it; keys hold the Email so the same
        /// path in different mailboxes gets separate entries.
        /// </summary>
        private static Dictionary<string, FolderId> knownFolderIds = new Dictionary<string, FolderId>();

        /// <summary>
        /// Maps a bracketed token such as "[Inbox]" to a bound well-known folder; any other name
        /// returns null, which callers take to mean search by display name instead. Each match
        /// costs a Bind round trip to the server.
        /// </summary>
        public Folder CheckWellKnownFolderId( string name )
        {
            Folder folder = null;
            switch(name)
            {
                case "[Public]":
                    folder = Folder.Bind( Service, WellKnownFolderName.PublicFoldersRoot );
                    break;
                case "[Contacts]":
                    folder = Folder.Bind( Service, WellKnownFolderName.Contacts );
                    break;
                case "[Calendar]":
                    folder = Folder.Bind( Service, WellKnownFolderName.Calendar );
                    break;
                case "[Tasks]":
                    folder = Folder.Bind( Service, WellKnownFolderName.Tasks );
                    break;
                case "[Inbox]":
                    folder = Folder.Bind( Service, WellKnownFolderName.Inbox );
                    break;
                case "[Deleted]":
                case "[DeletedItems]":
                    folder = Folder.Bind( Service, WellKnownFolderName.DeletedItems );
                    break;
                case "[Sent]":
                case "[SentItems]":
                    folder = Folder.Bind( Service, WellKnownFolderName.SentItems );
                    break;
            }

            return folder;
        }

        /// <summary>
        /// Walks the path from the message root, one display-name search per element, and on
        /// success stores and caches the final folder's id. If an element is missing, it asks
        /// EnsureFolder to create the whole path, stores and caches that result, and still returns
        /// false, so a false return can leave RootFolder changed.
        /// </summary>
        public bool SetRootFolderByPath( StringList path )
        {
            string key = Email + ":" + path.ToPath( '/' );
            if ( knownFolderIds.ContainsKey( key ) )
            {
                rootFolder = knownFolderIds[ key ];
                return true; // Set from known
            }

            // Lookups start under the message root, not the Root used by the RootFolder getter.
            FolderId root = new FolderId( WellKnownFolderName.MsgFolderRoot );
            Folder folder = Folder.Bind( Service, root );

            bool first = true;
            foreach ( string element in path )
            {
                Folder f = null;
                // Only the first element may be a well-known token; later elements are always
                // matched by display name.
                if ( first )
                {
                    f = CheckWellKnownFolderId( element );
                }
                first = false;

                if ( f != null )
                {
                    folder = f;
                }
                else
                {
                    FindFoldersResults findResults = folder.FindFolders( new SearchFilter.IsEqualTo( FolderSchema.DisplayName, element ), new FolderView( Int32.MaxValue ) );
                    // Only exactly one match counts; zero or several matching folders are both
                    // treated as not found.
                    if ( findResults.TotalCount == 1 )
                    {
                        folder = findResults.Folders[ 0 ];
                    }
                    else
                    {
                        Log( "Unable to find subfodler: " + element + " in " + folder.DisplayName );
                        if ( folder != null )
                        {
                            // The new folders get the class of the deepest folder reached, and
                            // EnsureFolder restarts from the message root with the full path.
                            folder = EnsureFolder( path, folder.FolderClass );
                            if ( folder != null )
                            {
                                rootFolder = folder.Id;
                                knownFolderIds[ key ] = rootFolder;
                            }
                        }

                        return false; // Unable to find subfolder
                    }
                }
            }
            rootFolder = folder.Id;
            knownFolderIds[ key ] = rootFolder;
            return true; // found it
        }

        /// <summary>
        /// Walks the path like SetRootFolderByPath but creates each missing level under the folder
        /// reached so far and descends into it, so a path with two missing levels makes two
        /// folders, the second inside the first.
        /// </summary>
        public Folder EnsureFolder( StringList path, string folderClass )
        {
            string key = Email + ":" + path.ToPath( '/' );

            FolderId root = new FolderId( WellKnownFolderName.MsgFolderRoot );
            Folder folder = Folder.Bind( Service, root );

            bool first = true;
            foreach ( string element in path )
            {
                Folder f = null;
                if ( first )
                {
                    f = CheckWellKnownFolderId( element );
                }
                first = false;

                if ( f != null )
                {
                    folder = f;
                }
                else
                {
                    // An unlimited page size returns all matching children in one call.
                    FindFoldersResults findResults = folder.FindFolders( new SearchFilter.IsEqualTo( FolderSchema.DisplayName, element ), new FolderView( Int32.MaxValue ) );
                    if ( findResults.TotalCount == 1 )
                    {
                        folder = findResults.Folders[ 0 ];
                    }
                    else
                    {
                        Log( "Creating subfolder: " + element + " in " + folder.DisplayName );

                        Folder f2 = null;
                        // Task folders are created as TasksFolder; any other class gets a plain
                        // Folder with FolderClass set to the given string.
                        if ( folderClass == "IPF.Task" )
                        {
                            f2 = new TasksFolder( Service );
                        }
                        else
                        {
                            f2 = new Folder( Service );
                            f2.FolderClass = folderClass;
                        }
                        f2.DisplayName = element;
                        // Save creates the folder on the server under the parent's id; the new
                        // object then becomes the parent for the next element.
                        f2.Save( folder.Id );
                        folder = f2;
                    }
                }
            }

            if ( folder == null )
                Log( "Error: Cannot create folder: " + key );

            return folder;
        }

        /// <summary>
        /// Contact, appointment and task classes go to the mailbox's default folder for that type;
        /// every other class goes to RootFolder.
        /// </summary>
        public Folder GetFolderForType( string itemType )
        {
            if ( itemType == "IPF.Contact" )
                return Folder.Bind( Service, WellKnownFolderName.Contacts );
            if ( itemType == "IPF.Appointment" )
                return Folder.Bind( Service, WellKnownFolderName.Calendar );
            if ( itemType == "IPF.Task" )
                return Folder.Bind( Service, WellKnownFolderName.Tasks );

            return Folder.Bind( Service, this.RootFolder );
        }

        public Folder GetExchangeFolder()
        {
            return Folder.Bind( Service, this.RootFolder );
        }

        /// <summary>
        /// Used when the service is created, so changing it after first use of Service has no
        /// effect on that service.
        /// </summary>
        private ExchangeVersion exchangeVersion = ExchangeVersion.Exchange2010_SP1;
        public ExchangeVersion ExchangeVersion
        {
            get { return exchangeVersion; }
            set { exchangeVersion = value; }
        }

        public TimeZoneInfo TimeZone { get; set; }

        private ExchangeService service;
        /// <summary>
        /// Created on first read with the current ExchangeVersion and settings; later property
        /// changes are not applied to an existing instance.
        /// </summary>
        public ExchangeService Service
        {
            get
            {
                if ( service == null )
                {
                    if ( TimeZone == null )
                    {
                        TimeZone = GO.GetTimeZone();
                    }

                    service = new ExchangeService( ExchangeVersion );
                    service.PreAuthenticate = true;

                    // Bit 32 of the verbose level turns on request, response and debug tracing,
                    // routed to this object's Trace method.
                    if ( ( GO.VerboseLevel & 32 ) == 32 )
                    {
                        service.TraceEnabled = true;
                        service.TraceFlags = TraceFlags.EwsRequest | TraceFlags.EwsResponse | TraceFlags.DebugMessage;
                        service.TraceListener = this;
                    }

                    if ( this.HttpProxy )
                    {
                        if ( !HttpProxyServer.StartsWith( "http://" ) && !HttpProxyServer.StartsWith( "https://" ) )
                        {
                            HttpProxyServer = "http://" + HttpProxyServer;
                        }
                        Uri proxyUri = new Uri( HttpProxyServer + ":" + HttpProxyPort );

                        NetworkCredential nc = new NetworkCredential( this.HttpProxyUser, this.HttpProxyPassword );
                        // The same credential is registered for the empty, Basic and Digest
                        // schemes on the proxy URI, so whichever one the proxy challenges with can
                        // be answered.
                        CredentialCache cc = new CredentialCache();
                        cc.Add( proxyUri, "", nc );
                        cc.Add( proxyUri, "Basic", nc );
                        cc.Add( proxyUri, "Digest", nc );

                        // False disables bypass for local addresses and the empty list adds no
                        // bypass entries, so all requests go through the proxy.
                        IWebProxy proxy = new WebProxy( proxyUri, false, new string[ 0 ], cc );

                        service.WebProxy = proxy;
                    }
                }
                return service;
            }
            set
            {
                service = value;
            }
        }

        private GlobalOptions GO { get; set; }

        public bool IsConnected { get; set; }
        public string LastError { get; set; }

        public static event AdapterLogMessage LogEventHandler;

        public ExchangeConnector()
        {
            GO = GlobalOptions.SharedInstance;
            Init();
        }

        public ExchangeConnector( GlobalOptions go )
        {
            GO = go;
            Init();
        }

        /// <summary>
        /// Each constructor runs this, replacing the process-wide certificate callback so only
        /// certificates with no SSL policy errors are accepted, and raising the per-host connection
        /// limit to 1024.
        /// </summary>
        private void Init()
        {
            ServicePointManager.ServerCertificateValidationCallback = (obj, certificate, chain, errors) => errors == SslPolicyErrors.None;
            this.IsConnected = false;
            ServicePointManager.DefaultConnectionLimit = 1024;
        }

        /// <summary>
        /// Raises the static event first, if anything is subscribed, and always writes the text to
        /// the debug log.
        /// </summary>
        private static void Log( string txt )
        {
            if ( LogEventHandler != null )
            {
                LogEventHandler.Invoke( txt );
            }

            log.Debug( txt );
        }

        private static bool AutodiscoverRedirectionCallback( string redirectionUrl )
        {
            return IsHttpsUrl( redirectionUrl );
        }

        /// <summary>
        /// True only for an absolute URL whose scheme is https; relative or malformed strings fail
        /// TryCreate and return false.
        /// </summary>
        private static bool IsHttpsUrl( string url )
        {
            Uri uri;
            return Uri.TryCreate( url, UriKind.Absolute, out uri ) && uri.Scheme == Uri.UriSchemeHttps;
        }

        /// <summary>
        /// Asks the Autodiscover service for the user's settings and reports success only when it
        /// answers with NoError. A server error fills errorMessage from the response, an exception
        /// fills it from the exception message, and response stays null if the call throws.
        /// </summary>
        public static bool Autodiscover( string userName, string password, out string errorMessage, out GetUserSettingsResponse response )
        {
            errorMessage = string.Empty;
            response = null;
            try
            {
                ServicePointManager.ServerCertificateValidationCallback = ( obj, certificate, chain, errors ) => errors == SslPolicyErrors.None;
                ServicePointManager.Expect100Continue = true;
                // Allows TLS 1.0 to 1.2 only; this is process-wide and stays in effect for later
                // connections.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                ServicePointManager.DefaultConnectionLimit = 1024;

                AutodiscoverService service = new AutodiscoverService();
                // Redirects are followed only to absolute https URLs.
                service.RedirectionUrlValidationCallback = AutodiscoverRedirectionCallback;

                // Without a password no credentials are set on the Autodiscover service.
                if ( !String.IsNullOrEmpty( password ) )
                {
                    service.Credentials = new WebCredentials( userName, password );
                }

                response = service.GetUserSettings( userName, UserSettingName.UserSettingErrors, UserSettingName.ExternalMailboxServerRequiresSSL );

                if ( response.ErrorCode == AutodiscoverErrorCode.NoError )
                    return true;

                errorMessage = response.ErrorMessage;
            }
            catch ( Exception e )
            {
                errorMessage = e.Message;
            }

            return false;
        }

        public static ExchangeVersion GetExchangeVersionFromBuildNumber( string buildNumber )
        {
            try
            {
                string[] build = ( buildNumber ?? "" ).Split( '.' );

                if ( build.Length > 2 )
                {
                    int major = int.Parse( build[ 0 ] );
                    int minor = int.Parse( build[ 1 ] );

                    // Version number Common name Release name
                    // 6.0.3790.211   Exchange 2000 Server RTM Version 
                    // 6.5.6500.0     Exchange Server 2003 RTM Version 
                    // 8.0.685.24     Exchange Server 2007 RTM Version 
                    // 8.1.240.5      Exchange Server 2007 SP1 
                    // 8.2.234.1      Exchange Server 2007 SP2 
                    // 8.3.83.6       Exchange Server 2007 SP3 
                    // 14.0.639.21    Exchange Server 2010 RTM 
                    // 14.1.218.15    Exchange Server 2010 SP1 
                    // 14.2.247.5     Exchange Server 2010 SP2 
                    // 14.3.174.1     Exchange Server 2010 SP3 
                    // 15.0.516.32    Exchange Server 2013 RTM (CU1) 
                    // 15.0.620.29    Exchange Server 2013 CU2 
                    // 15.0.712.24    Exchange Server 2013 SP1 
                    // 15.0.775.38    Exchange Server 2013 CU9 
                    // 15.0.847.32    Exchange Server 2013 CU10 
                    // 15.0.913.22    Exchange Server 2013 CU11 
                    // 15.0.995.29    Exchange Server 2013 CU12 
                    // 15.0.1076.9    Exchange Server 2013 CU13 
                    // 15.0.1156.6    Exchange Server 2013 CU14 
                    // 15.0.1178.4    Exchange Server 2013 CU15 
                    // 15.0.1210.3    Exchange Server 2013 CU16 
                    // 15.0.1263.5    Exchange Server 2013 CU17 
                    // 15.0.1293.2    Exchange Server 2013 CU18 
                    // 15.0.1320.4    Exchange Server 2013 CU19 
                    // 15.1.225.16    Exchange Server 2016 Preview 
                    // 15.1.225.42    Exchange Server 2016 RTM 


                    if ( major == 8 )
                    {
                        return ExchangeVersion.Exchange2007_SP1; // It doesn't matter which is it. We are forcing the old stile with this
                    }

                    if ( major == 14 )
                    {
                        if ( minor == 1 )
                        {
                            return ExchangeVersion.Exchange2010_SP1; // It doesn't matter which is it. We are forcing the old stile with this
                        }
                        return ExchangeVersion.Exchange2010_SP2; // It doesn't matter which is it. We are forcing the old stile with this
                    }

                    if ( major == 15 )
                    {
                        return ExchangeVersion.Exchange2013;
                    }
                }
            }
            catch ( Exception e )
            {
                log.Debug( e.Message );
            }

            return ExchangeVersion.Exchange2010_SP1;
        }

        /// <summary>
        /// Applies Url, credentials and impersonation to the service, then proves access by binding
        /// the message root. The result is returned and kept in IsConnected, and LastError explains
        /// a failure.
        /// </summary>
        public bool Connect()
        {
            this.IsConnected = false;
            this.LastError = "";
            Log( "Connecting: " + Url );
            ServicePointManager.Expect100Continue = true;
            // When DisableSsl3 is set only TLS 1.0 to 1.2 are allowed; otherwise SSL 3 is allowed
            // as well. The setting is process-wide.
            if ( DisableSsl3 )
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            }
            else
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            }
            // Reading Service here creates the underlying service if needed, which is also what
            // makes the field read later in this method non-null.
            Service.Url = new Uri( Url );
            Service.Credentials = new WebCredentials( User, Password, Domain );
            // A fresh cookie container on each connect drops cookies from any previous session.
            Service.CookieContainer = new CookieContainer();

            if ( !string.IsNullOrEmpty( Email ) )
            {
                // Comparisons are case-insensitive. With User "u" and Domain "d", an Email of "U"
                // or one starting with "u@d" connects as that account directly; any other Email is
                // impersonated by SMTP address.
                if ( Email.ToLower() == User.ToLower() || Email.ToLower().StartsWith( User.ToLower() + "@" + Domain ) )
                {
                    log.DebugFormat( "Skip impersonation: users match: {0} == {1}", User + "@" + Domain, Email );
                }
                else
                {
                    Service.ImpersonatedUserId = new ImpersonatedUserId( ConnectingIdType.SmtpAddress, Email );
                }
            }

            try
            {
                Folder folder = Folder.Bind( service, WellKnownFolderName.MsgFolderRoot );

                this.IsConnected = folder != null;
                if ( folder == null )
                {
                    this.LastError = "Root folder not found for user: " + Email;
                }
            }
            catch ( Exception e )
            {
                log.Debug( "Connection error: " + e.Message );
                this.IsConnected = false;

                this.LastError = e.Message;

                // Appends each inner exception's message on its own line, so LastError carries the
                // full chain.
                Exception inner = e.InnerException;
                while ( inner != null )
                {
                    this.LastError += "\n" + inner.Message;
                    inner = inner.InnerException;
                }
            }

            return this.IsConnected;
        }

        /// <summary>
        /// Logs the whole mailbox tree from Root, every folder name and every item, by recursion
        /// through FindChildFolders.
        /// </summary>
        public void DumpFolders()
        {
            Folder root = Folder.Bind( service, WellKnownFolderName.Root );
            Log( "Root: " + root );

            FindChildFolders( root.Id );

            Log( "Find done" );
        }

        /// <summary>
        /// Pages through a folder's items 50 at a time by raising Offset until the server reports
        /// no more; the total count is logged only on the first page.
        /// </summary>
        public void FindFolderItems( FolderId parentId )
        {
            ItemView view = new ItemView( 50 );
            FindItemsResults<Item> findResults;

            do
            {
                findResults = service.FindItems( parentId, view );

                if ( findResults.TotalCount > 0 && view.Offset == 0 )
                {
                    Log( "Items found: " + findResults.TotalCount );
                }

                foreach ( Item item in findResults.Items )
                {
                    Log( "I: " + item.Subject + " C:" + item.ItemClass );
                }

                view.Offset += 50;
            } while ( findResults.MoreAvailable );
        }

        /// <summary>
        /// Lists child folders, logs the parent's items, then recurses into each child. A failure
        /// inside one child's subtree is logged and the walk goes on with the next child.
        /// </summary>
        public void FindChildFolders( FolderId parentId )
        {
            FindFoldersResults findResults = service.FindFolders( parentId, new FolderView( Int32.MaxValue ) );

            FindFolderItems( parentId );

            foreach ( Folder folder in findResults.Folders )
            {
                Log( "Folder: " + folder.DisplayName );
                try
                {
                    FindChildFolders( folder.Id );
                }
                catch ( Exception e )
                {
                    Log( "Exception: " + e.Message );
                }
            }
        }

        /// <summary>
        /// Logs each redirect offered during discovery and accepts only absolute https URLs.
        /// </summary>
        static bool ValidateRedirectionUrlCallback( string url )
        {
            Log( "ValidateRedirectionUrlCallback: " + url );
            return IsHttpsUrl( url );
        }

        /// <summary>
        /// Fills Service.Url from Autodiscover for the Email address; a failure is only logged, and
        /// the method returns true either way.
        /// </summary>
        public bool Discover()
        {
            try
            {
                Log( "Discover: " + Email );
                Service.AutodiscoverUrl( Email, ValidateRedirectionUrlCallback );
                Log( "URL: " + Service.Url );
            }
            catch ( Exception e )
            {
                Log( "Exception: " + e.Message );
            }
            return true;
        }

        public static bool TestUserConnection( UserSyncSettings uss, out string errorMessage )
        {
            return TestUserConnection( GlobalOptions.SharedInstance, uss, out errorMessage );
        }

        /// <summary>
        /// Builds a throwaway connector from the user's stored connection settings, impersonating
        /// the user's Exchange id, and runs Connect. A failed connect returns LastError, a thrown
        /// exception its message, and errorMessage is empty on success.
        /// </summary>
        public static bool TestUserConnection( GlobalOptions go, UserSyncSettings uss, out string errorMessage )
        {
            ExchangeConnector ec = new ExchangeConnector( go );
            ec.ExchangeVersion = uss.ExchangeSugarSyncSettings.ExchangeConnectionSettings.ExchangeVersion;
            ec.DisableSsl3 = uss.ExchangeSugarSyncSettings.ExchangeConnectionSettings.DisableSsl3;
            ec.Url = uss.ExchangeSugarSyncSettings.ExchangeConnectionSettings.Url;
            ec.Domain = uss.ExchangeSugarSyncSettings.ExchangeConnectionSettings.Domain;
            ec.User = uss.ExchangeSugarSyncSettings.ExchangeConnectionSettings.User;
            ec.Password = uss.ExchangeSugarSyncSettings.ExchangeConnectionSettings.Password;
            ec.Email = uss.ExchangeUserId;

            errorMessage = string.Empty;
            try
            {
                if ( ec.Connect() )
                    return true;

                errorMessage = ec.LastError;
            }
            catch ( Exception e )
            {
                errorMessage = e.Message;
            }

            return false;
        }

        /// <summary>
        /// Turns backslashes into '/' before parsing, then creates any missing folders as
        /// "IPF.Note" folders before moving or copying the item. Returns false only when
        /// EnsureFolder yields no folder.
        /// </summary>
        public bool CopyTo( Item item, string folderPath, bool move )
        {
            ExchangeFolder ef = new ExchangeFolder();
            ef.Path = new StringList();
            ef.Path.FromPath( folderPath.Replace( '\\', '/' ), '/' );

            Folder folder = EnsureFolder( ef.Path, "IPF.Note" );
            if ( folder != null )
            {
                if ( move )
                {
                    item.Move( folder.Id );
                }
                else
                {
                    item.Copy( folder.Id );
                }
                return true;
            }
            return false;
        }

        #region ITraceListener Members

        /// <summary>
        /// Receives EWS trace output when bit 32 is set and writes each message between separator
        /// lines to the debug log.
        /// </summary>
        void ITraceListener.Trace( string traceType, string traceMessage )
        {
            log.Debug( "------------------------------------------------------------------------" );
            log.Debug( traceType + "\n" + traceMessage );
            log.Debug( "------------------------------------------------------------------------" );
        }

        #endregion
    }
}
