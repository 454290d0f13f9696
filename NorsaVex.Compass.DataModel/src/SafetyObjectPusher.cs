using System;
using System.Collections;
using NorsaVex.Compass.DataCollector;
using NorsaVex.Compass.DataModel;

namespace NorsaVex.Compass {
	/// <summary>
	/// Serializable so the scale cache can be handed to another process.
	/// </summary>
	[Serializable]
	public class SafetyObjectCacheHelper {
		public SafetyObjectCacheHelper(Hashtable cache) {
			m_Cache = cache;
		}
		private Hashtable m_Cache;

		public Hashtable Cache {
			get { return m_Cache; }
		}

		/// <summary>
		/// Keeps only Auto-mode entries; every value must be a SafetyObjectDataV2, or the mode
		/// check throws.
		/// </summary>
		public void RemoveAutoElements() {
			var list = new Hashtable();
			foreach (CompassCore.DataCollectorFacade.DataModel.CacheKey cacheKey in m_Cache.Keys) {
				var so = m_Cache[cacheKey] as SafetyObjectDataV2;
				if (so.VisMode == SafetyObjectDataV2.Mode.Auto) {
					list.Add(cacheKey, so);
				}
			}
			m_Cache = list;
		}
	}

	public class SafetyObjectPusher {
		// Between application it is important that the cache of the scale trigger module is the same.
		// Otherwise line thickness or the like would derive.
		//
		// To fix this the scale trigger module cache is serialized and afterwards deserialized into the
		// other process.

		public SafetyObjectPusher() {
			m_Cache = new Hashtable();
		}
		private Hashtable m_Cache;
		
		public Hashtable Cache {
			get { return m_Cache; }
			set { m_Cache = value; }
		}

		public SafetyObjectCacheHelper ScaleCache {
			get {
				return new SafetyObjectCacheHelper(Cache);
			}
			set {
				// Each entry received is written into the local data cache, so subscribers of
				// those keys are notified.
				if (value.Cache == null) return;
				Cache = value.Cache;
				foreach (CompassCore.DataCollectorFacade.DataModel.CacheKey cacheKey in Cache.Keys) {
					DataCollector.DataCollector.DataCache.Insert(cacheKey, Cache[cacheKey]);
				}
			}
		}

	}
}
