/*
 * Maps measurement categories and x types to concrete axis classes and fills in the shared axis
 * settings. The main y factory switches on the measurement category. For the AUTO category it also
 * checks whether the measurement is computed, uses a log scale or holds segment data. It then
 * copies the log flag, size, measurement, visibility, display number and units onto the new axis.
 * A second y factory always builds the PV axis, a third picks a bare axis from a category alone,
 * and the x factory picks by x type and stamps that type onto the axis as its Id.
 */
using System;
using NorsaVex.Compass.Plot.Axes;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;

namespace NorsaVex.Compass.Plot
{
    /// <summary>
    /// Summary description for Axis.
    /// </summary>
    public class Axis
    {
        /// <summary>
        /// Factory method that creates the correct instance of <see cref="Yaxis"/> based on the supplied
        /// <paramref name="ytype"/>.
        /// </summary>
        public static IYaxis CreateYaxis(MeasurementType ytype,
            MeasurementPhysicalsEx units,
            bool log,
            ScaleSize size,
            int displayno,
            bool visible)
        {
            IYaxis y;
            // Each category has a fixed axis class except AUTO, which is decided below; any
            // category not listed falls back to the plain Yaxis.
            switch (ytype.Category)
            {
                case MeasurementType.CategoryEnum.VIBR:
                    y = new YaxisMagnitude();
                    break;
                case MeasurementType.CategoryEnum.TORS:
                    y = new YaxisPhase();
                    break;
                case MeasurementType.CategoryEnum.LDCL:
                    y = new YaxisDC();
                    break;
                case MeasurementType.CategoryEnum.RPM:
                    y = new YaxisRPM();
                    break;
                case MeasurementType.CategoryEnum.ANYV:
                    y = new YaxisDI();
                    break;
                case MeasurementType.CategoryEnum.LETS:
                    y = new YaxisLogic();
                    break;
                case MeasurementType.CategoryEnum.MACH:
                    // The MACH axis is built from the server in the units' node key, so units must
                    // not be null for this category.
                    y = new YaxisMS(units.NodeKey.Server);
                    break;
                case MeasurementType.CategoryEnum.AUTO:
                    // AUTO: a computed measurement gets a magnitude axis when its units use a log
                    // scale and a DC axis otherwise; a measured one gets a DC axis unless it holds
                    // segment data, in which case the profile axis replaces it.
                    if (ytype.IsComputed)
                    {
                        if (units.IsLogScale)
                        {
                            y = new YaxisMagnitude();
                        }
                        else
                        {
                            y = new YaxisDC();
                        }
                    }
                    else
                    {
                        y = new YaxisDC();
                        if (ytype.IsSegData)
                        {
                            y = new YaxisProfile();
                        }
                    }
                    break;
                default:
                    y = new Yaxis();
                    break;
            }
            // Only a magnitude axis keeps the caller's log flag; every other axis class is forced
            // linear. For example, VIBR with log=true gives a log axis, while LDCL with log=true
            // gives a linear one.
            y.Log = (y is YaxisMagnitude) ? log : false;
            y.Size = size;
            y.Meas = ytype;
            y.Visible = visible;
            y.DisplayNumber = displayno;
            y.Units = units;
            return y;
        }

        /// <summary>
        /// Builds the PV axis whatever the measurement type; unlike the main factory, the log flag
        /// passes through unchanged and Visible is not set here.
        /// </summary>
        public static IYaxis CreateYaxisPV(MeasurementType ytype,
            MeasurementPhysicalsEx units,
            bool log,
            ScaleSize size,
            int displayno)
        {
            IYaxis y = new YaxisPV();
            y.Log = log;
            y.Size = size;
            y.Meas = ytype;
            y.DisplayNumber = displayno;
            y.Units = units;

            return y;
        }

        /// <summary>
        /// Picks the axis class from a category alone and sets no properties on it. AUTO always
        /// maps to a DC axis here, and MACH has no case, so it gets the plain Yaxis.
        /// </summary>
        public static IYaxis CreateYaxis(
            MeasurementType.CategoryEnum category)
        {
            IYaxis a;
            switch (category)
            {
                case MeasurementType.CategoryEnum.VIBR:
                    a = new YaxisMagnitude();
                    break;
                case MeasurementType.CategoryEnum.TORS:
                    a = new YaxisPhase();
                    break;
                case MeasurementType.CategoryEnum.LDCL:
                    a = new YaxisDC();
                    break;
                case MeasurementType.CategoryEnum.RPM:
                    a = new YaxisRPM();
                    break;
                case MeasurementType.CategoryEnum.ANYV:
                    a = new YaxisDI();
                    break;
                case MeasurementType.CategoryEnum.LETS:
                    a = new YaxisLogic();
                    break;
                case MeasurementType.CategoryEnum.AUTO:
                    a = new YaxisDC();
                    break;
                default:
                    a = new Yaxis();
                    break;
            }
            return a;
        }

        /// <summary>
        /// Picks the x-axis class from the x type; the order, harmonic and subharmonic types and the
        /// CPB spectra (RU, CD, RA) share the CPB axis, and Hz/kHz and the single spectrum's types
        /// share the frequency axis.
        /// </summary>
        public static IXaxis CreateXaxis(Xtype xtype, int plotpoints)
        {
            IXaxis x;
            switch(xtype)
            {
                case Xtype.ScatterPlot:
                    x = new XaxisScatter(plotpoints);
                    break;
                case Xtype.DateTime:
                    x = new XaxisDateTime(plotpoints);
                    break;
                case Xtype.TimeOverlay:
                    x = new XaxisTimeOverlay(plotpoints);
                    break;
                case Xtype.RPM:
                    x = new XaxisRPM(plotpoints);
                    break;
                case Xtype.Scalar:
                    x = new XaxisScalar(plotpoints);
                    break;
                case Xtype.Order:
                case Xtype.Harmonic:
                case Xtype.Subharmonic:
                case Xtype.RU:
                case Xtype.CD:
                case Xtype.RA:
                {
                    x = new XaxisCPB(plotpoints);
                    break;
                }
                case Xtype.Hz:
                case Xtype.kHz:
                case Xtype.Fourier:
                case Xtype.AmpTM:
                case Xtype.UmTM:
                {
                    x = new XaxisFrequency(plotpoints);
                    break;
                }
                case Xtype.Quefrency:
                case Xtype.kQuefrency:
                    x = new XaxisQuefrency(plotpoints);
                    break;
                case Xtype.Time:
                case Xtype.BeatTime:
                    x = new XaxisTime(plotpoints);
                    break;
                default:
                    x = new Xaxis(plotpoints);
                    break;
            }
            // The Id records the x type because several types share one class, so an Order axis
            // and an RA axis are both XaxisCPB and differ only by Id.
            x.Id = xtype;
            return x;
        }
    }
}
