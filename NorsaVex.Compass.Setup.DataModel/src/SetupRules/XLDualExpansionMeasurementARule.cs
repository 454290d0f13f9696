/*
 * Shows, hides, enables and disables the measurement A settings according to the DisplMode of the
 * channel, which is reached as the owner of this rule's owner. Activation looks up that channel
 * parameter and runs the rule once with sender null so the settings match the current mode. It
 * then reruns the rule on every ValueChanged of DisplMode, and deactivation removes that handler.
 * The measurement B rule follows the same pattern on fewer parameters, and
 * XLDualExpansionUpdateMode writes the channel DisplMode that both rules read.
 */
using System;

namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
  /// <summary>
  /// Control Rule depending on the Channel DisplMode.
  /// </summary>
  public class XLDualExpansionMeasurementARule : XLBusinessRule
  {
    #region Fields -----------------------------------------------------------

    /// <summary>
    /// DisplMode of the owning channel, not of the measurement; it is the only input of this rule
    /// and the only parameter it watches.
    /// </summary>
    CLLookupParameter ChannelDisplMode;

    #endregion

    #region Construction and Initializing ------------------------------------

    /// <summary>
    /// Control rule depending on Channel DisplMode.
    /// </summary>
    public XLDualExpansionMeasurementARule()
    {
      ID = "Dual Expansion A Measurement Settings";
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

      // Looked up on _Owner.Owner rather than _Owner, so the rule follows the channel setting; if
      // it is missing the rule becomes inactive without showing a message.
      ChannelDisplMode = GetLookupParameter(_Owner.Owner as CLElementBase, "DisplMode"); 

      if ( ChannelDisplMode == null)
      {
        _IsActive = false;
        return;
      }

      // Runs before the handler is attached, so the first sync uses sender null and the handler
      // only sees later changes.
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

      // A LookupId not listed below leaves every setting as it is. Example: "ConeDiffAplusB_X"
      // shows DisplConeAngle and DisplCurve, enables DisplDirection, DisplacementZeroOffset and
      // Unit, and disables Offset.
      switch (ChannelDisplMode.LookupId)
      {
      case "Position/Expansion":
        SetParameterEnabled("DisplDirection", false);
        SetParameterDisplayed("DisplConeAngle", false);
        SetParameterDisplayed("DisplCurve", false);
        // In Position/Expansion the zero offset is locked and reset to 0.0, so a value entered in
        // a cone or collar mode does not stay in effect; Offset is the editable setting here
        // instead.
        SetParameterEnabled("DisplacementZeroOffset", false);
        SetParameterDouble("DisplacementZeroOffset", 0.0);
        SetParameterEnabled("Offset", true);
        SetParameterEnabled("Unit", false);
        break;
        
      case "ConeDiffAminusB_N":
      case "ConeDiffAplusB_N":
        SetParameterEnabled("DisplDirection", true);
        SetParameterDisplayed("DisplConeAngle", true);
        // The _N modes differ from the _X modes only in keeping DisplCurve hidden.
        SetParameterDisplayed("DisplCurve", false);
        SetParameterEnabled("DisplacementZeroOffset", true);
        SetParameterEnabled("Offset", false);
        SetParameterEnabled("Unit", true);
        break;

      case "ConeDiffAminusB_X":
      case "ConeDiffAplusB_X":
        SetParameterEnabled("DisplDirection", true);
        SetParameterDisplayed("DisplConeAngle", true);
        SetParameterDisplayed("DisplCurve", true);
        SetParameterEnabled("DisplacementZeroOffset", true);
        SetParameterEnabled("Offset", false);
        SetParameterEnabled("Unit", true);
        break;

      case "CollarDiff_X":
        SetParameterEnabled("DisplDirection", true);
        SetParameterDisplayed("DisplConeAngle", false);
        SetParameterDisplayed("DisplCurve", true);
        SetParameterEnabled("DisplacementZeroOffset", true);
        SetParameterEnabled("Offset", false);
        SetParameterEnabled("Unit", true);
        break;

      }

      return true;
    }

    #endregion
  }
}
