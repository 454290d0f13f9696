using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ChartFX.WinForms;
using NorsaVex.Compass;
using NorsaVex.Compass.Plot.Xplorer;
using Xunit;

namespace Compass.Tests
{
    public partial class PluginHostTests
    {
        /// <summary>
        /// In the XY scalar window of 1/8/3 with 2/8/1 dropped onto it, the menu of the XY plot adds an annotation at the
        /// mouse and edits it; it imports baseline curves and a background area from files, saves them under a name and
        /// loads them onto the plot, which draws them.
        /// </summary>
        [Fact]
        public void XY_scalar_annotations_and_performance_maps_from_the_XY_plots_menu()
        {
            PlotXplorer sheet = OpenFromTree("/Plant1/1/8/3", "XY scalar Xplorer");
            Assert.True(ShellTests.PumpUntil(() => Drawn(MainPlot(sheet)).Contains(30), ClientSeconds));
            // The main plot's cursor, clicked onto the value 30, reads the date and time.
            Chart main = MainPlot(sheet);
            Click(main, Enumerable.Range(0, main.Data.Series).SelectMany(s => Enumerable.Range(0, main.Data.Points).Where(p => main.Data.Y[s, p] == 30).Select(p => main.Data.X[s, p])).First());
            Assert.True(ShellTests.PumpUntil(() => Regex.IsMatch(ReadOut(sheet, "readOut")[0], @"^Time: \d{4}-\d\d-\d\d \d\d:\d\d:\d\d"), ClientSeconds));
            // 2/8/1 dropped onto the XY plot, which then draws the pairs of the two measurements (10..30 each).
            Chart xy = Charts(sheet).Single(c => c.Name == "auxiliary");
            Drop(xy, "/Plant1/2/8/1");
            Assert.True(ShellTests.PumpUntil(() => Points(xy, 0).Any(p => p.Key == 30 && p.Value == 30), ClientSeconds));

            // The menu opened with the mouse on the XY plot (as drawn): add an annotation there, then (on it) edit its text.
            Cursor.Position = xy.PointToScreen(new Point(xy.Width / 2, xy.Height / 2));
            ContextMenuStrip menu = Controls(sheet).Select(c => c.ContextMenuStrip).First(m => m != null && m.Items.Cast<ToolStripItem>().Any(i => i.Text == TextRepository.Instance.GetText("Plot.AddAnnotation.Text")));
            void Pick(string text)
            {
                xy.Refresh();
                menu.Show(sheet, Point.Empty);
                menu.Close();
                menu.Items.Cast<ToolStripItem>().Single(i => i.Text == TextRepository.Instance.GetText(text) && i.Available).PerformClick();
            }
            IEnumerable<string> Labels() => xy.Extensions.OfType<ChartFX.WinForms.Annotation.Annotations>().Distinct().SelectMany(a => a.List).OfType<ChartFX.WinForms.Annotation.AnnotationText>().Select(t => t.Text);
            using (AnswerDialog(dialog => Controls(dialog).OfType<TextBox>().First().Text = "Bearing wear"))
                Pick("Plot.AddAnnotation.Text");
            Assert.True(ShellTests.PumpUntil(() => Labels().Contains("Bearing wear"), ClientSeconds));
            using (AnswerDialog(dialog => Controls(dialog).OfType<TextBox>().First().Text = "Bearing replaced"))
                Pick("Plot.EditAnnotation.Text");
            Assert.True(ShellTests.PumpUntil(() => Labels().Contains("Bearing replaced") && !Labels().Contains("Bearing wear"), ClientSeconds));

            // Baseline curves (parameter 100: y = x², parameter 200: y = x² + 1) and a background area (the band 0 <= y <= 15)
            // imported from files, saved as Base1 and Back1, then loaded onto the plot (the menu opened at (25, 5), off the annotation and curves).
            Cursor.Position = xy.PointToScreen(new Point(xy.AxisX.ValueToPixel(25), xy.AxisY.ValueToPixel(5)));
            string curves = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xyc");
            string areas = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xycolor");
            File.WriteAllText(curves, "# baseline\n100\n1 1\n2 4\n3 9\n200\n1 2\n2 5\n3 10\n");
            File.WriteAllText(areas, "# background\nCompassColor.DarkRed\n0 0\n40 0\n40 15\n0 15\n");
            foreach (var (edit, load, file, name) in new[] { ("Plot.ImportBaselineCurves.Text", "Plot.LoadBaselineCurves.Text", curves, "Base1"), ("Plot.ImportBackgroundCurves.Text", "Plot.LoadBackgroundCurves.Text", areas, "Back1") })
            {
                using (AnswerDialogsInTurn(dialog => DialogButton(dialog, "buttonImport").PerformClick(),
                    fileDialog => { Controls(fileDialog).OfType<ComboBox>().Single(c => c.Text == "").Text = file; Controls(fileDialog).OfType<Button>().Single(b => b.Text == "Open").PerformClick(); },
                    dialog => { Controls(dialog).Single(c => c.Name == "textBoxSaveName").Text = name; DialogButton(dialog, "buttonSaveAs").PerformClick(); DialogButton(dialog, "buttonClose").PerformClick(); }))
                    Pick(edit);
                using (AnswerDialog(dialog => { Controls(dialog).OfType<TextBox>().Single().Text = name; Controls(dialog).OfType<Button>().Single(b => b.Text == "Load").PerformClick(); }))
                    Pick(load);
            }
            Assert.Equal("Base1", sheet.Settings.PerformanceMaps.Single().Name);
            Assert.Equal("Back1", sheet.Settings.PerfBackground.Single().Name);
            // The curves are drawn as the file gives their points, each labelled with its parameter.
            Assert.True(ShellTests.PumpUntil(() => Points(xy, 2).Count == 3, ClientSeconds));
            Assert.Equal(new[] { 1.0, 1, 2, 4, 3, 9 }, Points(xy, 1).SelectMany(p => new[] { p.Key, p.Value }));
            Assert.Equal(new[] { 1.0, 2, 2, 5, 3, 10 }, Points(xy, 2).SelectMany(p => new[] { p.Key, p.Value }));
            Assert.Contains("100", Labels());
            Assert.Contains("200", Labels());
            // The area is filled behind the plot: inside the band, not above it.
            // The image covers the plot area, which it is zoomed into: its (0, 0) is the plot area's top left corner.
            var background = (Bitmap)((ChartFX.WinForms.Adornments.ImageBackground)xy.PlotAreaBackground).Image;
            int left = xy.AxisX.ValueToPixel(xy.AxisX.Min), top = xy.AxisY.ValueToPixel(xy.AxisY.Max);
            Assert.Equal(Color.FromArgb(255, 109, 0, 0).ToArgb(), background.GetPixel(xy.AxisX.ValueToPixel(20) - left, xy.AxisY.ValueToPixel(5) - top).ToArgb());
            Assert.NotEqual(Color.FromArgb(255, 109, 0, 0).ToArgb(), background.GetPixel(xy.AxisX.ValueToPixel(20) - left, xy.AxisY.ValueToPixel(25) - top).ToArgb());
            File.Delete(curves);
            File.Delete(areas);
        }

