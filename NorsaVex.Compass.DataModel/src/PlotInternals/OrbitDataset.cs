/*
 * Collects the live first- and second-order amplitude and phase readings of an X and a Y channel
 * plus the tacho connected to X, and turns them into an orbit result through OrbitCalculator. The
 * constructor looks up the measurement elements, using a setup path that queries the server and
 * preloads physicals when both channels are resource channel elements, and a view path otherwise.
 * StartAquisition then registers one LastMeasurementProvider per element it found. Channel updates
 * are stored in dataList by harmonic slot, while tacho updates raise Changed once every element is
 * loaded. GetDutCollection reads dataList on demand, and Stop unregisters the providers.
 */
using System;
using System.Collections.Generic;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataCollector.DataCollector.SetupHelpers;
using NorsaVex.Compass.DataCollector.DataCollector.SpecialQuerry;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.GridDataConverters;
using NorsaVex.Compass.WebServiceDef.PlotServer;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using NodeDetailsEx2 = NorsaVex.Compass.WebServiceDef.LogViewService.NodeDetailsEx2;

namespace NorsaVex.Compass.PlotInternals
{
    public partial class OrbitDataset : IModel
    {
        #region Fields

        /// <summary>
        /// Tacho element connected to the X channel, or null when none is found. Without it no
        /// tachoProvider is created, and GetDutCollection then always returns an empty Dut.
        /// </summary>
        private ITreeElement tacho;
        /// <summary>
        /// The eight harmonic element fields may each be null. A null field gets no provider, so
        /// its dataList slot never fills and the matching order check fails.
        /// </summary>
        private ITreeElement xAmp1;
        private ITreeElement xPhase1;
        private ITreeElement xAmp2;
        private ITreeElement xPhase2;
        private ITreeElement yAmp1;
        private ITreeElement yPhase1;
        private ITreeElement yAmp2;
        private ITreeElement yPhase2;
        private ITreeElement onlineDut;

        /// <summary>
        /// Set only in InitDataSubscribtion, and the only provider wired to DataReady, so it alone
        /// drives the Changed event.
        /// </summary>
        private LastMeasurementProvider tachoProvider;

        /// <summary>
        /// xElement and yElement are compared by reference in GetDutCollection to detect the
        /// single-channel case.
        /// </summary>
        private readonly ITreeElement xElement;
        private readonly ITreeElement yElement;
        /// <summary>
        /// Taken from the X channel's key and used for LastMeasurementProvider.PushAll, so both
        /// channels are assumed to live on that server.
        /// </summary>
        private readonly string server;
        /// <summary>
        /// Exposes the element resolved for the X first-order amplitude, which is null if the
        /// lookup found none.
        /// </summary>
        public ITreeElement XAmp1
        {
            get { return xAmp1; }
        }
        public ITreeElement YAmp1
        {
            get { return yAmp1; }
        }

        /// <summary>
        /// Maps each registered provider, the tacho one included, to its element. The values feed
        /// IsLoaded, the keys feed Unsubscribe, and InternalDataReady ignores any sender that is
        /// not a key here.
        /// </summary>
        private readonly Dictionary<LastMeasurementProvider, ITreeElement> providers = new Dictionary<LastMeasurementProvider, ITreeElement>();
        /// <summary>
        /// Latest reading per harmonic slot. It is never cleared, so readings from an earlier start
        /// stay until a new value overwrites them.
        /// </summary>
        private readonly Dictionary<OrbitCalculator.HarmoType, IScalarPoint> dataList = new Dictionary<OrbitCalculator.HarmoType, IScalarPoint>();
        #endregion

        #region Constructors

        public OrbitDataset(ITreeElement channelX, ITreeElement channelY, ITreeElement onlineDut)
        {
            // channelX must not be null, since its PlotKey is read before any check.
            server = channelX.PlotKey.Server;
            xElement = channelX;
            yElement = channelY;
            // onlineDut is only stored here and handed back by GetDutElement; nothing else in the
            // class reads it.
            this.onlineDut = onlineDut;

            // Resource channel elements on both axes take the setup path. Any other pair takes the
            // view path.
            if (xElement is ResourceChannelTreeElement && yElement is ResourceChannelTreeElement)
            {
                InitSetupModeElement();
            }
            else
            {
                InitViewModeElement();
            }
        }

        public void StartAquisition()
        {
            // Until this runs the providers map is empty, so IsLoaded is true, but
            // GetDutCollection still returns an empty Dut because tachoProvider is null.
            InitDataSubscribtion();
        }

