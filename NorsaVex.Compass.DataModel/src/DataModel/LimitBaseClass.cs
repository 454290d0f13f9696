/*
 * Base for limit collections: a Changed event raised by Notify, and an enumerator that walks any
 * ILimits by index from 0 to Count - 1.
 */
using System;
using System.Collections;

namespace NorsaVex.Compass.DataModel
{
    public class LimitBaseClass
    {
        #region Notification Logic
        public event EventHandler Changed;

        public void Notify()
        {
            // The event field is null when nobody has subscribed.
            if (Changed != null)
            {
                Changed(this, new EventArgs());
            }
        }

        #endregion

		internal class LimitEnumerator : IEnumerator
		{
			private ILimits collection;
			/// <summary>
			/// Starts before the first element so the first MoveNext moves to index 0; Count is
			/// read again on every MoveNext.
			/// </summary>
			private int position = -1;

			//This constructor can only be invoked from inside this assembly  
			internal LimitEnumerator(ILimits collection)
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
