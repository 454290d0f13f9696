/*
 * List of parameters backing one RptParameterLine. Its indexer returns a placeholder rather than
 * throwing when the index is out of range, and Values exposes the inner list.
 */
using System.Collections.Generic;
using System.Collections;

namespace NorsaVex.Compass.Setup.C6k_SetupReport
{
    public class RptValueList : IEnumerable
    {
        private List<RptParameter> values = new List<RptParameter>();

        public IEnumerator GetEnumerator()
        {
            return values.GetEnumerator();
        }

        public void Add(RptParameter elem)
        {
            values.Add(elem);
        }

        public void AddRange(List<RptParameter> list)
        {
            values.AddRange(list);
        }

        public List<RptParameter> Values
        {
            get { return values; }
        }
        public int Count
        {
            get { return values.Count; }
        }

        /// <summary>
        /// An out-of-range index, including any index into an empty list, returns a fresh
        /// RptParameter.Empty.
        /// </summary>
        public RptParameter this[int index]
        {
            get
            {
                if (index < 0 || index >= Count)
                {
                    return RptParameter.Empty;
                }

                return values[index];
            }
        }


        #region For clone

        internal virtual int HashValue
        {
            get
            {
                // Always 0, so it never affects a combined hash. RptParameterLine computes its
                // hash from the value texts directly instead.
                return 0;
            }
        }

        #endregion
    }
}
