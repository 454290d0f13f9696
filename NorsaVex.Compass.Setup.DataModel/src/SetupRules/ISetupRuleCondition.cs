namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
    /// <summary>
    /// State change event delegate.
    /// </summary>
    public delegate void StateChangedEventHandler(object sender, bool newState);
    
    /// <summary>
    /// This interface is implemented by all setup rule condition items, i.e. interpreter triggered. Setup rule conditions run as part of the ongoing
    /// FormulaSystem of setup interface and thus function independently from other setup rule elements. The condition generates events to identify 
    /// changes in the compound state, but does not return any status by itself.  
    /// </summary>
    public interface ISetupRuleCondition
    {
        #region Public Methods
        /// <summary>
        /// This method moves to the next valid state in the setup rule execution. The method initializes the condition to
        /// either true or false and attaches events to all items in the condition space.
        /// </summary>
        /// <param name="rule">XL business rule definitions.</param>
        /// <param name="root">Setup data model root element from which to build references.</param>
        void CreateReferences(XLSetupRule rule, CLElementBase root);
        
        /// <summary>
        /// This event signals that the value of this condition item has changed.
        /// </summary>
        event StateChangedEventHandler StateChanged;
        
        /// <summary>
        /// This method releases the resources the rule condition is using in the active rule set.
        /// </summary>
        void ReleaseReferences();
        
        /// <summary>
        /// This method signals that the condition should be kept active in the formula system. This allows states to be monitored
        /// during setup rule operation, only formulae that contain a conditional part are activated.
        /// </summary>
        /// <returns>True if the condition requets to execute, false to skip to the next rule condition</returns>
        bool ActivateCondition();

        /// <summary>
        /// This method signals that the condition should be terminated from the formula system.
        /// </summary>
        void DeactivateCondition();

        /// <summary>
        /// This method returns the current state of the setup rule formula, based on the formula text.
        /// </summary>
        /// <returns>The state of the activation condition.</returns>
        bool CurrentState();        
        #endregion
    }
}
