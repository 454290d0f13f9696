using System;
using System.Collections.Generic;

namespace NorsaVex.Compass.CommonDataModel
{
    /// <summary>What the setup says of a node, as the setup connection answers a details query.</summary>
    [Serializable]
    public class SetupBaseDetails
    {
        public string NodeName { get; set; }

        /// <summary>The node is measured online (by the monitoring system itself).</summary>
        public bool IsOnline { get; set; }
    }

    [Serializable]
    public class SetupMeasurementDetails : SetupBaseDetails
    {
        public bool Enable { get; set; }

        public string MeasName { get; set; }

        public string OPCTag { get; set; }

        public string Unit { get; set; }

        public string Transducer { get; set; }

        public string PhysParam { get; set; }

        public string Detector { get; set; }

        public float ScaleLow { get; set; }

        public float ScaleHigh { get; set; }

        public bool OnActive { get; set; }

        public SetupLimitSet DangerLow { get; set; }

        public SetupLimitSet DangerHigh { get; set; }

        public SetupLimitSet AlarmLow { get; set; }

        public SetupLimitSet AlarmHigh { get; set; }
    }

    [Serializable]
    public class SetupChannelDetails : SetupBaseDetails
    {
        public bool Enable { get; set; }

        public SetupChannelType Type { get; set; }

        public string ChannelName { get; set; }

        public string Unit { get; set; }

        public string PhysicalParameter { get; set; }

        public float Sensitivity { get; set; }

        public string SensitivityUnit { get; set; }

        public float DCOffset { get; set; }

        public double ChannelSensorAngle { get; set; }
    }

    [Serializable]
    public class SetupSMMDetails : SetupBaseDetails
    {
        public string SerialNumber { get; set; }

        public int SlotNumber { get; set; }

        public string ApplicationID { get; set; }

        public int SetupVersion { get; set; }

        public bool HasMachineState { get; set; }

        public List<MachineStateDefinition> MachineStateDefinitions { get; set; }
    }

    [Serializable]
    public class SetupRackDetails : SetupBaseDetails
    {
        public string SerialNumber { get; set; }

        public string ApplicationID { get; set; }

        /// <summary>Address of the rack on its first network.</summary>
        public string IPLanA { get; set; }
    }

    [Serializable]
    public class SetupOpcServerDetails : SetupBaseDetails
    {
        public string ServerName { get; set; }
    }

    /// <summary>Kind of a setup channel.</summary>
    public enum SetupChannelType
    {
        None, BKContinuous, BKOrder, BKPeak, BKRaw, Control, AlarmOutput, ScalarDPT,
        DogManWBProcess, PeterHansenDirect, PeterHansenMulti, PeterHansenProcess, PeterHansenVibrationControl
    }

    /// <summary>One limit of a measurement in one machine state.</summary>
    [Serializable]
    public class SetupLimit
    {
        public bool Enable { get; set; }

        public float Value { get; set; }

        /// <summary>The OPC tag the limit is read from online.</summary>
        public string Tag { get; set; }
    }

    /// <summary>A limit of a measurement (e.g. danger high) for each machine state.</summary>
    [Serializable]
    public class SetupLimitSet
    {
        private readonly Dictionary<int, SetupLimit> limits = new Dictionary<int, SetupLimit>();

        /// <summary>The limit in the machine state; a disabled limit when none is set.</summary>
        public SetupLimit GetLimit(int machineState)
        {
            SetupLimit limit;
            return limits.TryGetValue(machineState, out limit) ? limit : new SetupLimit();
        }

        public void SetLimit(int machineState, SetupLimit limit)
        {
            limits[machineState] = limit;
        }
    }

    /// <summary>The limits of a measurement that change with the machine state.</summary>
    [Serializable]
    public class DynamicSetupLimits
    {
        public SetupLimitSet DangerLow { get; set; }

        public SetupLimitSet DangerHigh { get; set; }

        public SetupLimitSet AlarmLow { get; set; }

        public SetupLimitSet AlarmHigh { get; set; }
    }

    /// <summary>A machine state a module can be in: its id and the name the user gave it.</summary>
    [Serializable]
    public class MachineStateDefinition
    {
        public int MachineStateId { get; set; }

        public string MachineStateName { get; set; }
    }
}

namespace NorsaVex.CompassCore.DataCollectorFacade.DataModel
{
    /// <summary>Entries of the data cache that IDataCacheWrapper.InsertSpecial builds from arguments.</summary>
    public enum SpecialDataCacheClasses
    {
        SetupNodeDetails,
        MeasurementPhysicalsEx
    }
}
