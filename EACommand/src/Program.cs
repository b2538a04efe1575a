/*
 * Parses slash-style switches into shared static fields, then carries out one maintenance command
 * against a named synchronization configuration. The commands cover editing the user list,
 * importing users from an Active Directory group, Autodiscover, replaying journal errors, writing
 * undo scripts, resetting last-sync times, setting an option, and starting or stopping the
 * service. They also cover dumping, deleting, importing and touching items through an Exchange or
 * CRM adapter. Main runs ParseCommandLine first, so every handler reads fields that parsing has
 * already filled. Most commands return before any adapter exists; only dump, delete, import,
 * deletefolders, touch and unrecognised commands reach AttachExchange or AttachCrm, which set the
 * shared adapter and isConnected that the item methods rely on. The exit code is 1 for bad
 * arguments, -1 for a caught exception or a setoption call without /override, -2 when no
 * connection was made, and 0 otherwise.
 */
using VALRABEX.Common;
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using Microsoft.Exchange.WebServices.Data;
using VALRABEX.Sync.Settings;
using VALRABEX.Sync.Journal;
using VALRABEX.Sync.Processor;
using VALRABEX.Common.Locale;
using VALRABEX.Sync;
using StringList = VALRABEX.Sync.StringList;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Diagnostics;
using VALRABEX.Common.Model;
using VALRABEX.Common.Sync;
using System.Text;
using System.Threading;
using Microsoft.Exchange.WebServices.Autodiscover;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices;
using System.Net.NetworkInformation;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.Security.Authentication;
using System.Runtime.CompilerServices;
using System.Linq;
using System.Reflection;

namespace EACommand {
   partial class Program {
      /// <summary>
      /// Configuration name passed to every ExchangeSugarSyncSettings.Load call and built into the
      /// log file name; it keeps this default unless /config is given.
      /// </summary>
      static string testConfiguration = "TestConfiguration";
      /// <summary>
      /// Set only by /e. It makes Main attach the Exchange adapter instead of the CRM one, and it
      /// picks the Exchange branches in dump, delete, touch, import and JSON reading.
      /// </summary>
      static bool isExchange = false;
      static bool consoleVerbose = false;
      static bool dumpIds = false;
      static bool dumpCategories = false;
      /// <summary>
      /// Raw /override text. AttachCrm and AttachExchange apply it to the adapter options, and
      /// SetOption splits it as "name=value".
      /// </summary>
      static string overrideOptionValues = "";
      /// <summary>
      /// When set by /id, dump and delete work on that one item instead of a file or a whole
      /// module; fastarchive also receives it.
      /// </summary>
      static string itemId = null;
      /// <summary>
      /// Set by AttachCrm or AttachExchange; Main returns -2 when it is still false after the
      /// command ran without an exception.
      /// </summary>
      static bool isConnected = false;
      static bool moveToDeletedItems = false;
      /// <summary>
      /// Lower bound given to GetItemsByType by DumpItems; it stays DateTime.MinValue when /since
      /// is missing or cannot be parsed.
      /// </summary>
      static DateTime since = DateTime.MinValue;
      /// <summary>
      /// Set of requested field names from /fields, keyed by name with a dummy value; DumpItems
      /// tests membership with ContainsKey.
      /// </summary>
      static Hashtable fields = new Hashtable();
      static SynchAdapter adapter = null;
      static ExchangeSugarSyncSettings SyncSettings = null;
      /// <summary>
      /// Filled by the ProcessJournalError callback while Resync reads the journal, then replayed
      /// in read order.
      /// </summary>
      static ArrayList resyncArray = new ArrayList();

      /// <summary>
      /// Writer that the ProcessJournalEntry callback writes to, so GenerateUndoScript must open it
      /// before starting the journal read.
      /// </summary>
      static StreamWriter undoFileSW = null;
      /// <summary>
      /// Optional set of source ids read from the /undofilter file; when it has any entries, only
      /// journal entries whose source id is listed are undone.
      /// </summary>
      static Dictionary<string, string> undoFilterIds = new Dictionary<string, string>();
      /// <summary>
      /// Source and target ids of every New or AutoCreate entry already handled, used to skip
      /// repeated targets.
      /// </summary>
      static Dictionary<string, string> processedIds = new Dictionary<string, string>();
      /// <summary>
      /// Maps a delete command line that has no /id to the CRLF-joined target ids belonging to it;
      /// the second pass of GenerateUndoScript writes each group to its own id file.
      /// </summary>
      static Dictionary<string, string> undoLines = new Dictionary<string, string>();

      /// <summary>
      /// Counters that ProcessJournalEntry updates and GenerateUndoScript prints in its summary
      /// line.
      /// </summary>
      static int undoJournalLines = 0;
      static int undoJournalNewLines = 0;
      static int undoJournalNewExchangeLines = 0;
      static int undoJournalNewCrmLines = 0;
      static int undoJournalDuplicateEntries = 0;

      /// <summary>
      /// Stays null until Main calls LogUtil.InitLogging after parsing succeeds, so nothing that
      /// runs during ParseCommandLine can write to the log.
      /// </summary>
      static ILog log;
      static string userName;
      static string moduleName;
      static string folderPath;
      static string fieldNames;
      static string ioFileName;
      static string undoFilterFileName;
      static string command;
      static string sugarURL;
      static string adServer;
      static string adUser;
      static string adPassword;
      static string adGroup;
      static string deProperty;
      static string eUserName;
      static string cUserName;
      static string password;
      static UtilStorage utilStorage;


      /// <summary>
      /// Works in two phases: every argument is matched and stored in a static field, then the
      /// stored values are checked against what the chosen command needs. It returns false for an
      /// empty argument list, for an argument that does not match, or when any check fails; Main
      /// then prints the usage text and exits with 1. Later switches overwrite earlier ones.
      /// </summary>
      private static bool ParseCommandLine(string[] args) {
         if (args.Length == 0)
            return false;

         int i = 0;
         while (true) {
            // The pattern is not anchored and .+ is greedy, so the value is everything after the
            // colon that follows the letters: "/file:C:\out.json" yields key "/file" and value
            // "C:\out.json".
            Match mt = Regex.Match(args[i], 
               @"(/[a-z]+)([:](.+))*", RegexOptions.IgnoreCase);
            string key = "";
            string value = "";

            // Match.Length is the length of the matched text and is zero only when nothing
            // matched.
            if (mt.Length == 0) 
               return false;

            // These tests compare the length of the matched text, not a group count. Any match is
            // at least two characters, so the key is always set. For "/ids" the length is 4 but
            // group 3 did not succeed, so the value stays "".
            if (mt.Length > 1)
               key = mt.Groups[1]?.ToString() ?? "";

            if (mt.Length > 3)
               value = mt.Groups[3]?.ToString() ?? "";

            // Keys are lower-cased, so "/Config:x" and "/config:x" are handled the same way; flag
            // switches ignore any value that follows them.
            switch (key.ToLower()) {
               case "/u":
                  userName = value;
                  break;

               case "/ue":
                  eUserName = value;
                  break;

               case "/uc":
                  cUserName = value;
                  break;

               case "/m":
               case "/module":
                  moduleName = value;
                  break;

               case "/fields":
                  fieldNames = value;
                  // Names are split on commas and not trimmed, so "a, b" stores "a" and " b". The
                  // special value "*" is handled in DumpItems by comparing fieldNames itself.
                  string[] fields2 = fieldNames.Split(',');
                  for (int j = 0; j < fields2.Length; j++)
                     fields[fields2[j]] = "1";
                  break;

               case "/file":
                  ioFileName = value;
                  break;

               case "/undofilter":
                  undoFilterFileName = value;
                  break;

               case "/c":
                  // Lower-cased here so that every command comparison in this class can use
                  // lowercase literals.
                  command = (value ?? "").ToLower();
                  break;

               case "/folder":
                  folderPath = value;
                  break;

               case "/e":
                  isExchange = true;
                  break;

               case "/verbose":
                  consoleVerbose = true;
                  break;

               case "/ids":
                  dumpIds = true;
                  break;

               case "/categories":
                  dumpCategories = true;
                  break;

               case "/config":
                  testConfiguration = value;
                  break;

               case "/override":
                  overrideOptionValues = value;
                  break;

               case "/movetodeleteditems":
                  moveToDeletedItems = true;
                  break;

               case "/id":
                  itemId = value;
                  break;

               case "/adserver":
                  adServer = value;
                  break;

               case "/aduser":
                  adUser = value;
                  break;

               case "/adpassword":
                  adPassword = value;
                  break;

               case "/adgroup":
                  adGroup = value;
                  break;

               case "/adproperty":
                  deProperty = value;
                  break;

               case "/p":
                  password = value;
                  break;

               case "/since":
                  // On failure TryParse leaves since at DateTime.MinValue, so the dump falls back
                  // to the whole module after printing a warning.
                  if (! DateTime.TryParse(value, out since))
                     Console.WriteLine("warning: can not parse date string: " + value);
                  break;

               case "/back":
                  // back, rules and serviceId are declared further down, next to the reset,
                  // setoption and service code that reads them.
                  back = value;
                  break;

               case "/rules":
                  rules = value;
                  break;

               case "/serviceid":
                  serviceId = value;
                  break;

               case "/demo":
                  // Sets a static flag on SynchAdapter during parsing, before any adapter is
                  // created.
                  SynchAdapter.DemoMode = true;
                  break;

               default:
                  // GlobalOptions has already been reloaded from the same arguments in Main, so
                  // switches it knows are accepted silently; other keys only produce a warning and
                  // parsing continues.
                  if (!GlobalOptions.IsKnownCmdOption(key))
                     Console.WriteLine("warning: unknown option: " + key);
                  break;
            }

            i++;
            // An empty argument list was rejected above, so reading args[0] on the first pass is
            // within range.
            if (i == args.Length)
               break;
         }
         bool ok = true;

         // explain and test skip every check below, so they need neither a user nor a module.
         if (command == "explain"
            ||command == "test")
         {
            return true;
         }

         // fastarchive also skips every check and relies only on the configuration name and /id.
         if (command == "fastarchive") {
            return true;
         }

         // When /u is missing, the commands not listed here take the first user of the
         // configuration: its Exchange id when /e is given, otherwise its CRM id, and sugarURL is
         // then resolved from the settings. The listed commands either work across all users or
         // take their names from /ue and /uc.
         if (string.IsNullOrEmpty(userName)) {
            if (command != "resync"
               && command != "undo"
               && command != "addusers"
               && command != "adduser"
               && command != "deleteuser"
               && command != "listusers"
               && command != "reset"
               && command != "start"
               && command != "stop"
               && command != "setoption")
            {
               ExchangeSugarSyncSettings sss =
                  ExchangeSugarSyncSettings.Load(testConfiguration);

               if (sss != null && sss.UserSyncSettings.Count > 0) {
                  if (isExchange)
                     userName = sss.UserSyncSettings[0].ExchangeUserId;
                  else {
                     userName = sss.UserSyncSettings[0].SugarUserId;
                     sugarURL = CrmBackendFactory.Factory.GetCrmServerIdentity(sss);
                  }

                  UtilStorage sessionStorage =UtilStorage.CreateStorage(
                        Path.Combine(GlobalOptions.SharedInstance.ResolveDataPath(testConfiguration),
                           "session.json"));
               }else{
                  // Reached when the configuration cannot be loaded or contains no users.
                  Console.Error.WriteLine(
                     "error: user name is neither set nor found in configuration");
                  ok = false;
               }
            }
         }

         // adduser needs an existing configuration plus both /ue and /uc; each failed check prints
         // its own error, so several errors can appear at once.
         if (command == "adduser") {
            ExchangeSugarSyncSettings sss = ExchangeSugarSyncSettings.Load(testConfiguration);
            if (sss != null) {
               if (string.IsNullOrEmpty(eUserName)){
                  Console.Error.WriteLine("error: Exchange user name is not set");
                  ok = false;
               }
               if(string.IsNullOrEmpty(cUserName)) {
                  Console.Error.WriteLine("error: CRM user name is not set");
                  ok = false;
               }
            } else { 
               Console.Error.WriteLine("error: configuration '" + testConfiguration + "' is not found");
               ok = false;
            }
         }

         // deleteuser needs the configuration and at least one of /ue and /uc.
         if(command == "deleteuser") {
            ExchangeSugarSyncSettings sss = ExchangeSugarSyncSettings.Load(testConfiguration);
            if(sss != null) {
               if(string.IsNullOrEmpty(eUserName) && string.IsNullOrEmpty(cUserName)) {
                  Console.Error.WriteLine("error: either Exchange user name or CRM user name or both must be set");
                  ok = false;
               }
            }else{
               Console.Error.WriteLine("error: configuration '" + testConfiguration + "' is not found");
               ok = false;
            }
         }

         // listusers only needs the configuration to load; the handler loads it again when it
         // runs.
         if (command == "listusers") {
            ExchangeSugarSyncSettings sss = ExchangeSugarSyncSettings.Load(testConfiguration);
            if(sss == null) {
               Console.Error.WriteLine("error: configuration '" + testConfiguration + "' is not found");
               ok = false;
            }
         }

         // addusers needs the Active Directory group and the directory property that supplies the
         // new user names.
         if(command == "addusers") {
            ExchangeSugarSyncSettings sss = ExchangeSugarSyncSettings.Load(testConfiguration);
            if(sss != null) {
               if (string.IsNullOrEmpty(adGroup)) {
                  Console.Error.WriteLine("error: active directory group is not set");
                  ok = false;
               }
               if(string.IsNullOrEmpty(deProperty)) {
                  Console.Error.WriteLine("error: active directory property for user name is not set");
                  ok = false;
               }
            }else{ 
               Console.Error.WriteLine("error: configuration '" + testConfiguration + "' is not found");
               ok = false;
            }
         }

         // A module is required by dump, delete, import, touch and unrecognised commands; every
         // other command is listed here or returned earlier.
         if (string.IsNullOrEmpty(moduleName)
               && command != "resync"
               && command != "deletefolders"
               && command != "info"
               && command != "undo"
               && command != "adduser"
               && command != "addusers"
               && command != "deleteuser"
               && command != "listusers"
               && command != "autodiscover"
               && command != "reset"
               && command != "start"
               && command != "stop"
               && command != "setoption")
         {
            Console.Error.WriteLine("error: module name is not set");
            ok = false;
         }

         // import and dump
         if (command == "dump" || command == "import" || command == "info" || command == "undo")
         {
            // dump, import, info and undo need /file. delete treats it as optional (single id, id
            // file or whole module), and resync falls back to the journal error file.
            if (string.IsNullOrEmpty(ioFileName)) {
               Console.Error.WriteLine("error: file name is not set");
               ok = false;
            }
         }

         // dump also needs /fields; "/fields:*" selects every field of the module.
         if (command == "dump")
            if (string.IsNullOrEmpty(fieldNames)) {
               Console.Error.WriteLine("error: field names are not set");
               ok = false;
            }

         // import and dump from Exchange
         if (command == "import" || command == "dump") {
            // Exchange import and dump need /folder because AttachExchange sets the connector's
            // root folder from it.
            if (isExchange && string.IsNullOrEmpty(folderPath)) {
               Console.Error.WriteLine("error: folder is not set");
               ok = false;
            }
         }

         // Flushes the error lines before Main writes the usage text to standard output.
         Console.Error.Flush();
         return ok;
      }

