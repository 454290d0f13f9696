#region

using NorsaVex.Compass.Setup.Controller.Commander;

#endregion

namespace NorsaVex.Compass.Setup.Controller.Commander
{
	/// <summary>
	/// Interface for Commands
	/// </summary>
	public interface ICommand
	{
		/// <summary>
		/// Executes the action of this command
		/// </summary>
		/// <returns>result</returns>
		int Execute();
		
		/// <summary>
		/// This flag tells if previous Commands should be remove from the Undo buffer or not.
		/// For example the Save command could invalidate the Undostack 
		/// like the AddDevice could do, but the Loading a Setup file could not do that.
		/// </summary>
		bool InvalidateUndos { get; }
		
		/// <summary>
		/// undo the action of this command
		/// </summary>
		/// <returns>result</returns>
		int Undo();
		
		/// <summary>
		/// can this command actually be undone
		/// </summary>
		bool CanUndo { get; }
		
		/// <summary>
		/// redo the action of this command (redifine execute after an undo)
		/// </summary>
		/// <returns>result</returns>
		int Redo();
		
		/// <summary>
		/// can this command actually be redone (there are situations where this action is not possible)
		/// </summary>
		bool CanRedo { get; }
		
		/// <summary>
		/// Flags the commands in CommandBroker.
		/// </summary>
		ECommandFlag Flag { get; set; }
	}
}