        public void Stop()
        {
            // Stop only unregisters. The providers map and dataList keep their contents, so
            // IsLoaded still reflects the old elements afterwards.
            Unsubscribe();
        }

        #endregion

        #region Event Handler

        public event EventHandler Changed;

        #endregion

        #region private Methods

        /// <summary>
        /// Removes Data acquisition subscription if it is set
        /// </summary>
        private void Unsubscribe()
        {
            if (tachoProvider != null)
            {
                tachoProvider.Unregister();
            }
            foreach (LastMeasurementProvider provider in providers.Keys)
            {
                provider.Unregister();
            }
        }

        /// <summary>
        /// Clears up and starts new last measurement subscription of desired orbit set
        /// </summary>
        private void InitDataSubscribtion()
        {
            // Providers from an earlier start are dropped here without being unregistered. Call
            // Stop first, or the old subscriptions keep running.
            providers.Clear();
            // Only the tacho provider raises Changed. The channel providers only fill dataList, so
            // the display refreshes on tacho updates.
            if (tacho != null)
            {
                tachoProvider = new LastMeasurementProvider(tacho);
                providers.Add(tachoProvider, tacho);
                tachoProvider.Register(DataReady);
            }
            LastMeasurementProvider provider;
            // Each non-null channel element gets a fresh provider routed to InternalDataReady,
            // which fills dataList without notifying listeners.
            if (xAmp1 != null)
            {
                provider = new LastMeasurementProvider(xAmp1);
                providers.Add(provider, xAmp1);
                provider.Register(InternalDataReady);
            }
            if (xAmp2 != null)
            {
                provider = new LastMeasurementProvider(xAmp2);
                providers.Add(provider, xAmp2);
                provider.Register(InternalDataReady);
            }
            if (xPhase1 != null)
            {
                provider = new LastMeasurementProvider(xPhase1);
                providers.Add(provider, xPhase1);
                provider.Register(InternalDataReady);
            }
            if (xPhase2 != null)
            {
                provider = new LastMeasurementProvider(xPhase2);
                providers.Add(provider, xPhase2);
                provider.Register(InternalDataReady);
            }
            if (yAmp1 != null)
            {
                provider = new LastMeasurementProvider(yAmp1);
                providers.Add(provider, yAmp1);
                provider.Register(InternalDataReady);
            }
            if (yAmp2 != null)
            {
                provider = new LastMeasurementProvider(yAmp2);
                providers.Add(provider, yAmp2);
                provider.Register(InternalDataReady);
            }
            if (yPhase1 != null)
            {
                provider = new LastMeasurementProvider(yPhase1);
                providers.Add(provider, yPhase1);
                provider.Register(InternalDataReady);
            }
            if (yPhase2 != null)
            {
                provider = new LastMeasurementProvider(yPhase2);
                providers.Add(provider, yPhase2);
                provider.Register(InternalDataReady);
            }

            // Registration has to finish before this push, otherwise the handlers miss the initial
            // values.
            LastMeasurementProvider.PushAll(server);
        }

