using System.Collections.Generic;
using System.Drawing;
using System.Text;
using XmlTransmitter = NorsaVex.Compass.Setup.XmlTransmitter;
using DataModel = NorsaVex.Compass.Setup.DataModel;

namespace NorsaVex.Compass.Setup.C6k_SetupReport
{
  /// <summary>
  /// Report data set for the machine hierarchy: plant, machine groups, machines, channels,
  /// measurements and machine states, plus a built-up machine-state limits table.
  /// </summary>
  internal class MachineDataSet : ReportDataSet
  {
    /// <summary>
    /// constructor
    /// </summary>
    /// <param name="startElement"></param>
    public MachineDataSet(DataModel.CLElementBase startElement)
      : base(startElement)
    {
    }

    /// <summary>
    /// Determines whether a specified element qualifies for inclusion in the report
    /// </summary>
    /// <param name="rptElement">RptElement the element to verify</param>
    /// <returns>bool</returns>
    public override bool ElementQualifies(RptElement rptElement)
    {
        DataModel.CLElementBase elem = rptElement.DataElement;

        // Types outside this list are excluded. Machines, channels and primary measurements must
        // also pass their own type checks below.
        bool elementQualifies = (elem is DataModel.CLPlant) || (elem is DataModel.CLMachineGroup) || (elem is DataModel.CLMachine) ||
                            (elem is DataModel.CLChannel) || (elem is DataModel.CLPrimaryMeasurement) ||
                            (elem is DataModel.CLMachineState) || (elem is DataModel.CLAdaptedMeasurement);

        if (elementQualifies)
        {
            // The typed overloads are private, so these calls go to them and do not recurse back
            // into this method.
            if (elem is DataModel.CLMachine)
                return this.ElementQualifies(elem as DataModel.CLMachine);
            if (elem is DataModel.CLChannel)
                return this.ElementQualifies(elem as DataModel.CLChannel);
            if (elem is DataModel.CLPrimaryMeasurement)
                return this.ElementQualifies(elem as DataModel.CLPrimaryMeasurement);
        }
        return elementQualifies;
    }

