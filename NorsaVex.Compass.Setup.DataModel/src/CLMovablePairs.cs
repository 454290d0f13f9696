/*
 * Keeps a string-to-string map in which assigning a null or empty value deletes the key, so no
 * stored value is ever empty. Count is a cached table size, refreshed after each assignment and
 * reset by Clear.
 */
using System.Collections;


namespace NorsaVex.Compass.Setup.DataModel
{
	/// <summary>
	/// CLMovablePairs represents the string->string value.
	/// </summary>
	public class CLMovablePairs
	{
		private Hashtable _Pairs = null;
		private int _Count = 0;

		public CLMovablePairs()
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
			_Count = _Pairs.Count;
		}

		public void Clear() 
		{
			_Pairs.Clear();
			_Count = 0;
		}

		public ICollection Keys
		{
			get
			{
				return _Pairs.Keys;
			}
		}

		public string this [string target]
		{
			get
			{
				if (_Pairs.ContainsKey(target))
				{
					return (string)_Pairs[target];
				}
				else
				{
					// A missing key reads as an empty string, the same value that removes it.
					return string.Empty;
				}
			}
			set
			{
				_Pairs.Remove(target);
				if (!string.IsNullOrEmpty(value))
				{
					_Pairs[target] = value;
				}
				Recount();
			}
		}
	}
}
