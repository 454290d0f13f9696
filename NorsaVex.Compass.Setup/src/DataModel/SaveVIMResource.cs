/*
 * Saves one VIM resource to the local setup service as a chain of up to three calls: resource
 * info, generic parameters, then channel list. Each later call runs only while the latest feedback
 * has error code 0, and GetResults returns whichever feedback came last.
 */
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.Setup;
using NorsaVex.Compass.Setup.CompassSimulator;
using NorsaVex.Compass.ServerCommunication;

namespace NorsaVex.Compass.Setup.DataModel
{
	/// <summary>
	/// Summary description for SaveVIMResource.
	/// </summary>
	public class SaveVIMResource : Request
	{
		private string key;
		private ServerHeader header;
		private VIMResource vim;
		private ServerFeedBack error;
		private SetupServer request;

		#region properties
		#endregion

		public SaveVIMResource(string server, string nodeKey, VIMResource vim)
			: base(server)
		{
			key = nodeKey;
			
			this.vim = vim;

			header = new WServerHeader(nodeKey).W;

			request = new SetupServer { SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12};
			request.Url = LocalSettings.GetSetupServiceUrl(request.Url);
		}
		/// <summary>
		/// Same as the other constructor, but it takes a ready header instead of building one from
		/// the node key.
		/// </summary>
		public SaveVIMResource(string server, ServerHeader header,  string nodeKey, VIMResource vim)
			: base(server)
		{
			this.header = header;
			key = nodeKey;

			this.vim = vim;

			request = new SetupServer { SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12};
			request.Url = LocalSettings.GetSetupServiceUrl(request.Url);
		}

		#region Request Members

		protected override void DoRequest()
		{
			ServerFeedBack[] feedBack = request.SaveVIMInfo(header, key, vim);
			// If this save returns null or no feedback, error stays null, both later saves are
			// skipped and GetResults returns null.
			if (feedBack != null && feedBack.Length != 0)
				error = feedBack[0];


			// call to SaveVIMInfo returns with success, also save generic parameters
			if (error != null && error.ErrorCode == 0 && vim.GenericParameters != null)
			{
				feedBack = request.SaveGenericParameters(header, vim.GenericParameters);
				if (feedBack != null && feedBack.Length != 0)
					error = feedBack[0];
			}

			// call to SaveVIMInfo returns with success, also save channel list
			if (error != null && error.ErrorCode == 0 && vim.ChannelList != null)
			{
				// If the info save succeeds (code 0) but the parameter save returns a nonzero
				// code, this call is skipped and that code is reported; with no parameters, the
				// info feedback alone decides.
				feedBack = request.SaveChannelList(header, key, vim.ChannelList);
				if (feedBack != null && feedBack.Length != 0)
					error = feedBack[0];
			}
		}

		public ServerFeedBack GetResults()
		{
			return error;
		}

		#endregion
	}

}
