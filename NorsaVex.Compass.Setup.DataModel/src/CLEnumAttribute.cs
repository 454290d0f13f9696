using System;

namespace NorsaVex.Compass.Setup.DataModel
{
    /// <summary>
    /// Custon Enums must be marked with this attribute!
    /// </summary>
    [AttributeUsage(System.AttributeTargets.Enum)]
    public class CLEnumAttribute : System.Attribute
    {
        /// <summary>
        /// Custom enums must carry this attribute.
        /// </summary>
        public CLEnumAttribute() { }
    } // CLEnumAttribute
    
} // namespace NorsaVex.Compass.Setup.DataModel
