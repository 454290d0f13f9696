/*
 * Holds serializable baseline curves kept in ascending ParameterValue order. Add scans linearly
 * and inserts before the first curve whose value is not smaller, so a new curve goes ahead of
 * curves with an equal value.
 */
using System;
using System.Collections;

namespace NorsaVex.Compass.DataModel
{
    [Serializable]
    public class BaselineDataList : IBaselineDataList
    {
        private ArrayList list;

        public BaselineDataList()
        {
            list = new ArrayList();
        }

        public void Add(IBaselineData curve)
        {
            int i = 0;

            while (i < list.Count && ((IBaselineData)list[i]).ParameterValue < curve.ParameterValue)
                ++i;

            list.Insert(i, curve);
        }

        #region IBaselineDataList Members

        public int Count
        {
            get { return list.Count; }
        }

        public IBaselineData this[int index]
        {
            get { return (IBaselineData) list[index]; }
        }

        public IEnumerator GetEnumerator()
        {
            return list.GetEnumerator();
        }

        #endregion
    }
}
