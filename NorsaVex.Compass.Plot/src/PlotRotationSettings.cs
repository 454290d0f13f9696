/*
 * Dialog for choosing how an orbit plot is rotated: none, setup angle or a manual XY angle, plus a
 * rotation direction. The parameterized constructor selects radio buttons from the current
 * settings and sets the angle text, which runs the parse-and-validate path that enables or
 * disables OK. XAngle follows every parse that succeeds, RotatingDirectionType is read from the
 * radio buttons when asked, and RotationAngleType is written from the radio buttons only in the OK
 * click handler.
 */
using System;
using System.Windows.Forms;
using NorsaVex.Compass.DataModel.Plot;

namespace NorsaVex.Compass.Plot
{
	/// <summary>
	/// Shows user settings for how to rotate a plot.
	/// </summary>
	public class PlotRotationSettings : Form
	{
		private Button buttonOK;
		private Button buttonCancel;
		private Label label2;
		private TextBox textBoxAngle;
		private Label labelAngleUnit;
		private GroupBox gbRotatingDirection;
		private RadioButton rdbCounterclockwise;
		private RadioButton rdbClockwise;
		private ErrorProvider errorProvider1;
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Last angle that parsed; a failed parse leaves it as it was.
		/// </summary>
		private double angle;
		private bool angleOK;
		private PlotModel.OrbitRotationType rotationAngle;
		private GroupBox gbRotationAngle;
		private RadioButton rdbNone;
		private RadioButton rdbManual;
		private RadioButton rdbSetupAngle;
		private RadioButton rdbUnknown;

