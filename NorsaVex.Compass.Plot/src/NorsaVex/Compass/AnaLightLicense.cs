namespace NorsaVex.Compass
{
    using System;
    using NorsaVex.Compass.Plugin;
    using NorsaVex.Compass.DataModel;
    using NorsaVex.Compass.DataModel.Plot;
    using System.Windows.Forms;

    /// <summary>
    /// This class provides attributes and tools for validating,displaying daality light license
    /// </summary>
    public sealed class AnaLightLicense
    {
        /// <summary>
        /// An instance of the class
        /// </summary>
        private static volatile AnaLightLicense instance;

        /// <summary>
        /// A synchronization object for locking the singleton instance
        /// </summary>
        private static object syncRoot = new Object();

        /// <summary>
        /// licence management
        /// </summary>
        private readonly IAOLManagerService aolService;

        /// <summary>
        /// Module number passed to every license query on the service.
        /// </summary>
        private readonly int module;

        /// <summary>
        /// Alert whether expired or not,just once.
        /// </summary>
        private bool expiryDateShown;

        /// <summary>
        /// Initializes a new instance of the AnaLightLicense class.
        /// </summary>
        private AnaLightLicense()
        {
            aolService = DataModelSubsystem.AOLManagerService;
        }

        /// <summary>
        /// Gets the current AnaLightLicense instance and creates one if one does not exist.
        /// </summary>
        /// <value>
        /// An AnaLightLicense instance.
        /// </value>
        public static AnaLightLicense Instance
        {
            get
            {
                if (instance == null)
                {
                    // Checked again inside the lock so two threads that both saw null build only
                    // one instance; the volatile field lets other threads see the finished object.
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new AnaLightLicense();
                        }
                    }
                }

                return instance;
            }
        }

        public bool IsOemLicense()
        {
            return aolService.IsOemLicense(module);
        }

        public bool IsFullLicense()
        {
            // An OEM installation counts as fully licensed without asking the service.
            if (GlobalSettings.Installation == GlobalSettings.ProductMode.OEM)
            {
                return true;
            }
            return aolService.IsFullLicense(module);
        }

        public void ShowExpiryDate()
        {
            DateTime expiryDate = aolService.ExpiryDate(module);
            // Warns only for an OEM license that has not yet been warned about in this process and
            // expires within 30 days of now.
            if (!IsOemLicense() || this.expiryDateShown || ((expiryDate - DateTime.Now) > new TimeSpan(30, 0, 0, 0)))
            {
                return;
            }
            // Measured from midnight today, so Days counts whole days: expiry 2 days 10 hours
            // after midnight gives 2.
            TimeSpan remainingDays = expiryDate - DateTime.Now.Date;

            // Zero or less means expiry at or before the start of today.
            if (remainingDays > new TimeSpan(0))
            {
                MessageBox.Show(TextRepository.Instance.GetText("Plot.LicenseExpiresInP1.Text") + " " + (remainingDays.Days).ToString() + " " + TextRepository.Instance.GetText("Plot.LicenseExpiresInP2.Text") + ".", TextRepository.Instance.GetText("About.ExpiryDate") + " " + expiryDate.ToShortDateString());
            }
            else
            {
                MessageBox.Show("License has expired.");
            }
            // Set after either message so the warning appears once per process, as the instance is
            // shared.
            this.expiryDateShown = true;
        }
    }
}