        /// <summary>
        /// The XY window's menu, opened on the plot's time resolution title, offers the resolutions (the title was hit-tested
        /// with the mouse's client point as a screen point), and the one picked redraws the plot, its title showing it (the
        /// window redrew on a command name the model never raised).
        /// </summary>
        [Fact]
        public void XY_scalar_time_resolution_from_the_menu_on_its_title()
        {
            PlotXplorer sheet = OpenFromTree("/Plant1/1/8/3", "XY scalar Xplorer");
            Chart chart = null;
            Assert.True(ShellTests.PumpUntil(() => Drawn(chart = MainPlot(sheet)).Contains(30), ClientSeconds));
            chart.Refresh();
            Point title = Enumerable.Range(0, chart.Height).Select(y => new Point(chart.Width / 2, y)).Last(p => chart.HitTest(p.X, p.Y).HitType == HitType.Title);
            Cursor.Position = chart.PointToScreen(title);
            ContextMenuStrip menu = Controls(sheet).Select(c => c.ContextMenuStrip).First(m => m != null && m.Items.Cast<ToolStripItem>().Any(i => i.Text == "00:02:00"));
            foreach (string resolution in new[] { "00:02:00", "00:01:00" })
            {
                menu.Show(sheet, Point.Empty);
                menu.Close();
                // Off the XY plot beside, the menu offers none of its items.
                Assert.DoesNotContain(menu.Items.Cast<ToolStripItem>(), i => i.Text == TextRepository.Instance.GetText("Plot.AddAnnotation.Text") && i.Available);
                menu.Items.Cast<ToolStripItem>().Single(i => i.Text == resolution && i.Available).PerformClick();
                Assert.True(ShellTests.PumpUntil(() => chart.Titles[1].Text.EndsWith(resolution), ClientSeconds));
            }
        }

        private static Button DialogButton(Form dialog, string name) => (Button)Controls(dialog).Single(c => c.Name == name);

        /// <summary>Answers the modal dialogs that open in turn: each answer acts on the newest modal window once another has opened or come back on top.</summary>
        private static Timer AnswerDialogsInTurn(params Action<Form>[] answers)
        {
            var queue = new Queue<Action<Form>>(answers);
            Form answered = null;
            int answeredCount = 0;
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                var open = Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible).ToList();
                if (queue.Count == 0 || open.Count == 0 || (open.Last() == answered && open.Count == answeredCount))
                    return;
                Form dialog = open.Last();
                answered = dialog;
                answeredCount = open.Count;
                Action<Form> answer = queue.Dequeue();
                if (queue.Count == 0)
                    timer.Stop();
                dialog.BeginInvoke(answer, dialog);
            };
            timer.Start();
            return timer;
        }
    }
}
