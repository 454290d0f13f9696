/*
 * Shows an axis's constrained range as two editable numbers and returns them through RangeMin and
 * RangeMax. The properties start as the values passed in. Every edit of either box runs Check,
 * which copies both numbers into the properties only when they parse in the current culture and
 * min is strictly below max; the same test enables or disables OK. A caller therefore reads the
 * last valid pair typed, which is not always what the boxes show when the dialog closes.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using NorsaVex.Compass.Plot.Axes;

namespace NorsaVex.Compass.Plot
{
    /// <summary>
    /// Dialog for the range an operating condition is constrained to (RangeMin to RangeMax, in the
    /// units of its axis). OK is offered only while both numbers parse and min is below max.
    /// </summary>
    public class ConstraintSetup : Form
    {
        private readonly TextBox minBox = new TextBox { Width = 100 };
        private readonly TextBox maxBox = new TextBox { Width = 100 };
        private readonly Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };

        public ConstraintSetup(double rangeMin, double rangeMax, IYaxis axis)
        {
            // The title and both unit labels come from the axis, so a null axis fails here.
            Text = axis.CaptionText;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(260, 110);
            RangeMin = rangeMin;
            RangeMax = rangeMax;
            // G6 keeps six significant digits, so 12.3456789 shows as 12.3457. Unless the user
            // edits a box, the unrounded value passed in stays in the property.
            minBox.Text = rangeMin.ToString("G6", CultureInfo.CurrentCulture);
            maxBox.Text = rangeMax.ToString("G6", CultureInfo.CurrentCulture);
            var table = new TableLayoutPanel { Dock = DockStyle.Top, Height = 70, ColumnCount = 3 };
            table.Controls.Add(new Label { AutoSize = true, Text = "Max" }, 0, 0);
            table.Controls.Add(maxBox, 1, 0);
            table.Controls.Add(new Label { AutoSize = true, Text = axis.UnitText }, 2, 0);
            table.Controls.Add(new Label { AutoSize = true, Text = "Min" }, 0, 1);
            table.Controls.Add(minBox, 1, 1);
            table.Controls.Add(new Label { AutoSize = true, Text = axis.UnitText }, 2, 1);
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 35, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.AddRange(new Control[] { cancel, ok });
            Controls.Add(buttons);
            Controls.Add(table);
            AcceptButton = ok;
            CancelButton = cancel;
            minBox.TextChanged += (s, e) => Check();
            maxBox.TextChanged += (s, e) => Check();
        }

        public double RangeMin { get; private set; }

        public double RangeMax { get; private set; }

        private void Check()
        {
            double min, max;
            // The parse short-circuits, so an unparsable min skips max. Equal values fail the
            // test: min 5 with max 5 disables OK.
            bool good = double.TryParse(minBox.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out min)
                        && double.TryParse(maxBox.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out max)
                        && min < max;
            if (good)
            {
                // On a bad entry this branch is skipped, so the properties keep the previous valid
                // pair.
                RangeMin = min;
                RangeMax = double.Parse(maxBox.Text, NumberStyles.Float, CultureInfo.CurrentCulture);
            }
            ok.Enabled = good;
        }
    }
}
