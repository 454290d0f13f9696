/*
 * Adds a time-sample count to KDutTfTrkValueParameter; the XmlInclude attributes declare the two
 * Dut parameter types to the XML serializer.
 */
using System.Xml.Serialization;
using NorsaVex.CMM.Common;

namespace NorsaVex.CMM.Input.Samples
{
	[XmlInclude(typeof(KDutTfTrkValueParameter))]
	[XmlInclude(typeof(KDutTfAbsValueParameter))]
	public class KTfTrkValueParameter : KDutTfTrkValueParameter
	{
		public ETfNumberOfTimesamples NumberOfTimesamples;
	}
}
