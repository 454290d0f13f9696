/*
 * Runs the adjust-zero command for a parameter's module through the OPC connector and shows a wait
 * cursor while it runs. Returns -1 when the parameter or its module is missing, and 0 otherwise.
 */
using System.Windows.Forms;

using NorsaVex.Compass.Setup.DataModel;

namespace NorsaVex.Compass.Setup.Controller.Commander
{
	/// <summary>
	/// Executes an adjust zero function.
	/// </summary>
	/// <remarks>
	/// Updated 17 December 2004
	/// </remarks>
	public class AdjustZeroAction: CLCommandAction
	{
		public override int Execute( CLParameterBase param )
		{
			if( param == null || param.Module == null )
				return -1;				

			try 
			{
				CLController.Instance.WindowService.ApplicationWindow.Cursor = Cursors.WaitCursor;
				CLController.Instance.OPCConnector.AdjustZeroValue( param );
			}
			finally 
			{
				// The cursor is reset in finally, so it is restored even when the connector
				// throws; the exception still propagates.
				CLController.Instance.WindowService.ApplicationWindow.Cursor = Cursors.Default;
			}
			return 0;
		}

		public override string ToString()
		{
			return "Adjust Zero";
		}
	}
}
