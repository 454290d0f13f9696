/*
 * Supplies default measurement settings from two static lookup tables and writes them into a
 * measurement's parameters. LimitValues maps a value key to a set of scale, danger, alert,
 * reference, hysteresis and deadband numbers. LimitDefinitions maps a measurement key to a
 * description, a unit and detector lookup choice, and one of those value sets. SetLimitDefaults
 * and SetAdaptedLimitDefaults take a definition key and resolve it through FindLimitDefaults,
 * doing nothing when the key is unknown. Both write the unit first and then read it back, so every
 * numeric value is stored in the unit the lookup actually took.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;

using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
    /// <summary>
    /// Base rule holding the default tables and the methods that copy one table entry into the
    /// owning measurement's parameters; _Owner must be the measurement type each method casts it
    /// to.
    /// </summary>
    public class XLMeasurementDefaultRules : XLBusinessRule
    {
        public XLMeasurementDefaultRules()
        {
            ID = "All Measurement Default Definitions (This is a basic rule)";
            Description = "Base class for all measurement types";
        }

        /// <summary>
        /// One set of limit numbers: a high and a low value each for scale, danger and alert, plus
        /// a reference, hysteresis and deadband shared by both sides. Hint is matched by
        /// SetLimitDefaults against ":below:" and ":above:".
        /// </summary>
        protected class LimitValue
        {
            public double ScaleHigh;
            public double DangerHigh;
            public double AlertHigh;

            public double ScaleLow;
            public double DangerLow;
            public double AlertLow;

            public double Reference;
            public double Hysteresis;
            public double Deadband;

            public string Hint;

            /// <summary>
            /// Shared by the other two constructors; turns a null hint into an empty string, so
            /// Hint.Contains can be called later without a null check.
            /// </summary>
            public LimitValue(double reference, double hysteresis, double deadband, string hint = null)
            {
                Reference = reference;
                Hysteresis = hysteresis;
                Deadband = deadband;
                Hint = hint ?? string.Empty;
            }

            /// <summary>
            /// Symmetric form: each low value is the negated high one, so scale 20, danger 11,
            /// alert 7.1 gives lows of -20, -11 and -7.1.
            /// </summary>
            public LimitValue(double scale, double danger, double alert, double reference,
                double hysteresis, double deadband, string hint = null)
                : this(reference, hysteresis, deadband, hint)
            {
                ScaleHigh = scale;
                DangerHigh = danger;
                AlertHigh = alert;
                ScaleLow = -scale;
                DangerLow = -danger;
                AlertLow = -alert;
            }

            /// <summary>
            /// Asymmetric form with every limit given; the argument order runs from the top of the
            /// range down (scale high, scale low, danger high, alert high, reference, alert low,
            /// danger low), then hysteresis, deadband and hint.
            /// </summary>
            public LimitValue(double scaleHigh, double scaleLow,
                double dangerHigh, double alertHigh,
                double reference,
                double alertLow, double dangerLow,
                double hysteresis, double deadband, string hint = null)
                : this(reference, hysteresis, deadband, hint)
            {
                ScaleHigh = scaleHigh;
                DangerHigh = dangerHigh;
                AlertHigh = alertHigh;
                ScaleLow = scaleLow;
                DangerLow = dangerLow;
                AlertLow = alertLow;
            }
        }

        /// <summary>
        /// One measurement's defaults: an optional description, the lookup list and entry for the
        /// unit and for the detector (any of them may be null), and the limit numbers.
        /// </summary>
        protected class LimitDefinition
        {
            public string Description;
            public string UnitList;
            public string Unit;
            public string DetectorList;
            public string Detector;
            public LimitValue Limit;

            public LimitDefinition(string description,
                string unitList, string unit, string detectorList, string detector,
                double scale, double danger, double alert,
                double reference, double hysteresis, double deadband)
            {
                Description = description;
                UnitList = unitList;
                Unit = unit;
                DetectorList = detectorList;
                Detector = detector;
                // Numeric rows always use the symmetric limit form with no hint, so they never
                // trigger the low-limit switch in SetLimitDefaults.
                Limit = new LimitValue(scale, danger, alert, reference, hysteresis, deadband, null);
            }

            /// <summary>
            /// Named form: the last argument is a key into LimitValues rather than a set of
            /// numbers.
            /// </summary>
            public LimitDefinition(string description,
                string unitList, string unit, string detectorList, string detector,
                string upper)
            {
                Description = description;
                UnitList = unitList;
                Unit = unit;
                DetectorList = detectorList;
                Detector = detector;
                // A key missing from LimitValues throws KeyNotFoundException here, and because
                // this runs while the static tables are built, the failure surfaces as a
                // TypeInitializationException on first use of the class. LimitValue is a class, so
                // every definition naming the same key shares one instance, and a change to it
                // would show up in all of them.
                Limit = LimitValues[upper];
            }
        }

        /// <summary>
        /// Rows with seven values use the symmetric constructor in the column order of the comment
        /// below. Rows with ten values use the asymmetric one, which reads scale high, scale low,
        /// danger high, alert high, reference, alert low, danger low, hysteresis, deadband and
        /// hint. For example, "mm:AG" gives scale 50 to 0, danger high 26, alert high 23, reference
        /// 20, alert low 17, danger low 14, hysteresis 1 and deadband 0.5. This table must be
        /// declared above LimitDefinitions, because static initializers run in text order and
        /// LimitDefinitions reads from it.
        /// </summary>
        protected static Dictionary<string, LimitValue> LimitValues = new Dictionary<string, LimitValue>
        {
            /* scale, danger, alert, ref, hysteresis, dead, hint */
            { "g:Vib",    new LimitValue(   20.0,          11.0,    7.10,  2.00, 0.10, 0.10, null) },
            { "um:Vib",   new LimitValue(  200.0,         150.0,  125.00, 20.00, 10.00, 2.00, null) },
            { "mm:A01",   new LimitValue(    1.0,          0.55,   0.45,  0.00, 0.25, 0.02, null) },
            { "mm:A03",   new LimitValue(    1.0,          0.55,   0.45,  0.00, 0.05, 0.02, null) },
            { "um:Ax",    new LimitValue( 1000.0,         550.0,  450.00, 100.00, 10.0, 20.0, null) },
            { "um:A04",   new LimitValue( 1000.0,         500.0,  250.00, 100.00,  25.0, 20.0, null) },
            
            { "eu:A05:1DC", new LimitValue(  200.0,  -200.0,  60.0,   25.0,   5.0, -25.0,  -60.0, 10.00, 1.00, null) },
            { "eu:A05:2DC", new LimitValue(   10.0,   -10.0,   5.0,    3.0,   5.0,   0.0,    0.0,  0.10, 1.00, ":below:") },
            { "um:Vim",   new LimitValue(  200.0,         125.0,   90.0, 9.0, 20.0, 2.0, null) },
            { "rpm:Spd",  new LimitValue( 5000.0,           0.0, 3100.0, 3050.0, 1500.0, 100.0, 30.0, 10.0, 10.0, null) },

            { "in:AG",    new LimitValue(    2.0,   0.0,    1.04,    0.92,    0.80,   0.68,   0.56,   0.02,  0.01, ":below:") },
            { "mils:AG",  new LimitValue( 2000.0,   0.0, 1040.0,  920.0,  800.0,  680.0,  560.0,  20.00, 10.0, ":below:") },
            { "mm:AG",    new LimitValue(   50.0,   0.0,   26.0,   23.0,   20.0,   17.0,   14.0,   1.00, 0.50, ":below:") },
            { "um:AG",    new LimitValue(50000.0,   0.0,26000.0,23000.0,20000.0,17000.0,14000.0,1000.00, 500.0, ":below:") },
            { "Tesla:MF", new LimitValue(    2.0,   0.0,  1.30,  1.10,  1.00,  0.90,  0.70,  0.04,  0.02, ":below:") },
            { "DegC:RT",  new LimitValue(  200.0, -200.0, 60.0,  55.0,  50.0,   15.0,  10.0,  2.00,  1.00, ":above:") },
            { "DegF:RT",  new LimitValue(  392.0, -328.0,140.0, 131.0, 122.0,   59.0,  50.0,  3.60,  1.80, ":above:") },
            { "Kelvin:RT",new LimitValue(  473.0,   73.0,333.0, 328.0, 323.0,  288.0, 283.0,   2.00,  1.00, ":above:") },
            { "in:RG",    new LimitValue(    0.2,   0.0,  0.096, 0.088, 0.080, 0.072, 0.064, 0.01,  0.01, ":below:") },
            { "mils:RG",  new LimitValue(  200.0,   0.0, 96.00, 88.00, 80.00, 72.00, 64.00, 10.00, 10.00, ":below:") },
            { "mm:RG",    new LimitValue(    5.0,   0.0, 2.40,  2.20,  2.00,  1.80,  1.60,  0.25,  0.25, ":below:") },
            { "um:RG",    new LimitValue( 5000.0,   0.0,2400.0,2200.0,2000.0,1800.0,1600.0,250.00,250.00, ":below:") },
            { "Deg:cm",   new LimitValue(  360.0,-360.0,  90.0,  45.0,   0.0,   -45.0, -90.0,  2.00, 1.00, null) },
        };


        /// <summary>
        /// Keys pair a prefix with a measurement kind, sometimes followed by a unit. Rows ending in
        /// a string take their numbers from LimitValues; rows ending in six numbers build a
        /// symmetric LimitValue in place. For example, "A01:DualExpansion" gives scale ±1000,
        /// danger ±550, alert ±450, reference 0, hysteresis 250 and deadband 20. Null entries leave
        /// the matching lookup to whatever SetLookupParameter does with null, and a null
        /// description leaves the Description parameter unchanged.
        /// </summary>
        protected static Dictionary<string, LimitDefinition> LimitDefinitions = new Dictionary<string, LimitDefinition>
        {
            /* Description, UnitTag, Unit, DetectorTag, Detector, Upper Value */
            { "Std:ProcessInput", new LimitDefinition("Process Value",                                      
                "Unit Process FreeEntry", null, null, null, 
                "um:Vib")  },
            { "A05:ProcessInput:1DC", new LimitDefinition("Process Value",                                      
                "Unit Process FreeEntry", null, null, null, 
                "eu:A05:1DC")  },
            { "A05:ProcessInput:2DC", new LimitDefinition("Process Value",                                      
                "Unit Process FreeEntry", null, null, null, 
                "eu:A05:2DC")  },
            { "Std:AirGapSensor", new LimitDefinition("Air Gap Value",                                      
                "Hydro ChannelUnit AirGap", null, null, null,
                "mm:AG") },
            { "Std:MagneticFlux", new LimitDefinition("Magnetic Flux",                                      
                "Hydro ChannelUnit MagneticFlux", null, null, null, 
                "Tesla:MF") },
            { "Std:RotorTemp", new LimitDefinition("Rotor Temp.",                                      
                "Hydro ChannelUnit Temperature", null, null, null, 
                "DegC:RT") },
            { "Std:RunnerGap", new LimitDefinition("Runner Gap",                                      
                "Hydro ChannelUnit AirGap", null, null, null, 
                "mm:RG") },


            /* Description, UnitTag, Unit, DetectorTag, Detector, Upper Value */
            { "cm:AirGapSensor:in",   new LimitDefinition("Air Gap Value",
                "Hydro ChannelUnit", "in", null, null,                                      
                "in:AG") },
            { "cm:AirGapSensor:mm",   new LimitDefinition("Air Gap Value",                                      
                "Hydro ChannelUnit", "mm", null, null, 
                "mm:AG") },
            { "cm:AirGapSensor:mils", new LimitDefinition("Air Gap Value",                                      
                "Hydro ChannelUnit", "mils", null, null, 
                "mils:AG") },
            { "cm:AirGapSensor:um",   new LimitDefinition("Air Gap Value",                                      
                "Hydro ChannelUnit", "um", null, null, 
                "um:AG") },
            { "cm:MagneticFlux:Tesla",new LimitDefinition("Magnetic Flux",                                      
                "Hydro ChannelUnit", "T", null, null, 
                "Tesla:MF") },
            { "cm:RotorTemp:DegC",    new LimitDefinition("Rotor Temp.",                                      
                "Hydro ChannelUnit", "DegC", null, null, 
                "DegC:RT") },
            { "cm:RotorTemp:DegF",    new LimitDefinition("Rotor Temp.",                                      
                "Hydro ChannelUnit", "DegF", null, null, 
                "DegF:RT") },
            { "cm:RotorTemp:Kelvin",  new LimitDefinition("Rotor Temp.",                                      
                "Hydro ChannelUnit", "Kelvin", null, null, 
                "Kelvin:RT") },
            { "cm:RunnerGap:in",      new LimitDefinition("Runner Gap",                                      
                "Hydro ChannelUnit", "in", null, null, 
                "in:RG") },
            { "cm:RunnerGap:mils",    new LimitDefinition("Runner Gap",                                      
                "Hydro ChannelUnit", "mils", null, null, 
                "mils:RG") },
            { "cm:RunnerGap:mm",      new LimitDefinition("Runner Gap",                                      
                "Hydro ChannelUnit", "mm", null, null, 
                "mm:RG") },
            { "cm:RunnerGap:um",      new LimitDefinition("Runner Gap",                                      
                "Hydro ChannelUnit", "um", null, null, 
                "um:RG") },
            { "cm:PhaseValues",    new LimitDefinition(null,                                      
                "Hydro ChannelUnit", "Deg", null, null, 
                "Deg:cm") },

            /* Description, UnitTag, Unit, DetectorTag, Detector, Scale, Danger, Alert, Reference, Hysteresis, Deadband */
            { "A01:EmptyVibration",    new LimitDefinition("Broadband Vibration",                                  
                "TCS ChannelUnit", "um", "Generic Detector", "RMS", 
                "um:Vib") },
            { "A01:GenericVibration",  new LimitDefinition(null,                                  
                "TCS ChannelUnit", "g", "Generic Detector", null, 
                "g:Vib") },
            { "A01:Dual_Shaft_ISO_A",  new LimitDefinition(null,                                      
                "TCS ChannelUnit", "µm", "Detector Dual Vib A", "Smax", 
                "um:Vib") },
            { "A03:Dual_Shaft_ISO_A",  new LimitDefinition(null,                                      
                "TCS ChannelUnit", "µm", "Detector Dual Vib A", "Peak", 
                "um:Vib") },
            { "A01:Dual_Shaft_ISO_B",  new LimitDefinition(null,                                      
                null, "um", "Detector Dual Vib B", "RMS", 
                "um:Vib") },
            { "A03:Dual_Shaft_ISO_B",  new LimitDefinition(null,                                      
                null, "um", "Detector Dual Vib B", "Peak", 
                "um:Vib") },
            { "A01:Dual_Case_ISO_A",   new LimitDefinition(null,                                      
                "TCS ChannelUnit", "g", "Detector Dual Vib A", "Smax", 
                "g:Vib") },
            { "A03:Dual_Case_ISO_A",   new LimitDefinition(null,                                      
                "TCS ChannelUnit", "g", "Detector Dual Vib A", "Peak", 
                "g:Vib") },
            { "A01:Dual_Case_ISO_B",   new LimitDefinition(null,                                      
                "TCS ChannelUnit", "g", "Detector Dual Vib B", "RMS", 
                "g:Vib") },
            { "A03:Dual_Case_ISO_B",   new LimitDefinition(null,                                      
                "TCS ChannelUnit", "g", "Detector Dual Vib B", "Peak", 
                "g:Vib") },
            { "A01:Single_Case_Var",   new LimitDefinition(null,                                      
                null, "g", "DetectorType Single", "RMS", 
                "g:Vib") },
            { "A01:Single_Shaft_Var",  new LimitDefinition(null,                                      
                null, "um", "DetectorType Single", "RMS", 
                "um:Vib") },

     
            { "A01:Harmonics_S",       new LimitDefinition(null,                                      
                "RDA Unit Displ", "um", null, "Peak-Peak", 
                "um:Vib") },
            { "A03:Harmonics_S",       new LimitDefinition(null,                                      
                "RDA Unit Displ", "um", null, "Peak", 
                "um:Vib") },
            { "A01:Harmonics_C",       new LimitDefinition(null,                                      
                "RDA Unit Acc-Vel-Displ", "g", null, "Peak-Peak", 
                "g:Vib") },
            { "A03:Harmonics_C",       new LimitDefinition(null,                                      
                "RDA Unit Acc-Vel-Displ", "g", null, "Peak", 
                "g:Vib") },
            { "A01:AxialPosition",     new LimitDefinition(null,                                      
                null, "mm", null, null, 
                "mm:A01") },
            { "A03:AxialPosition",     new LimitDefinition(null,                                      
                null, "mm", null, null, 
                "mm:A03") },
            { "A01:DualExpansion",     new LimitDefinition(null,                                      
                null, "um", null, null, 
                1000.0, 550.0, 450.0, 0.0, 250.0, 20.0) },

            /* Description, UnitTag, Unit, DetectorTag, Detector, Upper Value */
            { "A04:EmptyVibration",    new LimitDefinition("Broadband Vibration",                                  
                "TCS ChannelUnit", "um", "Generic Detector", "RMS", 
                "um:Vib") },
            { "A04:GenericVibration",  new LimitDefinition(null,                                  
                "TCS ChannelUnit", "g", "Generic Detector", null, 
                "g:Vib") },
        { "A04:Dual_Shaft_A",      new LimitDefinition(null,                                      
                "TCS ChannelUnit", "um", "DetectorType Dual", null, 
                "um:Vib") },
            { "A04:Dual_Shaft_B",      new LimitDefinition(null,                                      
                null, "um", "Detector Dual Vib B", null, 
                "um:Vib") },
            { "A04:Single_Shaft",      new LimitDefinition(null,                                      
                null, "um", "Detector Dual Vib B", null, 
                "um:Vib") },
            { "A04:Dual_Case_A",       new LimitDefinition(null,                                      
                null, "g", "DetectorType Dual", null, 
                "g:Vib") },
            { "A04:Dual_Case_B",       new LimitDefinition(null,                                      
                null, "g", "Detector Dual Vib B", null, 
                "g:Vib") },
            { "A04:Single_Case",       new LimitDefinition(null,                                      
                null, "g", "DetectorType Single", null, 
                "g:Vib") },
            { "A04:Single_Case_Default",       new LimitDefinition(null,                                      
                null, "mm/s", "DetectorType Single", null, 
                "g:Vib") },

            { "A04:Harmonics_Shaft",   new LimitDefinition(null,                                      
                "RDA Unit Displ", "um", null, "Peak-Peak", 
                "um:Vib") },
            { "A04:Harmonics_Case",    new LimitDefinition(null,                                      
                "RDA Unit Acc-Vel-Displ", "g", null, "Peak-Peak", 
                "g:Vib") },
            { "A04:HarmonicsPhase",    new LimitDefinition(null,                                      
                null, null, null, null, 
                180.0, 90.0, 45.0, 0.0, 0.1, 5.0) },

            { "A04:AxialPosition",     new LimitDefinition("Thrust",                                  
                null, "um", null, null, 
                "um:A04") },
            { "A04:DualExpansion",     new LimitDefinition("Expansion",                                  
                null, "um", null, null, 
                1000.0, 550.0, 450.0, 0.0, 100.0, 20.0) },
            { "A04:Eccentricity",     new LimitDefinition("Eccentricity",                                  
                null, "um", null, null, 
                "um:Vim") },
            { "A04:Tachometer",        new LimitDefinition("Rotational Speed",                                  
                null, "rpm", null, null, 
                "rpm:Spd") },

            { "A07:EmptyGenericDC",    new LimitDefinition(null,                                      
                "TCS ChannelUnit Displ (um)", "um", null, null, 
                "um:Vib") },
            { "A07:GenericDC",         new LimitDefinition(null,                                      
                "TCS ChannelUnit Displ (um)", "um", null, null, 
                "um:Ax") },
            { "A07:AxialPosition",     new LimitDefinition("Axial Position",                                  
                "TCS ChannelUnit Displ (um)", "um", null, null, 
                "um:Ax") },
            { "A07:ProcessInput",      new LimitDefinition("Process Value",                                  
                "Unit Process FreeEntry", null, null, null, 
                "um:Vib") },
            { "A07:AirGapSensor",      new LimitDefinition("Air Gap Value",                                  
                "Unit Process FreeEntry", null, null, null, 
                "mm:AG") },
            { "A07:MagneticFlux",      new LimitDefinition("Magnetic Flux",                                  
                "Unit Process FreeEntry", null, null, null, 
                "Tesla:MF") },
            { "A07:RotorTemp",         new LimitDefinition("Rotor Temp.",                                  
                "Unit Process FreeEntry", null, null, null, 
                "DegC:RT") },
            { "A07:RunnerGap",         new LimitDefinition("Runner Gap",                                  
                "Unit Process FreeEntry", null, null, null, 
                "mm:RG") },

            /* Description, UnitTag, Unit, DetectorTag, Detector, Upper Value */
            { "M01:Vib:Single_Case",   new LimitDefinition(null,
                null, "g", null, null, 
                "g:Vib") },
            { "M01:Vib:Single_Shaft",  new LimitDefinition(null,                                      
                null, "um", null, null, 
                "um:Vim") },
            { "M01:Vib:Default",       new LimitDefinition(null,                                      
                null, "um", null, null, 
                "um:Vim") },
            { "M01:AxialPosition",     new LimitDefinition("Axial Position",                                      
                null, "um", null, null, 
                "um:Ax") },
            { "M01:ProcessInput",      new LimitDefinition("Process Value",                                      
                null, null, null, null, 
                "um:Vib") },
            { "M01:AirGapSensor",      new LimitDefinition("Air Gap Value",                                      
                null, null, null, null, 
                "mm:AG") },
            { "M01:MagneticFlux",      new LimitDefinition("Magnetic Flux",                                      
                null, null, null, null, 
                "Tesla:MF") },
            { "M01:RotorTemp",         new LimitDefinition("Rotor Temp.",                                      
                null, null, null, null, 
                "DegC:RT") },
            { "M01:RunnerGap",         new LimitDefinition("Runner Gap",                                      
                null, null, null, null, 
                "mm:RG") },
            { "M01:DC:Default",        new LimitDefinition("Process Value",                                      
                null, "um", null, null, 
                "um:Vib") },
            { "M01:Tacho:Default",     new LimitDefinition(null,                                      
                null, "rpm", null, null, 
                "rpm:Spd") },


            { "M01:Gap:Default",       new LimitDefinition(null, 
                null, null, null, null, 
                50.0, 0, 0, 0, 0, 0.1) },
        };

        /// <summary>
        /// Reports a progress message either way and returns null for an unknown key, which both
        /// setters treat as "leave the measurement alone". A null id makes the dictionary lookup
        /// throw ArgumentNullException instead.
        /// </summary>
        protected LimitDefinition FindLimitDefaults(string id)
        {
            if (LimitDefinitions.ContainsKey(id))
            {
                ShowProgress("Found LimitDefault for " + id);
                return LimitDefinitions[id];
            }
            ShowProgress("Couldn't find LimitDefault for " + id);
            return null;
        }

        /// <summary>
        /// Writes the defaults for a primary measurement; the owner must be a CLPrimaryMeasurement,
        /// or the cast below throws. The low side depends on the owner's AlarmType lookup, so that
        /// parameter must be set before this runs.
        /// </summary>
        protected void SetLimitDefaults(String id)
        {
            LimitDefinition l = FindLimitDefaults(id);
            if (l == null)
                return;

            // An empty or null description keeps whatever text the measurement already has.
            if (!string.IsNullOrEmpty(l.Description))
                GetParameterBase("Description").Val = l.Description;

            SetLookupParameter("Unit", l.UnitList, l.Unit);
            // Measurements flagged as having no detector type keep their Detector parameter
            // untouched.
            if (!((CLPrimaryMeasurement)_Owner).MeasurementFlags(EMeasurementFlags.EMEASUREFLG_NO_DETECTORTYPE))
                SetLookupParameter("Detector", l.DetectorList, l.Detector);

            // The unit is read back from the parameter rather than taken from l.Unit, because
            // l.Unit may be null and the lookup may not take the requested entry; each physical
            // value below is stored in this resolved unit.
            var unit = GetLookupParameter("Unit").Val;
            // Both offsets are reset to zero on every call, so earlier manual offsets are lost
            // when defaults are applied.
            SetParameterPhysical("Offset", unit, 0);
            SetParameterPhysical("DisplacementZeroOffset", unit, 0);
            SetParameterPhysical("UpperScale", unit, l.Limit.ScaleHigh);
            // The high limits are written first for every alarm type; the DualLimits branch below
            // may overwrite them.
            SetParameterPhysical("DH_LimitValue", unit, l.Limit.DangerHigh);
            SetParameterPhysical("AH_LimitValue", unit, l.Limit.AlertHigh);
            SetParameterPhysical("Hysteresis_High", unit, l.Limit.Hysteresis);

            var alarmType = ((CLLookupParameter)_Owner.ParameterList["AlarmType"]).LookupId;
            // An alarm type not named here leaves LowerScale and the low-side limits as they were,
            // but Reference and Deadband are still written afterwards.
            switch (alarmType)
            {
                // Only an upper limit is monitored, so the range starts at zero regardless of the
                // table's low scale.
                case "UpperLimits":
                    SetParameterPhysical("LowerScale", unit, 0);
                    break;

                // Only one limit pair exists in this mode, and the hint decides which side it
                // watches. For "mm:AG", with hint ":below:", LowerScale becomes 0, LimitType_High
                // becomes "Low", and DH/AH are overwritten with 14 and 17. With no hint,
                // LimitType_High is left as it was and DH/AH keep the high values.
                case "DualLimits":
                    SetParameterPhysical("LowerScale", unit, l.Limit.ScaleLow);
                    // We set two new limits: Low alarm...
                    if (l.Limit.Hint.Contains(":below:"))
                    {
                        SetLookupParameter("LimitType_High", null, "Low");
                        SetParameterPhysical("DH_LimitValue", unit, l.Limit.DangerLow);
                        SetParameterPhysical("AH_LimitValue", unit, l.Limit.AlertLow);
                    }
                    // ...or High alarm
                    else if (l.Limit.Hint.Contains(":above:"))
                    {
                        // For ":above:" the high values written earlier stay in place; only the
                        // limit direction is set.
                        SetLookupParameter("LimitType_High", null, "High");
                    }
                    break;

                // Both sides are monitored, so the low-side limits get their own values while
                // sharing the single hysteresis value with the high side.
                case "BothLimits":
                    SetParameterPhysical("LowerScale", unit, l.Limit.ScaleLow);
                    SetParameterPhysical("DL_LimitValue", unit, l.Limit.DangerLow);
                    SetParameterPhysical("AL_LimitValue", unit, l.Limit.AlertLow);
                    SetParameterPhysical("Hysteresis_Low", unit, l.Limit.Hysteresis);
                    break;
            }

            // Written last and for every alarm type, including ones not handled by the switch.
            SetParameterPhysical("Reference", unit, l.Limit.Reference);
            SetParameterPhysical("Deadband", unit, l.Limit.Deadband);
        }

        /// <summary>
        /// Adapted-measurement variant; the owner must be a CLAdaptedMeasurement, or the cast below
        /// throws. It writes both high and low limits no matter the alarm type and sets no scale,
        /// offset or hysteresis. For "g:Vib" this gives DH 11, AH 7.1, DL -11, AL -7.1, reference 2
        /// and deadband 0.1.
        /// </summary>
        protected void SetAdaptedLimitDefaults(String id)
        {
            LimitDefinition l = FindLimitDefaults(id);
            if (l == null)
                return;

            if (!string.IsNullOrEmpty(l.Description))
                GetParameterBase("Description").Val = l.Description;

            SetLookupParameter("Unit", l.UnitList, l.Unit);
            if (!((CLAdaptedMeasurement)_Owner).MeasurementFlags(EMeasurementFlags.EMEASUREFLG_NO_DETECTORTYPE))
                SetLookupParameter("Detector", l.DetectorList, l.Detector);

            // As in SetLimitDefaults, the values are stored in the unit the lookup actually
            // resolved to, not in l.Unit.
            var unit = GetLookupParameter("Unit").Val;
            SetParameterPhysical("DH_LimitValue", unit, l.Limit.DangerHigh);
            SetParameterPhysical("AH_LimitValue", unit, l.Limit.AlertHigh);
            SetParameterPhysical("DL_LimitValue", unit, l.Limit.DangerLow);
            SetParameterPhysical("AL_LimitValue", unit, l.Limit.AlertLow);
            SetParameterPhysical("Reference", unit, l.Limit.Reference);
            SetParameterPhysical("Deadband", unit, l.Limit.Deadband);
        }

    }
}
