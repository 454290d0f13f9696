/*
 * Corrects vector measurements (magnitude and phase series) by subtracting a slow-roll vector, and
 * buffers live values by timestamp. CompensatedVectorCalculator gets both original series through
 * SetOriginalData. CalculateCompensatedData then merges their X axes, fills gaps with the last
 * known value, subtracts the slow-roll vector in Cartesian form and stores the compensated series
 * for GetCompensatedData. Both series must be set before calculating. OnlineDataCollector
 * registers a handler on StartCapture that records each pushed value under its timestamp, and
 * GetDataCollection wraps that shared buffer under the same lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataCollector;
using NorsaVex.Compass.PlotProviders;
using NorsaVex.Compass.DataCollector.DataCollector;

namespace NorsaVex.Compass.DataModel.Plot
{
    public class CompensatedVectorCalculator
    {
        /// <summary>
        /// All four series start as EmptyCollection, which DoCalculate treats as the marker for a
        /// series that has not been supplied yet.
        /// </summary>
        public CompensatedVectorCalculator(PlotModel settings)
        {
            this.settings = settings;
            this.origMagnitude = new EmptyCollection();
            this.origPhase = new EmptyCollection();
            this.compMagnitude = new EmptyCollection();
            this.compPhase = new EmptyCollection();
        }
        private IScalarData origMagnitude;
        private IScalarData origPhase;

        private IScalarData compMagnitude;
        private IScalarData compPhase;

        private PlotModel settings;
        /// <summary>
        /// Created only when a phase element is passed to SetOriginalData. Its first limit's
        /// reference value, in degrees, sets the centre of the phase range in DoCompensation.
        /// </summary>
        private LimitsProvider limits;

        /// <summary>
        /// Cartesian components of the slow-roll vector, recomputed on every
        /// CalculateCompensatedData. For example, magnitude 2 at 90° gives x ≈ 0 and y = 2.
        /// </summary>
        double xCompensation;
        double yCompensation;
        /// <summary>
        /// The type check for ArgumentException runs last, so an element of neither kind throws
        /// without changing any stored state.
        /// </summary>
        public void SetOriginalData(ITreeElement ele, IScalarData data)
        {
            if (ele.Id.Measurement.Type.IsVectorMagnitude)
            {
                origMagnitude = data;
            }
            if (ele.Id.Measurement.Type.IsVectorPhase)
            {
                limits = new LimitsProvider(ele, LimitsProvider.LimitsType.Scalar);
                limits.ForceUpdate();
                origPhase = data;
            }
            if (!ele.Id.Measurement.Type.IsVectorMagnitude && !ele.Id.Measurement.Type.IsVectorPhase)
                throw new ArgumentException("Data neither vector measurement magnitude nor vector measurement phase");
        }

        public IScalarData GetCompensatedData(ITreeElement ele)
        {
            if (ele.Id.Measurement.Type.IsVectorMagnitude)
            {
                return compMagnitude;
            }
            if (ele.Id.Measurement.Type.IsVectorPhase)
            {
                return compPhase;
            }
            throw new ArgumentException("TreeElement neither vector measurement magnitude nor vector measurement phase");
            
        }
        public IScalarData GetOriginalData(ITreeElement ele)
        {
            if (ele.Id.Measurement.Type.IsVectorMagnitude)
            {
                return origMagnitude;
            }
            if (ele.Id.Measurement.Type.IsVectorPhase)
            {
                return origPhase;
            }
            throw new ArgumentException("TreeElement neither vector measurement magnitude nor vector measurement phase");
        }

        public bool CalculateCompensatedData()
        {
            // The phase setting is in degrees, so it is converted to radians before cos/sin.
            xCompensation = settings.SlowRollMagnitude * Math.Cos(Math.PI * settings.SlowRollPhase / 180.0);
            yCompensation = settings.SlowRollMagnitude * Math.Sin(Math.PI * settings.SlowRollPhase / 180.0);

            return DoCalculate();
        }


        private bool DoCalculate()
        {
            var compensatedPhase = new List<IScalarPoint>();
            var compensatedMagnitude = new List<IScalarPoint>();
            var magnitudeData = new List<IScalarPoint>();
            var phaseData = new List<IScalarPoint>();

            // With either series missing, this returns false and leaves the previous compensated
            // series (initially empty) untouched.
            if (origMagnitude is EmptyCollection || origPhase is EmptyCollection)
            {
                return false;
            }

            var magnitudeAxisPoint = new List<double>();
            var phaseAxisPoint = new List<double>();

            for (int i = 0; i < origMagnitude.Count; i++)
            {
                magnitudeAxisPoint.Add(origMagnitude[i].X);
            }
            for (int i = 0; i < origPhase.Count; i++)
            {
                phaseAxisPoint.Add(origPhase[i].X);
            }

            // Union drops X values shared by both series. Sorting ascending makes the gap filling
            // below carry forward the nearest earlier value.
            var unionAxis = magnitudeAxisPoint.Union(phaseAxisPoint).ToList();
            unionAxis.Sort();

            // The seed point lets Last() work on the first axis point. A series with no sample yet
            // at some X therefore carries an invalid value, and DoCompensation turns that into an
            // invalid output point.
            var firstScalarPoint = new DefaultScalarPoint(0.0, MeasurementValue.InvalidValue, MeasurementValue.InvalidValue, MeasurementValue.InvalidValue);
            magnitudeData.Add(firstScalarPoint);
            phaseData.Add(firstScalarPoint);
            
            foreach (var axisPoint in unionAxis)
            {
                // For example, magnitude X {1,3} and phase X {2,3} give the axis {1,2,3}. At 1 the
                // phase is the invalid seed, so the output is invalid. At 2 the magnitude is
                // carried over from X=1. If a series repeats an X, IndexOf uses its first
                // occurrence.
                var magInd = magnitudeAxisPoint.IndexOf(axisPoint);
                var phaInd = phaseAxisPoint.IndexOf(axisPoint);

                var mag = magInd >= 0 ?
                    new DefaultScalarPoint(axisPoint, new MeasurementValue((float)origMagnitude[magInd].YLast), new MeasurementValue((float)origMagnitude[magInd].YLast), new MeasurementValue((float)origMagnitude[magInd].YLast))
                    : new DefaultScalarPoint(axisPoint, magnitudeData.Last().YLast, magnitudeData.Last().YLast, magnitudeData.Last().YLast);
                var phase = phaInd >= 0 ?
                    new DefaultScalarPoint(axisPoint, new MeasurementValue((float)origPhase[phaInd].YLast), new MeasurementValue((float)origPhase[phaInd].YLast), new MeasurementValue((float)origPhase[phaInd].YLast))
                    : new DefaultScalarPoint(axisPoint, phaseData.Last().YLast, phaseData.Last().YLast, phaseData.Last().YLast);

                magnitudeData.Add(mag);
                phaseData.Add(phase);

                IScalarPoint compMagPoint;
                IScalarPoint compPhasePoint;

                DoCompensation(mag, phase, out compMagPoint, out compPhasePoint);

                compensatedMagnitude.Add(compMagPoint);
                compensatedPhase.Add(compPhasePoint);
            }

            compMagnitude = new CompensatedVectorCollection(compensatedMagnitude);
            compPhase = new CompensatedVectorCollection(compensatedPhase);

            return true;
        }

        /// <summary>
        /// The outputs start invalid and are returned that way whenever either input value is
        /// invalid.
        /// </summary>
        private void DoCompensation(IScalarPoint mag, IScalarPoint phase, out IScalarPoint magOut, out IScalarPoint phaseOut)
        {
            magOut = new DefaultScalarPoint(mag.X, MeasurementValue.InvalidValue, MeasurementValue.InvalidValue, MeasurementValue.InvalidValue);
            phaseOut = new DefaultScalarPoint(phase.X, MeasurementValue.InvalidValue, MeasurementValue.InvalidValue, MeasurementValue.InvalidValue);

            if (mag.YLast.Invalid || phase.YLast.Invalid)
            {
                return;
            }

            // Each point is converted from polar (degrees) to Cartesian, and the slow-roll
            // components are subtracted before converting back.
            var x = ((float)mag.YLast * Math.Cos(Math.PI * (float)phase.YLast / 180.0)) - xCompensation;
            var y = ((float)mag.YLast * Math.Sin(Math.PI * (float)phase.YLast / 180.0)) - yCompensation;

            double m = Math.Sqrt((x * x) + (y * y));
            // Atan2 returns a value in (-π, π]. It is shifted by one turn below so that it falls
            // within π of the limit reference.
            double phi = Math.Atan2(y, x);

            magOut = new DefaultScalarPoint(mag.X, new MeasurementValue((float)m), new MeasurementValue((float)m), new MeasurementValue((float)m));

            // Example: a reference of 270° gives a window from 90° to 450°, so -90° becomes 270°.
            // Without limits the window stays -180° to 180°.
            double limitVal = limits.Limit != null && limits.Limit.Count > 0 ? limits.Limit[0].RefValue.Value * Math.PI / 180.0 : 0.0;
            if (phi < limitVal - Math.PI)
            {
                phi = phi + 2.0 * Math.PI;
            }
            if (phi > limitVal + Math.PI)
            {
                phi = phi - 2.0 * Math.PI;
            }
            phi = phi * 180 / Math.PI;

            phaseOut = new DefaultScalarPoint(phase.X, new MeasurementValue((float)phi), new MeasurementValue((float)phi), new MeasurementValue((float)phi));
        }
    }

    public class OnlineDataCollector
    {
        private class DataObjectItem
        {
            public object Value;
            public DateTime Timestamp;
        }

        private NodeKey onlineKey;
        private LastMeasurementProvider dataprovider;
        private SortedDictionary<System.DateTime, float> measList = new SortedDictionary<DateTime, float>();
        /// <summary>
        /// Once the buffer holds more than this many entries, the next value clears it completely
        /// instead of dropping the oldest entries.
        /// </summary>
        private int maxBuffer = 300000;

        public OnlineDataCollector(NodeKey k)
        {
            this.dataprovider = new LastMeasurementProvider(k.ToString());
            this.onlineKey = k;
        }

        public void StartCapture()
        {
            // Each capture starts from an empty buffer.
            measList.Clear();
            this.dataprovider.Register(DataproviderValueChanged);
            // The handler is registered before PushAll is called for the key's server, so anything
            // pushed during that call reaches DataproviderValueChanged.
            LastMeasurementProvider.PushAll(onlineKey.Server);
        }

        public void Unregister()
        {
            dataprovider.Unregister();            
        }

        private void DataproviderValueChanged(object sender, EventArgs e)
        {
            // The value and timestamp are read from the provider before taking the lock. Only the
            // buffer itself is guarded.
            var result = new OnlineDataCollector.DataObjectItem
            {
                Value = dataprovider.Value.Value,
                Timestamp = dataprovider.TimeValue
            };

            lock (measList)
            {
                if (measList.Count > maxBuffer)
                {
                    measList.Clear();
                }
                // A second value with the same timestamp is ignored, so the first one recorded
                // wins.
                if (!measList.ContainsKey(result.Timestamp))
                {
                    measList.Add(result.Timestamp, Convert.ToSingle(result.Value));
                }
            }
        }

        public IScalarData GetDataCollection()
        {
            // Holds the same lock as the handler, so the collection is not built while a value is
            // being added or the buffer cleared.
            lock (measList)
            {
                return new OnlineDataCollection(measList);
            }
        }
    }
}
