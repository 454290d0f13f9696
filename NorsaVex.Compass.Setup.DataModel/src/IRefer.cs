using NorsaVex.Compass.Setup.DataModel.Validation;

namespace NorsaVex.Compass.Setup.DataModel
{
    /// <summary>
    /// Interface implemented by all the objects that may have references.
    /// </summary>
    public interface IRefer
    {
        #region Public Methods

        /// <summary>
        /// This method returns a list with all referencing items (objects) or throws an exception if there are none.
        /// </summary>
        /// <param name="target">Setup tree element.</param>
        /// <returns>List of XLMessages.</returns>
        XLMessage[] ListReferrer(CLElementBase target);

        /// <summary>
        /// This method removes all references.
        /// </summary>
        /// <param name="target">Setup tree element.</param>
        /// <returns>True when the reference was released, otherwise a XLReferException is thrown.</returns>
        bool DropReference(CLElementBase target);
        #endregion
    }
}
