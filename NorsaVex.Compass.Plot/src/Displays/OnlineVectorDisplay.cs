using NorsaVex.Compass.DataModel;
using static NorsaVex.Compass.DataModel.Plot.PlotModel;
using log4net;

namespace NorsaVex.Compass.Plot.Displays {
  /// <summary>
  /// Online variant of the vector display that plots only peak values: every selected point is
  /// collapsed onto its YMax before curves are built.
  /// </summary>
  public class OnlineVectorDisplay : VectorDisplay {

    public OnlineVectorDisplay(ChartDriver driver, IScalarData source, IXaxis xAxis, SmoothType smooth) : base (driver, source, xAxis, smooth){
      }
      // We do not want to display every measurement data point in online profiles
    // instead we will replace the y values with maxYvalue
    protected override IScalarData GetSelection(double fromIndex, double toIndex, IScalarData data) {
      // Only ScalarDataWrapper selections are rewritten; any other selection type is returned
      // unchanged and still shows its last values.
      var sc = base.GetSelection(fromIndex, toIndex, data);
      if (sc is ScalarDataWrapper) {
        return ReplacePointwiseByMaxValues(sc as ScalarDataWrapper);
      }
      return sc;
    }

    private IScalarData ReplacePointwiseByMaxValues(ScalarDataWrapper data) {

      // Points are changed in place, so the wrapper's list now holds YLast and YMin equal to YMax
      // for every point in the selection.
      foreach (DefaultScalarPoint point in data.List) {
        point.YLast = point.YMax;
        point.YMin = point.YMax;
      }

      return data;
    }

  }
}
