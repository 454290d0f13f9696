using System;

namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
  /// <summary>
  /// Sets Dual Monitor Low Delay Range.
  /// </summary>
  public class XLMonitorLowDelayRule : XLBusinessRule
  {
    #region Fields -----------------------------------------------------------

    CLParameterBase Rackbench;

    #endregion

    #region Construction and Initializing ------------------------------------

    /// <summary>
    /// Rule to manage Dual Monitor Low Delay Range.
    /// </summary>
    public XLMonitorLowDelayRule()
    {
      ID = "Monitor Low Delay Rule";
      Description = "Sets Dual Monitor Low Delay Range.";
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

      // This uses the same module parameter as the high-delay rule, so both ranges change
      // together.
      Rackbench = _Owner.Module.ParameterList["Rackbench009_01_xx"];
      if (Rackbench == null)
      {
        _IsActive = false;
        return;
      }
      
      ExecuteRule(null, EventArgs.Empty);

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

      // This gives 999.0 when transferred, otherwise 99.0, applied to the low danger and alert
      // delays.
      var maxDelayValue = (Rackbench.IsTransferred ? 999.0 : 99.0);

      var DL_Delay = GetParameterBase("DL_LimitDelay");
      if (DL_Delay != null)
        DL_Delay.MaxD = maxDelayValue;

      var AL_Delay = GetParameterBase("AL_LimitDelay");
      if (AL_Delay != null)
        AL_Delay.MaxD = maxDelayValue;

      ShowCallbackEnded();

      return true;
    }

    #endregion
  }
}
