using System;

namespace NorsaVex.Compass.Setup.DataModel
{
    /// <summary>
    /// This member implementes the data input interface.
    /// </summary>
    public interface IValues
    {
        /// <summary>
        /// The value as double represented as general // format string.
        /// </summary>
        string Val
        {
            // Val holds a double written as a general-format string, so numeric code must parse it
            // back.
            get;
            set;
        }

        /// <summary>
        /// The OPC value read from channel or connection. This may be an enumerated value 0 ... n.
        /// </summary>
        string OPCVal
        {
            // The OPC value may be an enumerated value from 0 to n, kept as text rather than as an
            // int.
            get;
            set;
        }

        /// <summary>
        /// String input.
        /// </summary>
        string S
        {
            get;
            set;
        }

        /// <summary>
        /// Boolean input.
        /// </summary>
        bool B
        {
            get;
            set;
        }

        /// <summary>
        /// Integer input.
        /// </summary>
        int I
        {
            get;
            set;
        }

        /// <summary>
        /// Double input.
        /// </summary>
        double D
        {
            get;
            set;
        }
    }
}
