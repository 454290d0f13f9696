/*
 * Chooses the lookup list, and in some cases also passes a unit, for the channel Unit parameter
 * from the SensitivityUnit, the SensorType and the MainChannelTask. Activation requires
 * MainChannelTask, SensorType and SensitivityUnit, runs the rule once with sender null, and then
 * reruns it when any of those three changes. The outer switch picks a group by SensitivityUnit;
 * the mV/mV and displacement groups then refine by MainChannelTask, and the per-unit group hands
 * off to SetProcessChannelUnit from the XLChannelUnitRules base.
 */
using System;

namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
  /// <summary>
  /// Sets the ChannelUnit LookupList depending on the SensitivityUnit, SensorType and MainChannelTask.
  /// </summary>
  public class XLPropagateVariableSensitivityUnit : XLChannelUnitRules
  {
    #region Fields -----------------------------------------------------------

    /// <summary>
    /// A parameter of another type is cast to null here and blocks activation.
    /// </summary>
    private CLChannelTaskReferenceParameter MainChannelTask;
    private CLLookupParameter SensorType;
    private CLLookupParameter SensitivityUnit;
    /// <summary>
    /// Only written by this rule: it is not checked at activation and has no change handler.
    /// </summary>
    private CLLookupParameter ChannelUnit;

    #endregion

    #region Construction and Initializing ------------------------------------

    /// <summary>
    /// Rule to propagate the SensitivityUnit to the ChannelUnit.
    /// </summary>
    public XLPropagateVariableSensitivityUnit()
    {
      ID = "Propagate Variable SensitivityUnit to ChannelUnit";
      Description = "Sets the ChannelUnit LookupList depending on MainChannelTask and SensitivityUnit (and SensorType).";
    }

    /// <summary>
    /// Activate rule.
    /// </summary>
    public override void ActivateRule()
    {
      if (_IsActive)
        return;

      base.ActivateRule();
      if (!_IsActive)
        return;

      MainChannelTask = GetParameterBase("MainChannelTask") as CLChannelTaskReferenceParameter;
      SensorType = GetLookupParameter("SensorType");
      SensitivityUnit = GetLookupParameter("SensitivityUnit");
      ChannelUnit = GetLookupParameter("Unit");

      // ChannelUnit is not part of this check, so the rule activates even when Unit was not found.
      if (MainChannelTask == null || SensorType == null || SensitivityUnit == null)
      {
        _IsActive = false;
        return;
      }

      ExecuteRule(null, EventArgs.Empty);

      MainChannelTask.ValueChanged += new EventHandler(TriggerRule);
      SensorType.ValueChanged += new EventHandler(TriggerRule);
      SensitivityUnit.ValueChanged += new EventHandler(TriggerRule);
    }

    /// <summary>
    /// Deactivate rule.
    /// </summary>
    public override void DeactivateRule()
    {
      if (!_IsActive)
        return;

      if (MainChannelTask != null)
        MainChannelTask.ValueChanged -= new EventHandler(TriggerRule);
      if (SensorType != null)
        SensorType.ValueChanged -= new EventHandler(TriggerRule);
      if (SensitivityUnit != null)
        SensitivityUnit.ValueChanged -= new EventHandler(TriggerRule);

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

      // Unlisted SensitivityUnit values fall through without changes, yet ShowCallbackEnded still
      // runs.
      switch (SensitivityUnit.LookupId)
      {
      case "mV/g":
      case "mV/m/s2":
        // Only SensorType "AC/DCSensor" gets "ChannelUnit Acc"; every other SensorType, for
        // example with "mV/g", gets "ChannelUnit Acc-Vel". The velocity case below follows the
        // same split.
        if (SensorType.LookupId == "AC/DCSensor")
          this.SetLookupParameter(ChannelUnit, "ChannelUnit Acc", true);
        else
          this.SetLookupParameter(ChannelUnit, "ChannelUnit Acc-Vel", true);
        break;

      case "mV/mm/s":
      case "mV/in/s":
        if (SensorType.LookupId == "AC/DCSensor")
          this.SetLookupParameter(ChannelUnit, "ChannelUnit Vel", true);
        else
          this.SetLookupParameter(ChannelUnit, "ChannelUnit Vel-Displ", true);
        break;

      case "mV/mV":
        // A null task or a task not listed leaves ChannelUnit unchanged. Example:
        // "TachoVariableMS" gives list "TCS ChannelUnit Volt" with "V" passed, while
        // "RelativeExpansionB" gives the same list with "mV".
        var lookupId = MainChannelTask.LookupId;
        if(lookupId != null)
          switch (lookupId)
          {
          case "RelativeExpansionA":
          case "RelativeExpansionB":
            this.SetLookupParameter(ChannelUnit, "TCS ChannelUnit Volt", "mV", false);
            break;

          case "TachoVariable":
          case "TachoVariableSL":
          case "TachoVariableMS":
            this.SetLookupParameter(ChannelUnit, "TCS ChannelUnit Volt", "V", false);
            break;
          }
        break;

      case "mV/mm":
      case "mV/um":
      case "mV/in":
      case "mV/mil":
      case "uA/mm":
      case "uA/um":
      case "uA/in":
      case "uA/mil":
        // lookupId was declared in the mV/mV section; all sections of a switch share one scope, so
        // this only assigns it.
        lookupId = MainChannelTask.LookupId;
        if (lookupId != null)
          switch (lookupId)
          {
          // EmptyChannel is the only displacement task that also passes a unit, "mm", with its
          // list.
          case "EmptyChannel":
            this.SetLookupParameter(ChannelUnit, "TCS ChannelUnit Displ (mm)", "mm", true);
            break;
          // Example: SensitivityUnit "uA/mil" with task "AxialPosition" selects "TCS ChannelUnit
          // Displ (um)".
          case "AxialPosition":
          case "RelativeExpansionA":
          case "RelativeExpansionB":
            this.SetLookupParameter(ChannelUnit, "TCS ChannelUnit Displ (um)", true);
            break;

          // All twelve shaft and case tasks share the "ChannelUnit Displ small" list.
          case "Single_Shaft_ISO":
          case "Dual_Shaft_ISO_A":
          case "Dual_Shaft_ISO_B":
          case "Single_Shaft_Var":
          case "Dual_Shaft_Var_A":
          case "Dual_Shaft_Var_B":
          case "Single_Case_ISO":
          case "Dual_Case_ISO_A":
          case "Dual_Case_ISO_B":
          case "Single_Case_Var":
          case "Dual_Case_Var_A":
          case "Dual_Case_Var_B":
            this.SetLookupParameter(ChannelUnit, "ChannelUnit Displ small", true);
            break;
          }
        break;

      case "mV/Unit":
      case "uA/Unit":
        // Per-unit sensitivities leave the choice to SetProcessChannelUnit in the base class,
        // which receives SensorType and ChannelUnit.
        SetProcessChannelUnit(SensorType, ChannelUnit);
        break;
      }

      ShowCallbackEnded();

      return true;
    }

    #endregion
  }
}
