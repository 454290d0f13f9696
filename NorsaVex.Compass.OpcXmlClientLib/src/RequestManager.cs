/*
 * Schedules polling by update rate: each distinct UpdateRate gets one Request, which holds the
 * groups and a System.Timers.Timer set to that interval. Each tick queues StartRead on the thread
 * pool, and StartRead raises RequestCalled so the owner can poll all the groups at once.
 * AddRequest creates and starts a Request for a new rate. RemoveRequest drops the group and
 * discards the Request once it is empty, and by then its timer is already stopped.
 */
using System;
using System.Collections;
using System.Timers;
using System.Threading;

namespace NorsaVex.Compass.OpcXmlClientLib
{
    class RequestManager
    {
        /// <summary>
        /// Ticks skipped while a previous read is still running; m_InitCounter resets only in
        /// Start, so after ten skips later ticks queue reads anyway.
        /// </summary>
        internal const int InitCycle = 10;

        Hashtable m_RequestList = new Hashtable();
        public RequestManager()
        {
        }

        internal Request AddRequest(Subscribtion group, EventHandler handler)
        {
            // Keyed by the boxed update rate; Hashtable compares the keys by value, so groups with
            // equal rates share one Request.
            Request request = m_RequestList[group.UpdateRate] as Request;

            if (request == null)
            {
                request = new Request();
                request.UpdateRate = group.UpdateRate;
                // The handler is attached only when the Request is created; later callers join the
                // existing handler.
                request.RequestCalled += handler;

                m_RequestList[group.UpdateRate] = request;

                request.AddGroup(group);

                request.Start();
                
            }
            else
            {
                request.AddGroup(group);
            }

            return request;
        }

        internal void RemoveRequest(Subscribtion group)
        {
            if (m_RequestList.ContainsKey(group.UpdateRate))
            {
                Request request = m_RequestList[group.UpdateRate] as Request;
                request.RemoveGroup(group);
                if (request.IsEmpty)
                {
                    // The Request is discarded once it is empty, so a later group with this rate
                    // gets a new Request and timer.
                    m_RequestList.Remove(group.UpdateRate);
                }
            }
        }

        internal bool IsRequested(Subscribtion group)
        {
            return m_RequestList.ContainsKey(group.UpdateRate)
                && (m_RequestList[group.UpdateRate] as Request).ContainsGroup(group);
        }
    }

    internal class Request
    {
        internal int UpdateRate;
        ArrayList m_GroupList;
        System.Timers.Timer m_Timer;
        int m_InitCounter;
        int m_TimeShift;
        bool m_IsCalling;

        internal event EventHandler RequestCalled;

        internal Request()
        {
            m_GroupList = new ArrayList();
            m_Timer = new System.Timers.Timer();
            m_Timer.Elapsed += new System.Timers.ElapsedEventHandler(Timer_Elapsed);
        }

        internal void Start()
        {
            m_InitCounter = 0;
            m_Timer.Interval = UpdateRate;
            m_Timer.Start();
        }

        internal void AddGroup(Subscribtion group)
        {
            m_GroupList.Add(group);
        }

        internal void RemoveGroup(Subscribtion group)
        {
            if (m_GroupList.Contains(group))
            {
                m_GroupList.Remove(group);
            }

            if (IsEmpty)
            {
                m_Timer.Stop();
            }

        }

        internal bool IsEmpty { get { return m_GroupList.Count == 0;} }

        
        internal bool ContainsGroup(Subscribtion group)
        {
            return m_GroupList.Contains(group);
        }

        internal Subscribtion[] GetGroupList()
        {
            return (Subscribtion[])m_GroupList.ToArray(typeof(Subscribtion));
        }

        /// <summary>
        /// Delays the schedule once. With UpdateRate 1000 and Shift(300), the tick at 1000 ms
        /// re-arms for 300 ms without reading; at 1300 ms the interval is reset to 1000 and the
        /// read is queued.
        /// </summary>
        internal void Shift(int timeToShift)
        {
            m_TimeShift = timeToShift;
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (m_TimeShift > 0)
            {
                m_Timer.Stop();
                m_Timer.Interval = m_TimeShift;
                m_Timer.Start();
                m_TimeShift = 0;
                return;
            }

            if (m_Timer.Interval != UpdateRate)
            {
                m_Timer.Stop();
                m_Timer.Interval = UpdateRate;
                m_Timer.Start();

            }

            // Skips this tick if the previous read has not finished, until the InitCycle limit is
            // used up.
            if (m_IsCalling &&  m_InitCounter < RequestManager.InitCycle)
            {
                m_InitCounter++;
                return;
            }

            ThreadPool.QueueUserWorkItem(new WaitCallback(StartRead));
        }

        /// <summary>
        /// The flag marks a read in progress so that Timer_Elapsed can skip overlapping ticks.
        /// </summary>
        private void StartRead(object state)
        {
            m_IsCalling = true;
            if (RequestCalled != null)
            {
                RequestCalled(this, System.EventArgs.Empty);
            }
            m_IsCalling = false;
        }
    }
}
