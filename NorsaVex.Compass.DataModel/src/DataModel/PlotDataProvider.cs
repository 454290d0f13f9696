/*
 * Keeps the plot data, time image and limits for the selected tree node in the shared DataCache
 * and tells listeners when they change. UpdatePlotData, UpdateTimeImage and UpdateLimits each
 * check the cache first. On a hit they mark the provider loaded and call Notify. On a miss they
 * ask the node's plot extension or a LimitsProvider for a new source, chosen by measurement type,
 * and subscribe to it. When a source reports a change, the matching handler stores it in DataCache
 * and calls Updated. The read properties only look in the cache and fall back to empty data, null
 * or DateTime.Now.
 */
using System;

using System.Collections;

using NorsaVex.Compass.WebServiceDef.PlotServer;
using NorsaVex.Compass.CommonDataModel;
using log4net;
using NorsaVex.Compass.DataModel.Plot;
using System.Drawing.Imaging;

namespace NorsaVex.Compass.DataModel
{
	public class PlotDataProvider : ProviderBase
	{
		CacheKey limitCacheKey;
		CacheKey timeCacheKey;

		ITreeElement treeElement;
		private Plot.PlotModel settings;

		/// <summary>
		/// Current sources, one per kind of data. Each is kept so that its Changed handler can be
		/// removed before the source is replaced.
		/// </summary>
		private IScalarData data;
		private IScalarData timeData;

		private IScalarDataList spectra;
		private IScalarDataList profiles;
		private IScalarDataList dutter;

		/// <summary>
		/// Limits source in use. UpdateLimits unregisters and replaces it, and Unregister releases
		/// it.
		/// </summary>
		private LimitsProvider limProvider;

        private ILimits speclimits;
		private ILimits scalarlimits;

        private IScalarData machineStateData;
        private IScalarData digitalData;

		bool isLoaded;

		private static readonly ILog log =
			LogManager.GetLogger(typeof(PlotDataProvider));

		public PlotDataProvider(ITreeElement treeElement, PlotModel settings)
		{
            // The element must be a TreeElement; any other ITreeElement makes this cast throw
            // InvalidCastException.
            nodeKey = ((TreeElement)treeElement).key.ToString();
            // The three cache keys share the node key and differ only by type: plot data under
            // PlotModel, limits under ILimits and the time image under SpectrumTimeImage.
            this.cacheKey = new CacheKey(typeof(PlotModel),nodeKey);
			this.limitCacheKey = new CacheKey(typeof(ILimits),nodeKey);
			this.timeCacheKey = new CacheKey(typeof(SpectrumTimeImage), nodeKey);
			this.treeElement = treeElement;
			this.settings = settings;

			this.isLoaded = false;
		}

		/// <summary>
		/// Releases the limits provider before the base class unregisters this provider.
		/// </summary>
		public override void Unregister() 
		{
			if (limProvider!=null) 
			{
				limProvider.Unregister();
			}
			base.Unregister ();
		}

