/*
 * Derives a sensor group from the SensorModel lookup id, then uses that group to set SensorType,
 * the SensitivityUnit list, the Sensitivity value and its enabled state, and, for process sensors,
 * two transfer points. ActivateRule finds the three lookup parameters, records the current model
 * id, runs ExecuteRule once and subscribes TriggerRule to their events. Each run goes
 * findSensorGroup, then setSensorType (only on the first run or on SensorModel events), then
 * setSensitivityUnitList, and finally setSensitivity. OldSensorModel is shared by ActivateRule and
 * setSensitivity; when a SensorModel event arrives and the id has not changed, the Sensitivity
 * value is left alone.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
    public class XLSensorModelRule : XLChannelUnitRules
    {
        CLLookupParameter SensorModel;
        CLLookupParameter SensorType;
        CLLookupParameter SensitivityUnit;

        /// <summary>
        /// Holds the model id for which Sensitivity was last set, or the id seen at activation;
        /// setSensitivity compares against it to skip repeat work.
        /// </summary>
        string OldSensorModel;

        public XLSensorModelRule()
        {
            ID = "SensorModel Rule";
            Description = "Controls all Parameters depending on SensorModel and SensorType.";
        }

        public override void ActivateRule()
        {
            if (_IsActive)
                return;

            base.ActivateRule();

            if (!_IsActive)
                return;

            SensorModel = GetLookupParameter("SensorModel");
            SensorType = GetLookupParameter("SensorType");
            SensitivityUnit = GetLookupParameter("SensitivityUnit");

            // Activation stops only when all three parameters are missing; any one of them is
            // enough to keep the rule active.
            if ((SensorModel == null) && (SensorType == null) && (SensitivityUnit == null))
            {
                _IsActive = false;
                return;
            }

            // SensorModel may be missing even when the check above lets activation continue.
            if (SensorModel != null)
                OldSensorModel = SensorModel.LookupId;

            // The sender is null here, so setSensorType runs and the OldSensorModel skip in
            // setSensitivity does not apply.
            ExecuteRule(null, new EventArgs());

            if (SensorModel != null)
            {
                SensorModel.ValueChanged += TriggerRule;
                SensorModel.Changed += TriggerRule;
            }

            if (SensorType != null)
                SensorType.ValueChanged += TriggerRule;

            if (SensitivityUnit != null)
                SensitivityUnit.ValueChanged += TriggerRule;
        }

        /// <summary>
        /// Removes only the handlers whose parameters were found, which matches what ActivateRule
        /// subscribed.
        /// </summary>
        public override void DeactivateRule()
        {
            if (!_IsActive)
                return;

            if (SensorModel != null)
            {
                SensorModel.ValueChanged -= TriggerRule;
                SensorModel.Changed -= TriggerRule;
            }

            if (SensorType != null)
                SensorType.ValueChanged -= TriggerRule;

            if (SensitivityUnit != null)
                SensitivityUnit.ValueChanged -= TriggerRule;

            base.DeactivateRule();
        }

        /// <summary>
        /// Returns false without changing anything when the base check fails; otherwise it always
        /// returns true.
        /// </summary>
        public override bool ExecuteRule(object sender, EventArgs args)
        {
            if (!base.ExecuteRule(sender, args))
                return false;

            // Used unchanged when SensorModel is missing, so a channel without a model is treated
            // as Generic.
            string sensorGroup = "Generic";

            if (SensorModel != null)
            {
                // A model that is not transferred is reset to "Generic", which findSensorGroup
                // then maps to the Generic group.
                if (!SensorModel.IsTransferred)
                  SensorModel.LookupId = "Generic";

                sensorGroup = findSensorGroup(SensorModel.LookupId);
            }

            ShowProgress(string.Format("Setting Sensor Settings for SensorGroup {0}.", sensorGroup));

          // SensorType is only rewritten on the first run or on SensorModel events, so a change
          // raised by SensorType or SensitivityUnit leaves SensorType as it is.
          if (sender == null || sender==SensorModel)
            setSensorType(sensorGroup);
            // The unit list is refreshed on every run, because the Generic branch of
            // setSensitivityUnitList depends on SensorType, which can change on its own.
            setSensitivityUnitList(sensorGroup);

            setSensitivity(sender, sensorGroup);
            ShowCallbackEnded();

            return true;
        }

        /// <summary>
        /// Maps a model id to a group name, and both a null id and an unlisted id map to "Generic".
        /// Ids ending in R map to the positive DS groups: "SD05x" gives "DS(-8mV)" while "SD05xR"
        /// gives "DS(8mV)". As another example, "AS068" gives "AS(10mV)".
        /// </summary>
        private string findSensorGroup(string SensorModelLookupId)
        {
            if (SensorModelLookupId != null)
            {
                switch (SensorModelLookupId)
                {
                    case ("Generic"):
                        return "Generic";
                    case ("Process"):
                        return "Process";
                    case ("AS247"):
                        return "AS(1000mV)";
                    case ("AS477"):
                        return "AS(500mV)";
                    case ("AS020"):
                    case ("AS022"):
                    case ("AS030"):
                    case ("AS062"):
                    case ("AS063"):
                    case ("AS064"):
                    case ("AS065"):
                    case ("AS070"):
                    case ("AS073"):
                    case ("AS080"):
                    case ("AS667"):
                    case ("AS668"):
                        return "AS(100mV)";
                    case ("AS068"):
                    case ("AS069"):
                    case ("AS079"):
                        return "AS(10mV)";
                    case ("VS066"):
                    case ("VS067"):
                    case ("VS068"):
                    case ("VS069"):
                    case ("VS0168"):
                    case ("VS0169"):
                    case ("VS288"):
                    case ("VS289"):
                        return "VS(100mV-8Hz)";
                    case ("VS077"):
                    case ("VS080"):
                    case ("VS0177"):
                    case ("VS277"):
                        return "VS(75mV-15Hz)";
                    case ("VS079"):
                        return "VS(70mV-15Hz)";
                    case ("SD05x"):
                    case ("DS105x"):
                    case ("DS82x1"):
                    case ("IN08x"):
                    case ("INA08x"):
                    case ("TS08x"):
                        return "DS(-8mV)";
                    case ("SD08x"):
                    case ("SDH15x"):
                    case ("DS82x3"):
                        return "DS(-4mV)";
                    case ("DS82x5"):
                    case ("SD16x"):
                        return "DS(-2mV)";
                    case ("SD05xR"):
                    case ("DS105xR"):
                    case ("DS82x1R"):
                    case ("IN08xR"):
                    case ("INA08xR"):
                    case ("TS08xR"):
                        return "DS(8mV)";
                    case ("SD08xR"):
                    case ("SDH15xR"):
                    case ("DS82x3R"):
                        return "DS(4mV)";
                    case ("DS82x5R"):
                    case ("SD16xR"):
                        return "DS(2mV)";
                }
            }

            return "Generic";
        }

        /// <summary>
        /// Needs both SensorModel and SensorType to be present. Fixed groups lock SensorType by
        /// setting its id and disabling it; Generic only enables it and keeps its id; an unlisted
        /// group changes nothing.
        /// </summary>
        private void setSensorType(string SensorModelGroup)
        {
            if ((SensorModel == null) || (SensorType == null))
                return;
            if (SensorModelGroup != null)
            {
                switch (SensorModelGroup)
                {
                    case ("Process"):
                        SensorType.LookupId = "ProcessSensor";
                        SensorType.IsEnabled = true;
                        break;

                    case ("Generic"):
                        SensorType.IsEnabled = true;
                        break;

                    case ("AS(1000mV)"):
                    case ("AS(500mV)"):
                    case ("AS(100mV)"):
                    case ("AS(10mV)"):
                        SensorType.LookupId = "ACSensor";
                        SensorType.IsEnabled = false;
                        break;

                    case ("VS(100mV-8Hz)"):
                        SensorType.LookupId = "VS-8HzEQSensor";
                        SensorType.IsEnabled = false;
                        break;
                    case ("VS(75mV-15Hz)"):
                    case ("VS(70mV-15Hz)"):
                        SensorType.LookupId = "VS-15HzEQSensor";
                        SensorType.IsEnabled = false;
                        break;
                    case ("DS(-8mV)"):
                    case ("DS(-4mV)"):
                    case ("DS(-2mV)"):
                    case ("DS(8mV)"):
                    case ("DS(4mV)"):
                    case ("DS(2mV)"):
                        SensorType.LookupId = "DisplacementSensor";
                        // DS groups leave SensorType editable only while the SensorModel list in
                        // use is "SensorModel Tacho"; otherwise it stays locked at
                        // DisplacementSensor.
                        SensorType.IsEnabled = SensorModel.LookupName =="SensorModel Tacho"; 
                        break;
                }
            }
        }

        /// <summary>
        /// Changes which list SensitivityUnit offers through LookupName, not the unit that is
        /// selected. The VS and DS groups fall through and keep the current list. In Generic, the
        /// CCS model list takes priority over an ACSensor type, and when neither applies the list
        /// stays as it is.
        /// </summary>
        private void setSensitivityUnitList(string SensorModelGroup)
        {
            if ((SensorType == null) || (SensitivityUnit == null))
                return;
            if (SensorModelGroup != null)
            {
                switch (SensorModelGroup)
                {
                    case ("Generic"):
                       // SensorModel can be missing here, since a missing model also falls
                       // into the Generic group.
                       if((SensorModel != null) && (SensorModel.LookupName=="SensorModel CCS"))
                           SensitivityUnit.LookupName = "SensitivityUnit Acceleration";
                       else if (SensorType.LookupId== "ACSensor")
                            SensitivityUnit.LookupName = "SensitivityUnit Acc-Vel";
                        break;
                    case ("Process"):
                        // Process groups delegate the choice of list to SetProcessSensitivityUnit,
                        // passing it the current type and unit parameters.
                        SetProcessSensitivityUnit(SensorType,SensitivityUnit);
                        break;

                    case ("AS(1000mV)"):
                    case ("AS(500mV)"):
                    case ("AS(100mV)"):
                    case ("AS(10mV)"):
                        SensitivityUnit.LookupName = "SensitivityUnit Acceleration";
                        break;
                }
            }
        }

        /// <summary>
        /// Sensitivity is looked up again on every call; the method stops when it, SensorType or
        /// SensitivityUnit is missing.
        /// </summary>
        private void setSensitivity(object sender, string sensorGroup)
        {
            CLParameterBase Sensitivity = GetParameterBase("Sensitivity");

            if ((SensorType == null) || (SensitivityUnit == null) || (Sensitivity == null))
                return;
            // Example: a SensorModel event while the id is still "AS247" and OldSensorModel is
            // also "AS247" returns here, which keeps the current Sensitivity value and enabled
            // state.
            if ((SensorModel != null) && (sender == SensorModel) && (OldSensorModel == SensorModel.LookupId))
                return;

            if (SensorModel != null)
                OldSensorModel = SensorModel.LookupId;
            // The unit text is copied from SensitivityUnit before a value is chosen, so it is
            // updated even when no case below matches.
            Sensitivity.Unit = SensitivityUnit.Val;

            if (sensorGroup != null)
            {
                switch (sensorGroup)
                {
                    #region Generic
                    // In Generic, Sensitivity is editable and only preset; mV/mV is the one unit
                    // that fixes it at 1.0 and disables it.
                    case ("Generic"):
                        switch (SensitivityUnit.LookupId)
                        {
                            case ("mV/mV"):
                                Sensitivity.IsEnabled = false;
                                Sensitivity.D = 1.0;
                                break;

                            case ("mV/g"):
                                Sensitivity.IsEnabled = true;
                                Sensitivity.D = 100.0;
                                break;

                            case ("mV/m/s2"):
                                Sensitivity.IsEnabled = true;
                                Sensitivity.D = 10.2;
                                break;

                            // Velocity values depend on SensorType, and a type that is not listed
                            // keeps the old value. The in/s figures are the mm/s figures times
                            // 25.4: 100 gives 2540 and 75 gives 1905.
                            case ("mV/mm/s"):
                                Sensitivity.IsEnabled = true;

                                switch (SensorType.LookupId)
                                {
                                    case ("ACSensor"): 
                                        Sensitivity.D = 100.0;
                                        break;
                                    case ("VS-15HzEQSensor"):
                                        Sensitivity.D = 75.0;
                                        break;

                                    case ("VS-8HzEQSensor"):
                                    case ("VS-nEQSensor"):
                                    case ("AC/DCSensor"):
                                        Sensitivity.D = 100.0;
                                        break;
                                }
                                break;

                            case ("mV/in/s"):
                                Sensitivity.IsEnabled = true;

                                switch (SensorType.LookupId)
                                {
                                    case ("ACSensor"):
                                        Sensitivity.D = 2540.0;
                                        break;
                                    case ("VS-15HzEQSensor"):
                                        Sensitivity.D = 1905.0;
                                        break;

                                    case ("VS-8HzEQSensor"):
                                    case ("VS-nEQSensor"):
                                    case ("AC/DCSensor"):
                                        Sensitivity.D = 2540.0;
                                        break;
                                }
                                break;

                            case ("mV/um"):
                                Sensitivity.IsEnabled = true;
                                Sensitivity.D = -8.0;
                                break;

                            case ("mV/mm"):
                            case ("mV/in"):
                                Sensitivity.IsEnabled = true;
                                Sensitivity.D = -8000.0;
                                break;

                            case ("mV/mil"):
                                Sensitivity.IsEnabled = true;
                                Sensitivity.D = -200.0;
                                break;

                            // Any other unit leaves the current value and only enables editing.
                            default:
                                Sensitivity.IsEnabled = true;
                                break;
                        }
                        break;
                    #endregion

                    #region Process Sensor
                    // Process sensors get the transfer points 2 mapped to 20 and 10 mapped to 100,
                    // together with a sensitivity of 100, and stay editable.
                    case ("Process"):
                        Sensitivity.IsEnabled = true;
                        SetParameterDouble("Transfer_Input1", 2.0);
                        SetParameterDouble("Transfer_Output1", 20.0);
                        SetParameterDouble("Transfer_Input2", 10.0);
                        SetParameterDouble("Transfer_Output2", 100.0);
                        Sensitivity.D = 100.0;
                        break;
                    #endregion

                    #region EarthQuake Sensors
                    // AS groups lock Sensitivity and set it by unit; the mV/m/s2 value is about
                    // the mV/g value divided by 9.8, so 1000 gives 102. A unit that is not listed
                    // leaves the value unchanged.
                    case ("AS(1000mV)"):
                        Sensitivity.IsEnabled = false;
                        switch (SensitivityUnit.LookupId)
                        {
                            case ("mV/g"):
                                Sensitivity.D = 1000.0;
                                break;
                            case ("mV/m/s2"):
                                Sensitivity.D = 102.0;
                                break;
                        }
                        break;

                    case ("AS(500mV)"):
                        Sensitivity.IsEnabled = false;
                        switch (SensitivityUnit.LookupId)
                        {
                            case ("mV/g"):
                                Sensitivity.D = 500.0;
                                break;
                            case ("mV/m/s2"):
                                Sensitivity.D = 51.0;
                                break;
                        }
                        break;

                    case ("AS(100mV)"):
                        Sensitivity.IsEnabled = false;
                        switch (SensitivityUnit.LookupId)
                        {
                            case ("mV/g"):
                                Sensitivity.D = 100.0;
                                break;
                            case ("mV/m/s2"):
                                Sensitivity.D = 10.2;
                                break;
                        }
                        break;

                    case ("AS(10mV)"):
                        Sensitivity.IsEnabled = false;
                        switch (SensitivityUnit.LookupId)
                        {
                            case ("mV/g"):
                                Sensitivity.D = 10.0;
                                break;
                            case ("mV/m/s2"):
                                Sensitivity.D = 1.02;
                                break;
                        }
                        break;

                    // VS groups lock Sensitivity; the in/s value is 25.4 times the mm/s value, so
                    // 100 mV/mm/s becomes 2540 mV/in/s.
                    case ("VS(100mV-8Hz)"):
                        Sensitivity.IsEnabled = false;
                        switch (SensitivityUnit.LookupId)
                        {
                            case ("mV/mm/s"):
                                Sensitivity.D = 100.0;
                                break;
                            case ("mV/in/s"):
                                Sensitivity.D = 2540.0;
                                break;
                        }
                        break;

                    case ("VS(75mV-15Hz)"):
                        Sensitivity.IsEnabled = false;
                        switch (SensitivityUnit.LookupId)
                        {
                            case ("mV/mm/s"):
                                Sensitivity.D = 75.0;
                                break;
                            case ("mV/in/s"):
                                Sensitivity.D = 1905.0;
                                break;
                        }
                        break;

                    case ("VS(70mV-15Hz)"):
                        Sensitivity.IsEnabled = false;
                        switch (SensitivityUnit.LookupId)
                        {
                            case ("mV/mm/s"):
                                Sensitivity.D = 70.0;
                                break;
                            case ("mV/in/s"):
                                Sensitivity.D = 1780.0;
                                break;
                        }
                        break;
                    #endregion

                    #region DisplacementSensors
                    // DS groups lock Sensitivity, and the sign follows the group. For example, -8
                    // mV/um becomes -8000 mV/mm, and mV/mV is always 1.0.
                    case ("DS(-8mV)"):
                        Sensitivity.IsEnabled = false;
                        switch (SensitivityUnit.LookupId)
                        {
                            case ("mV/um"):
                                Sensitivity.D = -8.0;
                                break;
                            case ("mV/mm"):
                                Sensitivity.D = -8000.0;
                                break;
                            case ("mV/mil"):
                                Sensitivity.D = -200.0;
                                break;
                            case ("mV/mV"):
                                Sensitivity.D = 1.0;
                                break;
                        }
                        break;

                    case ("DS(-4mV)"):
                        Sensitivity.IsEnabled = false;
                        switch (SensitivityUnit.LookupId)
                        {
                            case ("mV/um"):
                                Sensitivity.D = -4.0;
                                break;
                            case ("mV/mm"):
                                Sensitivity.D = -4000.0;
                                break;
                            case ("mV/mil"):
                                Sensitivity.D = -100.0;
                                break;
                            case ("mV/mV"):
                                Sensitivity.D = 1.0;
                                break;
                        }
                        break;

                    case ("DS(-2mV)"):
                        Sensitivity.IsEnabled = false;
                        switch (SensitivityUnit.LookupId)
                        {
                            case ("mV/um"):
                                Sensitivity.D = -2.0;
                                break;
                            case ("mV/mm"):
                                Sensitivity.D = -2000.0;
                                break;
                            case ("mV/mil"):
                                Sensitivity.D = -50.0;
                                break;
                            case ("mV/mV"):
                                Sensitivity.D = 1.0;
                                break;
                        }
                        break;

                    // The R groups use the same magnitudes as their negative counterparts, but
                    // with a positive sign.
                    case ("DS(8mV)"):
                        Sensitivity.IsEnabled = false;
                        switch (SensitivityUnit.LookupId)
                        {
                            case ("mV/um"):
                                Sensitivity.D = 8.0;
                                break;
                            case ("mV/mm"):
                                Sensitivity.D = 8000.0;
                                break;
                            case ("mV/mil"):
                                Sensitivity.D = 200.0;
                                break;
                            case ("mV/mV"):
                                Sensitivity.D = 1.0;
                                break;
                        }
                        break;

                    case ("DS(4mV)"):
                        Sensitivity.IsEnabled = false;
                        switch (SensitivityUnit.LookupId)
                        {
                            case ("mV/um"):
                                Sensitivity.D = 4.0;
                                break;
                            case ("mV/mm"):
                                Sensitivity.D = 4000.0;
                                break;
                            case ("mV/mil"):
                                Sensitivity.D = 100.0;
                                break;
                            case ("mV/mV"):
                                Sensitivity.D = 1.0;
                                break;
                        }
                        break;

                    case ("DS(2mV)"):
                        Sensitivity.IsEnabled = false;
                        switch (SensitivityUnit.LookupId)
                        {
                            case ("mV/um"):
                                Sensitivity.D = 2.0;
                                break;
                            case ("mV/mm"):
                                Sensitivity.D = 2000.0;
                                break;
                            case ("mV/mil"):
                                Sensitivity.D = 50.0;
                                break;
                            case ("mV/mV"):
                                Sensitivity.D = 1.0;
                                break;
                        }
                        break;
                    #endregion
                }
            }
        }
    }
}
