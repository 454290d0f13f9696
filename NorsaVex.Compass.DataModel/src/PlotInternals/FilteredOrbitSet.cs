/*
 * Builds orbit plot data from a dictionary of harmonic scalar points without a live subscription.
 * Init resolves the X and Y detectors from two tree elements, and SetData stores the points and
 * the harmonic number. GetDutCollection then feeds them, with a fixed tacho point, into a fresh
 * OrbitCalculator. GetDutCollection empties the stored dictionary afterwards, so SetData must be
 * called again before each computation, and DataDisplayable reports the outcome of the latest
 * call.
 */
using System.Collections.Generic;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.WebServiceDef.PlotServer;
using DetectorType = NorsaVex.Compass.WebServiceDef.LogViewService.Detector;
using NodeDetailsEx2 = NorsaVex.Compass.WebServiceDef.LogViewService.NodeDetailsEx2;

namespace NorsaVex.Compass.PlotInternals
{
    /// <summary>
    /// Holds custom values for load/filter-only view
    /// </summary>
    public class FilteredOrbitSet
    {
        /// <summary>
        /// Fixed tacho sample handed to every InsertData call; the same instance is reused across
        /// calls.
        /// </summary>
        private readonly DefaultScalarPoint tachoPoint = new DefaultScalarPoint(2.525318625E+009, new MeasurementValue(1287f), new MeasurementValue(1287f), new MeasurementValue(1287f));

        private Dictionary<OrbitCalculator.HarmoType, IScalarPoint> dataList = new Dictionary<OrbitCalculator.HarmoType, IScalarPoint>();
        private DetectorType xDetect;
        private DetectorType yDetect;
        private int harmonic;
        private bool dataDisplayable;

        public FilteredOrbitSet()
        {
            // Defaults to the first harmonic until SetData supplies another.
            harmonic = 1;
        }

        public DualTime GetDutCollection()
        {
            // Reset first so that a call where the harmonic is unavailable reports false instead
            // of an earlier result.
            dataDisplayable = false;
            OrbitCalculator orbitCalc = new OrbitCalculator();
            var dutCollection = orbitCalc.GetEmptyDut();

            orbitCalc.InsertData(tachoPoint, dataList, xDetect, yDetect);

            if (orbitCalc.IsAvailable(harmonic))
            {
                dutCollection = orbitCalc.GetHarmonic(harmonic);
                dataDisplayable = true;
            }

            // SetData stores the caller's dictionary by reference, so this Clear also empties the
            // caller's dictionary.
            dataList.Clear();
            return new DualTime(dutCollection);
        }

        public void Init(ITreeElement xElementX1MA, ITreeElement yElementX1MA)
        {
            // If either element is null, both detectors keep their previous values.
            if (xElementX1MA != null && yElementX1MA != null)
            {

                PhysicalsProvider xElementX1MAvalues = new PhysicalsProvider(xElementX1MA);
                PhysicalsProvider yElementX1MAvalues = new PhysicalsProvider(yElementX1MA);
                // UpdateSync runs for any provider that is not yet loaded, so the details below
                // are read only after loading.
                if (!xElementX1MAvalues.IsLoaded)
                {
                    xElementX1MAvalues.UpdateSync();
                }
                if (!yElementX1MAvalues.IsLoaded)
                {
                    yElementX1MAvalues.UpdateSync();
                }

                xDetect = ((NodeDetailsEx2)xElementX1MAvalues.Physicals.details).detector;
                yDetect = ((NodeDetailsEx2)yElementX1MAvalues.Physicals.details).detector;
            }
        }

        public void SetData(Dictionary<OrbitCalculator.HarmoType, IScalarPoint> dataList, int harmonic)
        {
            this.dataList = dataList;
            this.harmonic = harmonic;
        }

        /// <summary>
        /// Indicates if the Last subscribed data can be displayed on Orbit Diagram
        /// </summary>
        public bool DataDisplayable
        {
            get { return dataDisplayable; }
        }
    }
}
