/*
 * Supplies a spectrum-versus-time image for one tree node. Refresh asks the plot server for
 * SpectrumTime data. TimeImage picks one of three sources in order: a presence strip built from
 * cached spectra for measurement types flagged IsRuAsCdAsSpectrum, then a cached
 * SpectrumTimeImage, then an EmptyCollection spanning the selector window. IsLoaded is derived
 * from TimeImage, and Changed follows the same subscribe-and-notify pattern as the spectrum
 * provider.
 */
using System.Linq;
using System.Collections;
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
  public class SpectrumTimeProvider : ProviderBase
  {
    private readonly PlotModel settings;
    private readonly ITreeElement treeElement;

    public SpectrumTimeProvider( ITreeElement treeElement, PlotModel settings )
    {
      nodeKey = ((TreeElement)treeElement).key.ToString();
      cacheKey = new CacheKey( typeof( SpectrumTimeImage ), nodeKey );
      this.treeElement = treeElement;
      this.settings = settings;
    }

    public IScalarDataList Spectra
    {
      get
        {
          // The key matches SpectrumDataProvider's cacheKey (SpectrumCollection type plus
          // nodeKey), so both providers read the same cached spectra.
          var skey = new CacheKey( typeof( SpectrumCollection ), nodeKey );
          return DataCache.Get( skey ) as SpectrumCollection;
        }
    }

    public IScalarDataList Profiles { get { return DataCache.Get( new CacheKey( typeof( ProfileCollection ), nodeKey ) ) as ProfileCollection; } }

    public ITreeElement TreeElement { get { return treeElement; } }

    public void Refresh()
    {
      var pdc = new PlotDataCommand
                  {
                    Request = PlotRequestType.SpectrumTime,
                    StartTime = settings.SelectorStartTime,
                    EndTime = settings.SelectorEndTime,
                    Plotresolution = settings.PlotResolution,
                    Maxevents = settings.PlotResolution,
                    ArgList = new List<object> { treeElement.PlotKey }
                  };
      DataModelSubsystem.ConnectionService.SendCommand( treeElement.PlotKey.Server, pdc );
    }

    public IScalarData TimeImage
    {
      get
        {
          // This check runs first, so for these measurement types a cached time image is ignored
          // whenever spectra are present.
          if (treeElement.Id.Measurement.Type.IsRuAsCdAsSpectrum && Spectra != null)
            return GetTimeImageFromSpectrumList();

          var stc = (SpectrumTimeImage)DataCache.Get( cacheKey );
          if (stc != null)
            return stc;

          // When nothing is cached, the fallback is an empty series over the selector window in
          // Unix time, at PlotResolution.
          return new EmptyCollection( UnixTime.FromDateTime( settings.SelectorStartTime ),
                                      UnixTime.FromDateTime( settings.SelectorEndTime ), settings.PlotResolution );
        }
    }

    protected override  event System.EventHandler Changed
    {
      add
        {
          changed += value;
          // Only the time-image key is subscribed, so changes to the spectrum entry do not call
          // Updated here.
          DataCache.Subscribe( cacheKey, Updated );
        }
      remove
        {
          changed -= value;
          DataCache.Unsubscribe( cacheKey, Updated );
        }
    }

    /// <summary>
    /// Each call rebuilds TimeImage, which on the spectrum path reruns the whole scan.
    /// </summary>
    public override bool IsLoaded { get { return !(TimeImage is EmptyCollection); } }

    protected override void Updated( CacheKey cKey )
    {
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

    private IScalarData GetTimeImageFromSpectrumList()
    {
      var timeAxis = new EmptyCollection( UnixTime.FromDateTime( settings.SelectorStartTime ), UnixTime.FromDateTime( settings.SelectorEndTime ), settings.PlotResolution );
      var returnList = new ScalarDataWrapper( timeAxis );
      IList lst = new ArrayList();
      // Each grid time becomes a point. If a spectrum lies near that time, the point spans 0 to 1;
      // otherwise all three values are InvalidValue. YLast is invalid in both cases.
      foreach (IScalarPoint timeStamp in timeAxis)
        lst.Add( IsIncludedInSpectrumList( timeStamp.X ) ? new DefaultScalarPoint( timeStamp.X, new MeasurementValue( 0 ), new MeasurementValue( 1 ), new MeasurementValue( (float)MeasurementValue.InvalidValue ) ) : new DefaultScalarPoint( timeStamp.X, new MeasurementValue( (float)MeasurementValue.InvalidValue ), new MeasurementValue( (float)MeasurementValue.InvalidValue ), new MeasurementValue( (float)MeasurementValue.InvalidValue ) ) );

      returnList.List = lst;
      return returnList;
    }
    private bool IsIncludedInSpectrumList(double time )
    {
      // delta is half of one grid bin. For example, a 3600 s window at resolution 360 gives 10 s
      // bins and a delta of 5, so a spectrum at 1003 marks grid time 1000 because 995 < 1003 <
      // 1005. The bounds are strict, so a spectrum exactly on an edge is excluded.
      var delta = (UnixTime.FromDateTime( settings.SelectorEndTime ) - UnixTime.FromDateTime( settings.SelectorStartTime ))/settings.PlotResolution/2;
      // Spectra is fetched from the cache on every call and scanned in full, so the work grows
      // with grid size times spectrum count.
      return Spectra.Cast<IScalarData>().Any( pd => time - delta< UnixTime.FromDateTime(pd.TimeStamp) && UnixTime.FromDateTime(pd.TimeStamp)<time + delta );
    }
  }
}
