// Stand-in for the product's client licence handling (CvmLicence), which is not in this repository: no key, no licence held.
using log4net;

namespace NorsaVex.Compass.CvmLicence
{
    /// <summary>
    /// The client's licence (CVM client seat). Stand-in for the licence handling of the product,
    /// which is not in this repository: there is no licence key, so Init finds no licence and the
    /// client holds none (ClientID stays empty; servers refuse requests that need a licensed client).
    /// </summary>
    public sealed class LicenceManager
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(LicenceManager));
        private static readonly LicenceManager instance = new LicenceManager();

        private LicenceManager()
        {
            ClientID = string.Empty;
        }

        public static LicenceManager Instance
        {
            get { return instance; }
        }

        /// <summary>Id of the licensed client; empty while no licence is held.</summary>
        public string ClientID { get; private set; }

        public void Init()
        {
            ClientID = string.Empty;
            log.Warn("No client licence is held.");
        }

        public void Stop()
        {
            ClientID = string.Empty;
        }
    }
}
