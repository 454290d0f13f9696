using System;

namespace NorsaVex.Compass.Setup.Controller.Commander
{
	public class CLCommander
	{
		#region Fields

		private static readonly log4net.ILog log = log4net.LogManager.GetLogger("Commander");

        private delegate int ExecuteDelegate(ICommand cmd);

		private CLCommandList UndoCommands;

		private CLCommandList RedoCommands;

		#endregion Fields

		#region Constructors

		public CLCommander()
		{
			this.UndoCommands=new CLCommandList();
			this.RedoCommands=new CLCommandList();
		}

		#endregion Constructors

		#region Methods

		/// <summary>
		/// Only a result of zero counts as success; a thrown exception is logged and leaves result
		/// 0, so the command is still recorded as done.
		/// </summary>
		public int ExecuteCommand(ICommand cmd)
		{
			int result = 0;

			// 1. execute
			try
			{
				result=cmd.Execute();
			}
			catch (Exception ex)
			{
				ErrorHandler.GetInstance().Debug(String.Format("Exception in Command.Execute. Command: {0}.", cmd), ex);
				log.Error(String.Format("Exception in Command.Execute. Command: {0}.", cmd), ex);
			}

			// 2. put into undo-list
			if (result==0)
			{
				// A command may clear the whole undo history before itself being pushed.
				if (cmd.InvalidateUndos)
				{
					log.Debug(String.Format("InvalidateUndos. Command: {0}.", cmd));
					this.UndoCommands.Clear();
				}
				if (cmd.CanUndo)
				{
					this.UndoCommands.Push(cmd);
				}

				// 3. clear redo
				this.RedoCommands.Clear();

				// 4. Event
				this.OnCommandExecuted(cmd, result, ECommandAction.Execute);
			}

			return result;
		}

        /// <summary>
		/// Thread controlled Execution of a Command.
		/// Used by DesignModule whenever the user wants to execute a Command.
		/// Other modules such as Controller.CLDatabase should call ExecuteCommand() directly.
		/// </summary>
		/// <param name="cmd"> Defines the Command that should be executed.</param>
		/// <returns>Result of ExecuteCommand.</returns>
        public int ExecuteCommandControled(ICommand cmd)
        {
            // Runs the command on the thread owning the transfer channel; a non-int return from
            // Invoke is reported as 0.
            if (GlobalSettings.ThreadTransferChannel.InvokeRequired)
            {
                object resultObj = GlobalSettings.ThreadTransferChannel.Invoke(new ExecuteDelegate(this.ExecuteCommand), new object[] { cmd });
                if(resultObj is int)
                    return (int)resultObj;
                else
                    return 0;
            }
            else
            {
                return this.ExecuteCommand(cmd);
            }
        }

		public bool CanUndo
		{
			get
			{
				if (this.UndoCommands.Count>0)
					return true;
				return false;
			}
		}

		public bool CanRedo
		{
			get
			{
				if (this.RedoCommands.Count>0)
					return true;
				return false;
			}
		}

		public int Undo()
		{
			if (this.CanUndo==false)
				return 0;

			ICommand cmd;
			CLCommandList cmdStack = new CLCommandList();
			// The loop pops at least one command; an End flag keeps it popping until a Begin flag,
			// so a Begin-to-End block is undone as one step.
			bool blockMode = true;

			// 1. move all commands between Begin and End marker into a list, in the order popped
			do
			{
				cmd=this.UndoCommands.Pop();
				((System.Collections.IList)cmdStack).Add(cmd);

				if (cmd.Flag==ECommandFlag.End)
					blockMode=false;
				if (cmd.Flag==ECommandFlag.Begin)
					blockMode=true;
			}
			while (blockMode==false);

			// 2. Undo
			int result=0;
			// The commands are undone in the order they came off the undo list, newest first, so the
			// block lies on the redo list with its Begin command on top.
			while (cmdStack.Count>0)
			{
				cmd=cmdStack.Pop();
				result=cmd.Undo();
				log.Debug(String.Format("Undo Command: {0}.", cmd));

				// 3. Add to Redo-Stack
				if (cmd.CanRedo)
					this.RedoCommands.Push(cmd);

				// 4. Event
				this.OnCommandExecuted(cmd, result, ECommandAction.Undo);
			}

			// Only the last command's result is returned.
			return result;
		}

		public int Redo()
		{
			if (this.CanRedo==false)
				return 0;

			ICommand cmd;
			CLCommandList cmdStack = new CLCommandList();
			bool blockMode = true;

			// 1. move all commands between Begin and End marker into a list, in the order popped;
			// Undo left the block's Begin command on top, so popping runs until the End command
			do
			{
				cmd=this.RedoCommands.Pop();
				((System.Collections.IList)cmdStack).Add(cmd);

				if (cmd.Flag==ECommandFlag.Begin)
					blockMode=false;
				if (cmd.Flag==ECommandFlag.End)
					blockMode=true;
			}
			while (blockMode==false);

			// 2. Redo
			int result=0;
			// The commands are redone oldest first, moving them back onto the undo list with the
			// block's End command on top, as ExecuteCommand left them.
			while (cmdStack.Count>0)
			{
				cmd=cmdStack.Pop();
				result=cmd.Redo();
				log.Debug(String.Format("Undo Command: {0}.", cmd));

				// 3. Add to Undo-Stack
				if (cmd.CanUndo)
					this.UndoCommands.Push(cmd);

				// 4. Event
				this.OnCommandExecuted(cmd, result, ECommandAction.Redo);
			}

			return result;
		}

		#endregion Methods

		#region Events

		public event CommandExecutedEventHandler CommandExecuted;

		/// <summary>
		/// Called when a Command has been executed or undone or redone.
		/// </summary>
		/// <param name="cmd"> Defines the Command that has been executed, undone or redone.</param>
		/// <param name="result">Result of Execute, Undo or Redo, depending on eCommandAction.</param>
		/// <param name="action">Defines what has actually happend with the Command.</param>
		protected void OnCommandExecuted(ICommand cmd, int result, ECommandAction action)
		{
			if (this.CommandExecuted!=null)
			{
				CLCommandExecutedEventArgs e = new CLCommandExecutedEventArgs(cmd, result, action);
				this.CommandExecuted(this, e);
			}
		}

		#endregion Events
	}
}
