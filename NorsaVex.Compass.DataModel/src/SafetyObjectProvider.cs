/*
 * Exposes the SafetyObjectDataV2 stored in the shared data cache under the tree element's plot
 * key. Adding a Changed handler subscribes Updated to that cache key. Update(ScaleSizeF) either
 * edits the display settings of an existing DispSet entry or builds a fresh entry, then writes it
 * through Update(SafetyObjectDataV2).
 */
using System;
using NorsaVex.Compass.DataCollector;
using NorsaVex.Compass.DataModel;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

namespace NorsaVex.Compass {
	public class SafetyObjectProvider : DataCollector.DataCollector.ProviderBase {

		// constructor
		public SafetyObjectProvider(ITreeElement treeElement) {
			nodeKey = treeElement.PlotKey.ToString();
			cacheKey = new CacheKey(typeof(SafetyObjectDataV2), nodeKey);
		}

		// event for changes
		protected override event EventHandler Changed {
			// Each handler added subscribes Updated once more, and each removal unsubscribes once,
			// so the two stay paired.
			add {
				changed += value;
				DataCollector.DataCollector.DataCache.Subscribe(cacheKey, Updated);
			}
			remove {
				changed -= value;
				DataCollector.DataCollector.DataCache.Unsubscribe(cacheKey, Updated);
			}
		}

		public SafetyObjectDataV2 SafetyData {
			get { return DataCollector.DataCollector.DataCache.Get(cacheKey) as SafetyObjectDataV2; }
		}

		public override bool IsLoaded {
			get { return SafetyData != null; }
		}

		#region api

		public void Update(ScaleSizeF settingsScale) {
			var oldValue = SafetyData;
			// A DispSet entry is edited in place and reinserted. A missing entry or any other mode
			// is replaced by one whose first two scales are InvalidValue pairs and whose third is
			// settingsScale.
			if (oldValue != null && oldValue.VisMode == SafetyObjectDataV2.Mode.DispSet) {
				// if display settings then just change the scale info otherwise insert
				oldValue.DisplaySettings = settingsScale;
			}
			else {
				float defaultValue = (float) MeasurementValue.InvalidValue;

				oldValue = new SafetyObjectDataV2(new ScaleSizeF(defaultValue, defaultValue), new ScaleSizeF(defaultValue, defaultValue), settingsScale);
			}
			// set scale info
			Update(oldValue);
		}

		public void Update(SafetyObjectDataV2 scale) {
			// A null value is ignored and leaves the cache unchanged.
			if (scale != null)
				DataCollector.DataCollector.DataCache.Insert(cacheKey, scale);
		}
		#endregion

		#region delegate
		public void SafetyObjectDataUpdated(SafetyObjectDataV2 data) {
			Notify();
		}
		#endregion
	}
}
