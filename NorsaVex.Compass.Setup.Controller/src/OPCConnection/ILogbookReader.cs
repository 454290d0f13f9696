#region Using directives

using System.Collections;

using NorsaVex.Compass.Setup.DataModel;
#endregion

namespace NorsaVex.Compass.Setup.Controller.OPCConnection
{
	#region ILogbookReader
	/// ----------------------------------------------------------------
	/// Namespace:		NorsaVex.Compass.Setup.Controller.OPCConnection
	/// Class:			ILogbookReader
	/// <summary>
	/// Definition of the methods to read the logbook of a SMM.  
	/// </summary>
	/// ----------------------------------------------------------------
	public interface ILogbookReader
	{
		/// <summary>
		/// Gets the SMM (VIM) the logbookReader is reading
		/// </summary>
		/// <value>SystemModuleMonitor object of the used VIM</value>
		CLSMM SMM { get; }

		/// <summary>
		/// Gets the total number of entries in the logbook.
		/// </summary>
		/// <returns>The total number of entries in the logbook.</returns>
		int GetTotalEntriesCount();

		/// <summary>
		/// ReadLogbook reads entries from the logbook of the IM
		/// </summary>
		/// <param name="start">The first entry that must be read.</param>
		/// <param name="length">The number of logbook entries that must be read.</param>
		/// <param name="list">The target list.</param>
		void ReadLogbook(int start, int length, ArrayList list);

		/// <summary>
		/// Gets the name of the system the logbook was read from...
		/// </summary>
		/// <returns>System name as system name.</returns>
		string GetComputerName();
	}
	#endregion
}
