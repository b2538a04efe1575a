/*
 * Creates the CRM adapter for a user through the backend factory and makes it SyncUtils'
 * destination adapter, logging the start, the outcome and the elapsed time.
 */
using System;
using VALRABEX.B.Sugar;
using VALRABEX.Sync;
using VALRABEX.Sync.Settings;

namespace EACommand
{
    public partial class FastArchive
    {
        /// <summary>
        /// Connects the CRM adapter for the user, as the CRM destination of the archive.
        /// </summary>
        private bool AttachCrm(UserSyncSettings uss)
        {
            var tBegin = DateTime.Now; Log("BAttachCrm");
            try
            {
                // The as cast gives null for an adapter of another type, and the method then
                // returns false. Creation errors are written to the console only.
                sAdapter = CrmBackendFactory.Factory.CreateCrmAdapter(SyncSettings.CrmConnectionSettings, uss.SugarUserId, false) as SugarAdapter;
                SyncUtils.DstAdapter = sAdapter;
            }
            catch (Exception ex)
            {
                System.Console.Write("Error creating CRM adapter: " + ex.ToString());
            }
            Log($"EAttachCrm: {sAdapter != null} :{(DateTime.Now - tBegin).ToString()}");
            return sAdapter != null;
        }
    }
}
