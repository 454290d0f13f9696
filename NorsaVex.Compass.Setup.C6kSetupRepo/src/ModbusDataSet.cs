using System.Collections.Generic;
using System.Drawing;
using DataModel = NorsaVex.Compass.Setup.DataModel;

namespace NorsaVex.Compass.Setup.C6k_SetupReport
{
  /// <summary>
  /// Report data set for Modbus setup: for each module inside a VC6000 it shows its name, the
  /// VC6000 serial settings for its gateway slot, and its register range.
  /// </summary>
  internal class ModbusDataSet : ReportDataSet
  {
    /// <summary>
    /// constructor
    /// </summary>
    /// <param name="startElement"></param>
    public ModbusDataSet(DataModel.CLElementBase startElement)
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
        return (elem is DataModel.CLPlant) || (elem is DataModel.CLOPCServer) || (elem is DataModel.CLVC6000) ||
               (elem is DataModel.CLSMM);
    }
    /// <summary>
    /// override to add the modbus string for each element (formatted with title!)
    /// </summary>
    /// <param name="rptElement"></param>
    public override void CreateElementDetails(RptElement rptElement)
    {
        if (rptElement != null)
        {
            // add the modbus details
            if (rptElement.DataElement is DataModel.CLSMM)
            {
                // Only modules get Modbus details; other element types leave ModbusDetails
                // unchanged.
                rptElement.ModbusDetails = RptHelper.CreateModbusDetails(rptElement, this);
            }
        }
    }

    /// <summary>
    /// removes some parameters we don't want to show
    /// </summary>
    /// <param name="rptElement"></param>
    /// <param name="rptParameter"></param>
    /// <returns></returns>
    public override bool ParameterQualifies(RptElement rptElement, RptParameter rptParameter)
    {
        if (rptElement.DataElement is DataModel.CLPlant)
        {
            return false;
        }

        // For modules only the Name is shown; the other fields come from CreateModbusParameters.
        if (rptElement.DataElement is DataModel.CLSMM)
        {
            switch (rptParameter.Name)
            {
              case "Name":
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// module qualifies provided the VC6000 allows it to be seen
    /// </summary>
    /// <param name="slot"></param>
    /// <returns></returns>
    public bool ParameterQualifies(string slot, RptParameter rptParameter)
    {
        switch (rptParameter.Name)
        {
          case "VC6000NameCaption":
          case "Name":
          case "SerialCaption":
          case "SerialRS232Title":
          case "SerialRS485Title":
          case "BaudrateCaption":
          case "RS232Baudrate":
          case "RS485Baudrate":
          case "DataFormatCaption":
          case "RS232Format":
          case "RS485Format":
          case "ProtocolCaption":
          case "ModbusRS232":
          case "ModbusRS485":
            return true;

          case "ModbusSlot1Caption":
          case "ModbusSlot2Caption":
          case "ModbusSlot3Caption":
          case "ModbusSlot4Caption":
            // The caption is renamed before the slot check, so it is changed even on parameters
            // that are then rejected.
            rptParameter.Caption = "Slave Address";
            return rptParameter.Name.Contains(slot);
          case "Slot1RS232":
          case "Slot1RS485":
          case "Slot2RS232":
          case "Slot2RS485":
          case "Slot3RS232":
          case "Slot3RS485":
          case "Slot4RS232":
          case "Slot4RS485":
            return rptParameter.Name.Contains(slot);

          default:
            return false;
        }
    }

    /// <summary>
    /// Creates the extra parameters for the specified RptElement element.
    /// For formatting, all parameters are created with a format of CaptionValue
    /// </summary>
    /// <param name="rptElement">the RptElement object</param>
    /// <returns>a list of extra parameters</returns>
    public override List<RptParameter> CreateExtraParameters(RptElement rptElement)
    {
        // add all derived parameters
        List<RptParameter> parameters = base.CreateExtraParameters(rptElement);

        // add sub parameters if the module is defined
        if (rptElement.DataElement is DataModel.CLSMM)
        {
            parameters.AddRange(this.CreateModbusParameters(rptElement));
        }

        return parameters;
    }

    /// <summary>
    /// list of extra parameters specific oto the Modbus module
    /// </summary>
    /// <param name="rptElement"></param>
    /// <returns></returns>
    private List<RptParameter> CreateModbusParameters(RptElement rptElement)
    {
        List<RptParameter> parameters = new List<RptParameter>();
        DataModel.CLSMM module = rptElement.DataElement as DataModel.CLSMM;
        // Without Modbus data or a VC6000 owner there are no serial settings to show, so an empty
        // list is returned.
        if (module == null || module.ModbusData == null || !(((DataModel.CLMemberBase)module).Owner is DataModel.CLVC6000))
        {
            return parameters;
        }

        DataModel.CLVC6000 vc6000 = ((DataModel.CLMemberBase)module).Owner as DataModel.CLVC6000;
        DataModel.CLSMM.CLModbusData modbus = module.ModbusData;

        // The module's slot picks the VC6000 slot, for example 3 gives "Slot3".
        string slot = string.Format("Slot{0}", module.ParameterList[DataModel.ESMMParameterNames.Slot].I);

        foreach (DataModel.CLParameterBase vc6000Parameter in vc6000.ParameterList)
        {
            if (vc6000Parameter == null)
            {
                continue;
            }

            // convert vc6000 parameter into a report parameter
            RptParameter rptParameter = RptHelper.CreateParameter(rptElement, vc6000Parameter, this);
            if (rptParameter == null)
            {
                continue;
            }

            // ensure this parameter qualifies for inclusion into the module list
            if (!this.ParameterQualifies(slot, rptParameter))
            {
                continue;
            }

            // add the parameter and continue
            parameters.Add(rptParameter);
        }

        // add start and end register parameters
        Point offset = new Point(0, 100);      // vertical axis offset for all VC6000 parameters
        RptParameter parameter = new RptParameter();
        parameter.Caption = "Start Register";
        parameter.Color = RptParameterColor.Caption;
        parameter.Location = offset;
        parameter.Value = modbus.StartRegister.ToString();
        parameter.Format = RptParameterFormat.CaptionValue;
        parameters.Add(parameter);

        offset.Offset(0, 1);
        parameter = new RptParameter();
        parameter.Caption = "End Register";
        parameter.Color = RptParameterColor.Caption;
        parameter.Location = offset;
        parameter.Value = modbus.EndRegister.ToString();
        parameter.Format = RptParameterFormat.CaptionValue;
        parameters.Add(parameter);

        return parameters;
    }
  } 
} // namespace NorsaVex.Compass.Setup.C6k_SetupReport
