/*
 * Collects a plot time window in two interchangeable forms: a center instant plus a span in
 * seconds on the first tab, or a start and end instant on the second. Setting StartTime or EndTime
 * derives the center and span from the pair and refreshes the visible tab. CopyDataSpanStartEnd
 * converts one form into the other whenever the tab changes and when OK is pressed, so the form on
 * the tab left visible wins. The updating flag lets UpdateForm push field values into the pickers
 * without their change handlers writing them back.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace NorsaVex.Compass.Plot
{
    /// <summary>
    /// Dialog for selecting the time range shown on a plot.
    /// </summary>
    public class PlotTimeSelect : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Button Cancelbtn;
        private System.Windows.Forms.Button OKbtn;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.ComboBox comboBox1;
        private System.Windows.Forms.NumericUpDown numericUpDown1;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.DateTimePicker centerTimeTime;
        private System.Windows.Forms.DateTimePicker centerTimeDate;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.DateTimePicker endTimeTime;
        private System.Windows.Forms.DateTimePicker endTimeDate;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.DateTimePicker startTimeTime;
        private System.Windows.Forms.DateTimePicker startTimeDate;
        /// <summary>
        /// Span of the window in seconds, centered on centerTime; a year counts as 365 days and a
        /// month as a twelfth of that.
        /// </summary>
        private double zoomSpan;
        private DateTime centerTime;

        /// <summary>
        /// True while UpdateForm writes field values into controls, so every value-changed handler
        /// returns early instead of treating them as user edits.
        /// </summary>
        private bool updating = false;
        /// <summary>
        /// Guards ZoomSpanControlsValueChanged against re-entry, because UpdateZoomSpanControls
        /// sets the combo box index and the numeric value, which raise that same handler.
        /// </summary>
        private bool zoomSpanControlsValueUpdating = false;

        private DateTime startTime;
        private DateTime endTime;

        /// <summary>
        ///  Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components;

        private static log4net.ILog log = log4net.LogManager.GetLogger(typeof(PlotTimeSelect));

        public PlotTimeSelect()
        {
            // Set before InitializeComponent so the center has a value before any picker handler
            // is wired up.
            centerTime = DateTime.Now;
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            // Must follow InitializeComponent, since it overwrites texts on controls created
            // there.
            InitializeCustomize();
            //
            // Init date and time
            //
            centerTimeDate.Checked = true;
            centerTimeTime.Checked = true;

            startTimeDate.Checked = true;
            startTimeTime.Checked = true;

            endTimeDate.Checked = true;
            endTimeTime.Checked = true;
        }

        public DateTime ZoomTime
        {
            get { return centerTime; }
        }

        public double ZoomSpan
        {
            get { return zoomSpan; }
        }

        public DateTime StartTime
        {
            get { return startTime; }

            // The center and span are recomputed from the pair on each set; setting StartTime
            // before EndTime briefly uses the old end, but the second set recomputes from both.
            set
            {
                startTime = value;
                CopyDataSpanStartEnd(false);
                UpdateForm();
            }
        }

        public DateTime EndTime
        {
            get { return endTime; }

            set
            {
                endTime = value;
                CopyDataSpanStartEnd(false);
                UpdateForm();
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PlotTimeSelect));
            this.Cancelbtn = new System.Windows.Forms.Button();
            this.OKbtn = new System.Windows.Forms.Button();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.numericUpDown1 = new System.Windows.Forms.NumericUpDown();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.centerTimeTime = new System.Windows.Forms.DateTimePicker();
            this.centerTimeDate = new System.Windows.Forms.DateTimePicker();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.endTimeTime = new System.Windows.Forms.DateTimePicker();
            this.endTimeDate = new System.Windows.Forms.DateTimePicker();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.startTimeTime = new System.Windows.Forms.DateTimePicker();
            this.startTimeDate = new System.Windows.Forms.DateTimePicker();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // Cancelbtn
            // 
            this.Cancelbtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.Cancelbtn, "Cancelbtn");
            this.Cancelbtn.Name = "Cancelbtn";
            this.Cancelbtn.Text = "Cancel";
            // 
            // OKbtn
            // 
            resources.ApplyResources(this.OKbtn, "OKbtn");
            this.OKbtn.Name = "OKbtn";
            this.OKbtn.Text = "OK";
            this.OKbtn.Click += new System.EventHandler(this.OKbtn_Click);
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            resources.ApplyResources(this.tabControl1, "tabControl1");
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Tag = "";
            this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.TabControlSelectedIndexChanged);
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.groupBox2);
            this.tabPage1.Controls.Add(this.groupBox1);
            resources.ApplyResources(this.tabPage1, "tabPage1");
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Text = "Center and Span";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.comboBox1);
            this.groupBox2.Controls.Add(this.numericUpDown1);
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Text = "Zoom Span";
            this.groupBox2.TabStop = false;
            // 
            // comboBox1
            // 
            resources.ApplyResources(this.comboBox1, "comboBox1");
            this.comboBox1.Items.AddRange(new object[] {
            "Years",
            "Months",
            "Days",
            "Hours",
            "Minutes",
            "Seconds"});
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.SelectedIndexChanged += new System.EventHandler(this.ZoomSpanControlsValueChanged);
            // 
            // numericUpDown1
            // 
            resources.ApplyResources(this.numericUpDown1, "numericUpDown1");
            this.numericUpDown1.Name = "numericUpDown1";
            this.numericUpDown1.ValueChanged += new System.EventHandler(this.ZoomSpanControlsValueChanged);
            this.numericUpDown1.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.centerTimeTime);
            this.groupBox1.Controls.Add(this.centerTimeDate);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Text = "Center Time";
            this.groupBox1.TabStop = false;
            // 
            // centerTimeTime
            // 
            this.centerTimeTime.Checked = false;
            this.centerTimeTime.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            resources.ApplyResources(this.centerTimeTime, "centerTimeTime");
            this.centerTimeTime.Name = "centerTimeTime";
            this.centerTimeTime.ShowUpDown = true;
            this.centerTimeTime.ValueChanged += new System.EventHandler(this.CenterTimeValueChanged);
            // 
            // centerTimeDate
            // 
            this.centerTimeDate.Checked = false;
            this.centerTimeDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            resources.ApplyResources(this.centerTimeDate, "centerTimeDate");
            this.centerTimeDate.Name = "centerTimeDate";
            this.centerTimeDate.Value = new System.DateTime(2004, 5, 18, 0, 0, 0, 0);
            this.centerTimeDate.ValueChanged += new System.EventHandler(this.CenterTimeValueChanged);
            // 
            // tabPage2
            // 
            this.tabPage2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tabPage2.Controls.Add(this.groupBox4);
            this.tabPage2.Controls.Add(this.groupBox3);
            resources.ApplyResources(this.tabPage2, "tabPage2");
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Text = "Start and End";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.endTimeTime);
            this.groupBox4.Controls.Add(this.endTimeDate);
            resources.ApplyResources(this.groupBox4, "groupBox4");
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Text = "End Time";
            this.groupBox4.TabStop = false;
            // 
            // endTimeTime
            // 
            this.endTimeTime.Checked = false;
            this.endTimeTime.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            resources.ApplyResources(this.endTimeTime, "endTimeTime");
            this.endTimeTime.Name = "endTimeTime";
            this.endTimeTime.ShowUpDown = true;
            this.endTimeTime.ValueChanged += new System.EventHandler(this.EndTimeValueChanged);
            // 
            // endTimeDate
            // 
            this.endTimeDate.Checked = false;
            this.endTimeDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            resources.ApplyResources(this.endTimeDate, "endTimeDate");
            this.endTimeDate.Name = "endTimeDate";
            this.endTimeDate.Value = new System.DateTime(2004, 5, 18, 0, 0, 0, 0);
            this.endTimeDate.ValueChanged += new System.EventHandler(this.EndTimeValueChanged);
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.startTimeTime);
            this.groupBox3.Controls.Add(this.startTimeDate);
            resources.ApplyResources(this.groupBox3, "groupBox3");
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Text = "Start Time";
            this.groupBox3.TabStop = false;
            // 
            // startTimeTime
            // 
            this.startTimeTime.Checked = false;
            this.startTimeTime.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            resources.ApplyResources(this.startTimeTime, "startTimeTime");
            this.startTimeTime.Name = "startTimeTime";
            this.startTimeTime.ShowUpDown = true;
            this.startTimeTime.ValueChanged += new System.EventHandler(this.StartTimeValueChanged);
            // 
            // startTimeDate
            // 
            this.startTimeDate.Checked = false;
            this.startTimeDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            resources.ApplyResources(this.startTimeDate, "startTimeDate");
            this.startTimeDate.Name = "startTimeDate";
            this.startTimeDate.Value = new System.DateTime(2004, 5, 18, 0, 0, 0, 0);
            this.startTimeDate.ValueChanged += new System.EventHandler(this.StartTimeValueChanged);
            // 
            // PlotTimeSelect
            // 

            resources.ApplyResources(this, "$this");
            this.AcceptButton = this.OKbtn;
            this.CancelButton = this.Cancelbtn;
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.OKbtn);
            this.Controls.Add(this.Cancelbtn);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PlotTimeSelect";
            this.ShowInTaskbar = false;
            this.Text = "Zoom settings";
            this.TopMost = true;
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.tabPage2.ResumeLayout(false);
            this.groupBox4.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Replaces designer texts with localized ones; the unit items are rebuilt in the same
        /// order, so indexes 0 to 5 still mean years through seconds as UpdateZoomSpan expects.
        /// </summary>
        private void InitializeCustomize()
        {
            Cancelbtn.Text = TextRepository.Instance.GetText("_Client.Common.Cancel.Text");
            OKbtn.Text = TextRepository.Instance.GetText("_Client.Common.Ok.Text");
            groupBox1.Text = TextRepository.Instance.GetText("PlotTimeSelect.groupBox1.Text");
            centerTimeTime.Text = TextRepository.Instance.GetText("_Client.Empty.Text");
            centerTimeDate.Text = TextRepository.Instance.GetText("_Client.Empty.Text");
            groupBox2.Text = TextRepository.Instance.GetText("PlotTimeSelect.groupBox2.Text");
            comboBox1.Text = TextRepository.Instance.GetText("PlotTimeSelect.comboBox1.Text");
            comboBox1.Items.Clear();
            comboBox1.Items.AddRange(new object[] {
                TextRepository.Instance.GetText("_Client.Common.Years.Text"),
                TextRepository.Instance.GetText("_Client.Common.Months.Text"),
                TextRepository.Instance.GetText("_Client.Common.Days.Text"),
                TextRepository.Instance.GetText("_Client.Common.Hours.Text"),
                TextRepository.Instance.GetText("_Client.Common.Minutes.Text"),
                TextRepository.Instance.GetText("_Client.Common.Seconds.Text")});
            Text = TextRepository.Instance.GetText("PlotTimeSelect.Caption.Text");
            tabPage1.Text = TextRepository.Instance.GetText("PlotTimeSelect.tabpage1.Text");
            tabPage2.Text = TextRepository.Instance.GetText("PlotTimeSelect.tabpage2.Text");
            groupBox3.Text = TextRepository.Instance.GetText("PlotTimeSelect.groupBox3.Text");
            groupBox4.Text = TextRepository.Instance.GetText("PlotTimeSelect.groupBox4.Text");
        }

        private void OKbtn_Click(object sender, System.EventArgs e)
        {
            // On the center tab the start and end are derived from center and span; on the other
            // tab the center and span are derived from start and end, so all four properties agree
            // after OK.
            CopyDataSpanStartEnd(tabControl1.SelectedIndex == 0);
            DialogResult = DialogResult.OK;
        }

        private void CenterTimeValueChanged(object sender, System.EventArgs e)
        {
            if (updating) return;

            // Either picker holds a full DateTime, so its whole Value becomes the center; both
            // pickers are then set to it so they show the same instant.
            centerTime = ((System.Windows.Forms.DateTimePicker)sender).Value;
            UpdateCenterTimeControls();
        }

        private void ZoomSpanControlsValueChanged(object sender, System.EventArgs e)
        {
            if (updating || zoomSpanControlsValueUpdating)
                return;

            zoomSpanControlsValueUpdating = true;

            // Recomputes the span from the edited count and unit, then renormalizes the controls:
            // picking 1 Days gives 86400 seconds, which is not over two days, so the controls
            // switch to 24 Hours.
            UpdateZoomSpan();
            UpdateZoomSpanControls();

            zoomSpanControlsValueUpdating = false;
        }

        private void StartTimeValueChanged(object sender, System.EventArgs e)
        {
            if (updating) return;

            startTime = ((System.Windows.Forms.DateTimePicker)sender).Value;
            UpdateStartEndTimeControls();
        }

        private void EndTimeValueChanged(object sender, System.EventArgs e)
        {
            if (updating) return;

            endTime = ((System.Windows.Forms.DateTimePicker)sender).Value;
            UpdateStartEndTimeControls();
        }

        /// <summary>
        /// Converts the count and selected unit to seconds; with no unit selected (index -1) the
        /// count is taken as seconds.
        /// </summary>
        private void UpdateZoomSpan()
        {
            switch (comboBox1.SelectedIndex)
            {
                case 0:
                    zoomSpan = Convert.ToInt64(numericUpDown1.Value) * 60 * 60 * 24 * 365;
                    break;
                case 1:
                    // Multiplication happens before the division, so 2 months gives 2 * 31536000 /
                    // 12 = 5256000 seconds.
                    zoomSpan = Convert.ToInt64(numericUpDown1.Value) * 60 * 60 * 24 * 365 / 12;
                    break;
                case 2:
                    zoomSpan = Convert.ToInt64(numericUpDown1.Value) * 60 * 60 * 24;
                    break;
                case 3:
                    zoomSpan = Convert.ToInt64(numericUpDown1.Value) * 60 * 60;
                    break;
                case 4:
                    zoomSpan = Convert.ToInt64(numericUpDown1.Value * 60);
                    break;
                case 5:
                    zoomSpan = Convert.ToInt64(numericUpDown1.Value);
                    break;
                default:
                    zoomSpan = Convert.ToInt64(numericUpDown1.Value);
                    break;
            }
        }

        /// <summary>
        /// Picks the largest unit of which the span is more than two, then clamps the count to that
        /// unit's range because NumericUpDown rejects values outside Minimum and Maximum. The count
        /// is rounded down, and the zoomSpan field itself is left unchanged: 100 hours shows as 4
        /// Days.
        /// </summary>
        private void UpdateZoomSpanControls()
        {
            if (ZoomSpan > 60 * 60 * 24 * 365 * 2)
            {
                comboBox1.SelectedIndex = 0;
                numericUpDown1.Maximum = 8;
                numericUpDown1.Minimum = 1;      
                numericUpDown1.Value = Convert.ToInt64(ZoomSpan) / (60 * 60 * 24 * 365) > 8 ? 8 : 
                                            Convert.ToInt64(ZoomSpan) / (60 * 60 * 24 * 365) < 1 ? 1 : Convert.ToInt64(ZoomSpan) / (60 * 60 * 24 * 365);
            }
            else if (ZoomSpan > 60 * 60 * 24 * 365 / 12 * 2)
            {
                comboBox1.SelectedIndex = 1;
                numericUpDown1.Maximum = 24;
                numericUpDown1.Minimum = 1;   
                numericUpDown1.Value = Convert.ToInt64(ZoomSpan) / (60 * 60 * 24 * 365 / 12) > 24 ? 24 : 
                                            Convert.ToInt64(ZoomSpan) / (60 * 60 * 24 * 365 / 12) < 1 ? 1 : Convert.ToInt64(ZoomSpan) / (60 * 60 * 24 * 365 / 12);
            }
            else if (ZoomSpan > 24 * 60 * 60 * 2)
            {
                comboBox1.SelectedIndex = 2;
                numericUpDown1.Maximum = 60;
                numericUpDown1.Minimum = 1;    
                numericUpDown1.Value = Convert.ToInt64(ZoomSpan) / (60 * 60 * 24) > 60 ? 60 : 
                                            Convert.ToInt64(ZoomSpan) / (60 * 60 * 24) < 1 ? 1 : Convert.ToInt64(ZoomSpan) / (60 * 60 * 24);
            }
            else if (ZoomSpan > 60 * 60 * 2)
            {
                comboBox1.SelectedIndex = 3;
                numericUpDown1.Maximum = 48;
                numericUpDown1.Minimum = 1;    
                numericUpDown1.Value = Convert.ToInt64(ZoomSpan) / (60 * 60) > 48 ? 48 : 
                                            Convert.ToInt64(ZoomSpan) / (60 * 60) < 1 ? 1 : Convert.ToInt64(ZoomSpan) / (60 * 60);
            }
            else if (ZoomSpan > 60 * 2)
            {
                comboBox1.SelectedIndex = 4;
                numericUpDown1.Maximum = 120;
                numericUpDown1.Minimum = 1;    
                numericUpDown1.Value = Convert.ToInt64(ZoomSpan) / 60 > 120 ? 120 : 
                                             Convert.ToInt64(ZoomSpan) / 60 < 1 ? 1 : Convert.ToInt64(ZoomSpan) / 60;
            }
            else
            {
                // Only this branch allows 0, which is what a span shows when start equals end.
                comboBox1.SelectedIndex = 5;
                numericUpDown1.Maximum = 120;
                numericUpDown1.Minimum = 0;
                numericUpDown1.Value = Convert.ToInt64(ZoomSpan) > 120 ? 120 : 
                                                Convert.ToInt64(ZoomSpan) < 0 ? 0 : Convert.ToInt64(ZoomSpan);
            }
        }

        private void UpdateCenterTimeControls()
        {
            UpdateDateTimeControl(centerTimeDate, centerTime);
            UpdateDateTimeControl(centerTimeTime, centerTime);
        }

        private void UpdateStartEndTimeControls()
        {
            UpdateDateTimeControl(startTimeTime, startTime);
            UpdateDateTimeControl(startTimeDate, startTime);
            UpdateDateTimeControl(endTimeTime, endTime);
            UpdateDateTimeControl(endTimeDate, endTime);
        }

        /// <summary>
        /// Values equal to or beyond the picker bounds are skipped and the picker keeps its old
        /// value; an unset DateTime.MinValue start time is one such case.
        /// </summary>
        private void UpdateDateTimeControl(DateTimePicker picker, DateTime dt)
        {
            // A DateTime outside the picker's range would cause an exception
            if (dt > DateTimePicker.MinDateTime && dt < DateTimePicker.MaxDateTime)
                picker.Value = dt;
        }

        private void TabControlSelectedIndexChanged(object sender, EventArgs e)
        {
            // Index 1 means the start/end tab has just become visible, so start and end are
            // derived from the center tab's values; moving back to index 0 derives center and span
            // from start and end.
            CopyDataSpanStartEnd(tabControl1.SelectedIndex == 1);
            UpdateForm();
        }

        private void UpdateForm()
        {
            updating = true;
            // Only the visible tab's controls are refreshed; the hidden tab is brought up to date
            // when it is selected.
            if (tabControl1.SelectedIndex == 0)
            {
                UpdateCenterTimeControls();
                UpdateZoomSpanControls();
            }
            else
            {
                UpdateStartEndTimeControls();
            }
            updating = false;
        }

        private void CopyDataSpanStartEnd(bool spanToStartEnd)
        {
            if (spanToStartEnd)
            {
                // A center of 12:00 with a span of 3600 gives a start of 11:30 and an end of
                // 12:30.
                startTime = centerTime - TimeSpan.FromSeconds(zoomSpan / 2.0);
                endTime = centerTime + TimeSpan.FromSeconds(zoomSpan / 2.0);
            }
            else
            {
                // Math.Abs keeps the span positive whichever end is later; a start of 10:00 and an
                // end of 14:00 give a span of 14400 and a center of 12:00.
                centerTime = startTime + TimeSpan.FromSeconds(Math.Abs((endTime - startTime).TotalSeconds) / 2);
                zoomSpan = Math.Abs((endTime - startTime).TotalSeconds);
            }
        }
    }
}
