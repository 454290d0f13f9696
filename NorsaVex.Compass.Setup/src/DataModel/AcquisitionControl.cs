/*
 * Starts, stops and reports data acquisition for the database named by a node key. State reads the
 * cached tree element through the shared SetupModel node service. Start and Stop each build a
 * fresh AcquisitionRequest, bound to the model's request service, and send it with true to start
 * and false to stop. Stop reads State first, so the node must be cached for it to decide.
 */
using System;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataCollector.DataCollector.Requests;
using NorsaVex.Compass.Setup.CompassSimulator;
using log4net;
using System.Windows.Forms;

namespace NorsaVex.Compass.Setup.DataModel
{
    public class AcquisitionControl
    {
        public enum AcquisitionState 
        {
            Unknown,
            Stopped,
            Running

        }

        private static readonly ILog log = LogManager.GetLogger(typeof(AcquisitionControl)); 
        private NodeKey key;
        private String server;
        /// <summary>
        /// Replaced on every Start or Stop call, so only the last request sent is kept.
        /// </summary>
        private AcquisitionRequest request;
        
        public AcquisitionControl(NodeKey key)
        {
            this.key = key;
            server = key.Server;
        }

        public AcquisitionState State
        {
            get
            {
                ICommonTreeElement element =  SetupModel.Instance.NodeService.GetFromObject(SetupModel.Instance.NodeService.GetCashedTreeElement(key));
                if (element != null)
                {
                    // Init counts as stopped, and any other element state is reported as running.
                    return (element.ElementState == NodeState.Stopped || element.ElementState == NodeState.Init) ? AcquisitionState.Stopped : AcquisitionState.Running;
                }
                else
                {
                    MessageBox.Show("Unable to achieve information about the database");
                    return AcquisitionState.Unknown;
                }
            }
        }

        public void Start(DateTime StopTime)
        {
            request = new AcquisitionRequest(server, key.Database, true);
            request.RequestService = SetupModel.Instance.RequestService;
            request.BeginSync();
        }

        public bool Stop()
        {
            // Unknown also passes this check, so a stop is sent even when the element could not be
            // found.
            if (State != AcquisitionState.Stopped)
            {
                request = new AcquisitionRequest(server, key.Database, false);
                request.RequestService = SetupModel.Instance.RequestService;

                request.BeginSync();
                // A result of zero from the request counts as success.
                return (request.GetResults() == 0);
            }
            else
            {
                log.Warn("Trying to stop data acquisition even when already stopped");
                return false;
            }
        }
    }
}
