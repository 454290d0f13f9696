/*
 * Builds a setup report's element tree from data model elements, turns each element's parameters
 * into formatted report lines, and collects Modbus register details for CLSMM elements owned by a
 * CLVC6000. CreateElement wraps one data element, using ReportDataSet for its name, path, flags
 * and layout. Unless told to skip details, it runs the parameter pipeline: CollectParameters, then
 * BuildParameterGrid, then BuildParameterList. CreateChildTree recurses down the model,
 * CreateAncestors climbs up to the plant, and BuildElementList flattens a finished tree. The
 * comparer classes at the end order elements and parameters; ParameterLocationSorter is the one
 * that puts parameters into rows.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.C6k_SetupReport
{
    public class RptHelper
    {
        #region RptElements

        /// <summary>
        /// Name, path, active flag and grid size all come from the report. The bookmark is "#"
        /// followed by the path, so each anchor matches the element's path. With noDetails set, no
        /// details or parameter lines are built; CreateAncestors uses this to make lightweight
        /// parent nodes.
        /// </summary>
        public static RptElement CreateElement(CLElementBase dataElement, ReportDataSet report, bool noDetails = false)
        {
            var rptElement = new RptElement(dataElement, FindClassName(dataElement))
                             {
                                 ElementName = report.GetElementName(dataElement),
                                 ElementPath = report.GetElementPath(dataElement),
                                 Active = report.GetElementActive(dataElement)
                             };
            rptElement.Bookmark = "#" + rptElement.ElementPath;
            var size = report.GetElementSize(dataElement);
            rptElement.GridSize = size;

            // Details are created on rptElement before its parameter lines are appended to
            // rptElement.Parameters.
            if (!noDetails)
            {
                report.CreateElementDetails(rptElement);
                CreateParameterLines(rptElement, report);
            }

            return rptElement;
        }

        /// <summary>
        /// Walks up the Owner chain and wraps each owner in a detail-less element whose only child
        /// is the element made in the step before. Recursion stops only when it reaches a CLPlant,
        /// and that plant element is returned as the top of a single-branch chain. For example, a
        /// measurement under a channel under a plant returns plant, then channel, then measurement.
        /// </summary>
        public static RptElement CreateAncestors(RptElement rptElement, ReportDataSet report)
        {
            if (rptElement.DataElement is CLPlant)
                return rptElement;

            // Owner is cast with as, so the chain must consist of CLElementBase nodes up to the
            // plant.
            var newElement = CreateElement(rptElement.DataElement.Owner as CLElementBase, report, noDetails: true);

            newElement.Children.Add(rptElement);

            return CreateAncestors(newElement, report);
        }

        /// <summary>
        /// Builds the subtree depth-first. Each non-null entry of ElementList is fully created with
        /// details, then checked with ElementQualifies. Rejected entries are dropped, along with
        /// everything below them. An accepted entry has its own subtree built before it is
        /// collected.
        /// </summary>
        public static void CreateChildTree(RptElement rptElement, ReportDataSet report)
        {
            var children = new List<RptElement>();

            foreach (CLElementBase element in rptElement.DataElement.ElementList)
            {
                if (element == null)
                    continue;

                var newElement = CreateElement(element, report);
                // Qualification is tested on the finished RptElement, so details and parameter
                // lines are built even for elements that end up rejected.
                if (!report.ElementQualifies(newElement))
                    continue;

                CreateChildTree(newElement, report);

                children.Add(newElement);
            }

            // Only the regular children are sorted, using the comparer the report picks for this
            // parent. Machine states of a channel are added after the sort, so they come after all
            // other children in MachineStateList order.
            children.Sort(report.GetElementSorter(rptElement));

            if (rptElement.DataElement is CLChannel)
                foreach (CLElementBase ms in ((CLChannel)rptElement.DataElement).MachineStateList)
                {
                    if (ms == null)
                        continue;
                    var newElement = CreateElement(ms, report);
                    if (!report.ElementQualifies(newElement))
                        continue;

                    CreateChildTree(newElement, report);

                    children.Add(newElement);
                }

            // Children are appended after any children the element already has.
            rptElement.Children.AddRange(children);
        }

        public static RptElementList BuildElementList(RptElement rootElement, ReportDataSet report)
        {
            var list = new RptElementList();
            list.AddRange(BuildChildList(rootElement, report));

            return list;
        }

        /// <summary>
        /// Pre-order flattening: each element comes before its descendants, and children keep their
        /// list order. For a root with children A (which holds B) and C, the result is root, A, B,
        /// C.
        /// </summary>
        public static List<RptElement> BuildChildList(RptElement startElement, ReportDataSet report)
        {
            var list = new List<RptElement> { startElement };

            foreach (RptElement child in startElement.Children)
                list.AddRange(BuildChildList(child, report));

            return list;
        }

        #endregion

        #region Parameter Lines

        /// <summary>
        /// Returns null if either argument is null. Otherwise it looks up the parameter's layout,
        /// takes the location from that layout, and delegates to the overload below with no offset.
        /// </summary>
        public static RptParameter CreateParameter(RptElement rptElement, CLParameterBase dataParameter, ReportDataSet report)
        {
            if ((rptElement == null) || (dataParameter == null))
                return null;

            var layout = report.GetParameterLayout(dataParameter);

            var location = report.GetParameterLocation(layout);

            return CreateParameter(dataParameter, report, location);
        }

        /// <summary>
        /// Format, color and caption default to the layout's values, and the value defaults to the
        /// raw Val text. The type checks below then override some of these, and only the first
        /// matching branch applies.
        /// </summary>
        public static RptParameter CreateParameter(CLParameterBase dataParameter, ReportDataSet report, Point location, int xOffset = 0, int yOffset = 0)
        {
            if (dataParameter == null)
                return null;
            var layout = report.GetParameterLayout(dataParameter);

            var format = report.GetParameterFormat(layout);
            var color = report.GetParameterColor(layout);

            string p_Caption = report.GetParameterCaption(layout);
            string p_Value = dataParameter.Val;

            // For string and lookup parameters, a value made only of digits, signs, commas,
            // periods, colons and E/e is wrapped in single quotes. For example, 1.5E3 becomes
            // '1.5E3', while abc stays as it is.
            if ((dataParameter as CLStringParameter != null) || (dataParameter as CLLookupParameter != null))
            {
                p_Value = dataParameter.Val;
                if (p_Value != null && Regex.IsMatch(p_Value, @"^[-+0-9,.:Ee]+$"))
                    p_Value = "'" + p_Value + "'";
            }
            else if ((dataParameter as CLValuePairParameter != null) && (dataParameter.Owner is CLElementBase) && (dataParameter.Owner.Owner is CLElementBase))
            {
                // For a value-pair parameter whose owner and grandparent are both elements, the
                // value becomes a text table. The header takes the X name from the grandparent's
                // XAxisName and the Y unit from the owner's Unit. Each point follows on its own
                // line, with both columns right-aligned to 12 characters in G format.
                var text = new System.Text.StringBuilder();
                var xCaption = string.Format("X [{0}]",
                    ((dataParameter.Owner.Owner as CLElementBase).ParameterList.Contents("XAxisName")));

                var yCaption = string.Format("Y [{0}]",
                    ((dataParameter.Owner as CLElementBase).ParameterList.Contents(EMeasurementParameterNames.Unit)));
                text.AppendFormat("{0,12}   {1,12}\n", xCaption, yCaption);
                foreach (CLValuePairParameter.CLValuePair item in (dataParameter as CLValuePairParameter).Points)
                {
                    text.AppendFormat("{0,12:G}   {1,12:G}\n", item.X, item.Y);
                }
                p_Value = text.ToString();
                format = RptParameterFormat.CaptionBlock;
                color = RptParameterColor.Caption;
            }
            else if (dataParameter as CLPhysicalParameter != null)
            {
                // If the conversion name contains RpmInOmega, the value is replaced by D times 100
                // in local number format. For example, D = 0.5 gives 50. The unit is then appended
                // after a space in every physical case.
                if ((dataParameter as CLPhysicalParameter).Conversion.ToString().Contains("RpmInOmega"))
                    p_Value = CLNumberFormatter.ToLocalString(dataParameter.D * 100);

                p_Value = p_Value + " " + (dataParameter as CLPhysicalParameter).Unit;
            }
            else if ((dataParameter as CLFormulaParameter != null) || (dataParameter as CLExpressionParameter != null))
            {
                // Formula and expression parameters take their caption from the parameter itself
                // and their value from its ToString text. They are shown as a caption block.
                p_Caption = dataParameter.Caption;
                p_Value = dataParameter.ToString();
                format = RptParameterFormat.CaptionBlock;
                color = RptParameterColor.Caption;
            }

            var rptParameter = new RptParameter(dataParameter)
                               {
                                   Value = p_Value,
                                   Caption = p_Caption
                               };

            // Point is a value type, so the offset changes only this method's copy and never the
            // caller's point.
            location.Offset(xOffset, yOffset);

            rptParameter.Location = location;
            rptParameter.Format = format;
            rptParameter.Color = color;

            return rptParameter;
        }

        /// <summary>
        /// Collects the element's parameters, groups them into rows by location, and turns each row
        /// into one formatted line appended to the element.
        /// </summary>
        public static void CreateParameterLines(RptElement rptElement, ReportDataSet report)
        {
            var list = report.CollectParameters(rptElement);
            var grid = BuildParameterGrid(list, report);
            var rptParameterLines = BuildParameterList(grid, report);

            rptElement.Parameters.AddRange(rptParameterLines);
        }

        // Build a grid of rptParameter rows from a loose list of rptParameters
        // Each row will be sorted left to right, each grid-row will be sorted top to bottom

        public static List<List<RptParameter>> BuildParameterGrid(List<RptParameter> list, ReportDataSet report)
        {
            var grid = new List<List<RptParameter>>();

            // The sort happens in place on the caller's list: nulls first, then by Y, then by X.
            list.Sort(new ParameterLocationSorter());

            List<RptParameter> row = null;

            foreach (var rptParam in list)
            {
                if (rptParam == null)
                    continue;

                // Because the list is sorted, a parameter at X = 0 is the leftmost in its Y band
                // and starts a new row. An OPC mapping parameter always starts its own row. For
                // example, locations (0,0), (100,0), (0,20) and (50,20) give two rows of two.
                if ((rptParam.Format == RptParameterFormat.OpcMapping) ||    // start a new line for OPC Mapping
                    (rptParam.Location.X == 0))                              // or a new line for offset 0
                {
                    row = new List<RptParameter>();
                    grid.Add(row);
                }

                // Parameters that come before the first row start are dropped, because no row
                // exists yet. Every row that is created holds at least the parameter that opened
                // it.
                if (row != null)
                    row.Add(rptParam);
            }

            return grid;
        }

        // Convert the results of BuildParameterGrid into a list of RptParameterLine

        public static List<RptParameterLine> BuildParameterList(List<List<RptParameter>> grid, ReportDataSet report)
        {
            // Produces exactly one line per grid row, in the grid's top-to-bottom order.
            var rptParameterLines = new List<RptParameterLine>();

            foreach (var row in grid)
            {
                var line = CreateParameterLine(row, report);
                rptParameterLines.Add(line);
            }

            return rptParameterLines;
        }

        /// <summary>
        /// An empty list returns a line with default format and color. Otherwise the line takes its
        /// format and color from the first parameter, holds all the parameters, and may have its
        /// format replaced by a layout chosen from the parameter count.
        /// </summary>
        public static RptParameterLine CreateParameterLine(List<RptParameter> parameters, ReportDataSet report)
        {
            var rptLine = new RptParameterLine();

            if (parameters.Count == 0)
                return rptLine;

            rptLine.Format = parameters[0].Format;
            rptLine.Color = parameters[0].Color;

            foreach (var item in parameters)
                rptLine.Add(item);

            // The order of these tests matters. With 9 parameters, a Caption in the second slot
            // wins over a first format whose enum value is above 4. With 6 parameters, the above-4
            // test wins instead. A single parameter keeps its own format. Counts of 4, 5, 7, 8 or
            // more than 9 give None. For example, 3 parameters with a Caption second give
            // Line3Captions; any other 3 give Caption2Values.
            if ((parameters.Count == 9) && (parameters[1].Format == RptParameterFormat.Caption))
                rptLine.Format = RptParameterFormat.Line9Captions;
            else if ((parameters.Count == 9) && ((int)parameters[0].Format > 4))
                rptLine.Format = parameters[0].Format;
            else if (parameters.Count == 9)
                rptLine.Format = RptParameterFormat.Caption8Values;
            else if ((parameters.Count == 6) && ((int)parameters[0].Format > 4))
                rptLine.Format = parameters[0].Format;
            else if ((parameters.Count == 6) && (parameters[1].Format == RptParameterFormat.Caption))
                rptLine.Format = RptParameterFormat.Line6Captions;
            else if (parameters.Count == 6)
                rptLine.Format = RptParameterFormat.Caption5Values;
            else if ((parameters.Count == 3) && (parameters[1].Format == RptParameterFormat.Caption))
                rptLine.Format = RptParameterFormat.Line3Captions;
            else if (parameters.Count == 3)
                rptLine.Format = RptParameterFormat.Caption2Values;
            else if ((parameters.Count == 2) && (parameters[1].Format == RptParameterFormat.Caption))
                rptLine.Format = RptParameterFormat.Line2Captions;
            else if ((parameters.Count == 2) && (parameters[0].Format == RptParameterFormat.Caption))
                rptLine.Format = RptParameterFormat.Caption1Value;
            else if (parameters.Count == 2)
                rptLine.Format = RptParameterFormat.Line2Values;
            else if (parameters.Count > 1)
                rptLine.Format = RptParameterFormat.None;

            return rptLine;
        }

        #endregion

        #region ModbusDetails

        /// <summary>
        /// Returns null unless the element is a CLSMM whose owner is a CLVC6000 and whose Modbus
        /// data and layout items are both present.
        /// </summary>
        public static RptModbusDetails CreateModbusDetails(RptElement rptElement, ReportDataSet report)
        {
            var smm = rptElement.DataElement as CLSMM;
            if (smm == null)
                return null;

            var vc6000 = smm.Owner as CLVC6000;
            if (vc6000 == null)
                return null;
            if(smm.ModbusData == null || smm.ModbusData.ModbusLayoutItems == null)
                return null;

            return CreateModbusDetails(vc6000, smm);
        }

        static RptModbusDetails CreateModbusDetails(CLVC6000 vc6000, CLSMM smm)
        {
            // Serial settings come from the owning CLVC6000's parameter list. Slave addresses and
            // the register range come from the CLSMM's Modbus data.
            var rptModbusDetails = new RptModbusDetails
                                   {
                                       Name = smm.FullName,
                                       VC6000Name = vc6000.FullName,
                                       RS232Baudrate = vc6000.ParameterList.Contents(EVC6000ParameterNames.RS232Baudrate),
                                       RS232DataFormat = vc6000.ParameterList.Contents(EVC6000ParameterNames.RS232Format),
                                       RS232NumberFormat = vc6000.ParameterList.Contents("RS232NumberFormat"),
                                       RS485Baudrate = vc6000.ParameterList.Contents(EVC6000ParameterNames.RS485Baudrate),
                                       RS485DataFormat = vc6000.ParameterList.Contents(EVC6000ParameterNames.RS485Format),
                                       RS485NumberFormat = vc6000.ParameterList.Contents("RS485NumberFormat"),
                                       RS485Address = smm.ModbusData.RS485SlaveAddress.Val,
                                       RS232Address = smm.ModbusData.RS232SlaveAddress.Val,
                                       StartRegister = smm.ModbusData.StartRegister.ToString(),
                                       EndRegister = smm.ModbusData.EndRegister.ToString()
                                   };

            // GetNodeNamesByTag runs on the layout array before the items are read, so any changes
            // it makes to them are in place for the loop below.
            smm.GetNodeNamesByTag(smm.ModbusData.ModbusLayoutItems.Length, smm.ModbusData.ModbusLayoutItems);

            var mbls = new List<MODBUSLAYOUT>(smm.ModbusData.ModbusLayoutItems);
            // Only items with a configured address above 0 are reported, in ascending address
            // order.
            var ml= mbls.Where(x => x.nConfiguredAddress01 > 0).OrderBy(x => x.nConfiguredAddress01);

            foreach (MODBUSLAYOUT mbl in ml)
            { 
                var rptModbusRegister = CreateModbusRegister(smm, mbl);
                if (rptModbusRegister != null)
                    rptModbusDetails.ModbusRegisters.Add(rptModbusRegister);
            }

            return rptModbusDetails;
        }

        /// <summary>
        /// Returns null for a missing item, or for one whose parameter name and remarks are both
        /// empty. Other items copy their layout fields, then gain an OPC path, a machine name and,
        /// when the measurement can be found, its unit, detector, range and limits.
        /// </summary>
        private static RptModbusRegister CreateModbusRegister(CLSMM smm, MODBUSLAYOUT mbl)
        {
            if (mbl == null)
                return null;

            if (string.IsNullOrEmpty(mbl.sParameter) && string.IsNullOrEmpty(mbl.sRemarks))
                return null;

            var rptModbusRegister = new RptModbusRegister
            {
                Register = mbl.nConfiguredAddress01.ToString(),
                ChannelName = mbl.sChannel,
                MeasurementName = mbl.sMeasurement,
                ParameterName = mbl.sParameter,
                Remarks = mbl.sRemarks,
                OpcBlockName = mbl.sOPCBlockName,
                OpcParameterName = mbl.sOPCParameterName,
                IsWritable = mbl.sWritable,
            };

            rptModbusRegister.OpcUrl = GetOpcUrlForModbus(smm, mbl);
            rptModbusRegister.MachineName = GetMachineForModbus(smm, mbl);

            var meas = GetMeasurementForModbus(smm, mbl);
            if (meas != null)
            {
                rptModbusRegister.Unit = meas.ParameterList.Contents(EMeasurementParameterNames.Unit);
                rptModbusRegister.Detector = meas.ParameterList.Contents(EMeasurementParameterNames.Detector);
                rptModbusRegister.RangeLow = CLNumberFormatter.NeutralToLocal(meas.ParameterList.Contents(EMeasurementParameterNames.LowerScale));
                rptModbusRegister.RangeHigh = CLNumberFormatter.NeutralToLocal(meas.ParameterList.Contents(EMeasurementParameterNames.UpperScale));
                // Each limit is filled only when its Enable value equals Yes exactly, as a
                // case-sensitive match. Otherwise that limit is left unset. Range and limit values
                // are converted from neutral to local number format.
                if (meas.ParameterList.Contents(EMeasurementParameterNames.DL_Enable) == "Yes")
                    rptModbusRegister.LimitDangerLow = CLNumberFormatter.NeutralToLocal(meas.ParameterList.Contents(EMeasurementParameterNames.DL_LimitValue));
                if (meas.ParameterList.Contents(EMeasurementParameterNames.AL_Enable) == "Yes")
                    rptModbusRegister.LimitAlertLow = CLNumberFormatter.NeutralToLocal(meas.ParameterList.Contents(EMeasurementParameterNames.AL_LimitValue));
                if (meas.ParameterList.Contents(EMeasurementParameterNames.AH_Enable) == "Yes")
                    rptModbusRegister.LimitAlertHigh = CLNumberFormatter.NeutralToLocal(meas.ParameterList.Contents(EMeasurementParameterNames.AH_LimitValue));
                if (meas.ParameterList.Contents(EMeasurementParameterNames.DH_Enable) == "Yes")
                    rptModbusRegister.LimitDangerHigh = CLNumberFormatter.NeutralToLocal(meas.ParameterList.Contents(EMeasurementParameterNames.DH_LimitValue));
            }

            return rptModbusRegister;
        }

        /// <summary>
        /// Resolves the node "channel\measurement" through the CLSMM's FindNodeByName. It returns
        /// null if either name is empty or the node is not a CLPrimaryMeasurement.
        /// </summary>
        private static CLPrimaryMeasurement GetMeasurementForModbus(CLSMM smm, MODBUSLAYOUT mbl)
        {
            if (string.IsNullOrEmpty(mbl.sChannel) || string.IsNullOrEmpty(mbl.sMeasurement))
                return null;

            var path = string.Format("{0}\\{1}", mbl.sChannel, mbl.sMeasurement);
            return smm.FindNodeByName(path) as CLPrimaryMeasurement;
        }

        /// <summary>
        /// Gives the node name of the machine attached to the named channel, or null when the
        /// channel name is empty, the channel is not found, or it has no machine.
        /// </summary>
        private static string GetMachineForModbus(CLSMM smm, MODBUSLAYOUT mbl)
        {
            if (string.IsNullOrEmpty(mbl.sChannel))
                return null;

            var chan = smm.FindNodeByName(mbl.sChannel) as CLChannel;
            if (chan != null && chan.Machine != null)
                return chan.Machine.NodeName;

            return null;
        }

        /// <summary>
        /// Joins block and parameter as block/parameter, or gives the parameter alone when the
        /// block is empty. For example, B and P give B/P. A null parameter formats as empty text,
        /// so B alone gives B/.
        /// </summary>
        private static string GetOpcUrlForModbus(CLSMM smm, MODBUSLAYOUT mbl)
        {
            var ret = string.Empty;

            if (string.IsNullOrEmpty(mbl.sOPCBlockName))
            {
                ret = string.Format("{0}", mbl.sOPCParameterName);
            }
            else
            {
                ret = string.Format("{0}/{1}", mbl.sOPCBlockName, mbl.sOPCParameterName);
            }

            return ret;
        }
        #endregion


        /// <summary>
        /// Maps the runtime type to a display class name, with Element as the fallback. The tests
        /// run in order, so if a type matches more than one of them, the earliest wins.
        /// </summary>
        private static string FindClassName(CLElementBase dataElement)
        {
            if (dataElement is CLPlant)
                return "Plant";
            if (dataElement is CLCMM)
                return "CMM Server";
            if (dataElement is CLOPCServer)
                return "OPC Server";
            if (dataElement is CLVC6000)
                return "VC-6000";
            if (dataElement is CLSMM)
                return "SM-610";
            if (dataElement is CLResourceGroup)
                return "Resource Group";
            if (dataElement is CLVim)
                return "VI-6080";
            if (dataElement is CLMachineGroup)
                return "Machine Group";
            if (dataElement is CLMachine)
                return "Machine";
            if (dataElement is CLChannel)
                return "Channel";
            if (dataElement is CLPrimaryMeasurement)
                return "Measurement";
            if (dataElement is CLMachineState)
                return "Machine State";
            if (dataElement is CLAdaptedMeasurement)
                return "Adapted Meas.";
            return "Element";
        }
    }

    /// <summary>
    /// Puts elements without a data element first. All others are ordered by NodeName using
    /// invariant-culture comparison.
    /// </summary>
    public class ElementNameSorter : IComparer<RptElement>
    {
        public int Compare(RptElement x, RptElement y)
        {
            if ((x.DataElement == null) && (y.DataElement == null))
                return 0;

            if (x.DataElement == null)
                return -1;

            if (y.DataElement == null)
                return 1;

            CLElementBase xdata = x.DataElement;
            CLElementBase ydata = y.DataElement;

            return string.Compare(xdata.NodeName, ydata.NodeName, StringComparison.InvariantCulture);
        }
    }

    /// <summary>
    /// Orders elements by where their runtime type name appears in PlantSortOrder, then by Index. A
    /// type that is not listed gets -1 and sorts before every listed type. IndexOf returns the
    /// first match, so CLImexNode always ranks at position 4. For example, CLMachine (3) against
    /// CLResourceGroup (1) gives 2, so the machine sorts later.
    /// </summary>
    public class ElementIndexSorter : IComparer<RptElement>
    {
        public static List<string> PlantSortOrder =
            new List<string>
            {
                typeof(CLOPCServer).ToString(),
                typeof(CLResourceGroup).ToString(),
                typeof(CLMachineGroup).ToString(),
                typeof(CLMachine).ToString(),
                typeof(CLImexNode).ToString(),
                typeof(CLVim).ToString(),
                typeof(CLImexNode).ToString()
            };

        public int Compare(RptElement x, RptElement y)
        {
            if ((x.DataElement == null) && (y.DataElement == null))
                return 0;

            if (x.DataElement == null)
                return -1;

            if (y.DataElement == null)
                return 1;

            CLElementBase xdata = x.DataElement;
            CLElementBase ydata = y.DataElement;

            int xIndex = PlantSortOrder.IndexOf(xdata.GetType().ToString());
            int yIndex = PlantSortOrder.IndexOf(ydata.GetType().ToString());

            if (xIndex != yIndex)
                return xIndex - yIndex;

            return xdata.Index - ydata.Index;
        }
    }

    /// <summary>
    /// Puts null parameters first, then orders by Y and, within equal Y, by X. For example, (50,20)
    /// against (0,20) gives 50, so the second one comes first.
    /// </summary>
    public class ParameterLocationSorter : IComparer<RptParameter>
    {
        public int Compare(RptParameter parameterA, RptParameter parameterB)
        {
            if ((parameterA == null) && (parameterB == null))
                return 0;

            if (parameterA == null)
                return -1;

            if (parameterB == null)
                return 1;

            if (parameterA.Location.Y == parameterB.Location.Y)
                return parameterA.Location.X - parameterB.Location.X;

            return parameterA.Location.Y - parameterB.Location.Y;
        }
    }
}
