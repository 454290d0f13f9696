/*
 * Requests spectrum data for one tree node from that node's plot server and reports when the
 * shared DataCache holds the result. Refresh only sends the command and does not read the cache.
 * The answer is read back through Spectra and IsLoaded under cacheKey. Subscribing to Changed
 * hooks Updated to that cache entry, and Updated notifies listeners at once or defers until
 * Dependency has loaded.
 */
using System.Collections.Generic;

using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataCollector.DataCollector;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.PlotInternals;
using NorsaVex.CompassCore.DataCollectorFacade.Commands;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

namespace NorsaVex.Compass.PlotProviders
{
  public class SpectrumDataProvider : ProviderBase
  {
    private readonly PlotModel settings;
    private readonly ITreeElement treeElement;

    public SpectrumDataProvider( ITreeElement treeElement, PlotModel settings )
    {
      // The cast requires the concrete TreeElement type. Any other ITreeElement implementation
      // throws InvalidCastException here.
      nodeKey = ((TreeElement)treeElement).key.ToString();
      cacheKey = new CacheKey( typeof( SpectrumCollection ), nodeKey );
      this.treeElement = treeElement;
      this.settings = settings;
    }

    public IScalarDataList Spectra { get { return DataCache.Get( cacheKey ) as SpectrumCollection; } }

    /// <summary>
    /// This reads the same cache entry as Spectra, keyed by the SpectrumCollection type, so it
    /// returns non-null only when that entry holds a ProfileCollection.
    /// </summary>
    public IScalarDataList Profiles { get { return DataCache.Get( cacheKey ) as ProfileCollection; } }

    public void Refresh()
    {
      var physicalsProvider = new PhysicalsProvider( treeElement );
      // The request type depends on the measurement type. PlotResolution fills both the resolution
      // and the maximum event count. ArgList is positional, so its order must stay as written.
      var pdc = new PlotDataCommand {
                                      Request = treeElement.Id.Measurement.Type.IsRuAsCdAsSpectrum ? PlotRequestType.RusSpectrum : PlotRequestType.Spectrum,
                                      StartTime = settings.SelectorStartTime,
                                      EndTime = settings.SelectorEndTime,
                                      Plotresolution = settings.PlotResolution,
                                      Maxevents = settings.PlotResolution,
                                      ArgList = new List<object> { treeElement.PlotKey, treeElement.Id.NodeName, settings.AnalyzerLightPlotModel.OnlineFreqRange, settings.AnalyzerLightPlotModel.OnlineLines, settings.AnalyzerLightPlotModel.OnlineSpectrumDetector, physicalsProvider.Physicals.Unit }
                                    };
      DataModelSubsystem.ConnectionService.SendCommand( treeElement.PlotKey.Server, pdc );
    }

    protected override  event System.EventHandler Changed
    {
      add
        {
          // Every add subscribes Updated to the cache key, and every remove unsubscribes it, so
          // adds and removes need to be paired.
          changed += value;
          DataCache.Subscribe( cacheKey, Updated );
        }
      remove
        {
          changed -= value;
          DataCache.Unsubscribe( cacheKey, Updated );
        }
    }

    public override bool IsLoaded { get { return (DataCache.Get( cacheKey ) != null); } }

    protected override void Updated( CacheKey cKey )
    {
      // When a Dependency exists but has not loaded yet, the provider registers itself with it to
      // be notified later rather than raising Changed too early.
      if (Dependency != null)
      {
        if (Dependency.IsLoaded)
          Notify();
        else
          Dependency.RegisterWaitingEvent( this );
      }
      else
        Notify();
    }
  }
}
