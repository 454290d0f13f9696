namespace NorsaVex.Compass.Setup.XmlTransmitter
{
	/// <summary>State of a Modbus assignment towards the server.</summary>
	[System.Flags]
	public enum VALSTATE
	{
		VS_NOTCONFIGURED = 1,
		VS_SETONEXPORT = 2,
	}

	/// <summary>
	/// One Modbus register assignment of an SMM parameter, as the model and the Modbus views hold
	/// it (read from XLModbusLayout, written back by CLSMM.SaveToXml).
	/// </summary>
	public class MODBUSLAYOUT
	{
		public string sChannel;
		public string sMeasurement;
		public string sParameter;
		public string sOPCBlockName;
		public string sOPCParameterName;
		public int nNoOfRegisters;
		public int nNoOfBits;
		public string sWritable;
		public int nDefaultAddress01;
		public int nDefaultAddress02;
		public int nDefaultAddress03;
		public int nConfiguredAddress01;
		public int nConfiguredAddress02;
		public int nConfiguredAddress03;
		public string sRemarks;
		public int nKey;
		public VALSTATE vs;

		public MODBUSLAYOUT Clone()
		{
			return (MODBUSLAYOUT)MemberwiseClone();
		}
	}
}
