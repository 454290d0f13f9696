/*
 * Drains a measurement FIFO on a dedicated output thread and hands the queued values to
 * OutputData, which subclasses override. Configure builds the wake-up timer and the auto-reset
 * signal and subscribes to the FIFO's events, Activate starts the thread and the timer, and
 * Deactivate stops them. The thread wakes when the FIFO reports a new value or when the 100 ms
 * timer ticks. It removes only the values that OutputData flags as done. FIFO limit events become
 * system alarms that are written back into the same FIFO.
 */
using System;
using System.Collections;
using System.Xml.Serialization;
using System.Threading;
using System.Timers;

using NorsaVex.CMM.Common;
using NorsaVex.CMM.Values;

namespace NorsaVex.CMM.Output
{
	[XmlInclude(typeof(KCompassOutputBlock))]
	[XmlInclude(typeof(KTextFileOutputBlock))]
	public class KBaseOutputBlock : CmmBaseBlock
	{
		public static string PLANT_NODE_KEY = "PLANT";
		protected const int OutputThreadSleepInterval = 100;	// ms
		private Thread ExecuteThread			= null;
		private System.Timers.Timer ExecuteTimer = null;
		private AutoResetEvent ExecuteSignal	= null;
		/// <summary>
		/// Not created here; Configure calls into it and subscribes to its events, so it must be
		/// assigned before Configure runs.
		/// </summary>
		public KAdvancedFIFO FIFO;
		protected KMeasurementValue LastOverflowAlarmValue = null;

		#region Configuration Properties
		[XmlAttribute("ID")]
		public int ID { get; set; }
		
		[XmlElement("MaxSaveCountScalar")]
		public int MaxSaveCountScalar { get; set; }
		
		[XmlElement("MaxSaveCountAlarm")]
		public int MaxSaveCountAlarm { get; set; }

		[XmlElement("MaxSaveCountArray")]
		public int MaxSaveCountArray { get; set; }

		[XmlElement("TriggerTimerInterval")]
		public int TriggerTimerInterval { get; set; }
		#endregion

		#region Free Resources 
		public virtual void FreeResources()
		{
			Logger.Debug("FreeResources() called.");
		}
		#endregion

		#region new measurement values event handlers
		// get called when new values are available
		private void FIFO_NewMeasurementValue(object sender, EventArgs e)
		{
			// signal the output thread to send data
			ExecuteSignal.Set();
		}

		protected virtual void FifoLimitWarning(object sender, int count)
		{
			Logger.WarnFormat("FIFO limit warning has been called, Count = {0}.", count);
			SendGeneralAlarm(EErrorCode.OutputFIFOOverflow, EAlarmChange.Set);
		}

		protected virtual void FifoLimitWarningOff(object sender, EventArgs e)
		{
			Logger.Debug("FIFO limit warning off has been called.");
			SendGeneralAlarm(EErrorCode.OutputFIFOOverflow, EAlarmChange.Clear);
		}

		protected virtual void FifoLimitError(object sender, EventArgs e)
		{
			Logger.Warn("FIFO limit error has been called.");
			SendGeneralAlarm(EErrorCode.OutputFIFOMaxCountReached, EAlarmChange.Set);
		}

		protected virtual void FifoLimitErrorOff(object sender, EventArgs e)
		{
			Logger.Warn("FIFO limit error off has been called.");
			SendGeneralAlarm(EErrorCode.OutputFIFOMaxCountReached, EAlarmChange.Clear);
		}
		/// <summary>
		/// The alarm value comes from the application-wide SendSystemAlarm call. Setting its
		/// OutputAddress to the PLANT key routes it to this block's plant node.
		/// </summary>
		private void SendGeneralAlarm(NorsaVex.CMM.Values.EErrorCode errorCode, NorsaVex.CMM.Values.EAlarmChange errorChange)
		{
			KMeasurementValue overflowValue = CmmApplication.Instance.SendSystemAlarm(errorCode, errorChange, this.ID, null); 
			// set this value exclusively for THIS OutputBlock
			overflowValue.OutputAddress = PLANT_NODE_KEY;
			
			//DON'T WRITE THIS ERROR USING THE FILTER FIFO!!!!!! -> would lead to endless recursion
			// ->> use putvalue unchecked in order to avoid filtering
			FIFO.PutValueUnchecked(overflowValue);
		}
		#endregion

		public virtual bool IsConsumeFifoAllowed()
		{
			return true;
		}

		#region OutputThread
		/// <summary>
		/// The first pass runs without waiting. After that, each wake-up handles everything
		/// currently queued. Because the event auto-resets, a Set that arrives while a pass is
		/// running stays pending, so the next WaitOne returns at once and values that came in
		/// mid-pass are not left waiting.
		/// </summary>
		private void ExecuteMethod()
		{
		
			while(this.Active)
			{
			
				if(IsConsumeFifoAllowed())
				{
					KMeasurementValue[] values = FIFO.PeekValues();
					if ((values != null) && (values.Length > 0))
					{
						bool[] removeFromFIFO = OutputData(values);
						// If the flag array is null or has the wrong length, nothing is removed
						// and all values are peeked again on the next wake-up. Example: with three
						// values and flags {true,false,true}, values 0 and 2 are removed and value
						// 1 stays for a retry.
						if ((removeFromFIFO != null) && (removeFromFIFO.Length == values.Length))
						{
							ArrayList removeElements = new ArrayList();
							for (int i=0; i<removeFromFIFO.Length; i++)
							{
								if (removeFromFIFO[i])
								{
									removeElements.Add(values[i]);
								}
							}
							FIFO.RemoveElements(removeElements);
						}
						else
						{
							Logger.Error("Failed to output data. Invalid array of return values.");
						}
					}
				}

				if(Active) //nur wenn noch aktiv, prüfen, sonst endlosmal die funktion beenden weil schon deactived
				{
					ExecuteSignal.WaitOne();
				}
			}
		}

