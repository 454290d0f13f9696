/*
 * Maps non-negative integer tab indexes to positive integers. Count is not the number of entries
 * but one past the highest stored index, recomputed after each change.
 */
using System.Collections;


namespace NorsaVex.Compass.Setup.DataModel
{
	/// <summary>
	/// CLNodeTabs.
	/// </summary>
	public class CLNodeTabs
	{
		private Hashtable _Pairs = null;
		private int _Count = 0;

		public CLNodeTabs()
		{
			_Pairs = new Hashtable();
		}

		public int Count
		{
			get
			{
				return this._Count;
			}
		}

		public override string ToString()
		{
			return string.Format("({0})", Count);
		}

		private void Recount()
		{
			_Count = 0;
			foreach (int ntp in _Pairs.Keys )
			{
			if (ntp >= _Count)
				{
				// With only keys 0 and 4 stored, Count becomes 5.
				_Count = ntp + 1;
				}
			}
		}

		public void Copy(CLNodeTabs source) 
		{
			_Pairs.Clear();
		    foreach (int key in source._Pairs.Keys )
			{
		  	  _Pairs[key] = source[key];
			}
			Recount();
		}

		public void Clear() 
		{
			_Pairs.Clear();
			_Count = 0;
		}

		public int this [int nodetab]
		{
			get
			{
				if (_Pairs.ContainsKey(nodetab))
				{
					return (int)_Pairs[nodetab];
				}
				else
				{
					return 0;
				}
			}
			set
			{
				if (nodetab < 0)
				{
					return;
				}
				// A zero or negative value deletes the entry, so reading it yields the default 0
				// again.
				if (value <= 0)
				{
					_Pairs.Remove(nodetab);
				}
				else
				{
					_Pairs[nodetab] = value;
				}
				Recount();
			}
		}
	}
}
