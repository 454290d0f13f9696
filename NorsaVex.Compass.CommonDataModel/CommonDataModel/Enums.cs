/*
 * Defines the two enums the plant tree views share for a node: NodeType for its kind and NodeState
 * for its alarm state. Both number their members implicitly, in the order listed.
 */
namespace NorsaVex.Compass.CommonDataModel
{
    /// <summary>Kind of a plant tree node (online tree, setup tree and resource tree share it).</summary>
    public enum NodeType
    {
        /// <summary>
        /// Values follow list order from Unknown = 0, so default(NodeType) is Unknown. Inserting or
        /// reordering a member shifts every later value, and with it the two aliases below. Names
        /// that differ only in case, such as CHANNEL and Channel, are separate values.
        /// MachineProcess shares Machine's number, so ToString on that value may print either name.
        /// </summary>
        Unknown, Abstract, Application, AssetFolder, Axis, BadDataChannel, CHANNEL, CMM, Channel, Cmm, CollectingPoint, CommonTooltip, Compass, ConfigurationLog, DPT, DPTDataPointMeasurement, DPTMeasurement, DUT, DataCollector, DataPoint, DataPointMeasurement, DataServer, DoNotExist, Folder, Folder2, Group, GroupMeasurementUnit, HintergrundChannelFolder, HintergrundMeasurement, IMEXSERVER, IfTestcase, IfTestcaseVariable, IfTestcaseVariableFilter, Imex, ImexServer, Instrument, MACHINESTATE, MEASUREMENT, MEASUREMENT_TYPE, MODULE_RACK_32CH, MODULE_RACK_8CH, MODULE_TYPE, Machine, MachineChannel, MachineGroup, MachineHousing, MachineMeasurement, MachinePart, MachineState, MachineStateMeasurementFolderFolder, MeasPoint, Measurement, MeasurmentFld, MeasurmentNode, Module, MotorDC, NOTDEF, Node, NodeKeyContainer, NodeTypeAlarmLimit, NodeTypeMachiniState, NodeTypeMachiniStateValue, NodeTypeMeasurement, ONLINEORBIT_TYPE, ONLINESPECTRUM_TYPE, OPC, OPCDataPoint, OPCDataPointMeasurement, OPCMeasurement, OPCSERVER_TYPE, OPCServer, OPC_SERVER, OnlineOrbitMeasurement, OnlineSpectrumMeasurement, OpcDriver, OpcNode, OpcTag, OrbitRaw, OverAll, PATH_EXP, PLANT, PLANT_TREE, PLANT_TYPE, Part, Physicals, Plant, Plot, RACK_TYPE, RESOURCEGROUP, RESOURCE_CARD_DIO, RESOURCE_CARD_SEM, RESOURCE_CARD_SMM, RESOURCE_CHANNEL, RESOURCE_CHANNEL_TYPE, RESOURCE_MEASUREMENT, RESOURCE_MEASUREMENT_TYPE, RESOURCE_MODULE, RESOURCE_PSEUDONODE, RESOURCE_TYPE, Rack, RackServer, ResourceChannel, ResourceMeasurement, ResourceMonitor, ResourceSafety, ResourceSetupNode, Root, SERVER_TYPE, SHAFTSYSTEM, SMM, SMMLeftBearing, SMMMeasurement, SMMMiddleBearing, SMMRightBearing, Safety, Scalar, Server, Singelnode, Smm, Spectrum, SpectrumReal, Subgroup, TAMOpcServer, TachoVector, Transducer, TreeElementChannel, TreeElementResource, TreeViewTemplate, Undefined, VIMSERVER, Vc6000, Vibration, Vim, VimSetupNode, VirtualMachine, Waveform, bkCompassNodeTypeCompassOrbitOnlineObject, group, instrument, machineState, plant, DBServer, IMEXServer, MachineMachine, MachineMachineState, OnlineMeasurementRecording, OrbitPlotRecording, ResChannel, ResGroupServer, ResMeasurement, ResModule, ResRack, VIMServer,
        // The monitoring tree's machine, as the parent machine lookup names it.
        MachineProcess = Machine,
        // The monitoring tree's measurement element, as the plot physicals name it.
        bkCompassNodeTypeMeasurement = MEASUREMENT_TYPE
    }

    /// <summary>Alarm state of a plant tree node.</summary>
    public enum NodeState
    {
        /// <summary>
        /// Values follow list order: ACTIVEINTENDED = 0 up to Unknown = 17. An unset NodeState is
        /// therefore ACTIVEINTENDED, not Unknown. Case variants such as ALERT (1) and Alert (2) are
        /// different values, so comparisons must use the same spelling as whoever set the state.
        /// </summary>
        ACTIVEINTENDED, ALERT, Alert, DANGER, DISABLED, Danger, Disabled, FolderDisabled, Init, NOTDEF, OK, Ok, PASSIVE, SYSTEM, Stopped, System, Undefined, Unknown
    }
}
