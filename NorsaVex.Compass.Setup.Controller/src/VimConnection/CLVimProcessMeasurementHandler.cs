/*
 * Maps a process measurement to the auxiliary vibration channel XML, overriding the base handler's
 * empty measurement, channel, curve, range and unit methods. The curve points are stored on the
 * owning CLChannel rather than on the measurement: point 0 as activate level and frequency, point
 * 1 as deactivate level and frequency. Writing always emits an rms detector, a two-point curve and
 * a unit scaling of 1.
 */
using NorsaVex.Compass.Setup.DataModel;
using System;

namespace NorsaVex.Compass.Setup.Controller.VimConnection
{
    public class CLVimProcessMeasurementHandler : CLVimMeasurementHandler
    {
        public CLVimProcessMeasurementHandler(CLElementBase element) : base(element)
        {
        }

        // 
        // Main Meas
        //
        public override void ReadXmlElement(Measurement xml)
        {
            // MeasuringTime
            SetParameterDouble(xml.measuringTime, EMeasurementParameterNames.MeasuringTime);
        }

        public override void WriteXmlElement(Measurement xml)
        {
            // MeasuringTime
            xml.measuringTime = GetParameterDouble(EMeasurementParameterNames.MeasuringTime, 0);
        }

        /// <summary>
        /// Reads limits through the base Limits code, then the curve, then the scalar values;
        /// updateRate goes to the primary measurement's UpdateTime key.
        /// </summary>
        public override void ReadXmlElement(AuxiliaryVibrationChannel xml)
        {
            // Limits
            ReadXmlElement(xml.limits);
            // curveSetting
            ReadXmlElement(xml.curveSetting);
            // Reference
            SetParameterDouble(xml.reference, EMeasurementParameterNames.ReferenceLevel);
            // Deadband
            SetParameterDouble(xml.deadband, EMeasurementParameterNames.Deadband);
            // UpdateTime
            SetParameterDouble(xml.updateRate, EPrimaryMeasurementParameterNames.UpdateTime);
        }

        /// <summary>
        /// New limits and a two-point curve are created before they are filled, so the curve writer
        /// can index [0] and [1].
        /// </summary>
        public override void WriteXmlElement(AuxiliaryVibrationChannel xml)
        {
            // Limits
            WriteXmlElement(xml.limits = new Limits());
            // CurveSetting
            WriteXmlElement(xml.curveSetting = new CurvePoint[] { new CurvePoint(), new CurvePoint() });
            // Reference
            xml.detector = Detector.rms;
            xml.reference = GetParameterDouble(EMeasurementParameterNames.ReferenceLevel, 0);
            // Deadband
            xml.deadband = GetParameterDouble(EMeasurementParameterNames.Deadband, 0);
            // UpdateTime
            xml.updateRate = GetParameterDouble(EPrimaryMeasurementParameterNames.UpdateTime, 0);
        }

        /// <summary>
        /// Needs _Element to be a CLMemberBase whose Owner is a CLChannel, and an array of at least
        /// two points: extra points are ignored, and fewer throw IndexOutOfRangeException. Each
        /// point's value is a level and its output a frequency.
        /// </summary>
        public override void ReadXmlElement(CurvePoint[] xml)
        {
            var channel = ((CLMemberBase)this._Element).Owner as CLChannel;
            // Map low point to activate level
            SetParameterDouble(channel, xml[0].value, EChannelParameterNames.ActivateLevel);
            SetParameterDouble(channel, xml[0].output, EChannelParameterNames.ActivateFrequency);
            // Map high point to deactivate level
            SetParameterDouble(channel, xml[1].value, EChannelParameterNames.DeActivateLevel);
            SetParameterDouble(channel, xml[1].output, EChannelParameterNames.DeActivateFrequency);
        }

        /// <summary>
        /// Fills the two points passed in from the channel's parameters, with 0 as fallback.
        /// </summary>
        public override void WriteXmlElement(CurvePoint[] xml)
        {
            var channel = ((CLMemberBase)_Element).Owner as CLChannel;
            // Map low point to activate level
            xml[0].value = GetParameterDouble(channel, EChannelParameterNames.ActivateLevel, 0);
            xml[0].output = GetParameterDouble(channel, EChannelParameterNames.ActivateFrequency, 0);
            // Map high point to deactivate level
            xml[1].value = GetParameterDouble(channel, EChannelParameterNames.DeActivateLevel, 0);
            xml[1].output = GetParameterDouble(channel, EChannelParameterNames.DeActivateFrequency, 0);
        }

        /// <summary>
        /// Unlike the base version, this has no null-element check.
        /// </summary>
        public override void ReadXmlElement(Range xml)
        {
            // Upper
            SetParameterDouble(xml.upper, EMeasurementParameterNames.RangeUpper);
            // Lower
            SetParameterDouble(xml.lower, EMeasurementParameterNames.RangeLower);
        }

        public override void WriteXmlElement(Range xml)
        {
            // Upper
            xml.upper = GetParameterDouble(EMeasurementParameterNames.RangeUpper, 0);
            // Lower
            xml.lower = GetParameterDouble(EMeasurementParameterNames.RangeLower, 0);
        }

        /// <summary>
        /// Only the linear offset (as DcOffset) and the unit text are read. Scaling is ignored, and
        /// a missing linear block leaves DcOffset unchanged.
        /// </summary>
        public override void ReadXmlElement(Unit xml)
        {
            var measurement = ((CLMemberBase)_Element).Owner;
            // Linear
            if (xml.linear != null)
            {
                // Offset
                SetParameterDouble(xml.linear.offset, EPrimaryMeasurementParameterNames.DcOffset);
            }
            // Text
            SetParameterUIString(xml.text, EMeasurementParameterNames.Unit);
        }

        /// <summary>
        /// Scaling is always written as 1; the offset comes from DcOffset and the text from the
        /// Unit parameter, with "" as fallback.
        /// </summary>
        public override void WriteXmlElement(Unit xml)
        {
            var measurement = ((CLMemberBase)_Element).Owner;
            // Linear
            xml.linear = new Linear();
            // Offset
            xml.linear.offset = GetParameterDouble(EPrimaryMeasurementParameterNames.DcOffset, 0);
            // Scaling
            xml.linear.scaling = 1;
            // Text
            xml.text = GetParameterUIString(EMeasurementParameterNames.Unit, "");
        }
    }
}
