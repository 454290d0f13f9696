/*
 * Delegate that takes no arguments and returns a list of float cursor values.
 */
namespace NorsaVex.Compass.Plot.Dialogs
{
    using System.Collections.Generic;

    public delegate List<float> CursorValuesDelegate();
}
