using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using VALRABEX.Sync.Settings;

namespace VALRABEX.Sync
{
    /// <summary>
    /// What the last lite run of a tenant used (its port and the run's options), kept as JSON in
    /// the tenant's global settings folder.
    /// </summary>
    public class LiteHistory
    {
        static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        readonly GlobalOptions go;

        public LiteHistory(GlobalOptions go)
        {
            this.go = go;
            Options = new Dictionary<string, string>();
        }

        public Dictionary<string, string> Options { get; set; }

        string FilePath
        {
            get { return Path.Combine(go.GetAppGlobalSettingsFolder(), "LiteHistory.json"); }
        }

        /// <summary>Reads the history; a missing or unreadable file leaves it empty.</summary>
        public void Load()
        {
            Options = new Dictionary<string, string>();
            try
            {
                if (File.Exists(FilePath))
                    Options = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath)) ?? Options;
            }
            catch (Exception ex)
            {
                log.Debug("Cannot read lite history " + FilePath + ": " + ex.Message);
            }
        }

        public void Save()
        {
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Options, Formatting.Indented));
        }
    }
}
