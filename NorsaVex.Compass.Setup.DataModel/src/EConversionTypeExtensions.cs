namespace NorsaVex.Compass.Setup.DataModel
{
    /// <summary>
    /// Flag operations on EConversionType.
    /// </summary>
    public static class EConversionTypeExtensions
    {
        public static bool Contains(this EConversionType conversion, EConversionType flag)
        {
            return (conversion & flag) == flag;
        }

        public static EConversionType Insert(this EConversionType conversion, EConversionType flag)
        {
            return conversion | flag;
        }

        /// <summary>
        /// The bits of mask are taken from value, the others kept.
        /// </summary>
        public static EConversionType Replace(this EConversionType conversion, EConversionType mask, EConversionType value)
        {
            return (conversion & ~mask) | (value & mask);
        }
    }
}
