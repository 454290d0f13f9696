/*
 * Exposes one shared top tree element through static members: its cache key, its node key and the
 * element itself, so every caller gets the same root object.
 */
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.TreeInternals;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

namespace NorsaVex.Compass.AppModel
{
    public class TagBrowserTopNode
    {
        private static readonly TopTreeElement TopElement = new TopTreeElement();

        public static CacheKey CacheKey
        {
            get { return TopElement.CacheKeyObj; }
        }

        public static NodeKey NodeKey
        {
            get { return TopElement.PlotKey; }
        }

        public static ITreeElement Compass
        {
            get { return TopElement; }
        }
    }
}
