using System;
using System.Runtime.InteropServices;

namespace NorsaVex.CMM.Input.Samples
{

    /// <summary>
    /// Values are fixed by order from MEAS_AS = 0, so new kinds belong at the end; MEAS_NONE stays
    /// at -1 outside that range.
    /// </summary>
    public enum Measurements
    {
        MEAS_NONE = -1,
        MEAS_AS = 0,
        MEAS_BCS,
        MEAS_SED,
        MEAS_CPB,
        MEAS_TF,
        MEAS_VECTOR,
        MEAS_VIB,
        MEAS_DC,
        MEAS_RPM,
        MEAS_DC_GATED,
        MEAS_SCALARS,			/* scalar results of above */
        MEAS_CPB_OLD,			/* Correction in slow-down measurements */
    };

    /// <summary>
    /// Laid out as a plain value type so it can be passed to the sample processor as one block;
    /// field order and types are part of that layout.
    /// </summary>
    public struct MeasParams
    {
        /*
         *  CALLBACK PROCEDURE PROTOTYPE: 
         *
         *  measId     Specifies the measurement instance.
         *  status     After the measurement session, this argument
         *             will indicate if the session was successful.
         *  result     A reference to the result object created by the
         *             measurement.
         */
        public SamCallback Callback;

        /*
         * Retries specifies the number of meas session retries 
         * performed if corrupt data is discovered in the result set. 
         */
        public int RetryCount;

        /*
         * SIGNAL SELECTION
         */
        public Int32 Channels;                  /* Coded Bitset */

        /* TRIGGER SETUP */
        [MarshalAs(UnmanagedType.ByValArray, SizeConst= 32)] 
        public byte[] Samples;                  /* All samples between trigs */
        /// <summary>
        /// Trigger source channel; the multiplier and divider scale its rate and the delay
        /// postpones the start.
        /// </summary>
        public SignalChannel Trigger;
        public double TriggerMultiplier;
        public double TriggerDivider;
        public byte Tracking;
        public byte Triggered;
        public double TriggerDelay;

        /// <summary>
        /// Detector and dimension describe the result the session produces.
        /// </summary>
        public Detectors Detector;
        public Dimensions Dimension;

        /// <summary>
        /// Spectrum resolution, window, number of averages and overlap between averaged blocks.
        /// </summary>
        public Int32 Lines;
        public Windows Window;
        public Int32 Averages;
        public double Overlap;

        /// <summary>
        /// Filter edges bound the signal band and span edges bound the reported frequency range.
        /// </summary>
        public double FilterLowerEdge;
        public double FilterUpperEdge;
        public double SpanLowerEdge;
        public double SpanUpperEdge;

        public bool vim;			/* Velocity Integrated Measurement */

        /// <summary>
        /// Sensor type and dimension of the connected transducer, kept apart from the requested
        /// result Dimension.
        /// </summary>
        public NorsaVex.CMM.Common.ESensorType SensorType;
        public NorsaVex.CMM.Common.EDimensions SensorDimension;

    };

    public enum dRpmEnableTrigger
    {
        No,
        Yes
    };

}
