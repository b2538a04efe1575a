using System;
using System.Windows.Forms;
using VALRABEX.Common;
using VALRABEX.Sync.Settings;

namespace Configurator
{
    static class Program
    {
        // main entry point: prepares resources and global options as the other programs do, then
        // shows the main window
        [STAThread]
        static void Main(string[] args)
        {
            ResMgr.ForceLocalResources = true;
            GlobalOptions.Reload(args);
            Application.Run(new VALRABEX.Sync.Configurator());
        }
    }
}
