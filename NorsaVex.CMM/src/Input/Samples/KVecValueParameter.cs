/*
 * Holds detector, averaging, harmonic and trigger settings for a value parameter, defaulting to
 * one average, a trigger ratio of 1/1 and 24 for Y_Harm.
 */
using System.Xml.Serialization;
using NorsaVex.CMM.Common;

namespace NorsaVex.CMM.Input.Samples
{
	[XmlInclude(typeof(KVecValueParameter))]
	public class KVecValueParameter : KBaseValueParameter
	{
		public EDetectorType DetectorType;
		/// <summary>
		/// Written and read under the XML element name AveragingTime instead of the field name.
		/// </summary>
		[XmlElement("AveragingTime")]
		public int NumberOfAverages = 1;
		public int X_Harm;
		public int Y_Harm = 24;
		public double TriggerDelay;
		public double TriggerMultiplier = 1.0d;
		public double TriggerDivider = 1.0d;
	}
}
