using System.Windows.Forms;

namespace NorsaVex.Compass.Setup.Controller.Commander
{
	#region public enums for the command interface

	/// <summary>
	/// Execute runs a command for the first time; Undo and Redo replay it from history.
	/// </summary>
	public enum ECommandAction
	{
		Execute,
		Undo,
		Redo
	}
	
	/// <summary>
	/// Begin and End are separate bits that mark the first and last command of a compound action,
	/// so a multi-step action can be undone together.
	/// </summary>
	public enum ECommandFlag
	{
		/// <summary>No flags in effect.</summary>
		None		= 0,

		/// <summary>Command represents the beginning of a compound action.</summary>
		Begin		= 0x01,

		/// <summary>Command represents the ending of a compound action.</summary>
		End		= 0x02
	}

	#endregion

	#region public delegates - Command executed events

	public delegate void CommandExecutedEventHandler(object sender, CLCommandExecutedEventArgs e);
	#endregion
}
