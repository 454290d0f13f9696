using System;

namespace NorsaVex.CMM.Output
{
    /// <summary>
    /// Thrown when the output address (IP) is empty
    /// </summary>
    internal class KCompassOutputAddressNullException : ApplicationException
    {
        #region construction

        /// <summary>
        /// Default constructor
        /// </summary>
        public KCompassOutputAddressNullException()
            : base()
        {

        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">exception message</param>
        public KCompassOutputAddressNullException(string message) 
            : base(message)
        {

        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">exception message</param>
        /// <param name="innerException">inner exception</param>
        public KCompassOutputAddressNullException(string message, Exception innerException)
            : base(message, innerException)
        {

        }
        #endregion
    }
}
