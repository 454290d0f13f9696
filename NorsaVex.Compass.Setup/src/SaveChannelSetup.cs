/*
 * Saves a channel setup through the setup service at the URL from LocalSettings. Both constructors
 * store the header, key and channel and set up the proxy; the first builds the header from the
 * node key, the second takes one from the caller. DoRequest sends the channel and keeps the first
 * feedback entry for GetResults.
 */
using System.Windows.Forms;
using NorsaVex.Compass.ServerCommunication;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.Setup.CompassSimulator;

namespace NorsaVex.Compass.Setup
{
    public class SaveChannelSetup : Request
    {
        private SetupServer request;

        private string key;
        private CompassSimulator.ServerHeader header;
        private ChannelSetupDataEx channel;
        private ServerFeedBack error;

        public SaveChannelSetup(string server, string nodeKey, ChannelSetupDataEx ch)
            : base(server)
        {
            header = new WServerHeader(nodeKey).W;
            key = nodeKey;
            this.channel = ch;
            request = new CompassSimulator.SetupServer();
            request.SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12;
            request.Url = LocalSettings.GetSetupServiceUrl(request.Url);

            //  Distribute extensionfields to primary measurements
            if (ch.PrimaryMeasurements != null)
                foreach (PrimaryMeasurementSetup mSetup in this.channel.PrimaryMeasurements)
                {
                    // Every primary measurement is overwritten, 1 for an RPMEx and 0 for any other
                    // type, replacing whatever the caller set.
                    mSetup.MeasExtension = (mSetup is RPMEx) ? 1 : 0;
                }
        }

        public SaveChannelSetup(string server, ServerHeader header, string nodeKey, ChannelSetupDataEx ch)
            : base(server)
        {
            this.header = header;
            key = nodeKey;
            this.channel = ch;
            request = new CompassSimulator.SetupServer();
            request.SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12;
            request.Url = LocalSettings.GetSetupServiceUrl(request.Url);

            //  Distribute extensionfields to primary measurements
            if (channel.PrimaryMeasurements != null)
                foreach (PrimaryMeasurementSetup mSetup in this.channel.PrimaryMeasurements)
                {
                    // Same marking as in the other constructor.
                    mSetup.MeasExtension = (mSetup is RPMEx) ? 1 : 0;
                }
        }

        protected override void DoRequest()
        {
            // Sends the channel as marked by the constructor; error stays null when the service
            // returns no entries.
            ServerFeedBack[] res = request.SaveChannel(header, key, channel);
            if (res != null && res.Length != 0)
                error = res[0];
        }

        public ServerFeedBack GetResults()
        {

            return error;
        }
    }
}
