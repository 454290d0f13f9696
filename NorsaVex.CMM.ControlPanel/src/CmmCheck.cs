namespace NorsaVex.CMM.ControlPanel
{
    using System;
    using System.ComponentModel;
    using System.Net;
    using System.Threading.Tasks;
    using System.Windows.Forms;

    public delegate void CmmCheckSuccessfull();
    public delegate void CmmChanged();

    /// <summary>
    /// Indicator control checking that the CMM web resource is reachable.
    /// </summary>
    public class CmmCheck : UserControl
    {
        #region Private declarations

        private System.Windows.Forms.Timer timer;

        private bool successStatusChanged;

        private bool successful;

        private readonly object statusLock = new object();

        private System.ComponentModel.IContainer components;
        private PictureBox imgBox;

        #endregion

        #region Constructor

        public CmmCheck()
        {
            InitializeComponent();
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Host to check
        /// </summary>
        public string Host { get; set; }

        /// <summary>
        /// Plant name
        /// </summary>
        public string Plant { get; set; }

        /// <summary>
        /// CMM name
        /// </summary>
        public string CMM { get; set; }

        /// <summary>
        /// Path of the CMM resource on the host
        /// </summary>
        public string CMMPath { get; set; }

        /// <summary>
        /// Indicates last status....
        /// </summary>
        public bool Successful
        {
            get
            {
                return successful;
            }

            private set
            {
                // The flag stays set until the next tick reads and clears it to decide whether
                // to raise events.
                lock (statusLock)
                {
                    if (successful != value)
                    {
                        successStatusChanged = true;
                    }

                    successful = value;
                }
            }
        }

        #endregion

        #region Public events

        /// <summary>
        /// Raised when the check status changes
        /// </summary>
        public event CmmChanged CmmStateChanged;

        /// <summary>
        /// Raised when the check status changed to successful
        /// </summary>
        public event CmmCheckSuccessfull CmmCheckSuccessfull;

        #endregion

        #region Overrides

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            InitTimer();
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

            if (Start)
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
            // The timer is created only once, so a timer started before load keeps working.
            if (timer != null)
            {
                return;
            }

            timer = new System.Windows.Forms.Timer();
            timer.Interval = 250;
            timer.Tick += TimerOnTick;
        }

        /// <summary>
        /// Executed whenever the timer fires
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TimerOnTick(object sender, EventArgs e)
        {
            // A tick can still arrive after Stop; it is ignored.
            if (!timer.Enabled)
            {
                return;
            }

            // The icon shows the result left by earlier background checks, not the one this tick
            // is about to start.
            imgBox.Image = Successful ? Resources.IconOk : Resources.IconNotOk;

            // All four values are needed to build the address. If any is missing, the status is
            // failure and no request is sent.
            if (string.IsNullOrEmpty(Host) ||
                string.IsNullOrEmpty(CMMPath) ||
                string.IsNullOrEmpty(Plant) ||
                string.IsNullOrEmpty(this.CMM))
            {
                //// Nothing to check
                Successful = false;
                if (TakeStatusChanged() && CmmStateChanged != null)
                {
                    CmmStateChanged();
                }

                return;
            }

            // Events are raised on the tick after a background check changed the status.
            // CmmCheckSuccessfull fires only when that change was to true.
            if (TakeStatusChanged() && CmmStateChanged != null)
            {
                CmmStateChanged();
                if (Successful && CmmCheckSuccessfull != null)
                {
                    CmmCheckSuccessfull();
                }
            }

            //// Check resource in background
            Task.Factory.StartNew(() =>
                {
                    string url = string.Format("http://{0}/{1}{2}/{3}", Host, CMMPath, Plant, this.CMM);
                    HttpWebResponse response = null;
                    try
                    {
                        var request = (HttpWebRequest)WebRequest.Create(url);
                        // HEAD fetches headers only. GetResponse throws WebException for error
                        // status codes, so only a non-error reply counts as success.
                        request.Method = "HEAD";
                        // The timeout equals the 250 ms timer interval, but a new task is started
                        // on every tick regardless of earlier ones.
                        request.Timeout = 250;
                        response = (HttpWebResponse)request.GetResponse();
                        Successful = true;
                    }
                    catch (Exception)
                    {
                        Successful = false;
                    }
                    finally
                    {
                        // The response must be closed to release its connection; otherwise later
                        // requests to the same host wait for a free connection.
                        if (response != null)
                        {
                            response.Close();
                        }
                    }
                });
        }

        private bool TakeStatusChanged()
        {
            lock (statusLock)
            {
                bool changed = successStatusChanged;
                successStatusChanged = false;
                return changed;
            }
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
            // CmmCheck
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.imgBox);
            this.Name = "CmmCheck";
            this.Size = new System.Drawing.Size(16, 16);
            ((System.ComponentModel.ISupportInitialize)(this.imgBox)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
        #endregion
    }
}
