/*
 * Holds measurement values in an in-memory first-in first-out list and watches its fill level
 * against two configurable thresholds. Producers add values with PutValue, or with
 * PutValueUnchecked to bypass the limits. Consumers read the head with PeekValue or a batch with
 * PeekValues, then delete what they handled with RemoveFirst or RemoveElements. Each list access
 * takes a monitor on the instance with a five second timeout, and adds and removes re-run the
 * limit checks. Those checks latch flags so the warning and error events fire once per crossing
 * and clear only after the count falls to half the threshold; events are started asynchronously on
 * the thread pool.
 */
using System;
using System.Collections;
using System.Threading;
using System.Xml.Serialization;
using NorsaVex.CMM.Values;
using CmmPerfmon;


namespace NorsaVex.CMM.Common
{
	public class KAdvancedFIFO : ILoggable
	{
		/// <summary>
		/// Insertion order is queue order, so index 0 is the oldest value. It is guarded by the
		/// monitor on this instance itself, not by a separate lock object.
		/// </summary>
		private readonly ArrayList Buffer;
		/// <summary>
		/// Latched flags: each is set when its threshold is crossed so its event fires only once,
		/// and cleared by the matching hysteresis branch.
		/// </summary>
		private bool isLimitErrorReached;
		private bool isWarningLimitReached;
		/// <summary>
		/// Milliseconds each method waits for the monitor before it logs Fatal and gives up.
		/// </summary>
		private const int MonitorTimeOut = 5000;
		/// <summary>
		/// Receives the fill level percentage published by CheckLimitError.
		/// </summary>
		private readonly ICmmPerformanceCounters cmmPerfmon = Util.GetICmmPerformanceCountersInstance();
		private KLogger _Logger = KLogger.DefaultLogger;

		/// <summary>
		/// With MaxCount 0, every Count satisfies Count &gt;= MaxCount, so PutValue rejects all
		/// values until MaxCount is set, for example by XML deserialization.
		/// </summary>
		public KAdvancedFIFO()
		{
			MaxCount = 0;
			AlarmFillLevel = 0;
			Buffer = new ArrayList();
		}

		public int Count
		{
			get { return Buffer.Count; }
		}

		#region XML Paramter

		/// <summary>
		/// Fraction of MaxCount at which the warning fires: 0.8 with MaxCount 1000 warns at 800
		/// entries.
		/// </summary>
		[XmlElement("AlarmFillLevel")]
		public float AlarmFillLevel { get; set; }

		[XmlElement("MaxCount")]
		public int MaxCount { get; set; }

		#endregion

		#region public Methods

		/// <summary>
		/// Returns the oldest value without removing it. Null comes back when the queue is empty,
		/// when the lock times out, or on error, so a null result does not prove the queue is
		/// empty.
		/// </summary>
		public KMeasurementValue PeekValue()
		{
		    if (!Monitor.TryEnter(this, MonitorTimeOut))
		    {
		        Logger.Fatal("Monitor locked in PeekValue");
		        return null;
		    }
		    try
		    {
		        if (Buffer.Count > 0)
		        {
		            var val = (KMeasurementValue)Buffer[0];
		            if (val != null)
		                Logger.DebugFormat("PeekValue(): {0} (Count {1})", val.DumpString(), Buffer.Count);
		            return val;
		        }
		        return null;
		    }
		    catch (Exception ex)
		    {
		        Logger.Error("Error in PeekValue in AdvancedFIFO", ex);
		        return null;
		    }
		    finally
		    {
		        Monitor.Exit(this);
		    }
		}

		/// <summary>
		/// Meant to follow PeekValue once the value is processed; on an empty queue it does
		/// nothing. The limit checks run after the lock is released and can clear the warning and
		/// error flags.
		/// </summary>
		public void RemoveFirst()
		{
		    if (!Monitor.TryEnter(this, MonitorTimeOut))
		    {
		        Logger.Fatal("Monitor locked in RemoveFirst");
		        return;
		    }
		    try
		    {
		        Logger.DebugFormat("RemoveFirst() called. Count = {0}.", Buffer.Count);
		        if (Buffer.Count > 0)
		            Buffer.RemoveAt(0);
		    }
		    catch (Exception ex)
		    {
		        Logger.Error("Error in RemoveFirst in AdvancedFIFO", ex);
		    }
		    finally
		    {
		        Monitor.Exit(this);
		    }
		    CheckLimitError();
		    CheckLimitWarning();
		}

