using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using NorsaVex.Compass.DataModel.Plot;

namespace NorsaVex.Compass.Plot
{
    /// <summary>
    /// Dialog for a text annotation of an XY plot at a point (X, Y) with a colour; opened for a new
    /// annotation at the clicked point, or to edit an existing one.
    /// </summary>
    public class AddPlotAnnotation : Form
    {
        private readonly TextBox textBox = new TextBox { Width = 220 };
        private readonly TextBox xBox = new TextBox { Width = 100 };
        private readonly TextBox yBox = new TextBox { Width = 100 };
        private readonly Button colorButton = new Button { Width = 60 };

        public AddPlotAnnotation(double x, double y) : this(new PlotAnnotation(x, y, CompassColor.C1, string.Empty))
        {
            Text = TextRepository.Instance.GetText("Plot.AddAnnotation.Text");
        }

        public AddPlotAnnotation(PlotAnnotation annotation)
        {
            Text = TextRepository.Instance.GetText("Plot.EditAnnotation.Text");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(320, 150);
            textBox.Text = annotation.Text;
            xBox.Text = annotation.X.ToString("G6", CultureInfo.CurrentCulture);
            yBox.Text = annotation.Y.ToString("G6", CultureInfo.CurrentCulture);
            colorButton.BackColor = annotation.Color;
            colorButton.Click += (s, e) =>
            {
                using (var cd = new ColorDialog { Color = colorButton.BackColor })
                {
                    if (cd.ShowDialog(this) == DialogResult.OK) colorButton.BackColor = cd.Color;
                }
            };
            var table = new TableLayoutPanel { Dock = DockStyle.Top, Height = 110, ColumnCount = 2 };
            table.Controls.Add(new Label { AutoSize = true, Text = "Text" }, 0, 0);
            table.Controls.Add(textBox, 1, 0);
            table.Controls.Add(new Label { AutoSize = true, Text = "X" }, 0, 1);
            table.Controls.Add(xBox, 1, 1);
            table.Controls.Add(new Label { AutoSize = true, Text = "Y" }, 0, 2);
            table.Controls.Add(yBox, 1, 2);
            table.Controls.Add(colorButton, 1, 3);
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 35, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.AddRange(new Control[] { cancel, ok });
            Controls.Add(buttons);
            Controls.Add(table);
            AcceptButton = ok;
            CancelButton = cancel;
            X = annotation.X;
            Y = annotation.Y;
            xBox.TextChanged += (s, e) => { double v; if (double.TryParse(xBox.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out v)) X = v; };
            yBox.TextChanged += (s, e) => { double v; if (double.TryParse(yBox.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out v)) Y = v; };
        }

        public double X { get; private set; }

        public double Y { get; private set; }

        public Color AnnotationColor { get { return colorButton.BackColor; } }

        public string AnnotationText { get { return textBox.Text; } }
    }
}
