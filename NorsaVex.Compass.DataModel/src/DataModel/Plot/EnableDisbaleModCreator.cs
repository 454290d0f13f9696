/*
 * Builds an EnableDisableMoDCommand for a plot model's shown measurements and keeps it in step
 * with the model's add and delete events.
 */
using System.Collections.Generic;

namespace NorsaVex.Compass.DataModel.Plot
{
  public class EnableDisbaleModCreator
  {
    static List<PlotModel.PlotModes> modNotAvailable = new List<PlotModel.PlotModes> { 
      PlotModel.PlotModes.orbitOnline,
      PlotModel.PlotModes.singleOnlineAS,
      PlotModel.PlotModes.vectorOnline,
      PlotModel.PlotModes.singleAll,
      PlotModel.PlotModes.polar,
      PlotModel.PlotModes.centerline,
      PlotModel.PlotModes.xy,
      PlotModel.PlotModes.ScalarVsScalar,
      PlotModel.PlotModes.egt,
      PlotModel.PlotModes.pv
    };

    public static EnableDisableMoDCommand CreateEnableDisableModCommand(PlotModel Settings, MoDAvailibilityChanged changed)
    {
      // Modes listed above get no command, so callers must handle a null result.
      if (modNotAvailable.Contains(Settings.PlotMode))
        return null;
      List<ITreeElement> elements = new List<ITreeElement>();
      foreach (ShowMeasurement meas in Settings.ShowMeasurements)
      {
        elements.Add(meas.Measurement);
      }

      EnableDisableMoDCommand command = new EnableDisableMoDCommand(elements, changed);
      // The model's events keep references to the command's handlers after this method returns.
      Settings.ShowMeasurementAdded += command.AddMeasurement;
      Settings.ShowMeasurementDeleted += command.RemoveMeasurement;

      return command;
    }
  }
}
