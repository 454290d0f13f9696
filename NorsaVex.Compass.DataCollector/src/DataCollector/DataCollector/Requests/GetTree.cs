using System.Collections;
using NorsaVex.Compass.WebServiceDef.LogViewService;

namespace NorsaVex.Compass.DataCollector.DataCollector.Requests
{
	/// <summary>
	/// Returns the static structure of the monitoring tree
	/// </summary>
	public class GetTree : NorsaVex.Compass.ServerCommunication.Request
	{
		/// <summary>
		/// Initializaltion
		/// </summary>
		/// <param name="Keys">Keys of the requested nodes</param>
		/// <param name="Level">Depth of the child nodes</param>
		/// <param name="since">Answer only states newer than this time</param>
		/// <param name="server">Server hosting the monitoring plant</param>
        public GetTree(string[] Keys, int Level, double since, 
           string server) : base(server)
		{
			this.Keys = Keys;
			this.Level = Level;
			this.since = since;

			request = new LogViewServer();
            request.Url = ConnectorPlugin.Instance.GetServiceURL(request.Url, server);
		}

		/// <summary>
		/// Request the structure of the monitoring tree
		/// </summary>
        protected override void DoRequest()
		{
			retVal = request.GetTree(Keys, Level, since);
		}
		/// <summary>
		/// Get the monitoring tree structure
		/// </summary>
		public PlantTreeNode[] GetResults()
		{
			// Call only after DoRequest. A null retVal makes the foreach below throw.
			ArrayList list = new ArrayList();

			foreach (PlantTreeNode node in retVal)
			{
				// Instrument nodes are dropped. All other nodes keep their server order.
				if (node.kind != NodeType.instrument) // ignor instruments
					list.Add(node);
			}

			// retVal is replaced by the filtered array. Calling again filters it a second time and
			// returns the same nodes.
			retVal = (PlantTreeNode[])list.ToArray(typeof(PlantTreeNode)); //convert back
			return retVal;
		}

		#region Private Attributes
	    public readonly string[] Keys;
	    public readonly int Level;
		private double since;
		private PlantTreeNode[] retVal;
		private LogViewServer request;
		#endregion
	}
}
