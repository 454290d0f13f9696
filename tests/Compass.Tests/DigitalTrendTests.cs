using System.Collections.Generic;
using System.Linq;
using ChartFX.WinForms;
using NorsaVex.Compass.Plot.Xplorer;
using Xunit;

namespace Compass.Tests
{
    public partial class PluginHostTests
    {
        [Fact]
        public void Trends_of_a_relay_output_and_a_digital_input_draw_their_states()
        {
            // The relay output, a logic measurement: its imported states 0 and 1 on the logic axis (-0.2..1.2).
            PlotXplorer sheet = OpenFromTree("/Plant1/4/8/1");
            Assert.IsType<ScalarXplorer>(sheet);
            Chart chart = null;
            Assert.True(ShellTests.PumpUntil(() => new HashSet<double>(Drawn(chart = MainPlot(sheet))).SetEquals(new double[] { 0, 1 }), ClientSeconds));
            Assert.Equal(new[] { -0.2, 1.2 }, new[] { chart.AxisY.Min, chart.AxisY.Max });
            // The digital input, from the server's digital records: passive and active at the digital axis' levels 1 and 3 (of 0.8..3.2).
            sheet = OpenFromTree("/Plant1/4/8/2");
            Assert.IsType<ScalarXplorer>(sheet);
            Assert.True(ShellTests.PumpUntil(() => new HashSet<double>(Drawn(chart = MainPlot(sheet))).SetEquals(new double[] { 1, 3 }), ClientSeconds));
            Assert.Equal(new[] { 0.8, 3.2 }, new[] { chart.AxisY.Min, chart.AxisY.Max });
        }

        [Fact]
        public void Trend_of_the_machine_state_draws_the_detected_states()
        {
            // The pump's machine-state measurement: its imported states stopped, run-up and running at the state axis' levels 2, 4 and 6 (of 0.8..6.2),
            // and at no other level.
            PlotXplorer sheet = OpenFromTree("/Plant1/100/0/0");
            Assert.IsType<ScalarXplorer>(sheet);
            Chart chart = null;
            Assert.True(ShellTests.PumpUntil(() => new HashSet<double>(Drawn(chart = MainPlot(sheet))).SetEquals(new double[] { 2, 4, 6 }), ClientSeconds));
            Assert.Equal(new[] { 0.8, 6.2 }, new[] { chart.AxisY.Min, chart.AxisY.Max });
        }
    }
}
