using System.ComponentModel;

namespace NorsaVex.Compass.Setup.DataModel
{
	/// <summary>
	/// Summary description for CLChangingEventArgs.
	/// </summary>
	public class CLChangingEventArgs : CancelEventArgs
	{
		private object _NewValue;
		/// <summary>
		/// Starts empty rather than null so handlers can read it without checks.
		/// </summary>
		private string _CancelText = "";

		/// <summary>
		/// Cancel starts false here too, as CancelEventArgs defaults it; NewValue stays null.
		/// </summary>
		public CLChangingEventArgs()
		{
		}
		public CLChangingEventArgs(object newValue)
			: base(false)
		{
			_NewValue = newValue;
		}

		// With this class we could cancel the changing of an object parameter, subscribing for the change event
		public string CancelText 
		{
			get { return _CancelText; }
			set { _CancelText = value; }
		}
		public object NewValue 
		{
			get { return _NewValue; }
		}
	}
}
