/*
 * Draws a Campbell diagram as a scatter chart. Refresh walks the overlays and turns every point of
 * each displayable spectrum into one marker: its horizontal position is the spectrum's speed or
 * time, its vertical position is the frequency, and its bubble size is the level. The frequency
 * axis comes from the axis the display was made with. SetXAxis replaces XAxis with a scatter axis
 * whose horizontal range fits the collected speeds or times. Refresh resets all series and range
 * fields on each call, and getBubbles scales levels against the first common axis.
 */
using System;
using System.Collections.Generic;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.Plot.Axes;
using ChartFX.WinForms.Adornments;
using log4net;
using System.Collections;
using ChartFX.WinForms;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

namespace NorsaVex.Compass.Plot.Displays
{
    public class CampbellDisplay : Display
    {
        /// <summary>
        /// These fields hold the range of spectrum timestamps in Unix time and the range of
        /// frequencies gathered by Refresh. Refresh starts them at the opposite extremes so that
        /// the first value replaces both bounds.
        /// </summary>
        private double zMax;
        private double zMin;
        private double yMax;
        private double yMin;
        /// <summary>
        /// The three series are parallel: index i in each one belongs to the same marker.
        /// </summary>
        List<double> ySeries = new List<double>();
        List<double> xSeries = new List<double>();
        List<double> sizeSeries = new List<double>();
        // The x axis the display was made with: its type, caption and Hz or CPM choice describe
        // the frequency axis, also after SetXAxis has replaced XAxis.
        private readonly IXaxis frequencyAxis;

        public CampbellDisplay(ChartDriver chart,
             IScalarData rawsovs,
            IXaxis xAxis)
            : base(chart, rawsovs, xAxis)
        {
            this.frequencyAxis = xAxis;
            this.commonAxis = new ArrayList();
            this.definedAxis = new System.Collections.SortedList();
            this.MainSetup = new ChartSetup(DisplayDriverType.Campell);
            chart.Init();
        }


        /// <summary>
        /// Every measurement gets the same axis: the first common axis, or null while none is
        /// defined.
        /// </summary>
        public override IYaxis GetYAxis(NorsaVex.Compass.DataModel.ITreeElement measurement)
        {
            if (this.commonAxis.Count > 0)
            {
                return commonAxis[0] as IYaxis; ;
            }
            return null;
        }

        internal override IList chartFXData
        {
            get
            {
                // The returned list holds the same series objects as overlayPoints, not copies of
                // them.
                ArrayList chartFXData = new ArrayList();
                foreach (IList values in overlayPoints)
                {
                    chartFXData.Add(values);
                }
                return chartFXData;
            }
        }

        public override void Refresh()
        {
            // Only the three run-up Campbell types count as frequency axes. They get a fixed 1 to
            // 100000 range and a log scale.
            bool isFrequency = (frequencyAxis.Id == Xtype.CAMPBELL1DRunup || frequencyAxis.Id == Xtype.CAMPBELL2DRunup || frequencyAxis.Id == Xtype.CAMPBELL3DRunup);
            ySeries.Clear();
            xSeries.Clear();
            sizeSeries.Clear();
            overlayPoints.Clear();
            MainSetup.yaxes.Clear();
            MainSetup.Curves.Clear();
            zMax = double.MinValue;
            zMin = double.MaxValue;
            yMax = double.MinValue;
            yMin = double.MaxValue;
            for (int overlay = 0; overlay < overlays.Count; overlay++)
            {
                IDictionaryEnumerator enumerator = GetOverLayFromDisplayIndex(overlay);


                // Overlays whose axis units are not loaded yet are skipped entirely.
                if ((enumerator != null) && (((IScalarPlot)enumerator.Value).Axis.Units.IsLoaded))
                {

                    IYaxis overlayAxis = ((IScalarPlot)enumerator.Value).Axis;
                    // A manual override on the plot pins its axis to the plot's own scale min and
                    // max.
                    if (((IScalarPlot)enumerator.Value).ManualOverride)
                    {
                        overlayAxis.ManualOverride = true;
                        overlayAxis.Size = new ScaleSize(((IScalarPlot)enumerator.Value).ScaleMin,
                                                         ((IScalarPlot)enumerator.Value).ScaleMax);
                    }

                    if (((IScalarPlot)enumerator.Value).Displayable)
                    {
                        //get the ChartFX YAxis number
                        overlayAxis.PreferedChartYaxis = GetAxisIndex(overlayAxis);

                        //define ChartFX YAxis
                        DefineOverlayChartYaxis(overlayAxis);

                        // fill in the list of values
                        var currentValue =
                            ((IScalarPlot)enumerator.Value).Data as NorsaVex.Compass.DataModel.SingleSpectrum;

                        zMax = Math.Max(zMax, UnixTime.FromDateTime(currentValue.TimeStamp) );
                        zMin = Math.Min(zMin, UnixTime.FromDateTime(currentValue.TimeStamp ));
                        yMax = isFrequency ? 100000 : Math.Max(yMax, currentValue.MaxX);
                        // For other axis types the range comes from the data and reaches one
                        // resolution step below the lowest frequency: MinX 2 with XResolution 0.5
                        // gives 1.5.
                        yMin = isFrequency ? 1 : Math.Min(yMin, currentValue.MinX - currentValue.XResolution);

                        // Every point of one spectrum repeats the same speed or time, so one
                        // spectrum makes a vertical column of markers.
                        for (int i = 0; i < currentValue.Count; i++)
                        {
                            if (this.ZAxis is ZaxisRPM)
                            {
                                xSeries.Add((double)currentValue.Rpm);
                            }
                            else
                            {
                                xSeries.Add(UnixTime.FromDateTime(currentValue.TimeStamp));
                            }
                            // In CPM mode the Hz values are multiplied by 60, so 25 Hz becomes
                            // 1500.
                            ySeries.Add(frequencyAxis.HZRatherThanCPM ? currentValue[i].X : currentValue[i].X * 60);
                            // YMax is the level that getBubbles later turns into a marker size.
                            sizeSeries.Add(currentValue[i].YMax.Value);
                        }

                        
                    }
                }
            }

            // The chart takes each pair as values, then their x values: the frequencies, then
            // the speeds or times.
            if (xSeries.Count > 0 && ySeries.Count > 0)
            {
                
                overlayPoints.Add(ySeries);
                overlayPoints.Add(xSeries);
            }
            else
            {
                // When no points were collected, two curves built from an empty collection take
                // the place of the value list and the x list.
                overlayPoints.Add(GetCurvePoints(XFrom, XTo, new EmptyCollection()));
                overlayPoints.Add(GetCurvePoints(XFrom, XTo, new EmptyCollection()));
            }

            // Without overlays the driver is left untouched. Otherwise the y axis shows frequency:
            // its range is the collected min and max, multiplied by 60 in CPM mode and rounded to
            // four decimals.
            if (overlays.Count > 0)
            {
                // Display overlay function applied to manual x and y axis
                IYaxis yaxis = new Yaxis()
                {
                    CaptionText = frequencyAxis.CaptionText,
                    Log = isFrequency,
                    Size = new ScaleSize(Math.Round(frequencyAxis.HZRatherThanCPM ? yMin : yMin * 60.0, 4),
                                                                Math.Round(frequencyAxis.HZRatherThanCPM ? yMax : yMax * 60.0, 4))
                };
                // On a log axis the label step is the minimum. On a linear axis it is a tenth of
                // the span, so 0 to 3000 gives 300.
                yaxis.LabelValue = isFrequency ? yaxis.Size.Min : (yaxis.Size.Max - yaxis.Size.Min) / 10.0;
                MainSetup.yaxes.Add(yaxis);
                // SetXAxis creates a new axis object, so it must run before the setup takes XAxis.
                SetXAxis();
                MainSetup.xaxis = XAxis;
                var curve = new Curve(new PlotSerieSettingEx(CompassColor.C1, 0,
                                                             (ChartFX.WinForms.Gallery.Scatter))
                {
                    marker = 1
                });
                MainSetup.Curves.Add(curve);

                // The setup is loaded before the data and markers are handed to the driver.
                this.driver.Setup = MainSetup;
                this.driver.LoadSetup();
                this.driver.PlotdataArray = (ArrayList)(object)this.chartFXData;
                driver.Markers = getBubbles(sizeSeries);
                // SetXAxis builds yet another axis instance, and that fresh one is the one passed
                // to ReloadXaxis.
                SetXAxis();
                this.driver.ReloadXaxis(XAxis);
            }
        }