		/// <summary>
		/// Copies at most the 1000 oldest values, in queue order, without removing them. It returns
		/// null rather than an empty array when nothing is queued.
		/// </summary>
		public KMeasurementValue[] PeekValues()
		{
		    if (!Monitor.TryEnter(this, MonitorTimeOut))
		    {
		        Logger.Fatal("Monitor locked in PeekValues");
		        return null;
		    }
		    try
		    {
		        if (Buffer.Count > 0)
		        {
		            int count = Math.Min(Buffer.Count, 1000);
		            var vals = new KMeasurementValue[count];
		            Buffer.CopyTo(0, vals, 0, count);
		            return vals;
		        }
		        return null;
		    }
		    catch (Exception ex)
		    {
		        Logger.Error("Error in PeekValues in AdvancedFIFO", ex);
		        return null;
		    }
		    finally
		    {
		        Monitor.Exit(this);
		    }
		}

		/// <summary>
		/// Counterpart of PeekValues. Each element of list removes its first match in the buffer
		/// (ArrayList.Remove compares with Equals), so entries no longer present are ignored and
		/// values added after the peek stay queued.
		/// </summary>
		public void RemoveElements(ArrayList list)
		{
		    if (list == null || list.Count <= 0) 
                return;
		    if (!Monitor.TryEnter(this, MonitorTimeOut))
		    {
		        Logger.Fatal("Monitor locked in RemoveElements");
		        return;
		    }
		    try
		    {
		        Logger.DebugFormat("RemoveElements: {0} Values. Buffer.Count = {1}.", list.Count, Buffer.Count);
		        if (Buffer.Count > 0)
		            foreach (object o in list)
		                Buffer.Remove(o);
		    }
		    catch (Exception ex)
		    {
		        Logger.Error("Error in RemoveElements in AdvancedFIFO", ex);
		    }
		    finally
		    {
		        Monitor.Exit(this);
		    }
		    CheckLimitError();
		    CheckLimitWarning();
		}

		/// <summary>
		/// The warning is evaluated first, then the error check decides whether the value is
		/// dropped. A dropped value is logged only at debug level.
		/// </summary>
		public void PutValue(KMeasurementValue measVal)
		{
		    if (measVal == null) 
                return;
		    CheckLimitWarning();
		    if (CheckLimitError())
		    {
		        Logger.DebugFormat("PutValue(): {0} (FIFO full, Value ignored (now {1})",
		                                measVal.DumpString(), Buffer.Count);
		        return;
		    }
		    if (!Monitor.TryEnter(this, MonitorTimeOut))
		    {
		        Logger.Fatal("Monitor locked in PutValue");
		        return;
		    }
		    try
		    {
		        Buffer.Add(measVal);
		        Logger.DebugFormat("PutValue(): {0} (now {1})", measVal.DumpString(), Buffer.Count);
		        // Handlers are started asynchronously, so they do not run inside this lock.
		        OnNewMeasurementValue();
		    }
		    catch (Exception ex)
		    {
		        Logger.Error("Error in PutValue() in AdvancedFIFO", ex);
		    }
		    finally
		    {
		        Monitor.Exit(this);
		    }
		}


		/// <summary>
		/// Appends without the capacity check, flag updates, fill-level counter update or
		/// NewMeasurementValue event, so the queue can grow past MaxCount.
		/// </summary>
		public void PutValueUnchecked(KMeasurementValue measVal)
		{
		    if (measVal == null) 
                return;
		    if (!Monitor.TryEnter(this, MonitorTimeOut))
		    {
		        Logger.Fatal("Monitor locked in PutValueUnchecked");
		        return;
		    }
		    try
		    {
		        Buffer.Add(measVal);
		        Logger.DebugFormat("PutValueUnchecked(): {0} (now {1})",
		                                measVal.DumpString(), Buffer.Count);
		    }
		    catch (Exception ex)
		    {
		        Logger.Error("Error in PutValueUnchecked() in AdvancedFIFO", ex);
		    }
		    finally
		    {
		        Monitor.Exit(this);
		    }
		}

		private void CheckLimitWarning()
		{
            // Convert.ToInt32 rounds to nearest with ties to even. AlarmFillLevel 0.75 and
            // MaxCount 10 give warnLimit 8 (from 7.5) and hysteresisLimit 4 (from 3.75), so the
            // warning clears only once Count drops to 4 or below.
            int warnLimit = Convert.ToInt32(AlarmFillLevel * MaxCount);
            int hysteresisLimit = Convert.ToInt32(AlarmFillLevel * MaxCount / 2.0f);
		    if (Count >= warnLimit)
		    {
		        if (!isWarningLimitReached)
		        {
		            Logger.WarnFormat("Alarm Fill Level has been reached.", Count);
		            OnLimitWarning(Count);
		        }
		        isWarningLimitReached = true;
		    }
		    else if (isWarningLimitReached && Count <= hysteresisLimit)
		    {
		        OnLimitWarningOff();
		        isWarningLimitReached = false;
		    }
		}

