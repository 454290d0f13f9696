using System.Collections;
using System.Collections.Generic;
using ChartFX.WinForms;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;
using ChartFX.WinForms.Adornments;

namespace NorsaVex.Compass.Plot.Displays
{
    /// <summary>
    /// Display class for temperature measurements.
    /// </summary>
    public class TemperatureDisplay : MfDisplay
    {

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="chart"></param>
        /// <param name="source"></param>
        /// <param name="xAxis"></param>
        /// <param name="angles"></param>
        /// <param name="selectedPole"></param>
        public TemperatureDisplay(ChartDriver chart, IScalarData source, IXaxis xAxis, List<SensorAngles> angles, int selectedPole)
            : base(chart, source, xAxis, angles, selectedPole) { }

        /// <summary>
        /// Determine the indices of the highlight (red point) and max sensor for temperature.
        /// </summary>
        /// <param name="segPlot"></param>
        /// <param name="profileXPoints"></param>
        /// <param name="profileYPoints"></param>
        /// <param name="sensorIdx"></param>
        protected override void FindHighlightPoints(ISegPlot segPlot, ArrayList profileXPoints, ArrayList profileYPoints, int sensorIdx)
        {
            //Determine if red point display is present. This is meaningful only for temperature
            if (sensorIdx == segPlot.MaxSensIndex - 1)
            {
                ArrayList redX = new ArrayList();
                ArrayList redY = new ArrayList();
                // MaxPoleIndex and MaxSensIndex are 1-based, hence the -1; MaxPoleIndex must lie
                // within the profile arrays.
                redX.Add(profileXPoints[segPlot.MaxPoleIndex - 1]);
                redY.Add(profileYPoints[segPlot.MaxPoleIndex - 1]);
                // Each entry added here is a one-point list for this sensor.
                redPointX.Add(redX);
                redPointY.Add(redY);
            }

            //Yellow is not defined for temperature
            if (sensorIdx == segPlot.MinSensorIndex - 1)
            {
                // An empty list is still added so the yellow lists get an entry for this sensor,
                // even though it has no point.
                yellowPointX.Add(new ArrayList());
                yellowPointY.Add(new ArrayList());
            }
        }

    }
}
