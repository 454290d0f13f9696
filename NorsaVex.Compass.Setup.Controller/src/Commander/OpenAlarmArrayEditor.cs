using System;

namespace NorsaVex.Compass.Setup.Controller.Commander
{
	/// <summary>
	/// Opens the alarm array editor.
	/// </summary>
	/// <remarks>
	/// Updated 17 December 2004
	/// </remarks>
	public class OpenAlarmArrayEditor : CLCommandAction
	{
		/// <summary>
		/// Opens the alarm array editor window.
		/// </summary>
		/// <param name="param">Owner must be the primary measurement</param>
		/// <returns></returns>
		public override int Execute( NorsaVex.Compass.Setup.DataModel.CLParameterBase param )
		{
			// Returns 1, not -1, when the owner is not an element.
			DataModel.CLElementBase el = param.Owner as DataModel.CLElementBase; 
			if( el == null )
				return 1;

			CLController.Instance.RequestOpenArrayLimitEditor( el.GetNodeKey() );
			return 0;
		}

		public override string ToString()
		{
			return "Open Alarm Array Editor";
		}

		
	}
}
