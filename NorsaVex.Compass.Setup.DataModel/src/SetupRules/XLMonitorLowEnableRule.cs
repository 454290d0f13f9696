/*
 * Keeps the enabled state of the dual monitor low-limit settings in line with the DL_Enable and
 * AL_Enable switches. Danger-low settings follow DL_Enable, alert-low settings follow AL_Enable,
 * and Hysteresis_Low and TripOverride_Low stay enabled while either switch is on. The rule runs
 * once with sender null on activation, then on changes of whichever switches exist; the sender
 * selects which group ExecuteRule updates.
 */
using System;

namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
  /// <summary>
  /// Updates Parameter Enable State of Dual Monitor DangerLow depending on (Alert)Low Enable state.
  /// </summary>
  public class XLMonitorLowEnableRule : XLBusinessRule
  {
    #region Fields -----------------------------------------------------------

    /// <summary>
    /// May be null when the module has no such parameter; every read of B is guarded.
    /// </summary>
    CLLookupParameter DL_Enable;
    CLLookupParameter AL_Enable;

    #endregion

    #region Construction and Initializing ------------------------------------

    /// <summary>
    /// Rule to enable/disable parameters.
    /// </summary>
    public XLMonitorLowEnableRule()
    {
      ID = "Monitor Low Enable Rule";
      Description = "Enables/Disables Dual Monitor Parameters.";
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

      DL_Enable = GetLookupParameter("DL_Enable");
      AL_Enable = GetLookupParameter("AL_Enable");

      // Either parameter is enough to activate, and ExecuteRule stops only when both are missing.
      if (DL_Enable == null && AL_Enable == null)
      {
        _IsActive = false;
        return;
      }

      ExecuteRule(null, EventArgs.Empty);

      if (DL_Enable != null)
        DL_Enable.ValueChanged += new EventHandler(TriggerRule);

      if (AL_Enable != null)
        AL_Enable.ValueChanged += new EventHandler(TriggerRule);
    }
  
    /// <summary>
    /// Deactivate rule.
    /// </summary>
    public override void DeactivateRule()
    {
      if (!_IsActive)
        return;

      if (DL_Enable != null)
        DL_Enable.ValueChanged -= new EventHandler(TriggerRule);

      if (AL_Enable != null)
        AL_Enable.ValueChanged -= new EventHandler(TriggerRule);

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

      if (DL_Enable == null && AL_Enable == null)
      {
        ShowCallbackTerminated("Parameter 'DL_Enable' missing");
        return false;
      }

      // Read as (sender is DL_Enable) or (initial call with both switches present). When only one
      // switch exists the initial call updates nothing; the first change of that switch does.
      if (DL_Enable != null && sender == (object)DL_Enable || sender == null && DL_Enable != null && AL_Enable != null)
      {
        setDangerLowParameters(DL_Enable.B);
        // Example: DL_Enable on and AL_Enable off enables DL_LimitValue, DL_LimitDelay, DL_TMValue
        // and FailSafe_Low and keeps the shared low settings enabled, since true OR false is true.
        setLowParameters(DL_Enable.B || (AL_Enable != null && AL_Enable.B));
      }

      if (AL_Enable != null && sender == (object)AL_Enable || sender == null && DL_Enable != null && AL_Enable != null)
      {
        setAlertLowParameters(AL_Enable.B);
        // Repeats the shared update on the initial call with the same value as the block above.
        setLowParameters((DL_Enable != null && DL_Enable.B) || AL_Enable.B);
      }

      ShowCallbackEnded();

      return true;
    }

    private void setDangerLowParameters(bool enable)
    {
      SetParameterEnabled("DL_LimitValue", enable);
      SetParameterEnabled("DL_LimitDelay", enable);
      SetParameterEnabled("DL_TMValue", enable);
      SetParameterEnabled("FailSafe_Low", enable);
    }

    /// <summary>
    /// Unlike the danger group, the alert group has no fail-safe setting.
    /// </summary>
    private void setAlertLowParameters(bool enable)
    {
      SetParameterEnabled("AL_LimitValue", enable);
      SetParameterEnabled("AL_LimitDelay", enable);
      SetParameterEnabled("AL_TMValue", enable);
    }

    /// <summary>
    /// Both the danger and the alert branch call this with the OR of both switches, so disabling
    /// one limit keeps these enabled while the other is on.
    /// </summary>
    private void setLowParameters(bool enable)
    {
      SetParameterEnabled("Hysteresis_Low", enable);
      SetParameterEnabled("TripOverride_Low", enable);
    }

    #endregion
  }
}
