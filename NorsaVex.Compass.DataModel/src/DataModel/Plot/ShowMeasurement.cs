/*
 * Holds the display settings of one measurement in a plot: visibility, alarm-limit and snapshot
 * display, linear and log scale overrides, a range and role flags. These are serialized by name.
 * Assigning the measurement starts resolving its parent machine through a ParentMachineProvider,
 * either at once or later through a loaded callback. Once the machine is resolved, MachineKey is
 * set, and if a PlotModel parent is attached, a hidden ShowMeasurement for the machine is added to
 * it. Some setters notify the parent PlotModel with a plot command so it can react; others only
 * store the value.
 */
using System;
using System.Runtime.Serialization;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using log4net;

namespace NorsaVex.Compass.DataModel.Plot
{
  /// <summary>
  /// Contains objects indicating if snapshot and alarmlimits should be shown together
  /// with a measurementObject.
  /// </summary>
  [Serializable]
  public class ShowMeasurement : ISerializable, ICloneable
  {
    //================================================================================
    //========================= fields 
    //================================================================================
    private static ILog Log = LogManager.GetLogger(typeof(ShowMeasurement));
    /// <summary>
    /// This provider is replaced on each resolution attempt; the previous one is unregistered
    /// first, so its loaded callback no longer reaches this instance.
    /// </summary>
    private ParentMachineProvider parentMachineProvider;

    //================================================================================
    //===================== Constructors
    //================================================================================
    public ITreeElement Measurement 
    {
      get
      {
        return measurement;
      }
      set
      {
        // Each assignment restarts parent machine resolution, so the value must be non-null,
        // because InitializeMachineNodeKey reads its PlotKey.
        measurement = value;
        InitializeMachineNodeKey();
      }
    }

    private ITreeElement measurement;
    private bool visible = true;
    private bool showAlarmLimits = false;
    private bool showProfileAlarmLimits = false;
    private bool showSnapShot = false;
    private string snapshotFilename = null;
    private bool manualOverrideLin = false;
    private bool manualOverrideLog = false;
    /// <summary>
    /// Scale values default to 1.0; the deserializing constructor can overwrite them from the
    /// stream.
    /// </summary>
    private double scaleMaxLin = 1.0;
    private double scaleMinLin = 1.0;
    private double scaleMaxLog = 1.0;
    private double scaleMinLog = 1.0;
    private bool isOperatingCondition = false;
    private bool isConstraint = false;
    /// <summary>
    /// The full double range is the default, so no limit applies until a value is set or read from
    /// the stream.
    /// </summary>
    private double rangeMax = double.MaxValue;
    private double rangeMin = double.MinValue;
    private bool isUsedForInterpolation = false;
    /// <summary>
    /// This stays null until something outside assigns the Parent property. While it is null,
    /// setters only store values and no machine entry is added to a plot.
    /// </summary>
    private PlotModel parent = null;
    private ITreeElement parentMachine;

    /// <summary>
    /// ShowMeasuremnt.
    /// </summary>
    /// <param name="n">The measurement node.</param>
    public ShowMeasurement(ITreeElement n)
    {
      // Runs machine resolution. Parent is still null here, so a machine found at once only sets
      // ParentMachine and MachineKey and adds no plot entry.
      this.Measurement = n;
      showAlarmLimits = false;
    }

    public object Clone()
    {
      // This is a shallow copy: the clone shares Measurement, Parent, parentMachineProvider and
      // parentMachine with this instance and copies the value fields.
      return MemberwiseClone() as ShowMeasurement;
    }

