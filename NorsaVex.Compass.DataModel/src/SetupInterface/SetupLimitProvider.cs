/*
 * Loads one measurement's setup through the setup service and exposes its limits and related
 * values for plotting, editing, preview and save. The load methods subscribe to the service's
 * Changed event, where they subscribe at all, and then request RemoteLoadMeas for the key. The
 * limit getters read ss.MeasPro.Measurement as an ArrayMeasurementSetup and copy each band into a
 * new LimitsParameter. PreviewLimitProperty snapshots the original limits on its first call and
 * puts the new limits into the setup and the data cache. SaveLimitProperty persists the limits and
 * ends the preview. CancelLimitProperty restores the snapshot, saves remotely and drops the cached
 * ILimits entry.
 */
using System;
using System.Collections.Generic;
using NorsaVex.Compass.Setup;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataCollector;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.Setup.CompassSimulator;
using NorsaVex.Compass.WebServiceDef.PlotServer;
using DataCollectorFacade = NorsaVex.CompassCore.DataCollectorFacade;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using LogViewService = NorsaVex.Compass.WebServiceDef.LogViewService;
using MachineState = NorsaVex.Compass.DataModel.MachineState;
using EnumMachineState = NorsaVex.Compass.WebServiceDef.LogViewService.MachineState;
using CacheKey = NorsaVex.CompassCore.DataCollectorFacade.DataModel.CacheKey;


namespace NorsaVex.Compass.SetupInterface
{
    public class SetupLimitProvider
    {
        /// <summary>
        /// Null when DataModelSubsystem.SetupService is not a CompassSetupService; the load methods
        /// then do nothing, while the other members use ss without a check.
        /// </summary>
        readonly CompassSetupService ss = null;
        /// <summary>
        /// Set by CreateReference or CreateRefForManualEdit; XUnit and the delta time getters read
        /// it, so one of those must run first.
        /// </summary>
        PlotModel model = null;
        readonly NodeKey key;
        /// <summary>
        /// Limits in effect before the first preview since the last save or cancel;
        /// CancelLimitProperty writes them back.
        /// </summary>
        SpectrumLimitSetup originalLimits = null;
        /// <summary>
        /// True from the first PreviewLimitProperty until a save or cancel, so that later previews
        /// do not overwrite originalLimits with already previewed limits.
        /// </summary>
        bool limitsPreviewed = false;

        public SetupLimitProvider(NodeKey key)
        {
            this.key = key;
            ss = DataModelSubsystem.SetupService as CompassSetupService;
        }

        public void CreateReference(ITreeElement element, PlotModel plotModel, EventHandler handler)
        {
            model = plotModel;
            if (ss != null)
            {
                // Subscribes before the load request so the Changed event raised by the load
                // reaches the handler; it stays subscribed until RemoveEventHandler is called.
                ss.Changed += handler;
                ss.RemoteLoadMeas(key);
            }
        }

        public void RemoveEventHandler(EventHandler handler)
        {
            ss.Changed -= handler;
        }

        public void CreateRefForManualEdit(ITreeElement element, PlotModel plotModel)
        {
            model = plotModel;
            if (ss != null)
            {
                // Same load as CreateReference, but no handler is attached here.
                ss.RemoteLoadMeas(key);
            }
        }

        public void EditProperties()
        {
            if (ss != null)
            {
                // MeasLoadedProp removes itself on the first Changed event, so each call
                // subscribes for exactly one notification.
                ss.Changed += MeasLoadedProp;
                ss.RemoteLoadMeas(key);
            }
        }

        public void EditLimits()
        {
            if (ss != null)
            {
                // Like EditProperties, this is a one-shot subscription undone by MeasLoadedEdit.
                ss.Changed += MeasLoadedEdit;
                ss.RemoteLoadMeas(key);
            }
        }

        public IScalarData Data { get; set; }

        public ISetupService SetupService { get { return ss; } }

