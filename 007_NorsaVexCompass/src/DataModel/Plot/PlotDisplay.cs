using log4net;

namespace NorsaVex.Compass.DataModel.Plot
{
  /// <summary>
  /// Static lookup of how many x-axis points or bars each axis type and plot mode is drawn with.
  /// </summary>
  public class PlotDisplay
  {
    // factor used to compress the x-axis for scalar over run and rpm displays
    static double scalar_event_factor = 2.5;

    static int plotResolution = 5600; // 5600	
    static int spectrumresolution = 800; // 800
    static int cpbResolution = 995; // 995   
    static int dutResolution = 1024; // 1024

    static int overlayresolution = 360; // number of bars along the x-axis for overlay plots

    /// <summary>
    /// CPB axes give 995, AbsTime and Revolutions 1024, Time, Rpm and Scalar 5600, TimeOverlay 360.
    /// Any other axis type, including one added later without a case here, falls to the spectrum
    /// count of 800.
    /// </summary>
    public static int Resolution(Xtype type)
    {

      switch (type)
      {
        case NorsaVex.Compass.DataModel.Xtype.CPB70:
        case NorsaVex.Compass.DataModel.Xtype.CPB23:
        case NorsaVex.Compass.DataModel.Xtype.CPB6:

          return cpbResolution;

        case NorsaVex.Compass.DataModel.Xtype.AbsTime:
        case NorsaVex.Compass.DataModel.Xtype.Revolutions:
          return dutResolution;

        case NorsaVex.Compass.DataModel.Xtype.Time:
        case NorsaVex.Compass.DataModel.Xtype.Rpm:
        case NorsaVex.Compass.DataModel.Xtype.Scalar:
          return plotResolution;

        case NorsaVex.Compass.DataModel.Xtype.TimeOverlay:
          return overlayresolution;

        default:
          return spectrumresolution;

      }
    } // end of resolution

    /// <summary>
    /// Modes not listed here, such as single plots other than the CPB ones, get the spectrum count
    /// of 800.
    /// </summary>
    public static int Resolution(PlotModel.PlotModes type)
    {

      switch (type)
      {
        case NorsaVex.Compass.DataModel.PlotModel.PlotModes.singleCPB70:
        case NorsaVex.Compass.DataModel.PlotModel.PlotModes.singleCPB23:
        case NorsaVex.Compass.DataModel.PlotModel.PlotModes.singleCPB6:
          return cpbResolution;

        case NorsaVex.Compass.DataModel.PlotModel.PlotModes.dual:
        case NorsaVex.Compass.DataModel.PlotModel.PlotModes.dualmulti:
        case NorsaVex.Compass.DataModel.PlotModel.PlotModes.pv:
        case NorsaVex.Compass.DataModel.PlotModel.PlotModes.orbitOnline:
          return dutResolution;

        case NorsaVex.Compass.DataModel.PlotModel.PlotModes.overlay:
        case NorsaVex.Compass.DataModel.PlotModel.PlotModes.multi:
        case NorsaVex.Compass.DataModel.PlotModel.PlotModes.vector:
        case NorsaVex.Compass.DataModel.PlotModel.PlotModes.centerline:
        case NorsaVex.Compass.DataModel.PlotModel.PlotModes.xy:
        case NorsaVex.Compass.DataModel.PlotModel.PlotModes.ScalarVsScalar:
        case NorsaVex.Compass.DataModel.PlotModel.PlotModes.vectorOnline:
        case NorsaVex.Compass.DataModel.PlotModel.PlotModes.filteredOrbit:
          return plotResolution;

        default:
          return spectrumresolution;

      }
    } // end of resolution

    /// <summary>
    /// Only CPB23 differs, returning 9. The CPB6 and CPB70 cases return the same 8 as the default.
    /// </summary>
    public static int ReductionFactor(Xtype type)
    {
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
      return scalar_event_factor;
    }

  } // class PlotDisplay
}
