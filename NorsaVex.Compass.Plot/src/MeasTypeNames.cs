using NorsaVex.Compass.WebServiceDef.LogViewService;

namespace NorsaVex.Compass.Plot
{
    /// <summary>
    /// The measurement names the limit dialog treats as CPB (constant percentage bandwidth)
    /// spectra: the 1/1, 1/3 and 1/12 octave measurements of the log view service.
    /// </summary>
    public static class MeasTypeNames
    {
        public const MeasName CPB = MeasName.XPOCT1;
        public const MeasName SvsCPB = MeasName.XPOCT3;
        public const MeasName SvsCPBWF = MeasName.XPOCT12;
    }
}
