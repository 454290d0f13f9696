/*
 * Checks that commands flagged Begin through End form one undo step, undone newest first and
 * redone oldest first. A command outside the block stays its own step. Step commands record each
 * call in a shared log, and a fresh CLCommander runs them.
 */
using System.Collections.Generic;
using NorsaVex.Compass.Setup.Controller.Commander;
using Xunit;

// A Begin-to-End block of commands undone and redone as one step.
public class UndoOrderTests
{
	/// <summary>
	/// A Step always succeeds and can always be undone and redone. Its Flag decides whether it
	/// opens a block, closes one, or neither.
	/// </summary>
	private class Step : ICommand
	{
		private readonly string name;
		private readonly List<string> log;

		public Step(string name, List<string> log, ECommandFlag flag)
		{
			this.name = name;
			this.log = log;
			Flag = flag;
		}

		public int Execute() { log.Add("do " + name); return 0; }
		public int Undo() { log.Add("undo " + name); return 0; }
		public int Redo() { log.Add("redo " + name); return 0; }
		public bool InvalidateUndos { get { return false; } }
		public bool CanUndo { get { return true; } }
		public bool CanRedo { get { return true; } }
		public ECommandFlag Flag { get; set; }
	}

	[Fact]
	public void BlockIsUndoneNewestFirstAndRedoneOldestFirst()
	{
		List<string> log = new List<string>();
		CLCommander commander = new CLCommander();
		commander.ExecuteCommand(new Step("single", log, ECommandFlag.None));
		commander.ExecuteCommand(new Step("A", log, ECommandFlag.Begin));
		commander.ExecuteCommand(new Step("B", log, ECommandFlag.None));
		commander.ExecuteCommand(new Step("C", log, ECommandFlag.End));
		// The log is cleared so it holds only the undo and redo calls.
		log.Clear();

		commander.Undo();
		Assert.Equal(new[] { "undo C", "undo B", "undo A" }, log);
		log.Clear();
		commander.Redo();
		Assert.Equal(new[] { "redo A", "redo B", "redo C" }, log);
		log.Clear();
		// The first Undo takes back the block, and the second takes back the single command,
		// leaving nothing to undo.
		commander.Undo();
		commander.Undo();
		Assert.Equal(new[] { "undo C", "undo B", "undo A", "undo single" }, log);
		Assert.False(commander.CanUndo);
	}
}