		public void UpdatePlotData() 
		{
            // Refetches when nothing is cached, when a cached bound differs from the selector by
            // more than 100 ms, or when the cache belongs to another node. Example: a cached start
            // of 12:00:00.000 with a selector start of 12:00:00.050 reuses the cache; 12:00:00.150
            // refetches.
            if (!DataCache.Contains(cacheKey) ||			
                settings.SelectorStartTime > this.Start+TimeSpan.FromMilliseconds(100) ||
                settings.SelectorStartTime < this.Start-TimeSpan.FromMilliseconds(100) ||
                settings.SelectorEndTime   > this.End+TimeSpan.FromMilliseconds(100) ||
                settings.SelectorEndTime   < this.End-TimeSpan.FromMilliseconds(100) ||
                treeElement != PlotNode)
            {
                log.Debug(@"UpdatePlotData() -> settings.SelectorStartTime = "+
                    settings.SelectorStartTime.ToLongTimeString()+":"+settings.SelectorStartTime.Second+"."+
                    settings.SelectorStartTime.Millisecond +
                    "(" + UnixTime.FromDateTime(settings.SelectorStartTime) + ")");
                log.Debug(@"UpdatePlotData() -> settings.SelectorEndTime = " +
                    settings.SelectorEndTime.ToLongTimeString() + ":" + settings.SelectorEndTime.Second + "." +
                    settings.SelectorEndTime.Millisecond + 
                    "(" + UnixTime.FromDateTime(settings.SelectorEndTime) + ")");

                // Loaded stays false until the new source's Changed handler runs.
                isLoaded = false;
                PlotExtension plotter = (PlotExtension)treeElement.GetExtension("plot");

                // The branches are tested in order, so a type flagged both as RuAsCd spectrum and
                // as valid spectrum takes the first branch. A type matching none of them leaves
                // isLoaded false and starts nothing.
                if (treeElement.Id.Measurement.Type.IsRuAsCdAsSpectrum)
                {
                    // Unhooking the old source first keeps a late answer for an earlier window
                    // from overwriting the cache.
                    if (spectra != null) spectra.Changed -= newSpectrumPlot;
                    spectra = plotter.CreateRuCdAsData(settings.SelectorStartTime, settings.SelectorEndTime, settings.PlotResolution);
                    spectra.Changed += new EventHandler(newSpectrumPlot);
                    log.Debug(@"UpdatePlotData() -> RuasCdas...");

                }
                else if (treeElement.Id.Measurement.Type.IsValidSpectrum)
                {
                    if (spectra != null) spectra.Changed -= newSpectrumPlot;
                    if (GlobalSettings.ServerIsLocal)
                    {
                        // For the OnlineAnalyzer the spectrum will be calculated offline
                        spectra = plotter.CreateOnlineSpectrumData(settings.SelectorStartTime, settings.SelectorEndTime, settings.PlotResolution, settings.PlotResolution, settings.AnalyzerLightPlotModel.OnlineFreqRange, settings.AnalyzerLightPlotModel.OnlineLines, settings.AnalyzerLightPlotModel.OnlineSpectrumDetector);
                        spectra.Changed += new EventHandler(newSpectrumPlot);
                    }
                    else
                    {
                        spectra = plotter.CreateSpectrumData(settings.SelectorStartTime, settings.SelectorEndTime, settings.PlotResolution, settings.PlotResolution);
                        spectra.Changed += new EventHandler(newSpectrumPlot);
                    }

                }
                else if (treeElement.Id.Measurement.Type.IsProfile)
                {
                    if (profiles != null) profiles.Changed -= newProfilePlot;
                    profiles = plotter.CreateProfileData(settings.SelectorStartTime, settings.SelectorEndTime, settings.PlotResolution, BufferAdjust.soapfromEnd);
                    profiles.Changed += new EventHandler(newProfilePlot);
                }
                else if ((treeElement.Id.Measurement.Type.IsValidScalar) ||
                    (treeElement.Id.Measurement.Type.IsScalarVsScalar) ||
                    (treeElement.Id.Measurement.Type.IsLogic))
                {
                    if (data != null) data.Changed -= newTimePlot;
                    // The event budget is PlotDisplay.ScalarEventsGatherFactor() times
                    // PlotResolution, rounded by Convert.ToInt32. For example, a factor of 2.5
                    // with resolution 400 asks for 1000 points.
                    data = plotter.CreateScalarData(settings.SelectorStartTime, settings.SelectorEndTime, settings.PlotResolution, System.Convert.ToInt32(PlotDisplay.ScalarEventsGatherFactor() * settings.PlotResolution));
                    data.Changed += new EventHandler(newTimePlot);
                }
                else if (treeElement.Id.Measurement.Type.IsDut)
                {
                    if (dutter != null) dutter.Changed -= new EventHandler(newDutPlot);
                    dutter = plotter.CreateDutData(settings.SelectorStartTime, settings.SelectorEndTime, settings.PlotResolution, BufferAdjust.soapfromEnd);
                    dutter.Changed += new EventHandler(newDutPlot);
                }
                else if (treeElement.Id.Measurement.Type.IsMachineState)
                {
                    if (machineStateData != null) machineStateData.Changed -= newMachineStatePlot;
                    machineStateData = plotter.CreateMachineStateData(settings.SelectorStartTime, settings.SelectorEndTime, settings.PlotResolution, settings.PlotResolution);
                    machineStateData.Changed += new EventHandler(newMachineStatePlot);
                }
                else if (treeElement.Id.Measurement.Type.IsDigital)
                {
                    if (digitalData != null) digitalData.Changed -= newDigitalPlot;
                    digitalData = plotter.CreateDigitalData(settings.SelectorStartTime, settings.SelectorEndTime, settings.PlotResolution, settings.PlotResolution);
                    digitalData.Changed += new EventHandler(newDigitalPlot);
                }
            }
            else
            {
                isLoaded = true;
                Notify();
            }
		}
		public void UpdateLimits () 
		{
			// Reuses limits only when the limits key is cached and the plot cache belongs to this
			// node. PlotNode is read from the plot data entry, not from the limits entry.
			if (!DataCache.Contains(limitCacheKey) ||  
				treeElement != PlotNode)
			{
				isLoaded = false;
				PlotExtension plotter = (PlotExtension)treeElement.GetExtension("plot");
				if (treeElement.Id.Measurement.Type.IsValidSpectrum ||
                    treeElement.Id.Measurement.Type.IsProfile ||
                    treeElement.Id.Measurement.Type.IsCorrelation)
				{
					if (limProvider != null) limProvider.Unregister();
					// true is passed for spectrum, profile and correlation nodes and false for the
					// scalar-type nodes below. ForceUpdate makes the provider fetch at once, and
					// the registered handler receives the result.
					limProvider = new LimitsProvider(treeElement, true);
					limProvider.Register(new EventHandler(newspectrumLimits));
					limProvider.ForceUpdate();
				}
				else if (treeElement.Id.Measurement.Type.IsValidScalar ||
					treeElement.Id.Measurement.Type.IsValidScalar ||
                    treeElement.Id.Measurement.Type.IsDigital ||
                    treeElement.Id.Measurement.Type.IsLogic)
				{
					if (limProvider != null) limProvider.Unregister();
					limProvider = new LimitsProvider(treeElement,false);
					limProvider.Register(new EventHandler(newscalarLimits));
					limProvider.ForceUpdate();
				}
				else if (treeElement.Id.Measurement.Type.IsDut ||
                    treeElement.Id.Measurement.Type.IsMachineState)
				{
					// DUT and machine-state nodes get no limits request and are marked loaded at
					// once. Any type not listed leaves isLoaded false.
					isLoaded = true;
					Notify();
				}

			}
			else
			{
				isLoaded = true;
				Notify();
			}
		}

