using System;
using System.Collections;
using NorsaVex.Compass.Setup.DataModel.SetupRules;

namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
    /// <summary>
    /// Common limit definitions for the eight monitor channels of the Octo module.
    /// </summary>
    public class XlOctoPhysicalRangeRules : XLPhysicalRangeRules
    {
        
        /// <summary>
        /// Map of Limits for eight MS channels of the Octo.
        /// </summary>
        protected ArrayList OctoLimits = new ArrayList()
        {
            new LimitParams("MS1_Enable", "MS1_DH_Enable", "MS1_DH_LimitValue", "MS1_AH_Enable", "MS1_AH_LimitValue", "MS1_Failsafe_High"),
            new LimitParams("MS2_Enable", "MS2_DH_Enable", "MS2_DH_LimitValue", "MS2_AH_Enable", "MS2_AH_LimitValue", "MS2_Failsafe_High"),
            new LimitParams("MS3_Enable", "MS3_DH_Enable", "MS3_DH_LimitValue", "MS3_AH_Enable", "MS3_AH_LimitValue", "MS3_Failsafe_High"),
            new LimitParams("MS4_Enable", "MS4_DH_Enable", "MS4_DH_LimitValue", "MS4_AH_Enable", "MS4_AH_LimitValue", "MS4_Failsafe_High"),
            new LimitParams("MS5_Enable", "MS5_DH_Enable", "MS5_DH_LimitValue", "MS5_AH_Enable", "MS5_AH_LimitValue", "MS5_Failsafe_High"),
            new LimitParams("MS6_Enable", "MS6_DH_Enable", "MS6_DH_LimitValue", "MS6_AH_Enable", "MS6_AH_LimitValue", "MS6_Failsafe_High"),
            new LimitParams("MS7_Enable", "MS7_DH_Enable", "MS7_DH_LimitValue", "MS7_AH_Enable", "MS7_AH_LimitValue", "MS7_Failsafe_High"),
            new LimitParams("MS8_Enable", "MS8_DH_Enable", "MS8_DH_LimitValue", "MS8_AH_Enable", "MS8_AH_LimitValue", "MS8_Failsafe_High"),
            new LimitParams("UpperScale", "LowerScale"),
            new LimitParams("Hysteresis_High")
        };


        /// <summary>
        /// Ctor.
        /// </summary>
        public XlOctoPhysicalRangeRules()
        {
            ID = "OctoMonitor Limit Rules";
            Description = "Common definitions for all Octo Monitor Rules.";
        }

        /// <summary>
        /// Basic functionality validated on individual rule binding.
        /// </summary>
        public override void ActivateRule()
        {
            // A second activation would resolve everything again, so an active rule returns at
            // once.
            if (_IsActive)
                return;
            base.ActivateRule();
            // The base may refuse activation; the limit references are resolved only when it
            // succeeded.
            if (_IsActive == false)
                return;
            // get the limit params
            foreach (LimitParams lim in OctoLimits)
            {
                // Reused for both lookups, so it is reset each time it is assigned; a danger hit
                // never leaks into the alert slot.
                CLPhysicalParameter limit = null;
                // danger limits
                if (lim.DangerLimitName != null)
                {
                    // The name may be missing from the owner's list or may not be a physical
                    // parameter; either way the cast yields null and the previous reference stays.
                    limit = _Owner.ParameterList[lim.DangerLimitName] as CLPhysicalParameter;
                    if (limit != null)
                        lim.DangerLimitParam = limit;
                }
                // add alert limits
                if (lim.AlertLimitName != null)
                {
                    // The scale pair entry carries its names as danger and alert, so UpperScale
                    // and LowerScale are resolved here like ordinary limits.
                    limit = _Owner.ParameterList[lim.AlertLimitName] as CLPhysicalParameter;
                    if (limit != null)
                        lim.AlertLimitParam = limit;
                }
            }
        }

        /// <summary>
        /// Basic functionality implemented in the base class.
        /// </summary>
        public override void DeactivateRule()
        {
            if (!_IsActive)
                return;
            // clean params
            foreach (LimitParams lim in OctoLimits)
            {
                // References are cleared before the base deactivates, so a later activation starts
                // without stale parameters.
                lim.DangerLimitParam = null;
                lim.AlertLimitParam = null;
            }
            base.DeactivateRule();
        }

        /// <summary>
        /// Basic test.
        /// </summary>
        /// <param name="sender">Event revocable.</param>
        /// <param name="args">Arguments to the event revocable.</param>
        /// <returns>True if successful, false else.</returns>
        public override bool ExecuteRule(object sender, EventArgs args)
        {
            // This class adds no check of its own; derived rules rely on this returning the base
            // result.
            if (base.ExecuteRule(sender, args) == false)
                return false;
            return true;
        }

        /// <summary>
        /// Contains the required parameters for setting a particular limit pair.
        /// </summary>
        /// <remarks>Use the different constructors to load limits you only want to change partly of for danger limits
        /// only. Any limit naming nor supplied will not change anything.</remarks>
        protected class LimitParams
        {
            /// <summary>
            /// Only the names given by the chosen constructor are set; any other name stays null
            /// and the rules skip that part.
            /// </summary>
            public string EnableName;
            public CLLookupParameter EnableParam;
            public string DangerEnableName;
            public CLLookupParameter DangerEnableParam;
            public string DangerLimitName;
            public CLPhysicalParameter DangerLimitParam;
            public string FailsafeName;
            public CLLookupParameter FailsafeParam;
            public string AlertEnableName;
            public CLLookupParameter AlertEnableParam;
            public string AlertLimitName;
            public CLPhysicalParameter AlertLimitParam;

            /// <summary>
            /// Full channel entry: channel enable, danger and alert enable with their limit values,
            /// and the failsafe that follows the danger enable.
            /// </summary>
            public LimitParams(string enableName, string dangerEnableName, string dangerLimitName,
                string alertEnableName, string alertLimitName, string failsafeName)
            {
                EnableName = enableName;
                DangerEnableName = dangerEnableName;
                DangerLimitName = dangerLimitName;
                AlertEnableName = alertEnableName;
                AlertLimitName = alertLimitName;
                FailsafeName = failsafeName;
            }

            /// <summary>
            /// Danger-only entry, as used for Hysteresis_High; it has no enable, so the enable rule
            /// never touches it.
            /// </summary>
            public LimitParams(string dangerLimitName)
            {
                DangerLimitName = dangerLimitName;
            }

            /// <summary>
            /// Pair entry with no enable names; used for the scale values, which only take the
            /// unit.
            /// </summary>
            public LimitParams(string dangerLimitName, string alertLimitName)
            {
                DangerLimitName = dangerLimitName;
                AlertLimitName = alertLimitName;
            }

        }

    }
}
