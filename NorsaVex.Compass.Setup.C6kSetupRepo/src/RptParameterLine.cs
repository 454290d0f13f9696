/*
 * One report row of parameters, read by fixed positions Value1 to Value9, with its own color and
 * format. The indexer never throws on a bad index; it returns a placeholder instead, so a layout
 * can bind all nine columns even when the row is shorter. HashValue reflects only the text of the
 * values.
 */
using System.Collections.Generic;
using System.Collections;
using System.Drawing;

namespace NorsaVex.Compass.Setup.C6k_SetupReport
{
    public class RptParameterLine : IEnumerable
    {
        private RptValueList values = new RptValueList();

        public IEnumerator GetEnumerator()
        {
            return values.GetEnumerator();
        }

        public void Add(RptParameter value)
        {
            values.Add(value);
        }

        /// <summary>
        /// Returns a fresh empty line on each call, so nothing added to it reaches any list.
        /// </summary>
        public static RptParameterLine Empty
        {
            get
            {
                return new RptParameterLine();
            }
        }

        public RptParameterColor Color { get; set; }

        public RptParameterFormat Format { get; set; }

        public RptValueList Values
        {
            get { return values; }
        }

        public int Count
        {
            get { return values.Count; }
        }

        public RptParameter this[int index]
        {
            get
            {
                // For a line of three values, index 5 (Value6) falls here and gives a placeholder
                // at Location (-1, 0). An entry that is itself null is returned as is.
                if (index < 0 || index >= Count)
                {
                    return RptParameter.Empty;
                }

                return values[index];
            }
        }

        public RptParameter Value1
        {
            get { return this[0]; }
        }

        public RptParameter Value2
        {
            get { return this[1]; }
        }

        public RptParameter Value3
        {
            get { return this[2]; }
        }

        public RptParameter Value4
        {
            get { return this[3]; }
        }

        public RptParameter Value5
        {
            get { return this[4]; }
        }

        public RptParameter Value6
        {
            get { return this[5]; }
        }

        public RptParameter Value7
        {
            get { return this[6]; }
        }

        public RptParameter Value8
        {
            get { return this[7]; }
        }

        public RptParameter Value9
        {
            get { return this[8]; }
        }


        #region For clone

        internal virtual int HashValue
        {
            get
            {
                int hashValue = 0;
                foreach (RptParameter value in Values)
                {
                    // Null entries and empty value texts are skipped. Captions, locations and
                    // formats don't count, and equal texts cancel each other out under XOR.
                    if (value != null && !string.IsNullOrEmpty(value.Value))
                    {
                        hashValue ^= value.Value.GetHashCode();
                    }
                }
                return hashValue;
            }
        }

        #endregion
    }
}