        void MeasLoadedProp(object sender, EventArgs e)
        {
            ss.Changed -= MeasLoadedProp;
        }

        void MeasLoadedEdit(object sender, EventArgs e)
        {
            ss.Changed -= MeasLoadedEdit;
        }

        /// <summary>
        /// Maps the plot arrays to bands: highHigh to DangerHigh, high to AlertHigh, lowLow to
        /// DangerLow, low to AlertLow, and ref to the Reference. The Reference is always enabled,
        /// with Resolution and timestamp set to zero. Each LimitsParameter must be non-null,
        /// because its fields are read directly.
        /// </summary>
        public static SpectrumLimitSetup  Plot2SpectrumLimitSetup(SpectrumLimits speclim,  LimitsParameter dangerhigh, LimitsParameter alerthigh, LimitsParameter alertlow, LimitsParameter dangerlow)
        {
            SpectrumLimitSetup spectrum = new SpectrumLimitSetup();
            spectrum.DangerHigh = new Setup.CompassSimulator.SpectrumLimit();
            spectrum.AlertHigh = new Setup.CompassSimulator.SpectrumLimit();
            spectrum.Reference = new Setup.CompassSimulator.Reference();
            spectrum.AlertLow = new Setup.CompassSimulator.SpectrumLimit();
            spectrum.DangerLow = new Setup.CompassSimulator.SpectrumLimit();

            spectrum.DangerHigh.Enable = dangerhigh.Enable;
            spectrum.DangerHigh.Offset = dangerhigh.Offset;
            spectrum.DangerHigh.LogOffset = dangerhigh.LogOffset;
            spectrum.DangerHigh.SmearingFactor = dangerhigh.SmearingFactor;
            spectrum.DangerHigh.LimitData = speclim.highHigh;

            spectrum.AlertHigh.Enable = alerthigh.Enable;
            spectrum.AlertHigh.Offset = alerthigh.Offset;
            spectrum.AlertHigh.LogOffset = alerthigh.LogOffset;
            spectrum.AlertHigh.SmearingFactor = alerthigh.SmearingFactor;
            spectrum.AlertHigh.LimitData = speclim.high;

            spectrum.DangerLow.Enable = dangerlow.Enable;
            spectrum.DangerLow.Offset = dangerlow.Offset;
            spectrum.DangerLow.LogOffset = dangerlow.LogOffset;
            spectrum.DangerLow.SmearingFactor = dangerlow.SmearingFactor;
            spectrum.DangerLow.LimitData = speclim.lowLow;

            spectrum.AlertLow.Enable = alertlow.Enable;
            spectrum.AlertLow.Offset = alertlow.Offset;
            spectrum.AlertLow.LogOffset = alertlow.LogOffset;
            spectrum.AlertLow.SmearingFactor = alertlow.SmearingFactor;
            spectrum.AlertLow.LimitData = speclim.low;
 

            spectrum.Reference.Enable = true;
            spectrum.Reference.Resolution = 0;
            spectrum.Reference.UnixTimeStamp = 0;
            spectrum.Reference.ReferenceData = speclim.@ref;

            return spectrum;

        }
        public double GetDeltaUnixStartTime()
        {
            return model.DeltaUnixStartTime;
        }

        public double GetDeltaUnixEndTime()
        {
            return model.DeltaUnixEndTime;
        }
        public LogViewService.MeasName SetupMeasname
        {
            // Converts between the two MeasName enums by name: the setup value is turned into its
            // string and parsed, so Enum.Parse throws an ArgumentException if that name is not
            // defined in LogViewService.MeasName.
            get { return (LogViewService.MeasName)System.Enum.Parse(typeof(LogViewService.MeasName), ss.MeasPro.Measurement.Measname.ToString()); }
        }

        public bool IsSvsPlot
        {
            get
            {
                // Only ISO10816_7 counts as an SVS plot; ReferenceHigh and ReferenceLow depend on
                // this before casting to svs.
                if (ss.MeasPro.Measurement.Measname == MeasName.ISO10816_7)
                    return true;
                else
                    return false;
            }

        }

