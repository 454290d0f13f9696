/*
 * Sets up an overlay chart whose cursor movements drive an air-gap auxiliary view. The constructor
 * resets the axis collections, creates an overlay chart setup and initializes the main chart and,
 * when one exists, its auxiliary chart. Each UpdateAuxplot call builds a new AirGapAuxDisplay on
 * the auxiliary driver. It passes in the display's current source, x axis, common axes, overlays,
 * request time, and the angular positions and plot mode set through the write-only properties,
 * then hands it the cursor position.
 */
using System;
using System.Collections;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.Plot.Axes;
using static NorsaVex.Compass.DataModel.Plot.PlotModel;

using log4net;

namespace NorsaVex.Compass.Plot.Displays
{
    /// <summary>
    /// This class extends the OverlayDisplay, but holds information for
    /// the new Orbit like Statictis View.  
    /// </summary>
    public class AirGapOverlayDisplay : OverLayDisplay
    {
        private int auxPlotSerie;
        private static readonly ILog log = log4net.LogManager.GetLogger(typeof(AirGapOverlayDisplay));
        private ArrayList xyPoints;
        /// <summary>
        /// Sensor angular positions passed to every aux display built by UpdateAuxplot; null until
        /// AngularPositions is set.
        /// </summary>
        private double[] angularPositions;
        private NorsaVex.Compass.DataModel.Plot.PlotModel.XYPlotModes plotMode;

        /// <summary>
        /// Constructor AirGapOverlayDisplay
        /// </summary>
        public AirGapOverlayDisplay(ChartDriver chart, IScalarData source, IXaxis xAxis, SmoothType smooth)
            : base(chart, source, xAxis, smooth)
        {
            commonAxis = new ArrayList();
            definedAxis = new SortedList();
            MainSetup = new ChartSetup(DisplayDriverType.Overlay);
            chart.Init();
            // The auxiliary chart is optional for this display; only the main chart is always
            // initialized.
            if (chart.AuxDriver != null)
                chart.AuxDriver.Init();
        }

        #region Public Properties
        /// <summary>
        /// Property AngularPositions
        /// </summary>
        public double[] AngularPositions
        {
            set { angularPositions = value; }
        }

        /// <summary>
        /// Property PlotMode
        /// </summary>
        public XYPlotModes PlotMode
        {
            set { plotMode = value; }
        }
        #endregion

        #region public Methods
        /// <summary>
        /// Method UpdateAuxplot
        /// </summary>
        /// <param name="cursorPos"></param>
        public override void UpdateAuxplot(double cursorPos)
        {
            try
            {
                // Set AngularPositions and PlotMode before calling this, because their current
                // field values are what the new aux display receives.
                AirGapAuxDisplay auxDisplay = new AirGapAuxDisplay(driver.AuxDriver, source,
                                                                    xAxis, plotMode,
                                                                    commonAxis, overlays,
                                                                    angularPositions,
                                                                    RequestTime);
                auxDisplay.CursorPosition = cursorPos;
            }
            catch (Exception e)
            {
                // Any failure is logged by its message and swallowed, so the caller never sees the
                // exception.
                log.ErrorFormat(e.Message);
            }
        }
        #endregion public Methods
    }
}
