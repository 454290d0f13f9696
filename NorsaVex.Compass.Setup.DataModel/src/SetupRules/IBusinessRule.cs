using System;

namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
    /// <summary>
    /// This interface is implemented by all classes that experience setup rule triggers.
    /// </summary>
    public interface IBusinessRule
    {
        #region Interface Class Properties
        /// <summary>
        /// This member returns the setup business rule ID.
        /// </summary>
        string ID
        {
            // ID has a setter, so a rule's ID can be changed after the rule is created.
            get;
            set;
        }

        /// <summary>
        /// This member returns the setup business rule description.
        /// </summary>
        string Description
        {
            // The description is text only and plays no part in running the rule.
            get;
            set;
        }
        #endregion

        #region Interface Class Methods
        /// <summary>
        /// This method enables the setup business rule.
        /// </summary>
        void ActivateRule();

        /// <summary>
        /// This method disables the setup business rule.
        /// </summary>
        void DeactivateRule();

        /// <summary>
        /// This method executes the setup business rule.
        /// </summary>
        /// <param name="sender">Triggering element.</param>
        /// <param name="args">Property change event arguments.</param>
        /// <returns>True if the rule has waited for delayed value changes.</returns>
        bool ExecuteRule(object sender, EventArgs args);
        #endregion
    }
}
