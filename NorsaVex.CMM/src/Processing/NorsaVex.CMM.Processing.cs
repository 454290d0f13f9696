namespace NorsaVex.CMM.Processing {
    using System.Xml.Serialization;
    using NorsaVex.CMM.Common;


    /// <summary>
    /// Represents a two dimentional point
    /// </summary>
    struct Point {
        /// <summary>
        /// A mutable value type; copies are independent.
        /// </summary>
        public double X;
        public double Y;
    };

}
