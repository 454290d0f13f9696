namespace NorsaVex.Compass.DataCollector.DataCollector.SetupHelpers
{
    /// <summary>
    /// Container for an enum used for bindings
    /// </summary>
    /// <typeparam name="TEnum">Any enum type to be used as binding object</typeparam>
    public class EnumContainer<TEnum>
    {
        /// <summary>
        /// enum
        /// </summary>
        public TEnum Enum { get; set; }
    }
}
