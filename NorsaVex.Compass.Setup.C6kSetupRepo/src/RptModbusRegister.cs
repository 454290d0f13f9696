/*
 * One row of the Modbus/OPC register report, linking a register to its channel, measurement,
 * parameter, OPC address, unit, ranges and alarm limits. Every field is held as text, including
 * IsWritable and the numeric limits.
 */
namespace NorsaVex.Compass.Setup.C6k_SetupReport
{
    public class RptModbusRegister
    {
        public string Register { get; set; }
        public string ChannelName { get; set; }
        public string MeasurementName { get; set; }
        public string ParameterName { get; set; }
        public string Remarks { get; set; }
        public string OpcUrl { get; set; }
        public string OpcBlockName { get; set;}
        public string OpcParameterName { get; set; }
        public string IsWritable { get; set; }
        public string MachineName { get; set; }
        public string Unit { get; set; }
        public string Detector { get; set; }
        public string RangeLow { get; set; }
        public string RangeHigh { get; set; }
        public string LimitDangerLow { get; set; }
        public string LimitAlertLow { get; set; }
        public string LimitAlertHigh { get; set; }
        public string LimitDangerHigh { get; set; }
    }
}
