using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using DataModel = NorsaVex.Compass.Setup.DataModel;

namespace NorsaVex.Compass.Setup.C6k_SetupReport
{
  /// <summary>
  /// Report data set for hardware inventory: plants, OPC servers, VC6000 units, modules, resource
  /// groups and CLVim elements, showing identity and version fields only.
  /// </summary>
  internal class InventoryDataSet : ReportDataSet
  {
    /// <summary>
    /// constructor
    /// </summary>
    /// <param name="startElement"></param>
    public InventoryDataSet(DataModel.CLElementBase startElement)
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
        // Plants and resource groups pass here so the tree keeps its structure, but
        // ParameterQualifies hides all of their own parameters.
        return (elem is DataModel.CLPlant) || (elem is DataModel.CLOPCServer) || (elem is DataModel.CLVC6000) ||
               (elem is DataModel.CLSMM) || (elem is DataModel.CLResourceGroup) || (elem is DataModel.CLVim);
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

        // add the CVM title and information but only for plant nodes.  Should only show for the plants with a C6K and isn't the safety system
        if (rptElement.DataElement is DataModel.CLPlant && !GlobalSettings.Disconnected && !CLReportToolPlugin.Instance.IsSafetySystem)
        {
            // Location y of -1 places this caption block ahead of the plant's other parameters.
            RptParameter parameter = new RptParameter();
            // This makes a blocking HTTP call with a 20 second timeout each time a plant is
            // reported; on any failure the value is an empty string.
            parameter.Value = this.GetCvmDetails(GlobalSettings.SetupServerName);
            parameter.Caption = "CVM Installation Details";
            parameter.Location = new System.Drawing.Point(0, -1);
            parameter.Format = RptParameterFormat.CaptionBlock;
            parameter.Color = RptParameterColor.Caption;
            parameters.Add(parameter);
        }

        return parameters;
    }

    /// <summary>
    /// removes some parameters we don't want to show
    /// </summary>
    /// <param name="rptElement"></param>
    /// <param name="rptParameter"></param>
    /// <returns></returns>
    public override bool ParameterQualifies(RptElement rptElement, RptParameter rptParameter)
    {
        // Plants and resource groups are only grouping nodes here, so none of their parameters are
        // shown.
        if (rptElement.DataElement is DataModel.CLPlant || rptElement.DataElement is DataModel.CLResourceGroup)
        {
            return false;
        }

        // Whitelist of names; anything not listed is hidden, and listed names still have to pass
        // the base class check.
        switch (rptParameter.Name)
        {
          case "VC6000NameCaption":
          case "Name":
          case "IPAddressCaption":
          case "LanAIPAddress":         // just LanA
          case "ApplicationId":
          case "ApplicationIdCaption":
          case "EquipmentId":
          case "EquipmentIdCaption":
          case "HardwareVersion":
          case "HardwareRevision":
          case "FirmwareVersionCaption":        // SW version
          case "SerialNumber":
          case "MaterialNumber":
          case "Slot":
          case "OPCServerUrl":
            return base.ParameterQualifies(rptElement, rptParameter);
          default:
            return false;
        }
    }

    /// <summary>
    /// Reads version.php from the monitoring server and returns its text lines. Returns an empty
    /// string if the request or read fails, because every exception is swallowed.
    /// </summary>
    private string GetCvmDetails(string cvmAddress)
    {
        string detailsString = string.Empty;

        try
        {
            WebRequest request = WebRequest.Create("http://" + cvmAddress + "/Xplorer/version.php");
            request.Timeout = 20000;
            request.Method = "GET";
            using (WebResponse response = request.GetResponse())
            {
                // The server sends HTML: "<br>" becomes a newline, "<br />" is dropped, and below
                // any line still holding a "<" is skipped as markup.
                string[] details = Regex.Replace(Regex.Replace(new StreamReader(response.GetResponseStream(), Encoding.GetEncoding("utf-8")).ReadToEnd(), "<br>", "\n"), "<br />", "").Split('\n');
                foreach (string d in details)
                    if (!d.Contains("<"))
                        detailsString += (d + Environment.NewLine);
            }
        }
        catch
        {
        }

        return detailsString;
    }
  } 
} // namespace NorsaVex.Compass.Setup.C6k_SetupReport