        /// <summary>
        /// Stores a channel reading. The provider's Value is cast to float and used for all three
        /// values of the point, stamped with the provider's TimeValue. Senders that are not current
        /// keys, for example providers dropped by an earlier Clear, are ignored.
        /// </summary>
        private void InternalDataReady(object sender, EventArgs e)
        {
            var provider = sender as LastMeasurementProvider;
            if (provider != null)
            {
                if (providers.ContainsKey(provider))
                {
                    DefaultScalarPoint point = new DefaultScalarPoint(
                        UnixTime.FromDateTime(provider.TimeValue),
                        new MeasurementValue((float)provider.Value),
                        new MeasurementValue((float)provider.Value),
                        new MeasurementValue((float)provider.Value));
                    // The element's identity selects the harmonic slot. Two providers for the same
                    // element overwrite each other's slot.
                    ITreeElement element;
                    // ContainsKey was checked just above, so this lookup finds the element
                    // registered with the provider.
                    providers.TryGetValue(provider, out element);
                    if (element != null)
                    {
                        // GetHarmoType is evaluated again on each use. It returns the same slot
                        // every time because it only compares references.
                        if (dataList.ContainsKey(GetHarmoType(element)))
                        {
                            dataList[GetHarmoType(element)] = point;
                        }
                        else
                        {
                            dataList.Add(GetHarmoType(element), point);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps an element to its harmonic slot by reference equality, checking amplitudes first
        /// (X1, X2, Y1, Y2) and then phases. If one element object is held in two fields, the first
        /// match wins. For example, an element stored in both xAmp1 and yAmp1 always lands in Xa1,
        /// never in Ya1.
        /// </summary>
        private OrbitCalculator.HarmoType GetHarmoType(ITreeElement element)
        {
            if (element == xAmp1)
            {
                return OrbitCalculator.HarmoType.Xa1;
            }
            if (element == xAmp2)
            {
                return OrbitCalculator.HarmoType.Xa2;
            }
            if (element == yAmp1)
            {
                return OrbitCalculator.HarmoType.Ya1;
            }
            if (element == yAmp2)
            {
                return OrbitCalculator.HarmoType.Ya2;
            }
            if (element == xPhase1)
            {
                return OrbitCalculator.HarmoType.Xp1;
            }
            if (element == xPhase2)
            {
                return OrbitCalculator.HarmoType.Xp2;
            }
            if (element == yPhase1)
            {
                return OrbitCalculator.HarmoType.Yp1;
            }
            if (element == yPhase2)
            {
                return OrbitCalculator.HarmoType.Yp2;
            }
            // An unknown element falls back to Xa1 and would overwrite the first-order X
            // amplitude.
            return OrbitCalculator.HarmoType.Xa1;
        }

        /// <summary>
        /// Handler for the tacho provider. The sender passed on to listeners is that provider, not
        /// this dataset.
        /// </summary>
        private void DataReady(object sender, EventArgs e)
        {
            if (Changed != null)
            {
                // Changed is suppressed until every subscribed element reports loaded.
                if (IsLoaded)
                {
                    Changed(sender, e);
                }
            }
        }

        /// <summary>
        /// Sets up the elements of a view (plant) pair: the measurements are looked up under the
        /// channels' setup keys as in setup mode, without asking for the setup data first.
        /// </summary>
        private void InitViewModeElement()
        {
            // In view mode the tacho comes from the X channel's key only, and no setup query or
            // physicals preload is made for any element.
            tacho = OnlineMeasurementSetup.GetConnectedTacho(xElement.PlotKey);
            xAmp1 = OnlineMeasurementSetup.GetFirstOrderAmplitude(xElement.PlotKey);
            xPhase1 = OnlineMeasurementSetup.GetFirstOrderPhase(xElement.PlotKey);
            xAmp2 = OnlineMeasurementSetup.GetSecondOrderAmplitude(xElement.PlotKey);
            xPhase2 = OnlineMeasurementSetup.GetSecondOrderPhase(xElement.PlotKey);
            yAmp1 = OnlineMeasurementSetup.GetFirstOrderAmplitude(yElement.PlotKey);
            yPhase1 = OnlineMeasurementSetup.GetFirstOrderPhase(yElement.PlotKey);
            yAmp2 = OnlineMeasurementSetup.GetSecondOrderAmplitude(yElement.PlotKey);
            yPhase2 = OnlineMeasurementSetup.GetSecondOrderPhase(yElement.PlotKey);
        }

        /// <summary>
        /// Sets up all required elements for orbit collection
        /// </summary>
        private void InitSetupModeElement()
        {
            // Request connection for this setup node
            NodeKeyContainerQuery tachoSetupQuery = new NodeKeyContainerQuery(
                xElement.PlotKey, ConnectionQueryType.FREE_QUERY,
                ServerQueryAction.GET_SETUP_DATA_ALL);
            // The reply is only tested for null. Its contents are not read, and it gates all of
            // the X-side lookups below.
            SetupChannelDetails tachoChannel = DataModelSubsystem.ConnectionService.SendQuery<SetupChannelDetails>(
                xElement.PlotKey.Server, tachoSetupQuery);

            // The tacho and X-side elements are looked up only when the X setup query returns a
            // channel. Otherwise they stay null and the order checks fail.
            if (tachoChannel != null)
            {
                // Y has no tacho lookup, so the orbit's tacho is always the one connected to X.
                tacho = OnlineMeasurementSetup.GetConnectedTacho(xElement.PlotKey);
                xAmp1 = OnlineMeasurementSetup.GetFirstOrderAmplitude(xElement.PlotKey);
                xPhase1 = OnlineMeasurementSetup.GetFirstOrderPhase(xElement.PlotKey);
                xAmp2 = OnlineMeasurementSetup.GetSecondOrderAmplitude(xElement.PlotKey);
                xPhase2 = OnlineMeasurementSetup.GetSecondOrderPhase(xElement.PlotKey);
                if (tacho != null)
                {
                    PhysicalsProvider physicalsProvider = new PhysicalsProvider(tacho);
                    // Forcing the physicals load here means the detector details are present
                    // later, when GetDutCollection reads them.
                    physicalsProvider.ForceUpdate();
                }
                if (xAmp1 != null)
                {
                    PhysicalsProvider physicalsProvider = new PhysicalsProvider(xAmp1);
                    physicalsProvider.ForceUpdate();
                }
                if (xAmp2 != null)
                {
                    PhysicalsProvider physicalsProvider = new PhysicalsProvider(xAmp2);
                    physicalsProvider.ForceUpdate();
                }

                if (xPhase1 != null)
                {
                    PhysicalsProvider physicalsProvider = new PhysicalsProvider(xPhase1);
                    physicalsProvider.ForceUpdate();
                }
                if (xPhase2 != null)
                {
                    PhysicalsProvider physicalsProvider = new PhysicalsProvider(xPhase2);
                    physicalsProvider.ForceUpdate();
                }
            }

            NodeKeyContainerQuery orbitSetupQuery = new NodeKeyContainerQuery(
                yElement.PlotKey, ConnectionQueryType.FREE_QUERY,
                ServerQueryAction.GET_SETUP_DATA_ALL);
            // As with X, only null is tested, and a null reply leaves all four Y elements null.
            SetupBaseDetails orbitSetup = DataModelSubsystem.ConnectionService.SendQuery
                <SetupBaseDetails>(
                yElement.PlotKey.Server, orbitSetupQuery);

            if (orbitSetup != null)
            {
                yAmp1 = OnlineMeasurementSetup.GetFirstOrderAmplitude(yElement.PlotKey);
                yPhase1 = OnlineMeasurementSetup.GetFirstOrderPhase(yElement.PlotKey);
                yAmp2 = OnlineMeasurementSetup.GetSecondOrderAmplitude(yElement.PlotKey);
                yPhase2 = OnlineMeasurementSetup.GetSecondOrderPhase(yElement.PlotKey);

                if (yAmp1 != null)
                {
                    PhysicalsProvider physicalsProvider = new PhysicalsProvider(yAmp1);
                    physicalsProvider.ForceUpdate();
                }
                if (yAmp2 != null)
                {
                    PhysicalsProvider physicalsProvider = new PhysicalsProvider(yAmp2);
                    physicalsProvider.ForceUpdate();
                }
                if (yPhase1 != null)
                {
                    PhysicalsProvider physicalsProvider = new PhysicalsProvider(yPhase1);
                    physicalsProvider.ForceUpdate();
                }
                if (yPhase2 != null)
                {
                    PhysicalsProvider physicalsProvider = new PhysicalsProvider(yPhase2);
                    physicalsProvider.ForceUpdate();
                }
            }
        }

        /// <summary>
        /// Used only for order 2, since the calculator receives both orders at once.
        /// </summary>
        private bool BothOrderValid()
        {
            return FirstOrderValid() && SecondOrderValid();
        }

        private bool FirstOrderValid()
        {
            // Needs all four first-order elements to exist. It does not check whether their
            // readings have arrived in dataList.
            return xAmp1 != null && xPhase1 != null && yAmp1 != null && yPhase1 != null;
        }

        private bool SecondOrderValid()
        {
            return xAmp2 != null && xPhase2 != null && yAmp2 != null && yPhase2 != null;
        }

        #endregion

        #region public Methods

        /// <summary>
        /// Returns Unit of the connected tacho channel
        /// </summary>
        /// <returns></returns>
        public string GetConnectedTachoUnit()
        {
            // This reassigns the tacho field, replacing the element chosen at setup.
            tacho = OnlineMeasurementSetup.GetConnectedTacho(xElement.PlotKey);
            // Forces the physicals load on the newly looked-up tacho before reading its unit. The
            // method returns null when no tacho is connected.
            if (tacho != null)
            {
                PhysicalsProvider physicalsProvider = new PhysicalsProvider(tacho);
                physicalsProvider.ForceUpdate();
                return physicalsProvider.Physicals.Unit;
            }
            return null;
        }

        /// <summary>
        /// Builds the orbit for one harmonic order. It starts from an empty Dut and returns it
        /// unchanged if data is not loaded, subscriptions have not started, the order's elements
        /// are incomplete, or the calculator reports the order unavailable. For example, order 1
        /// with all four first-order elements resolved and loaded goes on to InsertData, and
        /// GetHarmonic(1) is returned only if IsAvailable(1) holds.
        /// </summary>
        public Dut GetDutCollection(int order)
        {
            OrbitCalculator orbitCalc = new OrbitCalculator();
            var dutCollection = orbitCalc.GetEmptyDut();
            // The tachoProvider check is needed because IsLoaded is true over an empty map before
            // StartAquisition.
            if (!IsLoaded || tachoProvider == null)
            {
                return dutCollection;
            }
            // Order 2 needs both orders complete because both are passed to the calculator. Other
            // order values skip these checks.
            if ((order == 2) && !BothOrderValid())
            {
                return dutCollection;
            }
            if ((order == 1) && !FirstOrderValid())
            {
                return dutCollection;
            }
            // tachoProvider is set only by StartAquisition. Before that the method returned early
            // above.
            var tacho = new DefaultScalarPoint(UnixTime.FromDateTime(tachoProvider.TimeValue), tachoProvider.Value, tachoProvider.Value, tachoProvider.Value);

            // Built from the first-order amplitude elements, whose physicals supply the detector
            // for each axis below.
            PhysicalsProvider xElementAmp1Provider = new PhysicalsProvider(xAmp1);
            PhysicalsProvider yElementAmp1Provider = new PhysicalsProvider(yAmp1);
            // When both axes use the same channel, the X readings are copied into the Y slots so
            // the calculator gets a complete pair.
            if (xElement == yElement)
            {
                if (dataList.ContainsKey(OrbitCalculator.HarmoType.Xa1))
                {
                    if (dataList.ContainsKey(OrbitCalculator.HarmoType.Ya1))
                    {
                        dataList[OrbitCalculator.HarmoType.Ya1] = dataList[OrbitCalculator.HarmoType.Xa1];
                    }
                    else
                    {
                        dataList.Add(OrbitCalculator.HarmoType.Ya1, dataList[OrbitCalculator.HarmoType.Xa1]);
                    }
                }
                if (dataList.ContainsKey(OrbitCalculator.HarmoType.Xa2))
                {
                    if (dataList.ContainsKey(OrbitCalculator.HarmoType.Ya2))
                    {
                        dataList[OrbitCalculator.HarmoType.Ya2] = dataList[OrbitCalculator.HarmoType.Xa2];
                    }
                    else
                    {
                        dataList.Add(OrbitCalculator.HarmoType.Ya2, dataList[OrbitCalculator.HarmoType.Xa2]);
                    }
                }
                if (dataList.ContainsKey(OrbitCalculator.HarmoType.Xp1))
                {
                    if (dataList.ContainsKey(OrbitCalculator.HarmoType.Yp1))
                    {
                        dataList[OrbitCalculator.HarmoType.Yp1] = dataList[OrbitCalculator.HarmoType.Xp1];
                    }
                    else
                    {
                        dataList.Add(OrbitCalculator.HarmoType.Yp1, dataList[OrbitCalculator.HarmoType.Xp1]);
                    }
                }
                if (dataList.ContainsKey(OrbitCalculator.HarmoType.Xp2))
                {
                    if (dataList.ContainsKey(OrbitCalculator.HarmoType.Yp2))
                    {
                        dataList[OrbitCalculator.HarmoType.Yp2] = dataList[OrbitCalculator.HarmoType.Xp2];
                    }
                    else
                    {
                        dataList.Add(OrbitCalculator.HarmoType.Yp2, dataList[OrbitCalculator.HarmoType.Xp2]);
                    }
                }
            }
            // Detectors are always taken from the first-order amplitude elements, even for order
            // 2.
            orbitCalc.InsertData(tacho, dataList, ((NodeDetailsEx2)xElementAmp1Provider.Physicals.details).detector, ((NodeDetailsEx2)yElementAmp1Provider.Physicals.details).detector);

            // The calculator decides whether the inserted data is enough for the requested order.
            // If it is not, the empty Dut from the start is returned.
            if (orbitCalc.IsAvailable(order))
            {
                dutCollection = orbitCalc.GetHarmonic(order);
            }
            return dutCollection;
        }

        #endregion

        #region Properties

        /// <summary>
        /// With no providers registered yet, this returns true, because an empty loop finds nothing
        /// unloaded.
        /// </summary>
        public bool IsLoaded
        {
            get
            {
                // The map values include the tacho element, so an unloaded tacho holds back both
                // Changed and GetDutCollection.
                foreach (ITreeElement element in providers.Values)
                {
                    if (!element.IsLoaded)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        #endregion

        /// <summary>
        /// Returns the device element passed to the constructor as is, which may be null.
        /// </summary>
        public ITreeElement GetDutElement()
        {
            return onlineDut;
        }
    }
}
