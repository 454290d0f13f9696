using System;
using System.Collections;
using NorsaVex.Compass.WebServiceDef.LogViewService;

namespace NorsaVex.Compass.DataModel
{
    // ***********************************************************
    /// <summary>
    /// Holds a number of alarms.
    /// </summary>
    public class AlarmCollection : IEnumerable, IModel
    {
        /// <summary>
        /// Starts before the first alarm; each Current creates a new Alarm wrapper for the item.
        /// </summary>
        private class Enumerator : IEnumerator
        {
            private AlarmCollection collection;
            private int position = -1;

            internal Enumerator(AlarmCollection collection)
            {
                this.collection = collection;
            }

            public bool MoveNext()
            {
                position += 1;
                // Reads the list length on every step, so a list replaced by SetList during
                // enumeration changes where the loop stops.
                return position < collection.ListLength;
            }

            public void Reset()
            {
                position = -1;
            }

            public object Current
            {
                get { return collection.GetAlarm(position); }
            }
        }

        private AlarmItem[] alarmList;
        private int totalAlarmCount;
        private bool serverError;
        private bool isLoaded;

        /// <summary>
        /// Raised when the list of alarms has been set.
        /// </summary>
        public event EventHandler Changed;

        public void Notify()
        {
            if (Changed != null)
            {
                Changed(this, new EventArgs());
            }
        }

        // ---------------------------------------------------------------
        //  IEnumerable members
        // ---------------------------------------------------------------
        /// <summary>
        /// Return a new instance of IEnumerator,
        /// to iterate over the collection of alarms.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return new Enumerator(this);
        }

        /// <summary>
        /// Gets the Total number of alarms
        /// </summary>
        public int TotalNoOfAlarms
        {
            get { return totalAlarmCount; }
        }

        /// <summary>
        /// Gets the number of items in the collection.
        /// Usually the same as TotalNoOfAlarms unless a maximum number of alarms was specified
        /// to the service agent which limits this number.
        /// </summary>
        public int Count
        {
            get { return ListLength; }
        }

        /// <summary>
        /// Indicates whether the data collector could connect to the server at all
        /// </summary>
        public bool ServerError
        {
            get { return serverError; }
        }

        /// <summary>
        /// Indicates whether the data has ever been loaded from the server
        /// </summary>
        public bool IsLoaded
        {
            get { return isLoaded; }
        }

        /// <summary>
        /// The total can be larger than the list when the server was limited to a maximum number of
        /// alarms.
        /// </summary>
        internal void SetTotalAlarmCount(int count)
        {
            totalAlarmCount = count;
        }

        internal Alarm GetAlarm(int position)
        {
            // Out-of-range positions throw InvalidOperationException, not
            // IndexOutOfRangeException.
            if ((position < 0) || (position >= alarmList.Length))
                throw new InvalidOperationException("Alarm index out of bounds");
            else
                return new Alarm(GetServerItem(position));
        }

        internal int ListLength
        {
            get
            {
                // A list never set, or set to null, counts as empty.
                if (alarmList != null)
                    return alarmList.Length;
                else
                    return 0;
            }
        }

        internal AlarmItem GetServerItem(int position)
        {
            return alarmList[position];
        }

        /// <summary>
        /// Marks the collection as loaded even after a server error, then raises Changed.
        /// </summary>
        internal void SetList(AlarmItem[] list, bool serverError)
        {
            this.serverError = serverError;
            isLoaded = true;
            alarmList = list;

            Notify();
        }
    }
}
