/*
 * Receives service callbacks and passes broadcast state updates to a registered EventHandler on
 * the synchronization context that was current when this object was created. SetHandler must be
 * called before the first broadcast. BroadcastToClient posts the data, and OnBroadcast later calls
 * the handler and logs the measuring state. The other callbacks only write to the log.
 */
using System;
using System.ComponentModel;
using System.Threading;
using NorsaVex.CMM.ControlPanel.ControlService;
using log4net;

namespace NorsaVex.CMM.ControlPanel
{
	/// <summary>
	/// Implements the service contract callback interface.
	/// </summary>
	internal class ControlCallbackHandler : IControlServiceCallback
    {
		readonly ILog Log = LogManager.GetLogger(typeof (ControlCallbackHandler));
        /// <summary>
        /// This is captured at construction, so the instance must be created on the UI thread for
        /// posted callbacks to run there; created anywhere else, the default context runs them on a
        /// pool thread.
        /// </summary>
        private readonly SynchronizationContext _syncContext = AsyncOperationManager.SynchronizationContext;

        private EventHandler _broadcastorCallBackHandler;

        private void OnBroadcast(object eventData)
		{
			using (log4net.ThreadContext.Stacks["Method"].Push("OnBroadcast")) {
				try
				{
					// The handler runs before the cast and the info log, so an exception from it,
					// or a handler that was never set, skips the info log and is only recorded as
					// an error.
					_broadcastorCallBackHandler(eventData, null);
					EventStateData stateData = (EventStateData)eventData;
					string message = string.Format("Received broadcast state update. Measuring: {0}", stateData.MeasuringState);
					Log.Info(message);
				}
				catch (Exception e)
				{
					string sMsg = "Failed to receive state update over broadcast. Error: " + e.Message;
					Log.Error(sMsg);
				}
			}
		}

        public void SetHandler(EventHandler handler)
        {
            _broadcastorCallBackHandler = handler;
        }

		/// <summary>
		/// The service contract callback may entail a user interface change. The
		/// user interface controls must run in the same thread that started the
		/// application; in this case the Main UI thread.
		/// This method is called from another thread by the service, but ends up
		/// invoking a delegate in the Main UI thread and thus this assures access
		/// to the user interface controls in the Main User thread.
		/// </summary>
		public void BroadcastToClient(EventStateData eventStateData)
		{
			try {
				// Post is asynchronous, so this returns at once, and OnBroadcast runs later on the
				// captured context with the same data object.
				_syncContext.Post(OnBroadcast, eventStateData);
			}
			catch (Exception e) {
				throw e;
			}
		}

		/// <summary>
		/// Always reports success to the caller after logging the message.
		/// </summary>
		public bool SendMessage(string msg)
		{
			using (log4net.ThreadContext.Stacks["Method"].Push("AliveRequest")) {
				Log.Info("Get Message from CMM: " + msg);
				return true;
			}
		}

		/// <summary>
		/// Implementation of the service contract so that we can invoke the
		/// service method from the remote endpoint. Note that dispatcher invokes
		/// on its own thread.
		/// This will also make sure that the server does not stop without notice.
		/// </summary>
		public void AliveRequest()
		{
			using (log4net.ThreadContext.Stacks["Method"].Push("AliveRequest")) {
				Log.InfoFormat("Respond to be still alive: {0:G}", DateTime.UtcNow);
			}
		}

	}
}
