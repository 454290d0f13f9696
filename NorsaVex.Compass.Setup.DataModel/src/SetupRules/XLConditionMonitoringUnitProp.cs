using System;
namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
  /// <summary>
  /// Passes the Unit to Condition Monitoring Parameters.
  /// </summary>
  public class XLConditionMonitoringUnitProp : XLBusinessRule
  {
    #region Fields -----------------------------------------------------------

    /// <summary>
    /// Its current value is copied as the unit for the condition monitoring thresholds.
    /// </summary>
    CLLookupParameter Unit;
    
    #endregion

    #region Construction and Initializing ------------------------------------

    /// <summary>
    /// Rule to propagate the Unit.
    /// </summary>
    public XLConditionMonitoringUnitProp()
    {
      ID = "Condition Monitoring Unit Propagation";
      Description = "Sets Unit in Condition Monitoring Parameters.";
    }

    /// <summary>
    /// Activate rule.
    /// </summary>
    public override void ActivateRule()
    {
      if (this._IsActive)
        return;

      base.ActivateRule();
      if (!_IsActive)
        return;

      Unit = GetLookupParameter("Unit");

      if ( Unit == null )
      {
        ShowActivateTerminated("Parameter 'Unit' not available");
        _IsActive = false;
        return;
      }

      ExecuteRule(null, EventArgs.Empty);

      Unit.ValueChanged += new EventHandler(TriggerRule);
    }

    /// <summary>
    /// Deactivate rule.
    /// </summary>
    public override void DeactivateRule()
    {
      if (!_IsActive)
        return;

      if(Unit != null)
        Unit.ValueChanged -= new EventHandler(TriggerRule);

      base.DeactivateRule();
    }

    /// <summary>
    /// Called when a parameter change triggers this rule.
    /// </summary>
    /// <param name="sender">The object sending the call.</param>
    /// <param name="args">Arguments.</param>
    /// <returns></returns>
    public override bool ExecuteRule(object sender, EventArgs args)
    {
      if (!base.ExecuteRule(sender, args)) return false;

      if (Unit == null)
      {
        ShowCallbackTerminated("Parameter 'Unit' missing");
        return false;
      }

      // Deadband and Reference are shown in the channel's own unit, so a unit change updates both.
      var unit = Unit.Val;
      SetParameterUnit("Deadband", unit);
      SetParameterUnit("Reference", unit);

      ShowCallbackEnded();

      return true;
    }

    #endregion
  }
}