      /// <summary>
      /// Called by Main whenever ParseCommandLine returns false, just before it exits with 1.
      /// </summary>
      static void PrintUsage() {
         Console.WriteLine("eacommand [options]");
         Console.WriteLine("  /e           Exchange command (default is CRM)");
         Console.WriteLine("  /config:     synchronization configuration name");
         Console.WriteLine("  /u:          user name. If not set, 1st user from config is used");
         Console.WriteLine("  /p:          password. May be required for Autodiscover");
         Console.WriteLine("  /m:          module name");
         Console.WriteLine("  /fields:     fields of the item to dump, comma separated");
         Console.WriteLine("  /file:       input or output file name");
         Console.WriteLine("  /folder:     exchange folder name ");
         Console.WriteLine("  /c:          command name (dump, delete, import, explain, test, info,");
         Console.WriteLine("               adduser, deleteuser, listusers, addusers, autodiscover, reset,");
         Console.WriteLine("               stop, start, setoption)");
         Console.WriteLine("  /verbose:    log to console");
         Console.WriteLine("  /ids         dump item ids");
         Console.WriteLine("  /categories  dump Exchange item categories");
         Console.WriteLine("  /override    option1=value1,option2=value2");
         Console.WriteLine("  /movetodeleteditems  move to Deleted Items");

         Console.WriteLine("\nCommand specific switches:");
         Console.WriteLine("  adduser");
         Console.WriteLine("    /ue:         Exchange user name");
         Console.WriteLine("    /uc:         CRM user name");
         Console.WriteLine("  deleteuser");
         Console.WriteLine("    /ue:         Exchange user name");
         Console.WriteLine("    /uc:         CRM user name");
         Console.WriteLine("  addusers");
         Console.WriteLine("    /adgroup:    Active Directory group");
         Console.WriteLine("    /adproperty: Directory Entry property to use for the name of new users.");
         Console.WriteLine("                 E.g.: sAMAccountName, userPrincipalName, mail");
         Console.WriteLine("    /adserver:   Active Directory server");
         Console.WriteLine("    /aduser:     Active Directory user name");
         Console.WriteLine("    /adpassword: Active Directory password");
         Console.WriteLine("  reset");
         Console.WriteLine("    /rules:      Comma separated list of TemplateIds, e.g. SynchContactsE2S. If not set then all rules are processed.");
         Console.WriteLine("    /back:       Number of days to rewind or DateTime as 2016-01-01T05:12:45. Default is 2000-01-01");
         Console.WriteLine("    /u:          user name. If not set then all users are processed");
         Console.WriteLine("  start, stop");
         Console.WriteLine("    /serviceId:  name of a tenant in the cloud environment (optional).");
         Console.WriteLine("  setoption");
         Console.WriteLine("    /serviceId:  name of a tenant in the cloud environment.");
         Console.WriteLine("    /config:     synchronization configuration name");
			Console.WriteLine("    /override    option=value");
      }

      /// <summary>
      /// Writes the executable path and the arguments to the debug log. Password values of /p and
      /// /adpassword are masked after the colon, matched without regard to case ("/P:abc" becomes
      /// "/P:***"), and arguments containing spaces are quoted. It needs log to be initialised, so
      /// Main calls it only after InitLogging.
      /// </summary>
      static void LogCommandLine(string[] args) {
         string cmd = Assembly.GetExecutingAssembly().Location;
         foreach (string s in args) {
            string n = s;
            if (s.StartsWith("/p:", StringComparison.OrdinalIgnoreCase)
               || s.StartsWith("/adpassword:", StringComparison.OrdinalIgnoreCase))
               n = s.Substring(0, s.IndexOf(':') + 1) + "***";
            else if (s.Contains(" "))
               n = "\"" + s + "\"";

            cmd += " " + n;
         }
         log.Debug(cmd);
      }

