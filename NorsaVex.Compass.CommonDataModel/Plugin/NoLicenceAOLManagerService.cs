// Stand-in for the analyzer-module licence service (IAOLManagerService), which is not in this repository: no key, no licence held.
using System;

namespace NorsaVex.Compass.Plugin
{
    /// <summary>
    /// Stand-in for the licence service of the analyzer modules (IAOLManagerService), which is not in
    /// this repository. There is no licence key: it answers that no licence is held for any module.
    /// </summary>
    public class NoLicenceAOLManagerService : IAOLManagerService
    {
        public string Name
        {
            get { return typeof(IAOLManagerService).FullName; }
        }

        public string Description
        {
            get { return Name; }
        }

        public string ServiceType
        {
            get { return Name; }
        }

        public bool IsOemLicense(int module)
        {
            return false;
        }

        public bool IsFullLicense(int module)
        {
            return false;
        }

        /// <summary>No licence, so none that expires: the earliest date.</summary>
        public DateTime ExpiryDate(int module)
        {
            return DateTime.MinValue;
        }
    }
}
