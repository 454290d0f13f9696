/*
 * Checks whether a channel element has the tree elements needed to draw an orbit for the first and
 * second orders. The constructor sends a channel setup query to the element's server. Only when
 * the reply is SetupChannelDetails does it look up the connected tacho and the amplitude and phase
 * elements of both orders. Otherwise all five stay null and every check returns false.
 */
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataCollector.DataCollector.SetupHelpers;
using NorsaVex.Compass.DataCollector.DataCollector.SpecialQuerry;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.GridDataConverters;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

namespace NorsaVex.Compass.PlotInternals
{
    public class OrbitElementValidator
    {
        #region Fields

        private ITreeElement tacho;
        private ITreeElement xAmp1;
        private ITreeElement xPhase1;
        private ITreeElement xAmp2;
        private ITreeElement xPhase2;
        private readonly ITreeElement element;
        #endregion

        #region Constructors

        public OrbitElementValidator(ITreeElement channelElement)
        {
            element = channelElement;
            Init();
        }

        #endregion

        #region private Methods

        private void Init()
        {
            NodeKeyContainerQuery query = new NodeKeyContainerQuery(element.PlotKey, ConnectionQueryType.FREE_QUERY, ServerQueryAction.GET_CHANNEL_SETUP_ORDERS);
            // The query runs inside the constructor, so creating a validator involves a server
            // round trip.
            TryGetContainer<SetupBaseDetails> container = DataModelSubsystem.ConnectionService.SendQuery<TryGetContainer<SetupBaseDetails>>(element.PlotKey.Server, query);
            if (container.ReturnPart is SetupChannelDetails)
            {
                tacho = OnlineMeasurementSetup.GetConnectedTacho(element.PlotKey);
                xAmp1 = OnlineMeasurementSetup.GetFirstOrderAmplitude(element.PlotKey);
                xPhase1 = OnlineMeasurementSetup.GetFirstOrderPhase(element.PlotKey);
                xAmp2 = OnlineMeasurementSetup.GetSecondOrderAmplitude(element.PlotKey);
                xPhase2 = OnlineMeasurementSetup.GetSecondOrderPhase(element.PlotKey);
            }
        }

        #endregion

        #region public Methods

        public bool BothOrderValid()
        {
            // The second-order check does not include the tacho, so this combination is what makes
            // the tacho a requirement for both orders.
            return FirstOrderValid() && SecundOrderValid();
        }

        public bool FirstOrderValid()
        {
            return tacho != null && xAmp1 != null && xPhase1 != null;
        }

        private bool SecundOrderValid()
        {
            return xAmp2 != null && xPhase2 != null;
        }
        #endregion

    }

}
