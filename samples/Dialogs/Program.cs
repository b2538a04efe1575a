using System;
using System.Windows.Forms;
using VALRABEX.Common;
using VALRABEX.Sync;
using VALRABEX.Sync.Journal;
using VALRABEX.Sync.Processor;
using VALRABEX.Sync.Settings;

namespace DialogsSample
{
    /// <summary>
    /// Example host program: opens the library's dialogs one after the other, as a host program
    /// would: the global options, the journal of a profile (first argument, default "Sample") and
    /// the reset of the last sync time of the first rule in force for the profile's first user pair.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            ResMgr.ForceLocalResources = true;
            GlobalOptions.Reload(args);
            string profile = args.Length > 0 && !args[0].StartsWith("/") ? args[0] : "Sample";

            new GlobalOptionsDialog().ShowDialog();

            ExchangeSugarSyncSettings settings = ExchangeSugarSyncSettings.Load(profile);
            new JournalViewerDialog(settings.ResolveDataItemPath("journal.txt"), null, null, profile).ShowDialog();

            SyncItemSetting rule = settings.UserSyncSettings[0].AllSyncSettings[0];
            new ResetSyncSettings { SIS = rule }.ShowDialog();
        }
    }
}
