/*
 * Base handler for the measurement under a channel, with a factory that picks a subclass by
 * channel type. The factory chooses the child measurement by its position in the channel's
 * ElementList: index 0 for axial and process, 1 for shaft and case, 2 for speed. Most overrides
 * here do nothing, so a subclass overrides only the sections it maps. The shared Limits and Range
 * code converts between XML sections and measurement parameters and guards against a null element.
 * Limit delays are integer millisecond text in the XML and seconds as doubles in the parameters.
 */
using NorsaVex.Compass.Setup.DataModel;
using System;
using System.Globalization;

namespace NorsaVex.Compass.Setup.Controller.VimConnection
{
    public class CLVimMeasurementHandler : CLVimBaseHandler
    {
        public CLVimMeasurementHandler(CLElementBase element) : base(element)
        {
        }

        /// <summary>
        /// Any other channel type, or an element that is not a CLChannel, yields a base handler
        /// around null: its Limits and Range reads do nothing, and its Range write gives zeros.
        /// </summary>
        public static CLVimBaseHandler CreateHandler(CLElementBase element, ChannelType channelType)
        {
            if (element is CLChannel)
                switch (channelType)
                {
                    case ChannelType.axial:
                        // The as cast gives null when the child is not a CLPrimaryMeasurement,
                        // leaving the handler without an element; the cast to CLListBase throws
                        // instead if ElementList is not one.
                        return new CLVimAxialMeasurementHandler((((CLListBase)element.ElementList)[0] as CLPrimaryMeasurement));
                    case ChannelType.process:
                        return new CLVimProcessMeasurementHandler(((CLListBase)element.ElementList)[0] as CLPrimaryMeasurement);
                    case ChannelType.shaft:
                    case ChannelType.@case:
                        // Shaft and case share one handler type, and both use the second child.
                        return new CLVimVibMeasurementHandler(((CLListBase)element.ElementList)[1] as CLPrimaryMeasurement);
                    case ChannelType.speed:
                        return new CLVimSpeedMeasurementHandler(((CLListBase)element.ElementList)[2] as CLPrimaryMeasurement);
                }

            return new CLVimMeasurementHandler(null);
        }

        // 
        // Measurement
        //
        public override void ReadXmlElement(Filter xml)
        {
        }

        /// <summary>
        /// Empty defaults: calls for sections a subclass does not override leave the XML and the
        /// parameters unchanged.
        /// </summary>
        public override void WriteXmlElement(Filter xml)
        {
        }

        public override void ReadXmlElement(Measurement xml)
        {
        }

        public override void WriteXmlElement(Measurement xml)
        {
        }

        public override void ReadXmlElement(Trigger xml)
        {
        }

        public override void WriteXmlElement(Trigger xml)
        {
        }

        public override void ReadXmlElement(Speed xml)
        {
        }

        public override void WriteXmlElement(Speed xml)
        {
        }

        public override void ReadXmlElement(AuxiliaryVibrationChannel xml)
        {
        }

        public override void WriteXmlElement(AuxiliaryVibrationChannel xml)
        {
        }

        public override void ReadXmlElement(CurvePoint[] xml)
        {
        }

        public override void WriteXmlElement(CurvePoint[] xml)
        {
        }

        /// <summary>
        /// Returns at once when there is no element or no limits. For each direction present, the
        /// hysteresis is always stored, but alert and danger are stored only when present and
        /// enabled. A disabled or absent level writes nothing, so its earlier enable flag, value
        /// and delay parameters stay as they were.
        /// </summary>
        public override void ReadXmlElement(Limits xml)
        {
            if (_Element == null || xml == null) return;

            if (xml.high != null)
            {
                // Hysteresis
                SetParameterDouble(xml.high.hysteresis, EMeasurementParameterNames.HighHysteresis);
                // Alert
                if (xml.high.alert != null && xml.high.alert.enable)
                {
                    SetParameterBool(true, EMeasurementParameterNames.HighAlertEnable);
                    SetParameterDouble(xml.high.alert.value, EMeasurementParameterNames.HighAlertValue);
                    // The XML delay is integer millisecond text; for example "250" becomes 0.25
                    // before it is stored.
                    var alertDelay = GetLimitDelayValue(xml.high.alert.delay);
                    SetParameterDouble(alertDelay, EMeasurementParameterNames.HighAlertDelay);
                }
                // Danger
                if (xml.high.danger != null && xml.high.danger.enable)
                {
                    SetParameterBool(true, EMeasurementParameterNames.HighDangerEnable);
                    SetParameterDouble(xml.high.danger.value, EMeasurementParameterNames.HighDangerValue);
                    var dangerDelay = GetLimitDelayValue(xml.high.danger.delay);
                    SetParameterDouble(dangerDelay, EMeasurementParameterNames.HighDangerDelay);
                }
            }

            // Low limits follow the same rules as high limits, with their own parameter keys.
            if (xml.low != null)
            {
                // Hysteresis
                SetParameterDouble(xml.low.hysteresis, EMeasurementParameterNames.LowHysteresis);
                // Alert
                if (xml.low.alert != null && xml.low.alert.enable)
                {
                    SetParameterBool(true, EMeasurementParameterNames.LowAlertEnable);
                    SetParameterDouble(xml.low.alert.value, EMeasurementParameterNames.LowAlertValue);
                    var alertDelay = GetLimitDelayValue(xml.low.alert.delay);
                    SetParameterDouble(alertDelay, EMeasurementParameterNames.LowAlertDelay);
                }
                // Danger
                if (xml.low.danger != null && xml.low.danger.enable)
                {
                    SetParameterBool(true, EMeasurementParameterNames.LowDangerEnable);
                    SetParameterDouble(xml.low.danger.value, EMeasurementParameterNames.LowDangerValue);
                    var dangerDelay = GetLimitDelayValue(xml.low.danger.delay);
                    SetParameterDouble(dangerDelay, EMeasurementParameterNames.LowDangerDelay);
                }
            }
        }

