/*
 * Holds the array of note records last passed in by the loader, together with a separate total
 * count, a server-error flag and a loaded flag. It exposes them as a non-generic enumerable of
 * Note wrappers. SetList replaces the array, marks the collection loaded and raises Changed
 * synchronously. The enumerator indexes the live array by position and builds a new Note each time
 * Current is read.
 */
using System;
using System.Collections.Generic;
using NorsaVex.Compass.DataCollector;
using NorsaVex.Compass.WebServiceDef.LogViewService;
using NorsaVex.Compass.UserPreference;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.TreeInternals;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

namespace NorsaVex.Compass.DataModel
{
    public class NoteCollection : System.Collections.IEnumerable, IModel
    {
        public NoteCollection()
        {
            
        }

        public event EventHandler Changed;

        public void Notify()
        {
            if (Changed != null)
            {
                Changed(this, new EventArgs());
            }
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return new Enumerator(this);
        }
        
        /// <summary>
        /// Set only through SetTotalNoteCount and independent of the array length, so it can differ
        /// from ListLength.
        /// </summary>
        public int TotalNoOfNotes
        {
            get { return totalNoteCount; }
        }

        public bool ServerError
        {
            get { return serverError; }
        }
        
        public bool IsLoaded
        {
            get { return isLoaded;  }
        }


        internal void SetTotalNoteCount(int count)
        {
            totalNoteCount = count;
        }
        
        /// <summary>
        /// Needs a list set by SetList first, because the bounds check reads noteList.Length; the
        /// position range is 0 to Length - 1.
        /// </summary>
        internal Note GetNote(int position)
        {
            if (position < 0 || position >= noteList.Length)
            {
                throw new InvalidOperationException("Note index out of bounds");
            }
            
            return new Note(GetServerItem(position));
        }

        /// <summary>
        /// Returns 0 before any list is set, so enumeration of an unloaded collection yields
        /// nothing.
        /// </summary>
        internal int ListLength
        {
            get
            {
                if (noteList != null)
                {
                    return noteList.Length;
                }
                return 0;
            }
        }

        internal NoteItem GetServerItem(int position)
        {
            return noteList[position];
        }

        /// <summary>
        /// Once called, isLoaded stays true even when serverError is true, and the array may be
        /// empty.
        /// </summary>
        internal void SetList(NoteItem[] list, bool serverError)
        {
            this.serverError = serverError;
 
            isLoaded = true;
            noteList = list;
            Notify();
        }



        private NoteItem[] noteList;

        private int totalNoteCount;
        private bool serverError;
        private bool isLoaded;

        class Enumerator : System.Collections.IEnumerator
        {
            private NoteCollection collection;
            /// <summary>
            /// Starts before the first element, so MoveNext must run before Current is read.
            /// </summary>
            private int position = -1;

            internal Enumerator(NoteCollection collection)
            {
                this.collection = collection;
            }

            /// <summary>
            /// With two notes, successive calls move to 0 and 1 and return true, then move to 2 and
            /// return false.
            /// </summary>
            public bool MoveNext()
            {
                position++;
                return (position < collection.ListLength);
            }

            public void Reset()
            {
                position = -1;
            }

            public object Current
            {
                get
                {
                    // Reading Current before MoveNext, or after it returns false, uses an
                    // out-of-range position and GetNote throws InvalidOperationException.
                    return collection.GetNote(position);
                }
            }
        }
    }   
}
