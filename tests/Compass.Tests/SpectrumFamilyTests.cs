using System.Collections.Generic;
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
        public void Cpb_spectrum_opens_from_the_plant_tree_and_draws_its_bands()
        {
            PlotXplorer sheet = OpenFromTree("/Plant1/1/8/4");
            Assert.IsType<SpectrumXplorer>(sheet);
            // The 1/3 octave measurement shows in the CPB display: one block a band on the CPB axis, the bands of the newest spectrum in order.
            Assert.True(ShellTests.PumpUntil(() => Bands(MainPlot(sheet)).SequenceEqual(new[] { 0.5, 1, 3, 1, 0.5 }), ClientSeconds));
            Assert.Equal(PlotModel.PlotModes.CD, sheet.Settings.PlotMode);
        }

        /// <summary>The values the first series draws, each run of one value (a band's block) once.</summary>
        private static IEnumerable<double> Bands(Chart chart)
        {
            var values = chart == null ? new List<double>() : Enumerable.Range(0, chart.Data.Points).Select(p => chart.Data[0, p]).Where(v => v != Chart.Hidden).ToList();
            return values.Where((v, i) => i == 0 || v != values[i - 1]);
        }
    }
}
