using System;

namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
  /// <summary>
  /// Sets Dual Monitor High Delay Range.
  /// </summary>
  public class XLMonitorHighDelayRule : XLBusinessRule
  {
    #region Fields -----------------------------------------------------------

    /// <summary>
    /// The module-level Rackbench parameter's transfer state sets the upper limit of the delay.
    /// </summary>
    CLParameterBase Rackbench;

    #endregion

    #region Construction and Initializing ------------------------------------

    /// <summary>
    /// Rule to manage Dual Monitor High Delay Range.
    /// </summary>
    public XLMonitorHighDelayRule()
    {
      ID = "Monitor High Delay Rule";
      Description = "Sets Dual Monitor High Delay Range.";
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

      // This is looked up by exact name in the module's parameter list; without it the rule stays
      // inactive.
      Rackbench = _Owner.Module.ParameterList["Rackbench009_01_xx"];
      if (Rackbench == null)
      {
        _IsActive = false;
        return;
      }
      
      ExecuteRule(null, EventArgs.Empty);

      // This subscribes to the general Changed event, not ValueChanged, so a change in transfer
      // state also retriggers.
      Rackbench.Changed += new EventHandler(TriggerRule);
    }

    /// <summary>
    /// Deactivate rule.
    /// </summary>
    public override void DeactivateRule()
    {
      if (!_IsActive)
        return;

      Rackbench.Changed -= new EventHandler(TriggerRule);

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

      if (Rackbench == null)
      {
        ShowCallbackTerminated("Parameter 'Rackbench' missing");
        return false;
      }

      // A transferred Rackbench allows delays up to 999.0, otherwise up to 99.0; only the maximum
      // changes, not the current value.
      var maxDelayValue = (Rackbench.IsTransferred ? 999.0 : 99.0);

      // Each delay is optional, and a missing one is skipped.
      var DH_Delay = GetParameterBase("DH_LimitDelay");
      if (DH_Delay != null)
        DH_Delay.MaxD = maxDelayValue;

      var AH_Delay = GetParameterBase("AH_LimitDelay");
      if (AH_Delay != null)
        AH_Delay.MaxD = maxDelayValue;

      ShowCallbackEnded();

      return true;
    }

    #endregion
  }
}
