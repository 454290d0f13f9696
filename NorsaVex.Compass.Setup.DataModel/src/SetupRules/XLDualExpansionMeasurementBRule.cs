/*
 * Enables or disables the measurement B settings DisplConeAngle, Offset and DisplCurve according
 * to the DisplMode of the channel, reached as the owner of this rule's owner. Activation runs the
 * rule once with sender null and then subscribes to DisplMode changes; deactivation unsubscribes.
 * Unlike the measurement A rule it only changes the enabled state, never hides a parameter and
 * never writes a value.
 */
using System;

namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
  /// <summary>
  /// Controls Measurement B parameters by the Channel DisplMode.
  /// </summary>
  public class XLDualExpansionMeasurementBRule : XLBusinessRule
  {
    #region Fields -----------------------------------------------------------

    /// <summary>
    /// Channel-level DisplMode, the single trigger of this rule.
    /// </summary>
    CLLookupParameter ChannelDisplMode;

    #endregion

    #region Construction and Initializing ------------------------------------

    /// <summary>
    /// Control rule depending on Channel DisplMode.
    /// </summary>
    public XLDualExpansionMeasurementBRule()
    {
      ID = "Dual Expansion B Measurement Settings";
      Description = "Controls parameter settings by the Channel DisplMode.";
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

      // Missing on the channel means the rule stays inactive and no settings are touched.
      ChannelDisplMode = GetLookupParameter(_Owner.Owner as CLElementBase, "DisplMode"); 

      if ( ChannelDisplMode == null)
      {
        _IsActive = false;
        return;
      }

      ExecuteRule(null, EventArgs.Empty);

      ChannelDisplMode.ValueChanged += new EventHandler(TriggerRule);
    }

    /// <summary>
    /// Deactivate rule.
    /// </summary>
    public override void DeactivateRule()
    {
      if (!_IsActive)
        return;

      if(ChannelDisplMode != null)
        ChannelDisplMode.ValueChanged -= new EventHandler(TriggerRule);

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

      // Unlisted LookupIds leave the enabled states unchanged. Offset is editable only in
      // Position/Expansion, DisplCurve only in the two _X cone modes and CollarDiff_X, and
      // DisplConeAngle only in the four ConeDiff modes.
      switch (ChannelDisplMode.LookupId)
      {
      case "Position/Expansion":
        SetParameterEnabled("DisplConeAngle", false);
        SetParameterEnabled("Offset", true);
        SetParameterEnabled("DisplCurve", false);
        break;
        
      case "ConeDiffAminusB_N":
      case "ConeDiffAplusB_N":
        SetParameterEnabled("DisplConeAngle", true);
        SetParameterEnabled("Offset", false);
        SetParameterEnabled("DisplCurve", false);
        break;

      case "ConeDiffAminusB_X":
      case "ConeDiffAplusB_X":
        SetParameterEnabled("DisplConeAngle", true);
        SetParameterEnabled("Offset", false);
        SetParameterEnabled("DisplCurve", true);
        break;

      case "CollarDiff_X":
        SetParameterEnabled("DisplConeAngle", false);
        SetParameterEnabled("Offset", false);
        SetParameterEnabled("DisplCurve", true);
        break;

      }
      return true;
    }

    #endregion
  }
}
