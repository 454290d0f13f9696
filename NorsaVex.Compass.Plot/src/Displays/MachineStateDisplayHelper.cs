/*
 * Resamples scalar data that holds six interleaved machine-state series, where the records of
 * state k sit at indices k, k+6, k+12 and so on. GetSelection walks one state's records into
 * xAxis.PlotPoints evenly spaced buckets. It carries the last value forward and marks buckets
 * invalid once that state's data stops being valid. GetCurvePoints and GetMSPoints fold pairs of
 * those buckets into min and max output. GetYValue reads all six states at one x and returns the
 * single state that has a value there.
 */
using System;
using System.Collections;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;
using ChartFX.WinForms;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

namespace NorsaVex.Compass.Plot.Displays
{
	public class MachineStateDisplayHelper
	{
		private IXaxis xAxis;
		private DateTime requestTime;
		private double plotSteps;
		/// <summary>
		/// plotSteps defaults to 1. It is the x window before xvalue over which GetYValue merges
		/// records.
		/// </summary>
		public MachineStateDisplayHelper(IXaxis xAxis, DateTime requestTime)
		{
			this.xAxis=xAxis;
			this.requestTime=requestTime;
			plotSteps=1d;
		}
		public MachineStateDisplayHelper(IXaxis xAxis, DateTime requestTime,double plotSteps)
		{
			this.xAxis=xAxis;
			this.requestTime=requestTime;
			this.plotSteps=plotSteps;
		}

		/// <summary>
		/// Emits a min and then a max for each bucket pair (i, i+1), writing 1e108 for both when
		/// both buckets have an invalid min. With PlotPoints 10, the pairs start at 0, 2, 4 and 6,
		/// which gives eight values.
		/// </summary>
		public ArrayList GetCurvePoints(double fromIndex,double toIndex,IScalarData data,int msIndex)
		{
			IScalarData selection=GetSelection(fromIndex,toIndex,data,msIndex);
			ArrayList returner=new ArrayList();
			for(int i=0;i<xAxis.PlotPoints-2;i+=2)
			{
				if(selection[i].YMin.Invalid)
				{
					if(selection[i+1].YMin.Invalid)
					{
						returner.Add(1e108);
						returner.Add(1e108);
						continue;
					}
				}
				returner.Add(Convert.ToDouble((float)MeasurementValue.Min(selection[i].YMin,selection[i+1].YMin)));
				returner.Add(Convert.ToDouble((float)MeasurementValue.Max(selection[i].YMax,selection[i+1].YMax)));
			}
			return returner;
		}
		/// <summary>
		/// Uses the same pairing as GetCurvePoints but keeps each bucket's x: row i holds the
		/// pair's minimum and row i+1 its maximum. Rows the loop does not reach stay 0.
		/// </summary>
		public double[,] GetMSPoints(double fromIndex,double toIndex,IScalarData data,int msIndex)
		{
			IScalarData selection=GetSelection(fromIndex,toIndex,data,msIndex);
			double[,] returner=new double[xAxis.PlotPoints,2];
			for(int i=0;i<xAxis.PlotPoints-2;i+=2)
			{
				if(selection[i].YMin.Invalid)
				{
					if(selection[i+1].YMin.Invalid)
					{
						returner[i,0]=selection[i].X;
						returner[i,1]=(float)MeasurementValue.InvalidValue;
						returner[i+1,0]=selection[i+1].X;
						returner[i+1,1]=(float)MeasurementValue.InvalidValue;
						continue;
					}
				}
				returner[i,0]=selection[i].X;
				returner[i,1]=Convert.ToDouble((float)MeasurementValue.Min(selection[i].YMin,selection[i+1].YMin));
				returner[i+1,0]=selection[i+1].X;
				returner[i+1,1]=Convert.ToDouble((float)MeasurementValue.Max(selection[i].YMax,selection[i+1].YMax));
			}
			return returner;
		}