		/// <summary>
		/// Initializes a new instance of the <see cref="PlotRotationSettings"/> class.
		/// </summary>
		public PlotRotationSettings()
		{
			InitializeComponent();
			UpdateLabels();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PlotRotationSettings"/> class. 
		/// </summary>
		/// <param name="orbitRotationAngleType">Current orbit rotation type</param>
		/// <param name="angle">Current XY angle</param>
		/// <param name="sensorAngles">Sensor angle information</param>
		/// <param name="rotationDirection">Current rotation direction</param>
		public PlotRotationSettings(PlotModel.OrbitRotationType orbitRotationAngleType, double angle,
			SensorAngles sensorAngles, PlotModel.RotationDirection rotationDirection, bool offsetEnabled)
		{
			InitializeComponent();
			UpdateLabels();

			rotationAngle = orbitRotationAngleType;
			this.angle = angle;
			// Setting the text raises TextChanged, so angleOK and the OK button state are set
			// before the dialog is shown.
			textBoxAngle.Text = this.angle.ToString();
			DisableAngleControl();

			// With offsets enabled the angle group is disabled, and EnableAngleControl copies that
			// state, so the angle box stays disabled even for Manual.
			gbRotationAngle.Enabled = !offsetEnabled;

			// A direction that matches no case leaves all three buttons unchecked, and
			// RotatingDirectionType then reports Unknown.
			switch ( rotationDirection ) {
				case PlotModel.RotationDirection.Unknown:
					rdbUnknown.Checked = true;

					break;
				case PlotModel.RotationDirection.Clockwise:
					rdbClockwise.Checked = true;

					break;
				case PlotModel.RotationDirection.Counterclockwise:
					rdbCounterclockwise.Checked = true;

					break;
			}

			switch ( rotationAngle ) {
				case PlotModel.OrbitRotationType.None:
					rdbNone.Checked = true;

					break;
				case PlotModel.OrbitRotationType.SetupAngle:
					rdbSetupAngle.Checked = true;

					break;
				case PlotModel.OrbitRotationType.Manual:
					rdbManual.Checked = true;
					EnableAngleControl();

					break;
				// Any rotation type other than the three handled cases shows as None.
				default:
					rdbNone.Checked = true;

					break;
			}

			if ( sensorAngles != null ) {
				// Setup angle can be chosen only when sensor angle information is given and
				// reports setup angles available.
				rdbSetupAngle.Enabled = sensorAngles.SetupAnglesAvailable();
			} else {
				rdbSetupAngle.Enabled = false;
			}
		}

		/// <summary>
		/// Gets the angle.
		/// </summary>
		public double XAngle
		{
			get
			{
				return angle;
			}
		}

		/// <summary>
		/// Gets the orientation type.
		/// </summary>
		public PlotModel.RotationDirection RotatingDirectionType
		{
			get
			{
				if ( rdbUnknown.Checked ) {
					return PlotModel.RotationDirection.Unknown;
				}

				if ( rdbClockwise.Checked ) {
					return PlotModel.RotationDirection.Clockwise;
				}

				if ( rdbCounterclockwise.Checked ) {
					return PlotModel.RotationDirection.Counterclockwise;
				}

				return PlotModel.RotationDirection.Unknown;
			}
		}

		/// <summary>
		/// Gets the way the orbit is rotated.
		/// </summary>
		public PlotModel.OrbitRotationType RotationAngleType
		{
			get
			{
				return rotationAngle;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose( bool disposing )
		{
			if ( disposing && ( components != null ) ) {
				components.Dispose();
			}

			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PlotRotationSettings));
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.textBoxAngle = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.labelAngleUnit = new System.Windows.Forms.Label();
            this.gbRotatingDirection = new System.Windows.Forms.GroupBox();
            this.rdbUnknown = new System.Windows.Forms.RadioButton();
            this.rdbCounterclockwise = new System.Windows.Forms.RadioButton();
            this.rdbClockwise = new System.Windows.Forms.RadioButton();
            this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
            this.gbRotationAngle = new System.Windows.Forms.GroupBox();
            this.rdbManual = new System.Windows.Forms.RadioButton();
            this.rdbSetupAngle = new System.Windows.Forms.RadioButton();
            this.rdbNone = new System.Windows.Forms.RadioButton();
            this.gbRotatingDirection.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
            this.gbRotationAngle.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            resources.ApplyResources(this.buttonOK, "buttonOK");
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Text = "OK";
            this.buttonOK.Parent = this;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.Parent = this;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // textBoxAngle
            // 
            this.textBoxAngle.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.textBoxAngle, "textBoxAngle");
            this.textBoxAngle.Name = "textBoxAngle";
            this.textBoxAngle.Parent = this;
            this.textBoxAngle.TextChanged += new System.EventHandler(this.textBoxAngle_TextChanged);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            this.label2.Text = "Rotation Angle XY:";
            this.label2.Parent = this;
            // 
            // labelAngleUnit
            // 
            resources.ApplyResources(this.labelAngleUnit, "labelAngleUnit");
            this.labelAngleUnit.Name = "labelAngleUnit";
            this.labelAngleUnit.Text = "deg.";
            this.labelAngleUnit.Parent = this;
            // 
            // gbRotatingDirection
            // 
            this.gbRotatingDirection.Controls.Add(this.rdbUnknown);
            this.gbRotatingDirection.Controls.Add(this.rdbCounterclockwise);
            this.gbRotatingDirection.Controls.Add(this.rdbClockwise);
            resources.ApplyResources(this.gbRotatingDirection, "gbRotatingDirection");
            this.gbRotatingDirection.Name = "gbRotatingDirection";
            this.gbRotatingDirection.Text = "Rotation Direction";
            this.gbRotatingDirection.Parent = this;
            this.gbRotatingDirection.TabStop = false;
            // 
            // rdbUnknown
            // 
            resources.ApplyResources(this.rdbUnknown, "rdbUnknown");
            this.rdbUnknown.Name = "rdbUnknown";
            this.rdbUnknown.Text = "Unknown";
            this.rdbUnknown.Parent = this.gbRotatingDirection;
            this.rdbUnknown.TabStop = true;
            this.rdbUnknown.UseVisualStyleBackColor = true;
            // 
            // rdbCounterclockwise
            // 
            resources.ApplyResources(this.rdbCounterclockwise, "rdbCounterclockwise");
            this.rdbCounterclockwise.Name = "rdbCounterclockwise";
            this.rdbCounterclockwise.Text = "Counterclockwise";
            this.rdbCounterclockwise.Parent = this.gbRotatingDirection;
            this.rdbCounterclockwise.TabStop = true;
            this.rdbCounterclockwise.UseVisualStyleBackColor = true;
            // 
            // rdbClockwise
            // 
            resources.ApplyResources(this.rdbClockwise, "rdbClockwise");
            this.rdbClockwise.Name = "rdbClockwise";
            this.rdbClockwise.Text = "Clockwise";
            this.rdbClockwise.Parent = this.gbRotatingDirection;
            this.rdbClockwise.TabStop = true;
            this.rdbClockwise.UseVisualStyleBackColor = true;
            // 
            // errorProvider1
            // 
            this.errorProvider1.ContainerControl = this;
            // 
            // gbRotationAngle
            // 
            this.gbRotationAngle.Controls.Add(this.rdbManual);
            this.gbRotationAngle.Controls.Add(this.rdbSetupAngle);
            this.gbRotationAngle.Controls.Add(this.rdbNone);
            resources.ApplyResources(this.gbRotationAngle, "gbRotationAngle");
            this.gbRotationAngle.Name = "gbRotationAngle";
            this.gbRotationAngle.Text = "Rotation Angle";
            this.gbRotationAngle.Parent = this;
            this.gbRotationAngle.TabStop = false;
            // 
            // rdbManual
            // 
            resources.ApplyResources(this.rdbManual, "rdbManual");
            this.rdbManual.Name = "rdbManual";
            this.rdbManual.Text = "Manual";
            this.rdbManual.Parent = this.gbRotationAngle;
            this.rdbManual.TabStop = true;
            this.rdbManual.UseVisualStyleBackColor = true;
            this.rdbManual.CheckedChanged += new System.EventHandler(this.rdbManual_CheckedChanged);
            // 
            // rdbSetupAngle
            // 
            resources.ApplyResources(this.rdbSetupAngle, "rdbSetupAngle");
            this.rdbSetupAngle.Name = "rdbSetupAngle";
            this.rdbSetupAngle.Text = "Setup angle";
            this.rdbSetupAngle.Parent = this.gbRotationAngle;
            this.rdbSetupAngle.TabStop = true;
            this.rdbSetupAngle.UseVisualStyleBackColor = true;
            this.rdbSetupAngle.CheckedChanged += new System.EventHandler(this.rdbSetupAngle_CheckedChanged);
            // 
            // rdbNone
            // 
            resources.ApplyResources(this.rdbNone, "rdbNone");
            this.rdbNone.Name = "rdbNone";
            this.rdbNone.Text = "None.Text";
            this.rdbNone.Parent = this.gbRotationAngle;
            this.rdbNone.TabStop = true;
            this.rdbNone.UseVisualStyleBackColor = true;
            this.rdbNone.CheckedChanged += new System.EventHandler(this.rdbNone_CheckedChanged);
            // 
            // $this
            // 
            this.AcceptButton = this.buttonOK;
            resources.ApplyResources(this, "$this");
            this.CancelButton = this.buttonCancel;
            this.Controls.Add(this.gbRotationAngle);
            this.Controls.Add(this.gbRotatingDirection);
            this.Controls.Add(this.textBoxAngle);
            this.Controls.Add(this.labelAngleUnit);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PlotRotationSettings";
            this.Text = "Plot Settings";
            this.gbRotatingDirection.ResumeLayout(false);
            this.gbRotatingDirection.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
            this.gbRotationAngle.ResumeLayout(false);
            this.gbRotationAngle.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}

