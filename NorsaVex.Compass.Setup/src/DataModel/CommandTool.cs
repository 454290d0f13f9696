/*
 * Commits setup edits to the backend server, either a whole plant database or a single channel.
 * Both methods first check the connection service's IsSafetySystem flag; when it is set they only
 * log an error and show the BlackBox view. Otherwise a commit wrapper built for the plant key
 * reports a CommitState, and only DatabaseReady leads to an actual commit, while every other
 * listed state logs an error and opens the BlackBox view. After a successful channel commit, the
 * channel's cached data is also written to the original storage through a ChannelProvider.
 */
using System;
using System.Web.Services.Protocols;
using System.Runtime.Caching;

using log4net;
using log4net.Config;
using NorsaVex.Compass.ServerCommunication;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.Setup.CompassSimulator;

namespace NorsaVex.Compass.Setup.DataModel
{
	public class CommandTool
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(CommandTool));
		/// <summary>
		/// Returns true only when the wrapper reports DatabaseReady and CommitAll succeeds; every
		/// error path leaves result false.
		/// </summary>
		public bool Commit(NodeKey key)
		{
			bool result = false;

			if (!SetupModel.Instance.ConnectionService.IsSafetySystem)
			{
				// The editor hands the plant element's key (server/database/id); the commit runs on the plant (server/database).
				NodeKey plantKey = key.IsPlantNode ? key : new NodeKey(key.ApplicationId, key.Server + NodeKey.Separator + key.Database);
				DatabaseCommitWrapper wrapper = new DatabaseCommitWrapper(plantKey);
				// A state with no case label here is passed over without logging, and Commit then
				// returns false.
				switch (wrapper.State)
				{
					case CommitState.DatabaseReady:
						result = wrapper.CommitAll();
						break;
					case CommitState.AlreadyExist:
						log.Error("Commit failed: Database already exist: Has to be removed before Committing");
                        GlobalSettings.BlackBox.ShowView();
						break;
					case CommitState.NoLicense:
						log.Error("Commit failed: CVM License is insufficient or exceeded. Please check your CVM license.");
                        GlobalSettings.BlackBox.ShowView();
						break;
					case CommitState.Unavailable:
					case CommitState.ServerConnected:
						log.Error("Commit failed: Database Unavailable");
                        GlobalSettings.BlackBox.ShowView();
						break;
				}
			}
			else
			{
				log.Error("Commit failed: No Connection to Server");
                GlobalSettings.BlackBox.ShowView();
			}
			return result;
		}

		public void CommitChannel(NodeKey channelKey)
		{

			if (!SetupModel.Instance.ConnectionService.IsSafetySystem)
			{
				NodeKey commitKey = channelKey;
				// For a measurement node the commit key is cut to the part of the key string that
				// ends two characters before its last '/', so both the commit and the
				// ChannelProvider below work on that shorter key.
				if (channelKey.IsMeasurementNode)
					commitKey = new NodeKey(channelKey.ApplicationId, channelKey.ToString().Substring(0, channelKey.ToString().LastIndexOf("/") - 2));
				// The wrapper is built for the top node of the original key, while the commit
				// itself names commitKey.
				NodeKey plantKey =  SetupModel.Instance.GetTopNode(channelKey);
				ChannelProvider channelProvider = new ChannelProvider(commitKey);

                ChannelComitWrapper wrapper = new ChannelComitWrapper(plantKey);

				switch (wrapper.State)
				{
					case CommitState.DatabaseReady:
						// Original storage is written only when CommitChannel succeeds; unlike
						// Commit, AlreadyExist is reported here as an unavailable database.
						if (wrapper.CommitChannel(commitKey))
							channelProvider.UpdateOrgFileStorage();
						break;
					case CommitState.NoLicense:
						log.Error("Commit failed: CVM License insufficient or exceeded. Please check your CVM license.");
                        GlobalSettings.BlackBox.ShowView();
						break;
					case CommitState.Unavailable:
					case CommitState.ServerConnected:
					case CommitState.AlreadyExist:
						log.Error("Commit failed: Database Unavailable");
                        GlobalSettings.BlackBox.ShowView();
						break;
				}

			}
			else
			{
				log.Error("Commit failed: No Connection to Server");
                GlobalSettings.BlackBox.ShowView();
			}
		}
	}
}
