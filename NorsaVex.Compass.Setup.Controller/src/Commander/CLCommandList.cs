/*
 * Stack of commands built on CollectionBase, with index 0 as the top. Push inserts at the front
 * and trims the oldest entries when a limit is set.
 */
using System;
using System.Collections;

namespace NorsaVex.Compass.Setup.Controller.Commander
{
	/// <summary>
	/// A ArrayList based stack.
	/// </summary>
	public class CLCommandList:CollectionBase
	{
		#region Fields

		/// <summary>
		/// -1 means no limit; with a limit of 2, pushing a third command removes the oldest one at
		/// the end.
		/// </summary>
		private int MaxCount=-1;

		#endregion Fields

		#region Constructors

		public CLCommandList():base()
		{
		}

		public CLCommandList(int maxCount):base()
		{
			this.MaxCount=maxCount;
		}

		#endregion Constructors

		#region Methods

		public void Push(ICommand cmd)
		{
			this.List.Insert(0, cmd);
			if (this.MaxCount>=0)
			{
				while (this.List.Count>this.MaxCount)
					this.List.RemoveAt(this.List.Count-1);
			}
		}

		public ICommand Pop()
		{
			// An empty stack yields null rather than throwing.
			if (this.Count<=0)
				return null;
			ICommand cmd = this[0];
			// Remove deletes the first match, which is index 0 here even if the same command
			// appears twice.
			this.List.Remove(cmd);
			return cmd;
		}

		#endregion Methods

		#region Indexers

		public ICommand this[int index]
		{
			get
			{
				return this.List[index] as ICommand;
			}
		}

		#endregion Indexers
	}
}