        private void UpdateLabels()
        {
            this.buttonOK.Text = TextRepository.Instance.GetText("_Client.Common.Ok.Text");
            this.buttonCancel.Text = TextRepository.Instance.GetText("_Client.Common.Cancel.Text");
            this.label2.Text = TextRepository.Instance.GetText("_Client.Common.RotAngleXY.Text");
            this.labelAngleUnit.Text = TextRepository.Instance.GetText("_Client.Common.DegAbb.Text");
            this.gbRotatingDirection.Text = TextRepository.Instance.GetText("_Client.Common.RotDirection.Text");
            this.rdbUnknown.Text = TextRepository.Instance.GetText("_Client.Common.Unknown.Text");
            this.rdbCounterclockwise.Text = TextRepository.Instance.GetText("_Client.Common.Counterclockwise.Text");
            this.rdbClockwise.Text = TextRepository.Instance.GetText("_Client.Common.Clockwise.Text");
            this.gbRotationAngle.Text = TextRepository.Instance.GetText("_Client.Common.RotAngle.Text");
            this.rdbManual.Text = TextRepository.Instance.GetText("_Client.Common.Manual.Text");
            this.rdbSetupAngle.Text = TextRepository.Instance.GetText("PlotRotationSettings.RdbSetupAngle.Text");
            this.rdbNone.Text = TextRepository.Instance.GetText("_Client.Common.None.Text");
            this.Text = TextRepository.Instance.GetText("PlotRotationSettings.Caption.Text");
        }

