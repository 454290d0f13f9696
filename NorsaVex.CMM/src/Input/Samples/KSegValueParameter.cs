/*
 * Holds pole layout, detector and averaging settings for a value parameter and turns the pole
 * layout into one angle per pole. PoleAngles spaces NumberOfPoles angles evenly around 360 degrees
 * relative to FirstPoleAngle. It counts up for clockwise numbering and down for any other value,
 * then folds each angle into (-180, 180].
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using NorsaVex.CMM.Common;

namespace NorsaVex.CMM.Input.Samples
{
	[XmlInclude(typeof(KSegValueParameter))]
	public class KSegValueParameter : KBaseValueParameter
	{
		[XmlElement]
		public double FirstPoleAngle;
		[XmlElement]
		public EDetectorType DetectorType = EDetectorType.Min;
		[XmlElement]
		public int NumberOfAverages = 1;
		[XmlElement]
		public int NumberOfPoles = 2;
		[XmlElement]
		public ERotDirection PoleNumbering = ERotDirection.CounterClockWise;
		public ERotDirection NormalRotationDirection = ERotDirection.CounterClockWise;

		public double[] PoleAngles()
		{
			double[] values = new double[NumberOfPoles];
			// With zero poles the array is empty, so the result is empty even though the step is
			// infinite.
			double poleStep = 360.0 / NumberOfPoles;

			IEnumerable<double> angles;
			switch (PoleNumbering)
			{
				//	ClockWise is positive angle
				case ERotDirection.ClockWise:
					angles = values.Select((v, i) => FirstPoleAngle + (i * poleStep));
					break;
				//	CWW is negative angle
				case ERotDirection.Unknown:
				case ERotDirection.CounterClockWise:
				default:
					// Example: 4 poles and FirstPoleAngle 10 give 350, 260, 170, 80, which fold to
					// -10, -100, 170, 80.
					angles = values.Select((v, i) => ((NumberOfPoles - i) * poleStep) - FirstPoleAngle);
					break;
			}

			//	Fold the requested angles into the range (-180...+180]
			return angles.Select(v => (v > 180) ? (v - 360) :
				(v <= -180) ? (v + 360) : v).ToArray();
		}
	}
}
