/*
 * Turns spectra fetched from the plot server into chartable scalar data. A SpectrumCollection
 * holds one SpectrumInfo, either given directly or built from run-up/coast-down data, and hands
 * out each stored spectrum as a new SingleSpectrum on demand. SingleSpectrum works out how many x
 * positions are usable and whether it counts as CPB, and maps indexes onto its values shifted by
 * Deltacolumn, returning each as a SpectrumDataPoint.
 */
namespace NorsaVex.Compass.DataModel
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using NorsaVex.Compass.CommonDataModel;
    using log4net;
    using DataModel.Plot;
    using Setup.CompassSimulator;
    using WebServiceDef.PlotServer;
    using CompassCore.DataCollectorFacade.DataModel;
    using NorsaVex.Compass.DataCollector.DataCollector;
    using PlotServer = NorsaVex.Compass.WebServiceDef.PlotServer;

    public class SpectrumCollection : ScalarDataBaseclass, IScalarDataList
    {
        private static readonly ILog log = LogManager.GetLogger( typeof(SpectrumCollection) );

        protected NodeKey Key;
        private readonly DateTime startTime;
        private readonly DateTime endTime;
        protected int MaxPoints;
        protected int PlotSteps;
        protected bool isEventDataOnly;
        private PlotServer.Point[] eventPlotData;
        private PlotServer.CPoint[] combinedPlotData;
        private PlotServer.Profile[] profileData;
        private PlotServer.Dut[] dutData;
        private PlotServer.Di[] diData;
        private PlotServer.Mst[] mstData;
        protected PlotServer.SpectrumInfo spectrumData;
        private PlotServer.RuCdInfo rucdData;
        protected double minz;
        protected double maxz;
        protected bool isLoaded;                    // true after the data has been loaded from plot server

        /// <summary>
        /// The z range is the start and end time converted to Unix time, and the spectra are used
        /// as given.
        /// </summary>
        public SpectrumCollection( NodeKey key, DateTime start, DateTime end, PlotServer.SpectrumInfo spectrum )
        {
            Key = key;
            startTime = start;
            endTime = end;
            minz = UnixTime.FromDateTime( start );
            maxz = UnixTime.FromDateTime( end );
            isLoaded = true;
            isEventDataOnly = false;
            spectrumData = spectrum;
        }

        /// <summary>
        /// Marks the collection as event data only; the stored spectra come from converting the
        /// run-up/coast-down info.
        /// </summary>
        public SpectrumCollection( NodeKey key, DateTime start, DateTime end, PlotServer.RuCdInfo spectrum )
        {
            Key = key;
            startTime = start;
            endTime = end;
            minz = UnixTime.FromDateTime( start );
            maxz = UnixTime.FromDateTime( end );
            isLoaded = true;
            isEventDataOnly = true;
            // Must run after minz and maxz are set from the times, because ConvertrucdData
            // overwrites them with the lower and upper speed, so the z axis of this collection is
            // speed rather than time.
            spectrumData = ConvertrucdData( spectrum );
        }

        /// <summary>
        /// Leaves spectrumData null, so Count is 0 until the protected fields are set.
        /// </summary>
        protected SpectrumCollection()
        {
        }

        public bool IsLoaded
        {
            get { return isLoaded; }
            protected set { isLoaded = value; }
        }

        public bool IsTracking
        {
            get
            {
                // Only a Tracking value of exactly 1 counts as tracking.
                if (spectrumData.Tracking == 1)
                {
                    return true;
                }
                else
                {
                    return false;
                }                
            }
        }

        public int Count
        {
            get { return ( spectrumData != null ) ? spectrumData.Speclist.Length : 0; }
        }


        public IScalarData this[int index]
        {
            get
            {
                // Builds a fresh SingleSpectrum on every access, sharing the common x axis and
                // copying the collection's Name, so two reads of the same index give different
                // objects.
                return new SingleSpectrum( spectrumData.Speclist[index], spectrumData.Xaxiz ) { Name = Name };
            }
        }

        // Gets min z-axis value
        public double MinZ
        {
            get { return minz; }
        }

        /// <summary>
        /// Gets max z-axis value
        /// </summary>
        public double MaxZ
        {
            get { return maxz; }
        }

        /// <summary>
        /// Enumerates by index through the indexer, so each Current read creates a new
        /// SingleSpectrum.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return new Enumerator( this );
        }

        public string Name
        {
            get; set;
        }

        public PlotServer.BufferAdjust AdjustDirection { get; set; }

        /// <summary>
        /// Convert RunUp-CoastDown Data to standard SpectrumInfo for Chart display
        /// </summary>
        /// <param name="rucdData">Input RuCd data</param>
        /// <returns>Standard Spectrum Data</returns>
        private PlotServer.SpectrumInfo ConvertrucdData( PlotServer.RuCdInfo rucdData )
        {
            PlotServer.SpectrumInfo newSpectrum = new PlotServer.SpectrumInfo();
            // Splits Span into 400 equal steps and sets point i to (i+1) steps, so a Span of 800
            // gives x values 2, 4, up to 800.
            float resolution = rucdData.Span / 400;
            newSpectrum.Tracking = rucdData.Tracking;
            newSpectrum.Xaxiz = new float[400];

            for( int i = 0; i < 400; i++ ) {
                newSpectrum.Xaxiz[i] = ( i + 1 ) * resolution;
            }

            ArrayList spectrumList = new ArrayList();
            // Each speed interval number n maps to LowerSpeed + n * rpmstep, with rpmstep a
            // sixtieth of the speed range: from 600 to 3000 the step is 40, so interval 10 gives
            // 1000.
            float rpmstep = ( rucdData.UpperSpeed - rucdData.LowerSpeed ) / 60;
            minz = rucdData.LowerSpeed;
            maxz = rucdData.UpperSpeed;

            if( rucdData.Set != null )
            {
                // Flattens every set into one list in order, each entry becoming a spectrum of 400
                // components starting at column 0.
                foreach (rucd r in rucdData.Set)
                {
                    foreach( rucdspectrum s in r.Data )
                    {
                        Spectrum newSpecData = new Spectrum();
                        newSpecData.Deltacolumn = 0;
                        newSpecData.Noofcomponents = 400;
                        newSpecData.Rpm = s.speedIntervalNo * rpmstep + rucdData.LowerSpeed;
                        newSpecData.Time = s.Time;
                        newSpecData.Value = s.Value;
                        spectrumList.Add( newSpecData );
                    }
                }
            }
            else
            {
                // With no sets, the result still gets an empty Speclist, so Count is 0.
                log.Debug("Empty RunUp Coast down Autospectrum...  Start: " + startTime.ToString() + " End: " + endTime.ToString());
            }

            newSpectrum.Speclist = (Spectrum[])spectrumList.ToArray( typeof( Spectrum ) );
            return newSpectrum;
        }

        /// <summary>
        /// Index-based enumerator over any IScalarDataList; position starts before the first item,
        /// so MoveNext must be called before Current.
        /// </summary>
        protected class Enumerator : IEnumerator
        {
            private readonly IScalarDataList collection;
            private int position = -1;

            internal Enumerator( IScalarDataList collection )
            {
                this.collection = collection;
            }

            public bool MoveNext()
            {
                position++;
                return ( position < collection.Count );
            }

            public void Reset()
            {
                position = -1;
            }

            public Object Current
            {
                get { return collection[position]; }
            }
        }
    }

    [Serializable]
    public class SingleSpectrum : ScalarDataBaseclass, IScalarData
    {
        private PlotServer.Spectrum spectrum;
        private float[] xValues;
        private string name;
        private int Xindexcount;
        private bool IsCPB;

        /// <summary>
        /// Xindexcount is the number of usable x positions: an axis longer than 400 is used whole,
        /// an axis matching Noofcomponents uses that count, and otherwise the count starts at
        /// Noofcomponents and grows by one for each positive x beyond it, so 100 components with
        /// 105 x values, three of them positive past index 99, give 103.
        /// </summary>
        public SingleSpectrum( PlotServer.Spectrum spectrum, float[] xVal )
        {
            this.spectrum = spectrum;
            this.xValues = xVal;
            if( xVal.Length > 400 )
            {
                this.Xindexcount = xVal.Length;
            }
            else if( spectrum.Noofcomponents == xVal.Length )
            {
                this.Xindexcount = spectrum.Noofcomponents;
            }
            else
            {
                this.Xindexcount = spectrum.Noofcomponents;

                for( int i = spectrum.Noofcomponents; i < xVal.Length; i++ )
                {
                    if(xVal[i] > 0)
                    {
                        this.Xindexcount++;
                    }
                }
            }

            // A count above 186 or a negative Deltacolumn resets the column offset to 0, which the
            // indexer and CPBOffset then use.
            if( this.Xindexcount > 186 || this.spectrum.Deltacolumn < 0 )
            {
                this.spectrum.Deltacolumn = 0;
            }

            this.IsCPB = this.testCPB();
        }

        /// <summary>
        /// Counts above 186 are never CPB; a count that is a multiple of 50 is not CPB only when
        /// Noofcomponents equals the x axis length, and every other count is CPB. For example, 100
        /// with matching lengths gives false, while 120 gives true.
        /// </summary>
        private bool testCPB()
        {
            if (Xindexcount > 186)
            {
                return false;
            }

            if (Xindexcount >= 50 && Xindexcount % 50 == 0)
            {
                if ((this.spectrum != null) && (this.xValues != null) && (this.spectrum.Noofcomponents == this.xValues.Length))
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else
            {
                return true;
            }
        }

        #region IScalarData Members

        public bool IsLoaded
        {
            get { return spectrum != null; }
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return new Enumerator( this );
        }

        public int Count
        {
            get
            {
                // Count is 0 when no spectrum is set, whatever Xindexcount holds.
                return IsLoaded ? Xindexcount : 0;
            }
        }

        /// <summary>
        /// This is the core of transforming the compass raw data
        /// into the CompassController-time chart model
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public IScalarPoint this[int index]
        {
            get 
            {
                // An empty x axis yields null instead of a point.
                if( this.xValues.Length != 0 )
                {
                    // Indexes from Deltacolumn through Deltacolumn + Noofcomponents - 1 map to
                    // Value[index - Deltacolumn]; anything outside returns the invalid marker at
                    // the same x. With Deltacolumn 3 and 10 components, indexes 0-2 and 13 onward
                    // are invalid and index 3 reads Value[0].
                    if( index < spectrum.Deltacolumn || index - spectrum.Deltacolumn > spectrum.Noofcomponents - 1 )
                    {
                        return new SpectrumDataPoint( this.xValues[index], (float)MeasurementValue.InvalidValue );
                    }
                    else
                    {
                        return ( (IScalarPoint) new SpectrumDataPoint( this.xValues[index], this.spectrum.Value[index - spectrum.Deltacolumn] ));
                    }
                }
                else
                {
                    return null;
                }
            }
        }

        public string Name
        {
            get { return this.name; }
            set { this.name = value; } 
        }

        public double MinX
        {
            // MinX and MaxX read the x axis at the first and last counted position, not at the
            // last array element.
            get { return Xindexcount == 0 ? 0.0f : xValues[0]; }
        }

        public double MaxX
        {
            get { return Xindexcount == 0 ? 0.0f : xValues[this.Xindexcount - 1]; }
        }

        public DateTime TimeStamp
        {
            // Both timestamps come from the one spectrum time, so a single spectrum spans no time.
            get { return UnixTime.ToDateTime( spectrum.Time ); }
        }

        public DateTime LastTimeStamp
        {
            get { return UnixTime.ToDateTime( spectrum.Time ); }
        }

        public double XResolution
        {
            get 
            {
                // CPB spectra report a resolution of 1.0; others use the average spacing, so 400
                // points from 2 to 800 give 798 / 399 = 2.
                return IsCPB ? 1.0 : (this.xValues[this.Xindexcount - 1] - this.xValues[0]) / (this.Xindexcount - 1) ; 
            }
        }

        public float Rpm
        {
            get { return spectrum.Rpm; }
        }

        public float MaxRpm
        {
            get { return Rpm; }
        }

        public int CPBOffset
        {
            get
            {
                // Returns Deltacolumn after the constructor's possible reset to 0.
                return spectrum.Deltacolumn;
            }
        }



        #endregion
    }

    /// <summary>
    /// Single-valued point: YMin, YMax and YLast all wrap the same y.
    /// </summary>
    [Serializable]
    internal struct SpectrumDataPoint : IScalarPoint
    {
        private float x;
        private float y;

        internal SpectrumDataPoint( float x, float y )
        {
            this.x = x;
            this.y = y;
        }

        #region IScalarPoint Members

        public double X
        {
            get { return this.x; }
        }

        public MeasurementValue YMin
        {
            get { return new MeasurementValue( y ); }
        }

        public MeasurementValue YMax
        {
            get { return new MeasurementValue( y ); }
        }

        public MeasurementValue YLast
        {
            get { return new MeasurementValue( y ); }
        }

        #endregion
    }

}
