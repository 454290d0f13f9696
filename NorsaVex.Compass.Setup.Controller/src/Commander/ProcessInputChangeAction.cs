using NorsaVex.Compass.Setup.DataModel;

namespace NorsaVex.Compass.Setup.Controller.Commander
{
	/// <summary>
	/// Executes the appropriate tranfer function chain.
	/// </summary>
	/// <remarks>
	/// Updated 17 December 2004
	/// </remarks>
	public class ProcessInputChangeAction: CLCommandAction
	{
		/// <summary>
		/// Recalcultaes the output after a change in input occurs.
		/// </summary>
		/// <param name="param"></param>
		/// <returns></returns>
		public override int Execute( CLParameterBase param )
		{
			// The result of the transfer function chain is passed back unchanged as this command's
			// status.
			return CLProcessTransferFunction.Execute( param );
		}

		public override string ToString()
		{
			return "Process Inputs Change";
		}
	}
}