    /// <summary>
    /// Deserialize.
    /// </summary>
    /// <param name="info"></param>
    /// <param name="context"></param>
    protected ShowMeasurement(SerializationInfo info, StreamingContext context)
    {
      // The setter restarts parent machine resolution from the restored measurement.
      this.Measurement = (ITreeElement)info.GetValue("measurement", typeof(ITreeElement));
      showAlarmLimits = info.GetBoolean("showAlarmLimits");
      showSnapShot = info.GetBoolean("showSnapShot");
      snapshotFilename = info.GetString("snapshotFilename");
      try
      {
        // A stream without this name throws SerializationException, and SnapShotServerName then
        // stays null.
        this.SnapShotServerName = info.GetString("SnapShotServerName");
      }
      catch (SerializationException)
      {
        // This is an upward compability issue. Ignore this if upward.
      }
      try
      {
        // These values are read as one group. If any name is missing, the catch resets the flags
        // and range, but scale values keep whatever was read before the failure or their 1.0
        // defaults.
        manualOverrideLin = info.GetBoolean("manualOverrideLin");
        scaleMaxLin = info.GetDouble("scaleMaxLin");
        scaleMinLin = info.GetDouble("scaleMinLin");
        manualOverrideLog = info.GetBoolean("manualOverrideLog");
        scaleMaxLog = info.GetDouble("scaleMaxLog");
        scaleMinLog = info.GetDouble("scaleMinLog");
        isOperatingCondition = info.GetBoolean("isOperatingCondition");
        isConstraint = info.GetBoolean("isConstraint");
        rangeMax = info.GetDouble("rangeMax");
        rangeMin = info.GetDouble("rangeMin");
        isUsedForInterpolation = info.GetBoolean("isUsedForInterpolation");
      }
      catch
      {
        manualOverrideLin = false;
        manualOverrideLog = false;
        isOperatingCondition = false;
        isConstraint = false;
        rangeMax = double.MaxValue;
        rangeMin = double.MinValue;
        isUsedForInterpolation = false;
      }

      try
      {
        // Parent is null during deserialization, so this setter only stores the value.
        Visible = info.GetBoolean("Visible");
      }
      catch
      {
        Visible = true;
      }

      try
      {
        showProfileAlarmLimits = info.GetBoolean("showProfileAlarmLimits");
      }
      catch
      {
        showProfileAlarmLimits = false;
      }
    }

    /// <summary>
    /// Serialize.
    /// </summary>
    /// <param name="info"></param>
    /// <param name="context"></param>
    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      // These names must match the ones read by the deserializing constructor. MachineKey,
      // CurrentMachineState and Parent are not written.
      info.AddValue("measurement", Measurement);
      info.AddValue("showAlarmLimits", showAlarmLimits);
      info.AddValue("showSnapShot", showSnapShot);
      info.AddValue("SnapShotServerName", SnapShotServerName);
      info.AddValue("snapshotFilename", snapshotFilename);
      info.AddValue("manualOverrideLin", manualOverrideLin);
      info.AddValue("scaleMaxLin", scaleMaxLin);
      info.AddValue("scaleMinLin", scaleMinLin);
      info.AddValue("manualOverrideLog", manualOverrideLog);
      info.AddValue("scaleMaxLog", scaleMaxLog);
      info.AddValue("scaleMinLog", scaleMinLog);
      info.AddValue("isOperatingCondition", isOperatingCondition);
      info.AddValue("isConstraint", isConstraint);
      info.AddValue("rangeMax", rangeMax);
      info.AddValue("rangeMin", rangeMin);
      info.AddValue("isUsedForInterpolation", isUsedForInterpolation);
      info.AddValue("Visible", Visible);
      info.AddValue("showProfileAlarmLimits", showProfileAlarmLimits);
    }

    /// <summary>
    /// ShowAlarmLimits.
    /// </summary>
    public bool ShowAlarmLimits
    {
      get
      {
        return showAlarmLimits;
      }
      set
      {
        // The parent is notified only on a real change, so setting the same value again raises
        // nothing.
        if (showAlarmLimits != value)
        {
          showAlarmLimits = value;
          if (Parent != null)
          {
            // If ShowMeasurement setting changed,
            // change of format must be notified.
            Parent.raisePlotModelChanged(
              PlotModel.plotCommands.showLimitsCommand);
          }
        }
      }
    }

    /// <summary>
    /// Show profile alarm limits.
    /// </summary>
    public bool ShowProfileAlarmLimits
    {
      get
      {
        return showProfileAlarmLimits;
      }
      set
      {
        // Profile limits use the same showLimitsCommand as ordinary alarm limits.
        if (showProfileAlarmLimits != value)
        {
          showProfileAlarmLimits = value;
          if (Parent != null)
          {
            // If ShowMeasurement setting changed,
            // change of format must be notified.
            Parent.raisePlotModelChanged(
              PlotModel.plotCommands.showLimitsCommand);
          }
        }
      }
    }

