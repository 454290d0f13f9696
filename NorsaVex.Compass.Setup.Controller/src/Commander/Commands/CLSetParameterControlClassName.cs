namespace NorsaVex.Compass.Setup.Controller.Commander.Commands
{
    #region Using Directives
    using SM = NorsaVex.Compass.Setup.DataModel.SetupModel;
    using DM = NorsaVex.Compass.Setup.DataModel;
    #endregion

    /// <summary>
    /// CLSetParameterControlClassName
    /// </summary>
    public class CLSetParameterControlClassName : CLCommandBase
    {
        /// <summary>
        /// The Parameter
        /// </summary>
        private DM.CLParameterBase Parameter;

        /// <summary>
        /// new class name
        /// </summary>
        private string newClassName;

        /// <summary>
        /// The Old class name
        /// </summary>
        private string oldClassName;

        /// <summary>
        /// CLSetParameterControlClassName Constructor
        /// </summary>
        /// <param name="param">DM.CLParameterBase</param>
        /// <param name="className">string</param>
        public CLSetParameterControlClassName(DM.CLParameterBase param, string className)
        {
            // The command keeps the parameter reference and the requested name until Execute runs.
            Parameter = param;
            newClassName = className;
        }

        /// <summary>
        /// execute
        /// </summary>
        /// <returns></returns>
        public override int Execute()
        {
            // The previous name is read at execute time so undo restores the value present just
            // before this change, which may be null.
            oldClassName = Parameter.ControlClassName;
            Parameter.ControlClassName = newClassName;
            return 0;
        }

        /// <summary>
        /// Undo
        /// </summary>
        /// <returns></returns>
        public override int Undo()
        {
            Parameter.ControlClassName = oldClassName;
            return 0;
        }

        /// <summary>
        /// Redo
        /// </summary>
        /// <returns></returns>
        public override int Redo()
        {
            // Redo assigns the stored name directly and does not read the current value again, so
            // the name captured by the first execute stays as the undo target.
            Parameter.ControlClassName = newClassName;
            return 0;
        }
    }

}
