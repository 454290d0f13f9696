/*
 * Passes one command, what was done to it (execute, undo or redo) and the integer result of that
 * call to CommandExecuted handlers. All three values are fixed at construction.
 */
using System;

namespace NorsaVex.Compass.Setup.Controller.Commander
{
	public class CLCommandExecutedEventArgs:System.EventArgs
	{
		#region Fields

		private ICommand _Command;

		private ECommandAction _Action;

		private int _Result;

		#endregion Fields

		#region Constructors

		public CLCommandExecutedEventArgs(ICommand cmd, int result, ECommandAction action)
		{
			this._Command=cmd;
			this._Action=action;
			this._Result=result;
		}

		#endregion Constructors

		#region Properties

		public ICommand Command
		{
			get
			{
				return this._Command;
			}
		}

		public ECommandAction Action
		{
			get
			{
				return this._Action;
			}
		}

		/// <summary>
		/// For Execute this is always 0, because CLCommander raises the event after Execute only
		/// when the result is 0.
		/// </summary>
		public int Result
		{
			get
			{
				return this._Result;
			}
		}

		#endregion Properties
	}
}
