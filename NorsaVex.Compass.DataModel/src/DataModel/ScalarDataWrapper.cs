/*
 * Wraps another scalar data set by copying its resolution, speed, timestamp and offset, then
 * serves points from a list assigned later through List. Setting List derives the x range from the
 * first and last points, marks the data loaded and calls Notify from the base class.
 */
namespace NorsaVex.Compass.DataModel
{
    using System;
    using System.Collections;
    using WebServiceDef.PlotServer;
    using CommonDataModel;
    using CompassCore.DataCollectorFacade.DataModel;

	/// <summary>
	/// wrapper, because subclasses also needed as iscalardata, can only delegate the events
	/// </summary>
	[Serializable]
	public class ScalarDataWrapper : ScalarDataBaseclass, IScalarData
	{
        private IList	 list;
		private bool	 isLoaded;
		private double	 measstarttime;
		private double	 measendtime;
		private DateTime time = DateTime.Now;
		private float    rpm;
		private	double  xreso;
		private int      cpbOffset;

		/// <summary>
		/// A null source leaves every copied field at its default, with TimeStamp at the
		/// construction time.
		/// </summary>
		public ScalarDataWrapper( IScalarData wrapData )
		{
			if( wrapData != null )
			{
                XResolution    = wrapData.XResolution;
				rpm			   = wrapData.Rpm;
				TimeStamp      = wrapData.TimeStamp;
				cpbOffset	   = wrapData.CPBOffset;
			}
		}

		#region IScalarData Members

        public bool IsLoaded
        {
            get
            {
                return this.isLoaded;
            }
        }

        public int Count
        {
            get
            {
                // list starts null, so Count, enumeration and the indexer need List to be assigned
                // first.
                return list.Count;
            }
        }

		public IEnumerator GetEnumerator()
		{
			return list.GetEnumerator();
		}

		public IList List
		{
			get { return list; }
			set 
			{
				list = value;
				// For points at X 2.0 through 9.5, MinX becomes 2.0 and MaxX 9.5; an empty list
				// gives 0.0 for both, and every element must be an IScalarPoint.
				measstarttime = Count == 0 ? 0.0 : ((IScalarPoint)list[0]).X;
				measendtime = Count == 0 ? 0.0 : ((IScalarPoint)list[list.Count - 1]).X;
				isLoaded = true;
				Notify();
            }
		}

		public IScalarPoint this[int index]
		{
			get
			{
				return (IScalarPoint) list[index];
			}
		}

		public double MinX
		{
			get { return measstarttime; }
			set { measstarttime = value; }
		}

		public double MaxX
		{
			get { return measendtime; }
			set { measendtime = value; }
		}

		public DateTime TimeStamp
		{
			get { return this.time; }
			set { this.time = value; }
		}

		public DateTime LastTimeStamp
		{
			get;
			set;
		}

		public double XResolution
		{
			get{ return this.xreso; }
			set{ this.xreso = value; }
		}

		public float Rpm
		{
			get { return rpm; }
			set { rpm = value; }
		}

		public float MaxRpm
		{
			get;
			set;
		}

		public int CPBOffset
		{
			get
			{
				return this.cpbOffset;
			}
			set
			{
				this.cpbOffset = value;
			}
		}

		#endregion
	}
}
