/*
 * Settings form for the clearance circle of a shaft centerline plot: it edits X and Y lengths, a
 * center position, and whether a circle, an ellipse or nothing is drawn. The caller passes current
 * values to the constructor and afterwards reads XVal, YVal, XPosition, YPosition and
 * showCircleType. Each text change reparses its box, records whether it parsed and recolors all
 * boxes, and OK is enabled only while all four parse. The radio buttons enable or disable the
 * inputs, and the Y length is disabled for a circle.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;

namespace NorsaVex.Compass.Plot.Dialogs
{
    public class ShaftCenterlineClearanceCircleSettings : System.Windows.Forms.Form
    {

        /// <summary>
        /// Whether each box's current text parsed. They start false and are set only by the
        /// TextChanged handlers.
        /// </summary>
        bool xOK, yOK, xPosOK, yPosOK;
        System.ComponentModel.IContainer components;

        /// <summary>
        /// Last successfully parsed values; a failed parse leaves them unchanged.
        /// </summary>
        double xVal = 0;
        double yVal = 0;
        double xPosition = 0;
        double yPosition = 0;


        public System.Windows.Forms.Label lblAxialLength;
        public System.Windows.Forms.Label lblXAxis;
        public System.Windows.Forms.Label lblYAxis;
        public System.Windows.Forms.TextBox txtXAxis;
        public System.Windows.Forms.TextBox txtYAxis;
        public System.Windows.Forms.Label lblCenterPoint;
        public System.Windows.Forms.Label lblXPosition;
        public System.Windows.Forms.Label lblYPosition;
        public System.Windows.Forms.TextBox txtXPosition;
        public System.Windows.Forms.TextBox txtYPosition;
        public System.Windows.Forms.Button btnOk;
        public System.Windows.Forms.Button btnCancel;
        private GroupBox groupBox1;
        private RadioButton rdbHide;
        private RadioButton rdbShowEllipse;
        private RadioButton rdbShowCircle;
        /// <summary>
        /// Updated only by the radio button handlers, when a button becomes checked.
        /// </summary>
        public ClearanceCircleType showCircleType;

        public enum ClearanceCircleType
        {
            Circle,
            Ellipse,
            Hide
        }


        public double XVal
        {
            get { return xVal; }
        }
        public double YVal
        {
            get { return yVal; }
        }
        public double XPosition
        {
            get { return xPosition; }
        }
        public double YPosition
        {
            get { return yPosition; }
        }

        /// <summary>
        /// InitializeCustomize runs after InitializeComponent so the localized texts replace the
        /// designer texts. Assigning the text boxes raises TextChanged when the text changes, which
        /// parses the values back and sets the flags that enable OK. ToString and double.Parse both
        /// use the current culture, so the round trip matches.
        /// </summary>
        public ShaftCenterlineClearanceCircleSettings(double x, double y, double xPos, double yPos, ClearanceCircleType showType)
        {
            InitializeComponent();
            InitializeCustomize();

            this.xVal = x;
            this.yVal = y;
            this.xPosition = xPos;
            this.yPosition = yPos;

            this.txtXAxis.Text = xVal.ToString();
            this.txtYAxis.Text = yVal.ToString();
            this.txtXPosition.Text = xPosition.ToString();
            this.txtYPosition.Text = yPosition.ToString();

            // Setting Checked raises that button's CheckedChanged handler when its state changes,
            // which also sets showCircleType and the Y length state. An unlisted type checks no
            // button, so showCircleType keeps the value it had.
            switch (showType)
            {
                case ClearanceCircleType.Circle:
                    EnableControls();
                    this.rdbShowCircle.Checked = true;
                    break;
                case ClearanceCircleType.Ellipse:
                    EnableControls();
                    this.rdbShowEllipse.Checked = true;
                    break;
                case ClearanceCircleType.Hide:
                    DisableControls();
                    this.rdbHide.Checked = true;
                    break;
                default:
                    DisableControls();
                    break;
            }
        }

        /// <summary>
        /// The Cancel button has no DialogResult of its own, so it closes the form explicitly.
        /// </summary>
        void btnCancel_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Negative lengths are rejected because AllowLeadingSign is removed from the style, so -3
        /// fails like unparsable text and leaves xVal unchanged. validate runs in finally so colors
        /// and OK update on both outcomes.
        /// </summary>
        private void txtXAxis_TextChanged(object sender, System.EventArgs e)
        {
            try
            {
                xVal = double.Parse(
                    txtXAxis.Text,
                    NumberStyles.Float & ~NumberStyles.AllowLeadingSign
                    );
                xOK = true;
            }
            catch
            {
                xOK = false;
            }
            finally
            {
                validate();
            }
        }

        /// <summary>
        /// Same rules as the X length, applied to yVal.
        /// </summary>
        private void txtYAxis_TextChanged(object sender, System.EventArgs e)
        {
            try
            {
                yVal = double.Parse(
                    txtYAxis.Text,
                    NumberStyles.Float & ~NumberStyles.AllowLeadingSign
                    );
                yOK = true;
            }
            catch
            {
                yOK = false;
            }
            finally
            {
                validate();
            }
        }

        /// <summary>
        /// Positions may be negative, so the full Float style is used and -1.5 parses.
        /// </summary>
        private void txtXPosition_TextChanged(object sender, System.EventArgs e)
        {
            try
            {
                xPosition = double.Parse(
                    txtXPosition.Text,
                    NumberStyles.Float
                    );
                xPosOK = true;
            }
            catch
            {
                xPosOK = false;
            }
            finally
            {
                validate();
            }
        }

        private void txtYPosition_TextChanged(object sender, System.EventArgs e)
        {
            try
            {
                yPosition = double.Parse(
                    txtYPosition.Text,
                    NumberStyles.Float
                    );
                yPosOK = true;
            }
            catch
            {
                yPosOK = false;
            }
            finally
            {
                validate();
            }
        }

        /// <summary>
        /// Runs both when this button becomes checked and when it is unchecked. A circle has one
        /// radius, so the Y length is disabled while the circle is selected.
        /// </summary>
        private void rdbShowCircle_CheckedChanged(object sender, EventArgs e)
        {
            EnableControls();
            if (rdbShowCircle.Checked)
            {
                lblYAxis.Enabled = false;
                txtYAxis.Enabled = false;
                showCircleType = ClearanceCircleType.Circle;
            }
            else
            {
                lblYAxis.Enabled = true;
                txtYAxis.Enabled = true;
            }
        }

        /// <summary>
        /// The ellipse needs both lengths, so Y is enabled while this button is checked and
        /// disabled when it is unchecked.
        /// </summary>
        private void rdbShowEllipse_CheckedChanged(object sender, EventArgs e)
        {
            EnableControls();
            if (rdbShowEllipse.Checked)
            {
                lblYAxis.Enabled = true;
                txtYAxis.Enabled = true;
                showCircleType = ClearanceCircleType.Ellipse;
            }
            else
            {
                lblYAxis.Enabled = false;
                txtYAxis.Enabled = false;
            }
        }

        /// <summary>
        /// Disables every input while hidden and re-enables them when this button is unchecked.
        /// </summary>
        private void rdbHide_CheckedChanged(object sender, EventArgs e)
        {
            if (rdbHide.Checked)
            {
                DisableControls();
                showCircleType = ClearanceCircleType.Hide;
            }
            else
            {
                EnableControls();
            }
        }

        private void InitializeCustomize()
        {
            this.lblAxialLength.Text = TextRepository.Instance.GetText("ShaftCenterlineClearanceCircleSettings.lblAxialLength.Text");
            this.lblXAxis.Text = TextRepository.Instance.GetText("_Client.Common.XAxis.Text");
            this.lblYAxis.Text = TextRepository.Instance.GetText("_Client.Common.YAxis.Text");
            this.lblCenterPoint.Text = TextRepository.Instance.GetText("ShaftCenterlineClearanceCircleSettings.lblCenterPoint.Text");
            this.lblXPosition.Text = TextRepository.Instance.GetText("_Client.Common.XPosition.Text");
            this.lblYPosition.Text = TextRepository.Instance.GetText("_Client.Common.YPosition.Text");
            this.btnOk.Text = TextRepository.Instance.GetText("_Client.Common.Ok.Text");
            this.btnCancel.Text = TextRepository.Instance.GetText("_Client.Common.Cancel.Text");
            this.groupBox1.Text = TextRepository.Instance.GetText("ShaftCenterlineClearanceCircleSettings.groupBox1.Text");
            this.rdbHide.Text = TextRepository.Instance.GetText("ShaftCenterlineClearanceCircleSettings.rdbHide.Text");
            this.rdbShowEllipse.Text = TextRepository.Instance.GetText("ShaftCenterlineClearanceCircleSettings.rdbShowEllipse.Text");
            this.rdbShowCircle.Text = TextRepository.Instance.GetText("ShaftCenterlineClearanceCircleSettings.rdbShowCircle.Text");
            this.Text = TextRepository.Instance.GetText("ShaftCenterlineClearanceCircleSettings.Caption.Text");
        }

        /// <summary>
        /// Recolors every box on each call, not only the one that changed. OK needs all four flags,
        /// including yOK while the Y box is disabled.
        /// </summary>
        void validate()
        {
            setColor(ref this.txtXAxis, xOK);
            setColor(ref this.txtYAxis, yOK);
            setColor(ref this.txtXPosition, xPosOK);
            setColor(ref this.txtYPosition, yPosOK);
            this.btnOk.Enabled =
                this.xOK &&
                this.yOK &&
                xPosOK &&
                yPosOK;
        }

        void setColor(ref TextBox box, bool ok)
        {
            box.ForeColor = ok ? Color.Black : Color.White;
            box.BackColor = ok ? SystemColors.Window : CompassColor.Nok;
        }

        /// <summary>
        /// Affects only the X/Y labels and text boxes; the headings, OK and Cancel keep their
        /// state.
        /// </summary>
        private void DisableControls()
        {
            this.lblXAxis.Enabled = false;
            this.lblYAxis.Enabled = false;
            this.lblXPosition.Enabled = false;
            this.lblYPosition.Enabled = false;
            this.txtXAxis.Enabled = false;
            this.txtYAxis.Enabled = false;
            this.txtXPosition.Enabled = false;
            this.txtYPosition.Enabled = false;
        }

        private void EnableControls()
        {
            this.lblXAxis.Enabled = true;
            this.lblYAxis.Enabled = true;
            this.lblXPosition.Enabled = true;
            this.lblYPosition.Enabled = true;
            this.txtYAxis.Enabled = true;
            this.txtXAxis.Enabled = true;
            this.txtXPosition.Enabled = true;
            this.txtYPosition.Enabled = true;
        }

        /// <summary>
        /// Releases the designer container on explicit disposal, then lets the base form clean up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: positions and sizes come from the resource file through ApplyResources.
        /// btnOk carries DialogResult.OK and is the AcceptButton, so under ShowDialog a click or
        /// Enter closes the dialog with OK while the button is enabled.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ShaftCenterlineClearanceCircleSettings));
            this.lblAxialLength = new System.Windows.Forms.Label();
            this.lblXAxis = new System.Windows.Forms.Label();
            this.lblYAxis = new System.Windows.Forms.Label();
            this.txtXAxis = new System.Windows.Forms.TextBox();
            this.txtYAxis = new System.Windows.Forms.TextBox();
            this.lblCenterPoint = new System.Windows.Forms.Label();
            this.lblXPosition = new System.Windows.Forms.Label();
            this.lblYPosition = new System.Windows.Forms.Label();
            this.txtXPosition = new System.Windows.Forms.TextBox();
            this.txtYPosition = new System.Windows.Forms.TextBox();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.rdbHide = new System.Windows.Forms.RadioButton();
            this.rdbShowEllipse = new System.Windows.Forms.RadioButton();
            this.rdbShowCircle = new System.Windows.Forms.RadioButton();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblAxialLength
            // 
            resources.ApplyResources(this.lblAxialLength, "lblAxialLength");
            this.lblAxialLength.Name = "lblAxialLength";
            this.lblAxialLength.Text = "Axial Length";
            this.lblAxialLength.Parent = this;
            // 
            // lblXAxis
            // 
            resources.ApplyResources(this.lblXAxis, "lblXAxis");
            this.lblXAxis.Name = "lblXAxis";
            this.lblXAxis.Text = "X-Axis";
            this.lblXAxis.Parent = this;
            // 
            // lblYAxis
            // 
            resources.ApplyResources(this.lblYAxis, "lblYAxis");
            this.lblYAxis.Name = "lblYAxis";
            this.lblYAxis.Text = "Y-Axis";
            this.lblYAxis.Parent = this;
            // 
            // txtXAxis
            // 
            this.txtXAxis.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.txtXAxis, "txtXAxis");
            this.txtXAxis.Name = "txtXAxis";
            this.txtXAxis.TextChanged += new System.EventHandler(this.txtXAxis_TextChanged);
            // 
            // txtYAxis
            // 
            this.txtYAxis.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.txtYAxis, "txtYAxis");
            this.txtYAxis.Name = "txtYAxis";
            this.txtYAxis.TextChanged += new System.EventHandler(this.txtYAxis_TextChanged);
            // 
            // lblCenterPoint
            // 
            resources.ApplyResources(this.lblCenterPoint, "lblCenterPoint");
            this.lblCenterPoint.Name = "lblCenterPoint";
            this.lblCenterPoint.Text = "Center Point";
            this.lblCenterPoint.Parent = this;
            // 
            // lblXPosition
            // 
            resources.ApplyResources(this.lblXPosition, "lblXPosition");
            this.lblXPosition.Name = "lblXPosition";
            this.lblXPosition.Text = "X-Position";
            this.lblXPosition.Parent = this;
            // 
            // lblYPosition
            // 
            resources.ApplyResources(this.lblYPosition, "lblYPosition");
            this.lblYPosition.Name = "lblYPosition";
            this.lblYPosition.Text = "Y-Position";
            this.lblYPosition.Parent = this;
            // 
            // txtXPosition
            // 
            this.txtXPosition.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.txtXPosition, "txtXPosition");
            this.txtXPosition.Name = "txtXPosition";
            this.txtXPosition.TextChanged += new System.EventHandler(this.txtXPosition_TextChanged);
            // 
            // txtYPosition
            // 
            this.txtYPosition.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.txtYPosition, "txtYPosition");
            this.txtYPosition.Name = "txtYPosition";
            this.txtYPosition.TextChanged += new System.EventHandler(this.txtYPosition_TextChanged);
            // 
            // btnOk
            // 
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            resources.ApplyResources(this.btnOk, "btnOk");
            this.btnOk.Name = "btnOk";
            this.btnOk.Text = "Ok";
            this.btnOk.Parent = this;
            this.btnOk.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Parent = this;
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.rdbHide);
            this.groupBox1.Controls.Add(this.rdbShowEllipse);
            this.groupBox1.Controls.Add(this.rdbShowCircle);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Text = "Clearance Circle";
            this.groupBox1.Parent = this;
            this.groupBox1.TabStop = false;
            // 
            // rdbHide
            // 
            resources.ApplyResources(this.rdbHide, "rdbHide");
            this.rdbHide.Name = "rdbHide";
            this.rdbHide.Text = "Hide Circle / Ellipse";
            this.rdbHide.Parent = this;
            this.rdbHide.TabStop = true;
            this.rdbHide.Tag = "    ";
            this.rdbHide.UseVisualStyleBackColor = true;
            this.rdbHide.CheckedChanged += new System.EventHandler(this.rdbHide_CheckedChanged);
            // 
            // rdbShowEllipse
            // 
            resources.ApplyResources(this.rdbShowEllipse, "rdbShowEllipse");
            this.rdbShowEllipse.Name = "rdbShowEllipse";
            this.rdbShowEllipse.Text = "Show Clearance Ellipse";
            this.rdbShowEllipse.Parent = this;
            this.rdbShowEllipse.TabStop = true;
            this.rdbShowEllipse.UseVisualStyleBackColor = true;
            this.rdbShowEllipse.CheckedChanged += new System.EventHandler(this.rdbShowEllipse_CheckedChanged);
            // 
            // rdbShowCircle
            // 
            resources.ApplyResources(this.rdbShowCircle, "rdbShowCircle");
            this.rdbShowCircle.Name = "rdbShowCircle";
            this.rdbShowCircle.Text = "Show Clearance Circle";
            this.rdbShowCircle.Parent = this;
            this.rdbShowCircle.TabStop = true;
            this.rdbShowCircle.UseVisualStyleBackColor = true;
            this.rdbShowCircle.CheckedChanged += new System.EventHandler(this.rdbShowCircle_CheckedChanged);
            // 
            // ShaftCenterlineClearanceCircleSettings
            // 
            this.AcceptButton = this.btnOk;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.txtYPosition);
            this.Controls.Add(this.txtXPosition);
            this.Controls.Add(this.lblYPosition);
            this.Controls.Add(this.lblXPosition);
            this.Controls.Add(this.lblCenterPoint);
            this.Controls.Add(this.txtYAxis);
            this.Controls.Add(this.txtXAxis);
            this.Controls.Add(this.lblYAxis);
            this.Controls.Add(this.lblXAxis);
            this.Controls.Add(this.lblAxialLength);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ShaftCenterlineClearanceCircleSettings";
            this.Text = "Clearance Circle";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