    /// <summary>
    /// Parent
    /// </summary>
    internal PlotModel Parent
    {
      get
      {
        return parent;
      }
      set
      {
        // Setting the parent neither notifies it nor resolves the machine.
        parent = value;
      }
    }

    /// <summary>
    /// ShowSnapShot
    /// </summary>
    public bool ShowSnapShot
    {
      get
      {
        return showSnapShot;
      }
      set
      {
        // The snapshot flag notifies only when the value changes, with showSnapShotCommand.
        if (showSnapShot != value)
        {
          showSnapShot = value;
          if (Parent != null)
          {
            Parent.raisePlotModelChanged(
              PlotModel.plotCommands.showSnapShotCommand);
          }
        }
      }
    }

    /// <summary>
    /// Visible, if not visible it should not be drawns.
    /// </summary>
    public bool Visible
    {
      get
      {
        return visible;
      }
      set
      {
        // A visibility change notifies the parent with showMeasurementsCommand.
        if (visible != value)
        {
          visible = value;
          if (Parent != null)
          {
            Parent.raisePlotModelChanged(
              PlotModel.plotCommands.showMeasurementsCommand);
          }
        }
      }
    }

    /// <summary>
    /// FileName
    /// </summary>
    public string SnapShotFileName
    {
      get
      {
        return snapshotFilename;
      }
      set
      {
        // Unlike the flag setters, this raises loadSnapShotCommand on every assignment, even when
        // the file name is the same.
        snapshotFilename = value;
        if (Parent != null)
        {
          Parent.raisePlotModelChanged(
            PlotModel.plotCommands.loadSnapShotCommand);
        }
      }
    }

    /// <summary>
    /// ManualOverrideLin
    /// </summary>
    public bool ManualOverrideLin
    {
      get
      {
        return manualOverrideLin;
      }
      set
      {
        // The override and scale setters store values without notifying the parent.
        manualOverrideLin = value;
      }
    }

    /// <summary>
    /// ScaleMaxLin
    /// </summary>
    public double ScaleMaxLin
    {
      get
      {
        return scaleMaxLin;
      }
      set
      {
        scaleMaxLin = value;
      }
    }

    /// <summary>
    /// ScaleMinLin
    /// </summary>
    public double ScaleMinLin
    {
      get
      {
        return scaleMinLin;
      }
      set
      {
        scaleMinLin = value;
      }
    }

    /// <summary>
    /// ManualOverrideLog
    /// </summary>
    public bool ManualOverrideLog
    {
      get
      {
        return manualOverrideLog;
      }
      set
      {
        manualOverrideLog = value;
      }
    }

    /// <summary>
    /// ScaleMaxLog
    /// </summary>
    public double ScaleMaxLog
    {
      get
      {
        return scaleMaxLog;
      }
      set
      {
        scaleMaxLog = value;
      }
    }

    /// <summary>
    /// ScaleMinLog
    /// </summary>
    public double ScaleMinLog
    {
      get
      {
        return scaleMinLog;
      }
      set
      {
        scaleMinLog = value;
      }
    }

    public bool IsOperatingCondition
    {
      get
      {
        return isOperatingCondition;
      }
      set
      {
        // This flag is stored without notifying the parent.
        isOperatingCondition = value;
      }
    }

    public bool IsConstraint
    {
      get
      {
        return isConstraint;
      }
      set
      {
        // This setter notifies the parent on every assignment, even when the value does not
        // change.
        isConstraint = value;
        if (Parent != null)
        {
          Parent.raisePlotModelChanged(
            PlotModel.plotCommands.showMeasurementsCommand);
        }
      }
    }

    public bool IsUsedForInterpolation
    {
      get
      {
        return isUsedForInterpolation;
      }
      set
      {
        // This also notifies on every assignment, with showMeasurementsCommand.
        isUsedForInterpolation = value;
        if (Parent != null)
        {
          Parent.raisePlotModelChanged(
          PlotModel.plotCommands.showMeasurementsCommand);
        }
      }
    }

    public double RangeMax
    {
      get
      {
        return rangeMax;
      }
      set
      {
        // The range setters do not notify, and nothing here keeps RangeMin at or below RangeMax.
        rangeMax = value;
      }
    }

