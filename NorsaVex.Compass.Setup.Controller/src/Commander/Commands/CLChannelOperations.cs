/*
 * Undoable commands that change a channel's type or index or detach it from its machine, plus an
 * abstract base for commands that switch a channel's task. Each command reads the current value in
 * Execute, so Undo can write it back, and Redo writes the new value again; Undo therefore needs a
 * prior Execute. The delete command first runs one machine-state delete command per state through
 * Ctrl.Commander and only then clears the channel's machine link. The task handler base holds the
 * channel, the new task and an optional type or filter. It offers helpers that move primary
 * measurements between a channel and a task, assign filters, and resolve main, secondary,
 * auxiliary, connected and neighbouring channels from parameters and owners.
 */
using System;
using NorsaVex.Compass.Setup.XmlTransmitter;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.Controller.Commander.DesCommands;
using NorsaVex.Compass.Setup.DataModel.LookupLists;

namespace NorsaVex.Compass.Setup.Controller.Commander.Commands
{
  public class SetChannelType : CLCommandBase
  {
    private CLChannel channel;
    private EChannelType newtyp;
    private EChannelType oldtyp;

    public SetChannelType(CLChannel chn, EChannelType typ)
    {
      channel = chn;
      newtyp = typ;
    }

    public override int Execute()
    {
      // The old type is read when the command runs, not when it is built, so Undo restores
      // whatever the channel held just before this Execute.
      oldtyp = channel.ChannelType;
      channel.ChannelType = newtyp;
      return 0;
    }

    public override int Undo()
    {
      channel.ChannelType = oldtyp;
      return 0;
    }

    public override int Redo()
    {
      // Redo does not capture the old type again, so the value saved by the first Execute stays
      // the one Undo restores.
      channel.ChannelType = newtyp;
      return 0;
    }
  }

  /// <summary>
  /// Detaches a channel by clearing its Machine link, and Undo reattaches it to the machine passed
  /// in at construction.
  /// </summary>
  public class CLDeleteChannelCommand
	  : CLCommandBase
  {
    CLMachine Machine; // Machine owning the channel
    CLChannel Channel; // The channel to be deleted

    public CLDeleteChannelCommand(CLMachine machine, CLChannel channel)
    {
      Machine = machine;
      Channel = channel;           
    }

    public override int Execute()
    {
      // Remove any machine state layer objects owned by this channel. If state is not removed by command and it has layout objects in view, exception is thrown
      foreach (CLMachineState mstat in Channel.MachineStateList)
        if ( mstat != null)
          Ctrl.Commander.ExecuteCommand(new CLDeleteMachineStateCommand(Channel, mstat));

      // Undo below restores only this link; the machine states were deleted as separate commands
      // through the commander.
      Channel.Machine = null;
      return 0;
    }

    public override int Undo()
    {
      Channel.Machine = Machine;
      return 0;
    }

    public override int Redo()
    {
      // Redo reruns Execute in full, so any machine states the channel has at redo time are
      // deleted again through new commands.
      return Execute();
    }
  }


  public class SetChannelIndex : CLCommandBase
  {
    private CLChannel channel;
    private int newidx;
    private int oldidx;

    public SetChannelIndex(CLChannel chn, int idx)
    {
      channel = chn;
      newidx = idx;
    }

    public override int Execute()
    {
      // As with the type command, the index is captured at execute time so Undo returns the
      // channel to its position just before this run.
      oldidx = channel.Index;
      channel.Index = newidx;
      return 0;
    }

    public override int Undo()
    {
      channel.Index = oldidx;
      return 0;
    }

    public override int Redo()
    {
      channel.Index = newidx;
      return 0;
    }
  }