		/// <summary>
		/// Checks every state offset from 0 to 5 at xvalue. No valid state gives an all-invalid
		/// point, one valid state gives that state's point, and two or more give a zero point.
		/// </summary>
		public IScalarPoint GetYValue(IScalarData Data,double xvalue)
		{
			IScalarPoint current=new DefaultScalarPoint(Data.Count>0?Data[0].X:xvalue,MeasurementValue.InvalidValue,MeasurementValue.InvalidValue,MeasurementValue.InvalidValue);
			for(int ms=0;ms<6;ms++)
			{
				IScalarPoint result=GetYValue(Data,xvalue,ms);
				if(!result.YMin.Invalid)
				{
					if(!current.YMin.Invalid)
						//Impossible state displayed
						return new DefaultScalarPoint(Data.Count>0?Data[0].X:xvalue,new MeasurementValue(0),new MeasurementValue(0),new MeasurementValue(0));
					else
						current=result;
				}
			}
			return current;
		}

		public IScalarData GetSelection(double fromIndex,double toIndex,IScalarData data,int msIndex)
		{
			// Bucket width: the range 0 to 100 with 100 plot points gives a width of 1. For
			// harmonic, motor harmonic, RPM and frequency axes, the first record's X is used as
			// the width instead.
			double plotstep=(toIndex-fromIndex)/Convert.ToDouble(xAxis.PlotPoints);
			switch(xAxis.Id)
			{
				case Xtype.Harmonic:
				case Xtype.Motor_harmonic:
				case Xtype.RPM:
				case Xtype.Frequency:
					plotstep=data[0].X;
					break;
				default:
					break;
			}
			ScalarDataWrapper buffer=new ScalarDataWrapper(data);
			ArrayList buffer1=new ArrayList();
			int i;
			IScalarPoint current=new DefaultScalarPoint(fromIndex,MeasurementValue.InvalidValue,MeasurementValue.InvalidValue,MeasurementValue.InvalidValue);
			double tempFromIndex=fromIndex;
			// Skips this state's records before fromIndex, keeping the last one as the value
			// carried into the first bucket.
			for(i=msIndex;i<data.Count&&data[i].X<tempFromIndex;i+=6)
			{
				if(!data[i].YLast.Invalid)
				{
					current=new DefaultScalarPoint(data[i].X,new MeasurementValue((float)data[i].YMin),new MeasurementValue((float)data[i].YMax),new MeasurementValue((float)data[i].YLast));
				}
				else
				{
					current=new DefaultScalarPoint(fromIndex,MeasurementValue.InvalidValue,MeasurementValue.InvalidValue,MeasurementValue.InvalidValue);
				}
			}
			if(i<data.Count)
			{
				buffer1.Add(new DefaultScalarPoint(fromIndex,new MeasurementValue((float)current.YMin),new MeasurementValue((float)current.YMax),new MeasurementValue((float)current.YLast)));
			}
			else
				buffer1.Add(new DefaultScalarPoint(fromIndex,MeasurementValue.InvalidValue,MeasurementValue.InvalidValue,MeasurementValue.InvalidValue));
			// Each bucket t ends at fromIndex+t*plotstep. It starts its min and max from the
			// carried last value, then folds in the state's records up to that end.
			for(int t=1;t<xAxis.PlotPoints;t++)
			{
				MeasurementValue ymin=current.YLast;
				MeasurementValue ymax=current.YLast;
				bool equal=false;
				for(;i<data.Count&&data[i].X<=fromIndex+t*plotstep;i+=6)
				{
					// Records with both min and max invalid only update the carried last value and
					// do not widen the range.
					if(data[i].YMin.Invalid&&data[i].YMax.Invalid)
					{
						current=new DefaultScalarPoint(data[i].X,MeasurementValue.InvalidValue,MeasurementValue.InvalidValue,new MeasurementValue((float)data[i].YLast));
						continue;
					}
					if(data[i].YMin==data[i].YLast&&data[i].YMax==data[i].YLast)
						equal=true;

					ymin=MeasurementValue.Min(ymin,data[i].YMin);
					ymax=MeasurementValue.Max(ymax,data[i].YMax);
					current=new DefaultScalarPoint(data[i].X,ymin,ymax,data[i].YLast);
				}
				// A bucket stays valid only if the state's previous record had a valid last value,
				// and in addition records remain, or the axis is neither time nor date-time, or
				// the bucket end is not after the request time.
				bool isValid=i>5&&!data[i-6].YLast.Invalid;
				isValid=isValid&&(i<data.Count||xAxis.Id!=Xtype.Time&&xAxis.Id!=Xtype.DateTime||fromIndex+t*plotstep<=UnixTime.FromDateTime(requestTime));
				buffer1.Add(new DefaultScalarPoint(fromIndex+t*plotstep,new MeasurementValue((float)ymin),new MeasurementValue((float)ymax),current.YLast));
				// The bucket is stored before this check, so an invalid verdict clears the value
				// carried into the next bucket. At the end of the data, or after a record whose
				// min, max and last are equal, the carried value collapses to its last value.
				if(!isValid)
				{
					current=new DefaultScalarPoint(fromIndex+t*plotstep,MeasurementValue.InvalidValue,MeasurementValue.InvalidValue,MeasurementValue.InvalidValue);
				}
				else if(i>=data.Count||equal)
				{
					current=new DefaultScalarPoint(fromIndex+t*plotstep,current.YLast,current.YLast,current.YLast);
				}
			}
			buffer.List=buffer1;
			buffer.XResolution=plotstep;
			return buffer;
		}
		/// <summary>
		/// Returns one state's value at xvalue. Records within plotSteps before xvalue are merged
		/// into a min/max range, while an older record stands alone. With plotSteps 1 and xvalue
		/// 10, records at 9.2 and 9.8 merge, and a record at 8.5 only sets the result.
		/// </summary>
		private IScalarPoint GetYValue(IScalarData Data,double xvalue,int msIndex)
		{
			IScalarPoint returner=new DefaultScalarPoint(Data.Count>0?Data[0].X:xvalue,MeasurementValue.InvalidValue,MeasurementValue.InvalidValue,MeasurementValue.InvalidValue);
			int i=msIndex;
			MeasurementValue currentmin=returner.YLast;
			MeasurementValue currentmax=returner.YLast;
			for(;i<Data.Count&&Data[i].X<=xvalue;i+=6)
			{
				returner=new DefaultScalarPoint(xvalue,MeasurementValue.InvalidValue,MeasurementValue.InvalidValue,MeasurementValue.InvalidValue);
				if(Data[i].YMin.Invalid&&Data[i].YMax.Invalid)
				{
					currentmin=MeasurementValue.InvalidValue;
					currentmax=MeasurementValue.InvalidValue;
					returner=new DefaultScalarPoint(xvalue,MeasurementValue.InvalidValue,MeasurementValue.InvalidValue,MeasurementValue.InvalidValue);
					continue;
				}
				if(Data[i].X>=xvalue-plotSteps)
				{
					currentmin=MeasurementValue.Min(currentmin,Data[i].YMin);
					currentmax=MeasurementValue.Max(currentmax,Data[i].YMax);
					returner=new DefaultScalarPoint(xvalue,new MeasurementValue((float)currentmin),new MeasurementValue((float)currentmax),new MeasurementValue((float)Data[i].YLast));
				}
				else
				{
					returner=new DefaultScalarPoint(xvalue,new MeasurementValue((float)Data[i].YMin),new MeasurementValue((float)Data[i].YMax),new MeasurementValue((float)Data[i].YLast));
				}
			}
			// i above 5 means at least one record of this state was read; otherwise the point is
			// invalid.
			if(i>5)
			{
				bool isValid=!Data[i-6].YLast.Invalid;//And its not out of bound
				isValid=isValid&&(i<Data.Count||xAxis.Id!=Xtype.Time||xvalue<=UnixTime.FromDateTime(requestTime));
				// A last record within plotSteps of xvalue is returned as it is. An older one is
				// returned only if its last value is valid and, in addition, records remain, or
				// the axis is not time, or xvalue is not after the request time.
				if(xvalue-plotSteps<=Data[i-6].X)
				{
					return returner;
				}
				else if(isValid)
				{
					return returner;
				}
				else
				{
					return new DefaultScalarPoint(xvalue,MeasurementValue.InvalidValue,MeasurementValue.InvalidValue,MeasurementValue.InvalidValue);
				}
			}
			else{
				return new DefaultScalarPoint(xvalue,MeasurementValue.InvalidValue,MeasurementValue.InvalidValue,MeasurementValue.InvalidValue);
			}
		}
	}
}
