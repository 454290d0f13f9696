/*
 * Parameter names for an SMM in three groups: general settings and states, Rackbench version
 * entries, and names used by the setup controller. Values are implicit positions, from 0 for Name
 * to 50 for SWITCHMATRIX_SELECTION.
 */
using System;
using System.Xml.Serialization;
using NorsaVex.Compass.Setup.XmlTransmitter;


namespace NorsaVex.Compass.Setup.DataModel
{
  #region --- Enum ESMMParameterNames ---

	[CLEnum]
	public enum ESMMParameterNames
	{
    Name,
    Slot,
    ApplicationId,
    EquipmentId,
    SupportedVersions,
    HardwareVersion,
    SetupVersion,
    DBSetupVersion,
    OutputFreeze,
    AcknowledgeAll,
    OK_State,
    TO_State,
    TM_State,
    PS_State,
    PS_Current,
    PS_Requested,
    PS_Signal,
    SensorHardwareVersion,
    OkLatching,
    TimeOut,
    BandWidth,
    VariableChannels,
    X_Order, 
    Y_Order,
    TriggerSource,
    TriggerSource2,
    TMExpression1, 
    TMExpression2,
    ChannelTask1,
    ChannelTask2,
    Codepage,
    // special versions every SMM has
    Rackbench008_00_xx,
    Rackbench009_01_xx,
    Rackbench010_00_xx,
    Rackbench010_01_xx,
    // Parameter names used by the setup controller (002).
    ChSelectStartupMonitorValue,
    ChSelectStartupMonitorValue2,
    DefaultAssocTrigger,
    DeviceName,
    DeviceType,
    Enable,
    FastPrimarySamplesPerIRC,
    FirmwareVersion,
    GroupRDBBandWidth,
    GroupRDBTimeOut,
    HardwareModuleId,
    LinRackSlot,
    Measurement,
    MinVersion,
    SMMSetupVersion,
    SWITCHMATRIX_SELECTION,
	}
  #endregion
}
