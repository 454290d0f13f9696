/*
 * Tracks limit data for one plot node as scalar, spectrum, or segmented (both). The LimitType
 * fixed at construction decides which push commands ForceUpdate sends and which connection
 * subscriptions Changed opens and closes. It also decides which cache keys IsLoaded checks. Limit
 * reads the entry under the ILimits-typed cacheKey, while the segmented accessors read separate
 * keys typed by SpectrumLimits and ScalarLimits. Every accessor falls back to an empty
 * LimitsHandler rather than null.
 */
using System;
using NorsaVex.Compass.CacheHandlers;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataCollector.DataCollector;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.WebServiceDef.PlotServer;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

namespace NorsaVex.Compass.PlotProviders
{
    public class LimitsProvider : ProviderBase
    {
        public enum LimitsType : int
        {
            Scalar,
            Spectrum,
            Segmented,
            // Names the plots (010) use.
            ARRAY = Spectrum,
            /// <summary>
            /// The aliases share the underlying values (SCALAR 0, ARRAY 1, SEG 2), so every switch
            /// below treats them exactly like Scalar, Spectrum and Segmented.
            /// </summary>
            SCALAR = Scalar,
            SEG = Segmented,
            /// <summary>
            /// View has no case in any switch of this class, so PushAll, IsLoaded, the Changed
            /// accessors and therefore ForceUpdate all throw ArgumentOutOfRangeException for it.
            /// </summary>
            View = 1000,
        }
        protected ITreeElement TreeElement;
        protected NodeKey Key;
        protected string Database;
        protected LimitsType LimitType;

        public LimitsProvider(ITreeElement treeElement, LimitsType type)
        {
            TreeElement = treeElement;
            Key = treeElement.PlotKey;
            nodeKey = Key.ToString();
            // The main key is typed by ILimits; segmented data is instead looked up under keys
            // typed by SpectrumLimits and ScalarLimits, built by CreateCacheKey.
            cacheKey = new CacheKey(typeof(ILimits), nodeKey);
            Database = Key.Database;
            LimitType = type;
        }

