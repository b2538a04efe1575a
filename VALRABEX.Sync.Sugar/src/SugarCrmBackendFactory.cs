using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

using log4net;
using VALRABEX.B.Sugar; 
using VALRABEX.B.Sugar.Soap;
using VALRABEX.Common;
using VALRABEX.Common.License;
using VALRABEX.Common.Model;
using VALRABEX.Common.Sync;
using VALRABEX.Sync;
using VALRABEX.Sync.Processor;
using VALRABEX.Sync.Settings;
using VALRABEX.Sync.Sugar;
using VALRABEX.Common.Locale;
using System.Linq.Expressions;
using FastSync;

namespace VALRABEX.Sync.Sugar
{
	public class SugarCrmBackendFactory : CrmBackendFactory
	{
		// Logging
		private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		//
		// Section 1:
		// Interface implementations, invariant
		//
		public override string Id
		{
			get
			{
				return "Sugar";
			}
		}

		// CRM type must be set by implementation
		public override Type CrmConnectionSettingsType
		{
			get
			{
				return typeof(SugarSettingsXml);
			}
		}

		// allow customized behaviour in setting global options
		public override void OnGlobalOptionsCreated(GlobalOptions newInstance)
		{
			ToolContext.GlobalOptions = new ToolContextOptions.ToolContextOptionsWrapper(newInstance);
		}

		// allow customized initialization of tool context
		public override bool InitializeToolContext()
		{
			// The wrapper and its SOAP implementation reference each other. Both links are needed
			// before Connect is used.
			ToolContext = new ToolContext();
			SugarWrapper crmWrapper = new SugarWrapper();
			crmWrapper.Init(ToolContext);
			ToolContext.CrmWrapper = crmWrapper;
			SugarWrapperImplSoap impl = new SugarWrapperImplSoap();
			impl.SugarWrapper = crmWrapper;
			crmWrapper.Impl = impl;
			return true;
		}

		// allow customized initialization of sync processor
		public override ConversionInfo ProcessorInit(SyncProcessor p)
		{
			ConversionInfo result = base.ProcessorInit(p);
			ExpressionEngine.RuleNamespaces.Add("VALRABEX.B.Sugar");
			ExpressionEngine.RuleNamespaceAliases.Add("SugarSoapCommon.SugarAdapter", "VALRABEX.B.Sugar.SugarAdapter");
            // ProcessorInit may be called without a processor; only the cache setup depends on it.
            if (p != null)
            {
                p.CrmCache = new SugarSyncCacheProvider(p);
            }
			return result;
		}

		//
		// Section 2:
		// Interface implementations, depending on CRM instance
		//

		// one time intialization: If a driver has internal state, it has to be initialized here
		public override bool InitConnector(IWin32Window parent, object connectionSettings, bool silent)
		{
			SugarSettingsXml sugarSettings = connectionSettings as SugarSettingsXml;
			ToolContext.AddInOptions = sugarSettings;

			if (SyncProcessor.ProcessorInstance != null)
			{
				// check if current CRM user is in the user list
				ExchangeSugarSyncSettings ess = SyncProcessor.ProcessorInstance.SyncSettings;
				foreach (UserSyncSettings us in ess.UserSyncSettings)
				{
					if (us.SugarUserId == (ess.CrmConnectionSettings as SugarSettings).Login)
					{
						// The tag is only ever set here, never cleared, so it stays true from a
						// previous call.
						ToolContext.Tags["AdminInUserList"] = true;
						break;
					}
				}
			}
			return (ToolContext.CrmWrapper as SugarWrapperIf).Connect(parent, silent);
		}

