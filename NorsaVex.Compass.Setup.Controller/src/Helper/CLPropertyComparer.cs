using System;
using System.Collections;
using System.ComponentModel;

namespace NorsaVex.Compass.Setup.Controller.Helper
{
	/// <summary>
	/// This class allows sorting to be done by given column.
	/// </summary>
	[Serializable]
	public class CLPropertyComparer : IComparer
	{
		private PropertyDescriptor _property;
		private ListSortDirection _direction;

		/// <summary>
		/// Creates a new instance of CLPropertyComparer.
		/// </summary>
		/// <param name="property">Property to compare on.</param>
		/// <param name="direction">Direction of sort.</param>
		public CLPropertyComparer(PropertyDescriptor property, ListSortDirection direction)
		{
			if (property == null)
			{
				throw new ArgumentNullException("property");
			}

			_property = property;
			_direction = direction;
		}

		/// <summary>
		/// Property to compare on.
		/// </summary>
		public PropertyDescriptor Property
		{
			get
			{
				return _property;
			}
		}

		/// <summary>
		/// Direction of sort.
		/// </summary>
		public ListSortDirection Direction
		{
			get
			{
				return _direction;
			}
		}

		/// <summary>
		/// Implements the IComparer.Compare method.
		/// </summary>
		/// <param name="x">Object to compare.</param>
		/// <param name="y">Object to compare.</param>
		/// <returns>Result of comparison.</returns>
		public int Compare(object x, object y)
		{
			int retVal = 0;
			object val1 = _property.GetValue (x);
			object val2 = _property.GetValue (y);

			// Only val1 is checked for IComparable. A null val2 is passed to CompareTo, and val2
			// of another type may make CompareTo throw.
			if (val1 is IComparable)
			{
				retVal = ((IComparable)val1).CompareTo (val2);
			}
			else if (val1 != null  &&  val2 == null)
			{
				retVal = 1;
			}
			else if (val1 == null  &&  val2 != null)
			{
				retVal = -1;
			}
			else if (val1 == null  &&  val2 == null)
			{
				retVal = 0;
			}
			else if (val1.Equals (val2))
			{
				retVal = 0;
			}
			else
			{
				retVal = val1.ToString ().CompareTo(val2.ToString ());
			}

			// Descending simply negates the result, so ties stay 0, and a stable sort keeps equal
			// items in their original order in both directions.
			if (_direction == ListSortDirection.Descending)
			{
				return -retVal;
			}
			else
			{
				return retVal;
			}
		}
	}
}