        public bool IsSegPlot
        {
            get
            {
                // Any of the four ORDER_INV measurement names marks a segment plot.
                if (ss.MeasPro.Measurement.Measname == MeasName.ORDER_INV_DISP || ss.MeasPro.Measurement.Measname == MeasName.ORDER_INV_POS || ss.MeasPro.Measurement.Measname == MeasName.ORDER_INV_VELOC || ss.MeasPro.Measurement.Measname == MeasName.ORDER_INV_ACC)
                    return true;
                else
                    return false;
            }

        }

        public LogViewService.MeasName PlotMeasname
        {
            get
            {
                // Prefers the element already cached for the key and otherwise fetches it with
                // SyncUpdate; a new PhysicalsProvider is built on every read.
                DataModel.PhysicalsProvider phyProv = new PhysicalsProvider(TreeElementProvider.GetElementFromCache(this.key) ??
                                                                            TreeElementProvider.SyncUpdate(new CacheKey(typeof(ITreeElement), this.key.ToString())));
                return phyProv.Physicals.MonitoredMeasName;             
            }

        }

        public string XUnit
        {
            // Comes from the plot model's selector measurement, unlike Unit, which comes from the
            // setup measurement.
            get { return this.model.SelectorMeasurement.Units.Unit; }
        }

        public string Unit
        {
            get { return ss.MeasPro.Measurement.Unit; }
        }

        public float ReferenceHigh
        {
            get
            {
                // Zero for anything but an SVS plot; otherwise it is the svs setup's UpperRange.
                if (!IsSvsPlot)
                    return 0;
                else
                    return ((Setup.CompassSimulator.svs)ss.MeasPro.Measurement).UpperRange;
            }
        }

        public float ReferenceLow
        {
            get
            {
                if (!IsSvsPlot)
                    return 0;
                else
                    return ((svs)ss.MeasPro.Measurement).LowerRange;
            }
        }

        public LimitsParameter DangerHigh
        {
            get
            {
                // IsLoaded guarantees the measurement is an ArrayMeasurementSetup, so the casts
                // hold. The result is a fresh copy, so changing it does not alter the setup. It is
                // null when the setup is not loaded or the band is missing.
                if (IsLoaded && ((ArrayMeasurementSetup)ss.MeasPro.Measurement).Limits != null && (ss.MeasPro.Measurement as ArrayMeasurementSetup).Limits.DangerHigh != null)
                {
                    LimitsParameter danger = new LimitsParameter();
                    danger.Enable = (ss.MeasPro.Measurement as ArrayMeasurementSetup).Limits.DangerHigh.Enable;
                    danger.LogOffset = (ss.MeasPro.Measurement as ArrayMeasurementSetup).Limits.DangerHigh.LogOffset;
                    danger.SmearingFactor = (ss.MeasPro.Measurement as ArrayMeasurementSetup).Limits.DangerHigh.SmearingFactor;
                    danger.Offset = (ss.MeasPro.Measurement as ArrayMeasurementSetup).Limits.DangerHigh.Offset;
                    return danger;
                }
                else
                    return null;
            }
        }

        public MeasurementType MeasType
        {
            get
            {
                MachineState mstate = MachineState.Instance;
                EnumMachineState ems = mstate.AsEnum(ss.MeasPro.Key.MachineState);
                // Combines the machine state from the MeasPro key with PlotMeasname, using fixed
                // values for the other parts: MonExt.M, false and NodeLine.M0.
                return new MeasurementType(ems, PlotMeasname, LogViewService.MonExt.M, false, LogViewService.NodeLine.M0);
            }
        }

