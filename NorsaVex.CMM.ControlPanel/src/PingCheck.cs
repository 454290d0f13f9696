namespace NorsaVex.CMM.ControlPanel
{
    using System;
    using System.ComponentModel;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Text;
    using System.Threading.Tasks;
    using System.Timers;
    using System.Windows.Forms;

    public delegate void PingChanged();

    public delegate void PingSuccessful();

    public class PingCheck : UserControl
    {
        #region Private declarations

        private System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();

        private Ping ping;

        private bool callInProgress;

        private bool resolvingHost;

        private int retryCount;

        private const int MaxRetryCount = 4;
        private System.ComponentModel.IContainer components;
        private PictureBox imgBox;

        #endregion

        #region Public properties
        /// <summary>
        /// Hostname or address to ping
        /// </summary>
        public string HostNameOrAddress { get; set; }

        /// <summary>
        /// Indicates last status....
        /// </summary>
        public bool Successful { get; private set; }

        #endregion

        #region Public events

        /// <summary>
        /// Raised when the ping status changes
        /// </summary>
        public event PingChanged PingStatusChanged;

        /// <summary>
        /// Raised when a ping succeeded
        /// </summary>
        public event PingSuccessful PingSuccessful;

        #endregion

        #region Overrides

        #region Event onLoad

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // The field timer has no Tick handler and is replaced here, so StartStopCheck(true)
            // has an effect only after load.
            InitTimer();

            // Ticks use this Ping, so they must not run before OnLoad.
            ping = new Ping();
            ping.PingCompleted += Ping_PingCompleted;
            callInProgress = false;
        }
        #endregion

        #endregion

        #region Constructor

        public PingCheck()
        {
            InitializeComponent();
        }

        #endregion

        #region Functions

        /// <summary>
        /// Enables the checking routine
        /// </summary>
        /// <param name="Start"></param>
        public void StartStopCheck(bool Start)
        {
            if (timer == null)
            {
                InitTimer();
            }

            if (Start == true)
            {
                timer.Start();
            }
            else
            {
                timer.Stop();
            }
        }

        #endregion

        #region Private functions

        /// <summary>
        /// Initialize the timer object
        /// </summary>
        private void InitTimer()
        {
            if (timer != null)
            {
                timer.Dispose();
            }

            timer = new System.Windows.Forms.Timer();
            // The interval is 2500 ms.
            timer.Interval = 250 * 10;
            timer.Tick += TimerOnTick;
        }

        /// <summary>
        /// Executed whenever the timer fires
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        private void TimerOnTick(object sender, EventArgs eventArgs)
        {
            if (timer.Enabled == false)
            {
                return;
            }

            // resolvingHost skips new lookups while one is running, and the indicator shows
            // failure meanwhile. Uri.CheckHostName accepts DNS names, IPv4 and IPv6 addresses;
            // Basic and Unknown forms are rejected.
            if (resolvingHost ||
                string.IsNullOrEmpty(HostNameOrAddress) ||
                !ValidateHostName(HostNameOrAddress))
            {
                //// Abort due to reasons:
                //// 1. Name resolution is in progress
                //// 2. Host is not specified
                //// 3. Host name is invalid

                ExtensionMethods.InvokeIfRequired(
                    this,
                    () => SetIndicator(false, null));
                return;
            }
            //// Resolve host in background

            Task.Factory.StartNew(() =>
                {
                    //// Host name resolution

                    IPAddress address;
                    try
                    {
                        //// Address must be resolved first
                        resolvingHost = true;

                        //// Try to resolve host name
                        IPAddress[] addresses = Dns.GetHostAddresses(HostNameOrAddress);
                        if (addresses.Length == 0)
                        {
                            //// No address found
                            resolvingHost = false;
                            ExtensionMethods.InvokeIfRequired(
                                this,
                                () => SetIndicator(false, null));
                            return;
                        }

                        // Only the first resolved address is pinged.
                        address = addresses[0];

                        //// OK to go....
                        resolvingHost = false;
                    }
                    catch (Exception)
                    {
                        //// No more trials -> we start pinging endless
                        resolvingHost = false;
                        // A failed lookup shows failure, as no address does, and the next tick
                        // tries again.
                        ExtensionMethods.InvokeIfRequired(
                            this,
                            () => SetIndicator(false, null));
                        return;
                    }
                    //// Ping host name
                    string pingData = "Control panel ping data.";

                    //// Byte array with data
                    byte[] bytes = Encoding.ASCII.GetBytes(pingData);

                    try
                    {
                        // While a ping is outstanding, ticks are skipped until retryCount reaches
                        // MaxRetryCount. Ticks 1 to 4 only count up, and tick 5 cancels and
                        // resends, which with the 2500 ms timer is about 12.5 s. Each send waits
                        // up to 500 ms and carries the 24 ASCII bytes of pingData.
                        if (callInProgress)
                        {
                            if (retryCount < MaxRetryCount)
                            {
                                retryCount++;
                                return;
                            }

                            //// Host does not respond for 5 x timer, we cancel current ping operation and create new ping event...
                            ping.SendAsyncCancel();
                        }

                        //// Trigger ping
                        ping.SendAsync(address, 500, bytes);
                        // The counters are reset only after SendAsync returned. If it throws, the
                        // previous state is kept and the catch ends this attempt.
                        retryCount = 0;
                        callInProgress = true;
                    }
                    catch (Exception)
                    {
                        //// Let thos frame end on error...
                    }
                });
        }

        /// <summary>
        /// Run whenever the callback has been called
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Ping_PingCompleted(object sender, PingCompletedEventArgs e)
        {
            // The completion handler may run off the UI thread, so all state and indicator updates
            // are marshalled to it.
            ExtensionMethods.InvokeIfRequired(
                this,
                () =>
                    {
                        //// Callback occurred ...
                        callInProgress = false;

                        bool status = false;

                        if (e.Reply != null)
                        {
                            status = (e.Reply.Status == IPStatus.Success);
                        }

                        // Success needs both no error and a reply with status Success. A timed-out
                        // ping gives a reply with a different status and counts as failure.
                        SetIndicator((e.Error == null) && status, e);
                    });
        }

        /// <summary>
        /// Set the indicator, check if indicator changed 
        /// </summary>
        /// <param name="Status"></param>
        /// <param name="pingResult"></param>
        private void SetIndicator(bool Status, PingCompletedEventArgs pingResult)
        {
            // The change is measured before Successful is updated. PingStatusChanged fires only on
            // a change, while PingSuccessful fires on every successful reply.
            bool hasChanged = (Status != this.Successful);

            if (Status == true)
            {
                //// No errors, check if we pinged correctly
                if (pingResult.Reply != null)
                {
                    imgBox.Image = Resources.IconOk;
                    Successful = true;
                    // pingResult is never null when Status is true, because callers pass null only
                    // with false.
                    if (PingSuccessful != null)
                    {
                        PingSuccessful();
                    }
                } 
            }
            else
            {
                //// We've got an non-desired answer here
                imgBox.Image = Resources.IconNotOk;
                Successful = false;
            }

            //// Raise event when the status has changed
            if (hasChanged)
            {
                if (PingStatusChanged != null)
                {
                    PingStatusChanged();
                }
            }
        }

        /// <summary>
        /// Validates a hostname
        /// </summary>
        /// <param name="host"></param>
        /// <returns></returns>
        private bool ValidateHostName(string host)
        {
            if (string.IsNullOrEmpty(host))
            {
                //// we don't allow empty string or null reference
                return false;
            }

            UriHostNameType hostNameType = Uri.CheckHostName(host);
            switch (hostNameType)
            {
                case UriHostNameType.Dns:
                    return true;
                case UriHostNameType.IPv4:
                case UriHostNameType.IPv6:
                    return true;
            }

            return false;
        }

        #endregion


        #region Form designer stuff

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing && (timer != null))
            {
                timer.Stop();
                timer.Dispose();
            }
            base.Dispose(disposing);
        }


        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.imgBox = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.imgBox)).BeginInit();
            this.SuspendLayout();
            // 
            // imgBox
            // 
            this.imgBox.Location = new System.Drawing.Point(0, 0);
            this.imgBox.Name = "imgBox";
            this.imgBox.Size = new System.Drawing.Size(16, 16);
            this.imgBox.TabIndex = 0;
            this.imgBox.TabStop = false;
            // 
            // PingCheck
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.imgBox);
            this.DoubleBuffered = true;
            this.Name = "PingCheck";
            this.Size = new System.Drawing.Size(16, 16);
            ((System.ComponentModel.ISupportInitialize)(this.imgBox)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
        #endregion
    }

}
