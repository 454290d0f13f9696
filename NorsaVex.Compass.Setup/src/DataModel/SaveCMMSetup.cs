/*
 * Saves one CMM setup, followed by its generic parameters, to the local setup service. One
 * constructor builds the header from the node key and the other takes a given header; both store
 * the key and CMM for DoRequest, which the Request base runs. GetResults returns the first
 * feedback entry of the last save call that returned any.
 */
using System.Web.Services.Protocols;

using NorsaVex.Compass.ServerCommunication;
using NorsaVex.Compass.Setup.CompassSimulator;

namespace NorsaVex.Compass.Setup.DataModel
{
	/// <summary>
	/// Summary description for SaveCMMSetup.
	/// </summary>
	public class SaveCMMSetup : Request
	{
        string key;
        ServerHeader header;

        CMMSetup cmm;
        /// <summary>
        /// Null until a save call has returned a non-empty feedback array.
        /// </summary>
        ServerFeedBack error;


        CompassSimulator.SetupServer request;


        public SaveCMMSetup(string server, string nodeKey, CMMSetup CMM) : base(server) 
		{
            key = nodeKey;
            // The CMM is held by reference, so it is read at request time rather than at
            // construction.
            cmm = CMM;
            header = (new WServerHeader(nodeKey)).W;

            request = new SetupServer();
            request.SoapVersion = SoapProtocolVersion.Soap12;
            request.Url = LocalSettings.GetSetupServiceUrl(request.Url);
        }

        public SaveCMMSetup(string server, ServerHeader header, string nodeKey, CMMSetup CMM) : base(server)
        {
            this.header = header;
            key = nodeKey;
            cmm = CMM;

            request = new SetupServer();
            request.SoapVersion = SoapProtocolVersion.Soap12;
            request.Url = LocalSettings.GetSetupServiceUrl(request.Url);
        }

        protected override void DoRequest()
        {
            // The key is passed as given, without conversion.
            ServerFeedBack[] retVal = request.SaveCMMInfo(header, key, cmm);
            if (retVal != null && retVal.Length != 0) error = retVal[0];

            // Generic parameters are saved only after a successful CMM save. They are skipped
            // when SaveCMMInfo returned no feedback.
            if (error != null && error.ErrorCode == 0 && cmm.GenericParameters != null)
            {
                retVal = request.SaveGenericParameters(header, cmm.GenericParameters);
                if (retVal != null && retVal.Length != 0) error = retVal[0];
            }
        }

        /// <summary>
        /// After a successful generic save this is that save's feedback, not the CMM's.
        /// </summary>
        public ServerFeedBack GetResults()
        {
            return error;
        }
	}
}
