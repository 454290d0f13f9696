using NorsaVex.Compass.Setup.DataModel.Validation;

namespace NorsaVex.Compass.Setup.DataModel
{
    /// <summary>
    /// This interface is implemented by all setup elements that are verified as part of
    /// plant level verification.
    /// </summary>
    public interface IVerifiable
    {
        /// <summary>
        /// This method performs setup element specific verification and
        /// returns a set of setup error codes.
        /// </summary>
        /// <returns>XLMessage[]</returns>
        XLMessage[] Verify();
    }
}
