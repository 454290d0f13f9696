/*
 * Two calls run in a fixed order: the machine state is saved first, and its generic parameters are
 * saved only if that first save reported no error. GetResults returns the last feedback entry
 * kept, or null if no call returned any.
 */
using NorsaVex.Compass.ServerCommunication;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.Setup.CompassSimulator;

namespace NorsaVex.Compass.Setup
{
    /// <summary>
    /// Saves a machine state, then saves its generic parameters, always through the local service
    /// URL.
    /// </summary>
    public class SaveMachineState : Request
    {
        private SetupServer request;

        private string key;
        private CompassSimulator.ServerHeader header;
        private MachineStateSetup ms;
        private ServerFeedBack error;

        /// <summary>
        /// The header is built from the node key here. The overload below takes a header the caller
        /// has already built instead.
        /// </summary>
        public SaveMachineState(string server, string nodeKey, MachineStateSetup ms)
            : base(server)
        {
            key = nodeKey;
            this.ms = ms;
            header = new WServerHeader(nodeKey).W;
            request = new CompassSimulator.SetupServer();
            request.SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12;
            request.Url = LocalSettings.GetSetupServiceUrl(request.Url);
        }

        public SaveMachineState(string server, CompassSimulator.ServerHeader header, string nodeKey, MachineStateSetup ms)
            : base(server)
        {
            key = nodeKey;
            this.ms = ms;
            this.header = header;
            request = new CompassSimulator.SetupServer();
            request.SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12;
            request.Url = LocalSettings.GetSetupServiceUrl(request.Url);
        }

        protected override void DoRequest()
        {
            ServerFeedBack[] res = request.SaveMachineState(header, key, ms);
            if (res != null && res.Length != 0)
                error = res[0];
            // Generic parameters are saved only when the first feedback has ErrorCode 0. A missing
            // or empty feedback array from the first call counts as success.
            if ((error == null || error.ErrorCode == 0) && ms.GenericParameters != null)
            {
                // Only the header identifies the node for this call, because no key is passed with
                // the parameters.
                res = request.SaveGenericParameters(header, ms.GenericParameters);
                // Feedback from this call replaces the first entry. Without it, the earlier entry
                // stays, which is either null or has ErrorCode 0.
                if (res != null && res.Length != 0)
                    error = res[0];
            }
        }

        /// <summary>
        /// Null means neither call returned a feedback entry.
        /// </summary>
        public ServerFeedBack GetResults()
        {
            return error;
        }

    }


}