    public double RangeMin
    {
      get
      {
        return rangeMin;
      }
      set
      {
        rangeMin = value;
      }
    }

    /// <summary>
    /// The ducktape over the readonly's in the LiveDataProvider.
    /// </summary>
    public string SnapShotServerName { get; set; }

    /// <summary>
    /// Used when you want to force a resolve of ParentMachine.
    /// Used only by PLformat.
    /// </summary>
    public void ForceUpdateParentMachine()
    {
      // This uses the same guard as the ParentMachine getter but logs the header first. It does
      // nothing for a non-primary measurement, when a machine is already known, or when no
      // provider exists because InitializeMachineNodeKey returned early.
      if (Measurement.PlotKey.IsPrimaryMeasurement && parentMachine == null && parentMachineProvider != null)
      {
        Log.InfoFormat("Forced Update of Parent Machine for Measurement: {0}", Measurement.HeaderString);
        ParentMachine = parentMachineProvider.GetParentMachine();
      }
    }

    /// <summary>
    /// Use this to get information on parent machine, e.g. when changing 
    /// measurement to other machine.
    /// </summary>
    private ITreeElement ParentMachine
    {
      get
      {
          // Resolution is lazy: the provider is asked again whenever no machine is known yet, and
          // a null answer leaves MachineKey null.
          if (Measurement.PlotKey.IsPrimaryMeasurement && parentMachine == null && parentMachineProvider != null)
          {
              ParentMachine = parentMachineProvider.GetParentMachine();
          }
        return parentMachine;
      }
      set
      {
          // This keeps MachineKey in step with the machine: the machine's PlotKey, or null when
          // there is no machine.
          parentMachine = value;
          if (parentMachine != null)
          {
              MachineKey = parentMachine.PlotKey;
          }
          else
              MachineKey = null;
      }
    }
      
    /// <summary>
    /// Is that safe? Forcject the measurementkey for future uniqueness.
    /// </summary>
    public NodeKey MachineKey { get; set; }

    public string CurrentMachineState { get; set; }

    //================================================================================
    //========================= Member Methods
    //================================================================================
    private void InitializeMachineNodeKey()
    {
      // Only primary measurements outside the safety system get a parent machine. For the others,
      // the provider, parentMachine and MachineKey stay as they were.
      if (!Measurement.PlotKey.IsPrimaryMeasurement || CompassData.SafetySystem(Measurement.PlotKey))
      {
        return;
      }
        // Resolution is first tried synchronously. If the provider is not loaded or returns no
        // machine, the code waits for the loaded event and forces the provider to update.
        if (!UpdateParentMachine())
        {
            parentMachineProvider.Register(new EventHandler(OnAnchestorsLoaded));
            parentMachineProvider.ForceUpdate();
        }
    }
      
    private bool UpdateParentMachine()
    {
      if (parentMachineProvider != null)
          parentMachineProvider.Unregister();

      // The new provider is built from the current measurement, so a reassigned measurement
      // resolves its own machine.
      parentMachineProvider = new ParentMachineProvider(Measurement);
      if (parentMachineProvider.IsLoaded)
      {
        ITreeElement tempParentMachine = parentMachineProvider.GetParentMachine();
        if (tempParentMachine != null)
        {
          // Assigning through the property also sets MachineKey.
          ParentMachine = tempParentMachine;
              // The machine is added as a hidden entry. The visible field is set directly, so the
              // Visible setter and its notification are skipped.
              if (Parent != null && Measurement.PlotKey.IsPrimaryMeasurement)
          Parent.AddInivisibleShowMeasurement(new ShowMeasurement(ParentMachine) { visible = false });
          return true;
        }
      }
      return false;
    }
      
    private void OnAnchestorsLoaded(object sender, EventArgs e)
    {
      if (parentMachineProvider != null)
      {
        // Unregistering first lets this instance handle at most one loaded event from the
        // provider. A null machine clears MachineKey and adds no plot entry.
        parentMachineProvider.Unregister();
        ParentMachine = parentMachineProvider.GetParentMachine();
             if (Parent != null && parentMachine != null && Measurement.PlotKey.IsPrimaryMeasurement)
          Parent.AddInivisibleShowMeasurement(new ShowMeasurement(parentMachine) { visible = false });
      }
    }
  }


}