      static int Main(string[] args) {
         // Invariant culture is set before parsing, so /since, /back, imported dates and every
         // written timestamp use the same format on any machine.
         ResMgr.ForceLocalResources = true;
         Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
         // Reloaded from the raw arguments before parsing, because the default branch of
         // ParseCommandLine asks GlobalOptions which switches it knows.
         GlobalOptions.Reload(args);

         if (!ParseCommandLine(args)) {
            PrintUsage();
            return 1;
         }

         // Format has no placeholders here, so the name is a plain concatenation: "/config:Sales"
         // gives "commandSales.log".
         string logFileName = 
            string.Format("command" + testConfiguration + ".log");
            
         log = LogUtil.InitLogging(logFileName, consoleVerbose);
         if (consoleVerbose) {
            Console.WriteLine("Log redirected to:" + logFileName);
         }

         LogCommandLine(args);

         // Each command from here up to setoption loads its own configuration and returns 0
         // whatever its outcome, for example when Autodiscover fails; none of them creates an
         // adapter.
         if (command == "fastarchive")
         {
            FastArchive fa = new FastArchive();
            fa.DoFastArchive(testConfiguration, itemId);
            return 0;
         }

         if (command == "autodiscover") {
            Autodiscover();
            return 0;
         }

         if (command == "adduser") {
            AddUser();
            return 0;
         }

         if(command == "deleteuser") {
            DeleteUser();
            return 0;
         }

         if (command == "listusers") {
            ListUsers();
            return 0;
         }

         if ( command == "addusers" ) {
            AddUsers();
            return 0;
         }

         if (command == "explain") {
            DumpOptions();
            return 0;
         }

         if (command == "info") {
            WriteConnectionInfoToFile();
            return 0;
         }

         if (command == "undo") {
            GenerateUndoScript();
            return 0;
         }

         if (command == "resync") {
            Resync();
            return 0;
         }

         if (command == "test") {
            RunTest();
            return 0;
         }

         if (command == "reset") {
            ResetLastSyncTime();
            return 0;
         }

         if (command == "start") {
            StartService();
            return 0;
         }

         if (command == "stop") {
            StopService();
            return 0;
         }

         if(command == "setoption") {
            // setoption needs "name=value" in /override; without it the process exits with -1 and
            // SetOption is not called.
            if (String.IsNullOrEmpty(overrideOptionValues)) {
               Console.Error.WriteLine("error: specify option name and value in /override switch");
               return -1;
            }
            SetOption();
            return 0;
         }

         // Only the item commands get this far. They need the configuration loaded into
         // SyncSettings, which AttachCrm and AttachExchange read their connection settings from.
         ResMgr.ForceLocalResources = true;
         SyncSettings =
            ExchangeSugarSyncSettings.Load(testConfiguration);

         // A processor is given the template info for these settings and handed to
         // CrmBackendFactory.ProcessorInit before any adapter is attached.
         SyncProcessor p = new SyncProcessor();
         p.TemplateInfo = ExchangeSyncTemplatesInfo.Load(SyncSettings);
         p.SyncSettings = SyncSettings;
         CrmBackendFactory.Factory.ProcessorInit(p);

         // Exceptions from attaching or from the command are logged, written to standard error and
         // turned into exit code -1.
         try {
            if (isExchange) {
               AttachExchange();
            } else {
               AttachCrm();
            }

            switch (command) {
               case "dump":
                  DumpItems();
                  break;

               case "delete":
                  DeleteItems();
                  break;

               case "import":
                  ImportItems();
                  break;

               case "deletefolders":
                  DeleteExchangeFolders();
                  break;

               case "touch":
                  TouchItems();
                  break;
               
               default:
                  // An unrecognised command only prints this message, so the exit code still
                  // depends on whether the attach step connected.
                  Console.WriteLine("error: unknown command: " + command);
                  break;
            }
         } catch (Exception e) {
            log.Error(e.Message);
            Console.Error.WriteLine(e.Message);
            return -1;
         }

         if (!isConnected)
            return -2;

         return 0;
      }

      // dump info json
      static void WriteConnectionInfoToFile() {
         // Writes indented JSON to /file with MailUser and CrmUser taken from the first configured
         // user, and Mail and Crm holding the serialized connection settings objects. A
         // configuration that cannot be loaded produces "{}".
         ExchangeSugarSyncSettings ss = ExchangeSugarSyncSettings.Load(testConfiguration);

         Dictionary<string, object> infoObject = new Dictionary<string, object>();
         if (ss != null && ss.UserSyncSettings.Count > 0) {
            infoObject.Add("MailUser", ss.UserSyncSettings[0].ExchangeUserId);
            infoObject.Add("CrmUser", ss.UserSyncSettings[0].SugarUserId);
         }

         if (ss != null) {
            infoObject.Add("Mail", ss.ExchangeConnectionSettings);
            infoObject.Add("Crm", ss.CrmConnectionSettings);
         }

         // write file
         
         var jsonSerializer = new JsonSerializer();

         var sw = new StreamWriter(ioFileName);
         var jtw = new JsonTextWriter(sw);
         jtw.Formatting = Formatting.Indented;

         jsonSerializer.Serialize(jtw, infoObject);
         // Closing the StreamWriter flushes the serialized text to the file.
         sw.Close();
      }

      /// <summary>
      /// Uses /u and /p. On success it prints three lines: the external EWS URL, the CAS version,
      /// and the Exchange version derived from that build number. On failure the userDN out value
      /// is what gets logged and printed as the error, and it returns false, although Main still
      /// exits with 0.
      /// </summary>
      static bool Autodiscover() {
         GetUserSettingsResponse userSettings;
         string userDN;
         if (ExchangeConnector.Autodiscover(
               userName, password, out userDN, out userSettings)) {
				string serverName =
					userSettings.Settings[UserSettingName.ExternalEwsUrl]?.ToString();
				string buildVersion =
					userSettings.Settings[UserSettingName.CasVersion]?.ToString();

            Console.Out.WriteLine(serverName);

            Console.Out.WriteLine(buildVersion);

            // An empty string is passed when the server reports no CAS version.
            Console.Out.WriteLine(
               ExchangeConnector.GetExchangeVersionFromBuildNumber(buildVersion??"").ToString()??"");

            return true;
         }

         log.Error(userDN);
         Console.Error.WriteLine("autodiscover: error: " + userDN);

         return false;
      }

      /// <summary>
      /// Adds each candidate unless an existing user already has the same CRM id or the same
      /// Exchange id; an existing (a, x) pair blocks a new (a, y). Users added earlier in the same
      /// batch are already in the list, so a later duplicate in the batch counts as existing. The
      /// configuration is saved only when at least one user was added, and the summary count
      /// includes the new users.
      /// </summary>
      static void AddUsersImpl(List<UserSyncSettings> newUsers) {
         int addCount = 0;
         int existCount = 0;
         ExchangeSugarSyncSettings sss = ExchangeSugarSyncSettings.Load(testConfiguration, true);

         foreach (UserSyncSettings newUser in newUsers) {
            UserSyncSettings uss = sss.UserSyncSettings.Find(x => x.SugarUserId == newUser.SugarUserId || x.ExchangeUserId == newUser.ExchangeUserId);
            if (uss == null) {
               // Links the user back to the settings object it now belongs to, before it is added
               // and saved.
               newUser.ExchangeSugarSyncSettings = sss;
               sss.UserSyncSettings.Add(newUser);
               addCount++;
               Console.Out.WriteLine("New User added: " + newUser);
            } else {
               existCount++;
               Console.Out.WriteLine("User already exists: " + uss);
            }
         }
         if(addCount > 0)
            sss.Save(testConfiguration);

         Console.Out.WriteLine("\nSUMMARY: added=" + addCount + ", exist=" + existCount + ", count=" + sss.UserSyncSettings.Count);
      }

      /// <summary>
      /// Wraps the /ue and /uc pair in a one-item list; ParseCommandLine has already checked that
      /// both names are set.
      /// </summary>
      static void AddUser() {
         List<UserSyncSettings> users =  new List<UserSyncSettings>();
         UserSyncSettings newUser = new UserSyncSettings() { ExchangeUserId = eUserName, SugarUserId =  cUserName };
         users.Add(newUser);
         AddUsersImpl(users);
      }

      /// <summary>
      /// With both names given, only an exact pair matches. With one name given, the other
      /// comparison uses the unset null value, so a user matches through whichever name was
      /// supplied. Only the first match is removed and saved; nothing is printed when no user
      /// matches.
      /// </summary>
      static void DeleteUser() {
         ExchangeSugarSyncSettings sss = ExchangeSugarSyncSettings.Load(testConfiguration, true);
         if (sss != null) {
            UserSyncSettings foundUser = null;

            if (!string.IsNullOrEmpty(eUserName) && !string.IsNullOrEmpty(cUserName)) {
               foundUser = sss.UserSyncSettings.Find(x => x.SugarUserId == cUserName && x.ExchangeUserId == eUserName);
            } else {
               foundUser = sss.UserSyncSettings.Find(x => x.SugarUserId == cUserName || x.ExchangeUserId == eUserName);
            }

            if(foundUser != null) {
               sss.UserSyncSettings.Remove(foundUser);
               sss.Save(testConfiguration);
               Console.Out.WriteLine("User deleted: " + foundUser);
            }
         }
      }

      /// <summary>
      /// Prints one tab-separated line per user, Exchange id first and CRM id second, followed by
      /// the total.
      /// </summary>
      static void ListUsers() {
         ExchangeSugarSyncSettings sss = ExchangeSugarSyncSettings.Load(testConfiguration, true);
         if (sss != null) {
            foreach (UserSyncSettings uss in sss.UserSyncSettings) {
               Console.Out.WriteLine(uss.ExchangeUserId + "\t" + uss.SugarUserId);
            }

            Console.Out.WriteLine("\nSUMMARY: count=" + sss.UserSyncSettings.Count);
         } 
      }

      /// <summary>
      /// Connects to the current domain, to /adserver, or to /adserver with /aduser and
      /// /adpassword, depending on which are set. It then finds groups named /adgroup and collects
      /// their user members. Each enabled member becomes a user whose Exchange and CRM ids are both
      /// the value of the /adproperty directory attribute. Any exception is logged and printed, and
      /// no users are added.
      /// </summary>
      static void AddUsers() {
         try {
            List<UserSyncSettings> newUsers = new List<UserSyncSettings>();
            PrincipalContext pc = null; 
            
            if (String.IsNullOrEmpty(adServer))
               pc = new PrincipalContext(ContextType.Domain);
            else if(String.IsNullOrEmpty(adUser))
               pc = new PrincipalContext(ContextType.Domain, adServer);
            else
               pc = new PrincipalContext(ContextType.Domain, adServer, adUser, adPassword??"");

            GroupPrincipal gp = new GroupPrincipal(pc);
            // Setting Name makes the principal a query-by-example filter for PrincipalSearcher.
            gp.Name = adGroup;

            using (var searcher = new PrincipalSearcher(gp)) {
               using (PrincipalSearchResult<Principal> results = searcher.FindAll()) {
                  foreach (var result in results.OfType<GroupPrincipal>()) {
                     foreach (var member in result.Members.OfType<UserPrincipal>()) {
                        DirectoryEntry de = member.GetUnderlyingObject() as DirectoryEntry;
                        string pName = GetDEProperty(de, deProperty);
                        int flags = Convert.ToInt32(GetDEProperty(de, "userAccountControl"));
                        // Bit 0x2 of userAccountControl is the Active Directory account-disabled
                        // flag. Enabled users whose chosen property is empty are skipped without a
                        // message.
                        if ((flags & 2) <= 0) {
                           if (!string.IsNullOrEmpty(pName)) {
                              UserSyncSettings newUser = new UserSyncSettings { ExchangeUserId = pName, SugarUserId = pName };
                              newUsers.Add(newUser);
                           }
                        } else {
                           Console.Out.WriteLine("User is disabled in Active Directory: " + pName);
                        }
                     }
                  }
               }
            }

            AddUsersImpl(newUsers);
         }catch(Exception x) {
            log.Error(x);
            Console.Error.WriteLine(x.Message);
         } 
      }

