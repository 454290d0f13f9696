namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
    /// <summary>
    /// This interface is implemented by all setup rule function items, i.e. functional execution. Setup rule functions run as part of the ongoing
    /// FormulaSystem of setup interface and thus function independently from other setup rule elements. The function generates execution events
    /// to request to the function runner to execute the function, but does not execute it directly.
    /// </summary>
    public interface ISetupRuleFunction
    {
        #region Public Methods
        /// <summary>
        /// This method moves to the next valid action in the setup rule execution. The method attaches events to all items in the
        /// current action line and executes the action if the remaining condition is true.
        /// </summary>
        /// <param name="rule">XL business rule definitions.</param>
        /// <param name="root">Setup data model root element from which to build references.</param>
        void CreateReferences(XLSetupRule rule, CLElementBase root);

        /// <summary>
        /// This method releases the resources the rule function is using in the active rule set.
        /// </summary>
        void ReleaseReferences();

        /// <summary>
        /// This method signals that the function needs to be activated in order to listen to state and 
        /// stimulation changes.
        /// </summary>
        void ActivateFunction(bool forceExecute);

        /// <summary>
        /// This method evaluates all the functions in this function and executes the function code if
        /// the function should be executed.
        /// </summary>
        void ExecuteFunction();

        /// <summary>
        /// This method signals that the function needs to be deactivated in order to free the events
        /// that are no longer needed.
        /// </summary>
        void DeactivateFunction();
        #endregion
    }
}
