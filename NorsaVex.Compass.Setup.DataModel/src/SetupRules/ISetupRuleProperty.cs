using System;

namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
    /// <summary>
    /// This interface is implemented by all setup rule property items. Setup rule properties run as part of the ongoing
    /// FormulaSystem of setup interface and thus function independently from other setup rule elements. The property generates
    /// events to identify changes in the state, but does not return any value by itself. 
    /// </summary>
    public interface ISetupRuleProperty
    {
        #region Public Methods
        /// <summary>
        /// This method moves to the next valid state in the setup rule execution. The method attaches events to all items in
        /// the current state line and remembers the current value. If the value of the parameter is different from the stored value,
        /// the event is thrown.
        /// </summary>
        /// <param name="rule">XL business rule definitions.</param>
        /// <param name="root">Setup data model root element from which to build references.</param>
        void CreateReferences(XLSetupRule rule, CLElementBase root);

        /// <summary>
        /// This method releases the resources the rule property is using in the active rule set.
        /// </summary>
        void ReleaseReferences();

        /// <summary>
        /// This member indicates that the state of this element has changed.
        /// </summary>
        event EventHandler ValueChanged;

        /// <summary>
        /// This method returns the current value of the state.
        /// </summary>
        /// <returns>The setup property object value.</returns>
        string CurrentValue();

        /// <summary>
        /// This method changes the value of the setup rule property.
        /// </summary>
        /// <param name="newValue">The new property value.</param>
        void ChangeValue(string newValue);
        #endregion
    }
}