		public void UpdateTimeImage ()
		{
			// Unlike UpdatePlotData, the bounds are compared exactly, so any change to the
			// selector refetches the time image.
			CacheSpectrumTimeData timeCache = DataCache.Get(timeCacheKey) as CacheSpectrumTimeData;
			if (timeCache == null ||  
                settings.SelectorStartTime != timeCache.Start ||   settings.SelectorEndTime != timeCache.End ||		
				treeElement != timeCache.Element)
			{
				isLoaded = false;
				PlotExtension plotter = (PlotExtension)treeElement.GetExtension("plot");
				// Only spectrum, profile and DUT nodes get a time image source. For other nodes
				// isLoaded is left false and nothing is requested.
				if (treeElement.Id.Measurement.Type.IsValidSpectrum ||
                    treeElement.Id.Measurement.Type.IsProfile ||
                    treeElement.Id.Measurement.Type.IsDut)
				{
					if (timeData != null) timeData.Changed -= newTimeImagePlot;
					timeData = plotter.CreateTimeImageData(settings.SelectorStartTime, settings.SelectorEndTime,settings.PlotResolution,settings.PlotResolution);
					timeData.Changed += new EventHandler(newTimeImagePlot);
				}
			}
			else
			{
				isLoaded = true;
				Notify();
			}
			log.Debug(" ---> UpdateTimeImage()");
		}

