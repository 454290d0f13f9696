namespace NorsaVex.Compass.Setup.Controller.VimConnection
{
    using System;
    using NorsaVex.Compass.Setup.DataModel;

    /// <summary>
    /// A handler for a vib CL-measurement
    /// </summary>
    public class CLVimVibMeasurementHandler : CLVimMeasurementHandler
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public CLVimVibMeasurementHandler( CLElementBase element ) :
            base( element )
        {
        }

        /// <summary>
        /// Overridden method to read the data of a xml Filter-element into a CLElement
        /// </summary>
        public override void ReadXmlElement( Filter xml )
        {
            // The lower cutoff is stored as HighpassFilter and the upper cutoff as LowpassFilter;
            // WriteXmlElement uses the same pairing, so both directions must change together.
            SetParameterFreq( xml.lowerCutoff, EPrimaryMeasurementParameterNames.HighpassFilter );
            SetParameterFreq( xml.upperCutoff, EPrimaryMeasurementParameterNames.LowpassFilter );
        }

        /// <summary>
        /// Overridden method to write the data of a CLElement to a xml Filter-element
        /// </summary>
        public override void WriteXmlElement( Filter xml )
        {
            xml.lowerCutoff = GetParameterFreq( EPrimaryMeasurementParameterNames.HighpassFilter, 0.0d );
            xml.upperCutoff = GetParameterFreq( EPrimaryMeasurementParameterNames.LowpassFilter, 0.0d );
        }

        /// <summary>
        /// Overridden method to read the data of a xml Measurement-element into a CLElement
        /// </summary>
        public override void ReadXmlElement( Measurement xml )
        {
            SetParameterDouble( xml.measuringTime, EMeasurementParameterNames.MeasuringTime );
        }

        /// <summary>
        /// Overridden method to write the data of a CLElement to a xml Measurement-element
        /// </summary>
        public override void WriteXmlElement( Measurement xml )
        {
            xml.measuringTime = GetParameterDouble( EMeasurementParameterNames.MeasuringTime, 0.0d );
        }

        /// <summary>
        /// Overridden method to read the data of an Auxiliary channel from xml-element
        /// </summary>
        public override void ReadXmlElement( AuxiliaryVibrationChannel xml )
        {
            ReadXmlElement( xml.limits );
            // The detector is kept as the enum's name string, which WriteXmlElement turns back
            // into a Detector with Enum.Parse.
            SetParameterString( xml.detector.ToString(), EMeasurementParameterNames.Detector );
            SetParameterDouble( xml.reference, EMeasurementParameterNames.Reference );
            SetParameterDouble( xml.deadband, EMeasurementParameterNames.Deadband );
            SetParameterDouble( xml.updateRate, EPrimaryMeasurementParameterNames.OutputRate );
        }

        /// <summary>
        /// Overridden method to write the data of an Auxiliary  channel do xml-element
        /// </summary>
        public override void WriteXmlElement( AuxiliaryVibrationChannel xml )
        {
            // A new Limits object is attached before it is filled, so earlier limits on the
            // element are replaced rather than merged.
            WriteXmlElement( xml.limits = new Limits() );
            // Enum.Parse throws when the stored string is empty or is no Detector name, so an
            // element with no Detector parameter cannot be written; CreateVimDocument then logs
            // the exception and returns null.
            xml.detector = (Detector)Enum.Parse( typeof( Detector ), GetParameterString( EMeasurementParameterNames.Detector, "" ) );
            xml.reference = GetParameterDouble( EMeasurementParameterNames.Reference, 0.0d );
            xml.deadband = GetParameterDouble( EMeasurementParameterNames.Deadband, 0.0d );
            xml.updateRate = GetParameterDouble( EPrimaryMeasurementParameterNames.OutputRate, 0.0d );
        }

        /// <summary>
        /// Overridden method to read the range from xml-element
        /// </summary>
        public override void ReadXmlElement( Range xml )
        {
            // Upper and lower bounds are copied as given; nothing here checks that lower is below
            // upper.
            SetParameterDouble( xml.upper, EMeasurementParameterNames.UpperRange );
            SetParameterDouble( xml.lower, EMeasurementParameterNames.LowerRange );
        }

        /// <summary>
        /// Overridden method to write the range to xml-element
        /// </summary>
        public override void WriteXmlElement( Range xml )
        {
            xml.upper = GetParameterDouble( EMeasurementParameterNames.UpperRange, 0.0d );
            xml.lower = GetParameterDouble( EMeasurementParameterNames.LowerRange, 0.0d );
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
            // The scaling comes from the unit selection, defaulting to "mV", and the offset is
            // fixed at 0, so a round trip keeps only the unit text.
            xml.linear.scaling = GetUIUnitScaling( GetParameterString( EMeasurementParameterNames.UnitSelection, "mV" ) );
            xml.text = GetParameterUIString( EMeasurementParameterNames.UnitSelection, "" );
        }

    }
}