        public LimitsParameter AlertHigh
        {
            get
            {
                // Same copy rules as DangerHigh, for the AlertHigh band.
                if (IsLoaded && ((ArrayMeasurementSetup)ss.MeasPro.Measurement).Limits != null && (ss.MeasPro.Measurement as ArrayMeasurementSetup).Limits.AlertHigh != null)
                {
                    LimitsParameter alert = new LimitsParameter();
                    alert.Enable = ((ArrayMeasurementSetup)ss.MeasPro.Measurement).Limits.AlertHigh.Enable;
                    alert.LogOffset = (ss.MeasPro.Measurement as ArrayMeasurementSetup).Limits.AlertHigh.LogOffset;
                    alert.SmearingFactor = (ss.MeasPro.Measurement as ArrayMeasurementSetup).Limits.AlertHigh.SmearingFactor;
                    alert.Offset = (ss.MeasPro.Measurement as ArrayMeasurementSetup).Limits.AlertHigh.Offset;
                    return alert;
                }
                else
                    return null;
            }
        }

        public LimitsParameter DangerLow
        {
            get
            {
                // Same copy rules as DangerHigh, for the DangerLow band.
                if (IsLoaded && ((ArrayMeasurementSetup)ss.MeasPro.Measurement).Limits != null && (ss.MeasPro.Measurement as ArrayMeasurementSetup).Limits.DangerLow != null)
                {
                    LimitsParameter danger = new LimitsParameter();
                    danger.Enable = (ss.MeasPro.Measurement as ArrayMeasurementSetup).Limits.DangerLow.Enable;
                    danger.LogOffset = (ss.MeasPro.Measurement as ArrayMeasurementSetup).Limits.DangerLow.LogOffset;
                    danger.SmearingFactor = (ss.MeasPro.Measurement as ArrayMeasurementSetup).Limits.DangerLow.SmearingFactor;
                    danger.Offset = (ss.MeasPro.Measurement as ArrayMeasurementSetup).Limits.DangerLow.Offset;
                    return danger;
                }
                else
                    return null;
            }
        }

        public LimitsParameter AlertLow
        {
            get
            {
                // Same copy rules as DangerHigh, for the AlertLow band.
                if (IsLoaded && ((ArrayMeasurementSetup)ss.MeasPro.Measurement).Limits != null && (ss.MeasPro.Measurement as ArrayMeasurementSetup).Limits.AlertLow != null)
                {
                    LimitsParameter alert = new LimitsParameter();
                    alert.Enable = (ss.MeasPro.Measurement as ArrayMeasurementSetup).Limits.AlertLow.Enable;
                    alert.LogOffset = (ss.MeasPro.Measurement as ArrayMeasurementSetup).Limits.AlertLow.LogOffset;
                    alert.SmearingFactor = (ss.MeasPro.Measurement as ArrayMeasurementSetup).Limits.AlertLow.SmearingFactor;
                    alert.Offset = (ss.MeasPro.Measurement as ArrayMeasurementSetup).Limits.AlertLow.Offset;
                    return alert;
                }
                else
                    return null;
            }
        }

        public bool IsLoaded
        {
            get
            {
                // Requires a MeasPro that reports loaded and holds an ArrayMeasurementSetup; every
                // limit getter and PreviewUpdateDangerHigh depend on this.
                if (ss.MeasPro != null && ss.MeasPro.IsLoaded && ss.MeasPro.Measurement is ArrayMeasurementSetup)
                {
                    return true;
                }
                else
                    return false;
            }
        }

        public void SaveLimitProperty(SpectrumLimits limits,  LimitsParameter dangerhigh, LimitsParameter alerthigh, LimitsParameter alertlow, LimitsParameter dangerlow)
        {
            // Null limits make the call a no-op, leaving any preview state untouched.
            if (limits != null)
            {
                ChannelSetupData data = null;
                // Clearing the flag makes the next preview snapshot these saved limits as its new
                // original.
                limitsPreviewed = false;
                (ss.MeasPro.Measurement as ArrayMeasurementSetup).Limits = Plot2SpectrumLimitSetup(limits, dangerhigh, alerthigh, alertlow, dangerlow);

                
                // Channel data is passed to Update only when the channel is loaded; otherwise
                // Update receives null.
                if (ss.MeasPro.Channel.IsLoaded)
                {
                    data = ss.MeasPro.Channel.Channel;
                }
                
                ss.MeasPro.Update(data);
                DataModelSubsystem.SetupModelDbService.SaveArrayLimit(ss.MeasPro.Key);
            }

        }

