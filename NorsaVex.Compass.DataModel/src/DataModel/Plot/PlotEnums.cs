/*
 * Declares two int enums, one for spectrum kinds and one for x-axis kinds. Xtype's base axis
 * values run 0 to 13, and each name from APR onward either takes its own number from 1000 up or
 * aliases an existing member, so several names compare equal.
 */
namespace NorsaVex.Compass.DataModel.Plot
{
    /// <summary>
    /// Explicit values; do not renumber them.
    /// </summary>
    public enum Spectrumtype
    {
        Auto = 0,
        Envelope = 1,
        Ceptrum = 2,
        CPB = 3,
        RUCDAuto = 4,
        DualTime = 5,
    }

    /// <summary>
    /// Explicit values; do not renumber them.
    /// </summary>
    public enum Xtype
    {
        Time = 0,
        Rpm = 1,
        Frequency = 2,
        Quefrency = 3,
        Order = 4,
        Roder = 5,
        CPB70 = 6,
        CPB23 = 7,
        CPB6 = 8,
        AbsTime = 9,
        Revolutions = 10,
        Scatter = 11,
        Scalar = 12,
        TimeOverlay = 13,
        // Names the plots (010) use.
        APR = 1000,
        // The single spectrum's x axes: frequency (Hz or CPM) and, when tracking, orders.
        AmpRPM = Fourier,
        /// <summary>
        /// AmpRunScalar equals Time, so it is 0, the same as TimeH.
        /// </summary>
        AmpRunScalar = Time,
        AmpTM = 1003,
        BeatTime = 1004,
        CALENDER_TIME_DELTA = 1005,
        CAMPBELL1DRunup = 1006,
        CAMPBELL2DRunup = 1007,
        CAMPBELL3DRunup = 1008,
        /// <summary>
        /// CD, HEX50 and CPB23 are all 7; for a shared value, which name ToString returns is not
        /// fixed, so compare values, not names.
        /// </summary>
        CD = CPB23,
        CPBC = 1010,
        CPBI = 1011,
        CPBR = 1012,
        Channel = 1013,
        DateTime = AbsTime,
        Deg = 1014,
        Degrees = 1015,
        /// <summary>
        /// Fourier is 1016, which AmpRPM and UmRPM above also take.
        /// </summary>
        Fourier = 1016,
        FreqHz = 1017,
        Frequencies = Frequency,
        Fullspektrum = 1018,
        GPR = 1019,
        GroupNumber = 1020,
        HEX100 = CPB6,
        HEX25 = CPB70,
        HEX50 = CPB23,
        /// <summary>
        /// Values 1021 to 1023 are skipped here, so none of these names has them.
        /// </summary>
        Harmonic = 1024,
        Hz = 1025,
        INDEX = 1026,
        LinOrders = 1027,
        MinRpm = 1028,
        Motor_harmonic = 1029,
        MultitachRpm = 1030,
        MultitachTime = 1031,
        ORDER = 1032,
        Om = 1033,
        Orders = Order,
        Ordinal = 1034,
        RA = CPB6,
        RPM = Rpm,
        RU = CPB70,
        RealTime = 1037,
        ScatterPlot = Scatter,
        Speed = 1038,
        Subharmonic = 1039,
        TachH = Revolutions,
        TimeH = Time,
        Torsion = 1042,
        UmRPM = Fourier,
        UmTM = 1044,
        _Time = 1045,
        kHz = 1046,
        kQuefrency = 1047,
    }
}