		// checks if settings are sufficient to test a connection to the CRM server
		// returns true if the test could successfully be performed
		public override bool TestConnection(object connectionSettings, out string errorMessage)
		{
			SugarSettingsXml sugarSettings = connectionSettings as SugarSettingsXml;
			// Under Mono the cursors need an X display; without one (console, service) none is shown.
			try { Cursor.Current = Cursors.WaitCursor; } catch (TypeInitializationException) { }

			try
			{
				Util.BeginMemoryLogging();
				InitConnector(null, sugarSettings, true);
				if (ToolContext.CrmWrapper.IsConnected())
				{
					// A connection without sudo still counts as success; only the message differs.
					// The test login is only a probe for impersonation rights.
					if (sugarSettings.skipSudoCheck || (ToolContext.CrmWrapper as SugarWrapperIf).IsSudoAvailable("test_user_login_for_impersonation"))
					{
						errorMessage = Loc.S("$connectionSuccessfull");
					}
					else
					{
						errorMessage = Loc.S("$connectionSuccessfullNoSudo");
					}
					// Every path that started memory logging must end it. On failure its captured
					// output is appended to the message.
					Util.EndMemoryLogging();
					return true;
				}
				errorMessage = Loc.S("$connectionFailed") + Environment.NewLine + Util.EndMemoryLogging();
			}
			catch (Exception e)
			{
				errorMessage = e.Message + Environment.NewLine + Util.EndMemoryLogging();
			}
			return false;
		}

		// loads list of users from CRM server
		public override List<UserSyncSettings> LoadUsersFromCRM(ExchangeSugarSyncSettings esss, out String errorMessage)
		{
			errorMessage = null;
			List<UserSyncSettings> result = new List<UserSyncSettings>();
			SugarSettingsXml sugarSettings = esss.CrmConnectionSettings as SugarSettingsXml;
			try
			{
				InitConnector(null, sugarSettings, true);
				if (ToolContext.CrmWrapper.IsConnected())
				{
					// Item1 is the Exchange user and Item2 the Sugar user. If the server is not
					// connected, the list is empty and no error is set. On an exception the users
					// read so far are returned with the message.
					foreach (Tuple<String, String> userMapping in ((ToolContext.CrmWrapper as SugarWrapper).Impl as SugarWrapperImplSoap).GMSyncLoadUsers())
					{
						UserSyncSettings uss = new UserSyncSettings();
						uss.ExchangeSugarSyncSettings = esss;
						uss.ExchangeUserId = userMapping.Item1;
						uss.SugarUserId = userMapping.Item2;
						result.Add(uss);
					}
				}
			}
			catch (Exception e)
			{
				errorMessage = e.Message;
			}
			return result;
		}

		// checks user setting and returns true if connection and authentication succeed
		public override bool TestUserConnection(UserSyncSettings uss, out String errorMessage)
		{
			try
			{
				Util.BeginMemoryLogging();
				object CrmConnectionSettings = uss.ExchangeSugarSyncSettings.CrmConnectionSettings;
				String name = uss.SugarUserId;
				errorMessage = String.Empty;
				if (CreateCrmAdapter(CrmConnectionSettings, name, false) == null)
				{
					// With CRM licence validation, the wrapper's last error is reported instead of
					// the memory log, which is still closed.
					if ((CrmConnectionSettings as SugarSettingsXml).EnableCRMLicenseValidation)
					{
						Util.EndMemoryLogging();
						errorMessage = "Fail: " + name + Environment.NewLine + (ToolContext.CrmWrapper as SugarWrapper).lastError;
					}
					else
					{
						errorMessage = "Fail: " + name + Environment.NewLine + Util.EndMemoryLogging();
					}
				}
				else
				{
					Util.EndMemoryLogging();
					return true;
				}
			}
			catch (Exception e)
			{
				errorMessage = e.Message + Environment.NewLine + Util.EndMemoryLogging();
				log.Debug("Error testing user connection: " + e.Message);
			}
			return false;
		}

		// check L rights for given crm user
		public override bool CheckLRights(UserSyncSettings user)
		{
			if ((user.ExchangeSugarSyncSettings.CrmConnectionSettings as SugarSettingsXml).EnableCRMLicenseValidation)
			{
				String msg = "Success";
				// With CRM licence validation, rights are granted only if the user can connect and
				// be impersonated.
				return TestUserConnection(user, out msg);
			}
			if (GMLicenseManager.SharedInstance.IsFeatureMissing(ProductFeature.CanSugar, GetCrmServerIdentity(user.ExchangeSugarSyncSettings), user.SugarUserId, user.ExchangeSugarSyncSettings.ExchangeConnectionSettings.Url, user.ExchangeUserId))
			{
				return false;
			}
			return true;
		}

