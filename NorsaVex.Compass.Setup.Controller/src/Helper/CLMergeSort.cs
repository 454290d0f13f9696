/*
 * Sorts an IList in place with a top-down merge sort, recursing on halves and merging each pair
 * through a scratch array as long as the list.
 */
using System;
using System.Collections;

namespace NorsaVex.Compass.Setup.Controller.Helper
{
	public class CLMergeSort
	{
		private object[] _a;
		private IList _array;
		private IComparer _comparer;

		private CLMergeSort(IList items, IComparer comparer)
		{
			if(items == null)
			{
				throw new ArgumentNullException("items");
			}

			if(comparer == null)
			{
				throw new ArgumentNullException("comparer");
			}

			_array = items;
			_a = new object[items.Count];
			_comparer = comparer;
		}

		public static void Sort(IList items, IComparer comparer)
		{
			CLMergeSort sorter = new CLMergeSort(items, comparer);
			// An empty list gives Sort(0, -1), which returns at once.
			sorter.Sort(0, items.Count - 1);
		}

		private void Sort(int left, int right)
		{
			if(right > left)
			{
				int middle = (right + left) / 2;
				Sort(left, middle);
				Sort(middle + 1, right);
				Merge(left, middle + 1, right);
			}
		}

		private void Merge(int left, int mid, int right)
		{
			int i;
			int j = mid - 1;
			int outIdx = left;
			int saveRight = right;

			int numElements = right - left + 1;
			while((left <= j) && (mid <= right))
			{
				// Taking from the left run on ties (<= 0) keeps equal items in their original
				// order.
				if (_comparer.Compare(_array[left], _array[mid]) <= 0) 
				{
					_a[outIdx++] = _array[left++];
				}
				else 
				{
					_a[outIdx++] = _array[mid++];
				}
			}

			while (left <= j)
			{
				_a[outIdx++] = _array[left++];
			}

			while (mid <= right)
			{
				_a[outIdx++] = _array[mid++];
			}

			// Copies the merged range back from right to left; _a shares the list's indices, so
			// saveRight addresses both arrays.
			for (i=0; i < numElements; i++)
			{
				_array[saveRight] = _a[saveRight];
				saveRight--;
			}
		}
	}
}
