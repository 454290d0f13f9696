/*
 * Holds the settings of an analyzer light plot: line count, frequency range, spectrum detector,
 * harmonic filter and a live-capture flag. Serialization writes a version number and the four
 * settings by name. The deserializing constructor reads them back when the stored version is at
 * least 1, and otherwise uses the same defaults as the public constructor. Only the
 * CaptureLiveData setter raises AnalyzerLightPlotModelChangedEvent, with an on or off plot
 * command; the other setters just store their value.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using NorsaVex.Compass.DataCollector;
using log4net;

namespace NorsaVex.Compass.DataModel.Plot
{
  [Serializable]
  public class AnalyzerLightPlotModel : System.Runtime.Serialization.ISerializable, System.Runtime.Serialization.IDeserializationCallback, ICloneable
  {
    /// <summary>
    /// GetObjectData writes this as "version"; the deserializing constructor reads the four
    /// settings only when the stored value is 1 or more.
    /// </summary>
    private readonly int version = 1;

    private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(AnalyzerLightPlotModel));

    /// <summary>
    /// unfiltered, first and second are 0, 1 and 2, and Unfiltered, First and Second are aliases of
    /// them. FIRST, Off and SECOND are separate values 1000 to 1002, so FIRST and First do not
    /// compare equal.
    /// </summary>
    public enum Harmonics
    {
      unfiltered,
      first,
      second,
      // Names the plots (010) use.
      FIRST = 1000,
      First = first,
      Off = 1001,
      SECOND = 1002,
      Second = second,
      Unfiltered = unfiltered,
    }

    /// <summary>
    /// GetObjectData does not write this field, so a deserialized instance starts with false.
    /// </summary>
    private bool captureLiveData;
    private string onlineLines;
    private int onlineFreqRange;
    private string onlineSpectrumDetector;
    private Harmonics harmonic;

    public AnalyzerLightPlotModel() : base()
    {
      this.onlineLines = "400";
      this.onlineFreqRange = 1000;
      this.onlineSpectrumDetector = "rms";
      this.harmonic = Harmonics.unfiltered;
    }

    protected AnalyzerLightPlotModel(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
    {
      logger.Debug("Deserialization AnalyzerLightPlotModel");
      // SerializationInfo.GetInt32 throws a SerializationException if no "version" entry was
      // stored.
      int v = info.GetInt32("version");
      if (v >= 1)
      {
        this.onlineLines = info.GetString("onlineLines");
        this.onlineFreqRange = info.GetInt32("onlineFreqRange");
        this.onlineSpectrumDetector = info.GetString("onlineSpectrumDetector");
        this.harmonic = (Harmonics)(info.GetValue("harmonic", typeof(Harmonics)));
      }
      else
      {
        this.onlineLines = "400";
        this.onlineFreqRange = 1000;
        this.onlineSpectrumDetector = "rms";
        this.harmonic = Harmonics.unfiltered;
      }
    }

    public object Clone()
    {
      // MemberwiseClone copies fields shallowly, including the event's delegate, so the clone's
      // CaptureLiveData setter notifies the same subscribers.
      return this.MemberwiseClone() as AnalyzerLightPlotModel;
    }

    void System.Runtime.Serialization.IDeserializationCallback.OnDeserialization(object sender)
    {
    }

    public virtual void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
    {
      info.AddValue("version", this.version);
      info.AddValue("onlineFreqRange", this.onlineFreqRange);
      info.AddValue("onlineLines", this.onlineLines);
      info.AddValue("onlineSpectrumDetector", this.onlineSpectrumDetector);
      info.AddValue("harmonic", this.harmonic);
    }

    public bool CaptureLiveData
    {
      get { return this.captureLiveData; }
      set
      {
        this.captureLiveData = value;
        if (value)
          OnAnalyzerLightPlotModelChangedEvent(PlotModel.plotCommands.CaptureLiveDataOnCommand);
        else
          OnAnalyzerLightPlotModelChangedEvent(PlotModel.plotCommands.CaptureLiveDataOffCommand);
      }
    }

    public string OnlineLines
    {
      get { return this.onlineLines; }
      set { this.onlineLines = value; }
    }

    public int OnlineFreqRange
    {
      get { return this.onlineFreqRange; }
      set { this.onlineFreqRange = value; }
    }

    public string OnlineSpectrumDetector
    {
      get { return this.onlineSpectrumDetector; }
      set { this.onlineSpectrumDetector = value; }
    }

    public Harmonics Harmonic
    {
      get { return this.harmonic; }
      set
      {
        this.harmonic = value;
      }
    }

    private void OnAnalyzerLightPlotModelChangedEvent(PlotModel.plotCommands cmd)
    {
      logger.Debug("PlotModelChanged: " + cmd.ToString());
      if (this.AnalyzerLightPlotModelChangedEvent != null)
        this.AnalyzerLightPlotModelChangedEvent.Invoke(cmd);
    }
    public event PlotModel.delegateForPlotSettingsChanged AnalyzerLightPlotModelChangedEvent;
  }
}
