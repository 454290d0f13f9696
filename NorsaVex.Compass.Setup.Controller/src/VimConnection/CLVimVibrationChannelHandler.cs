/*
 * Maps a vibration channel element's parameters to and from the XML objects of a signal-processing
 * strand and of an auxiliary vibration channel. Each ReadXmlElement copies XML values into
 * parameters, and each WriteXmlElement fills a newly created XML object from parameters, using the
 * given default when a parameter supplies none. Channel, sensor and sensitivity parts are handled
 * here, while filter, measurement, trigger, speed, unit and range parts go to a measurement
 * handler. That handler is built from ChannelType on first use and then cached, so the channel
 * type should be set before the first read or write that reaches it.
 */
namespace NorsaVex.Compass.Setup.Controller.VimConnection {

    using System;

    using NorsaVex.Compass.Setup.DataModel;

    public class CLVimVibrationChannelHandler : CLVimChannelHandler {

        public CLVimVibrationChannelHandler(CLElementBase element)
            : base(element) {
        }

        #region Xml Element Overrides

        public override void ReadXmlElement(Strand xml) {
            ReadXmlElement(xml.channel);
            MeasHandler.ReadXmlElement(xml.filter);
            MeasHandler.ReadXmlElement(xml.measurement);
            MeasHandler.ReadXmlElement(xml.trigger);
            MeasHandler.ReadXmlElement(xml.speed);
            ReadXmlElement(xml.sensitivity);
        }

        public override void WriteXmlElement(Strand xml) {
            // Each part is created inside the call and assigned to the strand, so any field a
            // handler leaves alone keeps its class's constructor default.
            WriteXmlElement(xml.channel = new Channel());
            MeasHandler.WriteXmlElement(xml.filter = new Filter());
            MeasHandler.WriteXmlElement(xml.measurement = new Measurement());
            MeasHandler.WriteXmlElement(xml.trigger = new Trigger());
            MeasHandler.WriteXmlElement(xml.speed = new Speed());
            WriteXmlElement(xml.sensitivity = new Linear());
        }

        /// <summary>
        /// Only the enable flag and the two limits are read. okHighEnable and okLowEnable are
        /// produced on write from the parameters' enabled state and are not read back.
        /// </summary>
        public override void ReadXmlElement(Channel xml) {
            SetParameterBool(xml.enable, EChannelParameterNames.Enabled);
            SetParameterDouble(xml.okHigh, EChannelParameterNames.AlarmHigh);
            SetParameterDouble(xml.okLow, EChannelParameterNames.AlarmLow);
        }

        public override void WriteXmlElement(Channel xml) {
            xml.enable = GetParameterBool(EChannelParameterNames.Enabled, false);
            xml.okHighEnable = GetParameterEnabled(EChannelParameterNames.AlarmHigh, true);
            xml.okHigh = GetParameterDouble(EChannelParameterNames.AlarmHigh, 0.0);
            xml.okLowEnable = GetParameterEnabled(EChannelParameterNames.AlarmLow, true);
            xml.okLow = GetParameterDouble(EChannelParameterNames.AlarmLow, 0.0);
        }

        /// <summary>
        /// Only the offset is read. Scaling is not stored; it is recomputed on write from the
        /// sensitivity unit and value.
        /// </summary>
        public override void ReadXmlElement(Linear xml) {
            SetParameterDouble(xml.offset, EChannelParameterNames.Offset);
        }

        public override void WriteXmlElement(Linear xml) {
            xml.offset = GetParameterDouble(EChannelParameterNames.Offset, 0.0);
            string siUnitString = GetParameterString(EChannelParameterNames.SensScaleOutUnit, "mV/eu");
            // The factor for the unit text (default "mV/eu") is divided by the sensitivity value
            // (default 1.0): with a factor f and a sensitivity of 100, the written scaling is
            // f/100.
            xml.scaling = GetSIUnitScaling(siUnitString) / (GetParameterDouble(EChannelParameterNames.SensitivityScaling, 1.0));
        }

        #endregion

        public override void ReadXmlElement(AuxiliaryVibrationChannel xml) {
            // The property bag is read first, and it writes into a child measurement rather than
            // into this channel's parameters.
            ReadProperties(xml.bag);
            // The cast picks the AuxiliaryChannel overload at compile time. Without it, the call
            // would resolve to this same method and recurse.
            ReadXmlElement((AuxiliaryChannel)xml);
            MeasHandler.ReadXmlElement(xml);
            MeasHandler.ReadXmlElement(xml.unit);
            ReadXmlElement(xml.sensor);
            ReadXmlElement(xml.sensitivity);
            MeasHandler.ReadXmlElement(xml.range);
        }

        public override void WriteXmlElement(AuxiliaryVibrationChannel xml) {
            WriteXmlElement((AuxiliaryChannel)xml);
            xml.bag = WriteProperties();
            // Written from the stored ChannelType. Reading does not set ChannelType from the XML.
            xml.channelType = ChannelType;
            MeasHandler.WriteXmlElement(xml.unit = new Unit());
            MeasHandler.WriteXmlElement(xml);
            WriteXmlElement(xml.sensor = new Sensor ());
            WriteXmlElement(xml.sensitivity = new Sensitivity());
            MeasHandler.WriteXmlElement(xml.range = new Range());
        }

        public override void ReadXmlElement(Sensor xml) {
            SetParameterDouble(xml.angle, EChannelParameterNames.Angle);
            SetParameterString(xml.type, EChannelParameterNames.SensorType);
        }

