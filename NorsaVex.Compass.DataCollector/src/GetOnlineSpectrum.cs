using log4net;
using NorsaVex.Compass.CommonDataModel;
using System;
using System.Collections.Generic;

using NorsaVex.Compass.DataCollector.DataCollector;
using NorsaVex.Compass.ServerCommunication;

namespace NorsaVex.Compass
{
    /// <summary>
    /// queries spectrum for online mode
    /// </summary>
    public class GetOnlineSpectrum : Request
    {
        private string channelName;
        private int slotNummer;
        private string ipLan;
        private string numLines;
        private int freqRange;
        private string detector;

        private int spectrumID;

        /// <summary>
        /// connector service that is responsible to connect to the plus web service
        /// </summary>
        private IAnalyzerLightServer analyzerLightServer;

        /// <summary>
        /// creates new instance
        /// </summary>
        /// <param name="channelName">name of channel for which the spectrum should be queried</param>
        /// <param name="slotNummer">5000j box</param>
        /// <param name="ipLan">ip lan</param>
        /// <param name="numLines">number of spectrum values</param>
        /// <param name="freqRange">frequency range</param>
        /// <param name="detector">detetor type</param>
        public GetOnlineSpectrum(string channelName, int slotNummer, string ipLan, 
            string numLines, int freqRange, string detector) : base("7126 plus System Connection")
        {
            this.channelName = channelName;
            this.slotNummer = slotNummer;
            this.ipLan = ipLan;

            this.numLines = numLines;
            this.freqRange = freqRange;
            this.detector = detector;
            this.spectrumID = spectrumID;

            // Each request creates its own analyzer light server here. DoRequest, StopDataCapture
            // and GetResults all act on that one instance.
            this.analyzerLightServer = ConnectorPlugin.Instance.AnalyzerLightService.CreateAnalyzerLightServer();
        }

        /// <summary>
        /// request from Request and request the spectrum data
        /// </summary>
        protected override void DoRequest()
        {
            // Starts the spectrum query. Nothing is returned here; the data are fetched later
            // through GetResults.
            this.analyzerLightServer.GetSpectrumData(this.channelName, this.slotNummer, this.ipLan, this.numLines, this.freqRange, this.detector);
        }

        /// <summary>
        /// Forwards the cancel to this request's server instance.
        /// </summary>
        public void StopDataCapture()
        {
            this.analyzerLightServer.CancelAllSpectrMeas();
        }

        /// <summary>
        /// Asks the server for results by this request's channel name and slot number.
        /// </summary>
        public void GetResults(out List<float[]> data, out bool status, out string errorString, out DateTime timeStamp)
        {
            this.analyzerLightServer.GetResults(out data, out status, out errorString, out timeStamp, this.channelName, this.slotNummer);
        }
    }
}