		/// <summary>
		/// Returns true while the FIFO counts as full; PutValue drops values in that state.
		/// </summary>
		private bool CheckLimitError()
		{
		    // The fill level is published only when Count is a multiple of step, about every one
		    // percent. With MaxCount 1000, step is 10, so Count 250 publishes 25 and Count 253
		    // publishes nothing.
		    int step = Math.Max(1, MaxCount/100);
            int counterPercValue = (int)Math.Round(Count / (double)this.MaxCount * 100);
            if (Count % step == 0)
            {
                cmmPerfmon.SetValue(CmmMeasurementCounterTypes.CmmBasicCountOutputFIFOFillLevel, counterPercValue);
            }
		    // Full at Count >= MaxCount, cleared only at MaxCount/2 by integer division (1001
		    // gives 500). Between these values the previous state holds, so after an overflow
		    // PutValue keeps rejecting until the queue is half drained.
		    if (Count >= MaxCount)
		    {
		        if (!isLimitErrorReached)
		        {
		            isLimitErrorReached = true;
		            Logger.Error("MaxCount of FIFO has been reached.");
		            OnLimitError();
		        }
		    }
		    else if (isLimitErrorReached && Count <= MaxCount/2)
		    {
                Logger.Error("FIFO has some free space now.");
		        isLimitErrorReached = false;
		        OnLimitErrorOff();
            }
			return isLimitErrorReached;
		}

		#endregion

		#region OK Event

		public event FIFOOverflowEventHandler LimitWarning;

		/// <summary>
		/// The local copy keeps the delegate from changing between the null check and the call.
		/// LimitWarningDone completes the call with EndInvoke.
		/// </summary>
		private void OnLimitWarning(int count)
		{
			var handler = LimitWarning;
			if (handler != null)
				handler.BeginInvoke(this, count, LimitWarningDone,null);
		}

		private void LimitWarningDone(IAsyncResult ar)
		{
            LimitWarning.EndInvoke(ar);
		}

        public event EventHandler LimitWarningOff;

        private void OnLimitWarningOff()
		{
			LimitWarningOff?.BeginInvoke(this, EventArgs.Empty, LimitWarningOffDone, null);
		}

        private void LimitWarningOffDone(IAsyncResult ar)
        {
            LimitWarningOff.EndInvoke(ar);
        }

        public event EventHandler NewMeasurementValue;

        /// <summary>
        /// Starts one BeginInvoke per subscriber and passes each handler as AsyncState, so
        /// NewMeasurementValue_Done can call EndInvoke on the same delegate that started the call.
        /// </summary>
        private void OnNewMeasurementValue()
        {
            foreach (EventHandler handler in NewMeasurementValue.GetInvocationList())
                handler.BeginInvoke(this, EventArgs.Empty, NewMeasurementValue_Done, handler);
        }

        private void NewMeasurementValue_Done(IAsyncResult ar)
        {
            ((EventHandler)ar.AsyncState).EndInvoke(ar);
        }

		#endregion

		#region Error Event

		public event EventHandler LimitError;

		private void OnLimitError()
		{
			var handler = LimitError;
			if (handler == null)
				return;
			// The lambda is a single-target delegate for BeginInvoke that still calls every
			// subscriber in order. It is passed as AsyncState so LimitErrorDone can end that exact
			// call.
			EventHandler raise = (s, e) => handler(s, e);
			raise.BeginInvoke(this,EventArgs.Empty, LimitErrorDone, raise);
		}

		private void LimitErrorDone(IAsyncResult ar)
		{
		    ((EventHandler)ar.AsyncState).EndInvoke(ar);
		    // Send error message in Output
		    var val = new KScalarValue
		                  {
		                      ErrorCode = EErrorCode.OutputFIFOMaxCountReached,
		                      NumericValue = -1e+37
		                  };
		    // The error marker (code OutputFIFOMaxCountReached, value -1e+37) goes through
		    // PutValue, so it faces the same capacity check as any other value.
		    PutValue(val);
		}

		public event EventHandler LimitErrorOff;

		private void OnLimitErrorOff()
		{
			LimitErrorOff?.BeginInvoke(this, EventArgs.Empty, LimitErrorOffDone, null);
		}

		private void LimitErrorOffDone(IAsyncResult ar)
		{
		    LimitErrorOff.EndInvoke(ar);
		}

		#endregion

		#region ILoggable Members

		/// <summary>
		/// Replaces the default logger with one bound to this instance; always returns true.
		/// </summary>
		public bool Configure(ILoggable owner)
		{
			Owner = owner;
		    Logger = KLogger.GetLogger(this);
			return true;
		}

		[XmlIgnore]
		public KLogger Logger
		{
			get { return _Logger; }
			private set
			{
				// A null value falls back to DefaultLogger, so Logger is never null.
				_Logger = value ?? KLogger.DefaultLogger;
			}
		}

		[XmlIgnore]
		public ILoggable Owner { get; private set; }

		[XmlIgnore]
		public virtual string LoggerPrefix
		{
			get { return "AFIFO"; }
		}

		[XmlIgnore]
		public virtual int LoggerIndex { get { return -1; } }

		#endregion
	}

}
