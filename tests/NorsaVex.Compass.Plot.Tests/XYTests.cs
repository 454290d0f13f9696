/*
 * Checks that CreateBitmapBackground paints a performance map region where the chart's axes place
 * its data coordinates. One opaque polygon in one map goes through a PlotModel into XY over a
 * 400×300 chart, and the test then reads pixels from the image set as the chart's plot-area
 * background.
 */
using System.Drawing;
using ChartFX.WinForms;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;
using Xunit;

namespace NorsaVex.Compass.Plot.Tests
{
    /// <summary>
    /// The XY window's performance map background: the image zoomed into the plot area holds the
    /// regions where the axes put them.
    /// </summary>
    public class XYTests
    {
        [Fact]
        public void RegionOfTheLowerHalfFillsTheLowerHalfOfThePlotArea()
        {
            // One opaque region over x 0..10, y 0..5 on axes of 0..10.
            var area = new BackgroundArea { BackgroundColor = "Color.Green", Transparency = 255 };
            // The corners run round the rectangle x 0..10, y 0..5, so on axes of 0..10 the region
            // covers exactly the lower half.
            area.Points.AddRange(new[] { new BaselinePoint(0, 0), new BaselinePoint(10, 0), new BaselinePoint(10, 5), new BaselinePoint(0, 5) });
            var map = new PerformanceBackgroundMap();
            map.Background.Add(area);
            var settings = new PlotModel { PerfBackground = new[] { map } };
            var chart = new Chart { Size = new Size(400, 300) };
            var xy = new XY(chart, settings);
            xy.Init();
            chart.AxisX.Min = 0;
            chart.AxisX.Max = 10;
            chart.AxisY.Min = 0;
            chart.AxisY.Max = 10;

            xy.CreateBitmapBackground();

            var image = (Bitmap)((ChartFX.WinForms.Adornments.ImageBackground)chart.PlotAreaBackground).Image;
            Color region = ColorObject.GetColor(area.BackgroundColor);
            // Bitmap rows count down from the top. A pixel 95% down is data y ≈ 0.5, and one 60%
            // down at x ≈ 0.2 is y ≈ 4, so both lie inside the region. A pixel 40% down is y ≈ 6,
            // above the region's top edge at 5.
            Assert.Equal(region.ToArgb(), image.GetPixel(image.Width / 2, image.Height * 95 / 100).ToArgb());
            Assert.Equal(region.ToArgb(), image.GetPixel(image.Width * 2 / 100, image.Height * 60 / 100).ToArgb());
            Assert.NotEqual(region.ToArgb(), image.GetPixel(image.Width / 2, image.Height * 40 / 100).ToArgb());
        }
    }
}
