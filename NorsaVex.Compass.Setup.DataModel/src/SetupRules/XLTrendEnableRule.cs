using System;

namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
  /// <summary>
  /// Updates Parameter Enable State of Trend Settings depending on the Monitor 'Enable' state of High or Low values.
  /// </summary>
  public class XLTrendEnableRule : XLBusinessRule
  {
    #region Fields -----------------------------------------------------------

    CLLookupParameter DH_Enable;
    CLLookupParameter DL_Enable;

    #endregion

    #region Construction and Initializing ------------------------------------

    /// <summary>
    /// Dynamically updates Parameter Enable State of Trend Settings
    /// </summary>
    public XLTrendEnableRule()
    {
      ID = "Trend Enable Rule";
      Description = "Enables Trend Settings Parameters.";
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

      // Only one of the two parameters is required; a module may offer just high or just low
      // monitoring.
      DH_Enable = GetLookupParameter("DH_Enable");
      DL_Enable = GetLookupParameter("DL_Enable");

      // The rule stays inactive only when both are missing.
      if (DH_Enable == null && DL_Enable == null)
      {
        ShowActivateTerminated("Parameter 'DH_Enable' and/or 'DL_Enable' not available");
        _IsActive = false;
        return;
      }

      ExecuteRule(null, EventArgs.Empty);

      if(DH_Enable != null)
        DH_Enable.ValueChanged += new EventHandler(TriggerRule);

      if (DL_Enable != null)
        DL_Enable.ValueChanged += new EventHandler(TriggerRule);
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

      if (DL_Enable != null)
        DL_Enable.ValueChanged -= new EventHandler(TriggerRule);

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

      if (DH_Enable == null && DL_Enable == null)
      {
        ShowCallbackTerminated("Parameter 'DH_Enable' or 'DL_Enable' missing");
        return false;
      }

      // Trend can be enabled when either danger limit is on, for example DH on and DL off gives
      // true.
      var enable = false;
      if (DH_Enable != null && DH_Enable.B)
        enable = true;

      if (DL_Enable != null && DL_Enable.B)
        enable = true;

      SetParameterEnabled("TrendEnable", enable);
      // Disabling also forces the value to "No", so a stale "Yes" cannot survive while the field
      // is greyed out.
      if(!enable)
        SetLookupParameter("TrendEnable",null, "No");

      ShowCallbackEnded();

      return true;
    }

    #endregion
  }
}
