/*
 * Holds the formula text of a validation's precondition.
 */
namespace NorsaVex.Compass.Setup.DataModel.Validation
{
	public class XLPrecondition 
	{
		public string Formula;
	}
}
