namespace NorsaVex.Compass.Setup.DataModel
{
    /// <summary>
    /// This class defines the VC6000ParameterNames properties and adds an attribute 
    /// to each method that signals whether CLassemblyGenerator should generate a 
    /// wrapper method for this property.
    /// </summary>
    [CLEnum]
    public enum EVC6000ParameterNames : int
    {
        // ### Base properties ###
        Name = 0,
        /// <summary>
        /// Every member after Name is numbered by its position. For example, UpdateLanSettings is
        /// 7, LanAStartup 8, RS232Baudrate 16 and Slot1LanA 24.
        /// </summary>
        EquipmentId,
        ApplicationId,
        SupportedVersions, 
        HardwareVersion, 
        SetupVersion, 
        LanAFastPrimaries, 
        UpdateLanSettings,

        // ### LAN Interface ###
        LanAStartup,
        LanAIPAddress,
        LanANetmask,
        LanAGateway,
        LanAPort,
        LanAPort2,
        LanAProtocol,
        LanASamples,

        // ### RS232 Interface ###
        RS232Baudrate,
        RS232Format,
        RS232Protocol,

        // ### RS485 Interface ###
        RS485Baudrate,
        RS485Format,
        RS485Protocol,

        // ### Modbus ###
        ModbusRS232,
        ModbusRS485,

        // ### LAN A Module Option Parameters ###
        Slot1LanA,
        Slot2LanA,
        Slot3LanA,
        Slot4LanA,

        // ### LAN B Module Option Parameters ###
        Slot1LanB,
        Slot2LanB,
        Slot3LanB,
        Slot4LanB,

        // ### RS232 Module Option Parameters ###
        Slot1RS232,
        Slot2RS232,
        Slot3RS232,
        Slot4RS232,

        // ### RS485 Module Option Parameters ###
        Slot1RS485,
        Slot2RS485,
        Slot3RS485,
        Slot4RS485,

        // ### EquipmentId Module Option Parameters ###
        Slot1EquipmentId,
        Slot2EquipmentId,
        Slot3EquipmentId,
        Slot4EquipmentId,

        // ### AppId Module Option Parameters ###
        Slot1AppId,
        Slot2AppId,
        Slot3AppId,
        Slot4AppId,

        // ### Button Module Option Parameters ###
        Slot1Button,
        Slot2Button,
        Slot3Button,
        Slot4Button,

        // ### NTP Protocol ###
        NTPEnable,
        NTPServer1,
        NTPServer2,
        NTPServer3,
        NTPOffset,

        // ### Firmware Support ###
        Firmware003_02_xx,
    // Parameter names used by the setup controller (002).
    ApplicationID,
    CIAPPID,
    CISerial,
    DeviceNumber,
    Device_IPAddress,
    EnhancedSampling,
    FastPrimaries,
    GateWay,
    IpAddress,
    LAN1_Gateway,
    LAN1_IP,
    LAN1_SubNet,
    LAN2_Gateway,
    LAN2_IP,
    LAN2_SubNet,
    LanA_IP_Address,
    MinVersion,
    NetMask,
    NtpEnable,
    NtpServer1,
    NtpServer2,
    NtpServer3,
    Port,
    Port2,
    RS232Modbus,
    RS232SMMNodeAddress1,
    RS232SMMNodeAddress2,
    RS232SMMNodeAddress3,
    RS232SMMNodeAddress4,
    RS485Modbus,
    RS485SMMNodeAddress1,
    RS485SMMNodeAddress2,
    RS485SMMNodeAddress3,
    RS485SMMNodeAddress4,
    ReleaseNo,
    ci_ip_address,
    ci_portB, 
    }
}
