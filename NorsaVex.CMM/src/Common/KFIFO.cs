using System;
using NorsaVex.CMM.Values;
using System.Xml.Serialization;

namespace NorsaVex.CMM.Common
{
    /// <summary>
    /// Implements the FIFO buffers the measurement values to be processed and reported. The FIFO is the contact 
    /// of the Data Collector to all other QACM components (Analysis and Reporters).
    /// </summary>
    /// <remarks>
    /// The number of values stored in the FIFO is limited by the MeasConfigurationParameters::fifoMaxCount
    /// property that is read from the configuration file (KConfiguration). The MaxCount property is initialized 
    /// by the Collector when it calls the Configure method.
    /// <para>
    /// The FIFO has several asynchronous events, that do not block the Collector thread. If the events are
    /// handled by a synchronous method, the FIFO buffering of values is held back too.
    /// </para>     
    /// </remarks>
    /// <seealso cref="NorsaVex.CMM.Collector.KCollector"/>
    /// <seealso cref="NorsaVex.CMM.Common.KConfiguration"/>
    public class KFIFO : ILoggable
    {
        /// <summary>
        /// Holds values between PutValue and GetValue; its bound comes from MaxCount, not from the
        /// queue itself.
        /// </summary>
        private readonly CommonQueue<KMeasurementValue> Buffer;

        /// <summary>
        /// Edge flags so the MaxCountReached and Off events fire once per crossing, not on every
        /// put.
        /// </summary>
        private bool IsMaxCountReached = false;
        private bool AlarmFillLevelReached = false;

        /// <summary>
        /// Initializes a new instance FIFO.
        /// </summary>
        public KFIFO()
        {
            // Values specified by Configure()
            MaxCount = 0;

            // With both limits zero, PutValue rejects every value until Configure is preceded by
            // setting them.
            AlarmFillLevel = 0.0f;

            // Create the queue.
            Buffer = new CommonQueue<KMeasurementValue>();
        }

        /// <summary>
        /// Gets the number of KMeasurementValue entries in the FIFO.
        /// </summary>
        public int Count
        {
            get
            {
                return Buffer.Count;
            }
        }

        /// <summary>
        /// Gets or sets the fill level of the FIFO that initializes a warning in the log file.
        /// </summary>
        public float AlarmFillLevel { get; set; }

        /// <summary>
        /// Gets or sets the maximum number of entries in the FIFO. Any attempt to enqueue an entry that exceedes thie number 
        /// is ignored and causes an error to be writte in the log file.
        /// </summary>
        public int MaxCount { get; set; }

        /// <summary>
        /// Dequeues a KMeasurementValue from the FIFO. If the FIFO is empty, nulll is returned.
        /// </summary>        
        /// <returns>The next KMeasurementValue, or null if the FIFO is empty.</returns>
        public KMeasurementValue GetValue()
        {
            try
            {
                // Checked first so an empty queue returns null without relying on Dequeue
                // behaviour.
                if (Buffer.Count > 0)
                {
                    KMeasurementValue measVal = Buffer.Dequeue();
                    if (measVal != null)
                    {
                        Logger.DebugFormat("GetValue(): {0} ({1} left)", measVal.DumpString(), Buffer.Count);
                    }
                    return measVal;
                }
            }
            catch (Exception exception)
            {
                Logger.Error("Error in FIFO::GetValue", exception);
            }
            return null;
        }

        /// <summary>
        /// Enqueues a new KMeasurementValue in the FIFO. If a null parameter is passed, nothing is enqueued. 
        /// If the count is already at MaxCount, the new KMeasurementValue is not enqueued.
        /// </summary>
        public void PutValue(KMeasurementValue measVal)
        {
            if (measVal == null) return;

            // Runs before the max check, so the fill-level warning is evaluated even for values
            // that are then dropped.
            CheckOverflow();   // Check whether FIFO is above the alarm level

            // At or above MaxCount the value is discarded; only the log entry and event report it.
            if (CheckMaxCountReached()) return;

            try
            {
                Buffer.Enqueue(measVal);
                Logger.DebugFormat("PutValue(): {0} (now {1})", measVal.DumpString(), Buffer.Count);
                // Fired only after a successful enqueue; handlers run on thread-pool threads and
                // may see a later count.
                OnNewMeasurementValue();    // Fire event
            }
            catch (Exception exception)
            {
                Logger.Error("Error in FIFO::PutValue", exception);
            }
        }

        private void CheckOverflow()
        {
            // Threshold in entries, rounded; e.g. AlarmFillLevel 0.8 and MaxCount 500 give 400.
            // With MaxCount zero the threshold is zero and the alarm is always on.
            int warnCount = Convert.ToInt32(AlarmFillLevel * MaxCount);
            // Count is taken before the new value is added, so the alarm trips one put after the
            // threshold is reached.
            if (Count >= warnCount)
            {
                if (!AlarmFillLevelReached)
                {
                    Logger.WarnFormat("Alarm Fill Level has been reached.", Count);
                    OnOverflow(Count);
                }
                AlarmFillLevelReached = true;
            }
            else
            {
                if (AlarmFillLevelReached)
                {
                    OnOverflowOff();
                }
                AlarmFillLevelReached = false;
            }
        }