        public void PreviewLimitProperty(SpectrumLimits limits,  LimitsParameter dangerhigh, LimitsParameter alerthigh, LimitsParameter alertlow, LimitsParameter dangerlow)
        {
            if (limits != null)
            {
              // The snapshot is taken only on the first preview, so repeated previews still cancel
              // back to the limits from before editing began.
              if (!limitsPreviewed)
              {
                  originalLimits = (ss.MeasPro.Measurement as ArrayMeasurementSetup).Limits;
                  limitsPreviewed = true;
              }
              (ss.MeasPro.Measurement as ArrayMeasurementSetup).Limits = Plot2SpectrumLimitSetup(limits, dangerhigh, alerthigh, alertlow, dangerlow);
                  // Each cache entry is removed and then inserted again, under both the ILimits
                  // and SpectrumLimits keys. Both hold a LimitsHandler wrapping a one-element
                  // array of the previewed limits.
                  DataCollector.DataCollector.DataCache.Remove(new CacheKey(typeof(ILimits), ss.MeasPro.Key.ToString()));
                  DataCollector.DataCollector.DataCache.Insert(new CacheKey(typeof(ILimits), ss.MeasPro.Key.ToString()), new LimitsHandler(new SpectrumLimits[1] { limits }));
                  DataCollector.DataCollector.DataCache.Remove(new CacheKey(typeof(SpectrumLimits), ss.MeasPro.Key.ToString()));
                  DataCollector.DataCollector.DataCache.Insert(new CacheKey(typeof(SpectrumLimits), ss.MeasPro.Key.ToString()), new LimitsHandler(new SpectrumLimits[1] { limits }));
            }

        }

        public void CancelLimitProperty()
        {
            // Restores any previewed limits, sends the MeasPro back through the service, then
            // drops the cached ILimits entry and notifies its listeners.
            if (limitsPreviewed)
            {
                (ss.MeasPro.Measurement as ArrayMeasurementSetup).Limits = originalLimits;
                // Resetting the flag lets the next preview take a fresh snapshot.
                limitsPreviewed = false;
            }
            // Runs even when nothing was previewed, so a cancel always sends the current MeasPro
            // back through the service.
            ss.RemoteSaveMeas(ss.MeasPro);
            DataCollector.DataCollector.DataCache.RemoveAndNotify(new CacheKey(typeof(ILimits), ss.MeasPro.Key.ToString()));
        }

        public void PreviewUpdateDangerHigh(double x, double y)
        {
            if (IsLoaded)
            {
                SpectrumLimitSetup spectrum = (ss.MeasPro.Measurement as ArrayMeasurementSetup).Limits;
                if (spectrum == null)
                    return;
                if (spectrum.DangerHigh != null)
                {
                    // Scales x over a width of 800 to an index, clamped to the last element. For
                    // example, with 400 values, x = 200 gives 0.25 × 400 = 100, and x = 900 gives
                    // 450, clamped to 399. Convert.ToInt32 rounds half to even, so x = 1 gives
                    // 0.5, which becomes index 0.
                    int index = Math.Min(Convert.ToInt32((x / 800) * spectrum.DangerHigh.LimitData.Length), spectrum.DangerHigh.LimitData.Length - 1);
                    // Writes straight into the setup's DangerHigh array without touching the cache
                    // or the preview flag.
                    spectrum.DangerHigh.LimitData[index] = (float) y;
                }
            }
         }
     }
}
