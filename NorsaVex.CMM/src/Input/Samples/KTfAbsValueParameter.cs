/*
 * Adds a time-sample count to the inherited KDutTfAbsValueParameter settings.
 */
using System.Xml.Serialization;
using NorsaVex.CMM.Common;

namespace NorsaVex.CMM.Input.Samples
{
	public class KTfAbsValueParameter : KDutTfAbsValueParameter
	{
		public ETfNumberOfTimesamples NumberOfTimesamples;
	}
}
