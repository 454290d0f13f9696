/*
 * Runs a spectrum measurement on an analyzer server object as a Request. The constructor stores
 * the channel, slot, address, line count, frequency range and detector, and gets its own server
 * object from the AnalyzerLightService. DoRequest, the protected hook of Request, starts the
 * spectrum retrieval with those parameters. GetResults then reads back data for the same channel
 * and slot, and StopDataCapture cancels measurement on that server object.
 */
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.ServerCommunication;
using System;
using System.Collections.Generic;


namespace NorsaVex.Compass
{
	/// <summary>
	/// handles a online spectrum request
	/// </summary>
	public class GetOnlineSpectrum : Request
    {

        #region Request

        private string channelName;
        private int slotNummer;
        private string ipLan;
        private string numLines;
        private int freqRange;
        private string detector;
        private IAnalyzerLightServer analyzerLightServer;

        public GetOnlineSpectrum(string channelName, int slotNummer, string ipLan, string numLines, int freqRange, string detector,
            int spectrumID, string server)
            : base(server)
        {
            this.channelName = channelName;
            this.slotNummer = slotNummer;
            this.ipLan = ipLan;
            this.numLines = numLines;
            this.freqRange = freqRange;
            this.detector = detector;

            // Each request creates its own server object here, so StopDataCapture and GetResults
            // act on the instance this request started.
            this.analyzerLightServer = DataModelSubsystem.AnalyzerLightService.CreateAnalyzerLightServer();
        }



        protected override void DoRequest()
        {
            analyzerLightServer.GetSpectrumData(channelName, slotNummer, ipLan, numLines, freqRange, detector);
        }

        public void StopDataCapture()
        {
            // Cancels every spectrum measurement on this server object, not only the one for this
            // request's channel and slot.
            analyzerLightServer.CancelAllSpectrMeas();
        }

        public void GetResults(out List<float[]> dat, out bool sta, out string errstring, out DateTime timest)
        {
            analyzerLightServer.GetResults(out dat, out sta, out errstring, out timest, channelName, slotNummer);
        }

        #endregion

    }
}
