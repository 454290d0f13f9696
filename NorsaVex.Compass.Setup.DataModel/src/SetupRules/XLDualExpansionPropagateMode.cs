/*
 * Pushes the channel DisplMode down to the channel SensorType and SensitivityUnit and to the
 * measurement's own DisplMode and Unit. It needs the owner of its owner to be a CLChannel and all
 * four lookup parameters to exist, otherwise it stays inactive. After activation it runs once with
 * sender null and then reruns on each change of the channel DisplMode. XLDualExpansionUpdateMode
 * maps the measurement DisplMode and SensitivityUnit back to the channel DisplMode, so the values
 * written here are the ones that rule reads.
 */
using System;

namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
  /// <summary>
  /// Sets SensitivityUnit and Measurement DisplMode by the Channel DisplMode.
  /// </summary>
  public class XLDualExpansionPropagateMode : XLBusinessRule
  {
    #region Fields -----------------------------------------------------------

    /// <summary>
    /// Channel DisplMode: the input of this rule and the only parameter it watches.
    /// </summary>
    CLLookupParameter ChannelDisplMode;
    /// <summary>
    /// SensorType and SensitivityUnit belong to the channel, while MeasDisplMode is the DisplMode
    /// of this rule's own owner.
    /// </summary>
    CLLookupParameter SensorType;
    CLLookupParameter SensitivityUnit;
    CLLookupParameter MeasDisplMode;
    
    #endregion

    #region Construction and Initializing ------------------------------------

    /// <summary>
    /// Rule to propagate channel DisplMode to measurement objects.
    /// </summary>
    public XLDualExpansionPropagateMode()
    {
      ID = "Dual Expansion Settings by DisplMode";
      Description = "Sets SensitivityUnit and Measurement DisplMode by the Channel DisplMode.";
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

      // If the owner's owner is not a CLChannel no lookup runs, so on a first activation the
      // fields stay null and the check below deactivates the rule.
      var channel = _Owner.Owner as CLChannel;
      if (channel != null)
      {
        ChannelDisplMode = GetLookupParameter(channel, "DisplMode");
        SensorType = GetLookupParameter(channel, "SensorType");
        SensitivityUnit = GetLookupParameter(channel, "SensitivityUnit");
        MeasDisplMode = GetLookupParameter("DisplMode");
      }

      if ( ChannelDisplMode == null || SensorType == null || SensitivityUnit == null || MeasDisplMode == null)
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

      // Each case writes four values. The Position/Expansion and _N modes use the displacement
      // sensor type and SensitivityUnit list with Unit list "TCS ChannelUnit Displ (um)"; the _X
      // and collar modes use the expansion ones. Unlisted LookupIds change nothing.
      switch (ChannelDisplMode.LookupId)
      {
      case "Position/Expansion":
        SetLookupParameter(SensorType, "TCS SensorType Displ-Gen", null);
        SetLookupParameter(MeasDisplMode, null, "Position/Expansion");
        SetLookupParameter(SensitivityUnit, "SensitivityUnit Displacement", true);
        // Unit is addressed by name on this rule's owner and is not among the parameters checked
        // at activation.
        SetLookupParameter("Unit", "TCS ChannelUnit Displ (um)", null);
        break;
        
      // The A-B and A+B modes differ only in the measurement DisplMode written:
      // "ConeDiff_ExpansionA-B" versus "ConeDiff_ExpansionA_B".
      case "ConeDiffAminusB_N":
        SetLookupParameter(SensorType, "TCS SensorType Displ-Gen", null);
        SetLookupParameter(MeasDisplMode, null, "ConeDiff_ExpansionA-B");
        SetLookupParameter(SensitivityUnit, "SensitivityUnit Displacement", true);
        SetLookupParameter("Unit", "TCS ChannelUnit Displ (um)", null);
        break;

      case "ConeDiffAplusB_N":
        SetLookupParameter(SensorType, "TCS SensorType Displ-Gen", null);
        SetLookupParameter(MeasDisplMode, null, "ConeDiff_ExpansionA_B");
        SetLookupParameter(SensitivityUnit, "SensitivityUnit Displacement", true);
        SetLookupParameter("Unit", "TCS ChannelUnit Displ (um)", null);
        break;

      case "ConeDiffAminusB_X":
        SetLookupParameter(SensorType, "TCS SensorType Exp-Gen", null);
        SetLookupParameter(MeasDisplMode, null, "ConeDiff_ExpansionA-B");
        // The expansion modes pass "mV/mV", the string XLDualExpansionUpdateMode compares
        // SensitivityUnit.Val against to pick an _X channel mode. Example: "ConeDiffAminusB_X"
        // writes "ConeDiff_ExpansionA-B" and "mV/mV", from which that rule derives
        // "ConeDiffAminusB_X" again.
        SetLookupParameter(SensitivityUnit, "SensitivityUnit Expansion", "mV/mV", false);
        SetLookupParameter("Unit", "Displacement and eu Unit", null);
        break;

      case "ConeDiffAplusB_X":
        SetLookupParameter(SensorType, "TCS SensorType Exp-Gen", null);
        SetLookupParameter(MeasDisplMode, null, "ConeDiff_ExpansionA_B");
        SetLookupParameter(SensitivityUnit, "SensitivityUnit Expansion", "mV/mV", false);
        SetLookupParameter("Unit", "Displacement and eu Unit", null);
        break;

      case "CollarDiff_X":
        SetLookupParameter(SensorType, "TCS SensorType Exp-Gen", null);
        SetLookupParameter(MeasDisplMode, null, "CollarDifferentialExpansion");
        SetLookupParameter(SensitivityUnit, "SensitivityUnit Expansion", "mV/mV", false);
        SetLookupParameter("Unit", "Displacement and eu Unit", null);
        break;
      }

      return true;
    }

    #endregion
  }
}