        private bool CheckMaxCountReached()
        {
            // Once at 1000 or more entries, a warning is logged each time the count is an exact
            // multiple of 1000, independent of MaxCount.
            if (Count >= 1000)
            {
                int val = Count % 1000;
                if (val == 0)
                {
                    Logger.WarnFormat("FIFO Count={0}, MaxCount={1}", Count, MaxCount);
                }
            }

            // Count before enqueue, so the queue never holds more than MaxCount entries.
            if (Count >= MaxCount)
            {
                if (!IsMaxCountReached)
                {
                    Logger.ErrorFormat("MaxCount of FIFO has been reached; Count={0}, MaxCount={1}", Count, MaxCount);
                    OnMaxCountReached();
                }
                IsMaxCountReached = true;
                return true;
            }
            else
            {
                if (IsMaxCountReached)
                {
                    OnMaxCountReachedOff();
                }
                IsMaxCountReached = false;
                return false;
            }
        }

        public event FIFOOverflowEventHandler Overflow;
        private void OnOverflow(int count)
        {
            if (Overflow != null)
            {
                // BeginInvoke works only on a single-target delegate, so each subscriber is
                // invoked separately.
                foreach (FIFOOverflowEventHandler handler in Overflow.GetInvocationList())
                {
                    handler.BeginInvoke(this, count, new AsyncCallback(Overflow_Done), handler);
                }
            }
        }
        private void Overflow_Done(IAsyncResult ar)
        {
            if (Overflow != null)
            {
                // EndInvoke rethrows any exception from the handler on the callback thread; it is
                // not caught here.
                ((FIFOOverflowEventHandler)ar.AsyncState).EndInvoke(ar);
            }
        }

        public event EventHandler OverflowOff;
        private void OnOverflowOff()
        {
            if (OverflowOff != null)
            {
                foreach (EventHandler handler in OverflowOff.GetInvocationList())
                {
                    handler.BeginInvoke(this, EventArgs.Empty, new AsyncCallback(OverflowOff_Done), handler);
                }
            }
        }
        private void OverflowOff_Done(IAsyncResult ar)
        {
            if (OverflowOff != null)
            {
                ((EventHandler)ar.AsyncState).EndInvoke(ar);
            }
        }

        public event EventHandler NewMeasurementValue;
        private void OnNewMeasurementValue()
        {
            if (NewMeasurementValue != null)
            {
                foreach (EventHandler handler in NewMeasurementValue.GetInvocationList())
                {
                    handler.BeginInvoke(this, EventArgs.Empty, new AsyncCallback(NewMeasurementValue_Done), handler);
                }
            }
        }
        private void NewMeasurementValue_Done(IAsyncResult ar)
        {
            if (NewMeasurementValue != null)
            {
                ((EventHandler)ar.AsyncState).EndInvoke(ar);
            }
        }

        public event EventHandler MaxCountReached;
        private void OnMaxCountReached()
        {
            if (MaxCountReached != null)
            {
                foreach (EventHandler handler in MaxCountReached.GetInvocationList())
                {
                    handler.BeginInvoke(this, EventArgs.Empty, new AsyncCallback(MaxCountReached_Done), handler);
                }
            }
        }
        private void MaxCountReached_Done(IAsyncResult ar)
        {
            if (MaxCountReached != null)
            {
                ((EventHandler)ar.AsyncState).EndInvoke(ar);
            }
        }

        public event EventHandler MaxCountReachedOff;
        private void OnMaxCountReachedOff()
        {
            if (MaxCountReachedOff != null)
            {
                foreach (EventHandler handler in MaxCountReachedOff.GetInvocationList())
                {
                    handler.BeginInvoke(this, EventArgs.Empty, new AsyncCallback(MaxCountReachedOff_Done), handler);
                }
            }
        }
        private void MaxCountReachedOff_Done(IAsyncResult ar)
        {
            if (MaxCountReachedOff != null)
            {
                ((EventHandler)ar.AsyncState).EndInvoke(ar);
            }
        }

        /// <summary>
        /// Call after MaxCount and AlarmFillLevel are set; returns false if either limit is not
        /// positive, but the logger is switched anyway.
        /// </summary>
        public bool Configure(ILoggable owner)
        {
            Owner = owner;
            // Owner must be set first, since the logger's prefix is built from the owner's block
            // key.
            Logger = KLogger.GetLogger(this);
            return MaxCount > 0 && AlarmFillLevel > 0.0f;
        }

        private KLogger _Logger = KLogger.DefaultLogger;
        [XmlIgnore()]
        public KLogger Logger
        {
            get { return _Logger; }
            // A null logger is replaced by the default so logging calls never need a null check.
            private set { _Logger = value ?? KLogger.DefaultLogger; }
        }

        [XmlIgnore()]
        public ILoggable Owner { get; private set; }

        #region ILoggable Members

        [XmlIgnore()]
        public virtual string LoggerPrefix => "FIFO";

        [XmlIgnore()]
        public virtual int LoggerIndex => -1;

        #endregion ILoggable Members
    }
}
