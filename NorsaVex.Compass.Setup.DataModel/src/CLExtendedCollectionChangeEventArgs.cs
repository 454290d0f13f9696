/*
 * Holds the details of a collection change: the action, the parent that owns the collection, the
 * affected element and, if given, its position.
 */
using System;

namespace NorsaVex.Compass.Setup.DataModel
{
	/// <summary>
	/// Summary description for CLExtendedCollectionChangeEventArgs.
	/// </summary>
	public class CLExtendedCollectionChangeEventArgs
	{
		private ECollectionChangeAction		_Action;
		private object		_Parent;
		private object		_Element;
		/// <summary>
		/// Stays -1 when the three-argument constructor is used, which marks that no position was
		/// given.
		/// </summary>
		private int _Index = -1;

		public 
			CLExtendedCollectionChangeEventArgs(ECollectionChangeAction action, object parent, object element)
		{
			_Parent = parent;
			_Action = action;
			_Element = element;
		}

		public 
			CLExtendedCollectionChangeEventArgs(ECollectionChangeAction action, object parent, object element, int index)
		{
			_Action = action;
			_Parent = parent;
			_Element = element;
			_Index = index;
		}

		public ECollectionChangeAction Action { get { return _Action; } }
		public object Parent { get { return _Parent; } }
		public object Element { get { return _Element; } }
		public int Index{ get { return _Index; } }
	}
}
