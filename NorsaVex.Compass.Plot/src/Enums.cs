namespace NorsaVex.Compass.Plot
{
    /// <summary>
    /// Available presentation for Plotdata
    /// </summary>
    public enum DataKind
    {
        /// <summary>
        /// Zero is the value for no data kind.
        /// </summary>
        Nothing = 0,
        /// <summary>
        /// Profile data (DC)
        /// </summary>
        Profile,
        /// <summary>
        /// Scalars with pos, min, max, last
        /// </summary>
        Scalar,
        /// <summary>
        /// Spektrum data (from FFT- or Profile calculation) from measurements as
        /// well as from profiles e.g. MotorORotorAirGap, includes MinOfMax-/NewTrend-marker.
        /// Only single shots.
        /// </summary>
        FreqArray,
        /// <summary>
        /// Spektrum data (from FFT- or Profile) from measurements as
        /// well as from profiles e.g. MotorORotorAirGap, includes MinOfMax-/NewTrend-marker
        /// but shows also minimum trend and peak trend. 
        /// </summary>
        DualArray,
        RUCD,
    }

    /// <summary>
    /// Presentation possibilities 
    /// </summary>
    public enum DisplayDriverType
    {
        /// <summary>
        /// all curves in a single display window
        /// </summary>
        Overlay,

        /// <summary>
        /// display setup where any number of curves can be arbitrarily displayed in a common window.
        /// Each curve is represented in a separate coordinate system.
        /// </summary>
        Multi,

        /// <summary>
        /// Displaysetup where all spectra of a measurement point are shown. 
        /// An additional window displays the RpmScalars
        /// from the measurement data 
        /// </summary>
        Spectrum,

        /// <summary>
        /// These entries carry no description here; the names are used as they stand.
        /// </summary>
        CPBSpectrum,

        Waterfall,

        Campell,

        S3D,

        MachineState,

        Vector,
        ShaftCenterLine,
        XY,
        Orbit,
        EGT,
        PV
    }

    /// <summary>
    /// Kind of offset settings edited in the offset dialog
    /// </summary>
    public enum OffsetSettingsType
    {
        /// <summary>
        /// The explicit numbers keep the stored values fixed even if the members are reordered.
        /// </summary>
        SlowRollVectorCompensation = 0,
        ShaftCentrelineEditOffset = 1,
    }
}
