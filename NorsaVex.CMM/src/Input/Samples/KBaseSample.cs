using System;
using System.Xml.Serialization;

using NorsaVex.CMM.Monitoring;
using NorsaVex.CMM.Values;
using NorsaVex.CMM.Processing;
using NorsaVex.CMM.Common;

using log4net;

namespace NorsaVex.CMM.Input.Samples
{
    [XmlInclude(typeof(KAsValueParameter))]
    [XmlInclude(typeof(KAsAbsValueParameter))]
    [XmlInclude(typeof(KAsTrkValueParameter))]
    public class KAsAbsValueParameter : KAsValueParameter
    {
        public EFrequencySpan AbsoluteSpan;
    }
    public class KAsTrkValueParameter : KAsValueParameter
    {
        public double TriggerMultiplier;
        public double TriggerDivider;
        public EOrderSpan OrderSpan;
    }

    public class KAsValueParameter : KBaseValueParameter
    {
        public ENumberOfLines NumberOfLines;

        public EDetectorType DetectorType;

        public EWeighting Weighting;

        public int NumberOfAverages;

        public double AveragingOverlap;
    }


    /// <summary>
    /// Every derived parameter type must be listed here for XmlSerializer to read or write it
    /// through a KBaseValueParameter reference.
    /// </summary>
    [XmlInclude(typeof(KBaseValueParameter))]
    [XmlInclude(typeof(KAsValueParameter))]
    [XmlInclude(typeof(KAsAbsValueParameter))]
    [XmlInclude(typeof(KAsTrkValueParameter))]
    [XmlInclude(typeof(KBcsValueParameter))]
    [XmlInclude(typeof(KSedValueParameter))]
    [XmlInclude(typeof(KCpbValueParameter))]
    [XmlInclude(typeof(KDutTfAbsValueParameter))]
    [XmlInclude(typeof(KDutTfTrkValueParameter))]
    [XmlInclude(typeof(KDutAbsValueParameter))]
    [XmlInclude(typeof(KDutTrkValueParameter))]
    [XmlInclude(typeof(KTfAbsValueParameter))]
    [XmlInclude(typeof(KTfTrkValueParameter))]
    [XmlInclude(typeof(KBpValueParameter))]
    [XmlInclude(typeof(KVecValueParameter))]
    [XmlInclude(typeof(KRpmValueParameter))]
    [XmlInclude(typeof(KGatedDcValueParameter))]
    [XmlInclude(typeof(KSegValueParameter))]
    public class KBaseValueParameter
    {
        public int LineCount;

        /// <summary>
        /// DeadbandAbsolute is always in [eu] and only active for updates that are sent by a Polling/Change
        /// SamItem input block if DeadbandMode is set to Absolute or Combined 
        /// </summary>
        [XmlElement("DeadbandAbsolute")]
        public double DeadbandAbsolute;

        /// <summary>
        /// DeadbandRelative is always in [%] and only active for updates that are sent by a Polling/Change
        /// SamItem input block if DeadbandMode is set to Relative or Combined
        /// </summary>
        [XmlElement("DeadbandRelative")]
        public double DeadbandRelative;

        [XmlElement("MeasurementDimension")]
        public SamDataTypes.Types.EDimensions MeasurementDimension;
    }

    public class KBcsValueParameter : KBaseValueParameter
    {
        public ENumberOfLines NumberOfLines;

        public EBcsDetectorType DetectorType;

        public EWeighting Weighting;

        public int NumberOfAverages;

        public double AveragingOverlap;

        public EFrequencySpan FrequencySpan;
    }

    [XmlInclude(typeof(KBpValueParameter))]

    public class KBpValueParameter : KBaseValueParameter
    {
        public EDetectorType DetectorType;

        [XmlElement("LowerDetectingFrequency")]
        public double FilterLowerEdge;

        /// <summary>
        /// The XML element name differs from the field name; the value must stay at least 1.
        /// </summary>
        [XmlElement("AveragingTime")]
        public int NumberOfAverages = 1;  // Must not be 0 (for no averaging, use '1')

        /// <summary>
        /// The XML element names (Limiting/Detecting) do not match the field names (Span/Edge), so
        /// renaming either side changes the file format.
        /// </summary>
        [XmlElement("LowerLimitingFrequency")]
        public double FilterLowerSpan = 1000;

        [XmlElement("UpperLimitingFrequency")]
        public double FilterUpperSpan = 10000;

        [XmlElement("UpperDetectingFrequency")]
        public double FilterUpperEdge = 1000;

        /// <summary>
        /// Can be higher or lower than "1", but shall not be "0"
        /// </summary>
        public double TriggerMultiplier = 1.0;
        /// <summary>
        /// Used with TriggerMultiplier to scale the trigger; a value of 0 must not be used, as with
        /// the multiplier.
        /// </summary>
        public double TriggerDivider = 1.0;

        /// <summary>
        /// Positive values for early edge triggerings, negative ones for late edge triggerings
        /// </summary>
        public double TriggerDelay;

    }

    public class KCpbValueParameter : KBaseValueParameter
    {
        public EDetectorType DetectorType;

        public int AveragingTime;

        public KCpbValueParameterUpperBand UpperBand;

        public KCpbValueParameterLowerBand LowerBand;

        public class KCpbValueParameterLowerBand
        {
            /// <summary>
            /// Frequency holds one of three center-frequency enums, and the XML element name tells
            /// which; e.g. Cpb23LowerBand is read as ECpb23CenterFrequency.
            /// </summary>
            [XmlElement("Cpb70LowerBand", typeof(ECpb70CenterFrequency))]
            [XmlElement("Cpb23LowerBand", typeof(ECpb23CenterFrequency))]
            [XmlElement("Cpb6LowerBand", typeof(ECpb6CenterFrequency))]
            public Object Frequency;
        }

        public class KCpbValueParameterUpperBand
        {
            /// <summary>
            /// The upper band uses the same three enum types under its own element names, so the
            /// two bands may use different resolutions only if the reader allows it.
            /// </summary>
            [XmlElement("Cpb70UpperBand", typeof(ECpb70CenterFrequency))]
            [XmlElement("Cpb6UpperBand", typeof(ECpb6CenterFrequency))]
            [XmlElement("Cpb23UpperBand", typeof(ECpb23CenterFrequency))]
            public Object Frequency;
        }
    }
}
