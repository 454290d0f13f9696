using System.Web.Caching;
using System.Timers;
using log4net;

using GlobalEnum = NorsaVex.Compass.CommonDataModel.GlobalEnum;
using Common;
using NorsaVex.Compass.CommonDataModel;

namespace NorsaVex.Compass.DataModel
{
    //
    // cache delegates
    //

    public delegate void DelegateForCacheKey(CacheKey cacheKey);
}