		// check L rights for the calling CRM user
		public override int GetLRightsDays(UserSyncSettings user)
		{
			if ((user.ExchangeSugarSyncSettings.CrmConnectionSettings as SugarSettingsXml).EnableCRMLicenseValidation)
			{
				String msg = "Success";
				// Fixed values: 100 days on success, -1 on failure.
				if (TestUserConnection(user, out msg))
					return 100;
				return -1;
			}
			return base.GetLRightsDays(user);
		}

		// Create instance of CRM-specific sync adapter, using settings and user information
		public override SynchAdapter CreateCrmAdapter(object crmConnectionSettings, String userId, bool forceFull)
		{
			SugarSettingsXml sss = crmConnectionSettings as SugarSettingsXml;
			SugarWrapper sugarWrapper = ToolContext.CrmWrapper as SugarWrapper;	// used for Sugar
			// The user must be set before connecting and resolving, because ResolveImpersonateUser
			// works on this login.
			sugarWrapper.ImpersonateUserLogin = userId;
			if (!sugarWrapper.IsConnected())
			{
				if (InitConnector(null, sss, true) == false)
					return null;
			}
			if (!(ToolContext.CrmWrapper as SugarWrapperIf).ResolveImpersonateUser())
				return null;
			SugarAdapter adapter = new SugarAdapter(ToolContext); // used for Sugar
			// Each new adapter replaces the CRM options held in the tool context.
			ToolContext.CrmOptions = adapter.AdapterOptions;
			return adapter;
		}

		// Do processor-specific initialization of CRM type handling
		public override bool ProcessorInitCrmAdapter(SyncProcessor p, SyncItemSetting item, ExchangeSyncTemplate template)
		{
			SugarSettingsXml sugarSettings = item.UserSyncSettings.ExchangeSugarSyncSettings.CrmConnectionSettings as SugarSettingsXml;
			p.OnStatus("$statusConnectingCRM");
			SugarAdapter adapter = null; // used for Sugar
			// One adapter per processor is reused across items. On reuse only the impersonated
			// user is switched, and the status handler is not attached a second time.
			if (p.Adapters.ContainsKey("Sugar"))
			{
				adapter = p.Adapters["Sugar"] as SugarAdapter;
			}
			if (adapter == null)
			{
				adapter = CreateCrmAdapter(sugarSettings, item.UserSyncSettings.SugarUserId, p.ForceFull) as SugarAdapter;	// used for Sugar
				if (adapter == null)
				{
					return false;
				}
				adapter._OnStatus += new SynchAdapter.StatusEvent(p.OnStatus);
			}
			else
			{
				(ToolContext.CrmWrapper as SugarWrapper).ImpersonateUserLogin = item.UserSyncSettings.SugarUserId;	// used for Sugar
				if (!(ToolContext.CrmWrapper as SugarWrapper).ResolveImpersonateUser()) // used for Sugar
				{
					log.Debug("Impersonation failed, returning");
					return false;
				}
			}
			// An empty resolved user id means the mapping gives no CRM user, so the item is not
			// synced.
			if (String.IsNullOrEmpty((ToolContext.CrmWrapper as SugarWrapper).UserId)) // used for Sugar
				return false;

			Dictionary<String, String> info = new Dictionary<String, String>();
			info["SkipSugarCount"] = "y";
			info["Crm.Url"] = sugarSettings.address;
			info["Crm.User"] = sugarSettings.name;
			p.SetOptions(adapter, item, info);
			ResMgr.LocalResourceOverrideRoot = item.UserSyncSettings.ExchangeSugarSyncSettings.ResolveDataItemPath("");
			p.Adapters["Sugar"] = adapter;
			return true;
		}

