/*
 * Orbit computation contract: it takes tachometer and per-harmonic points with X and Y detectors,
 * and returns a harmonic by order or a filtered result from two value lists by revolution and
 * order.
 */
using System.Collections;
using System.Collections.Generic;
using NorsaVex.Compass.DataModel;

namespace NorsaVex.Compass
{
    public interface IOrbitCalculator
    {
        void InsertData(IScalarPoint tach, Dictionary<OrbitCalculator.HarmoType, IScalarPoint> vals, WebServiceDef.LogViewService.Detector detX, WebServiceDef.LogViewService.Detector detY);

        WebServiceDef.PlotServer.Dut GetHarmonic(int order);

        WebServiceDef.PlotServer.Dut GetFilteredDut(IList listX, IList listY, float revolution, int order);
    }
}
