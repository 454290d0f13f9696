/*
 * Shared base for the unit-propagation rules. On a measurement it tracks the channel type, sensor
 * type, unit and visibility, and maps the unit to a scale, limit and offset range from a static
 * table. ActivateRule resolves and subscribes to these inputs but applies nothing; subclasses call
 * ExecuteRule afterwards. This base ExecuteRule filters out owner changes that leave visibility
 * unchanged and recomputes whether the channel is a process channel. Subclasses then read ranges
 * through the Get helpers, whose results depend on that state, and write them with
 * SetParameterRange.
 */
using System;
using System.Collections;
using NorsaVex.Compass.Setup.DataModel.SetupRules;

namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
    public class XLPhysicalRangeRules : XLBusinessRule
    {
        #region Instance Field for Physical Range Setting

        protected CLChannel Channel;
        protected CLParameterBase ChannelType;
        protected CLLookupParameter SensorType;
        protected CLLookupParameter MeasurementUnit;
        /// <summary>
        /// Snapshot of the owner's Visible flag, taken at activation and refreshed by each
        /// ExecuteRule that passes its checks. Owner change events are compared against it.
        /// </summary>
        protected bool MeasurementVisible;
        /// <summary>
        /// Fixed at activation and not recomputed. It is false when the owner's own owner carries a
        /// ConnectedChannel parameter.
        /// </summary>
        protected bool MeasurementUsed;
        /// <summary>
        /// Stays false until the first ExecuteRule computes it.
        /// </summary>
        protected bool IsProcessChannel;

        #endregion Instance Field for Physical Range Setting
        #region Upper and Lower Limits Setting

        /// <summary>
        /// Holds one unit's display scale and limit bounds. UseDefault is false unless the
        /// five-argument constructor sets it; when true, GetLowerOffset and GetUpperOffset take
        /// their bounds from the "mm" entry instead.
        /// </summary>
        protected class PhysicalRange
        {

            public double LimitMin;
            public double LimitMax;
            public double ScaleMin;
            public double ScaleMax;
            public bool UseDefault;

            /// <summary>
            /// Symmetric form: scale 1000 and limit 999 give ScaleMin -1000, ScaleMax 1000,
            /// LimitMin -999 and LimitMax 999.
            /// </summary>
            public PhysicalRange(double scaleMax, double limitMax)
            {
                LimitMin = -limitMax;
                LimitMax = limitMax;
                ScaleMin = -scaleMax;
                ScaleMax = scaleMax;
            }

            public PhysicalRange(double scaleMin, double scaleMax, double limitMin, double limitMax)
            {
                LimitMin = limitMin;
                LimitMax = limitMax;
                ScaleMin = scaleMin;
                ScaleMax = scaleMax;
            }

            public PhysicalRange(double scaleMin, double scaleMax, double limitMin, double limitMax, bool useDefault)
            {
                LimitMin = limitMin;
                LimitMax = limitMax;
                ScaleMin = scaleMin;
                ScaleMax = scaleMax;
                UseDefault = useDefault;
            }
        }

        /// <summary>
        /// Static, so one table is shared by every rule instance. String keys match
        /// case-sensitively, and the "" entry is the fallback for hidden, unused, process or
        /// unlisted units.
        /// </summary>
        protected static Hashtable PhysicalRanges = new Hashtable {
            { "",        new PhysicalRange (100000, 99999) }, // not used (none)
            { "g",       new PhysicalRange (1000, 999)     }, // not used (use "mm")

            { "m/s²",    new PhysicalRange (10000, 9999)   }, // not used (use "mm/s")
            { "mm/s",    new PhysicalRange (1000, 999)     }, // not used (use "mm")
            { "in/s",    new PhysicalRange (40, 39.9)      }, // not used (use "in")

            { "mm",      new PhysicalRange (10000, 9999)   }, // Display, Limits, Offsets
            { "µm",      new PhysicalRange (100000, 99999) }, // Display, Limits, Offsets
            { "in",      new PhysicalRange (400, 399)      }, // Display, Limits, Offsets
            { "mils",    new PhysicalRange (10000, 9999)   }, // not used (use "mm")

            { "eu",      new PhysicalRange (100000, 99999) }, // Display, Limits, Offsets

            { "V",       new PhysicalRange (1000, 999)     }, // not used (use "mV")
            { "mV",      new PhysicalRange (100000, 99999) }, // Display, Limits (processinput max is 100 000 mV)

            { "°",       new PhysicalRange (360, 360)      }, // not used (no range)

            { "rpm",     new PhysicalRange (0, 100000,   0, 99999)   },
            { "cpm",     new PhysicalRange (0, 100000,   0, 99999)   },
            { "Hz",      new PhysicalRange (0, 100000,   0, 99999)   },
            { "s",       new PhysicalRange (0, 100000,   0, 99999)   },
            { "ms",      new PhysicalRange (0, 100000,   0, 99999)   }, // Display, Limits (processinput max is 100 000 ms)

            { "T",       new PhysicalRange (0, 1000,    0, 999)      }, // not used (no input ranging, no calculations)
            { "°C",      new PhysicalRange (-273, 1727, -273, 1727, true)    },
            { "°F",      new PhysicalRange (-459.4, 3140.6, -459.4, 3140.6, true) },
            { "K",       new PhysicalRange (0, 2000,    0, 2000, true)       },
        };

        #endregion Upper and Lower Limits Setting

        public XLPhysicalRangeRules()
            : base()
        {
            ID = "Monitor Parameter Range Rules";
            Description = "Common definitions for all rules dealing with monitor parameter ranges.";
        }

        public override void ActivateRule()
        {
            if (_IsActive) return;
            base.ActivateRule();
            if (!_IsActive) return;

            
            // setting the references to the used objects
            // check for right object type, otherwise terminate
            if (!(_Owner is CLMeasurement))
            {
                ShowActivateTerminated("Owner element is not a Measurement");
                _IsActive = false;
                return;
            }
            Channel = (_Owner as CLMeasurement).Channel;

            // check for channel availability as object reference
            if (Channel == null)
            {
                ShowActivateTerminated("Can't reach my own channel");
                _IsActive = false;
                return;
            }

            // check for measurement Unit parameter availability
            MeasurementUnit = GetLookupParameter("Unit");
            if (MeasurementUnit == null)
            {
                ShowActivateTerminated("Parameter 'Unit' not available");
                _IsActive = false;
                return;
            }

            // register change of object: measurement
            _Owner.Changed += new EventHandler(TriggerRule);
            // get ChannelType
            ChannelType = GetParameterBase(Channel, "MainChannelTask");
            // Falls back from MainChannelTask to ChannelTask to ChannelType; the first one found
            // is the one watched for changes.
            if (ChannelType == null) ChannelType = GetParameterBase(Channel, "ChannelTask");
            if (ChannelType == null) ChannelType = GetParameterBase(Channel, "ChannelType");
            if (ChannelType == null)
            {
                ShowActivateTerminated("No Parameter for ChannelType found in channel");
                _IsActive = false;
                return;
            }
            // get SensorType or NULL (processinput has no sensorType)
            SensorType = GetLookupParameter(Channel, "SensorType");
            // register change of parameters: channelType and sensorType and Unit
            ChannelType.ValueChanged += new EventHandler(TriggerRule);
            // SensorType may be null, so it is subscribed only when present; DeactivateRule
            // applies the same null check.
            if (SensorType != null) SensorType.ValueChanged += new EventHandler(TriggerRule);
            MeasurementUnit.ValueChanged += new EventHandler(TriggerRule);

            // set remaining instance fields
            MeasurementVisible = (_Owner as CLMeasurement).Visible;
            // a Measurement is used if its owner has no "ConnectedChannel"
            MeasurementUsed = ((GetParameterBase(_Owner.Owner as CLElementBase, "ConnectedChannel") == null));
        }

        public override void DeactivateRule()
        {
            if (!_IsActive) return;
            base.DeactivateRule();

            if (MeasurementUnit != null)
                MeasurementUnit.ValueChanged -= new EventHandler(TriggerRule);
            if (SensorType != null)
                SensorType.ValueChanged -= new EventHandler(TriggerRule);
            if (ChannelType != null)
                ChannelType.ValueChanged -= new EventHandler(TriggerRule);
        }

        public override bool ExecuteRule(object sender, EventArgs args)
        {
            // call base rule  and test if meas visible changed
            if (!base.ExecuteRule(sender, args)) return false;
            // Stops a run on a non-measurement owner or before activation has resolved the unit.
            if (!(_Owner is CLMeasurement) || (MeasurementUnit == null))
            {
                ShowCallbackTerminated("No Measurement or no Unit");
                return false;
            }
            // Owner changes pass only when Visible has flipped, for example from true to false.
            // Any other owner change returns false, and subclasses then skip their range updates.
            if (sender == _Owner) // a Measurement
                if (MeasurementVisible == (_Owner as CLMeasurement).Visible)
                {
                    ShowCallbackTerminated("MeasurementVisible unchanged");
                    return false; // Visible has not changed
                }

            // determine if we have a ProcessInput Channel
            string channelType = "";
            // A channel type of any other parameter class leaves channelType empty, which counts
            // as a process-capable type below.
            if (ChannelType is CLLookupParameter)
                channelType = (ChannelType as CLLookupParameter).LookupId;
            else if (ChannelType is CLChannelTaskReferenceParameter)
                channelType = (ChannelType as CLChannelTaskReferenceParameter).LookupId;

            // Needs both a process-style channel type and the sensor LookupId "ProcessSensor".
            // With SensorType null the null-conditional yields null, so IsProcessChannel is false.
            // Example: ChannelType "ProcessInput" with sensor "ProcessSensor" gives true.
            IsProcessChannel = (channelType == "" || channelType == "ProcessInput" || channelType == "ProcessVariable") && (SensorType?.LookupId == "ProcessSensor" );

            // remember Visible for next update
            MeasurementVisible = (_Owner as CLMeasurement).Visible;

            return true;
        }

        /// <summary>
        /// Falls back to the "" entry in two cases: the measurement is hidden, unused or on a
        /// process channel, whatever its unit; or the unit is not in the table. Example: a visible,
        /// used "in" measurement gives scale ±400 and limits ±399, while the same unit when hidden
        /// gives scale ±100000 and limits ±99999.
        /// </summary>
        private PhysicalRange getPhysicalRange(string unit)
        {
            // 1. use standard range for "" if measurement is not visible or not used, or if it is a ProcessInputChannel
            if (!MeasurementVisible || !MeasurementUsed || IsProcessChannel)
                return (PhysicalRanges[""] as PhysicalRange);
            // 2. known measurement units use their own range
            if (PhysicalRanges.ContainsKey(unit))
                return (PhysicalRanges[unit] as PhysicalRange);
            // 3. otherwise use default range
            return (PhysicalRanges[""] as PhysicalRange);
        }

        protected double GetLowerScale(string unit)
        {
            return (getPhysicalRange(unit).ScaleMin);
        }

        protected double GetUpperScale(string unit)
        {
            return (getPhysicalRange(unit).ScaleMax);
        }

        protected double GetLowerLimit(string unit)
        {
            return (getPhysicalRange(unit).LimitMin);
        }

        protected double GetUpperLimit(string unit)
        {
            return (getPhysicalRange(unit).LimitMax);
        }

        protected double GetLowerOffset(string unit)
        {
            // Offsets use the negated upper limit even for ranges with a different lower bound, so
            // "rpm" gives -99999 rather than its LimitMin of 0.
            if (!getPhysicalRange(unit).UseDefault) return -getPhysicalRange(unit).LimitMax;
            // UseDefault units ("°C", "°F", "K") borrow the "mm" limit, giving -9999.
            // getPhysicalRange("mm") cannot fall back here: a hidden, unused or process
            // measurement has already received the "" entry, whose UseDefault is false.
            return -getPhysicalRange("mm").LimitMax;
        }

        protected double GetUpperOffset(string unit)
        {
            // Mirror of GetLowerOffset: "°C" gives 9999 and "rpm" gives 99999.
            if (!getPhysicalRange(unit).UseDefault) return getPhysicalRange(unit).LimitMax;
            return getPhysicalRange("mm").LimitMax;
        }

        /// <summary>
        /// Writes the unit and the MinD/MaxD bounds onto a named physical parameter of the owner.
        /// It does nothing when the owner is null or the parameter is absent or not a
        /// CLPhysicalParameter.
        /// </summary>
        protected void SetParameterRange(string name, string unit, double min, double max)
        {
            if (_Owner == null) return;
            CLPhysicalParameter parameter = _Owner.ParameterList[name] as CLPhysicalParameter;
            if (parameter != null)
            {
                // A null or empty unit leaves the parameter's current unit in place, while the
                // bounds are still updated.
                if ((unit != null) && (unit.Length != 0))
                    parameter.Unit = unit;
                parameter.MinD = min;
                parameter.MaxD = max;
            }
        }

    }
}
