/*
 * Builds one row per sensor, a label and an angle box, for as many rows as the larger of the
 * plot's shown measurements and its stored angles. Each row starts from its stored angle or, past
 * the stored ones, from an even spread. AngularPositions parses every box in the current culture
 * each time it is read, and the OK handler keeps the dialog open while any box fails to parse.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using NorsaVex.Compass.DataModel.Plot;

namespace NorsaVex.Compass.Plot
{
    /// <summary>
    /// Dialog for the angular positions (degrees) of the exhaust gas temperature sensors of an EGT
    /// plot, one per shown measurement, starting from the plot's current angles.
    /// </summary>
    public class EGTSettings : Form
    {
        private readonly List<TextBox> boxes = new List<TextBox>();

        public EGTSettings(PlotModel settings)
        {
            Text = TextRepository.Instance.GetText("Plot.EGTXplorer.Text");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            double[] angles = settings.EGTAngles;
            // Rows beyond the shown measurements still get a box, so a stored angle is never
            // dropped for lack of a measurement.
            int n = Math.Max(settings.ShowMeasurements.Length, angles.Length);
            var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoScroll = true };
            for (int i = 0; i < n; i++)
            {
                // A null measurement entry, or a row past the measurements, is labelled by its
                // 1-based row number.
                string name = i < settings.ShowMeasurements.Length && settings.ShowMeasurements[i] != null
                                  ? settings.ShowMeasurements[i].Measurement.NameInTree : (i + 1).ToString();
                // Without a stored angle the sensors are spread evenly round the circle.
                double angle = i < angles.Length ? angles[i] : 360.0 * i / n;
                // Example of the spread: with n = 4 and one stored angle, rows 1 to 3 read 90, 180
                // and 270.
                var box = new TextBox { Width = 80, Text = angle.ToString("G6", CultureInfo.CurrentCulture) };
                boxes.Add(box);
                table.Controls.Add(new Label { AutoSize = true, Text = name }, 0, i);
                table.Controls.Add(box, 1, i);
            }
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 35, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.AddRange(new Control[] { cancel, ok });
            // The table is added before the buttons, so WinForms docks the bottom button strip
            // first and the table fills what is left.
            Controls.Add(table);
            Controls.Add(buttons);
            // Height is 60 plus 28 per row, capped at 500, so 10 rows give 340. Past the cap the
            // table scrolls.
            ClientSize = new Size(300, Math.Min(500, 60 + 28 * n));
            AcceptButton = ok;
            CancelButton = cancel;
            ok.Click += (s, e) =>
            {
                // Setting DialogResult to None cancels the close that the OK button's own
                // DialogResult would cause, so a bad entry keeps the dialog open.
                if (AngularPositions == null) DialogResult = DialogResult.None;
            };
        }

        /// <summary>The angles entered, or null while one of them is not a number.</summary>
        public double[] AngularPositions
        {
            get
            {
                var result = new double[boxes.Count];
                for (int i = 0; i < boxes.Count; i++)
                {
                    if (!double.TryParse(boxes[i].Text, NumberStyles.Float, CultureInfo.CurrentCulture, out result[i]))
                        return null;
                }
                return result;
            }
        }
    }
}
