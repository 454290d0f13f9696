using System.Collections.Generic;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.DataModel
{
    #region ICoderInput Interface
    /// <summary>
    /// This interface defines the methods to be implemented by the classes supporting the input that will be passed on to the coder.
    /// </summary>
    public interface ICoderInput
    {
        /// <summary>
        /// This member contains the state limits which decide the validity of the data received.
        /// </summary>
        IEnumerable<EMachineStateLimit> StateLimits { get; }

        /// <summary>
        /// This member contains the error codes reported by the validity check of the data received, if applicable.
        /// </summary>
        EParameterErrors ErrorCode { get; set; }

        /// <summary>
        /// This member contains the parameter whose data is received.
        /// </summary>
        CLParameterBase ReferencedParameter { get; }

        /// <summary>
        /// This member contains the bitmask used for channel level communication.
        /// </summary>
        int Bitmask { get; }

        /// <summary>
        /// This member is the index of the object.
        /// </summary>
        int Index { get; }
    }
    #endregion
}