      /// <summary>
      /// Returns the first value of the property as a string, or "" when the entry lacks the
      /// property or its first value is null.
      /// </summary>
      static string GetDEProperty(DirectoryEntry de, string pName) {
         if (de.Properties.Contains(pName)) {
            return de.Properties[pName][0]?.ToString() ?? "";
         }
         return "";
      }

      static void AttachCrm() {
         // The adapter is created for the parsed or defaulted user name, and the connection counts
         // as made whenever the factory returns an adapter.
         adapter = CrmBackendFactory.Factory.CreateCrmAdapter(SyncSettings.CrmConnectionSettings, userName, true);
         isConnected = (adapter != null);

         // do not touch modified fields
         ((ToolContextOptions)adapter.AdapterOptions).Add("DontUseModSyncItems", "y");
         // Override values are applied after the fixed option above.
         adapter.AdapterOptions.ApplyOverrideOptionValues(overrideOptionValues);
      }

      /// <summary>
      /// Builds the connector from the configuration's Exchange connection settings, but uses the
      /// /u user name as the mailbox Email. Exceptions from Connect are swallowed; a failure is
      /// reported through LastError and leaves adapter unset. On success the connector's root
      /// folder becomes /folder, converted with StringList.FromPath using '/' as the separator.
      /// </summary>
      static void AttachExchange() {
         ExchangeConnector ec = 
            new ExchangeConnector
            {
               ExchangeVersion = SyncSettings.ExchangeConnectionSettings.ExchangeVersion,
               Url = SyncSettings.ExchangeConnectionSettings.Url,
               Domain = SyncSettings.ExchangeConnectionSettings.Domain,
               Password = SyncSettings.ExchangeConnectionSettings.Password,
               User = SyncSettings.ExchangeConnectionSettings.User,
               Email = userName,
               HttpProxy = SyncSettings.ExchangeConnectionSettings.HttpProxy,
               HttpProxyUser = SyncSettings.ExchangeConnectionSettings.HttpProxyUser,
               HttpProxyPassword = SyncSettings.ExchangeConnectionSettings.HttpProxyPassword,
               HttpProxyServer = SyncSettings.ExchangeConnectionSettings.HttpProxyServer,
               HttpProxyPort = SyncSettings.ExchangeConnectionSettings.HttpProxyPort,
               DisableSsl3 = SyncSettings.ExchangeConnectionSettings.DisableSsl3
            };

         try {
            isConnected = ec.Connect();
         } catch (Exception) {
         }

         if(isConnected) {
            ExchangeAdapter ea = new ExchangeAdapter(ec);
            StringList sList = new StringList();
            sList.FromPath(folderPath, '/');
            ea.Connector.SetRootFolderByPath(sList);

            adapter = ea;
            adapter.AdapterOptions.ApplyOverrideOptionValues(overrideOptionValues);
         } else {
            Console.WriteLine("Error connecting to exchange: " + ec.LastError);
         }
      }

      /// <summary>
      /// Takes items from one of three sources: the /id item, an id file whose name starts with
      /// "UndoIds" (one id per line, as GenerateUndoScript writes them), or every item of the
      /// module returned for /since. Each item becomes a string dictionary inside {"Name": module,
      /// "Items": [...]}, the same shape ReadItemsFromJson reads back, and the result is written as
      /// indented JSON.
      /// </summary>
      static void DumpItems() {
         Dictionary<string, object> dict = new Dictionary<string, object>();
         dict.Add("Name", moduleName);
         ArrayList itemsArray = new ArrayList();
         dict.Add("Items", itemsArray);

         ArrayList items;

         if (!string.IsNullOrEmpty(itemId)) {
            // dump one item only
            items = new ArrayList();

            DataItem item = adapter.GetItemById(moduleName, itemId);
            if (item != null) {
               items.Add(item);
            } else {
               // When the /id item is missing, the item list stays empty and a file with an empty
               // Items array is still written.
               Console.Out.WriteLine("Item not found: " + ioFileName + "," + itemId);
            }
         } else if (!string.IsNullOrEmpty(ioFileName) && ioFileName.StartsWith("UndoIds")) {
            // dump from undofile
            items = new ArrayList();

            string[] lines = File.ReadAllLines(ioFileName);

            int k = 1;
            foreach (string lineIn in lines) {
               string line = (lineIn ?? "").Trim();

               if (string.IsNullOrEmpty(line))
                  continue;

               DataItem item = adapter.GetItemById(moduleName, line);
               if (item != null) {
                  items.Add(item);
                  // k counts only non-empty lines while lines.Length counts every line, so with
                  // blank lines the progress never reaches the total.
                  Console.Out.WriteLine("Dumped " + k + " of " + lines.Length);
               } else {
                  Console.Out.WriteLine("Item not found: " + ioFileName + "," + line);
               }
               k++;
            }
         } else {
            items = adapter.GetItemsByType(moduleName, "", since);
         }

         foreach (DataItem itemIn in items) {
            DataItem item = itemIn;

            // Items flagged Dirty are fetched again by id before their fields are read.
            if (item.Dirty) {
               item = adapter.GetItemById(moduleName, item.Id);
            }
            Dictionary<string, string> itemDict = new Dictionary<string, string>();
            itemsArray.Add(itemDict);

            // For CRM a backend hook may add its own entries. For Exchange the categories of the
            // EWS item stored under "_Item" are joined with bare commas, so Red and Blue become
            // "Red,Blue".
            if (!isExchange) {
               CrmBackendFactory.Factory.OnItemDump(ioFileName, item, itemDict);
            } else if (isExchange) {
               // categories
               StringBuilder sb = new StringBuilder();

               Microsoft.Exchange.WebServices.Data.Item wsItem =
                  item["_Item"] as Microsoft.Exchange.WebServices.Data.Item;
               string d = "";
               foreach (string cat in wsItem.Categories) {
                  sb.Append(d);
                  sb.Append(cat);
                  d = ",";
               }

               itemDict.Add("Categories", sb.ToString());
            }

            if (dumpIds) {
               itemDict.Add("id", item.Id);
               // The timestamp is converted to UTC and formatted with the invariant culture Main
               // set.
               itemDict.Add("timestamp", item.LastModificationTime.ToUniversalTime().ToString() ?? "");
            }

            foreach (ModuleField mf in item.Module.fields) {
               // A field is dumped when it is listed in /fields or when /fields is "*". A CRM
               // formatting exception leaves the value "" and is only logged at debug level.
               if (fields.ContainsKey(mf.name) || fieldNames == "*") {
                  string s = "";

                  object o = item[mf.name];

                  if (isExchange) {
                     s = OnExchangeFieldDump(mf.name, o);
                  } else {
                     try {
                        s = CrmBackendFactory.Factory.OnFieldDump(mf, o)?.ToString() ?? "";
                     } catch (Exception e) {
                        log.Debug("Failed to read field " + mf.name + " of " + o);
                        log.Debug(e.Message);
                     }
                  }

                  itemDict.Add(mf.name, s);
               }
            }

            // Only applies when account_name is named explicitly; with "*" the raw field is kept.
            // account_id must also be among the dumped keys, because it is read with the
            // dictionary indexer, and account_name is then replaced by the name of the referenced
            // Accounts item.
            if (!isExchange
               && moduleName == "Contacts"
               && fields.ContainsKey("account_name"))
            {
               itemDict["account_name"] = "";

               string acc_id = itemDict["account_id"];
               if (!string.IsNullOrEmpty(acc_id)) {
                  DataItem acc = adapter.GetItemById("Accounts", acc_id);
                  if (acc != null)
                     itemDict["account_name"] = acc["name"]?.ToString() ?? "";
               }
            }

         }

         //dump items to json

         var jsonSerializer = new JsonSerializer();

         string fileName2 = ioFileName;
         if (ioFileName.StartsWith("UndoIds")) {
            fileName2 = fileName2 + "."+userName+".json";
         }
         var sw = new StreamWriter(fileName2); ;
         var jtw = new JsonTextWriter(sw);

         jtw.Formatting = Formatting.Indented;

         jsonSerializer.Serialize(jtw, dict);
         sw.Close();
      }

      static void DeleteItems() {
         if (isExchange) {
            DeleteExchangeItems();
         } else {
            DeleteCrmItems();
         }
      }

      /// <summary>
      /// Has the same three modes as the dump: one /id, an id file with one id per line (blank
      /// lines skipped), or every item of the module. In file mode a failure on one id is printed
      /// and the loop continues. With five ids, one already gone and one throwing, the summary
      /// reads "3 : of 5 items deleted from CRM".
      /// </summary>
      static void DeleteCrmItems() {
         if (!string.IsNullOrEmpty(itemId)) {
            DataItem item = adapter.GetItemById(moduleName, itemId);
            if (item != null) {
               adapter.DeleteItem(item);
            }
            return;
         } else if (!string.IsNullOrEmpty(ioFileName)) {
            string[] lines = File.ReadAllLines(ioFileName);

            int k = 1;
            int okCounter = 0;
            foreach (string lineIn in lines) {
               string line = (lineIn ?? "").Trim();

               if (string.IsNullOrEmpty(line))
                  continue;

               Console.WriteLine("Deleting C " + k);
               log.Debug("Deleting C: " + k + ":" + line);
               k++;

               try {
                  DataItem item = adapter.GetItemById(moduleName, line);
                  if (item != null) {
                     adapter.DeleteItem(item);
                     okCounter++;
                  } else {
                     Console.WriteLine("Already deleted");
                     log.Debug("Already deleted");
                  }
               } catch (Exception x) {
                  log.Debug("Err: " + x.Message);
                  Console.WriteLine("Err: " + x.Message);
               }
            }

            log.Debug(okCounter + " : of " + (k - 1) + " items deleted from CRM");
            Console.WriteLine(okCounter + " : of " + (k - 1) + " items deleted from CRM");
         } else {
            // The whole-module mode ignores /since and passes DateTime.MinValue.
            ArrayList items = adapter.GetItemsByType(moduleName, "", DateTime.MinValue);

            foreach (DataItem item in items)
               try {
                  adapter.DeleteItem(item);
               } catch (Exception) {
                  log.Debug("Failed to delete item: " + item.Id);
               }
         }

      }

