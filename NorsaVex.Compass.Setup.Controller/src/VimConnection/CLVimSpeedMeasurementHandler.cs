namespace NorsaVex.Compass.Setup.Controller.VimConnection
{
    using NorsaVex.Compass.Setup.DataModel;

    /// <summary>
    /// A handler for a CL-measurement, when the mesurement is a speed measurement
    /// </summary>
    public class CLVimSpeedMeasurementHandler : CLVimMeasurementHandler
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public CLVimSpeedMeasurementHandler( CLElementBase element ) :
            base( element )
        {
        }

        /// <summary>
        /// Overridden method to read the data of a xml Trigger-element into a CLElement
        /// </summary>
        public override void ReadXmlElement( Trigger xml )
        {
            // Each trigger attribute is copied one to one, except the slope, which the setup
            // document stores inverted.
            SetParameterBool( xml.autoEnable, EChannelParameterNames.TachoAutoEnable );
            SetParameterDouble( xml.tachoLevel, EChannelParameterNames.TachoLevel );
            SetParameterDouble( xml.hysteresis, EChannelParameterNames.TachoHysteresis );
            // The document stores negativeSlope while the element keeps TachoPositiveSlope, so the
            // flag is negated here and negated back in WriteXmlElement; dropping either negation
            // flips the slope on a round trip.
            SetParameterBool( !xml.negativeSlope, EChannelParameterNames.TachoPositiveSlope );
        }

        /// <summary>
        /// Overridden method to write the data of a CLElement to a xml Trigger-element
        /// </summary>
        public override void WriteXmlElement( Trigger xml )
        {
            xml.autoEnable = GetParameterBool( EChannelParameterNames.TachoAutoEnable, false );
            xml.tachoLevel = GetParameterDouble( EChannelParameterNames.TachoLevel, 0.0d );
            xml.hysteresis = GetParameterDouble( EChannelParameterNames.TachoHysteresis, 0.0d );
            // With no stored parameter the default false gives negativeSlope true, so an unset
            // element writes a negative slope.
            xml.negativeSlope = !GetParameterBool( EChannelParameterNames.TachoPositiveSlope, false );
        }

        /// <summary>
        /// Overridden method to read the data of a xml Speed-element into a CLElement
        /// </summary>
        public override void ReadXmlElement( Speed xml )
        {
            SetParameterDouble( xml.measuringTime, EMeasurementParameterNames.MeasuringTime );
            SetParameterDouble( xml.timeOut, EChannelParameterNames.TimeOut );
            // Multiplier and divider are written back with a default of 0, so an element with no
            // stored divider produces a zero divider in the document.
            SetParameterInt( xml.multiplier, EPrimaryMeasurementParameterNames.Multiplier );
            SetParameterInt( xml.divider, EPrimaryMeasurementParameterNames.Divider );
        }

        /// <summary>
        /// Overridden method to write the data of a CLElement to a xml Speed-element
        /// </summary>
        public override void WriteXmlElement( Speed xml )
        {
            xml.measuringTime = GetParameterDouble( EMeasurementParameterNames.MeasuringTime, 0.0d );
            xml.timeOut = GetParameterDouble( EChannelParameterNames.TimeOut, 0.0d );
            xml.multiplier = GetParameterInt( EPrimaryMeasurementParameterNames.Multiplier, 0 );
            xml.divider = GetParameterInt( EPrimaryMeasurementParameterNames.Divider, 0 );
        }

        /// <summary>
        /// Overridden method to read the data of an Auxiliary channel from xml-element
        /// </summary>
        public override void ReadXmlElement( AuxiliaryVibrationChannel xml )
        {
            // The limits are read first through the Limits overload, then the scalar attributes;
            // the detector attribute is ignored for speed channels.
            ReadXmlElement( xml.limits );
            SetParameterDouble( xml.reference, EMeasurementParameterNames.Reference );
            SetParameterDouble( xml.deadband, EMeasurementParameterNames.Deadband );
            SetParameterDouble( xml.updateRate, EPrimaryMeasurementParameterNames.OutputRate );
        }

        /// <summary>
        /// Overridden method to write the data of an Auxiliary  channel do xml-element
        /// </summary>
        public override void WriteXmlElement( AuxiliaryVibrationChannel xml )
        {
            // A new Limits object is attached before it is filled, so any limits already on the
            // element are replaced, never merged.
            WriteXmlElement( xml.limits = new Limits() );
            // Speed channels have no detector parameter, so the document always gets rms here.
            xml.detector = Detector.rms;
            xml.reference = GetParameterDouble( EMeasurementParameterNames.Reference, 0.0d );
            xml.deadband = GetParameterDouble( EMeasurementParameterNames.Deadband, 0.0d );
            xml.updateRate = GetParameterDouble( EPrimaryMeasurementParameterNames.OutputRate, 0.0d );
        }

        /// <summary>
        /// Overridden method to read the unit from xml-element
        /// </summary>
        public override void ReadXmlElement( Unit xml )
        {
            // channelNo is not used by the code shown; only the unit text is transferred.
            var channelNo = ((CLMemberBase)this._Element).Owner;

            SetParameterUIString( xml.text, EMeasurementParameterNames.UnitSelection );
        }

        /// <summary>
        /// Overridden method to write the unit to xml-element
        /// </summary>
        public override void WriteXmlElement( Unit xml )
        {
            var channelNo = ((CLMemberBase)this._Element).Owner;

            xml.linear = new Linear();
            xml.linear.offset = 0.0d;
            // The scaling is derived from the stored unit selection, falling back to "mV" when
            // none is set, while the text falls back to an empty string; the offset is always 0.
            xml.linear.scaling = GetUIUnitScaling( GetParameterString( EMeasurementParameterNames.UnitSelection, "mV" ) );
            xml.text = GetParameterUIString( EMeasurementParameterNames.UnitSelection, "" );
        }

    }
}
