/*
 * Window choice for MeasParams.Window; WIN_NONE at -1 keeps WIN_RECT at zero.
 */
namespace NorsaVex.CMM.Input.Samples
{
    public enum Windows
    {
        WIN_NONE = -1,
        WIN_RECT = 0,
        WIN_HANNING
    }
}
