namespace NorsaVex.Compass.Setup.XmlTransmitter
{
	/// <summary>
	/// Element names of the setup file, as CLXmlSetup maps them to the XL* classes.
	/// </summary>
	public static class CLXmlNodeNames
	{
		public const string Measurement = "Measurement";
		public const string MachineStateSetup = "MachineStateSetup";
		public const string Module = "Module";
	}

	/// <summary>
	/// Attribute names of the module elements (XLModule).
	/// </summary>
	public static class CLAttributeNames
	{
		public const string AppId = "AppId";
		public const string Serial = "Serial";
		public const string Hardware = "Hardware";
	}

	/// <summary>
	/// Parameter names in an element's ParameterList that the model binds to its own fields.
	/// </summary>
	public static class CLParameterNames
	{
		public const string ApplicationId = "ApplicationId";
		public const string EquipmentId = "EquipmentId";
		public const string HardwareVersion = "HardwareVersion";
		public const string Visible = "Visible";
	}
}
