/*
 * Commits one channel node through the inherited database commit logic. It then refreshes the
 * stored original of that channel, reports progress and broadcasts a setup-changed notification.
 */
using System;

using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.Setup.CompassSimulator;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace NorsaVex.Compass.Setup.DataModel
{
    internal class ChannelComitWrapper : DatabaseCommitWrapper
    {
        public ChannelComitWrapper(NodeKey key) :base(key) {}

        internal bool CommitChannel(NodeKey channelKey)
        {
            SetupServer svc = new SetupServer {SoapVersion = SoapProtocolVersion.Soap12};
            svc.Url = GlobalSettings.GetSetupServiceUrl(channelKey.Server, svc.Url);

            // The inherited commit code uses these serializers for channel and measurement setups.
            channelSerializer = new XmlSerializer(typeof(BaseChannelSetup));
            measSerializer = new XmlSerializer(typeof(MeasurementSetup));

            string origGuid = string.Empty;

            CommitKey key = new CommitKey(channelKey);
            
            messageText = DateTime.Now.ToString("HH:mm:ss.ff") + ": " + key.Name + ": Updating Channel... ";
            bool committed = CommitNode(key, NodeType.Channel, out origGuid);
            // The stored original is refreshed only after a successful commit.
            if (committed)
            {
                ChannelProvider prov = new ChannelProvider(key.Key);
                prov.UpdateOrgFileStorage();
            }

            // Progress, end handling and the notification run whether or not the commit succeeded.
            progress.StepProgressBar(messageText + origGuid);
            DoEndStuff("Channelupdate finished !");
            CompassSetupService.SetupHasChangedEventArgs setupChangedArgs = new CompassSetupService.SetupHasChangedEventArgs(_setupHasChangedList);
            SetupModel.Instance.CompassSetupServiceInstance.NotifySetupHasChanged(setupChangedArgs);
            return committed;
        }
    }
}
