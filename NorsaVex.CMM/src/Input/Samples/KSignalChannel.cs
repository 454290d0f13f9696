/*
 * Describes where a signal channel sits and which kind of sensor feeds it, with each stored
 * setting written as an XML element.
 */
using System.Xml.Serialization;
using NorsaVex.CMM.Common;
using NorsaVex.CMM.SamDataTypes.Types;

namespace NorsaVex.CMM.Input.Samples
{
	public class KSignalChannel
	{
		[XmlElement]
		public int SmmSlot;

		[XmlElement]
		public int ChanNum;

		[XmlElement]
		public double SensorAngle;

		[XmlElement]
		public ESensorType SensorType = ESensorType.Dynamic;

		[XmlElement]
		public EDimensions ChannelDimension;

		[XmlIgnore]
		public bool IsAcCoupled
		{
			get
			{
				// Only the charge and dynamic sensor types count as AC coupled; any other
				// SensorType yields false.
				switch (SensorType)
				{
					case ESensorType.Charge:
					case ESensorType.Dynamic:
					case ESensorType.DynamicAeroH:
					case ESensorType.DynamicAeroL:
						return true;

					default:
						return false;
				}
			}
		}
	}
}
