namespace NorsaVex.Compass
{
    /// <summary>
    /// Codes of a BaseException. The values are those of EParameterErrors, as the parameters take
    /// a caught code as their error code.
    /// </summary>
    public enum ErrorCodes
    {
        eInvalidFormat = -99,
        eParameterOutOfRange = -97,
    }
}
