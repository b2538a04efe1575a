/*
 * Connects to one Exchange mailbox over EWS and finds or creates folders in it. A caller sets the
 * connection properties (Url, User, Password, Domain, TenantId, RBACForApps, Email) and then calls
 * Connect. Connect sets up the lazily built Service, picks basic credentials or an OAuth token
 * (user or app flow), sets impersonation and the anchor header, and checks the connection by
 * binding the message folder root. IsConnected refreshes the token every time it is read. Folder
 * paths found by SetRootFolderByPath are cached in a static dictionary shared by every instance,
 * keyed by mailbox and path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Exchange.WebServices.Data;
using VALRABEX.Sync.Settings;
using log4net;
using System.Reflection;
using Microsoft.Exchange.WebServices.Autodiscover;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Diagnostics;
using Microsoft.Identity.Client;
using System.Net;

namespace VALRABEX.Sync
{
    /// <summary>
    /// Implementing ITraceListener lets the Service getter hand this instance to EWS as its trace
    /// sink when verbose tracing is on.
    /// </summary>
    public class ExchangeConnector : ITraceListener
    {
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Static, so one set of subscribers receives Log output from every connector in the
        /// process.
        /// </summary>
        public static event AdapterLogMessage LogEventHandler;

        private GlobalOptions GO { get; set; }

        /// <summary>
        /// Stays null until the RootFolder getter, the setter or SetRootFolderByPath assigns it.
        /// </summary>
        private FolderId rootFolder = null;

        /// <summary>
        /// Built on the first read of Service and reused after that. The proxy, version and trace
        /// settings are therefore read only once, even across repeated Connect calls.
        /// </summary>
        private ExchangeService service = null;
        private bool isConnected = false;

        /// <summary>
        /// Shared by all instances and keyed as "Email:path". Nothing in this class removes
        /// entries, so a cached id is used until the process ends.
        /// </summary>
        static Dictionary<string, FolderId> knownFolderIds = new Dictionary<string, FolderId>();

        /// <summary>
        /// Assigned by AcquireUserToken and read by RefreshUserToken for silent renewal. It is null
        /// while basic authentication or the app flow is in use.
        /// </summary>
        IPublicClientApplication pca;
        /// <summary>
        /// Holds default(DateTimeOffset) until an app token is acquired, so RefreshTokenForApp
        /// treats the token as expired until then.
        /// </summary>
        DateTimeOffset appTokenExpiresOn;

        /// <summary>
        /// Assigned by AcquireTokenForApp. RefreshTokenForApp reuses it so it does not have to
        /// rebuild the client.
        /// </summary>
        IConfidentialClientApplication cca;

        /// <summary>
        /// The ExchangeService constructor takes this value, so it must be set before Service is
        /// first read.
        /// </summary>
        private ExchangeVersion exchangeVersion = ExchangeVersion.Exchange2010_SP1;

        public ExchangeConnector()
        {
            // Reads the process-wide options instance. The other constructor lets callers supply
            // their own.
            GO = Settings.GlobalOptions.SharedInstance;
            Init();
        }

        public ExchangeConnector(GlobalOptions go)
        {
            GO = go;
            Init();

        }
        /// <summary>
        /// The ServicePointManager settings below are process-wide, so they affect every HTTP
        /// connection in the application and not only this connector. The callback accepts a
        /// certificate only when there are no SSL policy errors.
        /// </summary>
        private void Init()
        {
            ServicePointManager.ServerCertificateValidationCallback = (obj, certificate, chain, errors) => { return errors == SslPolicyErrors.None; };

            isConnected = false;

            // Cleared here. Only the token methods set it again, after a consent-related failure.
            IsUserConsentRequired = false;

            ServicePointManager.DefaultConnectionLimit = 1024;
        }

        /// <summary>
        /// Raises the static event first and then writes the same text to the debug log, so
        /// subscribers and the log file receive identical messages.
        /// </summary>
        private static void Log(String txt)
        {
            if (LogEventHandler != null)
            {
                LogEventHandler(txt);
            }

            log.Debug(txt);
        }

        /// <summary>
        /// Accepts a redirect only when the URL parses as absolute and uses the https scheme.
        /// Relative URLs or plain http are refused.
        /// </summary>
        private static bool AutodiscoverRedirectionCallback(string redirectionUrl)
        {
            Uri redirectionUri;
            return Uri.TryCreate(redirectionUrl, UriKind.Absolute, out redirectionUri) && redirectionUri.Scheme == Uri.UriSchemeHttps;
        }

        /// <summary>
        /// Picks the browser from the user's default http ProgId in the registry by substring
        /// match. For example, a ProgId of "ChromeHTML" lowercases to "chromehtml", which contains
        /// "chrome", so chrome.exe starts with -incognito. A missing key, a missing value or any
        /// registry exception leaves the choice at IE. The page always opens in a private window.
        /// </summary>
        public static void LaunchBrowserForConsent(string url)
        {
            string browser = "IE";
            try {
                Microsoft.Win32.RegistryKey rkDefaultBrowser = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice");
                if (rkDefaultBrowser != null)
                {
                    var value = rkDefaultBrowser.GetValue("Progid");
                    if (value != null)
                    {
                        var browserName = value.ToString().ToLower();
                        if (browserName.IndexOf("chrome") != -1) browser = "Chrome";
                        else if (browserName.IndexOf("firefox") != -1) browser = "Firefox";
                    }
                }
            } catch (Exception) { }

            switch (browser)
            {
                case "IE":
                Process.Start("iexplore.exe", "-private " + url);
                break;
                
                case "Firefox":
                Process.Start("firefox.exe", "-private-window " + url);
                    break;
                
                case "Chrome":
                Process.Start("chrome.exe", "-incognito " + url);
                    break;
            }
        }

        /// <summary>
        /// Static and independent of any instance state. It returns true only when the response
        /// ErrorCode is 0. Otherwise errorMessage holds the response's or the exception's message,
        /// and response may still be non-null when the service itself returned an error.
        /// </summary>
        public static bool Autodiscover(string userName, string password, out string errorMessage, out GetUserSettingsResponse response)
        {
            errorMessage = string.Empty;
            response = null;

            try
            {
                // Resets the same process-wide settings that Init sets, because this static path
                // can run before any connector has been constructed.
                ServicePointManager.ServerCertificateValidationCallback = (obj, certificate, chain, errors) => { return errors == SslPolicyErrors.None; };

                System.Net.ServicePointManager.Expect100Continue = true;
                System.Net.ServicePointManager.SecurityProtocol =
                System.Net.SecurityProtocolType.Tls
                | System.Net.SecurityProtocolType.Tls11
                | System.Net.SecurityProtocolType.Tls12; ;

                ServicePointManager.DefaultConnectionLimit = 1024;

                // Create a new binding to the autodiscover service.
                AutodiscoverService ascli = new AutodiscoverService();

                ascli.RedirectionUrlValidationCallback = AutodiscoverRedirectionCallback;

                // If no password leave default credentials
                if (!string.IsNullOrEmpty(password))
                {
                    ascli.Credentials = new WebCredentials(userName, password);
                }

                // Asks for only the display name, the external EWS URL and the CAS version. A
                // caller can pass the CAS version to GetExchangeVersionFromBuildNumber.
                response = ascli.GetUserSettings(userName,
                    UserSettingName.UserDisplayName,
                    UserSettingName.ExternalEwsUrl,
                    UserSettingName.CasVersion);

                // It could be error message in this response. This does not mean that autodiscover has really failed.
                if (response.ErrorCode != 0)
                {
                    errorMessage = response.ErrorMessage;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
            }

            return false;
        }

        public static ExchangeVersion GetExchangeVersionFromBuildNumber(string buildNumber)
        {
            try {
                var buildNrs = (buildNumber ?? "").Split('.');
                if (buildNrs.Length > 2) {
                    int nr1 = int.Parse(buildNrs[0]);
                    int nr2 = int.Parse(buildNrs[1]);

                    if (nr1 == 8) return ExchangeVersion.Exchange2007_SP1;
                    if (nr1 == 14) {
                        if (nr2 == 1) return ExchangeVersion.Exchange2010_SP1;
                        else return ExchangeVersion.Exchange2010_SP2;
                    }
                    if (nr1 == 15) return ExchangeVersion.Exchange2013; // there isn't any info about exchange 2013 specific version (limitations...)
                }
            } catch (Exception ex) {
                log.Debug(ex.Message);
            }

            return ExchangeVersion.Exchange2010_SP1;
        }

        /// <summary>
        /// Connect passes Url to new Uri, so it must be an absolute URI before Connect is called.
        /// </summary>
        public string Url { get; set; }
        public string Password { get; set; }
        public string Domain { get; set; }
        /// <summary>
        /// An empty TenantId makes Connect use WebCredentials with User, Password and Domain. Any
        /// other value switches Connect to an OAuth token.
        /// </summary>
        public string TenantId { get; set; }

        /// <summary>
        /// The Graph connection data of this mailbox, where it is reached through Graph.
        /// </summary>
        public ExchangeConnectorGraph GraphConnector { get; set; }

        /// <summary>
        /// When true, Connect uses the client-credential token flow and impersonates User, and
        /// RefreshToken renews the app token instead of the user token.
        /// </summary>
        public bool RBACForApps { get; set; }
        public string User { get; set; }
        /// <summary>
        /// When set and different from User, Connect impersonates this address. It is also part of
        /// the folder cache key.
        /// </summary>
        public string Email { get; set; }

        // https connection over a proxy server
        public bool HttpProxy { get; set; }
        public string HttpProxyServer { get; set; }
        public int HttpProxyPort { get; set; }
        public string HttpProxyUser { get; set; }
        public string HttpProxyPassword { get; set; }
        /// <summary>
        /// When true, Connect leaves Ssl3 out of the allowed protocols. Otherwise Ssl3 is added to
        /// the Tls versions.
        /// </summary>
        public bool DisableSsl3 { get; set; }

        /// <summary>
        /// When unset, falls back to the mailbox's Root well-known folder and keeps that id for
        /// later reads.
        /// </summary>
        public FolderId RootFolder
        {
            get
            {
                if (rootFolder == null)
                {
                    rootFolder = new FolderId(WellKnownFolderName.Root);
                }

                return rootFolder;
            }

            set
            {
                rootFolder = value;
            }
        }

        /// <summary>
        /// Maps bracketed tokens such as "[Inbox]" to well-known folders. The match is case
        /// sensitive, and both "[Deleted]" and "[DeletedItems]" map to the same folder. Each match
        /// binds on the server. Any other name returns null without a server call, which the path
        /// walkers read as "treat as a display name".
        /// </summary>
        public Folder CheckWellKnownFolderId(string name)
        {
            Folder wellKnownFolder = null;
            switch (name)
            {
                case "[Public]":
                    wellKnownFolder = Folder.Bind(Service, WellKnownFolderName.PublicFoldersRoot);
                    break;

                case "[Contacts]":
                    wellKnownFolder = Folder.Bind(Service, WellKnownFolderName.Contacts);
                    break;

                case "[Calendar]":
                    wellKnownFolder = Folder.Bind(Service, WellKnownFolderName.Calendar);
                    break;

                case "[Tasks]":
                    wellKnownFolder = Folder.Bind(Service, WellKnownFolderName.Tasks);
                    break;

                case "[Inbox]":
                    wellKnownFolder = Folder.Bind(Service, WellKnownFolderName.Inbox);
                    break;

                case "[Deleted]":
                case "[DeletedItems]":
                    wellKnownFolder = Folder.Bind(Service, WellKnownFolderName.DeletedItems);
                    break;

                case "[Sent]":
                case "[SentItems]":
                    wellKnownFolder = Folder.Bind(Service, WellKnownFolderName.SentItems);
                    break;
            }

            return wellKnownFolder;
        }

        public bool SetRootFolderByPath(StringList path)
        {
            return SetRootFolderByPath(path, null);
        }

        /// <summary>
        /// Returns a cached id at once when one exists. Otherwise it walks from the message folder
        /// root. Only the first segment may be a bracketed token, and every other segment must
        /// match exactly one child by DisplayName. When a segment matches zero or several children,
        /// the whole path is handed to EnsureFolder, the resulting folder is stored and cached, and
        /// the method still returns false. A false result can therefore come with a changed
        /// rootFolder.
        /// </summary>
        public bool SetRootFolderByPath(StringList path, string folderType)
        {
            string cacheKey = Email + ":" + path.ToPath();
            if (knownFolderIds.ContainsKey(cacheKey))
            {
                 rootFolder = knownFolderIds[cacheKey];
                 return true;
            }

            var rootId = new FolderId(WellKnownFolderName.MsgFolderRoot);
            var parentFolder = Folder.Bind(Service, rootId);

            bool isFirst = true;
            foreach (var s in path)
            {
                Folder wellKnownFolder = null;
                if (isFirst)
                {
                    // Only the first segment is checked for a token. A bracketed name deeper in
                    // the path is looked up as an ordinary display name.
                    wellKnownFolder = CheckWellKnownFolderId(s);
                }

                isFirst = false;

                if (wellKnownFolder != null)
                {
                    parentFolder = wellKnownFolder;
                }
                else
                {
                    var filter = new SearchFilter.IsEqualTo(FolderSchema.DisplayName, s);
                    // int.MaxValue as the page size asks for all matching children in one request,
                    // so TotalCount can be compared with 1 directly.
                    var fRes = parentFolder.FindFolders(filter, new FolderView(int.MaxValue));
                    if (fRes.TotalCount == 1)
                    {
                        parentFolder = fRes.Folders[0];
                    }
                    else
                    {
                        Log("Unable to find subfodler: " + s + " in " + parentFolder.DisplayName);

                        if (parentFolder != null)
                        {
                            // With no folderType, the new folders take the class of the last
                            // folder found. For example, the path "[Calendar]/Team" with Team
                            // missing creates Team with the Calendar folder's class.
                            parentFolder = EnsureFolder(path, folderType ?? parentFolder.FolderClass);

                            if (parentFolder != null)
                            {
                                rootFolder = parentFolder.Id;
                                knownFolderIds[cacheKey] = rootFolder;
                            }
                        }

                        return false;
                    }
                }
            }

            // Reached only when every segment resolved. The final folder becomes the root, and it
            // is cached under the same key that is checked at the top.
            rootFolder = parentFolder.Id;
            knownFolderIds[cacheKey] = rootFolder;
            return true;
        }

        /// <summary>
        /// Walks the same way as SetRootFolderByPath but creates each missing segment under the
        /// folder found so far, so a deep missing path is built level by level. It neither reads
        /// nor fills the id cache; cacheKey serves only in the error message. An empty path returns
        /// the message folder root.
        /// </summary>
        public Folder EnsureFolder(StringList path, string folderClass)
        {
            string cacheKey = Email + ":" + path.ToPath();

            var rootId = new FolderId(WellKnownFolderName.MsgFolderRoot);
            var parentFolder = Folder.Bind(Service, rootId);

            bool isFirst = true;

            foreach (var s in path)
            {
                Folder wellKnownFolder = null;
                if (isFirst)
                {
                    wellKnownFolder = CheckWellKnownFolderId(s);
                }

                isFirst = false;

                if (wellKnownFolder != null)
                {
                    parentFolder = wellKnownFolder;
                }
                else
                {
                    var filter = new SearchFilter.IsEqualTo(FolderSchema.DisplayName, s);
                    var fRes = parentFolder.FindFolders(filter, new FolderView(int.MaxValue));
                    if (fRes.TotalCount == 1)
                    {
                        parentFolder = fRes.Folders[0];
                    }
                    else
                    {
                        Log("Creating subfolder: " + s + " in " + parentFolder.DisplayName);

                        Folder subFolder = null;

                        // A task folder is created through the TasksFolder type. Every other class
                        // goes on a generic Folder through FolderClass.
                        if (folderClass == "IPF.Task") {
                            subFolder = new TasksFolder(Service);
                        } else {
                            subFolder = new Folder(Service);
                            subFolder.FolderClass = folderClass;
                        }

                        subFolder.DisplayName = s;

                        // The folder must be saved before it becomes the parent, because its Id,
                        // which the next level needs, exists only after Save.
                        subFolder.Save(parentFolder.Id);
                        parentFolder = subFolder;
                    }
                }
            }

            if (parentFolder == null) {
                Log("Error: Cannot create folder: " + cacheKey);
            }

            return parentFolder;
        }

        /// <summary>
        /// Sends contact, appointment and task item classes to their default folders. Any other
        /// class, including null, binds the current RootFolder instead.
        /// </summary>
        public Folder GetFolderForType(string itemType)
        {
            switch (itemType)
            {
                case "IPF.Contact":
                return Folder.Bind(Service, WellKnownFolderName.Contacts);

                case "IPF.Appointment":
                return Folder.Bind(Service, WellKnownFolderName.Calendar);

                case "IPF.Task":
                return Folder.Bind(Service, WellKnownFolderName.Tasks);
            }

            return Folder.Bind(Service, RootFolder);
        }

        /// <summary>
        /// Binds on every call, so each call is a server round trip against whatever RootFolder
        /// currently holds.
        /// </summary>
        public Folder GetExchangeFolder()
        {
            return Folder.Bind(Service, RootFolder);
        }

        /// <summary>
        /// Changing this after Service is built has no effect on the existing ExchangeService.
        /// </summary>
        public ExchangeVersion ExchangeVersion
        {
            get { return exchangeVersion; }
            set { exchangeVersion = value; }
        }

        /// <summary>
        /// Filled from the global options on the first read of Service when unset. The service
        /// built here does not use it.
        /// </summary>
        public TimeZoneInfo TimeZone { get; set; }

        public ExchangeService Service
        {
            get
            {
                if (service == null)
                {
                    if (TimeZone == null)
                    {
                        TimeZone = GO.GetTimeZone();
                    }

                    service = new ExchangeService(ExchangeVersion);
                    service.PreAuthenticate = true;
                    // Bit 32 of the verbose level turns on EWS request, response and debug
                    // tracing, which goes through this instance's Trace method.
                    if ((GO.VerboseLevel & 32) == 32)
                    {
                        service.TraceEnabled = true;
                        service.TraceFlags = TraceFlags.EwsRequest | TraceFlags.EwsResponse | TraceFlags.DebugMessage;
                        service.TraceListener = this;
                    }
                    if (HttpProxy)
                    {
                        if (!(HttpProxyServer.StartsWith("http://") || (HttpProxyServer.StartsWith("https://"))))
                        {
                            HttpProxyServer = "http://" + HttpProxyServer;
                        }
                        Uri _uri = new Uri(HttpProxyServer + ":" + HttpProxyPort.ToString());
                        NetworkCredential _networkCredential = new System.Net.NetworkCredential(HttpProxyUser, HttpProxyPassword);
                        CredentialCache _credentialCache = new CredentialCache();
                        _credentialCache.Add(_uri, "", _networkCredential);
                        _credentialCache.Add(_uri, "Basic", _networkCredential);
                        _credentialCache.Add(_uri, "Digest", _networkCredential);
                        IWebProxy _webProxy = new WebProxy(_uri, false, new string[] { }, _credentialCache);
                        service.WebProxy = _webProxy;
                    }
                }

                return service;
            }
            set
            {
                // Replacing the service skips the lazy setup above, because the getter only builds
                // when the field is null.
                service = value;
            }
        }

        public bool IsConnected
        {
            // Reading this property has side effects. After a successful Connect it calls
            // RefreshToken, which may contact the identity service and replace
            // Service.Credentials.
            get 
            { 
                return isConnected && RefreshToken(); 
            }
        }
        public string LastError { get; set; }

        /// <summary>
        /// Set by the token methods when the inner error message contains their consent error code.
        /// A caller can then pass UserConsentUrl to LaunchBrowserForConsent.
        /// </summary>
        public bool IsUserConsentRequired { get; set; }
        public string UserConsentUrl { get; set; }

        // Auth User
        private AuthenticationResult AcquireUserToken()
        {
            string clientIdPublic = "<CLIENT_ID>";
            string tenantIdPublic = this.TenantId;

            var popt =
                new PublicClientApplicationOptions
                {
                    ClientId = clientIdPublic, TenantId = tenantIdPublic
                };

            pca =
                PublicClientApplicationBuilder
                    .CreateWithApplicationOptions(popt)
                .Build();

            string RedirectUri = "https://www.lorroria.example";
            string Scope = "https://outlook.office365.com/EWS.AccessAsUser.All";

            string[] scopes = new string[] { Scope };

            // The NetworkCredential is used only to turn the plain Password into the SecureString
            // that the username/password flow takes.
            var netUser = new NetworkCredential(User, Password);

            try
            {
                // Wait blocks until the token call finishes. Failures arrive wrapped in an
                // AggregateException, which is why the handler below reads InnerException.
                var authResult = pca.AcquireTokenByUsernamePassword(scopes, User, netUser.SecurePassword).ExecuteAsync();
                authResult.Wait();
                return authResult.Result;
            }
            catch (Exception ex)
            {
                // LastError is set only when there is an inner exception. Otherwise the method
                // returns null and leaves LastError as it was.
                if (ex.InnerException != null)
                {
                    var msg = ex.InnerException.Message;
                    log.Debug(ex.InnerException.Message);
                    // A match on this code builds the consent URL from the client id, redirect URI
                    // and scope, and raises the consent flag for the caller.
                    if (msg.IndexOf("AADSTS65001") != -1)
                    {
                        UserConsentUrl = "https://login.microsoftonline.com/common/oauth2/v2.0/authorize?" +
                            "client_id=" + clientIdPublic +
                            "&response_type=code&" +
                            "redirect_uri=" + RedirectUri +
                            "&response_mode=query" +
                            "&scope=" + Scope +
                            "&state=12345";

                        IsUserConsentRequired = true;
                        LastError = "User consent is required. Please grant permissions for 'LorroRia Synchronizer' in the opened browser window.";
                    }
                    else
                    {
                        LastError = msg;
                    }
                }
            }

            return null;
        }

        // Auth APP
        private AuthenticationResult AcquireTokenForApp()
        {
            string clientIdPublic = "<CLIENT_ID>";
            string tenantIdPublic = this.TenantId;

            const string _passEnc = "<ENCODED_CLIENT_SECRET>";
            var clientSecret = Crypto.Decode(Encoding.ASCII.GetBytes(_passEnc));

            try
            {
                cca =
                    ConfidentialClientApplicationBuilder
                        .Create(clientIdPublic)
                        .WithClientSecret(clientSecret)
                        .WithAuthority(new Uri("https://login.microsoftonline.com/" + tenantIdPublic), true)
                    .Build();

                // The "/.default" scope asks for the permissions already granted to the app
                // registration rather than naming them one by one.
                var authResult = cca.AcquireTokenForClient(new string[] { "https://outlook.office365.com/.default" }).ExecuteAsync();
                authResult.Wait();

                var authRes = authResult.Result;
                appTokenExpiresOn = authRes.ExpiresOn;

                log.Debug("Token acquired, expires on " + appTokenExpiresOn.ToLocalTime().ToString());

                return authResult.Result;
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null)
                {
                    string RedirectUri = "https://www.lorroria.example";
                    string Scope = "https://outlook.office365.com/EWS.AccessAsUser.All";
                    var msg = ex.InnerException.Message;
                    log.Debug(ex.InnerException.Message);
                    // A different error code from the user flow leads to the same consent URL and
                    // message.
                    if (msg.IndexOf("AADSTS7000229") != -1)
                    {
                        UserConsentUrl = "https://login.microsoftonline.com/common/oauth2/v2.0/authorize?" +
                            "client_id=" + clientIdPublic +
                            "&response_type=code&" +
                            "redirect_uri=" + RedirectUri +
                            "&response_mode=query" +
                            "&scope=" + Scope +
                            "&state=12345";

                        IsUserConsentRequired = true;
                        LastError = "User consent is required. Please grant permissions for 'LorroRia Synchronizer' in the opened browser window.";
                    }
                    else
                    {
                        LastError = msg;
                    }
                }
            }


            return null;
        }

        /// <summary>
        /// Chooses the renewal path with the same RBACForApps flag that Connect used to acquire the
        /// token.
        /// </summary>
        public bool RefreshToken()
        {
            var res = false;

            if (RBACForApps) 
            {
                res = RefreshTokenForApp();
            }
            else
            {
                res = RefreshUserToken();
            }

            return res;
        }

        /// <summary>
        /// Renews only within five minutes of expiry. For example, with expiry at 10:00, a call at
        /// 09:54 computes 09:59 and returns true at once, while a call at 09:56 computes 10:01 and
        /// renews. Exceptions from .Result are not caught here and reach the reader of IsConnected.
        /// </summary>
        public bool RefreshTokenForApp()
        {
            bool mustUpdToken = (this.appTokenExpiresOn <= DateTimeOffset.UtcNow.AddMinutes(5));
            if (!mustUpdToken)
            {
                return true;
            }

            var confidentialApp = this.cca as ConfidentialClientApplication;
            // With no confidential client yet, nothing is renewed and the method reports success.
            if (confidentialApp != null)
            {
               var authResult = confidentialApp.AcquireTokenForClient(new string[] { "https://outlook.office365.com/.default" }).ExecuteAsync().Result;
                if (authResult != null)
                {
                    appTokenExpiresOn = authResult.ExpiresOn;
                    log.Debug("Token refreshed, expires on " + appTokenExpiresOn.ToLocalTime().ToString());

                    Service.Credentials = new OAuthCredentials(authResult.AccessToken);
                    return true;
                }
                else
                {
                    log.Debug("Refresh token did not work");
                    return false;
                }
            }

            return true;
        }
        public bool RefreshUserToken()
        {
            // A null client means the user flow was never used, for example with basic
            // credentials, and the method reports success.
            var pca = this.pca as PublicClientApplication;
            if (pca != null)
            {
                string Scope = "https://outlook.office365.com/EWS.AccessAsUser.All";
                string[] scopes = new string[] { Scope };

                AuthenticationResult authResult = null;
                try
                {
                    var accounts = pca.GetAccountsAsync().Result;

                    // Silent acquisition uses the first cached account. Any failure, such as an
                    // empty account cache, is logged and returns false.
                    authResult = pca.AcquireTokenSilent(scopes, accounts.FirstOrDefault()).ExecuteAsync().Result;
                }
                catch (Exception ex)
                {
                    log.Debug("Refresh token did not work: " + ex.Message);
                    return false;
                }
                if (authResult != null)
                {
                    // Credentials are replaced on every successful call, even when the library
                    // returns a still-valid cached token.
                    Service.Credentials = new OAuthCredentials(authResult.AccessToken);
                    return true;
                }
                else
                {
                    log.Debug("Refresh token did not work");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The order matters: protocol settings, then URL, then credentials, then cookies and
        /// impersonation, and only then the test bind. Exceptions from new Uri or from token setup
        /// are not caught here; TestUserConnection catches them.
        /// </summary>
        public bool Connect()
        {
            isConnected = false;
            LastError = "";

            Log("Connecting: " + Url);

            ServicePointManager.Expect100Continue = true;
            if (DisableSsl3)
            {
                ServicePointManager.SecurityProtocol =
                SecurityProtocolType.Tls
                | SecurityProtocolType.Tls11
                | SecurityProtocolType.Tls12;
            }
            else
            {
                ServicePointManager.SecurityProtocol =
                SecurityProtocolType.Ssl3
                | SecurityProtocolType.Tls
                | SecurityProtocolType.Tls11
                | SecurityProtocolType.Tls12;
            }

            Service.Url = new Uri(Url);

            if (string.IsNullOrEmpty(TenantId))
            {
                Service.Credentials = new WebCredentials(User, Password, Domain);
            }
            else
            {
                AuthenticationResult authRes = null;

                if (this.RBACForApps)
                {
                    authRes = AcquireTokenForApp();
                }
                else
                {
                    authRes = AcquireUserToken();
                }

                // LastError already holds whatever the token method recorded, or an empty string
                // if it set nothing.
                if (authRes == null)
                {
                    log.Debug("Connection error: " + LastError);
                    isConnected = false;
                    return isConnected;
                }

                Service.Credentials = new OAuthCredentials(authRes.AccessToken);

                if (RBACForApps)
                {
                    // For the app flow, User is the mailbox to act as. A differing Email below
                    // replaces this impersonation.
                    Service.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, User);
                }
            }
            
            Service.CookieContainer = new CookieContainer();

            if (!String.IsNullOrEmpty(Email))
            {
                // Impersonation is skipped when Email equals User, or starts with User@Domain,
                // ignoring case. For example, User u, Domain d and Email "u@d" count as the same
                // mailbox.
                if ((Email.ToLower() == User.ToLower())
                     ||
                   (Email.ToLower().StartsWith(User.ToLower() + "@" + Domain)))
                {
                    log.DebugFormat("Skip impersonation: users match: {0} == {1}", User + "@" + Domain, Email);
                }
                else
                {
                    Service.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, Email);
                }
                // The header is added only when absent. On a reused Service, the value from the
                // first Connect therefore stays.
                if (!Service.HttpHeaders.ContainsKey("X-AnchorMailbox"))
                {
                    Service.HttpHeaders.Add("X-AnchorMailbox", Email);
                }
            }
            else
            {
                if (!Service.HttpHeaders.ContainsKey("X-AnchorMailbox"))
                {
                    Service.HttpHeaders.Add("X-AnchorMailbox", User);
                }
            }

            try
            {
                // Binding the message folder root is the actual connectivity check. It uses the
                // field, which the Service reads above have already built.
                var rootFolder = Folder.Bind(service, WellKnownFolderName.MsgFolderRoot);

                isConnected = rootFolder != null;

                if (rootFolder == null)
                {
                    LastError = "Root folder not found for user: " + Email;
                }
            }
            catch(Exception e)
            {
                log.Debug("Connection error: " + e.Message);
                isConnected = false;
                LastError = e.Message;
                Exception innerException = e.InnerException;
                // Adds every nested inner message on its own line, so LastError carries the full
                // exception chain.
                while (innerException != null)
                {
                    LastError += "\n" + innerException.Message;
                    innerException = innerException.InnerException;
                }
            }

            // Returns the property rather than the field, so a successful OAuth connect also runs
            // RefreshToken once before reporting.
            return IsConnected;
        }

        /// <summary>
        /// Logs the whole tree from Root, with items, through FindChildFolders. It uses the service
        /// field directly, so Service must already be built, for example by Connect.
        /// </summary>
        public void DumpFolders()
        {
            var root = Folder.Bind(service, WellKnownFolderName.Root);

            Log("Root: " + root);

            FindChildFolders(root.Id);

            Log("Find done");
        }

        /// <summary>
        /// Pages through items 50 at a time by moving the view offset until the server reports no
        /// more. The total count is logged only on the first page.
        /// </summary>
        public void FindFolderItems(FolderId parentId)
        {
            var iv = new ItemView(50);

            FindItemsResults<Item> iSet = null;

            do
            {
                iSet = service.FindItems(parentId, iv);

                if (iSet.TotalCount > 0 && iv.Offset == 0)
                {
                    Log("Items found: " + iSet.TotalCount);
                }

                foreach (var i in iSet.Items)
                {
                    Log("I: " + i.Subject + " C:" + i.ItemClass);
                }

                iv.Offset += 50;

            } while (iSet.MoreAvailable);
        }

        public void FindChildFolders(FolderId parentId)
        {
            // Lists the child folders before logging this folder's items, then recurses into each
            // child.
            var folderSearchResult = service.FindFolders(parentId, new FolderView(int.MaxValue));

            FindFolderItems(parentId);

            foreach (var folder in folderSearchResult.Folders)
            {
                Log("Folder: " + folder.DisplayName);
                try
                {
                    // A failure inside one subtree is logged and skipped so the other siblings are
                    // still listed. A failure listing the starting folder propagates.
                    FindChildFolders(folder.Id);
                }
                catch (Exception e)
                {
                    Log("Exception: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Logs each redirect and then applies the same absolute-https rule as Autodiscover.
        /// </summary>
        private static bool ValidateRedirectionUrlCallback(string url)
        {
            Log("ValidateRedirectionUrlCallback: " + url);
            return AutodiscoverRedirectionCallback(url);
        }

        /// <summary>
        /// Autodiscovery of Email sets Service.Url. Any exception is logged and gives false, and
        /// Service.Url is left as it was.
        /// </summary>
        public bool Discover()
        {
            try
            {
                Log("Discover: " + Email);
                Service.AutodiscoverUrl(Email, ValidateRedirectionUrlCallback);
                Log("URL: " + Service.Url);
            }
            catch (Exception e)
            {
                Log("Exception: " + e.Message);
                return false;
            }
            return true;
        }

        public static bool TestUserConnection(UserSyncSettings uss, out string errorMessage)
        {
            return TestUserConnection(GlobalOptions.SharedInstance, uss, out errorMessage);
        }

        /// <summary>
        /// Builds a throwaway connector from the stored settings and runs Connect. The proxy
        /// properties are not copied, so the test connects without them. The error text comes from
        /// LastError when Connect returns false, or from the exception message when it throws.
        /// </summary>
        public static bool TestUserConnection(GlobalOptions go, UserSyncSettings uss, out string errorMessage)
        {
            ExchangeConnector ad = new ExchangeConnector(go);

            ad.ExchangeVersion = uss.ExchangeSugarSyncSettings.ExchangeConnectionSettings.ExchangeVersion;
            ad.DisableSsl3 = uss.ExchangeSugarSyncSettings.ExchangeConnectionSettings.DisableSsl3;
            ad.Url = uss.ExchangeSugarSyncSettings.ExchangeConnectionSettings.Url;
            ad.Domain = uss.ExchangeSugarSyncSettings.ExchangeConnectionSettings.Domain;
            ad.TenantId = uss.ExchangeSugarSyncSettings.ExchangeConnectionSettings.TenantId;
            ad.RBACForApps = uss.ExchangeSugarSyncSettings.ExchangeConnectionSettings.RBACforApps;
            ad.User = uss.ExchangeSugarSyncSettings.ExchangeConnectionSettings.User;
            ad.Password = uss.ExchangeSugarSyncSettings.ExchangeConnectionSettings.Password;
            ad.Email = uss.ExchangeUserId;

            errorMessage = string.Empty;

            try
            {
                if (ad.Connect())
                {
                    return true;
                }
                else
                {
                    errorMessage = ad.LastError;
                }
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
            }

            return false;
        }
        
        public bool CopyTo(Item item, string folderPath, bool move)
        {
            // Backslashes become forward slashes before StringList.FromPath splits the path, so
            // both separator styles give the same segments.
            var path = new ExchangeFolder() { Path = new StringList() };
            path.Path.FromPath(folderPath.Replace('\\', '/'));
            // Missing folders are created as mail folders of class IPF.Note. The result is false
            // only when EnsureFolder returns null.
            var parentFolder = this.EnsureFolder(path.Path, "IPF.Note");

            if (parentFolder != null)
            {
                if (move)
                {
                    item.Move(parentFolder.Id);
                }
                else
                {
                    item.Copy(parentFolder.Id);
                }

                return true;
            }

            return false;
        }

        // ITraceListener implementation
        void ITraceListener.Trace(string traceType, string traceMessage)
        {
            log.Debug("------------------------------------------------------------------------");
            log.Debug(traceType + "\n" + traceMessage);
            log.Debug("------------------------------------------------------------------------");
        }
    }
}
