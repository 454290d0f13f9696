/*
 * Walks a CLListBase slot by slot from 0 to Count-1 through its indexer, so empty slots appear as
 * null items.
 */
namespace NorsaVex.Compass.Setup.DataModel
{
    using System;
    using System.Collections;
    using System.Linq;

    public class CLListBaseEnumerator : IEnumerator
    {
        protected CLListBase _List;
        protected int _Index = -1;

        private CLListBaseEnumerator() { }

        public CLListBaseEnumerator(CLListBase list)
        {
            _List = list;
        }

        public bool MoveNext()
        {
            if (_List == null)
                return false;

            _Index++;

            // Count is reread on every step, so a list that grows during enumeration is walked to
            // its new end.
            if (_Index >= _List.Count)
                return false;

            return true;
        }

        public void Reset()
        {
            _Index = -1;
        }

        public object Current
        {
            get
            {
                // Throws once the index is past the end, or when there is no list.
                if (_List == null || _Index >= _List.Count)
                    throw new InvalidOperationException();

                return _List[_Index];
            }
        }
    }
}