        public override void WriteXmlElement(Sensor xml) {
            xml.angle = GetParameterDouble(EChannelParameterNames.Angle, 0.0);
            xml.type = GetParameterString(EChannelParameterNames.SensorType, "");
        }

        public override void ReadXmlElement(Sensitivity xml) {
            SetParameterUIString(xml.text, EChannelParameterNames.SensScaleOutUnit);
            SetParameterDouble(xml.scaling, EChannelParameterNames.SensitivityScaling);
        }

        public override void WriteXmlElement(Sensitivity xml) {
            xml.text = GetParameterUIString(EChannelParameterNames.SensScaleOutUnit, "");
            // The default here is 0.0, unlike the 1.0 the Linear writer uses when it divides by
            // this same parameter.
            xml.scaling = GetParameterDouble(EChannelParameterNames.SensitivityScaling, 0.0);
        }

        #region Measurement Handler

        private CLVimMeasurementHandler _MeasHandler;

        /// <summary>
        /// Built from the element and whichever ChannelType is current at first access. The as-cast
        /// yields null if CreateHandler returns a different handler type.
        /// </summary>
        protected CLVimMeasurementHandler MeasHandler {
            get {
                if (_MeasHandler == null)
                    _MeasHandler = CLVimMeasurementHandler.CreateHandler(_Element, ChannelType) as CLVimMeasurementHandler;
                return _MeasHandler;
            }
        }

        #endregion Measurement Handler

        #region Channel Type

        private ChannelType _ChannelType;
        protected ChannelType ChannelType {
            get {
                return _ChannelType;
            }
            set {
                _ChannelType = value;
            }
        }

        /// <summary>
        /// Forces the specified ChannelType for the channel.
        /// </summary>
        /// <param name="channelType">The channel type.</param>
        /// <param name="sensorType">The sensor type.</param>
        public virtual void SetChannelType(ChannelType channelType, string sensorType) {
            // Stores the type, then writes the enum member name and the sensor type into the
            // matching lookup parameters, skipping any the element lacks. A measurement handler
            // that already exists is not rebuilt, so it keeps the old type.
            ChannelType = channelType;

            CLLookupParameter parChannelType = _Element.ParameterList[EChannelParameterNames.ChannelType] as CLLookupParameter;
            if (parChannelType != null)
                parChannelType.SetOPCValue(null, channelType.ToString());

            CLLookupParameter parSensorType = _Element.ParameterList[EChannelParameterNames.SensorType] as CLLookupParameter;
            if (parSensorType != null)
                parSensorType.SetOPCValue(null, sensorType);
        }

        /// <summary>
        /// Derives ChannelType from the lookup id of the element's ChannelType parameter, so
        /// "Single_Shaft" becomes shaft. An unlisted id or a missing parameter gives none, and
        /// nothing is written back to parameters.
        /// </summary>
        public void SetChannelType() {
            CLLookupParameter parChannelType = _Element.ParameterList[EChannelParameterNames.ChannelType] as CLLookupParameter;
            if (parChannelType != null) {
                switch(parChannelType.LookupId) {
                    case "EmptyChannel":
                        ChannelType = ChannelType.none;
                        break;
                    case "AxialPosition":
                        ChannelType = ChannelType.axial;
                        break;
                    case "ProcessInput":
                        ChannelType = ChannelType.process;
                        break;
                    case "Single_Case":
                        ChannelType = ChannelType.@case;
                        break;
                    case "Single_Shaft":
                        ChannelType = ChannelType.shaft;
                        break;
                    case "TachoInput":
                        ChannelType = ChannelType.speed;
                        break;
                    default:
                        ChannelType = ChannelType.none;
                        break;
                }
            }
            else
                ChannelType = ChannelType.none;
        }

        #endregion Channel Type 

        #region Measurement

        private CLPrimaryMeasurement _Measurement;

        protected CLPrimaryMeasurement Measurement {
            get {
                return _Measurement;
            }
            set {
                _Measurement = value;
            }
        }

        #endregion Measurement

        #region Properties

        /// <summary>
        /// Copies DCUpperRange and DCLowerRange into the alarm-high and alarm-low parameters of the
        /// child at index 4, but only when that child is a primary measurement. A missing property
        /// passes null on.
        /// </summary>
        private void ReadProperties(Property[] xml) {
            CLVimPropertyBag bag = new CLVimPropertyBag(xml);

            CLPrimaryMeasurement measurement = _Element.ElementList[4] as CLPrimaryMeasurement;
            if (measurement != null) {
                SetParameterString(measurement, bag.ReadProperty("DCUpperRange", null), EMeasurementParameterNames.MeasurementAlarmHigh);
                SetParameterString(measurement, bag.ReadProperty("DCLowerRange", null), EMeasurementParameterNames.MeasurementAlarmLow);
            }
        }

        /// <summary>
        /// Mirrors ReadProperties, writing "" for a limit without a value. Nothing is added to the
        /// bag when the child at index 4 is not a primary measurement.
        /// </summary>
        private Property[] WriteProperties() {
            CLVimPropertyBag bag = new CLVimPropertyBag();

            CLPrimaryMeasurement measurement = _Element.ElementList[4] as CLPrimaryMeasurement;
            if (measurement != null) {
                bag.WriteProperty("DCUpperRange", GetParameterString(measurement, EMeasurementParameterNames.MeasurementAlarmHigh, ""));
                bag.WriteProperty("DCLowerRange", GetParameterString(measurement, EMeasurementParameterNames.MeasurementAlarmLow, ""));
            }

            return bag.WriteProperties();
        }

        #endregion Properties
    }
}
