namespace NorsaVex.CMM.Common
{
	using System;

	/// <summary>
	/// exceptions raised by resource table classes.
	/// </summary>
	public class KResourceTableException : ApplicationException
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public KResourceTableException()
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="message">Exceptin text</param>
		public KResourceTableException(string message)
			: base(message)
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="message">Exception text</param>
		/// <param name="innerException">inner exception</param>
		public KResourceTableException(
			string message,
			Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
