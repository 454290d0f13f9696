/*
 * Loads a machine state setup and its generic parameters for one node key, from the server's
 * service URL when fromserver is true and from the local one otherwise.
 */
using System.Collections.Generic;
using NorsaVex.Compass.ServerCommunication;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.Setup.CompassSimulator;
using System.Runtime.CompilerServices;

namespace NorsaVex.Compass.Setup
{
    public class RequestMachineState : Request
    {
        private SetupServer request;
        private string key;
        private CompassSimulator.ServerHeader header;
        private MachineStateSetup result;
        private GenParameter[] gResult;
        private ServerFeedBack error;

        public RequestMachineState(string server, string nodeKey, bool fromserver)
            : base(server)
        {
            key = nodeKey;
            header = new WServerHeader(nodeKey).W;
            request = new CompassSimulator.SetupServer();
            request.SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12;
            if (fromserver)
            {
                request.Url = GlobalSettings.GetSetupServiceUrl(server, request.Url);
            }
            else
            {
                request.Url = LocalSettings.GetSetupServiceUrl(request.Url);
            }
        }


        protected override void DoRequest()
        {
            ServerFeedBack[] resp = request.LoadMachineState(header, key, out result);
            if (resp != null && resp.Length != 0)
                error = resp[0];
            // When both calls return entries, the second call's feedback replaces the first's.
            resp = request.LoadGenericParameters(header, key, out this.gResult);
            if (result != null)
                result.GenericParameters = gResult;
            if (resp != null && resp.Length != 0)
                error = resp[0];
        }

        public ServerFeedBack GetResults(out MachineStateSetup data)
        {
            data = result;
            // When nothing was loaded, an empty setup with the machine id parsed from the key is
            // returned instead, so data is never null.
            if (data == null)
            {
                data = new MachineStateSetup();
                data.MachineId = new NodeKey(key).NodeId;
            }
            // GenericParameters is always set, to a copy of the loaded array or to an empty one.
            data.GenericParameters = (gResult != null) ? new List<CompassSimulator.GenParameter>(gResult).ToArray() : new List<CompassSimulator.GenParameter>().ToArray();
            return error;
        }
        /// <summary>
        /// Shows which of the two URLs the constructor picked.
        /// </summary>
        public string ActualUrl
        {
            get
            {
                return this.request.Url;
            }
        }

    }

}
