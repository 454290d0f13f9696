// Stand-in for the SamDataTypes part of the native "SAM" sample processor wrapper (C++/CLI over
// SamDLL): the data types exchanged between the CMM and the sample processor. Declared from their
// callers in 001.
using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace NorsaVex.CMM.SamDataTypes
{
    /// <summary>Completion and request status of the sample processor.</summary>
    public enum Status
    {
        Ok = 0,
        SystemException,
        OutOfMemory,
        IllegalEnumParam,
        IllegalCountParam,
        IllegalFloatParam,
        IllegalParam,
        SoftwareError,
        IllegalSpeed,
        ExcessSpeedChange,
        Unsettled,
        IllegalSensorType,
        IllegalDimension,
        MissingSyncPulse,
        SmmTransmitError,
        StreamStatusNok,
        SensorStatusNok,
        TriggerStatusNok,
        IcomRequestError,
        IcomPacketError,
        IcomOverrun,
        ConnectError,
        ClientError,
        MaxIcomClients,
        MaxStreams,
        ReceiverError,
        SamplePacketCorrupt,
        BufferOverflow,
        DataLost,
        SyncLost,
        SampleTimeout,
        TriggerTimeout,
        ForwardFailure,
        InvalidParameter,
        RequestedMeasTypeNotAvail
    }

    /// <summary>Measurement kinds the sample processor computes.</summary>
    public enum Measurements
    {
        Primaries,
        afreq,
        bcs,
        bptake,
        cpb,
        dcGated,
        sed,
        sgmeas,
        tacho,
        tcdm1,
        vibr
    }

    public enum Detectors
    {
        DT_INVALID = -1,
        DT_RMS = 0,
        DT_PEAK,
        DT_PEAK_PEAK,
        DT_MIN,
        DT_MAX,
        DT_ABS_MAX,
        DT_SMAX,
        DT_HIGH_PASS,
        DT_DIRECT
    }

    public enum Windows
    {
        WIN_INVALID = -1,
        WIN_RECTANGULAR = 0,
        WIN_HANNING
    }

    /// <summary>Dimension in which the sample processor delivers its samples.</summary>
    public enum SamDimensions
    {
        DIM_ACCELERATION = 0,
        DIM_METRIC_UNIT,
        DIM_DEGREE_UNIT,
        Samples
    }

    /// <summary>One input channel: SMM slot and channel number on it, with the sensor data.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SignalChannel
    {
        public int Smm;
        public int ChanNum;
        public float SensorAngle;
        public Types.EDimensions ChannelDimension;
        public Types.ESensorType SensorType;
    }

    /// <summary>Result of one measurement session: Channels blocks of Length floats at Data.</summary>
    public class SamResult
    {
        public int Channels;
        public int Length;
        public IntPtr Data;
        /// <summary>Points at the int dimension code of the result.</summary>
        public IntPtr Dimension;
        /// <summary>Sample time in 100 ns ticks since 1601-01-01 (UTC).</summary>
        public ulong TimeStamp;
    }

    public delegate void SamCallback(IntPtr measId, Status status, SamResult result);

    public delegate void SamLogCallback(int logLevel, string logMessage);

    public delegate void SamDataDumpCallback(string info, SamResult result);

    /// <summary>Parameters of one measurement request.</summary>
    public struct MeasParams
    {
        public SamCallback Callback;
        public int RetryCount;
        /// <summary>Number of SignalChannel structures at Samples.</summary>
        public int Channels;
        public IntPtr Samples;
        public SignalChannel Trigger;
        public double TriggerMultiplier;
        public double TriggerDivider;
        public byte Tracking;
        public byte Triggered;
        public double TriggerDelay;
        public Detectors Detector;
        public int Lines;
        public Windows Window;
        public int Averages;
        public double Overlap;
        public double FilterLowerEdge;
        public double FilterUpperEdge;
        public double SpanLowerEdge;
        public double SpanUpperEdge;
        public Types.ESensorType SensorType;
        public Types.EDimensions ChannelDimension;
        public SamDimensions MeasurementDimension;
        public SamWrapper.RotationDirection RotationDirection;
        public double FirstPoleOffset;
        public double FirstSensorOffset;
    }

    /// <summary>Fast primary data packet of an SMM: 9 scalar records of 12 bytes and 14 discrete values.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public class PrimarySmPacket
    {
        public const int ScalarCount = 9;
        public const int DiscreteCount = 14;

        public int Number;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public ushort[] PacketTimestamp = new ushort[3];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = ScalarCount * 12)]
        public byte[] MeasValues = new byte[ScalarCount * 12];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = DiscreteCount)]
        public ushort[] DiscreteValues = new ushort[DiscreteCount];
    }

    /// <summary>Fast primary data packet of a VIM: 64 scalar records of 12 bytes and 64 discrete values.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public class PrimaryVimPacket
    {
        public const int ScalarCount = 64;
        public const int DiscreteCount = 64;

        public int Number;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public ushort[] PacketTimestamp = new ushort[3];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = ScalarCount * 12)]
        public byte[] MeasValues = new byte[ScalarCount * 12];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = DiscreteCount)]
        public ushort[] DiscreteValues = new ushort[DiscreteCount];
    }
}

namespace NorsaVex.CMM.SamDataTypes.Types
{
    /// <summary>
    /// Dimensions of channels, measurements and results. The XML names are the dimension letters
    /// the setup editor writes ("a", "v", "s", "t"; empty for none).
    /// </summary>
    public enum EDimensions
    {
        [XmlEnum("")]
        Undefined = 0,
        [XmlEnum("a")]
        DIM_ACCELERATION,
        [XmlEnum("v")]
        DIM_VELOCITY,
        [XmlEnum("s")]
        DIM_DISPLACEMENT,
        [XmlEnum("t")]
        DIM_TIME,
        DIM_POSITION,
        DIM_DEGREE_PER_SECOND,
        DIM_METRIC_UNIT,
        DIM_DEGREE_UNIT,
        Dim_unknown,
        Dim_g_rms,
        Dim_mm,
        Dim_Nm
    }

    public enum ESensorType
    {
        Charge,
        Dynamic,
        DynamicAeroH,
        DynamicAeroL,
        Static,
        Tacho
    }
}
