/*
 * Pairs a sample input block with an array value in one holder; the constructor stores both in
 * settable properties and checks neither.
 */
using NorsaVex.CMM.Input;
using NorsaVex.CMM.Values;

namespace NorsaVex.CMM.Input.Samples
{
	public class ArrayContainerHelper
	{
		public CmmInputBlock.SampleInputBlock SampleInputBlock { get; set; }

		public KArrayValue ArrayValue { get; set; }

		public ArrayContainerHelper(CmmInputBlock.SampleInputBlock arrayInputBlock, KArrayValue arrayValue)
		{
			SampleInputBlock = arrayInputBlock;
			ArrayValue = arrayValue;
		}
	}
}