      /// <summary>
      /// The ids are EWS item ids. Items are hard-deleted unless /movetodeleteditems moves them to
      /// Deleted Items. Appointments are deleted with SendToNone, so no cancellation is sent to
      /// attendees. Without /id or /file, every item in the connector's root folder is deleted.
      /// </summary>
      static void DeleteExchangeItems() {
         DeleteMode dm =
            DeleteMode.HardDelete;
         if(moveToDeletedItems)
            dm = DeleteMode.MoveToDeletedItems;

         if (!string.IsNullOrEmpty(itemId)) {
            Microsoft.Exchange.WebServices.Data.Item ewsItem;
            ewsItem = Microsoft.Exchange.WebServices.Data.Item.Bind(
               ((adapter as ExchangeAdapter).Connector).Service
               , new ItemId(itemId));
            if(ewsItem != null) {
               if (ewsItem is Appointment)
                  (ewsItem as Appointment).Delete(dm,
                     SendCancellationsMode.SendToNone);
               else
                  ewsItem.Delete(dm);
            }
            return;
         } else if (!string.IsNullOrEmpty(ioFileName)) {
            string[] lines = File.ReadAllLines(ioFileName);

            int k = 1;
            int okCounter = 0;
            foreach (string lineIn in lines) {
               string line = (lineIn ?? "").Trim();

               if (string.IsNullOrEmpty(line))
                  continue;

               Console.WriteLine("Deleting E " + k);
               log.Debug("Deleting E: " + k + ":" + line);
               k++;

               try {
                  Microsoft.Exchange.WebServices.Data.Item item = Microsoft.Exchange.WebServices.Data.Item.Bind(
                        ((adapter as ExchangeAdapter).Connector).Service
                        , new ItemId(line));

                  if (item != null) {
                     if(item is Appointment)
                        (item as Appointment).Delete(dm, 
                           SendCancellationsMode.SendToNone);
                     else
                        item.Delete(dm);
                     okCounter++;
                  } else {
                     Console.WriteLine("Already deleted");
                     log.Debug("Already deleted");
                  }
               } catch (Exception x) {
                  log.Debug("Err: " + x.Message);
                  Console.WriteLine("Err: " + x.Message);
               }
            }

            log.Debug(okCounter + " : of " + (k - 1) + " items deleted from Exchange");
            Console.WriteLine(okCounter + " : of " + (k - 1) + " items deleted from Exchange");
         } else {
            Folder rootFolder = Folder.Bind(
               ((adapter as ExchangeAdapter).Connector).Service
               , ((adapter as ExchangeAdapter).Connector).RootFolder);
            // One FindItems call with a page size of 0x7fff (32767) is made, so only that many
            // items are handled per run; a larger folder needs another run.
            ItemView iv = new ItemView(0x7fff);
            iv.PropertySet = PropertySet.IdOnly;

            foreach (Microsoft.Exchange.WebServices.Data.Item item in
                     rootFolder.FindItems(iv)) {
               if (item is Appointment)
                  (item as Appointment).Delete(dm,
                     SendCancellationsMode.SendToNone);
               else
                  item.Delete(dm);
            }
         }
      }

      /// <summary>
      /// Makes items look changed: for Exchange each root-folder item gets "M" appended to its
      /// subject ("Agenda" becomes "AgendaM", and another run gives "AgendaMM"), and for CRM each
      /// item of the module is saved unchanged.
      /// </summary>
      static void TouchItems() {
         if (isExchange) {
            TouchExchangeItems();
         } else {
            TouchCrmItems();
         }
      }

      static void TouchExchangeItems() {
         Folder rootFolder =
            Folder.Bind(((adapter as ExchangeAdapter).Connector).Service,
            ((adapter as ExchangeAdapter).Connector).RootFolder);
         ItemView iv = new ItemView(0x7fff);
         iv.PropertySet = PropertySet.FirstClassProperties;
         foreach (Microsoft.Exchange.WebServices.Data.Item item in
                  rootFolder.FindItems(iv)) {
            item.Subject += "M";
            (adapter as ExchangeAdapter).UpdateItem(item, false);
         }
      }

      static void TouchCrmItems() {
         foreach (DataItem item in adapter.GetItemsByType(moduleName, "", DateTime.MinValue)) {
         	adapter.SaveItem(item);
         }
      }

      /// <summary>
      /// FindFolders with a FolderView returns the root folder's direct subfolders, up to 32767 of
      /// them, and each is hard-deleted; the root folder itself stays.
      /// </summary>
      static void DeleteExchangeFolders() {
         Folder rootFolder =
            Folder.Bind(((adapter as ExchangeAdapter).Connector).Service,
            ((adapter as ExchangeAdapter).Connector).RootFolder);
         FolderView fv = new FolderView(0x7fff);
         fv.PropertySet = PropertySet.IdOnly;

         foreach (Folder folder in rootFolder.FindFolders(fv))
            folder.Delete(DeleteMode.HardDelete);
      }

      /// <summary>
      /// Reads items from the JSON written by DumpItems and saves each through the adapter. For
      /// Exchange an item's Categories value is placed in the adapter option ExchangeAssignCategory
      /// just before its save. The option is only overwritten when Categories is present, so an
      /// item without it is saved with the value left by the previous item.
      /// </summary>
      static void ImportItems() {
         foreach (DataItem item 
               in ReadItemsFromJson(adapter.GetInfoFor(moduleName), ioFileName)) {
            if (isExchange) {
               if (item.ContainsKey("Categories")) {
                  ((ToolContextOptions)adapter.AdapterOptions)["ExchangeAssignCategory"] = 
                     (string)item["Categories"];
               }
            } else {
               CrmBackendFactory.Factory.OnItemImport(ioFileName, item);
            }

            // A dumped "id" (present when /ids was used for the dump) is copied into item.Id
            // before saving.
            if (item.ContainsKey("id")) {
               item.Id = item["id"]?.ToString() ?? "";
            }

            adapter.SaveItem(item);

            // With /ids, each saved item prints "user,id", using the id the item holds after
            // SaveItem.
            if (dumpIds) {
               Console.Out.WriteLine(userName + "," + item.Id);
            }
         }
      }

      /// <summary>
      /// Expects a root object with an "Items" array of objects, and stores each property's JSON
      /// value as a string. For Exchange, attachment names become paths next to the JSON file, and
      /// a Start or End value of "today" becomes the current time. For CRM, every Date or DateTime
      /// field with a value is converted to a UTC string.
      /// </summary>
      static ArrayList ReadItemsFromJson(ModuleInfo mi, string fileName) {
         ArrayList al = new ArrayList();

         var sr = new StreamReader(fileName);
         var jtr = new JsonTextReader(sr);
         var jsonSerializer = new JsonSerializer();
         var dict =
            jsonSerializer.Deserialize(jtr) as JObject;

         var array = dict.Property("Items").Value as JArray;
         for (int i = 0; i < array.Count; i++) {
            var itemJO = array[i] as JObject;
            var item1 = new DataItem(mi, null, DateTime.MinValue);
            foreach (JProperty jp in itemJO.Properties()) {
               item1[jp.Name] = itemJO.Property(jp.Name).Value.ToString();
               if (isExchange) {
                  if (jp.Name == "Attachments") {
                     string attachmentList = item1[jp.Name] as string;
                     // A comma- or semicolon-separated list is rebuilt as comma-separated full
                     // paths: with the file in C:\in, "a.pdf;b.doc" becomes
                     // "C:\in\a.pdf,C:\in\b.doc". An empty list is left as it is.
                     if (attachmentList.Length > 0) {
                        string attachmentPaths = "";
                        // "Expandify"
                        foreach (string attachmentName in attachmentList.Split(',', ';')) {
                           string attachmentPath = Path.Combine(Path.GetDirectoryName(fileName), attachmentName);
                           if (attachmentPaths != "")
                              attachmentPaths += ",";
                           attachmentPaths += attachmentPath;
                        }
                        item1[jp.Name] = attachmentPaths;
                     }
                  }

                  if (jp.Name == "Start") {
                     // "today" in both Start and End yields an item that starts now and lasts one
                     // hour, formatted with the invariant culture.
                     if ((item1[jp.Name]?.ToString()??"").Equals("today"))
                        item1[jp.Name] = DateTime.Now.ToString();
                  }
                  
                  if (jp.Name == "End") {
                     if ((item1[jp.Name]?.ToString() ?? "").Equals("today"))
                        item1[jp.Name] = DateTime.Now.AddHours(1).ToString();
                  }
               }
            }

            if (!isExchange) {
               foreach (ModuleField mf in mi.fields) {
                  if (item1.ContainsKey(mf.name)) {
                     // Convert.ToDateTime reads an unspecified time as local before
                     // ToUniversalTime shifts it, so 10:00 on a UTC+2 machine is stored as 08:00.
                     if ((mf.GetFieldType() == ModuleField.FieldType.Date ||
                         mf.GetFieldType() == ModuleField.FieldType.DateTime) &&
                         !string.IsNullOrEmpty(item1[mf.name]?.ToString())) {
                        DateTime dt =
                           Convert.ToDateTime(item1[mf.name]);
                        item1[mf.name] =
                           dt.ToUniversalTime().ToString() ?? "";
                     }
                  }
               }
            }
            al.Add(item1);
         }

         return al;
      }

