using System.Collections.Generic;
using System.Drawing;
using DataModel = NorsaVex.Compass.Setup.DataModel;

namespace NorsaVex.Compass.Setup.C6k_SetupReport
{
  /// <summary>
  /// OPC mapping report: shows only parameters that have an OPC URL, plus the Post17 curve tags
  /// that are built up for primary measurements.
  /// </summary>
  internal class OpcMappingDataSet : ResourceDataSet
  {
    /// <summary>
    /// constructor
    /// </summary>
    /// <param name="startElement"></param>
    public OpcMappingDataSet(DataModel.CLElementBase startElement)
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
        if (null != rptElement)
        {
            DataModel.CLElementBase contentsObject = rptElement.DataElement;
            // These grouping and interface nodes are removed before the base class rules apply.
            if (contentsObject is DataModel.CLPlant || contentsObject is DataModel.CLResourceGroup ||
                contentsObject is DataModel.CLVim || contentsObject is DataModel.CLImexNode)
            {
                return false;
            }
        }
                
        return base.ElementQualifies(rptElement);
    }

    /// <summary>
    /// Creates the extra parameters for the specified RptElement element.
    /// </summary>
    /// <param name="rptElement">the RptElement object</param>
    /// <returns>a list of extra parameters</returns>
    public override List<RptParameter> CreateExtraParameters(RptElement rptElement)
    {
        // The base class extras are not included; only Post17 rows are returned.
        List<RptParameter> parameters = new List<RptParameter>();

        if (rptElement.DataElement is DataModel.CLPrimaryMeasurement)
        {
            // for the POST17 parameters
            DataModel.CLParameterBase parameter = rptElement.DataElement.ParameterList["Post17"];
            if (parameter != null)
            {
                Point offset = new Point(0, 100);      // vertical axis offset for all parameters
                RptParameter rptParameter;

                // A Wrongly constructed Post17 range caption, 
                // the actual parameter returns 'Advanced Post17' as its caption
                rptParameter = RptHelper.CreateParameter(rptElement, parameter, this);
                rptParameter.Format = RptParameterFormat.OpcMapping;
                rptParameter.Color = RptParameterColor.Caption;
                rptParameter.Location = offset;

                string caption = rptParameter.Caption;

                // Assumes the URL ends with a separator and one index character. For example,
                // ".../Post17 2" gives opcUrl ".../Post17" and index "2". A URL shorter than 2
                // characters throws.
                string opcUrl = rptParameter.OpcUrl.Remove(rptParameter.OpcUrl.Length - 2);
                string index = rptParameter.OpcUrl.Remove(0, rptParameter.OpcUrl.Length - 1);
                rptParameter.OpcUrl = string.Format("{0}/No. of Points {1}", opcUrl, index);
                parameters.Add(rptParameter);

                // for each of the 16 data samples
                for (int sample = 1; sample <= 16; sample++)
                {
                    // create two parts to the 'array', tag and value combined
                    foreach (string loopIndex in new string[] { "X", "Y" })
                    {
                        // clone the parent
                        RptParameter rptSubParameter = new RptParameter(rptParameter);
                        rptSubParameter.Caption = string.Format("{0} {1}[{2}{3}]", caption, index, loopIndex, sample);
                        rptSubParameter.OpcUrl =
                            string.Format("{0}/Curve {1}: {2}{3}", opcUrl, index, loopIndex, sample);

                        offset.Offset(0, 1);
                        // Each clone is placed one row below the previous one.
                        rptSubParameter.Location = offset;
                        parameters.Add(rptSubParameter);
                    }
                }
            }
        }

        return parameters;
    }

    /// <summary>
    /// Determines whether a specified parameter qualifies for inclusion in the report
    /// </summary>
    /// <param name="rptParameter">ReportBase the parameter to verify</param>
    /// <returns>bool</returns>
    public override bool ParameterQualifies(RptElement rptElement, RptParameter rptParameter)
    {
        if (rptElement.DataElement is DataModel.CLVC6000 || rptElement.DataElement is DataModel.CLSMM)
        {
            switch (rptParameter.Name)
            {
            case "VC6000NameCaption":
            case "Name":
            case "IPAddressCaption":
            case "LanAIPAddress":
            case "ApplicationId":
            case "ApplicationIdCaption":
            case "EquipmentId":
            case "EquipmentIdCaption":
            case "SafetyModulesTitle":
            case "ModuleSlotTitle":
            case "ApplicationIdTitle":
            case "EquipmentIdTitle":
            case "ModuleSlot1Caption":
            case "Slot1AppId":
            case "Slot1EquipmentId":
            case "ModuleSlot2Caption":
            case "Slot2AppId":
            case "Slot2EquipmentId":
            case "ModuleSlot3Caption":
            case "Slot3AppId":
            case "Slot3EquipmentId":
            case "ModuleSlot4Caption":
            case "Slot4AppId":
            case "Slot4EquipmentId":
            case "Slot":
                {
                    // fudge to move up 1+... remove header information as not required and gets a little confused...
                    // NOTE: ElementLevel doesn't appear to work with the lineout method and OpcMapping format test 
                    // (which requires the prior added element-header element) - so we just compensate here...
                    Point newLocation = rptParameter.Location;
                    // Moves these fields up 50 rows to make up for the element header that is
                    // removed in OPC mapping format.
                    newLocation.Offset(0, -50);
                    rptParameter.Location = newLocation;

                    // very important to call the base class method
                    return base.ParameterQualifies(rptElement, rptParameter);
                }
            // The LAN settings title is used again as the "OPC Tags" heading, moved up 20 rows.
            case "LANSettingsTitle":
            case "PS_Caption":
                {
                    // fudge - replace lan settings with opc mapping and compensate for new title
                    rptParameter.Caption = "OPC Tags";

                    Point newLocation = rptParameter.Location;
                    newLocation.Offset(0, -20);
                    rptParameter.Location = newLocation;
                    return base.ParameterQualifies(rptElement, rptParameter);
                }
            }
        }

        // Any other parameter appears only when it has an OPC URL; its format is then forced to an
        // OPC mapping row.
        if (string.IsNullOrEmpty(rptParameter.OpcUrl))
        {
            return false;
        }

        rptParameter.Format = RptParameterFormat.OpcMapping;
        rptParameter.Color = RptParameterColor.Caption;
        if (string.IsNullOrEmpty(rptParameter.Caption))
        {
            // A missing caption falls back to the data parameter's caption; this assumes
            // DataParameter is set whenever an OpcUrl is present.
            rptParameter.Caption = rptParameter.DataParameter.Caption;
        }
        return true;
    }
  }
} // namespace NorsaVex.Compass.Setup.C6k_SetupReport
