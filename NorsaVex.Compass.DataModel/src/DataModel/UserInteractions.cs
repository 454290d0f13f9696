/*
 * Wraps two user actions as Request subclasses whose DoRequest does no work beyond logging, so the
 * effect happens in GetResults. ActiveStateRequest refreshes setup, the local-mode traffic and
 * measurement servers and the frame for one node, reaching the servers through the tree held by
 * CompassData; SetupChangeRequest hands its element list and change type to
 * CompassSetup.SetupChanged.
 */
namespace NorsaVex.Compass.DataModel
{
    using GlobalEnum = NorsaVex.Compass.CommonDataModel.GlobalEnum;
    using NorsaVex.Compass.CommonDataModel;
    using NorsaVex.Compass.ServerCommunication;
    using NorsaVex.Compass.GridDataConverters;

    using log4net;
    using NorsaVex.Compass.LogViewServer;
    using NorsaVex.Compass.DataController.DataSetMeasurementTableAdapters;

    public class ActiveStateRequest : Request
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ActiveStateRequest));
        private NodeKey key;

        public ActiveStateRequest(NodeKey key)
        {
            this.key = key;
        }

        protected override void DoRequest()
        {
            log.Info("DoRequest " + key.ToString());
        }

        public void GetResults()
        {
            log.Info("GetResults " + key.ToString());
            // Same order as TreeView.HandleActiveState, but with no check for a closing plant.
            CompassSetup.Refresh(key);

            if (CompassData.GetCompassData().Tree.trafficLightServer is LiveTrafficServer)
                (CompassData.GetCompassData().Tree.trafficLightServer as LiveTrafficServer).Refresh(key);

            if (CompassData.GetCompassData().Tree.lastMeasurementServer is DirectMeasurementServer)
                (CompassData.GetCompassData().Tree.lastMeasurementServer as DirectMeasurementServer).Refresh(key);

            CompassSetup.UpdateFrame(key);
        }
    }

    public class SetupChangeRequest : Request
    {
        /// <summary>
        /// Logs under the ActiveStateRequest logger name.
        /// </summary>
        static readonly ILog log = LogManager.GetLogger(typeof(ActiveStateRequest));
        ICommonTreeElement[] List;
        GlobalEnum.SetupChangeType CType;

        public SetupChangeRequest(ICommonTreeElement[] list, GlobalEnum.SetupChangeType cType)
        {
            this.List = list;
            this.CType = cType;
        }

        /// <summary>
        /// Empty: the change is applied only when GetResults runs.
        /// </summary>
        protected override void DoRequest()
        {
        }

        public void GetResults()
        {
            CompassSetup.SetupChanged(List, CType);
        }
    }
}