        public System.DateTime End
        {
            get
            {
                // Spectrum, profile and DUT data live in a CacheListPlotData and everything else
                // in a CachePlotData, so the entry type is chosen by measurement type. With no
                // matching entry, the current time is returned.
                if (treeElement.Id.Measurement.Type.IsValidSpectrum ||
                    treeElement.Id.Measurement.Type.IsProfile ||
                    treeElement.Id.Measurement.Type.IsDut)
                {
                    CacheListPlotData dcache = DataCache.Get(cacheKey) as CacheListPlotData;
                    if (dcache != null)
                    {
                        return dcache.End;
                    }
                    return DateTime.Now;
                }
                else
                {
                    CachePlotData dcache = DataCache.Get(cacheKey) as CachePlotData;
                    if (dcache != null)
                    {
                        return dcache.End;
                    }
                    return DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Mirrors End, returning the cached start of the window under the same rules.
        /// </summary>
        public System.DateTime Start
        {
            get
            {
                if (treeElement.Id.Measurement.Type.IsValidSpectrum ||
                    treeElement.Id.Measurement.Type.IsProfile ||
                    treeElement.Id.Measurement.Type.IsDut)
                {
                    CacheListPlotData dcache = DataCache.Get(cacheKey) as CacheListPlotData;
                    if (dcache != null)
                    {
                        return dcache.Start;
                    }
                    return DateTime.Now;
                }
                else
                {
                    CachePlotData dcache = DataCache.Get(cacheKey) as CachePlotData;
                    if (dcache != null)
                    {
                        return dcache.Start;
                    }
                    return DateTime.Now;
                }
            }
        }

		public IScalarData TimeImage 
		{
			get 
			{
				// RuAsCd nodes build the image from the cached spectra list instead of reading the
				// time image cache.
				if (treeElement.Id.Measurement.Type.IsRuAsCdAsSpectrum && Spectra!=null)
				{
					return GetTimeImageFromSpectrumList();
				}

				CacheSpectrumTimeData cache = DataCache.Get (timeCacheKey) as CacheSpectrumTimeData;
				if (cache!=null) 
				{
					return cache.Data;
				}
				else 
				{
				    // When no image is cached yet, this returns an EmptyCollection spanning the
				    // selector with PlotResolution steps, so callers still receive a series.
				    return new EmptyCollection(
						UnixTime.FromDateTime(settings.SelectorStartTime),
						UnixTime.FromDateTime(settings.SelectorEndTime),
						settings.PlotResolution);
				}
			}
		}

		public IScalarData PlotData {
			get {
				// The as-cast yields null when the entry is a list entry, so a list-type node also
				// gets the empty series here.
				CachePlotData cache = DataCache.Get (cacheKey) as CachePlotData;
				if (cache!=null) 
				{
					return cache.Data;
				}
				else 
				{
					return new EmptyCollection(
						UnixTime.FromDateTime(settings.SelectorStartTime),
						UnixTime.FromDateTime(settings.SelectorEndTime),
						settings.PlotResolution);
				}
			}
		}

		/// <summary>
		/// Profiles, DutData and Spectra all read the same cache entry. Which of them holds
		/// meaningful data depends on the node's measurement type.
		/// </summary>
		public IScalarDataList Profiles 
		{
			get 
			{
				CacheListPlotData cache = DataCache.Get(cacheKey) as CacheListPlotData;
				if (cache!=null) 
				{
					return cache.Data;
				}
				else 
				{
					return null;
				}
			}
		}

		public IScalarDataList DutData
		{
			get 

			{
				CacheListPlotData cache = DataCache.Get(cacheKey) as CacheListPlotData;
				if (cache!=null) 
				{
					return cache.Data;
				}
				else 
				{
					return null;
				}
			}
		}

		public IScalarDataList Spectra 
		{
			get 
			{
				CacheListPlotData cache = DataCache.Get (cacheKey) as CacheListPlotData;
				if (cache!=null) 
				{
					return cache.Data;
				}
				else 
				{
					return null;
				}
			}
		}

		public ILimits Limits 
		{
			get 
			{
				// Null when nothing of type ILimits is stored under limitCacheKey.
				ILimits cache = DataCache.Get(limitCacheKey) as ILimits;
				return cache;
			}
		}
        /// <summary>
        /// The node the cached plot data was built for, or null when none is cached. UpdatePlotData
        /// and UpdateLimits compare it with treeElement.
        /// </summary>
        public ITreeElement PlotNode
        {
            get
            {
                if (treeElement.Id.Measurement.Type.IsValidSpectrum ||
                    treeElement.Id.Measurement.Type.IsProfile ||
                    treeElement.Id.Measurement.Type.IsDut)
                {
                    CacheListPlotData dcache = DataCache.Get(cacheKey) as CacheListPlotData;
                    if (dcache != null)
                    {
                        return dcache.Element;
                    }
                    return null;
                }
                else
                {
                    CachePlotData dcache = DataCache.Get(cacheKey) as CachePlotData;
                    if (dcache != null)
                    {
                        return dcache.Element;
                    }
                    return null;
                }             
            }
        }

		public override Boolean IsLoaded 
		{
			get 
			{
				return isLoaded;
			}
        }


		#region EventHandlers

		/// <summary>
		/// Each plot handler stores the current source with the element and the selector bounds as
		/// they stand when the data arrives, marks the provider loaded and calls Updated.
		/// </summary>
		private void newTimePlot (Object target, EventArgs args) 
		{
			DataCache.Insert(cacheKey, new CachePlotData(data,treeElement,settings));
			this.isLoaded = true;
			Updated(null);
        }

		private void newProfilePlot (Object target, EventArgs args) 
		{
			DataCache.Insert(cacheKey,new CacheListPlotData(profiles,treeElement,settings));
			this.isLoaded = true;
			Updated(null);
		}

		private void newDutPlot (Object target, EventArgs args) 
		{
			DataCache.Insert(cacheKey,new CacheListPlotData(dutter,treeElement,settings));
			this.isLoaded = true;
			Updated(null);
		}

		private void newTimeImagePlot (Object target, EventArgs args) 
		{
			DataCache.Insert(timeCacheKey,new CacheSpectrumTimeData(timeData,treeElement,settings));
			this.isLoaded = true;
			Updated(null);
		}

		private void newSpectrumPlot (Object target, EventArgs args) 
		{
			DataCache.Insert(cacheKey,new CacheListPlotData(spectra,treeElement,settings));
			this.isLoaded = true;
			Updated(null);
		}

		/// <summary>
		/// The limits handlers keep the result in a field and do not write to DataCache.
		/// </summary>
		private void newspectrumLimits (Object target, EventArgs args) 
		{
			this.speclimits = limProvider.Limit;
			this.isLoaded = true;
			Updated(null);
		}


		private void newscalarLimits (Object target, EventArgs args) 
		{
			this.scalarlimits = limProvider.Limit;
			this.isLoaded = true;
			Updated(null);
		}

        private void newMachineStatePlot(Object target, EventArgs args)
        {
            DataCache.Insert(cacheKey, new CachePlotData(machineStateData, treeElement, settings));
            this.isLoaded = true;
            Updated(null);
        }

        private void newDigitalPlot(Object target, EventArgs args)
        {
            DataCache.Insert(cacheKey, new CachePlotData(digitalData, treeElement, settings));
            this.isLoaded = true;
            Updated(null);
        }

		#endregion

		#region private implementation

		/// <summary>
		/// True when a cached spectrum's timestamp lies strictly within half a plot step of time.
		/// Example: a 1000 s window at PlotResolution 500 gives 2 s steps and eps 1 s, so a
		/// spectrum at 10.5 matches time 10 but one at 11.0 does not. Spectra must be non-null, and
		/// each call scans the whole list.
		/// </summary>
		private bool isIncludedInSpectrumList (double time) 
		{
			double eps = (UnixTime.FromDateTime(settings.SelectorEndTime)-UnixTime.FromDateTime(settings.SelectorStartTime))/settings.PlotResolution/2.0;
			foreach (IScalarData point in Spectra) 
			{
				if (time-eps < UnixTime.FromDateTime(point.TimeStamp) &&
					UnixTime.FromDateTime(point.TimeStamp) < time+eps) return true;
			}
			return false;
		}

		private IScalarData GetTimeImageFromSpectrumList () 
		{

			// The empty collection supplies the time grid: one X per plot step across the selector
			// window.
			EmptyCollection empty = 
				new EmptyCollection(
				UnixTime.FromDateTime(settings.SelectorStartTime),
				UnixTime.FromDateTime(settings.SelectorEndTime),
				settings.PlotResolution);

			ScalarDataWrapper plot = new ScalarDataWrapper(empty);
			IList list = new ArrayList();
			foreach (IScalarPoint parr in empty) 
			{
				if (isIncludedInSpectrumList(parr.X)) 
				{
                    // A step near a spectrum becomes a point spanning 0 to 1. A step without one
                    // is invalid in all three values, so only times that have spectra are marked.
                    list.Add(new DefaultScalarPoint(parr.X, new MeasurementValue(0.0f), new MeasurementValue(1.0f), new MeasurementValue((float)NorsaVex.Compass.PlotServer.MeasurementValue.InvalidValue)));
				}
				else 
				{
                    list.Add(new DefaultScalarPoint(parr.X, new MeasurementValue((float)NorsaVex.Compass.PlotServer.MeasurementValue.InvalidValue), new MeasurementValue((float)NorsaVex.Compass.PlotServer.MeasurementValue.InvalidValue), new MeasurementValue((float)NorsaVex.Compass.PlotServer.MeasurementValue.InvalidValue)));
				}
			}

			plot.List = list;
			return plot;
		}

		/// <summary>
		/// Cache entries record the source, the node and the selector bounds at the moment the
		/// entry was built. Start, End and PlotNode read these values back for the cache checks.
		/// </summary>
		class CachePlotData 
		{
			public IScalarData Data;
            public ITreeElement Element;
			public DateTime Start;
			public DateTime End;

            public CachePlotData(IScalarData data, ITreeElement element, PlotModel setting)
            {
                this.Data = data;
                this.Start = setting.SelectorStartTime;
                this.End = setting.SelectorEndTime;
                Element = element;
            }
		}

		class CacheSpectrumTimeData 
		{
			public IScalarData Data;
            public ITreeElement Element;
			public DateTime Start;
			public DateTime End;

            public CacheSpectrumTimeData(IScalarData data, ITreeElement element, PlotModel setting)
            {
                this.Data = data;
                this.Start = setting.SelectorStartTime;
                this.End = setting.SelectorEndTime;
                Element = element;
            }
		}

		class CacheListPlotData 
		{
			public IScalarDataList Data;
            public ITreeElement Element;
			public DateTime Start;
			public DateTime End;

            public CacheListPlotData(IScalarDataList data, ITreeElement element, PlotModel setting)
            {
                this.Data = data;
                this.Start = setting.SelectorStartTime;
                this.End = setting.SelectorEndTime;
                Element = element;
            }
		}

		class CacheLimitData 
		{
			public ILimits Data;
            public ITreeElement Element;

            public CacheLimitData(ILimits data, ITreeElement element)
            {
                this.Data = data;
                Element = element;
            }
		}

		#endregion
    }
}
