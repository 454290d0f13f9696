/*
 * Exposes the measurement application through a WCF duplex service. Clients call in to query or
 * request measuring states and to read statistics, and they receive state pushes through
 * ISubscriberCallback. Registered callbacks live in a static dictionary keyed by client identifier
 * and guarded by a static lock, so all service instances share one subscriber list. A 15 second
 * timer pings each subscriber and drops those whose call throws, and each MeasStateChanged event
 * from the assigned CmmApplication is broadcast to the subscribers. Client state requests are
 * passed on through the OnChangeMeasureingMode event rather than applied here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using NorsaVex.CMM.Common;
using CmmPerfmon;
using log4net;

using Timer = System.Timers.Timer;

namespace NorsaVex.CMM.ControlService
{
    /// <summary>
    /// A single instance context means one object serves all calls. Reentrant concurrency lets
    /// calls out to client callbacks re-enter the service during an operation.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Reentrant, IncludeExceptionDetailInFaults = true)]
    public class ControlService : IControlService, IDisposable
    {
        /// <summary>
        /// Keys are the identifiers given to RegisterClient, so registering again under one
        /// identifier replaces the older channel.
        /// </summary>
        private static readonly Dictionary<string, ISubscriberCallback> ClientList = new Dictionary<string, ISubscriberCallback>();
        private static readonly object Locker = new object();

        private readonly ILog _logger = LogManager.GetLogger("NorsaVex.CMM.ControlService");
        private readonly Timer stillAliveTimer;
        private bool disposed;
        private CmmApplication _cmm;

        public log4net.ILog Logger { get { return _logger; } }

        /// <summary>
        /// Moves the MeasStateChanged subscription from the old application to the new one, so only
        /// the current application is observed.
        /// </summary>
        public CmmApplication CMM
        {
            get { return _cmm; }
            set
            {
                if (_cmm != null)
                    _cmm.MeasStateChanged -= CmmMeasStateChanged;
                if (value != null)
                    value.MeasStateChanged += CmmMeasStateChanged;
                _cmm = value;
            }
        }

        public ControlService()
        {
            // Started in the constructor, so pinging begins as soon as the service object exists
            // and stops only in Dispose.
            stillAliveTimer = new Timer(15000);
            stillAliveTimer.Elapsed += PollingTimerOnElapsed;
            stillAliveTimer.AutoReset = true;
            stillAliveTimer.Start();
        }

        private void PollingTimerOnElapsed(object sender, ElapsedEventArgs e)
        {
            lock (Locker)
            {
                if (!ClientList.Any())
                    return;

                // Iterates over a snapshot because failing clients are removed inside the loop.
                // The inner lock re-enters the monitor this thread already holds. AliveRequest
                // calls run under the lock, so registrations and broadcasts wait for the whole
                // round.
                foreach (var client in ClientList.ToList())
                {
                    try
                    {
                        client.Value.AliveRequest();
                        string msg = string.Format("ControlService.PollingTimerOnElapsed: Client '{0}' is still alive. ({1:G})", client.Key,
                                             e.SignalTime);
                        Logger.Debug(msg);
                    }
                    catch (Exception ex)
                    {
                        lock (Locker) { ClientList.Remove(client.Key); }
                        string msg = string.Format("ControlService.PollingTimerOnElapsed: Client '{0}' is NOT alive. Removed ({1:G}). Error: '{2}'", client.Key, 
                                                   e.SignalTime, ex.Message);
                        Logger.Warn(msg);
                    }
                }
            }
        }

        public event EventHandler<CmmMeasuringState> OnChangeMeasureingMode;

        public bool RegisterClient(string identifier)
        {
            try
            {
                // Fetched here on the operation's thread, because OperationContext.Current is
                // bound to that thread and is not available inside the task.
                var callback = OperationContext.Current.GetCallbackChannel<ISubscriberCallback>();
                // The dictionary update and the first state push run on the thread pool. True is
                // returned once they are queued, so it reports only that the channel was obtained;
                // the continuation runs even if the update task faulted.
                Task.Factory.StartNew(() =>
                {
                    lock (Locker)
                    {
                        if (ClientList.Keys.Contains(identifier))
                            ClientList.Remove(identifier);
                        ClientList.Add(identifier, callback);
                    }
                }).ContinueWith(task => callback.BroadcastToClient(CreateStateData(identifier)));
                return true;
            }
            catch (Exception ex)
            {
                var msg = "ControlService.RegisterClient: Client '" + identifier + "' could not registered. Error: " + ex.Message;
                Logger.ErrorFormat(msg);
                return false;
            }
        }

        public string ShowMeasStatus()
        {
            var isMeasuring = GetMeasuringState();
            // Produces, for example, a UTC timestamp in general format followed by the state's
            // ToString text.
            return $"{DateTime.UtcNow:G}: Measuring State: {isMeasuring}";
        }

        public CmmMeasuringState GetMeasuringState()
        {
            var measState = CMM?.GetMeasuringState;

            // Stands in when no application is assigned or it reports no state, so callers never
            // get null.
            if (measState == null)
            measState = new CmmMeasuringState(){CurrentState = MeasStateType.ServiceStarted, TargetState = MeasStateType.Undefined, Initiator = StateInitiator.Unknown};
            
             Logger.Debug($"ControlService.GetMeasuringState: MeasState: '{measState}'");
            return measState;
        }


        /// <summary>
        /// Returns at once. The handlers run on the thread pool, and their exceptions are logged
        /// rather than returned to the client.
        /// </summary>
        public void SetMeasuring(CmmMeasuringState measuringState)
        {
            Task.Factory.StartNew(() =>
                                      {
                                          try
                                          {
                                              OnChangeMeasureingMode?.Invoke(this, measuringState);

                                          }
                                          catch (Exception ex)
                                          {
                                              string msg = $"Failed to set Measurement state (Data Acquisition) to '{measuringState}'. Error: {ex.Message}";
                                              Logger.Error(msg);
                                          }
                                      });
        }

        public void SetStatisticsCollection(bool active)
        {
            // Does nothing while no application is assigned, and GetStatisticsCollection then
            // reports false.
            if (CMM != null)
                CMM.CollectMeasurementStatistics = active;
        }

        public bool GetStatisticsCollection()
        {
            return CMM?.CollectMeasurementStatistics ?? false;
        }

        public List<MeasuremenetStatistics> GetStatistics()
        {
            try
            {
                List<MeasuremenetStatistics> statistics = MeasurementStatisticsCollector.Instance.GetStatistic();
                // A null result is turned into an exception to share the logging path. Any failure
                // yields an empty list, so callers never receive null.
                if (statistics == null)
                    throw new ArgumentNullException("GetStatistics returned an invalid statistics object.");
                return statistics;
            }
            catch (Exception exception)
            {
                Logger.Error("Failed to respond to GetStatistics request.", exception);
            }
            Logger.Error("Returning empty object.");
            return new List<MeasuremenetStatistics>();
        }

        public List<MeasurementStatisticsCollector.MachineStateValue> GetMachineStateStatistics()
        {
            // Same pattern as GetStatistics, including the same log text on failure.
            try
            {
                List<MeasurementStatisticsCollector.MachineStateValue> statistics = MeasurementStatisticsCollector.Instance.GetMachineStates();
                if (statistics == null)
                    throw new ArgumentNullException("GetMachineStates returned an invalid statistics object.");
                return statistics;
            }
            catch (Exception exception)
            {
                Logger.Error("Failed to respond to GetStatistics request.", exception);
            }
            Logger.Error("Returning empty object.");
            return new List<MeasurementStatisticsCollector.MachineStateValue>();
        }

        /// <summary>
        /// Attached through the CMM setter. The logged new state is read again through
        /// GetMeasuringState, so it can differ from e if the state has moved on.
        /// </summary>
        public void CmmMeasStateChanged(object sender, CmmMeasuringState e)
        {
            SendStatesToClients(e);

            Logger.Debug(string.Format("CmmMeasStateChanged: MeasuringState '{0}' changed to '{1}'", e, GetMeasuringState()));
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Stops pinging, detaches from the application and pushes the current state to the
        /// subscribers once. Later calls do nothing because disposed is already set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    stillAliveTimer.Stop();
                    if (CMM != null) CMM.MeasStateChanged -= CmmMeasStateChanged;
                    if (CMM != null) SendStatesToClients(CMM.GetMeasuringState);
                }
            }
            disposed = true;
        }

        private void SendStatesToClients(CmmMeasuringState measState)
        {
            ISubscriberCallback sub = null;
            // Inside a WCF operation, the caller's own channel is skipped so the initiator is not
            // sent its own change. Outside an operation, such as on the application's event
            // thread, sub stays null and every client is notified.
            if (OperationContext.Current != null)
                sub = OperationContext.Current.GetCallbackChannel<ISubscriberCallback>();

            lock (Locker)
            {
                foreach (KeyValuePair<string, ISubscriberCallback> client in ClientList)
                {
                    try
                    {
                        // Failures for one client are swallowed so the rest still get the state.
                        // The failing client stays registered until the alive timer's ping fails
                        // and removes it.
                        if (client.Value != sub)
                            client.Value.BroadcastToClient(CreateStateData(client.Key, measState));
                    }
                    // ReSharper disable once UnusedVariable
                    catch (Exception ex)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Uses the state current at send time; RegisterClient uses it for a newly registered
        /// client's first push.
        /// </summary>
        private EventStateData CreateStateData(string clientKey)
        {
            return CreateStateData(clientKey, GetMeasuringState());
        }

        private EventStateData CreateStateData(string clientKey, CmmMeasuringState measuringState)
        {
            return new EventStateData
            {
                ClientName = clientKey,
                MeasuringState = measuringState
            };
        }

        public override string ToString()
        {
            return "ControlService";
        }
    }

    /// <summary>
    /// Payload of each push to a subscriber: the receiving client's key and the state.
    /// </summary>
    [DataContract]
    public class EventStateData
    {
        [DataMember]
        public string ClientName { get; set; }

        [DataMember]
        public CmmMeasuringState MeasuringState { get; set; }

        public EventStateData()
        {
            // Defaults to Undefined states with an Unknown initiator until a real state is
            // assigned.
            MeasuringState = new CmmMeasuringState{CurrentState =  MeasStateType.Undefined, Initiator = StateInitiator.Unknown, TargetState = MeasStateType.Undefined};
        }
    }

    [DataContract]
    public class CmmMeasuringState
    {
        [DataMember]
        public MeasStateType CurrentState { get; set; }

        [DataMember]
        public MeasStateType TargetState { get; set; }

        [DataMember]
        public StateInitiator Initiator { get; set; }

        public override string ToString()
        {
            // Used in ShowMeasStatus output and in log messages.
            return string.Format("Current State: {0} Target State: {1} Initiator: {2}", CurrentState, TargetState, Initiator);
        }
    }
}
