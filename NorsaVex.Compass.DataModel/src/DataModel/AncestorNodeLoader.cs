/*
 * Asks the server for the keys of a tree element's ancestors and prefetches those tree elements
 * with LoadAll. AncestorNodeLoader does all of this inside its constructor and then pushes the
 * traffic-light state. AncestorNodeLoaderWithNotification is built first, then started with
 * LoadAncestors. Its result arrives through the request's FinishedEvent, and an optional delegate
 * is passed on to the prefetch. Both classes log an error and stop when the request fails. Both
 * skip the prefetch when the server returns no key array.
 */
using System.Collections;
using NorsaVex.Compass.DataModel;
using log4net;
using NorsaVex.Compass.ServerCommunication;

namespace NorsaVex.Compass.DataModel
{
    public class AncestorNodeLoader
    {
        protected static readonly ILog log = LogManager.GetLogger(typeof(AncestorNodeLoader));

        /// <summary>
        /// The element must be a TreeElement; any other ITreeElement makes the cast throw before a
        /// request is built.
        /// </summary>
        public AncestorNodeLoader(ITreeElement element)
        {
            GetAncestors getAncestors = new GetAncestors(((TreeElement)element).key.ToString());
            getAncestors.RequestService = DataModelSubsystem.WebRequestService;
            // The result is read right after BeginSync returns, with no FinishedEvent hookup, so
            // all of the work ends before the constructor returns.
            getAncestors.BeginSync();
            HandleResult(getAncestors);
        }

        protected void HandleResult(Request request)
        {
            GetAncestors getAncestors = ((GetAncestors)request);
            if (getAncestors.FinishedResult != Request.FinishedResults.RequestOK)
            {
                log.Error("GetAncestors request failed");
                return;
            }

            // A null array means there is nothing to prefetch; an empty array still reaches
            // PrefetchAncestors, which logs zero and prefetches an empty list.
            string[] ancestorKeys = getAncestors.GetResults();
            if (ancestorKeys != null)
            {
                PrefetchAncestors(ancestorKeys);
            }
        }

        /// <summary>
        /// Virtual so a subclass can change what happens with the keys once the request has
        /// succeeded.
        /// </summary>
        protected virtual void PrefetchAncestors(string[] ancestorKeys)
        {
            log.Info("Got " + ancestorKeys.Length + " ancestors from server");

            ArrayList realCacheKeys = new ArrayList();
            foreach (string ancestorKey in ancestorKeys)
            {
                // Each server key string becomes a TreeElement cache key, so the prefetched
                // elements land under the same keys the tree reads.
                realCacheKeys.Add(TreeElement.CreateCacheKey(ancestorKey));
            }

            CompassData.GetCompassData().Tree.treeElementServer.Prefetch(realCacheKeys, TreeElementServer.TreeElementToLoad.LoadAll);
            // The traffic-light push runs after the prefetch call, so it works on the ancestors
            // just requested.
            CompassData.GetCompassData().Tree.trafficLightPusher.Push();
        }
    }

    /// <summary>
    /// This class can be used if notification needs to be forced
    /// after ancestors have been loaded
    /// </summary>
    public class AncestorNodeLoaderWithNotification
    {
        /// <summary>
        /// The logger is created for AncestorNodeLoader, so messages from both classes appear under
        /// that one logger name.
        /// </summary>
        protected static readonly ILog log = LogManager.GetLogger(typeof(AncestorNodeLoader));

        private ITreeElement ele;
        /// <summary>
        /// Optional; when null the prefetch is done without forced notification.
        /// </summary>
        private GlobalDelegates.SimpleDelegate notification;

        public AncestorNodeLoaderWithNotification(ITreeElement element, GlobalDelegates.SimpleDelegate handler)
        {
            ele = element;
            notification = handler;
        }

        public void LoadAncestors()
        {
            GetAncestors getAncestorsRequest = new GetAncestors(((TreeElement)ele).key.ToString());
            getAncestorsRequest.RequestService = DataModelSubsystem.WebRequestService;
            // The handler is attached before BeginAsync so a request that finishes quickly still
            // reaches HandleResult.
            getAncestorsRequest.FinishedEvent += new Request.DelegateForRequest(HandleResult);
            getAncestorsRequest.BeginAsync();
        }

        private void HandleResult(Request request)
        {
            GetAncestors getAncestors = ((GetAncestors)request);
            if (getAncestors.FinishedResult != Request.FinishedResults.RequestOK)
            {
                log.Error("GetAncestors request failed");
                return;
            }

            string[] ancestorKeys = getAncestors.GetResults();
            if (ancestorKeys != null)
            {
                PrefetchAncestors(ancestorKeys);
            }
        }

        private void PrefetchAncestors(string[] ancestorKeys)
        {
            log.Info("Got " + ancestorKeys.Length + " ancestors from server");

            ArrayList realCacheKeys = new ArrayList();
            foreach (string ancestorKey in ancestorKeys)
            {
                realCacheKeys.Add(TreeElement.CreateCacheKey(ancestorKey));
            }
            
            // Only with a handler is the forced-notification variant used, which receives the
            // delegate together with the keys.
            if (notification != null)
            {
                CompassData.GetCompassData().Tree.treeElementServer.PrefetchWithForcedNotification(realCacheKeys, TreeElementServer.TreeElementToLoad.LoadAll, notification);
            }

            else CompassData.GetCompassData().Tree.treeElementServer.Prefetch(realCacheKeys, TreeElementServer.TreeElementToLoad.LoadAll);
        }
    }
}
