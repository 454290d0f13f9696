/*
 * Builds an air gap display on top of a multi display. The constructor sets up an overlay chart
 * setup and initialises the chart, plus its aux driver when one exists. UpdateAuxplot then creates
 * an AirGapAuxDisplay on the aux driver from the current plot mode, common axes, overlays and
 * angular positions. AngularPositions and PlotMode can only be written, and they take effect at
 * the next UpdateAuxplot call, so they must be set before it.
 */
using System;
using System.Collections;
using NorsaVex.CompassCore.DataCollectorFacade;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.Plot.Axes;
using log4net;
using ChartFX.WinForms.Adornments;
using NorsaVex.Compass.DataModel.Plot;

namespace NorsaVex.Compass.Plot.Displays
{
    public class AirGapMultiDisplay : MultiDisplay
    {
        private static readonly ILog log =
            LogManager.GetLogger(typeof (AirGapMultiDisplay));

        private int auxPlotSerie = 0;
        private System.Collections.ArrayList xyPoints;

        public AirGapMultiDisplay(ChartDriver chart, IScalarData source,
                                  IXaxis xAxis, PlotModel.SmoothType smooth) :
                                      base(chart, source, xAxis, smooth)
        {
            this.commonAxis = new ArrayList();
            this.definedAxis = new System.Collections.SortedList();
            this.MainSetup = new ChartSetup(DisplayDriverType.Overlay);
            
            chart.Init();
            // The aux driver is optional and is initialised only when present.
            if (chart.AuxDriver != null)
            {
                chart.AuxDriver.Init();
            }
        }

        public double[] AngularPositions
        {
            set
            {
                this.angularPositions = value;
            }
        }

        public PlotModel.XYPlotModes PlotMode
        {
            set
            {
                this.plotMode = value;
            }
        }

        private double[] angularPositions;
        private PlotModel.XYPlotModes plotMode;

        public override void UpdateAuxplot(double cursorPos)
        {
            try
            {
            AirGapAuxDisplay airGapAux = new AirGapAuxDisplay(driver.AuxDriver, source, xAxis,
                                                              plotMode,
                                                              this.commonAxis,
                                                              this.overlays,
                                                              angularPositions, RequestTime);
            // The aux display is built first and only then given the cursor position.
            airGapAux.CursorPosition = cursorPos;
            }
            catch (Exception e)
            {
                // Any exception while building the aux display is logged and not rethrown, so the
                // main display keeps running.
                log.ErrorFormat(e.Message);
            }
        }
    }
}
