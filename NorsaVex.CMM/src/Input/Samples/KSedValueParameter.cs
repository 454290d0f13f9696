/*
 * Extends the base value parameter with plain public fields for line count, detector, weighting,
 * averaging, span, envelope band and measuring interval; none has an initializer, so each holds
 * its type's default until set.
 */
using System.Xml.Serialization;
using NorsaVex.CMM.Common;

namespace NorsaVex.CMM.Input.Samples
{
	public class KSedValueParameter : KBaseValueParameter 
	{
		public ENumberOfLines NumberOfLines;
		public EDetectorType DetectorType;
		public EWeighting Weighting;
		public int NumberOfAverages;
		public double AveragingOverlap;
		public EFrequencySpan FrequencySpan;
		public double LowerEnvelopeFrequency;
		public double UpperEnvelopeFrequency;
		public double MinimumMeasuringInterval;
	}
}
