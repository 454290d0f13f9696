/*
 * Fixed zoom span choices, ranging from five minutes up to one year.
 */
namespace NorsaVex.Compass.Plot
{
    public enum PredefinedZoomSpans
    {
        FiveMinutes,
        OneHour,
        OneDay,
        OneMonth,
        OneYear,
    }
}