		public override object CreateDefaultConnectionSettings()
		{
			SugarSettingsXml settings = new SugarSettingsXml();
			settings.address = Loc.S("$defaultCrmUrl");
			settings.name = "admin";
			settings.password = "";
			return settings;
		}

		//
		// Section 3:
		// Auxilliary methods which maybe be specialized by adapter
		//

		// allow CRM module specific options to be set
		public override void SetAdapterOption(SynchAdapter adapter, String id, String value)
		{
			String customizedValue = value;
			// Throws if value is null. Every "%UserId%" becomes the impersonated user's id.
			customizedValue = customizedValue.Replace("%UserId%", ToolContext.CrmWrapper.GetImpersonatedUserId());
			base.SetAdapterOption(adapter, id, customizedValue);
		}

		// returns names of CRM instance, to be used for activating license rights, displaying number of users etc.
		public override String GetCrmServerIdentity(ExchangeSugarSyncSettings esss)
		{
			return (esss.CrmConnectionSettings as SugarSettingsXml).address;
		}

		// dump item event
		public override void OnItemDump(String ioFileName, DataItem item, Dictionary<String, String> _item)
		{
			if (item.Module.name == "Emails")
			{
				ArrayList notes = (ToolContext.CrmWrapper as SugarWrapperIf).GetRelatedNotes("Emails", item.Id, new String[] { "id", "filename", "file_mime_type" });
				String attachments = "";
				bool allowAttachmentDownload = true;	// switch to false if forbidden
				foreach (Hashtable note in notes)
				{
					// The names are comma separated. The result is an empty string when the e-mail
					// has no notes.
					if (attachments != "")
						attachments += ",";
					attachments += note["filename"];

					if (allowAttachmentDownload)
					{
						try
						{
							// download the file
							string downloadUrl = ResMgr.RemoteResourceUrl.TrimEnd(' ', '/') + "/upload/" + note["id"];
							string targetDir = Path.GetDirectoryName(ioFileName);
							string targetFile = Path.Combine(targetDir, (string)note["filename"]);
							// A filename such as "..\x.exe" resolves outside the dump folder and
							// is not downloaded. Its name has already been added to the attachment
							// list.
							if (!IsInsideFolder(targetDir, targetFile))
							{
								log.Debug("Skipping attachment with file name outside the dump folder: '" + note["filename"] + "'");
								continue;
							}
							log.Debug("Downloading: '" + targetFile + "' from " + downloadUrl);
							ResMgr.DownloadFile(downloadUrl, targetFile);
						}
						catch (System.Exception)
						{
							// After the first failed download, no further attachments of this item
							// are fetched, but their names are still listed. The flag is local, so
							// the next item tries again.
							allowAttachmentDownload = false;
							Console.WriteLine("Access to attachments forbidden for this CRM instance.");
						}
					}
				}
				// Dictionary.Add throws if "attachments" is already present in the dumped item.
				_item.Add("attachments", attachments);
			}
		}

		// returns true if the given path resolves to a location below the given folder
		private static bool IsInsideFolder(string folder, string path)
		{
			// The separator is appended so that a sibling folder sharing the prefix is rejected:
			// for root "C:\dump", "C:\dump2\a.txt" fails while "C:\dump\a.txt" passes. An empty
			// folder means the current directory.
			string root = Path.GetFullPath(String.IsNullOrEmpty(folder) ? "." : folder)
				.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			string full = Path.GetFullPath(path);
			// The comparison ignores case, matching Windows paths, so "C:\Dump\x" counts as inside
			// "c:\dump".
			return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
		}

		// Modify values according to CRM specifics
		public override Object OnFieldDump(ModuleField mf, Object value)
		{
			return value;
		}

		// item import event
		public override void OnItemImport(String ioFileName, DataItem item)
		{
		}

		public override void ResetConnectionCache()
		{
			// The wrapper is null until InitializeToolContext has run.
			if(ToolContext.CrmWrapper != null && ToolContext.CrmWrapper.IsConnected())
			{
				ToolContext.CrmWrapper.Disconnect();
			}
		}
	}
}
