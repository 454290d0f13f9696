/*
 * Decides from the cache whether a tree element has the channel children needed for derived plots.
 * A filtered orbit needs a first-order deviation amplitude and phase pair, and a second harmonic
 * needs the second-order pair. Each helper walks the element's child keys, looks each one up in
 * the data collector cache and returns true at the first matching channel. Children that are not
 * cached, or are not tree elements, are skipped, so the answer depends on what has already been
 * fetched.
 */
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataCollector.DataCollector;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using NorsaVex.Compass.WebServiceDef.LogViewService;
using NodeType = NorsaVex.Compass.CommonDataModel.NodeType;

namespace NorsaVex.Compass.DataModel
{
	public class FilteredOrbitValidator
	{
		/// <summary>
		/// Null gives false; because of &amp;&amp;, the phase scan runs only after an amplitude
		/// channel has been found.
		/// </summary>
		public static bool HasFilteredOrbitPlot(ITreeElement ele)
		{
			return ele != null && ElementHasFirstOrderAmplitude(ele) && ElementHasFirstOrderPhase(ele);
		}

        public static bool HasSecondOrderHarmonic(ITreeElement ele)
        {
            return ele != null && ElementHasSecondOrderAmplitude(ele) && ElementHasSecondOrderPhase(ele);
        }

		/// <summary>
		/// Unlike the first-order phase check, this accepts profile measurement types.
		/// </summary>
		static bool ElementHasFirstOrderAmplitude(ITreeElement ele)
		{
			foreach (CacheKey key in ele.Children)
			{
				ITreeElement child = DataCollector.DataCollector.DataCache.Get(key) as ITreeElement;
                if (child != null && child.Type == NodeType.TreeElementChannel && child.Id.Measurement.Type.MeasNameEnum == global::NorsaVex.Compass.WebServiceDef.LogViewService.MeasName.DeviationFilterOrder1)
					return true;
			}
			return false;
		}

		static bool ElementHasFirstOrderPhase(ITreeElement ele)
		{
			foreach (CacheKey key in ele.Children)
			{
				ITreeElement child = DataCollector.DataCollector.DataCache.Get(key) as ITreeElement;
                // Profile measurement types are excluded here.
                if (child != null && child.Type == NodeType.TreeElementChannel && !child.Id.Measurement.Type.IsProfile && child.Id.Measurement.Type.MeasNameEnum == global::NorsaVex.Compass.WebServiceDef.LogViewService.MeasName.DvPhaseFilterOrder1)
					return true;
			}
			return false;
		}

        static bool ElementHasSecondOrderAmplitude(ITreeElement ele)
        {
            foreach (CacheKey key in ele.Children)
            {
                ITreeElement child = DataCollector.DataCollector.DataCache.Get(key) as ITreeElement;
                if (child != null && child.Type == NodeType.TreeElementChannel && !child.Id.Measurement.Type.IsProfile && child.Id.Measurement.Type.MeasNameEnum == global::NorsaVex.Compass.WebServiceDef.LogViewService.MeasName.DeviationFilterOrder2)
                    return true;
            }
            return false;
        }

        static bool ElementHasSecondOrderPhase(ITreeElement ele)
        {
            foreach (CacheKey key in ele.Children)
            {
                ITreeElement child = DataCollector.DataCollector.DataCache.Get(key) as ITreeElement;
                // Unlike the second-order amplitude check, profile measurement types are accepted
                // here.
                if (child != null && child.Type == NodeType.TreeElementChannel && child.Id.Measurement.Type.MeasNameEnum == global::NorsaVex.Compass.WebServiceDef.LogViewService.MeasName.DvPhaseFilterOrder2)
                    return true;
            }
            return false;
        }

        
    }
}
