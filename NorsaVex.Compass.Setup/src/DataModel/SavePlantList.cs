/*
 * Saves an array of plant tree nodes under one key to the local setup service. The two
 * constructors differ only in whether the header is built from the node key or passed in.
 * DoRequest, run through the Request base, keeps the whole feedback array from SavePlantTree, and
 * GetResults returns it.
 */
using NorsaVex.Compass.ServerCommunication;
using System.Web.Services.Protocols;
using NorsaVex.Compass.Setup.CompassSimulator;


namespace NorsaVex.Compass.Setup.DataModel
{
    /// <summary>
    /// Summary description for SavePlantList.
    /// </summary>
    public class SavePlantList : Request
    {
        string key;
        ServerSetupNode[] plant;
        ServerHeader header;
        ServerFeedBack[] error;

        CompassSimulator.SetupServer request;

        public SavePlantList(string server, string nodeKey, ServerSetupNode[] plant)
            : base(server)
        {
            header = new WServerHeader(nodeKey).W;
            key = nodeKey;
            // The array is held by reference, so changes made before DoRequest are saved.
            this.plant = plant;

            request = new SetupServer();
            request.SoapVersion = SoapProtocolVersion.Soap12;
            request.Url = LocalSettings.GetSetupServiceUrl(request.Url);
        }

        public SavePlantList(string server, ServerHeader header, string nodeKey, ServerSetupNode[] plant)
            : base(server)
        {
            this.header = header;
            key = nodeKey;
            this.plant = plant;

            request = new SetupServer();
            request.SoapVersion = SoapProtocolVersion.Soap12;
            request.Url = LocalSettings.GetSetupServiceUrl(request.Url);
        }


        protected override void DoRequest()
        {
            // The whole feedback array is kept, not only its first entry.
            error = request.SavePlantTree(header, key, plant);
        }

        /// <summary>
        /// Null until DoRequest has run.
        /// </summary>
        public ServerFeedBack[] GetResults()
        {
            return error;
        }
    }
}
