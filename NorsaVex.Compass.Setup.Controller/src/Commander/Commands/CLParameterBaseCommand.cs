namespace NorsaVex.Compass.Setup.Controller.Commander.Commands
{
	#region Using Directives

	using SM = NorsaVex.Compass.Setup.DataModel.SetupModel;
	using DM = NorsaVex.Compass.Setup.DataModel;
	using System.Collections;

	#endregion

	#region CLSetParameterMovableTargets

	/// <summary>
	/// CLSetParameterMovableTargets
	/// </summary>
	public class CLSetParameterMovableTargets : CLCommandBase
	{
		#region private

		/// <summary>
		/// The Parameter
		/// </summary>
		private DM.CLParameterBase Parameter;

		/// <summary>
		/// The Target
		/// </summary>
		string Target;

		/// <summary>
		/// The New Value
		/// </summary>
		string NewValue;

		/// <summary>
		/// The Olg Value
		/// </summary>
		string OldValue;

		#endregion

		#region public

		/// <summary>
		/// CLSetParameterMovableTargets Constructor
		/// </summary>
		/// <param name="param">DM.CLParameterBase</param>
		/// <param name="target">string</param>
		/// <param name="name">string</param>
		public CLSetParameterMovableTargets( DM.CLParameterBase param, string target, string name)
		{
			// The command holds a reference to the parameter, so undo and redo act on that same
			// object even if the model is edited in between.
			Parameter = param;
			Target = target;
			NewValue =  name;
		}

		/// <summary>
		/// execute
		/// </summary>
		/// <returns></returns>
		public override int Execute()
		{
			// The previous entry is captured on every execute so undo restores the value that was
			// present just before this change; a missing key is captured as an empty string.
			OldValue = Parameter.MovableTargets[Target];
			Parameter.MovableTargets[Target] = NewValue;
			return 0;
		}

		/// <summary>
		/// Undo
		/// </summary>
		/// <returns></returns>
		public override int Undo()
		{
			// Writing back the captured value leaves the key present even if it was absent before
			// execute, now mapped to null.
			Parameter.MovableTargets[Target] = OldValue;
			return 0;
		}

		/// <summary>
		/// Redo
		/// </summary>
		/// <returns></returns>
		public override int Redo()
		{
			// Redo reapplies the stored value directly instead of calling Execute, so the captured
			// old value is not overwritten.
			Parameter.MovableTargets[Target] = NewValue;
			return 0;

		}
		#endregion
	}
	#endregion

	#region CLSetParameterLogicExpression

	/// <summary>
	/// CLSetParameterLogicExpression
	/// </summary>
	public class CLSetParameterLogicExpression : CLCommandBase
	{
		#region private

		/// <summary>
		/// The Parameter
		/// </summary>
		private DM.CLParameterBase Parameter;

		/// <summary>
		/// The New Value
		/// </summary>
		string NewValue;

		/// <summary>
		/// The Olg Value
		/// </summary>
		string OldValue;

		#endregion

		#region public

		/// <summary>
		/// CLSetParameterLogicExpression CTor
		/// </summary>
		/// <param name="param"></param>
		/// <param name="sToken"></param>
		public CLSetParameterLogicExpression(DM.CLParameterBase param, string sToken)
		{
			Parameter = param;
			NewValue = sToken;
		}

		/// <summary>
		/// Execute
		/// </summary>
		/// <returns></returns>
		public override int Execute()
		{
			DM.CLLogicExpression expression = (Parameter as DM.CLExpressionParameter).Expression;
			OldValue = expression.TokenString;
			expression.TokenString = NewValue;
			return 0;
		}

		/// <summary>
		/// Undo
		/// </summary>
		/// <returns></returns>
		public override int Undo()
		{
			(Parameter as DM.CLExpressionParameter).Expression.TokenString = OldValue;
			return 0;
		}

		/// <summary>
		/// Redo
		/// </summary>
		/// <returns></returns>
		public override int Redo()
		{
			(Parameter as DM.CLExpressionParameter).Expression.TokenString = NewValue;
			return 0;
		}

		#endregion
	}
	#endregion

	#region CLSetParameterNodeTab

	/// <summary>
	/// CLSetParameterNodeTab
	/// </summary>
	public class CLSetParameterNodeTab : CLCommandBase
	{
		#region private

		/// <summary>
		/// The Parameter
		/// </summary>
		private DM.CLParameterBase Parameter;

		/// <summary>
		/// The New Value
		/// </summary>
		int NewValue;

		/// <summary>
		/// The Olg Value
		/// </summary>
		int OldValue;

		#endregion

		#region public

		/// <summary>
		/// CLSetParameterNodeTab CTor
		/// </summary>
		/// <param name="param"></param>
		/// <param name="nodetab"></param>
		public CLSetParameterNodeTab( DM.CLParameterBase param, int nodetab)
		{
			Parameter = param;
			NewValue = nodetab;
		}
        /// <summary>
        /// Execute
        /// </summary>
        /// <returns></returns>
        public override int Execute()
        {
            // Captured at execute time rather than in the constructor, so undo returns to the tab
            // that was current when the command ran.
            OldValue = Parameter.NodeTab;
            Parameter.NodeTab = NewValue;
            return 0;
        }

        /// <summary>
        /// Undo
        /// </summary>
        /// <returns></returns>
        public override int Undo()
        {
            Parameter.NodeTab = OldValue;
            return 0;
        }

        /// <summary>
        /// Redo
        /// </summary>
        /// <returns></returns>
        public override int Redo()
        {
            // Redo sets the stored value without recapturing, keeping OldValue from the first
            // execute.
            Parameter.NodeTab = NewValue;
            return 0;

        }
		#endregion
	}
	#endregion

	#region CLSetParameterValuePair

	/// <summary>
	/// CLSetParameterValuePair
	/// </summary>
	public class CLSetParameterValuePair : CLCommandBase
	{
		#region private

		/// <summary>
		/// The Parameter
		/// </summary>
		private DM.CLValuePairParameter Parameter;

		/// <summary>
		/// The New Value
		/// </summary>
		ArrayList NewValue;

		/// <summary>
		/// The Olg Value
		/// </summary>
		ArrayList OldValue;

		#endregion

		#region public

		/// <summary>
		/// CLSetParameterValuePair Constructor
		/// </summary>
		/// <param name="param">DM.CLValuePairParameter</param>
		/// <param name="points">ArrayList</param>
		public CLSetParameterValuePair( DM.CLValuePairParameter param, ArrayList points)
		{
			// The list is kept by reference; changing it after construction also changes what
			// execute and redo apply.
			Parameter = param;
			NewValue =  points;
		}

        /// <summary>
        /// execute
        /// </summary>
        /// <returns></returns>
        public override int Execute()
        {
            // A null parameter makes all three operations do nothing and still report success with
            // 0.
            if (Parameter != null)
            {
                // The old list is kept by reference, so undo restores that list object as it
                // stands at undo time.
                OldValue = Parameter.Points;
                Parameter.Points = NewValue;
            }
            return 0;
        }

		/// <summary>
		/// Undo
		/// </summary>
		/// <returns></returns>
		public override int Undo()
		{
            if (Parameter != null)
            {
                Parameter.Points = OldValue;
            }
			return 0;
		}

		/// <summary>
		/// Redo
		/// </summary>
		/// <returns></returns>
		public override int Redo()
		{
            if (Parameter != null)
            {
                Parameter.Points = NewValue;
            }
			return 0;

		}
		#endregion
	}
	#endregion
}
