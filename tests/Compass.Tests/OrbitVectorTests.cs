using System;
using System.Linq;
using ChartFX.WinForms;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.Plot.Xplorer;
using Xunit;

namespace Compass.Tests
{
    public partial class PluginHostTests
    {
        [Fact]
        public void Vector_opens_from_the_1X_magnitudes_plot_menu_and_draws_with_its_phase()
        {
            PlotXplorer sheet = OpenFromTree("/Plant1/3/8/1", "Vector Xplorer");
            Assert.IsType<VectorXplorer>(sheet);
            Assert.Equal(PlotModel.PlotModes.Vector, sheet.Settings.PlotMode);
            // The main plot draws the imported magnitudes 1..10.
            Assert.True(ShellTests.PumpUntil(() => Drawn(MainPlot(sheet)).Contains(10), ClientSeconds));
            // The phase dropped from the tree onto the vector plot.
            Chart vector = Charts(sheet).Single(c => c.Name == "auxiliary");
            Drop(vector, "/Plant1/3/8/2");
            // The phases 10..100 join the magnitudes; the vector plot draws the newest vector, magnitude 10 at 100 degrees (10 cos 100 = -1.736).
            Assert.True(ShellTests.PumpUntil(() => Drawn(MainPlot(sheet)).Contains(100) && Drawn(vector).Any(v => Math.Round(v, 3) == -1.736), ClientSeconds));
            // The phase's axis reads degrees.
            string degrees = NorsaVex.Compass.TextRepository.Instance.GetText("PhysUnit.UNIT_DEGREE.Text");
            Assert.Contains(MainPlot(sheet).Panes.Cast<Pane>().SelectMany(p => p.Axes.Cast<Axis>()), a => a.Title.Text.Trim() == degrees);
        }
    }
}