      /// <summary>
      /// Without /file, reads journal.errors.txt from the configuration's data folder. The file is
      /// first renamed with a timestamp, so errors written during the resync go to a new file, and
      /// its ".json" companion is deleted. The collected error entries are replayed one at a time
      /// with SyncProcessor.DoItemSync, between IterationsInit and IterationsFinish.
      /// </summary>
      static void Resync() {
         if (String.IsNullOrEmpty(ioFileName)) {
            ExchangeSugarSyncSettings ch =
               ExchangeSugarSyncSettings.Load(testConfiguration);

            if (ch != null) {
               ioFileName =
                  ch.ResolveDataItemPath("journal.errors.txt");

               if (!File.Exists(ioFileName)) {
                  Console.Error.WriteLine("error: file " + ioFileName + " does not exist");
                  return;
               }

               // Every ".txt" in the path gets the stamp, so "journal.errors.txt" becomes
               // "journal.errors.<yyyy-MM-dd HH-mm-ss>.txt".
               string newFileName = ioFileName.Replace(".txt",
                  "." + DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + ".txt");

               File.Move(ioFileName, newFileName);
               File.Delete(ioFileName + ".json");

               ioFileName = newFileName;
            } else {
               Console.Error.WriteLine("error: configuration '" + testConfiguration + "' is not found");
               return;
            }
         }

         TabDelimitedFile tfile = new TabDelimitedFile(ioFileName);

         if (tfile != null) {
            tfile.AttachRead();

            // The callback runs once per journal row and only collects matching rows; all syncing
            // happens after the file is closed.
            tfile.ReadNew(new ReadCallback(ProcessJournalError));

            tfile.Close();

            // The static stop flag is cleared before the iteration session starts.
            SyncProcessor.StopIterations = false;
            SyncProcessor.IterationsInit(testConfiguration, false, false);

            for (int i = 0; i < resyncArray.Count; i++) {
               StringDictionary sd = resyncArray[i] as StringDictionary;
               // The scope column must have at least two ':'-separated parts; the first two are
               // passed on, the same parts ProcessJournalEntry reads as the Exchange and CRM user
               // names.
               string[] splitted = sd[JournalEntry.COL_SCOPE].Split(':');

               string adapterName = "Exchange";
               if (sd[JournalEntry.COL_DIRECTION] == "S2E") {
                  // For an S2E entry the source is taken as the registered repository that is not
                  // "Exchange", using the second key and falling back to the first, so at least
                  // two repositories must be registered. Every other direction uses Exchange as
                  // the source.
                  adapterName = RepositoryInfo.knownRepositories.Keys.ToArray()[1];
                  if (adapterName == "Exchange")
                     adapterName = RepositoryInfo.knownRepositories.Keys.ToArray()[0];
               }


               string entryDescription = adapterName + ";" + sd[JournalEntry.COL_FROMMOD] + ";" +
                  splitted[0] + ";" + splitted[1] + ";" + sd[JournalEntry.COL_FROMID];

               Console.WriteLine("Resync: " + (i + 1) + " of " + resyncArray.Count + "\n" + entryDescription);
               SyncProcessor.DoItemSync(
                  adapterName, sd[JournalEntry.COL_FROMMOD], sd[JournalEntry.COL_FROMID],
                     splitted[0], splitted[1]);
            }

            SyncProcessor.IterationsFinish();
         } else {
            Console.Error.WriteLine("error: failed to open journal file");
         }
      }

      /// <summary>
      /// Keeps only rows whose action is Error and that name both a source id and a source module,
      /// since DoItemSync needs both.
      /// </summary>
      static void ProcessJournalError(StringDictionary fields) {
         if (fields[JournalEntry.COL_ACTION] == "Error"
               && !string.IsNullOrEmpty(fields[JournalEntry.COL_FROMID])
               && !string.IsNullOrEmpty(fields[JournalEntry.COL_FROMMOD])) {
            resyncArray.Add(fields);
         }
      }

      /// <summary>
      /// Each line of the filter file is used as it stands, without trimming, so a blank line adds
      /// an empty key.
      /// </summary>
      static void ReadUndoFilterIds() {
         if (undoFilterFileName == null)
            return;

         string[] ids = File.ReadAllLines(undoFilterFileName);
         foreach (string s in ids) {
            undoFilterIds[s] = "1";
         }
      }

      /// <summary>
      /// Writes two scripts to the working folder. UndoSync.cmd has one delete command with /id for
      /// each item created by sync. UndoSyncSplit.cmd has one command per distinct target user,
      /// folder, module and configuration, each pointing at an UndoIds_N.txt file of ids. Those id
      /// files use the one-id-per-line format that the dump and delete commands read.
      /// </summary>
      static void GenerateUndoScript() {
         ReadUndoFilterIds();

         TabDelimitedFile tfile = new TabDelimitedFile(ioFileName);

         if (tfile != null) {
            undoFileSW = new StreamWriter("UndoSync.cmd");

            tfile.AttachRead();

            tfile.ReadNew(new ReadCallback(ProcessJournalEntry));

            undoFileSW.Close();

            // second pass

            undoFileSW = new StreamWriter("UndoSyncSplit.cmd");

            int i = 1;
            foreach (String s in undoLines.Keys) {
               // N counts from 1 in dictionary enumeration order, and files of the same name from
               // a previous run are overwritten.
               string fn = "UndoIds_" + i + ".txt";
               undoFileSW.WriteLine(s + " /file:" + fn);
               using (StreamWriter ids = new StreamWriter(fn)) {
                  ids.Write(undoLines[s] as string);
                  ids.Close();
               }
               i++;
            }

            undoFileSW.Close();

            Console.WriteLine(
               "{0} journal lines processed, {1} items scheduled for removal ({2} from Exchange and {3} from CRM, {4} duplicates)",
               undoJournalLines, undoJournalNewLines,
               undoJournalNewExchangeLines, undoJournalNewCrmLines,
               undoJournalDuplicateEntries);
         } else {
            Console.Error.WriteLine("error: failed to open journal file");
         }
      }

      /// <summary>
      /// Only New and AutoCreate rows count, because those record items that sync created and an
      /// undo must delete. A row whose target id was seen already, or whose target module differs
      /// from /m, goes to the else branch and is reported and counted as a repeat. An S2E row
      /// produces "eacommand.exe /c:delete /e "/u:&lt;scope 0&gt;" "/folder:&lt;scope 2&gt;"
      /// /m:&lt;module&gt; "/config:&lt;name&gt;" /id:&lt;target id&gt;"; any other direction uses
      /// scope 1 as the CRM user and has no /e or /folder.
      /// </summary>
      static void ProcessJournalEntry(StringDictionary fields) {
         undoJournalLines++;

         if (fields[JournalEntry.COL_ACTION] == "New" || fields[JournalEntry.COL_ACTION] == "AutoCreate") {
            if (undoFilterIds.Keys.Count > 0) {
               if (!undoFilterIds.ContainsKey(fields[JournalEntry.COL_FROMID]))
                  return;
            }

            if (!processedIds.ContainsKey(fields[JournalEntry.COL_TOID])
                  && (string.IsNullOrEmpty(moduleName) || fields[JournalEntry.COL_TOMOD] == moduleName)) {
               undoJournalNewLines++;
               undoFileSW.WriteLine("rem " + fields[JournalEntry.COL_TIMESTAMP] + " " +
                                    fields[JournalEntry.COL_NAME]);
               string cmdLine = "eacommand.exe /c:delete";
               string[] scope = fields[JournalEntry.COL_SCOPE].Split(':');
               if (fields[JournalEntry.COL_DIRECTION] == "S2E") {
                  cmdLine += " /e";
                  cmdLine += " \"/u:" + scope[0] + "\"";
                  cmdLine += " \"/folder:" + scope[2] + "\"";
                  undoJournalNewExchangeLines++;
               } else {
                  cmdLine += " \"/u:" + scope[1] + "\"";

                  undoJournalNewCrmLines++;
               }

               cmdLine += " /m:" + fields[JournalEntry.COL_TOMOD];
               cmdLine += " \"/config:" + testConfiguration + "\"";

               // The grouping key is the command without /id, and ids are joined with CRLF, which
               // matches the one-id-per-line format of the delete and dump file modes.
               if (undoLines.ContainsKey(cmdLine)) {
                  undoLines[cmdLine] += "\r\n" + fields[JournalEntry.COL_TOID];
               } else {
                  undoLines[cmdLine] = fields[JournalEntry.COL_TOID];
               }

               cmdLine += " /id:" + fields[JournalEntry.COL_TOID] + "";

               undoFileSW.WriteLine(cmdLine);
            } else {
               Console.WriteLine("Repeating ID: " + fields[JournalEntry.COL_TOID]);
               undoJournalDuplicateEntries++;
            }
            // Marking the source id as well means a later row that targets an item this run
            // already saw as a source, such as a copy synced back the other way, is skipped.
            processedIds[fields[JournalEntry.COL_FROMID]] = "";
            processedIds[fields[JournalEntry.COL_TOID]] = "";
         }
      }

      /// <summary>
      /// Writes one scenario's sync settings as Markdown. Top-level settings get a folder heading
      /// with a backslash path, and nested settings are written as blockquote lines with a single
      /// "&gt;" at any depth. The icon is "sync to" for template ids ending in S2E and "sync from"
      /// otherwise, and each level ends with a blank line.
      /// </summary>
      static void DumpSyncItemSetting(TextWriter os, SyncItemSettingsList sisl, int depth) {
         foreach (SyncItemSetting sis in sisl) {
            string pre = ">";
            if (depth == 0) {
               pre = "";
               os.WriteLine("Folder: `{0}`", sis.ExchangeFolder.Path.ToPath('\\'));
               os.WriteLine("");
            }

            string image = "![](Scenarios/media/SyncFrom16.png)";
            if (sis.TemplateId.EndsWith("S2E"))
               image = "![](Scenarios/media/SyncTo16.png)";

            os.WriteLine(pre + "{0} **{1}**", image, sis.Name);
            os.WriteLine(pre);
            os.WriteLine(pre + "{0}", sis.Comment);
            os.WriteLine(pre);

            if (sis.ChildItems.Count > 0) {
               DumpSyncItemSetting(os, sis.ChildItems, depth + 1);
            }
         }
         os.WriteLine("");
      }

      /// <summary>
      /// HTML counterpart of the Markdown writer: each level is a definition list, and child
      /// settings are nested inside their parent's dd element.
      /// </summary>
      static void DumpSyncItemSettingHtml(TextWriter os, SyncItemSettingsList sisl, int depth) {
         os.WriteLine("<dl>");
         foreach (SyncItemSetting sis in sisl) {
            if (depth == 0) {
               os.WriteLine("<p>Folder: <code>{0}</code></p><br>\n", sis.ExchangeFolder.Path.ToPath('\\'));
            }

            string image = "<img src='SyncFrom16.png'/>";
            if (sis.TemplateId.EndsWith("S2E"))
               image = "<img src='SyncTo16.png'/>";

            os.WriteLine("<dt>{0}<strong>{1}</strong></dt>\n\n", image, sis.Name);
            os.WriteLine("<dd>{0}", sis.Comment);

            if (sis.ChildItems.Count > 0) {
               DumpSyncItemSettingHtml(os, sis.ChildItems, depth + 1);
            }

            os.WriteLine("</dd>");
         }

         os.WriteLine("</dl><br><br>");
      }

      /// <summary>
      /// Creates or truncates Scenarios.md in the working folder and writes each common scenario
      /// found under the templates root. A scenario file that fails to load gets a "not found" line
      /// instead.
      /// </summary>
      static void DumpScenarios() {
         using (Stream dirStream = File.Open("Scenarios.md", FileMode.Create))
         using (TextWriter os = new StreamWriter(dirStream)) {

            List<SyncFileInfo> common =
               GlobalOptions.SharedInstance.GetCommonScenariosList(GlobalOptions.SharedInstance.TemplatesRoot);

            foreach (SyncFileInfo sfi in common) {
               string fileName = sfi.Path;

               CommonSyncSettings css = CommonSyncSettings.Load(fileName);
               if (css != null) {
                  os.WriteLine("## {0}", css.Id);
                  os.WriteLine(css.Comment);

                  DumpSyncItemSetting(os, css.SyncItemSettings, 0);
               } else {
                  os.WriteLine("Scenario not found: {0}", fileName);
               }
            }
         }
      }

