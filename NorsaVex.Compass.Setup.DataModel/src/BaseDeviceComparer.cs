/*
 * Defines an abstract comparer whose subclasses report differences for a parameter as
 * ComparisonResult entries. Each entry pairs the parameter with a message, and the shared helper
 * builds a warning-level message.
 */
using NorsaVex.Compass.Setup.DataModel.Validation;


namespace NorsaVex.Compass.Setup.DataModel
{
	public abstract class BaseDeviceComparer : IDeviceComparer
	{
        #region abstract method implementation

        public abstract ComparisonResult[] GetOpcDifferences(CLParameterBase parameter);

        #endregion

        #region helper methods

        protected static XLMessage GetDefaultMessage(string currentValue, string deviceValue)
		{
			// For "10" and "12" the message text reads "10 <> 12".
			return new XLMessage(XTMessageType.Warning, currentValue + " <> " + deviceValue);
		}

		#endregion
	}

	public class ComparisonResult
	{
		private readonly CLParameterBase parameter;
		private readonly XLMessage message;

		public ComparisonResult(CLParameterBase parameter, XLMessage message)
		{
			this.parameter = parameter;
			this.message = message;
		}

		public XLMessage Message
		{
			get { return message; }
		}

		public CLParameterBase Parameter
		{
			get { return parameter; }
		}
	}
}
