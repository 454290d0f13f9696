/*
 * Keeps the enabled state of the dual monitor high-limit settings in line with the DH_Enable and
 * AH_Enable switches. Danger-high settings follow DH_Enable, alert-high settings follow AH_Enable,
 * and the shared hysteresis and trip-override settings stay enabled while either switch is on.
 * Activation runs the rule once with sender null and subscribes to whichever switches exist;
 * ExecuteRule uses the sender to decide which group to update.
 */
using System;

namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
  /// <summary>
  /// Updates Parameter Enable State of Dual Monitor DangerHigh depending on (Alert)High Enable state.
  /// </summary>
  public class XLMonitorHighEnableRule : XLBusinessRule
  {
    #region Fields -----------------------------------------------------------

    /// <summary>
    /// Either switch may be null; each read of B is guarded by a null check or by a branch that
    /// requires the switch.
    /// </summary>
    CLLookupParameter DH_Enable;
    CLLookupParameter AH_Enable;

    #endregion

    #region Construction and Initializing ------------------------------------

    /// <summary>
    /// Rule to enable/disable parameters.
    /// </summary>
    public XLMonitorHighEnableRule()
    {
      ID = "Monitor High Enable Rule";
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

      DH_Enable = GetLookupParameter("DH_Enable");
      AH_Enable = GetLookupParameter("AH_Enable");

      // Activation needs only one of the two, and ExecuteRule below stops only when both are
      // missing.
      if (DH_Enable == null && AH_Enable == null)
      {
        _IsActive = false;
        return;
      }

      ExecuteRule(null, EventArgs.Empty);

      if (DH_Enable != null)
        DH_Enable.ValueChanged += new EventHandler(TriggerRule);

      if (AH_Enable != null)
        AH_Enable.ValueChanged += new EventHandler(TriggerRule);
    }

    /// <summary>
    /// Deactivate rule.
    /// </summary>
    public override void DeactivateRule()
    {
      if (!_IsActive)
        return;

      if (DH_Enable != null)
        DH_Enable.ValueChanged -= new EventHandler(TriggerRule);

      if (AH_Enable != null)
        AH_Enable.ValueChanged -= new EventHandler(TriggerRule);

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

      if (DH_Enable == null && AH_Enable == null)
      {
        ShowCallbackTerminated("Parameter 'DH_Enable' missing");
        return false;
      }

      // Precedence makes this (sender is DH_Enable) or (initial call with both switches present).
      // On an initial call with only one switch present neither block runs, so nothing changes
      // until that switch fires.
      if (DH_Enable != null && sender == (object)DH_Enable || sender == null && DH_Enable != null && AH_Enable != null)
      {
        setDangerHighParameters(DH_Enable.B);
        // Example: DH_Enable off and AH_Enable on disables DH_LimitValue, DH_LimitDelay and
        // FailSafe_High but keeps Hysteresis_High and TripOverride_High enabled.
        setHighParameters(DH_Enable.B || (AH_Enable != null && AH_Enable.B));
      }

      if (AH_Enable != null && sender == (object)AH_Enable || sender == null && DH_Enable != null && AH_Enable != null)
      {
        setAlertHighParameters(AH_Enable.B);
        // On the initial call both blocks run, so the shared group is set twice with the same
        // value.
        setHighParameters((DH_Enable != null && DH_Enable.B) || AH_Enable.B);
      }

      ShowCallbackEnded();

      return true;
    }

    private void setDangerHighParameters(bool enable)
    {
        SetParameterEnabled("DH_LimitValue", enable);
        SetParameterEnabled("DH_LimitDelay", enable);
        SetParameterEnabled("FailSafe_High", enable);
    }

    private void setAlertHighParameters(bool enable)
    {
        SetParameterEnabled("AH_LimitValue", enable);
        SetParameterEnabled("AH_LimitDelay", enable);
    }

    /// <summary>
    /// Shared by both limits, so every caller passes the OR of both switches rather than one switch
    /// alone.
    /// </summary>
    private void setHighParameters(bool enable)
    {
        SetParameterEnabled("Hysteresis_High", enable);
        SetParameterEnabled("TripOverride_High", enable);
    }

    #endregion
  }
}
