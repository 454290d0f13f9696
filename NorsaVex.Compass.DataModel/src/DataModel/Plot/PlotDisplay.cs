/*
 * Provides a static lookup of how many points a plot draws along its x-axis, chosen by x-axis type
 * or by plot mode. It also gives a reduction factor and the scalar event gather factor.
 */
using log4net;

namespace NorsaVex.Compass.DataModel.Plot
{
  public class PlotDisplay
  {
    // factor used to compress the x-axis for scalar over run and rpm displays
    static double scalar_event_factor = 2.5;

    /// <summary>
    /// These private statics reach callers only through the Resolution methods.
    /// </summary>
    static int plotResolution = 5600; // 5600	
    static int spectrumresolution = 800; // 800
    static int cpbResolution = 995; // 995   
    static int dutResolution = 1024; // 1024

    static int overlayresolution = 360; // number of bars along the x-axis for overlay plots

    /// <summary>
    /// CPB types give 995, AbsTime and Revolutions 1024, Time, Rpm and Scalar 5600, TimeOverlay
    /// 360, and any other type 800.
    /// </summary>
    public static int Resolution(Xtype type)
    {

      switch (type)
      {
        case Xtype.CPB70:
        case Xtype.CPB23:
        case Xtype.CPB6:

          return cpbResolution;

        case Xtype.AbsTime:
        case Xtype.Revolutions:
          return dutResolution;

        case Xtype.Time:
        case Xtype.Rpm:
        case Xtype.Scalar:
          return plotResolution;

        case Xtype.TimeOverlay:
          return overlayresolution;

        default:
          return spectrumresolution;

      }
    } // end of resolution

    /// <summary>
    /// Uses the same values, grouped by plot mode; a mode not listed, such as singleAll, falls
    /// through to 800.
    /// </summary>
    public static int Resolution(PlotModel.PlotModes type)
    {

      switch (type)
      {
        case PlotModel.PlotModes.singleCPB70:
        case PlotModel.PlotModes.singleCPB23:
        case PlotModel.PlotModes.singleCPB6:
          return cpbResolution;

        case PlotModel.PlotModes.dual:
        case PlotModel.PlotModes.dualmulti:
        case PlotModel.PlotModes.pv:
        case PlotModel.PlotModes.orbitOnline:
          return dutResolution;

        case PlotModel.PlotModes.overlay:
        case PlotModel.PlotModes.multi:
        case PlotModel.PlotModes.vector:
        case PlotModel.PlotModes.centerline:
        case PlotModel.PlotModes.xy:
        case PlotModel.PlotModes.ScalarVsScalar:
        case PlotModel.PlotModes.vectorOnline:
        case PlotModel.PlotModes.filteredOrbit:
          return plotResolution;

        default:
          return spectrumresolution;

      }
    } // end of resolution

    public static int ReductionFactor(Xtype type)
    {
      // Every type gives 8 except CPB23, which gives 9.
      switch (type)
      {
        case Xtype.CPB6: return 8;
        case Xtype.CPB23: return 9;
        case Xtype.CPB70: return 8;
        default: return 8;

      }
    }

    // static value for access to the gather_Factor of scalar events.
    public static double ScalarEventsGatherFactor()
    {
      // Returns 2.5; nothing in this class changes that value.
      return scalar_event_factor;
    }

  } // class PlotDisplay
}
