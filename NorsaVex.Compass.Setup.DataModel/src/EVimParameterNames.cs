namespace NorsaVex.Compass.Setup.DataModel
{
    /// <summary>
    /// This class defines the VimParameterNames properties and adds an attribute 
    /// to each method that signals whether CLassemblyGenerator should generate a 
    /// wrapper method for this property.
    /// </summary>
    [CLEnum]
    public enum EVimParameterNames : int
    {
        // ### Base properties ###
        Name = 0,
        /// <summary>
        /// The numbering is positional. DBSetupVersion is 9 and IPAddress is 10.
        /// </summary>
        ApplicationId,
        MacAddress,
        EquipmentId,
        HardwareVersion,
        HardwareRevision,
        MaterialNumber,
        SerialNumber,
        SetupVersion,
        DBSetupVersion,

        // ### IP Address ###
        IPAddress,
        /// <summary>
        /// NewIPAddress sits next to IPAddress, which keeps the current address and the one to be
        /// set apart.
        /// </summary>
        NewIPAddress,
        Netmask,
        Gateway,

        // ### IP Addressing ###
        EnableDiscovery,
        HTTPPort,
        HTTPSPort,
        SSHEnable,
        SSHPort,
        FilePort,
        StreamingPort,
        UpdateLanSettings,

        // ### NTP Protocol ###
        NTPEnable, 
        NTPServer1,
        NTPServer2,
        NTPServer3,
        NTPOffset,
        /// <summary>
        /// NTP_State is the last value (24), so new names go after it to keep the earlier numbers
        /// unchanged.
        /// </summary>
        NTP_State,
    // Parameter names used by the setup controller (002).
    AutoDetectEnable,
    Device_IPAddress,
    EquipmentID,
    FirmwareVersion,
    HttpsPort,
    IpAdress,
    LongFirmwareVersion,
    LongHardwareVersion,
    LongSoftwareVersion,
    MACAddress,
    Measurement,
    NTPStatus,
    NetworkTimeProtocolEnable,
    NetworkTimeProtocolServerAddress1,
    NetworkTimeProtocolServerAddress2,
    NetworkTimeProtocolServerAddress3,
    SecureShellEnable,
    SecureShellPort,
    SubnetMask,
    Version,
    WebPort,
    }
}
