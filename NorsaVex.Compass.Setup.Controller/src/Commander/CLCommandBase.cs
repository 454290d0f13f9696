/*
 * Shared base for commands run through CLCommander. The constructor binds each command to the
 * CLController singleton and sets its flag to None. The virtual defaults describe a command that
 * can be undone and redone and leaves earlier undos in place.
 */
using System;

namespace NorsaVex.Compass.Setup.Controller.Commander
{
	public abstract class CLCommandBase:ICommand
	{
		#region Fields

		protected static readonly log4net.ILog log = log4net.LogManager.GetLogger("Commands");

		protected CLController Ctrl;

		/// <summary>
		/// CLCommander's Undo and Redo treat the commands between an End and a Begin flag as one
		/// block; most commands keep None.
		/// </summary>
		private ECommandFlag _flag;

		protected CLTextRepository Rep = CLTextRepository.Instance;

		#endregion Fields

		#region Constructors

		public CLCommandBase()
		{
			Ctrl = CLController.Instance;
			_flag = ECommandFlag.None;
		}

		#endregion Constructors

		#region Properties

		/// <summary>
		/// Returning true makes CLCommander clear its whole undo list before pushing this command.
		/// </summary>
		public virtual bool InvalidateUndos
		{
			get
			{
				return false;
			}
		}

		public virtual bool CanUndo
		{
			get
			{
				return true;
			}
		}

		public virtual bool CanRedo
		{
			get
			{
				return true;
			}
		}

		public ECommandFlag Flag
		{
			get
			{
				return _flag;
			}
			set
			{
				_flag=value;
			}
		}

		#endregion Properties

		#region Methods

		public override string ToString()
		{
			return String.Format("Type:{0}", GetType());
		}

		// execute
		public abstract int Execute();

		// undo
		public virtual int Undo()
		{
			return 0;
		}

		// redo
		public virtual int Redo()
		{
			return 0;
		}

		#endregion Methods
	}
}
