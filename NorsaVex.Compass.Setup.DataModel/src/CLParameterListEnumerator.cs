/*
 * Walks a CLParameterList in Sorted order over the same cached ArrayList the list holds; an empty
 * list yields nothing because Sorted is null.
 */
using System;
using System.Collections;

namespace NorsaVex.Compass.Setup.DataModel
{
	public class CLParameterListEnumerator : IEnumerator
	{
		protected ArrayList _Sorted;
		protected int _Index = -1;

		#region Lifecycle

		private CLParameterListEnumerator() { }

		public CLParameterListEnumerator(CLParameterList list)
		{
			_Sorted = null;

			if (list != null)
			{
				_Sorted = list.Sorted;
			}
		}

		#endregion

		#region Methods

		public bool MoveNext()
		{
			if (_Sorted == null)
			{
				return (false);
			}

			_Index++;

			if (_Index >= _Sorted.Count)
			{
				return (false);
			}

			return (true);
		}

		public void Reset()
		{
			_Index = -1;
		}

		#endregion Methods

		#region Properties

		public object Current
		{
			get
			{
				// Reading past the end, or from an empty list, throws InvalidOperationException.
				if ((_Sorted == null) || (_Index >= _Sorted.Count))
				{
					throw new InvalidOperationException();
				}

				return (_Sorted[_Index]);
			}
		}

		#endregion
	}
}
