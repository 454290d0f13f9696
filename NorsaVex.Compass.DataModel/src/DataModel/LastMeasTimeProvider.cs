/*
 * Asks the server for the last measurement time of one tree node and exposes it as a DateTime. The
 * constructor fills a single KeyAndKind from the node's plot key and a kind chosen from its
 * measurement type. It then starts the request either asynchronously or, when asked, with
 * BeginSync. HandleResult stores the returned times and raises Changed on success. Until then, or
 * after a failure, IsLoaded is false and LastMeasTime falls back to the Unix epoch.
 */
using System.Windows.Forms;
using System;
using NorsaVex.Compass.ServerCommunication;
using NorsaVex.Compass.PlotServer;
using log4net;



namespace NorsaVex.Compass.DataModel
{
    public class LastMeasTimeProvider : IModel
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(LastMeasTimeProvider));
        private double[] times;
        private string nodeKey;
        private CacheKey cacheKey;

        /// <summary>
        /// The one query sent by every update. Its key and kind are set once, in the constructor.
        /// </summary>
        KeyAndKind queryKey = new KeyAndKind();

        public LastMeasTimeProvider(ITreeElement treeElement)
        {
            nodeKey = treeElement.PlotKey.ToString();
            cacheKey = new CacheKey(typeof(KeyAndKind), nodeKey);
            queryKey.key = nodeKey;
            queryKey.kind = GetEventKind(treeElement);

            // The one-argument constructor always starts an asynchronous request.
            ForceUpdate();         
        }
        public LastMeasTimeProvider(ITreeElement treeElement, bool sync)
        {
            nodeKey = treeElement.PlotKey.ToString();
            cacheKey = new CacheKey(typeof(KeyAndKind), nodeKey);
            queryKey.key = nodeKey;
            queryKey.kind = GetEventKind(treeElement);

            // The sync flag only decides between BeginSync and BeginAsync; the request and its
            // handler are the same.
            if (sync)
                SyncUpdate();
            else
                ForceUpdate();
        }
        /// <summary>
        /// Uses the first returned time, since the query holds a single key.
        /// </summary>
        public DateTime LastMeasTime
        {
            get
            {
                if (!IsLoaded)
                    return UnixTime.ToDateTime(0); //if no measurement - return 1970
                else
                    return UnixTime.ToDateTime(times[0]);
            }
        }
        public event System.EventHandler Changed;

        /// <summary>
        /// True only once a reply has arrived with at least one time. Null and empty arrays both
        /// count as not loaded.
        /// </summary>
        public bool IsLoaded
        {
            get
            {
                if (times == null)
                    return false;
                if (times.Length == 0)
                    return false;
                return true;
            }
        }
        void NotifyValueChanged()
        {
            if (Changed != null)
                Changed(this, EventArgs.Empty);
        }
        /// <summary>
        /// The checks run in a fixed order and the first match wins, so a type that is both a valid
        /// spectrum and a profile yields SOAPARRAY. A node with an invalid id, or a type that
        /// matches no check, is queried as SOAPSCALAR.
        /// </summary>
        private eventkind GetEventKind(ITreeElement node)
        {
            if (!node.IdValid)
                return eventkind.SOAPSCALAR;

            if (node.Id.Measurement.Type.MeasNameEnum == LogViewServer.MeasName.XPCDAS)
                return eventkind.SOAPCDARRAY;
            if (node.Id.Measurement.Type.MeasNameEnum == LogViewServer.MeasName.XPRUAS)
                return eventkind.SOAPRUARRAY;
            if (node.Id.Measurement.Type.IsValidSpectrum)
                return eventkind.SOAPARRAY;
            if (node.Id.Measurement.Type.IsProfile)
                return eventkind.SOAPPROFILE;
            if (node.Id.Measurement.Type.IsValidScalar || node.Id.Measurement.Type.IsScalarVsScalar)
                return eventkind.SOAPSCALAR;
            if (node.Id.Measurement.Type.IsDut)
                return eventkind.SOAPDUT;
            if (node.Id.Measurement.Type.IsDigital || node.Id.Measurement.Type.IsLogic)
                return eventkind.SOAPDIGITAL;
            if (node.Id.Measurement.Type.IsMachineState)
                return eventkind.SOAPMACHINESTATE;
            return eventkind.SOAPSCALAR;
        }
        private void SyncUpdate()
        {
            GetLastMeasTimeSet getEvent = new GetLastMeasTimeSet(new KeyAndKind[] { queryKey })
                                            { RequestService = DataModelSubsystem.WebRequestService };
            getEvent.FinishedEvent += new Request.DelegateForRequest(HandleResult);
            getEvent.BeginSync();
        }
        private void ForceUpdate()
        {
            GetLastMeasTimeSet getEvent = new GetLastMeasTimeSet(new KeyAndKind[] { queryKey })
                                            { RequestService = DataModelSubsystem.WebRequestService };
            getEvent.FinishedEvent += new Request.DelegateForRequest(HandleResult);
            getEvent.BeginAsync();
        }

		private void HandleResult(Request request)
        {
            GetLastMeasTimeSet getEvent = request as GetLastMeasTimeSet;
            // The old times are cleared before the result check. A failed refresh therefore drops
            // the previous time and IsLoaded turns false, without raising Changed.
            times = null;
            if (getEvent.FinishedResult != Request.FinishedResults.OK)
            {
                log.Warn("No last measurements recieved");
                return; //request failed
            }
            times = getEvent.GetResults();
            log.Info("Got " + times.Length + " measurements");
            NotifyValueChanged();
        }
	}

}
