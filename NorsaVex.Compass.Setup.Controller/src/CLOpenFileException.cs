/*
 * Exception raised for file-opening failures, carrying only a message and an optional inner
 * exception.
 */
using System;

namespace NorsaVex.Compass.Setup.Controller
{
	public class CLOpenFileException : System.ApplicationException
	{
		public CLOpenFileException ()
		{
		}

		public CLOpenFileException (string message) : base (message)
		{
		}

		public CLOpenFileException (string message, Exception ex) : base (message, ex)
		{
		}
	}
}
