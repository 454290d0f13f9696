/*
 * Ordered list of parameter lines for one report element, enumerable for binding. Its indexer
 * returns an empty line when out of range, and HashValue combines the line hashes.
 */
using System.Collections.Generic;
using System.Collections;

namespace NorsaVex.Compass.Setup.C6k_SetupReport
{
    public class RptParameterList : IEnumerable
    {
        private List<RptParameterLine> lines = new List<RptParameterLine>();

        public IEnumerator GetEnumerator()
        {
            return lines.GetEnumerator();
        }

        public void Add(RptParameterLine elem)
        {
            lines.Add(elem);
        }

        public void AddRange(List<RptParameterLine> list)
        {
            lines.AddRange(list);
        }

        /// <summary>
        /// Exposes the underlying list itself, so additions through it take effect just like Add.
        /// </summary>
        public List<RptParameterLine> Lines
        {
            get { return lines; }
        }

        public int Count
        {
            get { return lines.Count; }
        }

        public RptParameterLine this[int index]
        {
            get
            {
                // For example, index 0 on an empty list returns a new RptParameterLine.Empty,
                // which has no values.
                if (index < 0 || index >= Count)
                {
                    return RptParameterLine.Empty;
                }

                return lines[index];
            }
        }

        #region For clone

        internal virtual int HashValue
        {
            get
            {
                int hashValue = 0;
                foreach (RptParameterLine elem in lines)
                {
                    // Line order doesn't change the XOR, and an empty list yields 0.
                    hashValue ^= elem.HashValue;
                }
                return hashValue;
            }
        }

        #endregion
    }
}
