using System;
using System.Collections.Generic;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;

namespace NorsaVex.Compass.Plot.Xplorer
{
    /// <summary>
    /// The profile windows (profile, blade tip, magnetic flux and temperature profile, told apart
    /// by the plot mode): a scalar window whose main plot, versus angle, shows the segmented data
    /// of its waveform measurements round the machine, placed by the sensor angles of their
    /// physicals; versus time it is the scalar trend.
    /// </summary>
    public class ProfileXplorer : ScalarXplorer
    {
        private readonly List<PlotPhysicals> plotPhysicalsList = new List<PlotPhysicals>();
        private SegmentedData segmentedData;

        public ProfileXplorer(PlotModel settings, ITreeElement element) : base(settings, element)
        {
            UpdatePlotPhysicalList();
        }

        public override string PlotTitle
        {
            get
            {
                switch (Settings.PlotMode)
                {
                    case PlotModel.PlotModes.BladeTipCurve:
                        return TextRepository.Instance.GetText("BladeTipXplorer.CreateViewObject.Text");
                    case PlotModel.PlotModes.MF:
                        return TextRepository.Instance.GetText("MagneticFluxXplorer.CreateViewObject.Text");
                    case PlotModel.PlotModes.TEMPERATURE:
                        return TextRepository.Instance.GetText("TempProfileXplorer.CreateViewObject.Text");
                    default:
                        return TextRepository.Instance.GetText("ProfileXplorer.CreateViewObject.Text");
                }
            }
        }

        protected override void PlotModelChanged(PlotModel.plotCommands cmd)
        {
            if (cmd == PlotModel.plotCommands.SelectorBindingChange)
            {
                UpdatePlotPhysicalList();
            }
            base.PlotModelChanged(cmd);
        }

        protected override void showData()
        {
            if (Settings.VsMode != PlotModel.VsModes.Angle)
            {
                base.showData();
                return;
            }
            try
            {
                segmentedData = new SegmentedData(Settings, plotArray, plotPhysicalsList);
                userDisplay = segmentedData.Show(ChartDriver);
            }
            catch (Exception ex)
            {
                log.Warn("Caught this while updating display: " + ex);
            }
        }

        /// <summary>
        /// One set of physicals per shown waveform measurement; the display waits for them.
        /// </summary>
        private void UpdatePlotPhysicalList()
        {
            plotPhysicalsList.Clear();
            foreach (ShowMeasurement showMeasurement in Settings.DisplayedMeasurements)
            {
                if (showMeasurement.Measurement.Type.Equals(NodeType.Waveform))
                {
                    var physicals = new PlotPhysicals(showMeasurement.Measurement);
                    physicals.RegisterForFinished(PlotPhysicals_Finished);
                    plotPhysicalsList.Add(physicals);
                }
            }
        }

        private void PlotPhysicals_Finished(object sender, EventArgs e)
        {
            ((PlotPhysicals)sender).Unregister(PlotPhysicals_Finished);
            showData();
        }
    }
}