        private void textBoxAngle_TextChanged( object sender, EventArgs e )
        {
			try {
				// double.Parse uses the current culture, the same culture as the ToString that
				// filled the box in the constructor.
				angle = double.Parse( textBoxAngle.Text );
				angleOK = true;
			} catch {
				// Text that does not parse, including an empty box, disables OK and shows the box
				// in white on the Nok color.
				angleOK = false;
			} finally {
				validate();
			}
		}

		private void validate()
		{
			setColor( ref textBoxAngle, angleOK );

			buttonOK.Enabled = angleOK; 
		}

		private void setColor( ref TextBox box, bool ok )
		{
			box.ForeColor = ok ? System.Drawing.Color.Black : System.Drawing.Color.White;
			box.BackColor = ok ? System.Drawing.SystemColors.Window : CompassColor.Nok;
		}

		private void buttonOK_Click( object sender, EventArgs e )
		{
			// If none of these buttons is checked, the rotation type from the constructor is kept;
			// the OK button's DialogResult then closes the dialog.
			if ( rdbNone.Checked ) {
				rotationAngle = PlotModel.OrbitRotationType.None;
			}

			if ( rdbSetupAngle.Checked ) {
				rotationAngle = PlotModel.OrbitRotationType.SetupAngle;
			}

			if ( rdbManual.Checked ) {
				rotationAngle = PlotModel.OrbitRotationType.Manual;
			}
		}

		private void buttonCancel_Click( object sender, EventArgs e )
		{
			Close();
		}

		private void rdbManual_CheckedChanged( object sender, EventArgs e )
		{
			EnableAngleControl();
		}

		private void EnableAngleControl()
		{
			// The angle box follows the group's enabled state instead of always being enabled.
			textBoxAngle.Enabled = gbRotationAngle.Enabled;
			labelAngleUnit.Enabled = gbRotationAngle.Enabled;
		}

		private void DisableAngleControl()
		{
			textBoxAngle.Enabled = false;
			labelAngleUnit.Enabled = false;
		}

		private void rdbSetupAngle_CheckedChanged( object sender, EventArgs e )
		{
			DisableAngleControl();
		}

		private void rdbNone_CheckedChanged( object sender, EventArgs e )
		{
			DisableAngleControl();
			// OK is enabled here whatever the angle text holds, so an angle that does not parse
			// does not stop None from being chosen.
			buttonOK.Enabled = true;
		}
	}
}
