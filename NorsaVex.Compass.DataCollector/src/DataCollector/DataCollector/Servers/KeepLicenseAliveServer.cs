using System;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataCollector.DataCollector.Requests;
using NorsaVex.Compass.WebServiceDef.UserService;
using log4net;
using NorsaVex.Compass.ServerCommunication;

namespace NorsaVex.Compass.DataCollector.DataCollector.Servers
{
	/// <summary>
	/// Class taking care of KeepAlive
	/// </summary>
	public class KeepLicenseAliveServer : Poller
	{
		readonly ILog log = LogManager.GetLogger(typeof(KeepLicenseAliveServer));
		/// <summary>
		/// Advances on every finished request, failed or valid, so each keep-alive carries a new
		/// sequence number.
		/// </summary>
		private int nKeepAliveSequenceCounter = 0;
		public KeepLicenseAliveServer(int firstDelay, int periodicDelay, string server)
			: base(firstDelay, periodicDelay, server)
		{

		}

		public override Type ResultType()
		{
			return typeof(UMDMessages);
		}

		protected override Request CreateRequest()
		{
			// The first argument is passed as an empty string on every call.
			return new KeepAlive("", nKeepAliveSequenceCounter, Server);
		}

		/// <summary>
		/// Handles the result of the request.
		/// </summary>
		/// <param name="request">Must be the type of the <see cref="KeepAlive"/> request.</param>
		protected override void HandleResult(Request request)
		{
			KeepAlive keepAliveRequest = (KeepAlive)request;
			// Incremented before the validity check so a failed keep-alive still moves the
			// sequence on.
			nKeepAliveSequenceCounter++;
			if (keepAliveRequest.FinishedResult != Request.FinishedResults.Valid)
			{
				return;
			}
			UMDMessages messages;
			// The messages are fetched but not passed to listeners; this server raises no update.
			keepAliveRequest.GetResults(out messages);
		}
	}
}
