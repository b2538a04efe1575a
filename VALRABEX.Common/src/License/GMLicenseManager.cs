// Stand-in for the product's licence manager: the vendor's licence format and key are not in the
// project, so it accepts no licence file. LoadLicenses reports that no valid licence was found,
// every feature is missing and the days to expire are 0. The manager made last is the shared one.
using System;
using System.Collections.Generic;
using System.IO;

namespace VALRABEX.Common.License
{
    public class GMLicenseManager
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(GMLicenseManager));
        private static GMLicenseManager sharedInstance;
        private readonly List<LicenseLocation> locations = new List<LicenseLocation>();
        private string tempLicensePath;

        public static GMLicenseManager SharedInstance
        {
            get
            {
                if (sharedInstance == null) sharedInstance = new GMLicenseManager("");
                return sharedInstance;
            }
        }

        public GMLicenseManager(string serviceId)
        {
            ServiceId = serviceId;
            sharedInstance = this;
            LicenseSlots = new List<string>();
            LastLoadMessages = "";
        }

        public string ServiceId { get; private set; }

        /// <summary>
        /// User pairs that took a slot of a loaded licence.
        /// </summary>
        public List<string> LicenseSlots { get; private set; }

        public string LastLoadMessages { get; private set; }

        public void AddLocation(LicenseLocation location)
        {
            locations.Add(location);
        }

        /// <summary>
        /// Reads every location in priority order; no file is accepted as a valid licence.
        /// </summary>
        public bool LoadLicenses(bool silent)
        {
            List<string> messages = new List<string>();
            locations.Sort((a, b) => b.LocationPriority.CompareTo(a.LocationPriority));
            foreach (LicenseLocation l in locations)
            {
                if (!String.IsNullOrEmpty(l.LocalPath) && File.Exists(l.LocalPath))
                    messages.Add(l.LocalPath + ": not a valid licence");
            }
            messages.Add("No valid licence found");
            LastLoadMessages = String.Join(Environment.NewLine, messages.ToArray());
            log.Info(LastLoadMessages);
            LicenseSlots.Clear();
            LicenseFile.LastLoaded = new LicenseFile();
            return false;
        }

        public bool TakeLicenseSlot(string crmServerIdentity, string mailServerType, string crmUserId, string mailUserId)
        {
            return false;
        }

        public bool IsFeatureMissing(ToolContext tc, ProductFeature feature)
        {
            return true;
        }

        public bool IsFeatureMissing(ProductFeature feature, string crmServerIdentity, string crmUserId, string mailServerUrl, string mailUserId)
        {
            return true;
        }

        public int GetDaysToExpire(string crmServerIdentity, string crmUserId, string mailServerUrl, string mailUserId)
        {
            return 0;
        }

        public void SetTempLicense(string path)
        {
            tempLicensePath = path;
        }

        /// <summary>
        /// Copies the licence file given to SetTempLicense to the first location with a path.
        /// </summary>
        public void DeployTempLicense()
        {
            LicenseLocation target = locations.Find(l => !String.IsNullOrEmpty(l.LocalPath));
            if (tempLicensePath != null && target != null)
                File.Copy(tempLicensePath, target.LocalPath, true);
        }
    }
}
