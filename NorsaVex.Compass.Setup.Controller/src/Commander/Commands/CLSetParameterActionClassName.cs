namespace NorsaVex.Compass.Setup.Controller.Commander.Commands
{
    #region Using Directives
    using SM = NorsaVex.Compass.Setup.DataModel.SetupModel;
    using DM = NorsaVex.Compass.Setup.DataModel;
    #endregion

    /// <summary>
    /// CLSetParameterActionClassName
    /// </summary>
    public class CLSetParameterActionClassName : CLCommandBase
    {
        #region private

        /// <summary>
        /// The Parameter
        /// </summary>
        private DM.CLParameterBase Parameter;

        /// <summary>
        /// new action name
        /// </summary>
        private string newActionName;

        /// <summary>
        /// The Old action name
        /// </summary>
        private string oldActionName;

        #endregion

        #region public

        /// <summary>
        /// CLSetParameterActionClassName Constructor
        /// </summary>
        /// <param name="param">DM.CLParameterBase</param>
        /// <param name="actionName">string</param>
        public CLSetParameterActionClassName(DM.CLParameterBase param, string actionName)
        {
            // The command keeps the parameter reference and the requested action name until
            // Execute runs.
            Parameter = param;
            newActionName = actionName;
        }

        /// <summary>
        /// execute
        /// </summary>
        /// <returns></returns>
        public override int Execute()
        {
            // The previous action name is captured on execute so undo returns to the state
            // immediately before this command ran.
            oldActionName = Parameter.ActionClassName;
            Parameter.ActionClassName = newActionName;
            return 0;
        }

        /// <summary>
        /// Undo
        /// </summary>
        /// <returns></returns>
        public override int Undo()
        {
            Parameter.ActionClassName = oldActionName;
            return 0;
        }

        /// <summary>
        /// Redo
        /// </summary>
        /// <returns></returns>
        public override int Redo()
        {
            // Redo reassigns the new name without recapturing, so the old name saved by the first
            // execute remains the value that undo restores.
            Parameter.ActionClassName = newActionName;
            return 0;
        }
        #endregion
    }
}
