/*
 * Keeps one UserFolderMonitor per user in FolderMonitors, creating each through
 * CrmBackendFactory.Factory and starting it at once. StartAll walks the users in the settings,
 * starts a monitor for each licensed user and reports the others through status text, the log and
 * a notification event. CheckPulls, CheckCrmItems and StopMonitoring pass the same call to every
 * monitor in the list, in list order. Processor must be set before any monitor is started, because
 * each new monitor is created with it and StartAll reports status through it.
 */
using VALRABEX.Sync.Settings;
using System.Collections.Generic;
using System.Reflection;

namespace VALRABEX.Sync.Processor
{
    public class FolderMonitor
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static int MaxPullRetryCount = -1;

        public static bool UnsubscribeOnStopMinitoring = false;

        public FolderMonitor()
        {
            FolderMonitors = new FolderMonitorList();
        }

        public SyncProcessor Processor { get; set; }

        public FolderMonitorList FolderMonitors { get; set; }

        public UserFolderMonitor StartForUser(UserSyncSettings user)
        {
            // The monitor is added to the list before StartMonitoring runs, so it stays in
            // FolderMonitors and receives later calls even if it fails to start.
            UserFolderMonitor folderMonitor = CrmBackendFactory.Factory.CreateUserFolderMonitor(Processor, user);
            FolderMonitors.Add(folderMonitor);
            folderMonitor.StartMonitoring();
            return folderMonitor;
        }
        
        /// <summary>
        /// Returns false only when a started monitor is non-null and reports IsMonitorActive false;
        /// users without a license are reported but do not change the result. For example, with
        /// three users where one is unlicensed and one of the two started monitors is inactive, the
        /// result is false.
        /// </summary>
        public bool StartAll(ExchangeSugarSyncSettings settings)
        {
            bool res = true;
            foreach (UserSyncSettings user in settings.UserSyncSettings)
            {
                if (!CrmBackendFactory.Factory.CheckLRights(user))
                {
                    Processor.OnStatus(VALRABEX.Common.Locale.Loc.S("$errorLicenseExpired") + ": " + user.SugarUserId + "/" + user.ExchangeUserId);
                    log.Debug("No license for user: " + user.SugarUserId);
                    VALRABEX.Sync.ClientServer.Client.NService.RegisterEvent(NotificationType.LicenseNotFound, "No license for user: " + user.SugarUserId + "/" + user.ExchangeUserId);
                }
                else
                {
                    UserFolderMonitor monitor = StartForUser(user);
                    // A null monitor from the factory counts as success here.
                    if ((monitor != null) && !monitor.IsMonitorActive)
                    {
                        res = false;
                    }
                }
            }
            return res;
        }

        public void CheckPulls()
        {
            foreach (UserFolderMonitor user in FolderMonitors)
            {
                user.CheckPulls();
            }
        }

        public void CheckCrmItems()
        {
            foreach (UserFolderMonitor user in FolderMonitors)
            {
                user.CheckCrmItems();
            }
        }

        public void StopMonitoring()
        {
            foreach (UserFolderMonitor user in FolderMonitors)
            {
                user.StopMonitoring();
            }
        }

        /// <summary>
        /// Users are matched with ==. When no monitor matches, a new one is created, added and
        /// started, so this lookup can grow the list.
        /// </summary>
        public UserFolderMonitor GetUserMonitor(Settings.UserSyncSettings user)
        {           
            foreach (UserFolderMonitor ufm in FolderMonitors)
            {
                if (user == ufm.User)
                {
                    return ufm;
                }
            }
            return StartForUser(user);
        }
    }


    public class FolderMonitorList : List<UserFolderMonitor>
    {
    }
}
