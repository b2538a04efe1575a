/*
 * Turns notification types and messages into Notification objects and sends them either to an
 * attached event handler or through a filtering pipeline. In the pipeline, a notification passes a
 * type bitmask in SmtpNotificationFilter and then the text filters. It is then queued for the
 * Windows event log and for mail, and also kept in a small in-memory cache. Repeats of the same
 * type on the same channel are throttled using last-sent times held in a per-profile JSON file.
 * The service also builds two HTML reports. The daily summary compares journal counts with those
 * saved at the previous summary. The license expiration report warns as the nearest expiry
 * approaches 30, 7, 2 and 1 days.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Windows.Forms;
using System.Reflection;
using System.Security.Principal;

using log4net;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

using VALRABEX.Common;
using VALRABEX.Common.License;
using VALRABEX.Sync.Settings;
using VALRABEX.Sync.Journal;
using VALRABEX.Sync.ClientServer;

namespace VALRABEX.Sync
{
	public class NotificationService
	{
		private static readonly ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		private GlobalOptions go;

		/// <summary>
		/// Outer key is the processing type name, inner key the notification type name, value the
		/// time that combination was last sent. A null value means it has not been loaded yet;
		/// after the first load, later loads with another profile name do not replace it.
		/// </summary>
		private Dictionary<string, Dictionary<string, DateTime>> notificationSummary;

		/// <summary>
		/// Cached license report, rebuilt by SendLicenseExpirationWarning once its Timestamp is a
		/// whole day old.
		/// </summary>
		private LicenseExpirationInfo linfo;

		/// <summary>
		/// Maps a profile id to its Dictionary&lt;string, int&gt; of journal counts keyed by
		/// MakeKey; it is the object written to the daily summary file.
		/// </summary>
		private Dictionary<string, object> profiles;

		/// <summary>
		/// Count dictionary of the profile being summarised, shared by GetProfileInfo,
		/// GetJournalSummary and MakeDifference; GetProfileInfo must point it at the right profile
		/// before the others run.
		/// </summary>
		private Dictionary<string, int> profileSummary;

		/// <summary>
		/// When any handler is attached, RegisterEvent(NotificationType, string) forwards to it and
		/// skips filtering, queuing and sending entirely.
		/// </summary>
		public event RegisterNotificationEventHandler RegisterNotificationEvent;

		/// <summary>
		/// Falls back lazily to GlobalOptions.SharedInstance when no options were supplied.
		/// </summary>
		public GlobalOptions GO {
			get {
				if (go == null) {
					go = GlobalOptions.SharedInstance;
				}
				return go;
			}
			set {
				go = value;
			}
		}

		public string RunningProfileName { get; set; }

		/// <summary>
		/// Holds the most recent notifications that pass MessageEnabled, capped at ten entries by
		/// RegisterEvent.
		/// </summary>
		public NotificationQueue NotificationCache = new NotificationQueue();

		NotificationQueue mailQueue = new NotificationQueue();
		NotificationQueue eventLogQueue = new NotificationQueue();
		
		/// <summary>
		/// Day thresholds for license warnings; the first element also sets the outer window and
		/// the red highlighting in the report.
		/// </summary>
		int[] expNotificationFrequency = new int[] { 30, 7, 2, 1 };

		private class LicenseExpirationInfo
		{
			public int DaysToExpire { get; set; }
			public string Info { get; set; }
			public DateTime Timestamp { get; set; }
		}

		public NotificationService()
		{
		}

		public NotificationService(GlobalOptions go)
		{
			GO = go;
		}

		#region General Methods

		/// <summary>
		/// Builds a Notification stamped with the current time and the running profile, with its
		/// severity derived from the type.
		/// </summary>
		public void RegisterEvent(NotificationType nType, string message)
		{
			if (RegisterNotificationEvent != null)
			{
				var entryType = MapNotificationEntryType(nType);
				var n = new Notification() { Type = nType, Timestamp = DateTime.Now, Message = message, EntryType = entryType, ProfileName = RunningProfileName };
				RegisterNotificationEvent(n);
				return;
			}

			// The caller's message is ignored for daily summaries. CreateDailySummary also
			// rewrites the summary file, moving the file timestamp that SendDailySummary checks.
			if (nType == NotificationType.DailySummary)
				message = CreateDailySummary();

			var n_entryType = MapNotificationEntryType(nType);
			var notification = new Notification() { Type = nType, Timestamp = DateTime.Now, Message = message, EntryType = n_entryType, ProfileName = RunningProfileName };
			// Notifications raised by the global service itself are also handed to the monitor
			// host when one exists.
			if (RunningProfileName == GO.LS.S("$globalServiceName"))
			{
				if (MonitorHost.SharedInstance != null)
				{
					MonitorHost.SharedInstance.RegisterNotification(notification);
				}
			}
			RegisterEvent(notification);
		}

		/// <summary>
		/// EventEnabled gates both outgoing queues, and the event log queue also needs verbose
		/// logging. MessageEnabled separately gates the display cache, so a message can be cached
		/// without being mailed.
		/// </summary>
		public void RegisterEvent(Notification n)
		{
			try
			{
				if (EventEnabled(n))
				{
					if (GlobalOptions.VerboseWindowsEventLog)
						eventLogQueue.Enqueue(n);
					mailQueue.Enqueue(n);
				}

				if (MessageEnabled(n))
				{
					NotificationCache.Enqueue(n);
					// Example: the 11th enqueue makes Count 11, so one entry is dequeued and the
					// cache returns to 10.
					if (NotificationCache.Count > 10)
						NotificationCache.Dequeue();
				}
				// Drains both queues on every call, even when this notification was filtered out.
				ProcessEvents();
			}
			catch (Exception ex)
			{
				// Failures are logged and not rethrown, so callers never see a notification error.
				log.Error("Failed to process notification " + n.Type + ": " + ex.Message);
			}
		}

		public void ProcessEvents()
		{
			// The event log queue is drained before the mail queue; each channel keeps its own
			// last-sent times.
			ProcessEvents(eventLogQueue, NotificationProcessingType.EventLog);
			ProcessEvents(mailQueue, NotificationProcessingType.Mail);
		}

		/// <summary>
		/// Returns null when the summary is unloaded or holds no time for this pair. As a side
		/// effect it creates an empty inner dictionary for a new processing type, which
		/// ProcessEvents relies on when it writes the send time.
		/// </summary>
		DateTime? GetLastNotificationTime(NotificationProcessingType pType, NotificationType nType)
		{
			if (notificationSummary != null)
			{
				if (notificationSummary.ContainsKey("" + pType))
				{
					Dictionary<string, DateTime> prod = notificationSummary["" + pType];
					if (prod.ContainsKey("" + nType))
					{
						return prod["" + nType];
					}
				}
				else
				{
					notificationSummary["" + pType] = new Dictionary<string, DateTime>();
				}
			}
			return null;
		}

		/// <summary>
		/// Sends a notification only if its type was never sent on this channel or the gap exceeds
		/// SmtpNotificationDuplicateInterval minutes. Example: with an interval of 60 and a last
		/// send at 10:00, a 10:30 notification is discarded and an 11:01 one is sent. The send time
		/// is recorded and saved before the send, so a failed send still counts.
		/// </summary>
		void ProcessEvents(NotificationQueue queue, NotificationProcessingType pType)
		{
			while (queue.Count > 0)
			{
				var n = queue.Dequeue();
				LoadNotificationSummary(n.ProfileName);
				bool doNotification = false;
				var lastNotificationTime = GetLastNotificationTime(pType, n.Type);
				if (lastNotificationTime != null)
				{
					if ((n.Timestamp - (DateTime)lastNotificationTime).TotalMinutes > GO.SmtpNotificationDuplicateInterval)
					{
						doNotification = true;
					}
				}
				else
					doNotification = true;

				if (doNotification)
				{
					notificationSummary["" + pType]["" + n.Type] = n.Timestamp;
					SaveNotificationSummary(n.ProfileName);
					ProcessEvent(n, pType);
				}
			}
		}

		/// <summary>
		/// Runs only while the summary is null. The dictionary is created before the file is read,
		/// so a parse error leaves an empty or partial summary that is still used; the error is
		/// only logged.
		/// </summary>
		void LoadNotificationSummary(string profileName)
		{
			if (notificationSummary != null)
				return;
			try
			{
				notificationSummary = new Dictionary<string, Dictionary<string, DateTime>>();
				string ppath = GetNotificationSummaryPath(profileName);
				if (File.Exists(ppath))
				{
					var serializer = new JsonSerializer();
					var sr = new StreamReader(ppath);
					var reader = new JsonTextReader(sr);
					var curDoc = serializer.Deserialize(reader) as JObject;
					// The reader can be closed here because the whole JObject is already in
					// memory.
					sr.Close();
					foreach (
						var propProfile in
							curDoc.Properties())
					{
						Dictionary<string, DateTime> subcategory = new Dictionary<string, DateTime>();
						notificationSummary[propProfile.Name] = subcategory;
						var subProps = curDoc[propProfile.Name] as JObject;
						foreach (
							var child in
								subProps.Properties())
						{
							var date = subProps.Property(child.Name).Value;
							// Each value is parsed back from the string the serializer wrote for a
							// DateTime.
							DateTime ts = DateTime.Parse(date.ToString());
							subcategory[child.Name] = ts;
						}
					}
				}
			}
			catch (Exception ex)
			{
				log.Error("Failed to load notification summary: " + ex.Message);
			}
		}

		/// <summary>
		/// Overwrites the whole per-profile file with the current in-memory summary.
		/// </summary>
		void SaveNotificationSummary(string profileName)
		{
			if (notificationSummary == null)
				return;
			try
			{
				string summaryPath = GetNotificationSummaryPath(profileName);
				var serializer = new JsonSerializer();

				var sw = new StreamWriter(summaryPath);
				var writer = new JsonTextWriter(sw);
				writer.Formatting = Formatting.Indented;
				serializer.Serialize(writer, notificationSummary);
				sw.Close();
			}
			catch (Exception ex)
			{
				log.Error("Failed to save notification summary: " + ex.Message);
			}
		}

		#region notification helpers

		public bool DailySummaryEnabled()
		{
			// Flag test: the DailySummary bit must be set in the filter mask.
			return (GO.SmtpNotificationFilter & (int)NotificationType.DailySummary) == (int)NotificationType.DailySummary;
		}

		public bool LicenseExpirationEnabled()
		{
			return (GO.SmtpNotificationFilter & (int)NotificationType.LicenseExpiration) == (int)NotificationType.LicenseExpiration;
		}

		public bool EventEnabled(Notification n)
		{
			return EventEnabled(GO, n);
		}

		/// <summary>
		/// Requires the type's bits in the mask, then MessageEnabled. Example: a filter of 6 and a
		/// type value of 2 give 6 &amp; 2 = 2, so the type is enabled.
		/// </summary>
		public bool EventEnabled(GlobalOptions globalOptions, Notification n)
		{
			var eEnabled = (globalOptions.SmtpNotificationFilter & (int)n.Type) == (int)n.Type;
			if (eEnabled)
				return MessageEnabled(globalOptions, n);
			return eEnabled;
		}

		public bool MessageEnabled(Notification n)
		{
			return MessageEnabled(GO, n);
		}

		/// <summary>
		/// An enabled filter that matches the message suppresses it, and the scan stops there. A
		/// matching disabled filter only marks the message as already known. An Error message that
		/// matches no filter is added as a disabled filter and saved, so calling this method can
		/// change and persist MessageFilter.
		/// </summary>
		public bool MessageEnabled(GlobalOptions globalOptions, Notification n)
		{
			bool enabled = true;
			bool newEvent = true;

			foreach (TextFilter tf in globalOptions.MessageFilter)
			{
				if (tf.Enabled && tf.Match(n.Message))
				{
					newEvent = false;
					enabled = false;
					break;
				}
				else if (!tf.Enabled && tf.Match(n.Message))
				{
					newEvent = false;
				}
			}

			if (newEvent && n.EntryType == NotificationEntryType.Error)
			{
				globalOptions.MessageFilter.Add(new TextFilter() { Enabled = false, Text = n.Message });
				globalOptions.SaveMessageFilter();
			}
			return enabled;
		}
		#endregion

		#region predefined events

		public void SendServiceStarted()
		{
			string ss = "Synchronization started<br><br>";
			// Builds an HTML body listing the ids of the active profiles.
			ss += "<h3>Active Profiles [" + GO.ActiveSyncItems.Count + "]</h3>";
			foreach (SyncFileInfo pinfo in GO.ActiveSyncItems)
			{
				ss += pinfo.Id + "<br>";
			}
			RegisterEvent(NotificationType.ServiceStart, ss);
		}

		/// <summary>
		/// Outside Lite mode, sends only when the summary file is missing or its last write is at
		/// least 24 hours old. Example: a file written 23 hours ago gives TimeSpan.Days of 0, so
		/// nothing is sent. In Lite mode it always sends.
		/// </summary>
		public void SendDailySummary()
		{
			try
			{
				bool send = false;
				if (!GO.Lite)
				{
					string path = GetDailySummaryPath();
					if (File.Exists(path))
					{
						DateTime lastTime = File.GetLastWriteTime(path);
						if ((DateTime.Now - lastTime).Days > 0)
						{
							send = true;
						}
					}
					else
						send = true;
				}
				else
					send = true;

				if (send)
				{
					RegisterEvent(NotificationType.DailySummary, "");
				}
			}
			catch (Exception ex)
			{
				log.Debug("Error creating DailySummary: " + ex.Message);
			}
		}

		/// <summary>
		/// Refreshes the license report at most daily. A warning is sent only when the nearest
		/// expiry is within the first threshold and this is the first warning, or a threshold has
		/// been crossed since the last mailed warning.
		/// </summary>
		public void SendLicenseExpirationWarning()
		{
			LoadNotificationSummary(RunningProfileName);
			if (linfo == null)
			{
				linfo = GetLicenseExpirationInfo();
			}
			else
			{
				var ts = DateTime.Now - linfo.Timestamp;
				if (ts.Days > 0)
				{
					linfo = GetLicenseExpirationInfo();
				}
			}
			
			if (linfo.DaysToExpire <= expNotificationFrequency[0])
			{
				// Reads the mail channel entry, which ProcessEvents writes when the warning is
				// actually sent.
				var lastNotification = GetLastNotificationTime(NotificationProcessingType.Mail, NotificationType.LicenseExpiration);
				bool send = false;
				if (lastNotification != null)
				{
					DateTime last = (DateTime)lastNotification;
					last = last.Date;
					// At most one warning per calendar day.
					if (!last.Equals(DateTime.Now.Date))
					{
						// For threshold num, last2Warning is now plus (DaysToExpire - num) days,
						// so dims > last2Warning holds only when DaysToExpire is strictly below
						// num. Example: with 6 days left and num 7, last2Warning is one day ago,
						// so a warning last sent three days ago triggers a new one. Thresholds are
						// checked from 30 downward, and the loop stops at the first that fires.
						foreach (var num in expNotificationFrequency)
						{
							DateTime dims = DateTime.Now;
							DateTime last2Warning = dims.AddDays(linfo.DaysToExpire - num);
							if (dims > last2Warning)
							{
								if (lastNotification < last2Warning)
								{
									send = true;
									break;
								}
							}
						}
					}
				}
				else
					send = true;

				if (send)
					RegisterEvent(NotificationType.LicenseExpiration, linfo.Info);
			}
		}

		/// <summary>
		/// Builds one HTML table of users per profile. A DaysToExpire value that cannot be parsed
		/// is shown in red and counted as 0 days. If no profile has any user, DaysToExpire stays
		/// int.MaxValue, which never passes the warning check.
		/// </summary>
		private LicenseExpirationInfo GetLicenseExpirationInfo()
		{
			var minDaysLeft = int.MaxValue;
			string profilesString = "";

			var psil = GO.GetSyncItems();
			foreach (SyncFileInfo item in psil)
			{
				profilesString += "<h3>Profile: " + item.Id + "</h3>";
				string profileUserInfo = "<table class=\"RuleSummary\"><tr><th class=\"RuleHeader\">User</th><th class=\"RuleSummary\">Days to Expire</th></tr>";
				var minDaysLeftProfile = int.MaxValue;
				var ess = ExchangeSugarSyncSettings.Load(item.Path);
				foreach (UserSyncSettings u in ess.UserSyncSettings)
				{
					int sdle = -1;
					if (!int.TryParse(u.DaysToExpire, out sdle))
					{
						var daystr = "<font color=\"red\">" + u.DaysToExpire + "</font>";
						profileUserInfo += "<tr><td>" + u.ExchangeUserId + "/" + u.SugarUserId + "</td><td>" + daystr + "</td></tr>";
						minDaysLeftProfile = 0;
					}
					else
					{
						var daystr = sdle <= expNotificationFrequency[0] ? "<font color=\"red\">" + u.DaysToExpire + "</font>" : u.DaysToExpire;
						profileUserInfo += "<tr><td>" + u.ExchangeUserId + "/" + u.SugarUserId + "</td><td>" + daystr + "</td></tr>";
						if (sdle < minDaysLeftProfile)
							minDaysLeftProfile = sdle;
					}
				}
				profileUserInfo += "</table>";
				if (minDaysLeftProfile != int.MaxValue)
				{
					var line3String = minDaysLeftProfile <= expNotificationFrequency[0] ? "<font color=\"red\">" + minDaysLeftProfile + "</font>" : "" + minDaysLeftProfile;
					profilesString += "Days to Expire: " + line3String + "<br>";
					if (minDaysLeftProfile < minDaysLeft)
						minDaysLeft = minDaysLeftProfile;
				}
				// When the license scope has both the Exchange and the Sugar flags, the licensed
				// figure shown is the Login of the first user license; otherwise it is the number
				// of user licenses.
				if ((LicenseFile.LastLoaded.LicenseScope & (LicenseScope.Exchange | LicenseScope.Sugar)) == (LicenseScope.Exchange | LicenseScope.Sugar))
				{
					profilesString += "Licensed Users: " + LicenseFile.LastLoaded.UserLicenses[0].Login + ", used: " + ess.UserSyncSettings.Count + "<br>";
				}
				else
				{
					profilesString += "Licensed Users: " + LicenseFile.LastLoaded.UserLicenses.Length + ", used: " + ess.UserSyncSettings.Count + "<br>";
				}
				profilesString += profileUserInfo;
			}
			return new LicenseExpirationInfo() { DaysToExpire = minDaysLeft, Info = profilesString, Timestamp = DateTime.Now };
		}

		#endregion predefined events

		#region notification processing

		/// <summary>
		/// Fills the %message% and %timestamp% template arguments and picks the subject and
		/// template. In Lite mode, agent start and daily summary use dedicated templates and
		/// rewritten messages. Every other case uses the type name plus ".tpl" as the template.
		/// </summary>
		void ProcessEvent(Notification n, NotificationProcessingType pType)
		{
			StringDictionary args = new StringDictionary();
			args.Add("%message%", n.Message);
			args.Add("%timestamp%", "" + n.Timestamp);
			string subject = "", templateId = "";
			if (GO.Lite)
			{
				string sType = "";
				if (n.Type == NotificationType.AgentInitialized)
				{
					sType = GO.LS.S("$enumLiteSyncStarted");
					templateId = GO.LS.S("$notificationTemplateLiteSyncStarted");
					subject = GO.LS.S("$cLiteAppTitle") + "/" + sType + " " + GO.LS.S("$ServiceId");
					n.Message = GO.LS.SF("$cLiteSyncRunningNotification", new object[] { DTUtils.makeIsoDate(DateTime.Now) });
				}
				else if (n.Type == NotificationType.DailySummary)
				{
					sType = GO.LS.S("$enumLiteSyncCompleted");
					templateId = GO.LS.S("$notificationTemplateLiteSyncFinished");
					subject = GO.LS.S("$cLiteAppTitle") + "/" + sType + " " + GO.LS.S("$ServiceId");
					// The completion message names today and the date seven days later, followed
					// by the original summary body.
					n.Message = GO.LS.SF("$cLiteSyncCompletedNotification", new object[] { DTUtils.makeIsoDate(DateTime.Now), DTUtils.makeIsoDate(DateTime.Now.AddDays(7)) }) + "<br><br>" + n.Message;
				}
				else
				{
					sType = GO.LS.S("$enum" + n.Type);
					templateId = (n.Type + ".tpl");
					subject = GO.LS.S("$cLiteAppTitle") + "/" + GO.LS.S("$ServiceId") + "/" + sType;
				}
			}
			else
			{
				subject = GO.LS.S("$appshortname") + "/" + GO.LS.S("$ServiceId") + "/" + n.ProfileName + ":" + GO.LS.S("$enum" + n.Type) + " at " + n.Timestamp;
				templateId = (n.Type + ".tpl");
			}

			// Needed because the Lite branches replace n.Message after %message% was first filled
			// in.
			args["%message%"] = n.Message;
			ProcessEvent(subject, args, templateId, pType, n);
		}

		/// <summary>
		/// Uses a new Mailer per call. Mail failures are reported through ErrorMessage and logged
		/// at debug level instead of being thrown.
		/// </summary>
		void ProcessEvent(string subject, StringDictionary args, string templateId, NotificationProcessingType pType, Notification n)
		{
			var m = new Mailer();
			switch (pType)
			{
				case NotificationProcessingType.Mail:
					log.Debug("Send Mail Notification: " + subject);
					m.SendNotification(subject, args, templateId);
					if (m.ErrorMessage != null)
						log.Debug("Error sending mail notification: " + m.ErrorMessage);
					break;
				case NotificationProcessingType.EventLog:
					m.WriteEventLog(subject, args, templateId, n);
					break;
			}
		}
		#endregion

		#region daily summary

		public string GetDailySummary()
		{
			return CreateDailySummaryImpl(false);
		}

		private string CreateDailySummary()
		{
			return CreateDailySummaryImpl(true);
		}

		/// <summary>
		/// Loads the previous counts into profiles, builds the report through GetProfileInfo, which
		/// compares and overwrites those counts, and writes them back only when save is true.
		/// GetDailySummary therefore previews the report without resetting the differences.
		/// </summary>
		public string CreateDailySummaryImpl(bool save)
		{
			try
			{
				profiles = new Dictionary<string, object>();
				string ppath = GetDailySummaryPath(), texts = "";
				DateTime lastDate = DateTime.MinValue;
				if (File.Exists(ppath))
				{
					// Uses UTC to match the GMT+0 label. When no file exists, DateTime.MinValue is
					// printed.
					lastDate = File.GetLastWriteTimeUtc(ppath);
					var serializer = new JsonSerializer();
					var sr = new StreamReader(ppath);
					var reader = new JsonTextReader(sr);
					var curDoc = serializer.Deserialize(reader) as JObject;
					foreach (
						var propProfile in
							curDoc.Properties())
					{
						profileSummary = new Dictionary<string, int>();
						profiles[propProfile.Name] = profileSummary;

						var subProps = curDoc[propProfile.Name] as JObject;
						foreach (
							var child in
								subProps.Properties())
						{
							// int.Parse throws on a non-integer value; the catch below then turns
							// the whole report into an empty string.
							int ival = int.Parse(subProps.Property(child.Name).Value.ToString());
							profileSummary[child.Name] = ival;
						}
					}
					sr.Close();
				}

				texts = "";
				if (!GO.Lite)
				{
					texts += "Last Summary Timestamp (GMT+0): " + DTUtils.makeIsoDateTime(lastDate) + "<br>";
				}
				texts += GetProfileInfo();

				if (save)
				{
					JsonSerializer serializer = new JsonSerializer();
					StreamWriter sw = new StreamWriter(ppath);
					JsonWriter writer = new JsonTextWriter(sw);
					writer.Formatting = Formatting.Indented;
					serializer.Serialize(writer, profiles);
					sw.Close();
				}
				return texts;
			}
			catch (Exception ex)
			{
				log.Error("Failed to generate daily summary: " + ex.Message);
			}
			return "";
		}

		/// <summary>
		/// For each profile, the journal mutex is held while every rule is counted. profileSummary
		/// is pointed at this profile's stored counts, or a new empty set, before any row is built.
		/// </summary>
		private string GetProfileInfo()
		{
			string texts = "";
			var psil = GO.GetSyncItems(true);
			foreach (SyncFileInfo item in psil)
			{
				texts += "<h3>Profile: " + item.Id + "</h3>";
				var ess = ExchangeSugarSyncSettings.Load(item.Path);
				if (!GO.Lite)
				{
					var minDaysLeftProfile = int.MaxValue;
					foreach (UserSyncSettings u in ess.UserSyncSettings)
					{
						int sdle = -1;
						if (int.TryParse(u.DaysToExpire, out sdle) && sdle < minDaysLeftProfile)
							minDaysLeftProfile = sdle;
					}
					if (minDaysLeftProfile != int.MaxValue)
					{
						texts += "Days to Expire: " + minDaysLeftProfile + "<br>";
					}
					// Outside Lite mode, the user limit shown is the number of license slots from
					// the license manager, not from LicenseFile.
					texts += "Max Users: " + GMLicenseManager.SharedInstance.LicenseSlots.Count + ", used: " + ess.UserSyncSettings.Count + "<br>";
				}

				var jf = new JournalFile(ess.ResolveDataItemPath("journal.txt"));
				jf.AttachRead();
				jf.TabDelimitedFile.AcquireMutex();

				string bodyText = "";
				if (!profiles.ContainsKey(item.Id))
				{
					profileSummary = new Dictionary<string, int>();
					profiles[item.Id] = profileSummary;
				}
				else
				{
					profileSummary = (Dictionary<string, int>)profiles[item.Id];
				}

				foreach (CommonSyncSettings common in ess.CommonSettings)
				{
					foreach (SyncItemSetting sis in common.SyncItemSettings)
					{
						bodyText += GetJournalSummary(jf, sis);
					}
				}

				jf.TabDelimitedFile.ReleaseMutex();
				jf.CloseJournal();
				texts +=
					"<br><table class=\"RuleSummary\"><th class=\"RuleHeader\">Synchronization Rule</th><th class=\"NumberHeader\">New</th><th class=\"NumberHeader\">Updated</th><th class=\"NumberHeader\">Merged</th>"
						+ bodyText + "</table><br>";
			}
			return texts;
		}

		/// <summary>
		/// Produces one table row with New, Sync and Merge counts for the rule's scope and
		/// direction. Each count is followed by its increase since the last saved summary. Child
		/// rules are recursed after the parent, so nested rules appear as rows after it.
		/// </summary>
		string GetJournalSummary(JournalFile jf, SyncItemSetting sis)
		{
			string scope = sis.GetScope();
			string texts = "<tr><td>" + sis.Name + "<br>" + scope + "</td>";
			string direction = "" + sis.GetTemplate().SyncDirection;
			int addCount = jf.GetItemsByActionAndScope(JournalActions.New, scope, direction, true);
			int updateCount = jf.GetItemsByActionAndScope(JournalActions.Sync, scope, direction, true);
			int mergeCount = jf.GetItemsByActionAndScope(JournalActions.Merge, scope, direction, true);
			// MakeDifference must run before the counts are stored below, or every difference
			// would be zero.
			texts += "<td>" + addCount + MakeDifference(MakeKey(sis.Name, scope, JournalActions.New), addCount) + "</td>";
			texts +=
				"<td>" + updateCount + MakeDifference(MakeKey(sis.Name, scope, JournalActions.Sync), updateCount)
					+ "</td>";
			texts +=
				"<td>" + mergeCount + MakeDifference(MakeKey(sis.Name, scope, JournalActions.Merge), mergeCount)
					+ "</td></tr>";

			//save summaries
			profileSummary[MakeKey(sis.Name, scope, JournalActions.New)] = addCount;
			profileSummary[MakeKey(sis.Name, scope, JournalActions.Sync)] = updateCount;
			profileSummary[MakeKey(sis.Name, scope, JournalActions.Merge)] = mergeCount;

			foreach (SyncItemSetting subsis in sis.ChildItems)
				texts += GetJournalSummary(jf, subsis);
			return texts;
		}

		/// <summary>
		/// Example: a stored value of 12 and n of 15 give "(3)". An equal or lower count, or no
		/// stored key, gives an empty string.
		/// </summary>
		string MakeDifference(string key, int n)
		{
			string s = "";
			if (profileSummary.ContainsKey(key))
			{
				int diff = n - profileSummary[key];
				if (diff > 0)
					s = "(" + diff + ")";
			}
			return s;
		}

		private string GetDailySummaryPath()
		{
			// One daily summary file is shared by all profiles of this service id.
			return Path.Combine(GO.GetAppGlobalSettingsFolder(), GO.LS.S("$ServiceId") + "DailySummary.json");
		}

		private string GetNotificationSummaryPath(string profileName)
		{
			return Path.Combine(GO.GetAppGlobalSettingsFolder(), GO.LS.S("$ServiceId") + profileName + "NotificationSummary.json");
		}

		static string MakeKey(string name, string nodeScope, JournalActions action)
		{
			// Example: name "Contacts", scope "S" and New give "ContactsS#New".
			return name + nodeScope + "#" + action;
		}
		#endregion
		#endregion

		#region static notification methods
		static NotificationEntryType MapNotificationEntryType(NotificationType nType)
		{
			// Any type not listed below counts as an Error; only LicenseNotFound is a Warning.
			var entryType = NotificationEntryType.Error;

			if (nType == NotificationType.ServiceStart
				|| nType == NotificationType.ServiceStop
				|| nType == NotificationType.DailySummary
				|| nType == NotificationType.AgentInitialized
				|| nType == NotificationType.AgentFinalized
				)
				entryType = NotificationEntryType.Information;
			else if (nType == NotificationType.LicenseNotFound)
				entryType = NotificationEntryType.Warning;
			return entryType;
		}

		public static string GetNotificationTooltipText(List<Notification> nc)
		{
			// A null list yields an empty string.
			if (nc == null)
				return "";

			string tooltipText = "";
			foreach (var n in nc)
				tooltipText += n.ToString();

			return tooltipText;
		}

		public static string GetNotificationTooltipText(List<Notification> nc, NotificationEntryType entryType)
		{
			if (nc == null)
				return "";

			string tooltipText = "";
			foreach (var n in nc)
				if (n.EntryType == entryType)
					tooltipText += n.ToString();

			return tooltipText;
		}

		public static int GetNotificationCount(List<Notification> nc, NotificationEntryType entryType)
		{
			int count = 0;
			foreach (var n in nc)
				if (n.EntryType == entryType)
					count++;
			return count;
		}

		public static bool HasNotificationSeverity(List<Notification> nc, NotificationEntryType entryType)
		{
			foreach (var n in nc)
				if (n.EntryType == entryType)
					return true;
			return false;
		}

		/// <summary>
		/// Writes the text to a data-folder file and opens it with the shell's default handler for
		/// .txt.
		/// </summary>
		public static void DisplayNotifications(string text)
		{
			try
			{
				var path = GlobalOptions.SharedInstance.ResolveDataPath("ProfileEventsSummary.txt");
				var sw = new StreamWriter(path);
				// CRLF pairs are first collapsed to LF, then every LF is expanded to the platform
				// newline, so mixed line endings come out uniform.
				text = (text ?? "").Replace(Environment.NewLine, "\n");
				text = (text ?? "").Replace("\n", Environment.NewLine);
				sw.WriteLine(text);
				sw.Close();
				Process.Start(path);
			}
			catch (System.ComponentModel.Win32Exception win32Ex)
			{
				// Only this one error code is logged; other Win32Exceptions are swallowed without
				// a log entry.
				if (win32Ex.ErrorCode == unchecked((Int32)0x80004005))
					log.Debug("error display notifications: " + win32Ex.Message);
			}
			catch (Exception ex)
			{
				log.Debug("error display notifications: " + ex.Message);
			}
		}
		#endregion
	}

}
