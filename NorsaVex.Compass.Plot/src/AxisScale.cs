using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using NorsaVex.Compass.Plot.Axes;

namespace NorsaVex.Compass.Plot
{
    /// <summary>
    /// Dialog for the scale of an axis: automatic, or manual from YMin to YMax. It starts from the
    /// axis' current range and manual flag; on OK the caller reads ManualScaling, YMin and YMax.
    /// </summary>
    public class AxisScale : Form
    {
        private readonly CheckBox manual = new CheckBox { AutoSize = true };
        private readonly TextBox minBox = new TextBox { Width = 100 };
        private readonly TextBox maxBox = new TextBox { Width = 100 };
        private readonly Label minLabel = new Label { AutoSize = true, Text = "Min" };
        private readonly Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
        private double yMin, yMax;
        private bool minimumHidden;

        public AxisScale(IYaxis axis) : this(axis, string.Empty) { }

        public AxisScale(IYaxis axis, string tip)
        {
            Text = string.IsNullOrEmpty(tip) ? axis.CaptionText : tip;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(260, 130);
            manual.Text = TextRepository.Instance.GetText("_Client.Common.Manual.Text");
            yMin = axis.Size.Min;
            yMax = axis.Size.Max;
            manual.Checked = axis.ManualOverride;
            minBox.Text = yMin.ToString("G6", CultureInfo.CurrentCulture);
            maxBox.Text = yMax.ToString("G6", CultureInfo.CurrentCulture);
            var table = new TableLayoutPanel { Dock = DockStyle.Top, Height = 90, ColumnCount = 2 };
            table.Controls.Add(manual, 0, 0);
            table.SetColumnSpan(manual, 2);
            table.Controls.Add(new Label { AutoSize = true, Text = "Max" }, 0, 1);
            table.Controls.Add(maxBox, 1, 1);
            table.Controls.Add(minLabel, 0, 2);
            table.Controls.Add(minBox, 1, 2);
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 35, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.AddRange(new Control[] { cancel, ok });
            Controls.Add(buttons);
            Controls.Add(table);
            AcceptButton = ok;
            CancelButton = cancel;
            manual.CheckedChanged += (s, e) => Validate_();
            minBox.TextChanged += (s, e) => Validate_();
            maxBox.TextChanged += (s, e) => Validate_();
            Validate_();
        }

        public bool ManualScaling
        {
            get { return manual.Checked; }
            set { manual.Checked = value; }
        }

        /// <summary>Hides the minimum (scales that always start at zero).</summary>
        public bool IsMinimumHidden
        {
            get { return minimumHidden; }
            set { minimumHidden = value; minBox.Visible = minLabel.Visible = !value; Validate_(); }
        }

        public double YMin { get { return yMin; } }

        public double YMax { get { return yMax; } }

        /// <summary>
        /// With manual scaling the numbers must parse and max must lie above min.
        /// </summary>
        private void Validate_()
        {
            minBox.Enabled = maxBox.Enabled = manual.Checked;
            double min = yMin, max;
            bool good = double.TryParse(maxBox.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out max)
                        && (IsMinimumHidden || double.TryParse(minBox.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out min))
                        && max > (IsMinimumHidden ? 0 : min);
            if (good)
            {
                yMax = max;
                yMin = IsMinimumHidden ? 0 : min;
            }
            ok.Enabled = !manual.Checked || good;
        }
    }
}
