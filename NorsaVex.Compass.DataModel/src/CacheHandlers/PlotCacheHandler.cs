/*
 * Converts plot server answers into typed, time-ranged collections and stores them in the shared
 * data cache. Convert picks a case from the simple name of the answer type. It casts the answer,
 * reads the node key, begin time and end time from the request list, and builds the matching
 * collection. It then inserts that collection under a key made of the collection type and the node
 * key text. MixedPoint answers go through Helper, which checks the node's physicals to choose
 * between a gap-voltage converting collection and a plain scalar one. Validate is not supported
 * and throws.
 */
using System;
using System.Collections.Generic;
using NorsaVex.CompassCore.DataCollectorFacade.Interfaces;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using NorsaVex.Compass.WebServiceDef.PlotServer;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.WebServiceDef;
using NorsaVex.Compass.DataCollector;
using NorsaVex.Compass.PlotInternals;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.EnvironmentData;

namespace NorsaVex.Compass.CacheHandlers
{
    /// <summary>
    /// Wraps plot answers in time-ranged collections and caches them per node, using the answer
    /// type's name to pick the case.
    /// </summary>
    public class PlotCacheHandler : ICacheHandler
    {
        /// <summary>
        /// The case comes from the type argument, not from the runtime type of o. If the two
        /// disagree, the cast inside the case throws InvalidCastException.
        /// </summary>
        public void Convert(Type type, object request, object o)
        {
            // Matching uses Type.Name, so types with the same simple name in different namespaces
            // land in the same case. A name with no case falls out of the switch with nothing
            // cached.
            switch (type.Name)
            {
                case "ArrayTicks":
                    {
                        ArrayTicks ticks = (ArrayTicks)o;
                        // Every request is a list of node key, begin time and end time, in that
                        // order.
                        List<object> reqTick = (List<object>)request;
                        NodeKey key = (NodeKey)reqTick[0];
                        // Both times are unboxed, so entries 1 and 2 must be boxed DateTime
                        // values. Any other boxed type throws InvalidCastException, and a list
                        // shorter than three entries throws ArgumentOutOfRangeException.
                        DateTime begin = (DateTime)reqTick[1];
                        DateTime end = (DateTime)reqTick[2];
                        SpectrumTimeImage timeImage = new SpectrumTimeImage(key, begin, end, ticks);
                        // Cached under the node key only, so a new time range replaces the older
                        // image for that node.
                        timeCacheKey = new CacheKey(typeof(SpectrumTimeImage), reqTick[0].ToString());
                        // The field keeps the key of the latest ArrayTicks answer, and each later
                        // ArrayTicks answer replaces it.
                        DataCollector.DataCollector.DataCache.Insert(timeCacheKey, timeImage);
                    }
                    break;
                case "Dut":
                    {
                        Dut[] duts = (Dut[])o;
                        List<object> reqTick = (List<object>)request;
                        NodeKey key = (NodeKey)reqTick[0];
                        DateTime begin = (DateTime)reqTick[1];
                        DateTime end = (DateTime)reqTick[2];

                        DutCollection dc = new DutCollection(key, begin, end, duts);
                        // The key holds no begin or end, so each new answer overwrites the
                        // previous range for the node.
                        CacheKey cachekey = new CacheKey(typeof(DutCollection), reqTick[0].ToString());
                        DataCollector.DataCollector.DataCache.Insert(cachekey, dc);
                    }
                    break;
                case "Di":
                    {
                        Di[] dis = (Di[])o;
                        List<object> reqTick = (List<object>)request;
                        NodeKey key = (NodeKey)reqTick[0];
                        DateTime begin = (DateTime)reqTick[1];
                        DateTime end = (DateTime)reqTick[2];


                        DigitalCollection dc = new DigitalCollection(key, begin, end, dis);
                        // The cache key pairs the collection type with the node key text. Dut, Di,
                        // Mst and the other answers for one node therefore sit side by side under
                        // different types instead of replacing each other.
                        CacheKey cachekey = new CacheKey(typeof(DigitalCollection), reqTick[0].ToString());
                        DataCollector.DataCollector.DataCache.Insert(cachekey, dc);
                    }
                    break;
                case "Mst":
                    {
                        Mst[] mst = (Mst[])o;
                        List<object> reqTick = (List<object>)request;
                        NodeKey key = (NodeKey)reqTick[0];
                        DateTime begin = (DateTime)reqTick[1];
                        DateTime end = (DateTime)reqTick[2];

                        // Mst answers become a MachineStateCollection over the same node and time
                        // range.
                        MachineStateCollection msc = new MachineStateCollection(key, begin, end, mst);
                        CacheKey cachekey = new CacheKey(typeof(MachineStateCollection), reqTick[0].ToString());
                        DataCollector.DataCollector.DataCache.Insert(cachekey, msc);
                    }
                    break;
                case "Profile":
                    {
                        Profile[] profiles = (Profile[])o;
                        List<object> reqTick = (List<object>)request;
                        NodeKey key = (NodeKey)reqTick[0];
                        DateTime begin = (DateTime)reqTick[1];
                        DateTime end = (DateTime)reqTick[2];
                        ProfileCollection pc = new ProfileCollection(key, begin, end, profiles);
                        CacheKey cachekey = new CacheKey(typeof(ProfileCollection), reqTick[0].ToString());
                        DataCollector.DataCollector.DataCache.Insert(cachekey, pc);
                    }
                    break;
                // Unlike the array cases, SpectrumInfo and RuCdInfo answers are single objects,
                // each passed whole to a SpectrumCollection constructor.
                case "SpectrumInfo":
                    {
                        SpectrumInfo si = (SpectrumInfo)o;
                        List<object> reqTick = (List<object>)request;
                        NodeKey key = (NodeKey)reqTick[0];
                        DateTime begin = (DateTime)reqTick[1];
                        DateTime end = (DateTime)reqTick[2];
                        SpectrumCollection sc = new SpectrumCollection(key, begin, end, si);
                        CacheKey cachekey = new CacheKey(typeof(SpectrumCollection), reqTick[0].ToString());
                        DataCollector.DataCollector.DataCache.Insert(cachekey, sc);
                    }
                    break;
                case "RuCdInfo":
                    {
                        RuCdInfo rci = (RuCdInfo)o;
                        List<object> reqTick = (List<object>)request;
                        NodeKey key = (NodeKey)reqTick[0];
                        DateTime begin = (DateTime)reqTick[1];
                        DateTime end = (DateTime)reqTick[2];
                        // RuCd answers share the SpectrumCollection cache slot with SpectrumInfo,
                        // so whichever arrives last is kept for the node.
                        SpectrumCollection sc = new SpectrumCollection(key, begin, end, rci);
                        CacheKey cachekey = new CacheKey(typeof(SpectrumCollection), reqTick[0].ToString());
                        DataCollector.DataCollector.DataCache.Insert(cachekey, sc);
                    }
                    break;
                case "MixedPoint":
                    {
                        // The answer list holds scalar points at index 0 and CPoints at index 1.
                        List<object> datas = (List<object>)o;
                        // The list needs at least two entries, or indexing throws
                        // ArgumentOutOfRangeException. Entry 0 must be a Point array and entry 1 a
                        // CPoint array, or the casts throw InvalidCastException.
                        Point[] points = (Point[])datas[0];
                        CPoint[] cPoints = (CPoint[])datas[1];
                        List<object> reqTick = (List<object>)request;
                        NodeKey key = (NodeKey)reqTick[0];
                        DateTime begin = (DateTime)reqTick[1];
                        DateTime end = (DateTime)reqTick[2];
                        // Helper may return a DCScalarDataCollection, but the cache key still uses
                        // the ScalarDataCollection type. Readers looking up that key find
                        // whichever kind was built.
                        ScalarDataCollection sdc = Helper(key, begin, end, points, cPoints);
                        CacheKey cachekey = new CacheKey(typeof(ScalarDataCollection), reqTick[0].ToString());
                        DataCollector.DataCollector.DataCache.Insert(cachekey, sdc);
                    }
                    break;
                case "SegData":
                    {
                        SegData[] segments = (SegData[])o;
                        List<object> reqTick = (List<object>)request;
                        NodeKey key = (NodeKey)reqTick[0];
                        DateTime begin = (DateTime)reqTick[1];
                        DateTime end = (DateTime)reqTick[2];
                        // Segment answers follow the same pattern and keep only the latest range
                        // for the node.
                        SegDataCollection sdc = new SegDataCollection(key, begin, end, segments);
                        CacheKey cachekey = new CacheKey(typeof(SegDataCollection), reqTick[0].ToString());
                        DataCollector.DataCollector.DataCache.Insert(cachekey, sdc);
                    }
                    break;

            }
        }

