/*
 * Lazily created single instance that holds the log view and tree view models. Start creates the
 * tree view and connects the log view to events and the preference handler. Stop closes the tree
 * view again. The static members answer connection questions by querying
 * DataModelSubsystem.ConnectionService.
 */
using System;
using System.Linq;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using NorsaVex.CompassCore.DataCollectorFacade.Interfaces;
using log4net;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.GridDataConverters;

namespace NorsaVex.Compass.DataModel
{
    public class CompassData
    {
        #region Singleton

        private static CompassData theOneAndOnly;

        public static CompassData GetCompassData()
        {
            // Created on the first call and then reused, since the private constructor is called
            // only here.
            if (theOneAndOnly == null)
            {
                theOneAndOnly = new CompassData();
            }

            return theOneAndOnly;
        }

        private CompassData()
        {
        }
        #endregion

        private LogView logViewModel = new LogView();

        public void Start()
        {

            // Tree returns null until Start has run.
            treeViewModel = new TreeView();

            // theOneAndOnly is this same instance, because only GetCompassData constructs one.
            theOneAndOnly.Log.ConnectToEvents();
            theOneAndOnly.Log.ConnectToPreferenceHandler();
        }

        private TreeView treeViewModel;



        /// <summary>
        /// Check if the node in the tree displays data from a safety system.
        /// </summary>
        /// <param name="key"></param>
        /// <returns>True if the node is from the currently running safety system.</returns>
        public static bool SafetySystem(NorsaVex.Compass.CommonDataModel.NodeKey key)
        {
            var cConnectionService = DataModelSubsystem.ConnectionService;
            // True only if the key's connection is set up and the service reports a safety system.
            return cConnectionService.IsSetup(key) && cConnectionService.IsSafetySystem;
        }

        public static bool LiveServerConnection
        {
            // Unlike SafetySystem, this checks only the service flag and uses no node key.
            get { return DataModelSubsystem.ConnectionService.IsSafetySystem; }
        }

        public static bool ConnectedToServer
        {
            get
            {
                // True if at least one connection is of type ServerConnection. With no connections
                // the result is false.
                return DataModelSubsystem.ConnectionService.GetConnections().Any(serverConnection =>
                    serverConnection.Type == ConnectorType.ServerConnection);
            }
        }

        public void Stop()
        {
            // Calling Stop before Start does nothing.
            if (treeViewModel != null)
                treeViewModel.Closing();
        }

        public LogView Log
        {
            get { return logViewModel; }
        }

        public TreeView Tree
        {
            get { return treeViewModel; }
        }


        public void Refresh()
        {
            // Refreshes only the log view, not the tree.
            logViewModel.Refresh();
        }




    }
}
