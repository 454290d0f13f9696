/*
 * Searches tree nodes by string across the connected servers. It clears the handler's earlier
 * results and attaches the FindNodeHandler for SearchNodes. It then sends FindPlantNodes, with a
 * database array and the search string, to each Plant or Plot connection and to up to two extra
 * targets, and detaches afterwards. Result hands back the handler's list.
 */
using System;
using System.Collections.Generic;
using NorsaVex.Compass.AppModel;
using NorsaVex.Compass.CacheHandlers;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.WebServiceDef;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

namespace NorsaVex.Compass {

	public class TreeNodeFinder {
		private readonly FindNodeHandler findNodes = new FindNodeHandler();

		public void Search(string searchString) {
			var sel = new SelectedServerProvider();

			// Cacheobject anlegen und registrieren
			findNodes.GetResult().Clear();
			// The handler is attached before any command goes out and detached only after the last
			// one.
			DataModelSubsystem.ConnectionService.Attach(typeof(SearchNodes), findNodes);

			// Loop
			if (sel != null && sel.Cached != null) {
				foreach (var server in sel.Cached.ConnectionList) {
					if (server.Type == ConnectorType.Plant
						|| server.Type == ConnectorType.Plot) {
						// sending request to server
						var dbs = new SelectedDatabaseProvider(server.Name);
						// Each server is queried with its own selected database list.
						var commandStart = new FindPlantNodes(new List<object> { dbs.List.Databases.ToArray(), searchString });
						
						DataModelSubsystem.ConnectionService.SendCommand(server.Name, commandStart);
					}
				}
			}

            // These extra commands pass an empty database array, one to a fixed connection name
            // when a safety system is present and one to the configured online server when the
            // setup server is the offline connection.
            if (DataModelSubsystem.ConnectionService.IsSafetySystem)
                DataModelSubsystem.ConnectionService.SendCommand("7126 plus System Connection", new FindPlantNodes(new List<object>() { new string[0], searchString }));

            if (GlobalSettings.SetupServerName == "Offline Connection")
				DataModelSubsystem.ConnectionService.SendCommand(GlobalSettings.SetupOnlineServer, new FindPlantNodes(new List<object> {new string[0], searchString}));

			// detach
			DataModelSubsystem.ConnectionService.Detach(typeof(SearchNodes));
		}

		public List<ITreeElement> Result {
			// Returns the handler's list itself; the next Search clears it.
			get { return findNodes.GetResult(); }
		}
	}
}
