using System;

namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
  /// <summary>
  /// Controls Trend Settings Parameters depending on the Channels Enable state.
  /// </summary>
  public class XLTrendSettingsRule : XLBusinessRule
  {
    #region Fields -----------------------------------------------------------

    /// <summary>
    /// Its boolean value decides whether the dependent trend fields can be edited.
    /// </summary>
    CLLookupParameter TrendEnable;

    #endregion

    #region Construction and Initializing ------------------------------------

    /// <summary>
    /// Dynamically updates Parameter Enable State of Trend Settings
    /// </summary>
    public XLTrendSettingsRule()
    {
      ID = "Trend Settings Rule";
      Description = "Controls Trend Settings Parameters.";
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

      TrendEnable = GetLookupParameter("TrendEnable");

      if (TrendEnable == null)
      {
        ShowActivateTerminated("Parameter 'TrendEnable' not available");
        _IsActive = false;
        return;
      }

      // The initial run sets the enable states before any change event arrives.
      ExecuteRule(null, EventArgs.Empty);

      TrendEnable.ValueChanged += new EventHandler(TriggerRule);
    }

    /// <summary>
    /// Deactivate rule.
    /// </summary>
    public override void DeactivateRule()
    {
      if (!_IsActive)
        return;

      if (TrendEnable != null)
        TrendEnable.ValueChanged -= new EventHandler(TriggerRule);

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

      if (TrendEnable == null)
      {
        ShowCallbackTerminated("Parameter 'TrendEnable' missing");
        return false;
      }

      ShowExecuteCallback(sender);

      // When trend is off, the three fields stay greyed out but keep their values.
      var enable = TrendEnable.B;
      SetParameterEnabled("TrendPeriod", enable);
      SetParameterEnabled("CorrCoeff", enable);
      SetParameterEnabled("AlertLeadTime", enable);

      ShowCallbackEnded();

      return true;
    }

    #endregion
  }
}