        /// <summary>
        /// Maps each level to an integer from 0 to 100 relative to the first common axis range, on
        /// a linear or log scale. Without a common axis it returns an empty list. Linear 0 to 10
        /// with level 5 gives 50. Log 1 to 100 with level 10 gives floor(100 × 1 / 2) = 50. Levels
        /// below the minimum clamp to 0.
        /// </summary>
        private List<double> getBubbles(List<double> levels)
        {
            List<double> bubbles = new List<double>();
            if (commonAxis.Count > 0)
            {
                double max = ((IYaxis)commonAxis[0]).Size.Max;
                double min = ((IYaxis)commonAxis[0]).Size.Min;
                bool log = ((IYaxis)commonAxis[0]).Log;
                foreach (double l in levels)
                {
                    // Each level is narrowed to float before it is scaled.
                    float level = (float)l;
                    if (log)
                        bubbles.Add(Convert.ToInt32(Math.Floor(100.0 * Math.Log10(Math.Max(level / min, 1.0)) / Math.Log10(max / min))));
                    else
                        bubbles.Add(Convert.ToInt32(Math.Floor(100.0 * (Math.Max(level - min, 0.0)) / (max - min))));

                }
                return bubbles;
            }
            return bubbles;

        }
        /// <summary>
        /// Rebuilds XAxis as a scatter axis whose horizontal axis is RPM or date-time. The choice
        /// follows ZAxis, just as Refresh did when it filled xSeries.
        /// </summary>
        private void SetXAxis()
        {
            this.XAxis = new XaxisScatter(plotresolution);
            if (this.ZAxis is ZaxisRPM)
            {
                this.XAxis.YAxisHorizontal = new YaxisRPM();
                this.XAxis.YAxisHorizontal.UnitText = TextRepository.Instance.GetText("PhysUnit.UNIT_RPM.Text");
                if (xSeries.Count > 0)
                {
                    // The RPM range runs from the first to the last collected speed in collection
                    // order, not from the smallest to the largest.
                    this.XAxis.YAxisHorizontal.Size = new ScaleSize(Convert.ToDouble((float)xSeries[0]), Convert.ToDouble((float)xSeries[(xSeries.Count) - 1]));
                }
            }
            else
            {
                this.XAxis.YAxisHorizontal = new YaxisDateTime();
                if (xSeries.Count > 0)
                {
                    // Time ranges get a tenth of the span as margin on each side, so 1000 to 2000
                    // becomes 900 to 2100. Identical timestamps leave a zero-width range.
                    double xscale = (zMax - zMin) / 10.0;
                    this.XAxis.YAxisHorizontal.Size = new ScaleSize(zMin - xscale, zMax + xscale);
                }
            }
        }

    }
}