      /// <summary>
      /// Same walk as DumpScenarios, but writes scenarios.html with HTML headings and definition
      /// lists.
      /// </summary>
      static void DumpScenariosHtml() {
         using (Stream dirStream = File.Open("scenarios.html", FileMode.Create))
         using (TextWriter os = new StreamWriter(dirStream)) {
            os.WriteLine("<html><body>");

            List<SyncFileInfo> common =
               GlobalOptions.SharedInstance.GetCommonScenariosList(GlobalOptions.SharedInstance.TemplatesRoot);

            foreach (SyncFileInfo sfi in common) {
               string fileName = sfi.Path;

               CommonSyncSettings css = CommonSyncSettings.Load(fileName);
               if (css != null) {
                  os.WriteLine("<h2>{0}</h2>{1}<br>", css.Id, css.Comment);

                  DumpSyncItemSettingHtml(os, css.SyncItemSettings, 0);
               } else {
                  os.WriteLine("Scenario not found: {0}", fileName);
               }
            }

            os.WriteLine("</body></html>");
         }
      }

      /// <summary>
      /// Returns as many dashes as the string has characters; it builds Markdown separator rows,
      /// where "**Exchange:Contacts**" (21 characters) gives 21 dashes.
      /// </summary>
      static string border(string str) {
         StringBuilder sb = new StringBuilder();
         for (int j = 0; j < str.Length; j++)
            sb.Append("-");
         return sb.ToString();
      }

      /// <summary>
      /// Right-pads with spaces up to length and leaves longer strings unchanged: ("ab", 5) gives
      /// "ab   ".
      /// </summary>
      static string padSpaces(string str, int length) {
         StringBuilder sb = new StringBuilder(str);
         for (int j = str.Length; j < length; j++)
            sb.Append(" ");
         return sb.ToString();
      }

      /// <summary>
      /// Writes Rules.md with one two-column table per template, pairing source and destination
      /// fields for each destination field of the template's bound conversion rules. Templates
      /// whose rules cannot be bound are reported on standard error and skipped.
      /// </summary>
      static void DumpRules() {
         using (Stream dirStream = File.Open("Rules.md", FileMode.Create))
         using (TextWriter os = new StreamWriter(dirStream)) {
            ConversionInfo rules =
               CrmBackendFactory.Factory.ProcessorInit(null);

            ExchangeSyncTemplatesInfo templates =
               ExchangeSyncTemplatesInfo.Load(ExchangeSyncTemplatesInfo.templatesInfoPath);
            foreach (ExchangeSyncTemplate template in templates.Templates) {
               // Rules are looked up by source module, destination module, a direction key made of
               // the adapter names joined by "2" ("A" to "B" gives "A2B"), and the template id.
               ConversionRules cr =
                  rules[template.FromModule, template.ToModule, template.FromAdapter + "2" + template.ToAdapter, template.Id];

               ModuleInfo fromMi =
                  RepositoryInfo.knownRepositories[template.FromAdapter][template.FromModule];
               ModuleInfo toMi =
                  RepositoryInfo.knownRepositories[template.ToAdapter][template.ToModule];

               if (cr == null) {
                  Console.Error.WriteLine(
                     "Error binding template: " + template.Id + ". Template ignored.");
                  continue;
               }

               os.WriteLine("## {0}", template.DisplayNameText);
               os.WriteLine("");
               os.WriteLine(template.DescriptionText);
               os.WriteLine("");

               string fromAdapter = string.Format("**{0}:{1}**", template.FromAdapter, template.FromModule);
               string toAdapter = string.Format("**{0}:{1}**", template.ToAdapter, template.ToModule);

               os.WriteLine("{0} | {1}", fromAdapter, toAdapter);
               os.WriteLine("{0} | {1}", border(fromAdapter), border(toAdapter));

               foreach (DestinationField df in cr.forFields) {
                  StringList fromFields = new StringList();
                  StringList toFields = new StringList();

                  // A copy rule maps one source field to one destination field. For an expression
                  // rule, the fields are found by searching the script text for each module field
                  // name in single or double quotes, so unquoted references are not listed. Any
                  // other rule type yields a row with both sides empty.
                  if (df.rule is CopyRule) {
                     toFields.Add(df.name);
                     fromFields.Add((df.rule as CopyRule).srcField);
                  } else if (df.rule is ExprRule) {
                     ExprRule er = df.rule as ExprRule;
                     string s = er.scriptText;
                     toFields.Add(df.name);
                     foreach (ModuleField mf in fromMi.fields) {
                        string fname = mf.name ?? "";
                        if (s.Contains("'" + fname + "'") || s.Contains("\"" + fname + "\"")) {
                           if (!fromFields.Contains(fname))
                              fromFields.Add(fname);
                        }
                     }

                     foreach (ModuleField mf in toMi.fields) {
                        string fname = mf.name ?? "";
                        if (s.Contains("'" + fname + "'") || s.Contains("\"" + fname + "\"")) {
                           if (!toFields.Contains(fname))
                              toFields.Add(fname);
                        }
                     }
                  }

                  // MARKDOWN TABLE FORMATTING
                  os.WriteLine("{0} | {1}",
                     padSpaces(fromFields.ToPath(", "), fromAdapter.Length),
                     padSpaces(toFields.ToPath(", "), toAdapter.Length));
               }
               os.WriteLine("");
            }
         }
      }

      /// <summary>
      /// HTML counterpart of DumpRules, writing rules.html with one bordered table per template.
      /// </summary>
      static void DumpRulesHtml() {
         using (Stream dirStream = File.Open("rules.html", FileMode.Create))
         using (TextWriter os = new StreamWriter(dirStream)) {
            ConversionInfo rules =
               CrmBackendFactory.Factory.ProcessorInit(null);

            ExchangeSyncTemplatesInfo templates =
               ExchangeSyncTemplatesInfo.Load(ExchangeSyncTemplatesInfo.templatesInfoPath);
            foreach (ExchangeSyncTemplate template in templates.Templates) {
               ConversionRules cr =
                 rules[template.FromModule, template.ToModule, template.FromAdapter + "2" + template.ToAdapter, template.Id];

               ModuleInfo fromMi =
                  RepositoryInfo.knownRepositories[template.FromAdapter][template.FromModule];
               ModuleInfo toMi =
                  RepositoryInfo.knownRepositories[template.ToAdapter][template.ToModule];

               if (cr == null) {
                  Console.Error.WriteLine(
                     "Error binding template: " + template.Id + ". Template ignored.");
                  continue;
               }

               os.WriteLine("<h2>{0}</h2><p>{1}</p>", template.DisplayNameText, template.DescriptionText);
               os.WriteLine("<p align=left><table width='80%'  border=1 cellspacing=0><tr><th width=50%>{0}:{1}</th><th  width=50%>{2}:{3}</th></tr>",
                  template.FromAdapter, template.FromModule,
                  template.ToAdapter, template.ToModule);

               foreach (DestinationField df in cr.forFields) {
                  StringList fromFields = new StringList();
                  StringList toFields = new StringList();

                  if (df.rule is CopyRule) {
                     toFields.Add(df.name);
                     fromFields.Add((df.rule as CopyRule).srcField);
                  } else if (df.rule is ExprRule) {
                     ExprRule er = df.rule as ExprRule;
                     string s = er.scriptText;
                     toFields.Add(df.name);
                     foreach (ModuleField mf in fromMi.fields) {
                        string fname = mf.name ?? "";
                        if (s.Contains("'" + fname + "'") || s.Contains("\"" + fname + "\"")) {
                           if (!fromFields.Contains(fname))
                              fromFields.Add(fname);
                        }
                     }

                     foreach (ModuleField mf in toMi.fields) {
                        string fname = mf.name ?? "";
                        if (s.Contains("'" + fname + "'") || s.Contains("\"" + fname + "\"")) {
                           if (!toFields.Contains(fname))
                              toFields.Add(fname);
                        }
                     }
                  }

                  os.WriteLine("<tr><td>{0}</td><td>{1}</td></tr>", fromFields.ToPath(", "), toFields.ToPath(", "));
               }

               os.WriteLine("</table><br></p>");
            }
         }
      }
      /// <summary>
      /// Writes RuleOptions.md with an option table for each template. The options include those
      /// inherited through the Base chain: the template and its bases are pushed on a stack and
      /// popped, so the deepest base's options come first and the template's own come last. The
      /// chain stops at the first base id that cannot be found.
      /// </summary>
      static void DumpOptions() {
         using (Stream dirStream = File.Open("RuleOptions.md", FileMode.Create))
         using (TextWriter os = new StreamWriter(dirStream)) {
            ConversionInfo rules =
               CrmBackendFactory.Factory.ProcessorInit(null);

            ExchangeSyncTemplatesInfo templates =
               ExchangeSyncTemplatesInfo.Load(ExchangeSyncTemplatesInfo.templatesInfoPath);

            foreach (ExchangeSyncTemplate template in templates.Templates) {
               ConversionRules cr =
                  rules[template.FromModule, template.ToModule, template.FromAdapter + "2" + template.ToAdapter, template.Id];

               ModuleInfo fromMi =
                  RepositoryInfo.knownRepositories[template.FromAdapter][template.FromModule];
               ModuleInfo toMi =
                  RepositoryInfo.knownRepositories[template.ToAdapter][template.ToModule];

               if (cr == null) {
                  Console.Error.WriteLine(
                     "Error binding template: " + template.Id + ". Template ignored.");
                  continue;
               }

               os.WriteLine("## {0}", template.DisplayNameText);
               os.WriteLine("");
               os.WriteLine(template.DescriptionText);
               os.WriteLine("");

               // Trailing spaces in these headers set the column widths that padSpaces pads every
               // cell to.
               string f1 = "**Option**                 ";
               string f2 = "**Description**                                                                        ";

               os.WriteLine("{0} | {1}", f1, f2);
               os.WriteLine("{0} | {1}", border(f1), border(f2));

               Stack<ExchangeSyncTemplate> allOptions = new Stack<ExchangeSyncTemplate>();
               allOptions.Push(template);
               string baseId = template.Base;
               while (!string.IsNullOrEmpty(baseId)) {
                  ExchangeSyncTemplate bt = templates.FindTemplate(baseId);
                  if (bt != null) {
                     allOptions.Push(bt);
                     baseId = bt.Base;
                  } else {
                     baseId = null;
                  }
               }

               while (allOptions.Count > 0) {
                  ExchangeSyncTemplate t = allOptions.Pop();
                  foreach (ExchangeSyncTemplateOption o in t.Options) {
                     string on = Loc.S(o.DisplayName);
                     string od = Loc.S(o.Description);
                     // A period is added when the description does not end with one. An empty
                     // description is left as it is, because LastIndexOf returns -1, which equals
                     // Length - 1 there. "Sync mode" with default "full" becomes "Sync mode.
                     // Default value: `full`".
                     if (od.LastIndexOf('.') != od.Length - 1) {
                        od += ".";
                     }

                     if (!string.IsNullOrEmpty(o.DefaultValue))
                        od += " Default value: `" + o.DefaultValue + "`";

                     os.WriteLine("{0} | {1}", padSpaces(on, f1.Length), padSpaces(od, f2.Length));
                  }
               }
               os.WriteLine("");
            }
         }
      }

