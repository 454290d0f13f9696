/*
 * Serializable base for scalar data collections that supplies a Changed event, raised by Notify,
 * and an index-based enumerator over any IScalarData. The event lives in a non-serialized struct
 * field, so subscribers are not written out with the data, and a deserialized instance starts with
 * none.
 */
using NorsaVex.Compass.CommonDataModel;

using System;
using System.Collections;
using System.Collections.Generic;
using NorsaVex.Compass.WebServiceDef.PlotServer;
using NorsaVex.Compass.ServerCommunication;
using NorsaVex.Compass.PlotInternals;

namespace NorsaVex.Compass.DataModel
{
    [Serializable]
    public class ScalarDataBaseclass
    {

        /// <summary>
        /// Being a struct, the wrapper is altered in place through the field. Handlers receive a
        /// boxed copy of this wrapper as sender, not the collection.
        /// </summary>
        private struct eventWrapper
        {
            public void Notify()
            {
                if (actualEvent != null)
                {
                    actualEvent(this, new EventArgs());
                }
            }
            public event EventHandler actualEvent;
        }

        [NonSerialized]
        private eventWrapper wrappedEvent;

        #region Events
        public event EventHandler Changed
        {
            add
            {
                wrappedEvent.actualEvent += value;
            }
            remove
            {
                wrappedEvent.actualEvent -= value;
            }
        }
        #endregion

        public void Notify()
        {
            wrappedEvent.Notify();
        }

        /// <summary>
        /// Walks the collection by index from 0 to Count - 1 and rereads Count on every MoveNext;
        /// reading Current before the first MoveNext indexes -1.
        /// </summary>
        protected class Enumerator : IEnumerator
        {
            private IScalarData collection;
            private int position = -1;

            //This constructor can only be invoked from inside this assembly  
            internal Enumerator(IScalarData collection)
            {
                this.collection = collection;
            }

            #region IEnumerator Members

            public bool MoveNext()
            {
                position++;
                return (position < collection.Count);
            }

            public void Reset()
            {
                position = -1;
            }

            public object Current
            {
                get
                {
                    return (collection[position]);
                }
            }

            #endregion
        }
    }
}
