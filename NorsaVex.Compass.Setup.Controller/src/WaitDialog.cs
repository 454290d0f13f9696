/*
 * Shows a small tool window with a message, a state line, an animated bar and a Cancel button
 * while a long operation runs elsewhere. The OpCompleted flag ties these together. Until
 * OperationCompleted sets it, closing is refused unless Cancel is enabled, and any close that does
 * go through raises CancelRequired just as a Cancel click does. The text setters and
 * OperationCompleted marshal onto the UI thread, so a worker thread can drive the dialog. Call
 * ResetOperationCompleted before showing the same instance again.
 */
namespace NorsaVex.Compass.Setup.Controller
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Threading;
    using System.Windows.Forms;

    public class WaitDialog : Form
    {
        private Button btnCancel;
        private Label lblText;
        private Label lbState;
        private WaitProgressBar waitBar;
        private IContainer components;
        private bool OpCompleted;

        public event EventHandler CancelRequired;

        /// <summary>
        /// The localized texts applied after InitializeComponent replace the literal captions set
        /// there.
        /// </summary>
        public WaitDialog()
        {
            this.InitializeComponent();
            this.UpdateLabels();
        }

        private void UpdateLabels()
        {
            this.btnCancel.Text = CLTextRepository.Instance.GetText("_Client.Common.Cancel.Text");
            this.lblText.Text = CLTextRepository.Instance.GetText("WaitDialog.lblText.Text");
            this.Text = CLTextRepository.Instance.GetText("WaitDialog.Caption.Text");
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(WaitDialog));
            this.btnCancel = new Button();
            this.lblText = new Label();
            this.lbState = new Label();
            this.waitBar = new WaitProgressBar();
            base.SuspendLayout();
            this.btnCancel.DialogResult = DialogResult.Cancel;
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            resources.ApplyResources(this.lblText, "lblText");
            this.lblText.Name = "lblText";
            this.lblText.Text = "Transmission in progress";
            resources.ApplyResources(this.lbState, "lbState");
            this.lbState.Name = "lbState";
            resources.ApplyResources(this.waitBar, "waitBar");
            this.waitBar.Name = "waitBar";
            this.waitBar.BorderStyle = BorderStyle.Fixed3D;
            base.CancelButton = this.btnCancel;
            resources.ApplyResources(this, "$this");
            base.Controls.Add(this.lblText);
            base.Controls.Add(this.btnCancel);
            base.Controls.Add(this.lbState);
            base.Controls.Add(this.waitBar);
            base.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "WaitDialog";
            this.Text = "Wait Dialog";
            base.ShowInTaskbar = false;
            base.Closed += new EventHandler(this.WaitDialog_Closed);
            base.Load += new EventHandler(this.CLOperationInProgressDialog_Load);
            base.ResumeLayout(false);
        }

        /// <summary>
        /// The button also has DialogResult.Cancel, so in a modal dialog the click is followed by a
        /// close. That close raises CancelRequired again through WaitDialog_Closed unless the
        /// operation has completed by then.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.OnCancelRequired();
        }

        /// <summary>
        /// If OperationCompleted ran before the form was shown, the form closes as soon as it
        /// loads. DoEvents then processes pending window messages.
        /// </summary>
        private void CLOperationInProgressDialog_Load(object sender, EventArgs e)
        {
            if (this.OpCompleted)
            {
                base.Close();
            }
            Application.DoEvents();
        }

        /// <summary>
        /// Closing before the operation completes counts as a cancel request.
        /// </summary>
        private void WaitDialog_Closed(object sender, EventArgs e)
        {
            if (!this.OpCompleted)
            {
                this.OnCancelRequired();
            }
        }

        /// <summary>
        /// Restarts the animation each time the form becomes visible. Start ignores the call while
        /// the bar is already running.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (base.Visible)
            {
                this.waitBar.Start();
            }
        }

        /// <summary>
        /// Refuses to close while Cancel is disabled and the operation has not completed. When
        /// closing is allowed, it stops the animation thread's loop first.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (this.IsCancelAvailable || this.OpCompleted)
            {
                this.waitBar.Stop();
                e.Cancel = false;
            }
            else
            {
                e.Cancel = true;
            }
            base.OnClosing(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets the flag before closing, so OnClosing lets the close through and WaitDialog_Closed
        /// raises no cancel. When called off the UI thread, the close runs through Invoke.
        /// </summary>
        public void OperationCompleted()
        {
            this.OpCompleted = true;
            this.StateText = string.Empty;
            if (base.InvokeRequired)
            {
                base.Invoke(new MethodInvoker(this.Close));
            }
            else
            {
                this.Close();
            }
        }

        /// <summary>
        /// Needed before the dialog is reused; otherwise the Load handler closes it at once.
        /// </summary>
        public void ResetOperationCompleted()
        {
            this.OpCompleted = false;
        }

        /// <summary>
        /// Also decides in OnClosing whether the user may close the dialog before completion.
        /// CanCancel sets the same button state.
        /// </summary>
        public bool IsCancelAvailable
        {
            get
            {
                return this.btnCancel.Enabled;
            }
            set
            {
                this.btnCancel.Enabled = value;
            }
        }

        public bool IsOperationCompleted
        {
            get
            {
                return this.OpCompleted;
            }
        }

        /// <summary>
        /// When called from another thread, the setter runs SetLabelText on the label's UI thread
        /// through Invoke.
        /// </summary>
        public string MainText
        {
            get
            {
                return this.lblText.Text;
            }
            set
            {
                if (this.lblText.InvokeRequired)
                {
                    this.lblText.Invoke(new SetLabelTextDelegate(this.SetLabelText), new object[] { this.lblText, value });
                }
                else
                {
                    this.SetLabelText(this.lblText, value);
                }
            }
        }

        public string StateText
        {
            get
            {
                return this.lbState.Text;
            }
            set
            {
                if (this.lbState.InvokeRequired)
                {
                    this.lbState.Invoke(new SetLabelTextDelegate(this.SetLabelText), new object[] { this.lbState, value });
                }
                else
                {
                    this.SetLabelText(this.lbState, value);
                }
            }
        }

        public bool CanCancel
        {
            set
            {
                if (this.btnCancel != null)
                {
                    this.btnCancel.Enabled = value;
                }
            }
        }

        /// <summary>
        /// Raises the event for any subscribers and then clears the state line.
        /// </summary>
        private void OnCancelRequired()
        {
            if (this.CancelRequired != null)
            {
                this.CancelRequired(this, EventArgs.Empty);
            }
            this.StateText = string.Empty;
        }

        /// <summary>
        /// Invalidate makes the form repaint after the text change.
        /// </summary>
        private void SetLabelText(Label label, string text)
        {
            label.Text = text;
            base.Invalidate();
        }

        private delegate void SetLabelTextDelegate(Label label, string text);

        /// <summary>
        /// A panel that paints a gradient band bouncing left and right. A background thread moves
        /// the band and requests repaints.
        /// </summary>
        internal class WaitProgressBar : Panel
        {
            /// <summary>
            /// The band's centre, in pixels from the left edge.
            /// </summary>
            private int runner;
            private bool running;
            /// <summary>
            /// Pixels moved per tick; the sign gives the direction.
            /// </summary>
            private int step = 4;
            private int runnerWidth = 50;

            public WaitProgressBar()
            {
                this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
                this.SetStyle(ControlStyles.DoubleBuffer, true);
            }

            /// <summary>
            /// Resets the band to the left edge and makes the step positive, so each start moves to
            /// the right on a new thread.
            /// </summary>
            public void Start()
            {
                if (!this.running)
                {
                    this.runner = 0;
                    this.running = true;
                    this.step = Math.Abs(this.step);
                    new Thread(new ThreadStart(this.Run)) { Priority = ThreadPriority.Normal }.Start();
                }
            }

            public void Stop()
            {
                this.running = false;
            }

            /// <summary>
            /// Every 50 ms, moves the centre by one step and reverses once it passes an edge. On a
            /// 100-pixel panel it runs 0, 4, … 100, 104, then turns back; at the left it reaches -4
            /// before turning, so the centre can overshoot by one step.
            /// </summary>
            private void Run()
            {
                while (this.running)
                {
                    this.runner += this.step;
                    if ((this.runner < 0) || (this.runner > base.Width))
                    {
                        this.step *= -1;
                    }
                    base.Invalidate();
                    Thread.Sleep(50);
                }
            }

            /// <summary>
            /// Fills a 50-pixel band centred on the runner. The five-point blend goes from the back
            /// colour at both ends, to 0.6 at the quarter points, to full ActiveCaption at the
            /// centre.
            /// </summary>
            protected override void OnPaint(PaintEventArgs e)
            {
                base.OnPaint(e);
                Rectangle rect = new Rectangle(this.runner - (this.runnerWidth / 2), 0, this.runnerWidth, base.Height);
                LinearGradientBrush brush = new LinearGradientBrush(rect, this.BackColor, SystemColors.ActiveCaption, 0f);
                Blend blend = new Blend(3);
                blend.Factors = new float[] { 0f, 0.6f, 1f, 0.6f, 0f };
                blend.Positions = new float[] { 0f, 0.25f, 0.5f, 0.75f, 1f };
                brush.Blend = blend;
                e.Graphics.FillRectangle(brush, rect);
            }
        }
    }
}