      static void RunTest() {
         log.Debug("Running test...");
         RunOffice365Test();
      }

      /// <summary>
      /// Treats the /u value as a tenant service id and reloads GlobalOptions for it. If the stored
      /// history names a port and the tenant is still running on it, the method returns. Otherwise
      /// it starts a contacts sync through SynchronizeLite and polls every three seconds until the
      /// tenant no longer runs on the returned port. int.Parse throws if a port string is not a
      /// number.
      /// </summary>
      static void RunOffice365Test() {
         GlobalOptions.Reload(new string[] { "/serviceId:" + userName });
		   ExchangeSugarSyncSettings ss =
            ExchangeSugarSyncSettings.Load(testConfiguration, true);

         LiteHistory lh = new LiteHistory(GlobalOptions.SharedInstance);
         lh.Load();

         if (lh.Options.ContainsKey("Port")) {
            string portString = lh.Options["Port"];
            if (LiteHelper.IsTenantRunningOnPort(userName, int.Parse(portString))) {
               log.Debug(userName + ": another task is running");
               return;
            }
         }

         string port = "";
         string errMessage = "";

         if (LiteHelper.SynchronizeLite(ss, lh, userName, "Office365",
               "Synchronize Contacts", "", "",
               "", "", "", "", false,
               out port, out errMessage)) {
            log.Debug(userName + ": sync started");

            while (LiteHelper.IsTenantRunningOnPort(userName, int.Parse(port))) {
               Thread.Sleep(3000);
            }

            log.Debug(userName + ": sync finished");
         } else {
            log.Debug(errMessage);
         }
      }


      /// <summary>
      /// Set by /back, /rules and /serviceid; read by ResetLastSyncTime,
      /// IsSelectedForResetLastSyncTime, SetOption and the service commands.
      /// </summary>
      static string back = null;
      static string rules = null;
      static string serviceId = null;

      /// <summary>
      /// /back is either a DateTime or, when it does not parse as one, an integer day count N that
      /// gives the current time minus N days; anything else prints an error and returns. The
      /// default is the fixed start date in the first line. The time is written for every selected
      /// rule of every user, or only for users whose Exchange id equals /u.
      /// </summary>
      static void ResetLastSyncTime() {
         DateTime sinceTime = new DateTime(2000, 1, 1);

         if (!string.IsNullOrEmpty(back)
            && !DateTime.TryParse(back, out sinceTime)) {
            sinceTime = DateTime.Now;
            int dayNumber;
            if (int.TryParse(back, out dayNumber)) {
               sinceTime = sinceTime - new TimeSpan(dayNumber, 0, 0, 0);
            } else {
               Console.WriteLine("unable to parse 'back' parameter, must be a number or DateTime");
               return;
            }
         }

         // Only the Kind is changed to Local; the clock value stays as parsed.
         sinceTime = DateTime.SpecifyKind(sinceTime, DateTimeKind.Local);
         Console.WriteLine("Last Sync Time: " + sinceTime);

         if (string.IsNullOrEmpty(rules)) {
            Console.WriteLine("Rules: all rules");
         } else {
            Console.WriteLine("Rules: " + rules);
         }

         if (string.IsNullOrEmpty(userName)) {
            Console.WriteLine("Users: all users");
         } else {
            Console.WriteLine("Users: " + userName);
         }

         ExchangeSugarSyncSettings ss = ExchangeSugarSyncSettings.Load(testConfiguration, true);

         if (ss != null && ss.UserSyncSettings.Count > 0) {
            for (int i = 0; i < ss.UserSyncSettings.Count; i++) {
               UserSyncSettings uss = ss.UserSyncSettings[i];
               if (string.IsNullOrEmpty(userName) || userName == uss.ExchangeUserId)
                  ResetLastSyncTime(uss, sinceTime);
            }
         }

         // The success line is printed even when the configuration fails to load or no user
         // matches.
         Console.WriteLine("LastSyncTime reset successfuly.");
      }

      /// <summary>
      /// Optionally switches to the /serviceid tenant first, then stores the value for the option
      /// id in the configuration and saves it. /override must contain at least one '='; only the
      /// text between the first and second '=' is used, so "Opt=a=b" sets "a".
      /// </summary>
      static void SetOption() {
         if(!String.IsNullOrEmpty(serviceId)) {
            GlobalOptions.Reload(new string[] { "/serviceId:" + serviceId });
         }

         ExchangeSugarSyncSettings sss =
            ExchangeSugarSyncSettings.Load(testConfiguration);
         if (sss != null) {
            string option = overrideOptionValues.Split('=')[0];
            string value = overrideOptionValues.Split('=')[1];
            SyncItemOptionValue esso = 
               sss.OptionValues.GetOptionValueById(option, true);
            esso.Value = value;
            sss.Save(testConfiguration);
            return;
         }
         // Reached only when the configuration cannot be loaded for the given tenant and name.
         Console.Error.WriteLine("There is no such tenant/profile combination: " + serviceId + "/" + testConfiguration);
      }
      /// <summary>
      /// Lazily built on first use from /rules; keys are trimmed and lower-cased, so matching
      /// ignores case. "SynchContactsE2S; Other" gives "synchcontactse2s" and "other".
      /// </summary>
      static Dictionary<string, int> selectedRuleIds = null;

      /// <summary>
      /// With no /rules every template is selected; otherwise the lower-cased template id must be
      /// among the split /rules entries.
      /// </summary>
      static bool IsSelectedForResetLastSyncTime(string templateId) {
         if (string.IsNullOrEmpty(rules))
            return true;

         if (selectedRuleIds == null) {
            selectedRuleIds = new Dictionary<string, int>();

            string[] ruleIds = rules.Split(',', ';');
            foreach (string s in ruleIds) {
               selectedRuleIds[s.Trim().ToLower()] = 1;
            }
         }

         if (selectedRuleIds.ContainsKey(templateId.ToLower()))
            return true;

         return false;
      }
      /// <summary>
      /// Opens the user's history adapter and, for each selected sync setting, records the new time
      /// under the full name of the setting it follows, printing that name. Settings that follow
      /// the same scope write the same key again. Finish is called only when an adapter was
      /// obtained.
      /// </summary>
      static void ResetLastSyncTime(UserSyncSettings uss, DateTime lastUpdateTime) {
         SQLiteHistoryAdapter ha = PerUserHistoryAdapter.InitHistoryAdapter(uss);

         if (ha != null) {
            foreach (SyncItemSetting sis in uss.AllSyncSettings) {
               if (IsSelectedForResetLastSyncTime(sis.TemplateId)) {
                  string scope = uss.FindSyncItemSetting(sis.GetFollowScope()).MakeSynchFullName();
                  ha.SetLastUpdate(lastUpdateTime, scope);
                  Console.WriteLine(scope);
               }
            }

            ha.Finish();
         }
      }

      /// <summary>
      /// The service name comes from the localized "$globalServiceName", or from the tenant's own
      /// localization when /serviceid is set. The service is started only when it is Stopped; after
      /// a one-second pause the code waits for Running with no timeout. Other states do nothing.
      /// Errors print the message of every nested inner exception, one per line.
      /// </summary>
      static void StartService() {
         try {
				string serviceName =
					Loc.S("$globalServiceName");

            if (!String.IsNullOrEmpty(serviceId)) {
               GlobalOptions sharedInstance =
               GlobalOptions.ReloadWeb(new string[] { "--serviceId:" + serviceId });
               serviceName = sharedInstance.LS.S("$globalServiceName");
            }

            ServiceController sc = new ServiceController(serviceName);
            log.Debug("Starting service");

            if (sc.Status == ServiceControllerStatus.Stopped) {
               // Start the service if the current status is stopped.
               sc.Start();
               Thread.Sleep(1000);
               sc.WaitForStatus(ServiceControllerStatus.Running);
               Console.WriteLine("Service " + serviceName + " started.");
            }
            sc.Close();
         } catch(Exception x) {
            log.Debug("Error starting service: ", x);

            string r = "";
            do {
               r = r + x.Message + Environment.NewLine;
               x = x.InnerException;
            } while (x != null);

            Console.WriteLine(r);
         }
      }

      /// <summary>
      /// Mirror of StartService: it acts only when the service is Running, then waits with no
      /// timeout for Stopped, and reports errors the same way.
      /// </summary>
      static void StopService() {
         try {
				string serviceName =
					Loc.S("$globalServiceName");

            if (!String.IsNullOrEmpty(serviceId)) {
               GlobalOptions sharedInstance =
               GlobalOptions.ReloadWeb(new string[] { "--serviceId:" + serviceId });
               serviceName = sharedInstance.LS.S("$globalServiceName");
            }
            ServiceController sc = new ServiceController(serviceName);
            log.Debug("Stopping service");

            if (sc.Status == ServiceControllerStatus.Running) {
               // Stop the service if the current status is running.
               sc.Stop();
               Thread.Sleep(1000);
               sc.WaitForStatus(ServiceControllerStatus.Stopped);
               Console.WriteLine("Service " + serviceName + " stopped.");
            }
            sc.Close();
         } catch (Exception x) {
            log.Debug("Error stopping service: ", x);

            string r = "";
            do {
               r = r + x.Message + Environment.NewLine;
               x = x.InnerException;
            } while (x != null);

            Console.WriteLine(r);
         }

      }
   }
}
