namespace NorsaVex.Compass.Setup.Controller.OPCConnection
{
	/// <summary>
	/// Enumaration type for OpcXml and Firmware related Errors.
	/// </summary>
	public enum EOPCXMLError
	{
		/// <summary>
		/// There is no error or there is no feedback
		/// </summary>
	    NoError, 

		/// <summary>
		/// There is an error but there is not clear feedback what the error is
		/// </summary>
		UnknownError, 

		/// <summary>
		/// There is no connection to the selected OpcXml server
		/// </summary>
	    NoOpcServerConnection, 

		/// <summary>
		/// The device is not available (at this PC)
		/// </summary>
	    DeviceNotAvailable, 

		/// <summary>
		/// The device has no VIM or SystemModule
		/// </summary>
		NoSMMAvailable, 

		/// <summary>
		/// The Device has no valid Equipment ID?
		/// </summary>
	    NoDeviceEquipmentId, 

		/// <summary>
		/// Error reading the device configuration
		/// </summary>
	    ErrorReadingDeviceConfiguration, 

		/// <summary>
		/// The device has the wrong (or no valid) firmware installed
		/// </summary>
	    UnsupportedFirmware, 

		/// <summary>
		/// The selected firmware is for the wrong module (IM instead of SM for example).
		/// </summary>
	    WrongApplicationID, 

		/// <summary>
		/// The selected firmware is not the right version
		/// </summary>
		WrongFirmwareVersion,

		/// <summary>
		/// Error occurred while reading the VIMversion number of the device.
		/// </summary>
		ErrorReading,

		/// <summary>
		/// The module slot number given does not match the one expected; this is the only member
		/// without a description.
		/// </summary>
		WrongSlotNumber,

		/// <summary>
		/// Device is not yet recognized by Setup 
		/// </summary>
		InvalidData,

		/// <summary>
		/// Version of Setup that that recognizes the SM / MM was used
		/// to save the device...
		/// </summary>
		SetupVersionIsDifferent,

		/// <summary>
		/// The device does not have Modbus that is currently completely connected
		/// </summary>
		DeviceForModbusNotAvailable,

		/// <summary>
		/// Error updating the configuration to the device...
		/// </summary>
		ErrorUpdateSettings,

		/// <summary>
		/// Error updating the configuration of the Modbus device ..
		/// </summary>
		ErrorUpdateModbus,

		/// <summary>
		/// IP address is wrong
		/// </summary>
		InvalidIPAddress
	}
}
