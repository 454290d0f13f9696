using System;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

namespace NorsaVex.Compass.DataModel
{
    /// <summary>
    /// Computes minimum and maximum values of a measurement
    /// </summary>
    public class MinMaxComputer : IModel
    {

        #region Class Construction

        ///<summary>
        /// Constructor.
        ///
        /// Registers at the host collection to be notified about changes.
        /// <param method="data">requested data</param>
        /// 
        /// </summary>
        public MinMaxComputer(IScalarData data)
        {
            hostCollection = data;
            valuesComputed = false;
            // The handler keeps this object reachable from the host collection for as long as the
            // collection lives.
            hostCollection.Changed += hostChanged;
        }

        #endregion

        #region Change Event management

        public event EventHandler Changed;
        public void Notify()
        {
            if (Changed != null) Changed(this, new EventArgs());
        }

        #endregion

        #region IModel Members

        public bool IsLoaded
        {
            get { return hostCollection.IsLoaded; }
        }

        #endregion

        /// <summary>
        ///
        /// Will be called whenever the host collection changes. 
        /// </summary>
        void hostChanged(object sender, EventArgs args)
        {
            Invalidate();
            Notify();
        }

        /// <summary>
        /// 
        /// This method set the flag for _valuesComputed_ so that the next
        /// method call triggers an re-calculation
        /// 
        /// </summary>
        public void Invalidate()
        {
            valuesComputed = false;
        }

        /// <summary>
        /// 
        /// This method makes sure calculations are done.
        /// </summary>
        protected void ensureValuesAreComputed()
        {
            if(!valuesComputed)
            {
                computeValues();
            }
        }

        /// <summary>
        /// 
        /// This method computes the minimum and maximum values.
        /// </summary>
        protected virtual void computeValues()
        {
            // Starting from invalid relies on MeasurementValue.Min and Max returning the other
            // argument when one side is invalid.
            minVal = MeasurementValue.InvalidValue;
            maxVal = MeasurementValue.InvalidValue;
            foreach (IScalarPoint xyz in hostCollection)
            {
                minVal = MeasurementValue.Min(minVal, xyz.YMin);
                maxVal = MeasurementValue.Max(maxVal, xyz.YMax);
            }

            int cnt = hostCollection.Count;
            if (cnt > 0)
            {
                // Takes first and last rather than scanning, so the points must be sorted by X.
                minX = hostCollection[0].X;
                maxX = hostCollection[cnt - 1].X;
                // Divides by the number of gaps, count - 1: ten points spanning 0..90 give 10.
                meanBetweenX = cnt > 1 ? (maxX - minX) / (cnt - 1) : 0;
            }
            else
            {
	            minX = 0;
	            maxX = 0;
	            meanBetweenX = 0;
            }

            // run done
            valuesComputed = true;
        }

        #region Class Properties

        /// <summary>
        /// Minimum value. 
        /// </summary>
        public MeasurementValue MinValue
        {
            get
            {
                ensureValuesAreComputed();
                return minVal;
            }
        }

        /// <summary>
        /// Maximum value. 
        /// </summary>
        public MeasurementValue MaxValue
        {
            get
            {
                ensureValuesAreComputed();
                return maxVal;
            }
        }

        /// <summary>
        /// minCurve x-value.
        /// </summary>
        public double MinX
        {
            get
            {
                ensureValuesAreComputed();
                return minX;
            }
        }

        /// <summary>
        /// maxCurve x-value
        /// </summary>
        public double MaxX
        {
            get
            {
                ensureValuesAreComputed();
                return maxX;
            }
        }

        /// <summary>
        /// average distance among data points. 
        /// </summary>
        public double Steps
        {
            get
            {
                ensureValuesAreComputed();
                return meanBetweenX;
            }
        }

        #endregion

        #region Class Data

        protected IScalarData hostCollection;
        private bool valuesComputed;
        private MeasurementValue minVal;
        private MeasurementValue maxVal;
        private double minX;
        private double maxX;
        private double meanBetweenX;

        #endregion

    }
}