        /// <summary>
        /// Builds a collection that converts displacement gap voltage when the node's physicals ask
        /// for it, and a plain scalar collection otherwise.
        /// </summary>
        private ScalarDataCollection Helper(NodeKey key, DateTime start, DateTime end, Point[] points, CPoint[] cPoints)
        {
            // A new provider is created for each call and bound to this node's key.
            PhysicalsProvider provider = new PhysicalsProvider(key);
            // Loads physicals synchronously if they are not yet present so the choice of converter
            // can be made now.
            if (!provider.IsLoaded) provider.ForceUpdate();
            // If the physicals are still missing after the forced load, no conversion is possible,
            // so the points are kept as they came.
            if (provider.Physicals == null) return new ScalarDataCollection(key, start, end, points, cPoints);
            DataModel.Plot.MeasurementPhysicalsEx mp = provider.Physicals;
            // Only when this flag is set is a DisplacementGapConverter built from the same
            // physicals and attached to the collection. Otherwise the result matches the
            // missing-physicals case.
            if (mp.UseChannelUnitGapVoltage) {
                DisplacementGapConverter conv = new DisplacementGapConverter(mp);
                return new DCScalarDataCollection(key, start, end, points, cPoints, conv);
            }
            return new ScalarDataCollection(key, start, end, points, cPoints);

        }

        /// <summary>
        /// This field is instance state shared by every Convert call on this handler. Only the
        /// ArrayTicks case writes to it.
        /// </summary>
        private CacheKey timeCacheKey;
        public object Validate(object requests)
        {
            // Callers that validate requests through this handler get NotSupportedException, so
            // only Convert can be used.
            throw new NotSupportedException();
        }
    }
}