    /// <summary>
    /// machine qualifies provided not 'Default'
    /// </summary>
    /// <param name="machine"></param>
    /// <returns></returns>
    private bool ElementQualifies(DataModel.CLMachine machine)
    {
        if (machine.IsDefault)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// channel qualifies provided visible 
    /// </summary>
    /// <param name="channel"></param>
    /// <returns></returns>
    private bool ElementQualifies(DataModel.CLChannel channel)
    {
        if (!channel.Visible)
        {
            return false;
        }

        // Engine and gear channels are hidden even when visible.
        if (channel.ChannelFlags(XmlTransmitter.EChannelFlags.Engine))
        {
            return false;
        }

        if (channel.ChannelFlags(XmlTransmitter.EChannelFlags.Gear))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// measurement qualifies provided visible (hierarchy and resource)
    /// </summary>
    /// <param name="measurement"></param>
    /// <returns></returns>
    private bool ElementQualifies(DataModel.CLPrimaryMeasurement measurement)
    {
        // A measurement must be visible in both the resource view and the hierarchy view; either
        // flag false hides it.
        if (!measurement.ResVisible || !measurement.HierVisible)
        {
            return false;
        }

        return true;
    }
    
    /// <summary>
    /// Returns the sorter for the specified RptElement
    /// </summary>
    /// <param name="rptElement">the element to return the sorter for</param>
    /// <returns>the element sorter</returns>
    internal override IComparer<RptElement> GetElementSorter(RptElement rptElement)
    {
        DataModel.CLElementBase elem = rptElement.DataElement;

        //
        // the machine state measurements should remain in index order
        //   note: control limit measurements are already in this order as they are added in machine state order
        //
        if (elem != null)
            if (elem is DataModel.CLControllingMeasurement || elem is DataModel.CLMachineState || elem is DataModel.CLAdaptedMeasurement)
                return new ElementIndexSorter();

        return new ElementNameSorter();
    }

    /// <summary>
    /// retrieves the element path for a datamodel element
    /// </summary>
    /// <param name="elem"></param>
    /// <returns></returns>
    public override string GetElementPath(DataModel.CLElementBase elem)
    {
        // A null element gives an empty path rather than an exception.
        if (elem == null)
        {
            return string.Empty;
        }

        string separator = "/";
        string nodeName = elem.NodeName;
        // A node name ending in "x/2ma" would otherwise add an extra "/" and split the path, so
        // that slash becomes "h". For example "4x/2ma" becomes "4xh2ma".
        if (nodeName.EndsWith(@"x/2ma"))
        {
            nodeName = nodeName.Replace(@"x/2ma", @"xh2ma");
        }

        StringBuilder path = new StringBuilder(nodeName);

        // Walks up toward the plant, adding each ancestor in front. The plant itself is never part
        // of the path, so a channel gives "Group/Machine/Channel".
        while (!(elem is DataModel.CLPlant))
        {
            if (elem is DataModel.CLChannel)
            {
                // A channel's parent in the path is its machine, not its Owner.
                elem = (elem as DataModel.CLChannel).Machine;
            }
            else
            {
                // This cast throws if a non-plant element is not a CLMemberBase.
                elem = ((DataModel.CLMemberBase)elem).Owner as DataModel.CLElementBase;
            }

            if (elem == null || elem is DataModel.CLPlant)
            {
                break;
            }

            path.Insert(0, elem.NodeName + separator);
        }

        return path.ToString();
    }

    /// <summary>
    /// retrieves the 'active' state of the measurement
    /// </summary>
    /// <param name="meas"></param>
    /// <returns></returns>
    public override bool GetElementActive(DataModel.CLPrimaryMeasurement meas)
    {
        if (meas == null)
        {
            return false;
        }
        // A measurement hidden in the hierarchy counts as inactive, whatever the base class says.
        if (!meas.HierVisible)
        {
            return false;
        }

        return base.GetElementActive(meas);
    }

    /// <summary>
    /// Creates the extra parameters for the specified RptElement element.
    /// </summary>
    /// <param name="rptElement">the RptElement object</param>
    /// <returns>a list of extra parameters</returns>
    public override List<RptParameter> CreateExtraParameters(RptElement rptElement)
    {
        // add all derived parameters
        List<RptParameter> parameters = base.CreateExtraParameters(rptElement);

        // add the machine state parameters (limits added by legacy set method - for some reason)
        if (rptElement.DataElement is DataModel.CLMachine)
        {
            // Machine-state rows are built here because ParameterQualifies hides the
            // CLMachineState element's own parameters.
            parameters.AddRange(this.CreateMachineStateParameters(rptElement.DataElement as DataModel.CLMachine));
        }

        return parameters;
    }

    /// <summary>
    /// despatcher method to see if the parameter qualifies for inclusion into the report
    /// </summary>
    /// <param name="rptElement">the element</param>
    /// <param name="rptParameter">the parameter to test</param>
    /// <returns>true if the parameter should be shown in the report</returns>
    public override bool ParameterQualifies(RptElement rptElement, RptParameter rptParameter)
    {
        // see if the report element is a machine state measurement type
        if (rptElement.DataElement is DataModel.CLMachineState)
        {
            // not required - replaced by  constructed list of parameters.
            return false;
        }

        // see if the report element is an adapted measurement - remove the previous value parameter if so
        if (rptElement.DataElement is DataModel.CLAdaptedMeasurement)
        {
            // Adapted measurements keep all parameters except DeletePrevious.
            switch (rptParameter.Name)
            {
              case "DeletePrevious":
                return false;
            }
        }

        // default to base class...
        return base.ParameterQualifies(rptElement, rptParameter);
    }

    public override DataModel.CLLayoutBase GetElementLayout(DataModel.CLElementBase dataElement)
    {
        if (dataElement == null)
        {
            return null;
        }

        // Machines use PropertyLayout and all other elements use ViewLayout; this is what decides
        // where their parameters are placed.
        if (dataElement is DataModel.CLMachine)
        {
            return dataElement.PropertyLayout;
        }
        else
        {
            return dataElement.ViewLayout;
        }
    }

    public override DataModel.CLLayoutBase GetParameterLayout(DataModel.CLParameterBase dataParameter)
    {
        if (dataParameter == null)
        {
            return null;
        }

        // Parameters owned by machine-state setup, controlling measurements or limits use
        // SMMLayout, so the built-up table matches the module layout.
        if ((((DataModel.CLMemberBase)dataParameter).Owner is DataModel.CLMachine))
        {
            return dataParameter.PropertyLayout;
        }
        else if ((((DataModel.CLMemberBase)dataParameter).Owner is DataModel.CLMachineStateSetup) ||
                 (((DataModel.CLMemberBase)dataParameter).Owner is DataModel.CLControllingMeasurement) ||
                 (((DataModel.CLMemberBase)dataParameter).Owner is DataModel.CLMachineStateLimit))
        {
            return dataParameter.SMMLayout;
        }
        else
        {
            return dataParameter.ViewLayout;
        }
    }

    #region Machine State Setup

    /// <summary>
    /// create the parameters representing the machine state information
    /// </summary>
    /// <param name="machine"></param>
    /// <returns></returns>
    private List<RptParameter> CreateMachineStateParameters(DataModel.CLMachine machine)
    {
        List<RptParameter> parameters = new List<RptParameter>();

        // no machine state setup
        if (machine == null || machine.MachineStateSetup == null)
        {
            return parameters;
        }

        DataModel.CLMachineStateSetup setup = machine.MachineStateSetup;

        // no values specified?
        if (setup.ElementList.Count == 1)             // one for alarm statistics
        {
            return parameters;
        }

        // add the machine state title and values
        Point offset = new Point(0, 100);
        parameters.AddRange(this.CreateMachineStateParameters(setup, offset));

        // add the limits information for the machine state
        offset.Offset(0, 2);                // +2 for normal space + extra space
        // Every element is cast to CLControllingMeasurement, so this throws if the list holds any
        // other type.
        foreach (DataModel.CLControllingMeasurement element in setup.ElementList)
        {
            // no measurement type specified?
            if (element.MeasurementType == XmlTransmitter.EMeasurementLimitType.Undefined)
            {
                continue;
            }

            // Each qualifying measurement moves down one row: the first is at 103, the next at
            // 104.
            offset.Offset(0, 1);                // +1 for setup space
            parameters.AddRange(this.CreateMachineStateParameters(element, offset));
        }

        return parameters;
    }

    /// <summary>
    /// create the parameters representing the machine state information
    /// </summary>
    /// <param name="setup"></param>
    /// <param name="offset"></param>
    /// <returns></returns>
    private List<RptParameter> CreateMachineStateParameters(DataModel.CLMachineStateSetup setup, Point offset)
    {
        List<RptParameter> parameters = new List<RptParameter>();
        RptParameter parameter;

        // +0 for machine state title
        parameter = RptHelper.CreateParameter(setup.ParameterList["MeasurementTitle"], this, offset, 0);
        parameter.Format = RptParameterFormat.State5Captions;
        parameters.Add(parameter);

        // +1 for measurement1 title
        parameter = RptHelper.CreateParameter(setup.ParameterList["MS1_Name"], this, offset, 1);
        // When a state name has no caption, its value is used as the caption.
        if (string.IsNullOrEmpty(parameter.Caption))
        {
            parameter.Caption = parameter.Value;
        }

        parameters.Add(parameter);

        // +2 for measurement2 title
        parameter = RptHelper.CreateParameter(setup.ParameterList["MS2_Name"], this, offset, 2);
        if (string.IsNullOrEmpty(parameter.Caption))
        {
            parameter.Caption = parameter.Value;
        }

        parameters.Add(parameter);

        // +3 for measurement3 title
        parameter = RptHelper.CreateParameter(setup.ParameterList["MS3_Name"], this, offset, 3);
        if (string.IsNullOrEmpty(parameter.Caption))
        {
            parameter.Caption = parameter.Value;
        }

        parameters.Add(parameter);

        // +4 for measurement4 title
        parameter = RptHelper.CreateParameter(setup.ParameterList["MS4_Name"], this, offset, 4);
        if (string.IsNullOrEmpty(parameter.Caption))
        {
            parameter.Caption = parameter.Value;
        }

        parameters.Add(parameter);

        // +5 for measurement5 title
        parameter = RptHelper.CreateParameter(setup.ParameterList["MS5_Name"], this, offset, 5);
        if (string.IsNullOrEmpty(parameter.Caption))
        {
            parameter.Caption = parameter.Value;
        }

        parameters.Add(parameter);

        return parameters;
    }

    /// <summary>
    /// create the parameters representing the limit information for the machine state
    /// </summary>
    /// <param name="measurement">the element object</param>
    /// <param name="offset">the positional offset for creating the parameters</param>
    /// <returns></returns>
    private List<RptParameter> CreateMachineStateParameters(DataModel.CLControllingMeasurement measurement, Point offset)
    {
        List<RptParameter> parameters = new List<RptParameter>();
        RptParameter parameter;

        // Column counter: column 0 holds the measurement, and columns 1 onward hold one limit per
        // state.
        int index = 0;

        switch (measurement.MeasurementType)
        {
            case XmlTransmitter.EMeasurementLimitType.RangeLimit:
                // control limit measurement, control limits and control limit units
                parameter = RptHelper.CreateParameter(measurement.ParameterList["ControllingMeasurement"],
                    this, offset, index++);

                // as we didn't have the actual machine state so caption is the name, now fudge it
                parameter.Format = RptParameterFormat.State5Ranges;
                // The measurement name becomes the caption and the unit becomes the value, shown
                // in column 0.
                parameter.Caption = parameter.Value;
                parameter.Value =
                    measurement.ParameterList.Contents("ControllingMeasurementUnit",
                        null);
                parameters.Add(parameter);

                // add each machine state limit for the machine, max 5
                foreach (DataModel.CLMachineStateLimit state in measurement.ElementList)
                {
                    parameter =
                        RptHelper.CreateParameter(state.ParameterList[DataModel.EMachineStateSetupNames.UpperLimit], this, offset, index++);
                    parameter.Max = state.ParameterList.Contents(DataModel.EMachineStateSetupNames.UpperLimit, null);
                    parameter.Min = state.ParameterList.Contents(DataModel.EMachineStateSetupNames.LowerLimit, null);
                    // Shown as "min..max"; for example a minimum of 10 and a maximum of 50 give
                    // "10..50".
                    parameter.Value = parameter.Min + ".." + parameter.Max;
                    parameters.Add(parameter);

                    // just in case (machine state could be 6)
                    if (index == 6)
                    {
                        break;
                    }
                }

                break;

            case XmlTransmitter.EMeasurementLimitType.BinaryLimit:

                // control limit measurement, control limits and control limit units
                parameter = RptHelper.CreateParameter(measurement.ParameterList["ControllingMeasurement"],
                    this, offset, index++);

                // as we didn't have the actual machine state so caption is the name, now fudge it
                parameter.Format = RptParameterFormat.State5Binaries;
                parameter.Caption = parameter.Value;
                // Binary limits have no unit, so the value cell is left empty.
                parameter.Value = string.Empty;
                parameters.Add(parameter);

                // add each machine state limit for the machine, max 5
                foreach (DataModel.CLMachineStateLimit state in measurement.ElementList)
                {
                    parameter =
                        RptHelper.CreateParameter(state.ParameterList[DataModel.EMachineStateSetupNames.LogicState], this, offset, index++);
                    parameters.Add(parameter);

                    // just in case (machine state could be 6)
                    if (index == 6)
                    {
                        break;
                    }
                }

                break;
        }

        return parameters;
    }

    #endregion Machine State Setup
  } // class
} // namespace NorsaVex.Compass.Setup.C6k_SetupReport
