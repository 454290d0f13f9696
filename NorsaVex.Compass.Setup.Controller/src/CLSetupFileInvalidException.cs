/*
 * Exception marking an invalid setup file, with no state beyond a message and an optional inner
 * exception.
 */
using System;

namespace NorsaVex.Compass.Setup.Controller
{
	public class CLSetupFileInvalidException : System.ApplicationException
	{
		public CLSetupFileInvalidException ()
		{
		}

		public CLSetupFileInvalidException (string message) : base (message)
		{
		}

		public CLSetupFileInvalidException (string message, Exception ex) : base (message, ex)
		{
		}
	}
}
