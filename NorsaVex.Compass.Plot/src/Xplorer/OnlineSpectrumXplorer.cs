using System;
using System.Drawing;
using System.Windows.Forms;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.GridDataConverters;

namespace NorsaVex.Compass.Plot.Xplorer
{
    /// <summary>
    /// The online spectrum of a channel: a spectrum window on the channel's online spectrum
    /// element. While live capture is on (licence permitting, as in the online orbit and vector
    /// windows) it requests the spectrum again every second; the spectrum provider asks the server
    /// with the analyzer-light settings (frequency range, lines, detector).
    /// </summary>
    public class OnlineSpectrumXplorer : SpectrumXplorer
    {
        private readonly ITreeElement channel;
        private readonly ITreeElement onlineElement;
        private readonly Timer captureTimer = new Timer { Interval = 1000 };

        public OnlineSpectrumXplorer(PlotModel settings, ITreeElement element, ITreeElement onlineElement)
            : base(settings, onlineElement)
        {
            this.channel = element;
            this.onlineElement = onlineElement;
            for (int i = 0; i < Settings.ShowMeasurements.Length; i++)
            {
                Settings.ShowMeasurements[i].ShowAlarmLimits = false;
            }
            captureTimer.Tick += CaptureTimer_Tick;
            plotToolBar.EnableCaptureLiveDataCommand(AnaLightLicense.Instance.IsOemLicense() || AnaLightLicense.Instance.IsFullLicense());
        }

        public override string PlotTitle
        {
            get { return TextRepository.Instance.GetText("SpectrumOnlineXplorer.CreateViewObject.Text"); }
        }

        protected override void PlotModelChanged(PlotModel.plotCommands cmd)
        {
            base.PlotModelChanged(cmd);
            switch (cmd)
            {
                case PlotModel.plotCommands.OnlineDataStart:
                    AnaLightLicense.Instance.ShowExpiryDate();
                    StartCapture();
                    break;
                case PlotModel.plotCommands.OnlineDataStop:
                    captureTimer.Stop();
                    break;
            }
        }

        private void StartCapture()
        {
            if (onlineElement == null || !OnlineMeasurementSetup.IsOnline(channel.PlotKey))
            {
                // A refused start returns the toolbar to stopped.
                Settings.AnalyzerLightPlotModel.CaptureLiveData = false;
                return;
            }
            RequestDataFromModel();
            captureTimer.Start();
        }

        private void CaptureTimer_Tick(object sender, EventArgs e)
        {
            RequestDataFromModel();
        }

        /// <summary>
        /// Stops capture and drops the online element from the view info and the detectors.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            captureTimer.Stop();
            captureTimer.Dispose();
            if (onlineElement != null)
            {
                ViewInfoHelper.RemoveElement(onlineElement.PlotKey);
                OnlineDetectors.Instance.RemoveElementFromDetector(onlineElement.PlotKey.ToString());
            }
            base.Dispose(disposing);
        }
    }
}
