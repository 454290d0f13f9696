namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
    /// <summary>
    /// This interface is implemented by all setup rule subjects.
    /// </summary>
    public interface ISetupRule
    {
        #region Public Methods
        /// <summary>
        /// This method creates the element that contains this element.
        /// </summary>
        /// <param name="root">Setup data model root.</param>
        void CreateReferences(CLElementBase root);

        /// <summary>
        /// This method releases the element that contains this element.
        /// </summary>
        void ReleaseReferences();

        /// <summary>
        /// This method activates the onbject for setup rule execution.
        /// </summary>
        void ActivateRule();

        /// <summary>
        /// This method deactivates the object from setup rule execution.
        /// </summary>
        void DeactivateRule();
        #endregion
    }
}
