/*
 * Append-only list of report elements, enumerable for report binding, with an XOR-combined hash of
 * its members.
 */
using System.Collections.Generic;
using System.Collections;

namespace NorsaVex.Compass.Setup.C6k_SetupReport
{
    public class RptElementList : IEnumerable
    {
        private List<RptElement> elements = new List<RptElement>();
        public IEnumerator GetEnumerator()
        {
            return elements.GetEnumerator();
        }

        public void Add(RptElement elem)
        {
            elements.Add(elem);
        }

        public void AddRange(List<RptElement> list)
        {
            elements.AddRange(list);
        }

        public int Count
        {
            get { return elements.Count; }
        }

        internal virtual int HashValue
        {
            get
            {
                // XOR is order-independent, so reordering the elements leaves the value unchanged.
                // Two elements with the same hash cancel to zero, and an empty list gives 0.
                int hashValue = 0;
                foreach (RptElement elem in elements)
                {
                    hashValue ^= elem.HashValue;
                }
                return hashValue;
            }
        }
    }
}