        /// <summary>
        /// Sends push commands to a whole server instead of one node: scalar, spectrum, or both for
        /// Segmented; any other value throws before anything is sent.
        /// </summary>
        public static void PushAll(string server, LimitsType limitType)
        {
            var scalarPush = new PushScalarLimit(null);
            var spectrumPush = new PushSpectrumLimit(null);
            switch (limitType)
            {
                case LimitsType.Scalar:
                    DataModelSubsystem.ConnectionService.SendCommand(server, scalarPush);
                    break;
                case LimitsType.Spectrum:
                    DataModelSubsystem.ConnectionService.SendCommand(server, spectrumPush);
                    break;
                case LimitsType.Segmented:
                    DataModelSubsystem.ConnectionService.SendCommand(server, scalarPush);
                    DataModelSubsystem.ConnectionService.SendCommand(server, spectrumPush);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("limitType", limitType, null);
            }
        }
        public virtual void ForceUpdate()
        {
            // Pushes are requested only when the limits are missing and the key is a measurement
            // node; otherwise the method goes straight to Notify.
            if (!IsLoaded)
            {
                if (Key.IsMeasurementNode)
                {
                    switch (LimitType)
                    {
                        case LimitsType.Scalar:
                            DataModelSubsystem.ConnectionService.SendCommand(Key.Server, new PushScalarLimit(null));
                            break;
                        case LimitsType.Spectrum:
                            DataModelSubsystem.ConnectionService.SendCommand(Key.Server, new PushSpectrumLimit(null));
                            break;
                        case LimitsType.Segmented:
                            DataModelSubsystem.ConnectionService.SendCommand(Key.Server, new PushScalarLimit(null));
                            DataModelSubsystem.ConnectionService.SendCommand(Key.Server, new PushSpectrumLimit(null));
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }
            // Notify runs whether or not a push was sent, and before any pushed limits can have
            // reached the cache, so a listener reading Limit right away may get the empty
            // fallback.
            Notify();
        }

        public virtual ILimits Limit
        {
            get
            {
                var c = DataCache.Get(cacheKey) as ILimits;
                // With nothing under the ILimits key, a LimitsHandler over an empty ScalarLimits
                // array is returned, for spectrum providers too.
                return c ?? new LimitsHandler(new ScalarLimits[] { });
            }
        }
        public ILimits SegProfileLimit
        {
            get
            {
                var c = DataCache.Get(CreateCacheKey<SpectrumLimits>()) as ILimits;
                // Segmented profile limits come from the SpectrumLimits-typed key, falling back to
                // an empty SpectrumLimits handler.
                return c ?? new LimitsHandler(new SpectrumLimits[] { });
            }
        }

        public ILimits SegScalarLimit
        {
            get
            {
                // Segmented scalar limits come from the ScalarLimits-typed key, falling back to an
                // empty ScalarLimits handler.
                var c = DataCache.Get(CreateCacheKey<ScalarLimits>()) as ILimits;
                return c ?? new LimitsHandler(new ScalarLimits[] { });
            }
        }


        protected override event EventHandler Changed
        {
            add
            {
                // changed is updated before the switch, so for an unhandled LimitType the handler
                // stays attached when the exception is thrown.
                changed += value;
                // Segmented opens both server subscriptions and also watches both typed cache
                // keys, because IsLoaded and the Seg accessors read those keys; every type also
                // watches cacheKey.
                switch (LimitType)
                {
                    case LimitsType.Scalar:
                        // A new NodeKey is built from the nodeKey string for each subscribe and
                        // unsubscribe call.
                        DataModelSubsystem.ConnectionService.Subscribe(ConnectionRequestType.Scallarlimit, new NodeKey(nodeKey));
                        break;
                    case LimitsType.Spectrum:
                        DataModelSubsystem.ConnectionService.Subscribe(ConnectionRequestType.Spectrumlimit, new NodeKey(nodeKey));
                        break;
                    case LimitsType.Segmented:
                        DataModelSubsystem.ConnectionService.Subscribe(ConnectionRequestType.Scallarlimit, new NodeKey(nodeKey));
                        DataModelSubsystem.ConnectionService.Subscribe(ConnectionRequestType.Spectrumlimit, new NodeKey(nodeKey));
                        DataCache.Subscribe(CreateCacheKey<SpectrumLimits>(), Updated);
                        DataCache.Subscribe(CreateCacheKey<ScalarLimits>(), Updated);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                DataCache.Subscribe(cacheKey, Updated);
            }
            remove
            {
                changed -= value;
                // Removal mirrors add case for case, so each removed handler drops exactly the
                // subscriptions its add opened.
                switch (LimitType)
                {
                    case LimitsType.Scalar:
                        DataModelSubsystem.ConnectionService.UnSubscribe(ConnectionRequestType.Scallarlimit, new NodeKey(nodeKey));
                        break;
                    case LimitsType.Spectrum:
                        DataModelSubsystem.ConnectionService.UnSubscribe(ConnectionRequestType.Spectrumlimit, new NodeKey(nodeKey));
                        break;
                    case LimitsType.Segmented:
                        DataModelSubsystem.ConnectionService.UnSubscribe(ConnectionRequestType.Scallarlimit, new NodeKey(nodeKey));
                        DataModelSubsystem.ConnectionService.UnSubscribe(ConnectionRequestType.Spectrumlimit, new NodeKey(nodeKey));
                        DataCache.Unsubscribe(CreateCacheKey<SpectrumLimits>(), Updated);
                        DataCache.Unsubscribe(CreateCacheKey<ScalarLimits>(), Updated);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                DataCache.Unsubscribe(cacheKey, Updated);
            }
        }

        public bool IsScalar { get { return LimitType == LimitsType.Scalar; } }

        public override bool IsLoaded
        {
            get
            {
                switch (LimitType)
                {
                    case LimitsType.Scalar:
                    case LimitsType.Spectrum:
                        return DataCache.Get(cacheKey) != null;
                    case LimitsType.Segmented:
                        // The non-short-circuit & reads both keys every time; segmented limits
                        // count as loaded only when both entries exist, and the ILimits-typed
                        // cacheKey is not checked.
                        return DataCache.Get(CreateCacheKey<SpectrumLimits>()) != null &
                               DataCache.Get(CreateCacheKey<ScalarLimits>()) != null;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Gives a key for the same node as cacheKey but typed by T, so SpectrumLimits and
        /// ScalarLimits entries stay apart from each other and from ILimits.
        /// </summary>
        private CacheKey CreateCacheKey<T>()
        {
            return new CacheKey(typeof(T), nodeKey);
        }
    }

}
