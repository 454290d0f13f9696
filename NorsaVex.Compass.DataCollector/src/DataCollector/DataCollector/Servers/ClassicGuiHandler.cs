/*
 * Fetches a vector drawing and its traffic positions for one node from a classic-view server in a
 * blocking call, and hands both to ServerUpdate subscribers. SyncUpdateMveData runs the request to
 * completion, stores the results in the drawing and trafficList fields, and raises the event. A
 * failed request only logs an error.
 */
using System;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.WebServiceDef.ClassicViewServer;
using log4net;
using NorsaVex.Compass.ServerCommunication;
using NorsaVex.Compass.DataCollector.DataCollector.Requests;

namespace NorsaVex.Compass.DataCollector.DataCollector.Servers
{
	/// <summary>
	/// Class taking care of RequestMveDrawing
	/// </summary>
	public class ClassicGuiHandler
	{
		/// <summary>
		/// Every valid SyncUpdateMveData call overwrites this. A failed call leaves the previous
		/// drawing and traffic list in place.
		/// </summary>
		private VectorDrawing drawing;
		private TrafficPosition[] trafficList;
		private readonly string server;

		private static readonly ILog Log = LogManager.GetLogger(typeof(PreferenceHandler));

		public ClassicGuiHandler( string server )
		{
			this.server = server;
		}

        public void SyncUpdateMveData(NodeKey nodeKey)
        {
            RequestClassicView request = new RequestClassicView(nodeKey.ToString(), server);
            request.RequestService = ConnectorPlugin.WebRequestService;
            request.BeginSync();
            if (request.FinishedResult == Request.FinishedResults.Valid)
            {
                drawing = request.GetResults( out trafficList );
                // Subscribers receive a two-element list: index 0 holds the drawing and index 1
                // the traffic array.
                var syncType = new System.Collections.Generic.List<object> { drawing, trafficList };                
                OnServerUpdate(typeof(VectorDrawing), nodeKey, syncType);
            }
            else
            {
                Log.Error("Error from ClassicView (Request mve drawings) ");
            }

        }


		/// <summary>
		/// Event delegate ServerUpdate
		/// </summary>
		public event GlobalDelegates.CacheObjectDelegate ServerUpdate;

		/// <summary>
		/// 'Raise' the ServerUpdate event 
		/// </summary>
		protected virtual void OnServerUpdate(Type type, object requests, object e)
		{
			if (null != ServerUpdate)
			{
				ServerUpdate(type, requests, e);
			}
		}
	}
}
