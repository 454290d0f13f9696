namespace NorsaVex.Compass.Setup.DataModel
{
    /// <summary>
    /// This interface is implemented by classes that compare setup parameters with the device.
    /// </summary>
    public interface IDeviceComparer
    {
        /// <summary>
        /// This method returns the OPC differences of the given parameter.
        /// </summary>
        /// <param name="parameter">The parameter to compare.</param>
        /// <returns>The comparison results.</returns>
        ComparisonResult[] GetOpcDifferences(CLParameterBase parameter);
    }
}
