/*
 * Derives the channel DisplMode from the measurement's own DisplMode and the channel
 * SensitivityUnit, the reverse direction of XLDualExpansionPropagateMode. Activation needs all
 * three parameters, runs the rule once with sender null, and then reruns it whenever
 * SensitivityUnit or the measurement DisplMode changes. The channel DisplMode it writes is not
 * watched by this rule.
 */
using System;

namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
  /// <summary>
  /// Corrects the Channel DisplMode by the SensitivityUnit and the Measurement DisplMode.
  /// </summary>
  public class XLDualExpansionUpdateMode: XLBusinessRule
  {
    #region Fields -----------------------------------------------------------

    /// <summary>
    /// Output of this rule; it has no handler here.
    /// </summary>
    CLLookupParameter ChannelDisplMode;
    CLLookupParameter SensitivityUnit;
    CLLookupParameter MeasDisplMode;

    #endregion

    #region Construction and Initializing ------------------------------------

    /// <summary>
    /// Rule to update the Channel DisplMode.
    /// </summary>
    public XLDualExpansionUpdateMode()
    {
      ID = "Dual Expansion Update Channel DisplMode";
      Description = "Corrects the Channel DisplMode by the SensitivityUnit and the Measurement DisplMode.";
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

      // Both channel parameters come from the owner of this rule's owner, while MeasDisplMode
      // comes from the owner itself.
      ChannelDisplMode = GetLookupParameter(_Owner.Owner as CLElementBase, "DisplMode");
      SensitivityUnit = GetLookupParameter(_Owner.Owner as CLElementBase, "SensitivityUnit");
      MeasDisplMode = GetLookupParameter("DisplMode");

      if (ChannelDisplMode == null || SensitivityUnit == null || MeasDisplMode == null)
      {
        _IsActive = false;
        return;
      }

      ExecuteRule(null, EventArgs.Empty);

      SensitivityUnit.ValueChanged += new EventHandler(TriggerRule);
      MeasDisplMode.ValueChanged += new EventHandler(TriggerRule);
    }

    /// <summary>
    /// Deactivate rule.
    /// </summary>
    public override void DeactivateRule()
    {
      if (!_IsActive)
        return;

      if(SensitivityUnit != null)
        SensitivityUnit.ValueChanged -= new EventHandler(TriggerRule);
      if (MeasDisplMode != null)
        MeasDisplMode.ValueChanged -= new EventHandler(TriggerRule);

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

      // Unlisted measurement modes leave the channel DisplMode unchanged. Position/Expansion and
      // CollarDifferentialExpansion each map to one channel mode whatever the SensitivityUnit is.
      switch (MeasDisplMode.LookupId)
      {
      case "Position/Expansion":
        SetLookupParameter(ChannelDisplMode, null, "Position/Expansion");
        break;
        
      case "ConeDiff_ExpansionA-B":
        // Only a Val equal to "mV/mV" selects the _X mode; any other value selects _N. Example:
        // measurement "ConeDiff_ExpansionA_B" with SensitivityUnit "mV/g" gives
        // "ConeDiffAplusB_N".
        if (SensitivityUnit.Val == "mV/mV")
          SetLookupParameter(ChannelDisplMode, null, "ConeDiffAminusB_X");
        else
          SetLookupParameter(ChannelDisplMode, null, "ConeDiffAminusB_N");
        break;

      case "ConeDiff_ExpansionA_B":
        if (SensitivityUnit.Val == "mV/mV")
          SetLookupParameter(ChannelDisplMode, null, "ConeDiffAplusB_X");
        else
          SetLookupParameter(ChannelDisplMode, null, "ConeDiffAplusB_N");
        break;

      case "CollarDifferentialExpansion":
        // There is no _N collar mode, so this case ignores SensitivityUnit.
        SetLookupParameter(ChannelDisplMode, null, "CollarDiff_X");
        break;

      }

      return true;
    }

    #endregion
  }
}