		/// <summary>
		/// The default acknowledges every value, so the whole batch is removed. ExecuteMethod only
		/// calls this with a non-empty array.
		/// </summary>
		protected virtual bool[] OutputData(KMeasurementValue[] measValues)
		{
			return CreateBoolArray(measValues.Length, true);
		}

		/// <summary>
		/// Returns null for zero or negative lengths, which ExecuteMethod treats as an invalid
		/// result.
		/// </summary>
		protected bool[] CreateBoolArray(int len, bool initvalue)
		{
			if (len <= 0)
			{
				return null;
			}
			bool[] arr = new bool[len];
			for (int i=0; i<len; i++)
			{
				arr[i] = initvalue;
			}
			return arr;
		}

		protected void SetBoolArrayToState(bool[] arr, bool state)
		{
			if (arr == null || arr.Length == 0)
			{
				return;
			}
			for (int i=0; i<arr.Length; i++)
			{
				arr[i] = state;
			}
		}
		#endregion

		#region Output Timer
		private void ExecuteTimerElapsed(object sender, ElapsedEventArgs e)
		{
			// Stopping the timer while the tick is handled keeps ticks from overlapping. It is
			// re-armed only while the block is active, so after Deactivate it stays stopped.
			ExecuteTimer.Stop();
			try
			{
				ExecuteSignal.Set();
			}
			catch (Exception ex)
			{
				Logger.Fatal("OutputThreadTimerElapsed error", ex);
			}
			
			if (Active)
			{
				ExecuteTimer.Start();
			}
		}
		#endregion

		#region Events
		public event EventHandler InvalidVersion;
		protected virtual void OnInvalidVersion(EventArgs e)
		{
			if (InvalidVersion != null)
			{
				InvalidVersion(this, e);
			}
		}
		#endregion

		#region CmmBaseBlock Overwrites
		/// <summary>
		/// KBaseOutputBlock<br></br>
		/// Prepares the output timer, signal and FIFO.
		/// </summary>
		/// <param name="owner">Logger.</param>
		/// <returns>Returns true if in success, false otherwise.</returns>
		public override bool Configure(ILoggable owner)
		{
			if (!base.Configure(owner))
			{
				return false;
			}
			// Raises any interval below 1000 to 1000.
			if (this.TriggerTimerInterval < 1000)
			{
				this.TriggerTimerInterval = 1000;
			}
				
			// generate output timer and signal
			ExecuteTimer = new System.Timers.Timer((double)OutputThreadSleepInterval);
			// Ticks every OutputThreadSleepInterval (100 ms), not every TriggerTimerInterval.
			ExecuteTimer.Elapsed += new ElapsedEventHandler(ExecuteTimerElapsed);

			// Starts unsignalled, so the thread blocks in WaitOne until the FIFO or the timer sets
			// it.
			ExecuteSignal = new AutoResetEvent(false);

			FIFO.Configure(this);
			FIFO.NewMeasurementValue += new EventHandler(FIFO_NewMeasurementValue);
			FIFO.LimitWarning += new FIFOOverflowEventHandler(FifoLimitWarning);
			FIFO.LimitWarningOff += new EventHandler(FifoLimitWarningOff);
			FIFO.LimitError += new EventHandler(FifoLimitError);
			FIFO.LimitErrorOff += new EventHandler(FifoLimitErrorOff);
			
            Configured = true;
            return Configured;
		}

		/// <summary>
		/// KBaseOutputBlock<br></br>
		/// Start all activities.
		/// </summary>
		public override bool Activate(KTimestamp activateTime)
		{
			if(!base.Activate(activateTime))
			{
				return false;
			}
			
			Logger.Debug("Activate() has been called.");

			// Clears a Set left over from a previous Deactivate or from FIFO events raised before
			// activation.
			ExecuteSignal.Reset();
			ExecuteThread = new Thread(new ThreadStart(ExecuteMethod));
			ExecuteThread.Name = "OutExecThr";
			ExecuteThread.Start();

			ExecuteTimer.Start();
			
			Logger.Debug("OutputThread successfully started.");
			return true;
		}

		/// <summary>
		/// KBaseOutputBlock<br></br>
		/// Stops all activities.
		/// </summary>
		public override void Deactivate(KTimestamp deactivateTime)
		{
			// Read before base.Deactivate clears Active, because the shutdown steps below apply
			// only if the thread and timer were started.
			bool wasActive = Active;
			base.Deactivate(deactivateTime);

			if (wasActive)
			{
				ExecuteTimer.Stop();
				// Wakes the thread out of WaitOne so it sees Active is false and leaves its loop.
				// If it has not ended within 1500 ms, it is aborted.
				ExecuteSignal.Set();
				if (!ExecuteThread.Join(1500))
				{
					ExecuteThread.Abort();
				}
				ExecuteThread = null;
			}
		}
		#endregion

		#region XmlIgnore Variables
		[XmlIgnore]
		override public string LoggerPrefix { get { return "xOB"; } }

		[XmlIgnore]
		override public int LoggerIndex { get { return ID; } }
		#endregion
	}
}