  /// <summary>
  /// Base for task-switching commands; its own Execute changes nothing and returns -1, so the real
  /// work comes from a subclass's override using the helpers below.
  /// </summary>
  abstract public class CLTaskHandler
  : CLCommandBase
  {

    /// <summary>
    /// Records which filter family LoadFilterMeasurement looked up, and is compared with the
    /// measurement's filter-type lookup id "ISO" or "Var".
    /// </summary>
    public enum EFilterType
    {
      None = 0,
      ISO = 1,
      Var = 2
    };

    protected CLChannel Channel;
    protected CLChannel NewTask;
    protected XLLookupItem NewType;
    protected CLPrimaryMeasurement NewFilter;

    public CLTaskHandler(CLChannel channel, CLChannel newTask)
    {
      Initialize(channel, newTask, null, null);
    }

    public CLTaskHandler(CLChannel channel, CLChannel newTask, XLLookupItem newType)
    {
      Initialize(channel, newTask, newType, null);
    }

    public CLTaskHandler(CLChannel channel, CLChannel newTask, CLPrimaryMeasurement newFilter)
    {
      Initialize(channel, newTask, null, newFilter);
    }


    /// <summary>
    /// Each constructor passes null for the argument it does not take, so the constructors set at
    /// most one of NewType and NewFilter.
    /// </summary>
    public void Initialize(CLChannel channel, CLChannel newTask, XLLookupItem newType, CLPrimaryMeasurement newFilter)
    {
      Channel = channel;
      NewTask = newTask;
      NewType = newType;
      NewFilter = newFilter;
    }

    public override int Execute()
    {
      return -1;
    }

    /// <summary>
    /// Moves each primary measurement of NewTask that has a ChannelTask reference parameter into
    /// Channel and points that parameter at NewTask. Elements of other kinds, or without the
    /// parameter, stay where they are. Placement starts at index and continues through consecutive
    /// slots until a slot is found occupied. After that, every remaining measurement is moved with
    /// -1.
    /// </summary>
    protected void MoveMeasurements(int index)
    {
      CLReferenceParameter parameter = null;
      bool allUsed = false;

      // All measurements including existing one
      for (int i = 0; i < NewTask.ElementList.Count; i++)
      {
        CLPrimaryMeasurement measurement = NewTask.ElementList[i] as CLPrimaryMeasurement;
        if (measurement == null)
          continue;

        parameter = measurement.ParameterList[EPrimaryMeasurementParameterNames.ChannelTask] as CLReferenceParameter;
        if (parameter == null)
          continue;

        parameter.Reference = NewTask;

        // The target slot is checked before each move, and once one is occupied allUsed stays
        // true. For example, with index 2, empty slots 2 and 3 and an occupied slot 4, the first
        // two measurements go to 2 and 3 and the rest get -1.
        if (!allUsed && Channel.ElementList[index] != null)
          allUsed = true;

        if (!allUsed)
          Channel.Move(measurement, index++);
        else
          Channel.Move(measurement, -1);
      }
    }

    /// <summary>
    /// Reverses MoveMeasurements for Channel's measurements whose ChannelTask reference is NewTask.
    /// Each one loses its pool blocks, has its reference cleared and is moved into NewTask at
    /// positions 0, 1, 2 and on, in the order they appear in Channel.
    /// </summary>
    protected void RemoveMeasurements()
    {
      CLReferenceParameter parameter = null;
      int index = 0;

      // All current channel measurements, including old ones
      for (int i = 0; i < Channel.ElementList.Count; i++)
      {
        CLPrimaryMeasurement measurement = Channel.ElementList[i] as CLPrimaryMeasurement;
        if (measurement == null)
          continue;

        parameter = measurement.ParameterList[EPrimaryMeasurementParameterNames.ChannelTask] as CLReferenceParameter;
        if (parameter == null)
          continue;

        // Move old measurements from channel to task ad delete any filters
        if (parameter.Reference == NewTask)
        {
          // The pool-block removal is executed directly here, not through Ctrl.Commander as the
          // machine-state deletes above are.
          new CLRemoveAllPoolBlocksCommand(measurement).Execute();
          parameter.Reference = null;
          NewTask.Move(measurement, index++);
        }
      }
    }

    /// <summary>
    /// Replaces any existing moving filter of meas with filter, and does nothing when either
    /// argument is null.
    /// </summary>
    public static void LoadFilterMeasurement(CLPrimaryMeasurement meas, CLPrimaryMeasurement filter)
    {
      if ( meas == null || filter == null)
        return;

      // Remove old filter, if measurement has one
      if (CLFilterHandler.GetMoving_Filter(meas) != null)
        new CLRemoveFilterCommand(meas).Execute();
      
      // Assign new filter for filtered measurement
      new CLAssignFilterCommand(meas, filter).Execute();
    }

    /// <summary>
    /// Picks the filter family from newType's channel flags. ISO is tested first, so a type
    /// carrying both flags is treated as ISO. The method returns without change when neither flag
    /// is set, when the measurement has no filter-type parameter, or when its lookup id already
    /// matches the family. Otherwise it assigns the first filter found.
    /// </summary>
    public static void LoadFilterMeasurement(CLPrimaryMeasurement meas, XLLookupItem newType)
    {
      if (meas == null)
        return;

      EFilterType filterType = EFilterType.None;
      System.Collections.ArrayList filters = null;

      // Check channel's task type
      if (CLChannel.ChannelFlags(newType, EChannelFlags.ISOTask))
      {
        filterType = EFilterType.ISO;
        filters = CLFilterHandler.FindISOFilters(meas);
      }
      else if (CLChannel.ChannelFlags(newType, EChannelFlags.VarTask))
      {
        filterType = EFilterType.Var;
        filters = CLFilterHandler.FindVarFilters(meas);
      }

      if (filters == null)
        return;

      // We require that measurement has a filter type
      CLLookupParameter measFilterType = CLFilterHandler.GetMoving_FilterType(meas);
      if (measFilterType == null)
        return;

      // Check if measurement has already what it needs
      if ((measFilterType.LookupId == "ISO" && filterType == EFilterType.ISO) ||
         (measFilterType.LookupId == "Var" && filterType == EFilterType.Var))
        return;

      // This is reached only after a flag matched but no filter of that family was found, and the
      // measurement's filter type differs from it.
      if (filters.Count < 1)
        throw new Exception(string.Format("{0}: Not enough filters for {1} in measurement {2}!", "LoadFilterMeasurement()", newType.UserInterface, meas.FullName));

      // Assign first filter of the specific type to measurement
      LoadFilterMeasurement(meas, filters[0] as  CLPrimaryMeasurement);

    }

    /// <summary>
    /// Returns the item keyed "DefaultItem" from the lookup list of the task's Type parameter, or
    /// null if there is no task or the parameter is not a lookup parameter.
    /// </summary>
    protected XLLookupItem FindDefaultChannelType(CLChannel task)
    {
      if (task == null)
        return null;

      CLLookupParameter defaultItemList = task.ParameterList[EChannelParameterNames.Type] as CLLookupParameter;
      if (defaultItemList == null)
        return null;

      return defaultItemList.LookupList.GetItem(null, "DefaultItem");
    }


    /// <summary>
    /// The list name is built from the type's item id, so an ItemID of "Pump" gives
    /// "Pump_SecTasks". The auxiliary list name below is fixed and ignores newType.
    /// </summary>
    public static string FindSecTaskLookupList(XLLookupItem newType)
    {
      return newType.ItemID + "_SecTasks";
    }

    public static string FindAuxTaskLookupList(XLLookupItem newType)
    {
      return "Vibration_AuxTasks";
    }

    /// <summary>
    /// These are the logic-index tabs that FindChannelByIndex and FindChannelTaskByIndex search
    /// under.
    /// </summary>
    protected static readonly int CHANNELNODETAB = 1;
    protected static readonly int CHANNELTASKNODETAB = 91;

    public static string FindEmptySecTaskLookupList()
    {
      return "EmptyChannel_NoTasks";
    }

    public static string FindEmptyAuxTaskLookupList()
    {
      return "EmptyChannel_NoTasks";
    }

    public static CLIndexReferenceParameter GetConnectedChannelParameter(CLChannel elem)
    {
      if (elem == null)
        return null;
      return elem.ParameterList[EChannelParameterNames.FilterSensorChannel] 
        as CLIndexReferenceParameter;
    }

    public static CLChannel GetConnectedChannel(CLChannel elem)
    {
      CLIndexReferenceParameter param = GetConnectedChannelParameter(elem);
      if (param == null)
        return null;

      return param.Reference as CLChannel;
    }

    /// <summary>
    /// Reads the referenced channel's ChannelIndex parameter at this reference's NodeTab. It
    /// returns 0 when the parameter or its reference is missing, so 0 also means no connected
    /// channel.
    /// </summary>
    public static int GetConnectedChannelIndex(CLChannel elem)
    {
      CLIndexReferenceParameter param = GetConnectedChannelParameter(elem);
      if (param == null)
        return 0;
      if (param.Reference == null)
        return 0;
      return param.Reference.ParameterList[EChannelParameterNames.ChannelIndex].NodeTabs[param.NodeTab];
    }


    public static CLChannelTaskReferenceParameter GetMainChannelTaskParameter(CLChannel elem)
    {
      if (elem == null)
        return null;
      return elem.ParameterList[EChannelParameterNames.MainTask]
        as CLChannelTaskReferenceParameter;
    }
    public static CLChannel GetMainChannelTask(CLChannel elem)
    {
      CLChannelTaskReferenceParameter param = GetMainChannelTaskParameter(elem);
      if (param == null)
        return null;

      return param.Reference as CLChannel;
    }
    public static int GetMainChannelTaskIndex(CLChannel elem)
    {
      CLChannelTaskReferenceParameter param = GetMainChannelTaskParameter(elem);
      if (param == null)
        return 0;
      if (param.I == 0)
        return (param as CLIndexReferenceParameter).GetSavedReferenceIndex();
      return param.I;
    }


    public static CLChannelTaskReferenceParameter GetSecChannelTaskParameter(CLChannel elem)
    {
      if (elem == null)
        return null;
      return elem.ParameterList[EChannelParameterNames.SecTask]
        as CLChannelTaskReferenceParameter;
    }
    public static CLChannel GetSecChannelTask(CLChannel elem)
    {
      CLChannelTaskReferenceParameter param = GetSecChannelTaskParameter(elem);
      if (param == null)
        return null;

      return param.Reference as CLChannel;
    }

    public static int GetSecChannelTaskIndex(CLChannel elem)
    {
      CLChannelTaskReferenceParameter param = GetSecChannelTaskParameter(elem);
      if (param == null)
        return 0;
      if (param.I == 0)
        return (param as CLIndexReferenceParameter).GetSavedReferenceIndex();
      return param.I;
    }

    public static CLChannelTaskReferenceParameter GetAuxChannelTaskParameter(CLChannel elem)
    {
      if (elem == null)
        return null;
      return elem.ParameterList[EChannelParameterNames.AuxTask]
        as CLChannelTaskReferenceParameter;
    }
    public static CLChannel GetAuxChannelTask(CLChannel elem)
    {
      CLChannelTaskReferenceParameter param = GetAuxChannelTaskParameter(elem);
      if (param == null)
        return null;

      return param.Reference as CLChannel;
    }
    public static int GetAuxChannelTaskIndex(CLChannel elem)
    {
      CLChannelTaskReferenceParameter param = GetAuxChannelTaskParameter(elem);
      if (param == null)
        return 0;
      if (param.I == 0)
        return (param as CLIndexReferenceParameter).GetSavedReferenceIndex();
      return param.I;
    }

    /// <summary>
    /// A channel flagged RightCh gets the next element in its owner's list, and one flagged LeftCh
    /// gets the previous one. RightCh is checked first, so a channel at index 3 with both flags
    /// returns element 4.
    /// </summary>
    public static CLChannel GetNeighbourChannel(CLChannel elem)
    {
      if (elem == null)
        return null;

      CLElementBase smm = elem.Owner as CLElementBase;
      if (smm == null)
        return null;

      if (elem.ChannelFlags(EChannelFlags.RightCh))
        return smm.ElementList[elem.Index + 1] as CLChannel;

      if (elem.ChannelFlags(EChannelFlags.LeftCh))
        return smm.ElementList[elem.Index - 1] as CLChannel;

      return null;
    }

    /// <summary>
    /// Climbs the Owner chain to the nearest CLSMM, then finds the parameter with this logic index
    /// under the task tab and returns its owning channel. An index of 0 or less returns null, which
    /// matches the 0 that the index getters above return for no reference.
    /// </summary>
    public static CLChannel FindChannelTaskByIndex(CLElementBase elem, int index)
    {
      if (elem == null || index <= 0)
        return null;

      while (elem != null && !(elem is CLSMM))
        elem = elem.Owner as CLElementBase;

      if (elem == null)
        return null;

      CLParameterBase parameter = elem.FindParameterByLogicIndex(CHANNELTASKNODETAB, index);
      if (parameter == null)
        return null;

      return parameter.Owner as CLChannel;
    }


    /// <summary>
    /// Same search as FindChannelTaskByIndex, but under the channel tab.
    /// </summary>
    public static CLChannel FindChannelByIndex(CLElementBase elem, int index)
    {
      if (elem == null || index <= 0)
        return null;

      while (elem != null && !(elem is CLSMM))
        elem = elem.Owner as CLElementBase;

      if (elem == null)
        return null;

      CLParameterBase parameter = elem.FindParameterByLogicIndex(CHANNELNODETAB, index);
      if (parameter == null)
        return null;

      return parameter.Owner as CLChannel;
    }


  }

}
