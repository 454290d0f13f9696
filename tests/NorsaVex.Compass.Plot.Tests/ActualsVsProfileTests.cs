using System.Collections;
using System.Reflection;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.Plot.Axes;
using Xunit;

namespace NorsaVex.Compass.Plot.Tests
{
    /// <summary>The profile of a plotted measurement over the x axis range of the plot.</summary>
    public class ActualsVsProfileTests
    {
        private static ScalarDataWrapper Data()
        {
            return new ScalarDataWrapper(null) { List = new ArrayList() };
        }

        [Fact]
        public void TheProfileSpansTheXAxisRange()
        {
            var settings = new PlotModel { XAxisMin = 0, XAxisMax = 4000 };
            var node = new PlotNode();
            var request = new PlotDataRequest(settings, new Hashtable { { node, new ScalarPlot(Data(), new Yaxis()) } });

            var profile = (IScalarData)typeof(PlotDataRequest).GetMethod("GetActualsvsData", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(request, new object[] { node, Data() });

            // 400 slots of 10 over 0..4000, each point in the middle of its slot.
            Assert.Equal(400, profile.Count);
            Assert.Equal(5, profile.MinX);
            Assert.Equal(3995, profile.MaxX);
        }
    }
}