        /// <summary>
        /// Parses integer text and divides by 1000.0 so the result keeps fractions: "1500" gives
        /// 1.5. A null string gives 0, text that is not an integer throws FormatException, and
        /// parsing uses the current culture.
        /// </summary>
        private double GetLimitDelayValue(string p)
        {
            return Convert.ToInt32(p) / 1000.0;
        }

        /// <summary>
        /// Reverse of GetLimitDelayValue: seconds times 1000, rounded to the nearest int with ties
        /// to even, and printed with the invariant culture. For example, 1.5 gives "1500", and
        /// 0.0625 gives 62.5, which rounds to "62". Values beyond the int range throw
        /// OverflowException.
        /// </summary>
        private string GetLimitDelayString(double p)
        {
            return Convert.ToInt32(p * 1000.0).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Writes nothing, leaving xml.high and xml.low as they were, when there is no element or
        /// none of the four enable flags is set. A direction is created only if its alert or danger
        /// is enabled, and inside it only the enabled levels appear, each with enable true.
        /// </summary>
        public override void WriteXmlElement(Limits xml)
        {
            if (_Element == null) return;

            var highDangerEnable = GetParameterBool(EMeasurementParameterNames.HighDangerEnable, false);
            var highAlertEnable = GetParameterBool(EMeasurementParameterNames.HighAlertEnable, false);
            var lowDangerEnable = GetParameterBool(EMeasurementParameterNames.LowDangerEnable, false);
            var lowAlertEnable = GetParameterBool(EMeasurementParameterNames.LowAlertEnable, false);
            if (!highDangerEnable && !highAlertEnable && !lowDangerEnable && !lowAlertEnable) return;

            // With only the high danger flag set, xml.high gets hysteresis and danger,
            // xml.high.alert stays null, and xml.low is not touched.
            if (highDangerEnable || highAlertEnable)
            {
                xml.high = new LimitsDirected();
                xml.high.hysteresis = GetParameterDouble(EMeasurementParameterNames.HighHysteresis, 0);
                if (highAlertEnable)
                {
                    xml.high.alert = new LimitsSeverity();
                    xml.high.alert.enable = true;
                    xml.high.alert.value = GetParameterDouble(EMeasurementParameterNames.HighAlertValue, 0);
                    var alertDelay = GetParameterDouble(EMeasurementParameterNames.HighAlertDelay, 0);
                    // Seconds are turned back into millisecond text, for example 0.25 into "250".
                    xml.high.alert.delay = GetLimitDelayString(alertDelay);
                }
                if (highDangerEnable)
                {
                    xml.high.danger = new LimitsSeverity();
                    xml.high.danger.enable = true;
                    xml.high.danger.value = GetParameterDouble(EMeasurementParameterNames.HighDangerValue, 0);
                    var dangerDelay = GetParameterDouble(EMeasurementParameterNames.HighDangerDelay, 0);
                    xml.high.danger.delay = GetLimitDelayString(dangerDelay);
                }
            }

            if (lowDangerEnable || lowAlertEnable)
            {
                xml.low = new LimitsDirected();
                xml.low.hysteresis = GetParameterDouble(EMeasurementParameterNames.LowHysteresis, 0);
                if (lowAlertEnable)
                {
                    xml.low.alert = new LimitsSeverity();
                    xml.low.alert.enable = true;
                    xml.low.alert.value = GetParameterDouble(EMeasurementParameterNames.LowAlertValue, 0);
                    var alertDelay = GetParameterDouble(EMeasurementParameterNames.LowAlertDelay, 0);
                    xml.low.alert.delay = GetLimitDelayString(alertDelay);
                }

                if (lowDangerEnable)
                {
                    xml.low.danger = new LimitsSeverity();
                    xml.low.danger.enable = true;
                    xml.low.danger.value = GetParameterDouble(EMeasurementParameterNames.LowDangerValue, 0);
                    var dangerDelay = GetParameterDouble(EMeasurementParameterNames.LowDangerDelay, 0);
                    xml.low.danger.delay = GetLimitDelayString(dangerDelay);
                }
            }
        }

        /// <summary>
        /// Both values are skipped when there is no element.
        /// </summary>
        public override void ReadXmlElement(Range xml)
        {
            if (_Element != null)
            {
                // Upper
                SetParameterDouble(xml.upper, EMeasurementParameterNames.RangeUpper);
                // Lower
                SetParameterDouble(xml.lower, EMeasurementParameterNames.RangeLower);
            }
        }

        /// <summary>
        /// Without an element, both bounds are written as 0.
        /// </summary>
        public override void WriteXmlElement(Range xml)
        {
            if (_Element != null)
            {
                // Upper
                xml.upper = GetParameterDouble(EMeasurementParameterNames.RangeUpper, 0);
                // Lower
                xml.lower = GetParameterDouble(EMeasurementParameterNames.RangeLower, 0);
            }
            else
            {
                xml.upper = 0;
                xml.lower = 0;
            }
        }

        public override void ReadXmlElement(Unit xml)
        {
        }

        /// <summary>
        /// Writes a fixed identity unit (offset 0, scaling 1, text "eu") that ignores the element;
        /// the read side stores nothing.
        /// </summary>
        public override void WriteXmlElement(Unit xml)
        {
            // linear
            xml.linear = new Linear();
            xml.linear.offset = 0;
            xml.linear.scaling = 1;
            // text
            xml.text = "eu";
        }
    }
}
