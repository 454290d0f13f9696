/*
 * Exception raised for file-saving failures, carrying only a message and an optional inner
 * exception.
 */
using System;

namespace NorsaVex.Compass.Setup.Controller
{
	public class CLSaveFileException : System.ApplicationException
	{
		public CLSaveFileException ()
		{
		}

		public CLSaveFileException (string message) : base (message)
		{
		}

		public CLSaveFileException (string message, Exception ex) : base (message, ex)
		{
		}
	}
}
