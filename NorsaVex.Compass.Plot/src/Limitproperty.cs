/*
 * Lays out a five-column grid with one Row per limit and exposes its buttons so a controller can
 * attach behaviour. InitHigh and InitLow fill the rows from existing LimitsParameter values. The
 * four limit properties build fresh LimitsParameter objects from the controls on every read. What,
 * ReferenceIntervalFrom and ReferenceIntervalTo write straight through to the info labels. Only
 * Cancel closes the dialog by itself, because OK, Preview and Fill carry no DialogResult.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.SetupInterface;
using NorsaVex.Compass.WebServiceDef.LogViewService;

namespace NorsaVex.Compass.Plot
{
    /// <summary>
    /// Dialog for the spectrum limits made from a reference: per limit (danger high, alert high,
    /// alert low, danger low) whether it is used, its linear and log offset and its smearing
    /// factor. The controller wires the buttons and reads the four limits back.
    /// </summary>
    public class Limitproperty : Form
    {
        private readonly Row dangerHigh, alertHigh, alertLow, dangerLow;
        private readonly Label whatLabel = new Label { AutoSize = true };
        private readonly Label fromLabel = new Label { AutoSize = true };
        private readonly Label toLabel = new Label { AutoSize = true };
        private string unit = string.Empty;

        public Button CommitBtn { get; private set; }
        public Button PreviewButton { get; private set; }
        public Button CancelBtn { get; private set; }
        public Button FillButton { get; private set; }

        public Limitproperty(MeasName measName)
        {
            Text = measName.ToString();
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ClientSize = new Size(460, 250);
            // Column 0 holds each limit's check box with its name, and columns 2 to 4 hold the
            // value controls; column 1 stays empty in every row.
            var table = new TableLayoutPanel { Dock = DockStyle.Top, Height = 150, ColumnCount = 5 };
            // Row 0 is the header, with an empty cell above the check boxes.
            table.Controls.Add(new Label(), 0, 0);
            table.Controls.Add(new Label { Text = "Offset", AutoSize = true }, 2, 0);
            table.Controls.Add(new Label { Text = "Log offset", AutoSize = true }, 3, 0);
            table.Controls.Add(new Label { Text = "Smearing", AutoSize = true }, 4, 0);
            dangerHigh = new Row(table, 1, "Danger high");
            alertHigh = new Row(table, 2, "Alert high");
            alertLow = new Row(table, 3, "Alert low");
            dangerLow = new Row(table, 4, "Danger low");
            var info = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 50, FlowDirection = FlowDirection.TopDown };
            info.Controls.AddRange(new Control[] { whatLabel, fromLabel, toLabel });
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 35, FlowDirection = FlowDirection.RightToLeft };
            CancelBtn = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            CommitBtn = new Button { Text = "OK" };
            PreviewButton = new Button { Text = "Preview" };
            FillButton = new Button { Text = "Fill" };
            // The strip flows right to left, so Cancel ends up rightmost and Fill leftmost.
            buttons.Controls.AddRange(new Control[] { CancelBtn, CommitBtn, PreviewButton, FillButton });
            Controls.Add(buttons);
            Controls.Add(info);
            // The control added last docks first, so the grid takes the top edge, the info labels
            // sit below it, and the buttons hold the bottom.
            Controls.Add(table);
            CancelButton = CancelBtn;
        }

        public void InitHigh(IScalarData data, LimitsParameter danger, LimitsParameter alert)
        {
            // A null parameter leaves its row as it was (see Row.Set), so one limit can be filled
            // without the other.
            dangerHigh.Set(danger);
            alertHigh.Set(alert);
        }

        public void InitLow(IScalarData data, LimitsParameter danger, LimitsParameter alert)
        {
            alertLow.Set(alert);
            dangerLow.Set(danger);
        }

        public string Unit
        {
            get { return unit; }
            // A null value is stored as an empty string, so Unit never returns null.
            set { unit = value ?? string.Empty; }
        }

        public string What
        {
            get { return whatLabel.Text; }
            set { whatLabel.Text = value; }
        }

        public string ReferenceIntervalFrom
        {
            get { return fromLabel.Text; }
            set { fromLabel.Text = value; }
        }

        public string ReferenceIntervalTo
        {
            get { return toLabel.Text; }
            set { toLabel.Text = value; }
        }

        /// <summary>
        /// Each read builds a new object from the current controls, so changing the returned object
        /// does not change the dialog.
        /// </summary>
        public LimitsParameter DangerHigh { get { return dangerHigh.Get(); } }
        public LimitsParameter AlertHigh { get { return alertHigh.Get(); } }
        public LimitsParameter AlertLow { get { return alertLow.Get(); } }
        public LimitsParameter DangerLow { get { return dangerLow.Get(); } }

        /// <summary>
        /// Owns the four controls of one limit and places them in the given row of the shared
        /// table.
        /// </summary>
        private class Row
        {
            private readonly CheckBox enable = new CheckBox { AutoSize = true };
            private readonly TextBox offset = new TextBox { Width = 70 };
            private readonly TextBox logOffset = new TextBox { Width = 70 };
            private readonly NumericUpDown smearing = new NumericUpDown { Width = 60, Maximum = 1000 };

            public Row(TableLayoutPanel table, int row, string text)
            {
                enable.Text = text;
                table.Controls.Add(enable, 0, row);
                table.Controls.Add(offset, 2, row);
                table.Controls.Add(logOffset, 3, row);
                table.Controls.Add(smearing, 4, row);
            }

            public void Set(LimitsParameter p)
            {
                if (p == null) return;
                enable.Checked = p.Enable;
                // The value is written in the current culture, the same culture Get parses with,
                // so Get reads it back in that format.
                offset.Text = p.Offset.ToString(CultureInfo.CurrentCulture);
                logOffset.Text = p.LogOffset.ToString(CultureInfo.CurrentCulture);
                // Assigning a value outside the control's range throws. The value is therefore
                // clamped to 0 through 1000 (Minimum keeps its default), so a factor of 1500 shows
                // as 1000.
                smearing.Value = Math.Max(smearing.Minimum, Math.Min(smearing.Maximum, p.SmearingFactor));
            }

            public LimitsParameter Get()
            {
                float o, l;
                // The return values are ignored. Text that does not parse leaves 0, so an empty or
                // bad box reads as an offset of 0.
                float.TryParse(offset.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out o);
                float.TryParse(logOffset.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out l);
                // The smearing value is truncated to int when it is read.
                return new LimitsParameter { Enable = enable.Checked, Offset = o, LogOffset = l, SmearingFactor = (int)smearing.Value };
            }
        }
    }
}
