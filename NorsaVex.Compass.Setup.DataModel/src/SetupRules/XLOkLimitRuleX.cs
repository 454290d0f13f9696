/*
 * Sets which OK-limit parameters are shown, which can be edited, and their values, bounds and
 * steps, based on the current sensor type, sensor model and sensor wiring. A static constructor
 * builds two ordered tables of OkLimits rows. NewOkLimits is used only when Rackbench_10_00 is
 * transferred and SensorModule reads "AMD6321"; OldOkLimits is used in every other case.
 * ActivateRule looks up the driving parameters, runs ExecuteRule once and then subscribes to their
 * changes. ExecuteRule turns the lookup ids into group keys and passes them to
 * SetOkLimitParameters, which applies the first table row whose non-null keys all match. Each
 * entry in that row then goes through SetOkLimitParameter, which sets its display mode, its value
 * when the mode is not rw, and its bounds by limit type.
 */
using System;
using System.Collections;
using System.Diagnostics;

using NorsaVex.Compass.Setup.XmlTransmitter;


namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
	/// <summary>
	/// Summary description for XLOkLimitRuleX.
	/// </summary>
	public class XLOkLimitRuleX : XLBusinessRule
	{
		#region Fields

		#region Parameters
		/// <summary>
		/// Lookup read from _Owner.Owner under "HardwareVersion". Its value is never read here; it
		/// only serves as a trigger that reruns ExecuteRule when it changes.
		/// </summary>
		private CLLookupParameter  Rackbench;
		/// <summary>
		/// Its IsTransferred flag picks the table: while it is false, ExecuteRule always applies
		/// OldOkLimits, whatever the sensor module.
		/// </summary>
		private CLParameterBase    Rackbench_10_00;
		/// <summary>
		/// Its IsTransferred flag decides, in SetLimitValue, whether Sig, Com and Diff limits get
		/// 0.01 steps with wider bounds or 0.1 steps with narrower ones.
		/// </summary>
		private CLParameterBase    Rackbench_10_01;

		/// <summary>
		/// A LookupId of "AMD6321" is needed for NewOkLimits. It also picks the Diff minimum when
		/// Rackbench_10_01 is transferred.
		/// </summary>
		private CLLookupParameter  SensorModule;
		/// <summary>
		/// Its LookupId goes through findSensorModelGroup and is matched against
		/// OkLimits.SensorModelGroup.
		/// </summary>
		private CLLookupParameter  SensorModel;
		/// <summary>
		/// Its LookupId goes through findSensorTypeGroup and is matched against
		/// OkLimits.SensorType.
		/// </summary>
		private CLLookupParameter  SensorType;
		/// <summary>
		/// Its LookupId is compared unmapped against OkLimits.SensorWiring. The parameter itself is
		/// enabled only while NewOkLimits is being applied.
		/// </summary>
		private CLLookupParameter  SensorWiring;
		#endregion

		#region Parameter Limits
		/// <summary>
		/// Display state used by SetLimitMode: rw is shown and enabled, ro is shown but disabled,
		/// inv is hidden and disabled. SetLimitValue writes table values only for entries that are
		/// not rw.
		/// </summary>
		protected enum EMode { rw, ro, inv }
		/// <summary>
		/// Selects the bounds branch in SetLimitValue. Other and Range get no min, max or step
		/// there, and Range values are assigned under the unit "g".
		/// </summary>
		protected enum ELimitType {
			Other, Sig, Com, Diff, AC, Range, Zero
		};

		/// <summary>
		/// One entry of a table row. Name is the parameter fetched through GetParameterBase, Mode
		/// its display state, and Value the number written when SetLimits is true.
		/// </summary>
		protected class OkLimit {
			public string      Name;
			public EMode       Mode;
			public ELimitType  LimitType;
			/// <summary>
			/// True only when the entry is built through the constructor that takes a value. The
			/// name-and-mode constructor leaves it false, so SetLimitValue writes no value for that
			/// entry.
			/// </summary>
			public bool        SetLimits;
			public double      Value;

			/// <summary>
			/// Marks the value as one to write. Every subclass constructor that receives or
			/// defaults a value ends up here.
			/// </summary>
			public OkLimit(string name, EMode mode, double value) {
				Name      = name;
				Mode      = mode;
				Value     = value;
				SetLimits = true;
			}
			/// <summary>
			/// Leaves SetLimits false, Value at 0 and LimitType at Other. In this file only
			/// ZeroOffset(EMode) uses it, so a bare ZeroOffset changes the offset's display mode
			/// and bounds but never its value.
			/// </summary>
			public OkLimit(string name, EMode mode) {
				Name      = name;
				Mode      = mode;
			}
		}

		/// <summary>
		/// Targets the "OkDelay" parameter with a default of 220. Its LimitType stays Other, so
		/// SetLimitValue sets no min, max or step for it.
		/// </summary>
		protected class OkDelay: OkLimit {
			public OkDelay(EMode mode)
				: this(mode, 220)
			{}
			public OkDelay(EMode mode, double value)
				: base("OkDelay", mode, value)
			{}
		}

		/// <summary>
		/// Base for the ComOkHigh and ComOkLow entries. The Com tag gives them the same bounds as
		/// Sig in SetLimitValue.
		/// </summary>
		protected class ComOkLimit : OkLimit {
			public ComOkLimit(string name , EMode mode, double value)
				: base(name, mode, value) 
			{
				LimitType = ELimitType.Com;
			}
		}
		/// <summary>
		/// Defaults to 1 when no value is passed.
		/// </summary>
		protected class ComOkHighLimit : ComOkLimit {
			public ComOkHighLimit(EMode mode)
				: this(mode, 1) 
			{}
			public ComOkHighLimit(EMode mode, double value )
				: base("ComOkHigh", mode, value) 
			{}
		}
		/// <summary>
		/// Defaults to -22.5. Several NewOkLimits rows pass -1 or -20 instead, depending on model
		/// group or wiring.
		/// </summary>
		protected class ComOkLowLimit : ComOkLimit {
			public ComOkLowLimit(EMode mode)
				: this( mode, -22.5 ) 
			{}
			public ComOkLowLimit(EMode mode, double value )
				: base("ComOkLow", mode, value) 
			{}
		}

		/// <summary>
		/// Base for the SigOkHigh and SigOkLow entries. The Sig tag puts them in the same bounds
		/// branch as Com.
		/// </summary>
		protected class SigOkLimit : OkLimit {
			public SigOkLimit(string name , EMode mode, double value)
				: base(name, mode, value) 
			{
				LimitType = ELimitType.Sig;
			}
		}
		/// <summary>
		/// Defaults to -0.5 when no value is passed.
		/// </summary>
		protected class SigOkHighLimit : SigOkLimit {
			public SigOkHighLimit(EMode mode)
				: this(mode, -0.5) 
			{}
			public SigOkHighLimit(EMode mode, double value )
				: base("SigOkHigh", mode, value) 
			{}
		}
		/// <summary>
		/// Defaults to -22.5 when no value is passed.
		/// </summary>
		protected class SigOkLowLimit : SigOkLimit {
			public SigOkLowLimit(EMode mode)
				: this( mode, -22.5 ) 
			{}
			public SigOkLowLimit(EMode mode, double value )
				: base("SigOkLow", mode, value) 
			{}
		}

		/// <summary>
		/// Base for the Diff entries. Their bounds in SetLimitValue depend on both Rackbench_10_01
		/// and SensorModule.
		/// </summary>
		protected class DiffOkLimit : OkLimit {
			public DiffOkLimit(string name , EMode mode, double value)
				: base(name, mode, value) 
			{
				LimitType = ELimitType.Diff;
			}
		}
		/// <summary>
		/// Targets the "OkHigh" parameter, default -2.
		/// </summary>
		protected class DiffOkHighLimit : DiffOkLimit {
			public DiffOkHighLimit(EMode mode)
				: this(mode, -2) 
			{}
			public DiffOkHighLimit(EMode mode, double value )
				: base("OkHigh", mode, value) 
			{}
		}
		/// <summary>
		/// Targets "OkLow" with default -20. SetOkLimitParameters applies it only while
		/// buggyOkLimits is false.
		/// </summary>
		protected class DiffOkLowLimitStd : DiffOkLimit {
			public DiffOkLowLimitStd(EMode mode)
				: this( mode, -20 ) 
			{}
			public DiffOkLowLimitStd(EMode mode, double value )
				: base("OkLow", mode, value) 
			{}
		}
		/// <summary>
		/// Also targets "OkLow", with default -18, and is applied only while buggyOkLimits is true,
		/// so only one of a row's two low entries reaches the parameter. Example: an ro row using
		/// defaults writes OkLow as -20 normally and -18 when the flag is set.
		/// </summary>
		protected class DiffOkLowLimitVar : DiffOkLimit {
			public DiffOkLowLimitVar(EMode mode)
				: this( mode, -18 ) 
			{}
			public DiffOkLowLimitVar(EMode mode, double value )
				: base("OkLow", mode, value) 
			{}
		}

		/// <summary>
		/// Targets the "ACSignalRange" parameter, default 20.
		/// </summary>
		protected class ACSignalRange : OkLimit {
			public ACSignalRange(EMode mode)
				: this(mode, 20) 
			{
				// The tables build every ACSignalRange through this constructor, so each one is
				// tagged AC and gets the 0.5 to 24 bounds.
				LimitType = ELimitType.AC;
			}
			public ACSignalRange(EMode mode, double value )
				: base("ACSignalRange", mode, value) 
			{}
		}

		/// <summary>
		/// Targets "MeasuringRange". The Range tag makes SetLimitValue assign its value while the
		/// unit is switched to "g".
		/// </summary>
		protected class MeasuringRange : OkLimit {
			public MeasuringRange(EMode mode, double value )
				: base("MeasuringRange", mode, value) 
			{
				LimitType = ELimitType.Range;
			}
			/// <summary>
			/// Defaults to 200. The TV Model rows pass 5.0 instead.
			/// </summary>
			public MeasuringRange(EMode mode)
				: this( mode, 200 ) 
			{}
		}

		/// <summary>
		/// Targets the "Offset" parameter. The Zero tag bounds it to -25 through 0.
		/// </summary>
		protected class ZeroOffset : OkLimit {
			/// <summary>
			/// No value is given, so SetLimits stays false and the offset keeps its current value
			/// whatever the mode.
			/// </summary>
			public ZeroOffset(EMode mode)
				: base("Offset", mode) 
			{
				LimitType = ELimitType.Zero;
			}
			/// <summary>
			/// Used as (ro, 0) or (inv, 0) in process sensor rows, which forces the offset to 0.
			/// </summary>
			public ZeroOffset(EMode mode, double value )
				: base("Offset", mode, value) 
			{
				LimitType = ELimitType.Zero;
			}
		}

		/// <summary>
		/// One table row: three match keys, where null means any value, plus the entries applied
		/// when this row is the first to match. Each row in both tables lists the same eleven kinds
		/// of entry in the same order.
		/// </summary>
		protected class OkLimits {
			public string    SensorType;
			public string    SensorModelGroup;
			public string    SensorWiring;

			/// <summary>
			/// Applied in order by SetOkLimitParameters. The two entries that share the Name
			/// "OkLow" are filtered by buggyOkLimits so that only one of them is applied.
			/// </summary>
			public OkLimit[] Limits;

			public OkLimits(
				string    sensorType,
				string    sensorModelGroup,
				string    sensorWiring,
				OkLimit[] limits
			) {
				SensorType       = sensorType;
				SensorModelGroup = sensorModelGroup;
				SensorWiring     = sensorWiring;
				Limits           = limits;
			}
		}

		/// <summary>
		/// Used whenever ExecuteRule does not choose NewOkLimits. Every row here has a null model
		/// group and null wiring, so only the sensor type decides, and the list ends in an all-null
		/// fallback.
		/// </summary>
		protected static ArrayList OldOkLimits;
		/// <summary>
		/// Used for "AMD6321" modules on a transferred Rackbench_10_00. Rows come in blocks: Direct
		/// wiring, then Isolator, then any wiring. Within a block, a row with a model group comes
		/// before the matching null-group row, so the first match is the more specific one.
		/// </summary>
		protected static ArrayList NewOkLimits;

		#endregion

		#endregion

		/// <summary>
		/// Sets only identifying text. The limit tables are static and are built once for the type,
		/// not per instance.
		/// </summary>
		public XLOkLimitRuleX()
		{
			ID = "OkLimit Rule AMD-632-1";
			Description = "Controls all OK Limit Parameters in AMD 632-1 Sensor Block.";
		}

		#region OkLimit Settings
		/// <summary>
		/// Runs once before the type is first used and fills both tables. Row order inside each
		/// list matters, because SetOkLimitParameters stops at the first match.
		/// </summary>
		static XLOkLimitRuleX()
		{
			ArrayList old = new ArrayList();
			old.Add(
				new OkLimits(
					"ProcessSensor", null, null,
					new OkLimit[] {
						new OkDelay(           EMode.inv),
						new ComOkHighLimit(    EMode.inv),
						new ComOkLowLimit(     EMode.inv),
						new SigOkHighLimit(    EMode.inv),
						new SigOkLowLimit(     EMode.inv),
						new DiffOkHighLimit(   EMode.rw),
						new DiffOkLowLimitStd( EMode.rw),
						new DiffOkLowLimitVar( EMode.rw),
						new ACSignalRange(     EMode.inv),
						new MeasuringRange(    EMode.inv),
						new ZeroOffset(        EMode.ro, 0)
					}
				)
			);
			old.Add(
				new OkLimits(
					"DisplacementSensor", null, null,
					new OkLimit[] {
						new OkDelay(           EMode.inv),
						new ComOkHighLimit(    EMode.inv),
						new ComOkLowLimit(     EMode.inv),
						new SigOkHighLimit(    EMode.inv),
						new SigOkLowLimit(     EMode.inv),
						new DiffOkHighLimit(   EMode.rw),
						new DiffOkLowLimitStd( EMode.rw),
						new DiffOkLowLimitVar( EMode.rw),
						new ACSignalRange(     EMode.inv),
						new MeasuringRange(    EMode.inv),
						new ZeroOffset(        EMode.rw)
					}
				)
			);
			old.Add(
				new OkLimits(
					"TachoSensor", null, null,
					new OkLimit[] {
						new OkDelay(           EMode.inv),
						new ComOkHighLimit(    EMode.inv),
						new ComOkLowLimit(     EMode.inv),
						new SigOkHighLimit(    EMode.inv),
						new SigOkLowLimit(     EMode.inv),
						new DiffOkHighLimit(   EMode.inv),
						new DiffOkLowLimitStd( EMode.inv),
						new DiffOkLowLimitVar( EMode.inv),
						new ACSignalRange(     EMode.inv),
						new MeasuringRange(    EMode.inv),
						new ZeroOffset(        EMode.rw)
					}
				)
			);
			old.Add(
				new OkLimits(
					"TachoDisplacementSensor", null, null,
					new OkLimit[] {
						new OkDelay(           EMode.inv),
						new ComOkHighLimit(    EMode.inv),
						new ComOkLowLimit(     EMode.inv),
						new SigOkHighLimit(    EMode.inv),
						new SigOkLowLimit(     EMode.inv),
						new DiffOkHighLimit(   EMode.rw),
						new DiffOkLowLimitStd( EMode.inv),
						new DiffOkLowLimitVar( EMode.inv),
						new ACSignalRange(     EMode.inv),
						new MeasuringRange(    EMode.inv),
						new ZeroOffset(        EMode.rw),
					}
				)
			);
			old.Add(
				new OkLimits(
					"AC/DCSensor", null, null,
					new OkLimit[] {
						new OkDelay(           EMode.inv),
						new ComOkHighLimit(    EMode.inv),
						new ComOkLowLimit(     EMode.inv),
						new SigOkHighLimit(    EMode.inv),
						new SigOkLowLimit(     EMode.inv),
						new DiffOkHighLimit(   EMode.rw),
						new DiffOkLowLimitStd( EMode.rw),
						new DiffOkLowLimitVar( EMode.rw),
						new ACSignalRange(     EMode.inv),
						new MeasuringRange(    EMode.inv),
						new ZeroOffset(        EMode.rw)
					}
				)
			);
			// Catch-all for any type not named above, including null from findSensorTypeGroup.
			// Example: "VS-8HzEQSensor" maps to "VSSensor", finds no earlier old row, and lands
			// here with ACSignalRange and MeasuringRange rw.
			old.Add(
				new OkLimits(
					null, null, null,
					new OkLimit[] {
						new OkDelay(           EMode.inv),
						new ComOkHighLimit(    EMode.inv),
						new ComOkLowLimit(     EMode.inv),
						new SigOkHighLimit(    EMode.inv),
						new SigOkLowLimit(     EMode.inv),
						new DiffOkHighLimit(   EMode.ro),
						new DiffOkLowLimitStd( EMode.ro),
						new DiffOkLowLimitVar( EMode.ro),
						new ACSignalRange(     EMode.rw),
						new MeasuringRange(    EMode.rw),
						new ZeroOffset(        EMode.ro)
					}
				)
			);
			// Published only after the list is complete.
			OldOkLimits = old;

			ArrayList nw = new ArrayList();
			nw.Add(
				new OkLimits(
					"DisplacementSensor", "DS Model", "Direct",
					new OkLimit[] {
						new OkDelay(           EMode.ro),
						new ComOkHighLimit(    EMode.ro, 1),
						new ComOkLowLimit(     EMode.ro, -1),
						new SigOkHighLimit(    EMode.ro, -0.5),
						new SigOkLowLimit(     EMode.ro, -22.5),
						new DiffOkHighLimit(   EMode.rw),
						new DiffOkLowLimitStd( EMode.rw),
						new DiffOkLowLimitVar( EMode.rw),
						new ACSignalRange(     EMode.inv),
						new MeasuringRange(    EMode.inv),
						new ZeroOffset(        EMode.rw)
					}
				)
			);
			// Same as the DS Model row above except that ComOkLow is -22.5 rather than -1. Reached
			// by a DisplacementSensor with Direct wiring and any other model group.
			nw.Add(
				new OkLimits(
					"DisplacementSensor", null, "Direct",
					new OkLimit[] {
						new OkDelay(           EMode.ro),
						new ComOkHighLimit(    EMode.ro, 1),
						new ComOkLowLimit(     EMode.ro, -22.5),
						new SigOkHighLimit(    EMode.ro, -0.5),
						new SigOkLowLimit(     EMode.ro, -22.5),
						new DiffOkHighLimit(   EMode.rw),
						new DiffOkLowLimitStd( EMode.rw),
						new DiffOkLowLimitVar( EMode.rw),
						new ACSignalRange(     EMode.inv),
						new MeasuringRange(    EMode.inv),
						new ZeroOffset(        EMode.rw)
					}
				)
			);
			nw.Add(
				new OkLimits(
					"TachoSensor", "DS Model", "Direct",
					new OkLimit[] {
						new OkDelay(           EMode.inv),
						new ComOkHighLimit(    EMode.inv, 1),
						new ComOkLowLimit(     EMode.inv, -1),
						new SigOkHighLimit(    EMode.inv, -0.5),
						new SigOkLowLimit(     EMode.inv, -22.5),
						new DiffOkHighLimit(   EMode.inv),
						new DiffOkLowLimitStd( EMode.inv),
						new DiffOkLowLimitVar( EMode.inv),
						new ACSignalRange(     EMode.inv),
						new MeasuringRange(    EMode.inv),
						new ZeroOffset(        EMode.rw)
					}
				)
			);
			nw.Add(
				new OkLimits(
					"TachoSensor", null, "Direct",
					new OkLimit[] {
						new OkDelay(           EMode.inv),
						new ComOkHighLimit(    EMode.inv, 1),
						new ComOkLowLimit(     EMode.inv, -22.5),
						new SigOkHighLimit(    EMode.inv, -0.5),
						new SigOkLowLimit(     EMode.inv, -22.5),
						new DiffOkHighLimit(   EMode.inv),
						new DiffOkLowLimitStd( EMode.inv),
						new DiffOkLowLimitVar( EMode.inv),
						new ACSignalRange(     EMode.inv),
						new MeasuringRange(    EMode.inv),
						new ZeroOffset(        EMode.rw)
					}
				)
			);
			nw.Add(
				new OkLimits(
					"TachoDisplacementSensor", "DS Model", "Direct",
					new OkLimit[] {
						new OkDelay(           EMode.ro),
						new ComOkHighLimit(    EMode.ro, 1),
						new ComOkLowLimit(     EMode.ro, -1),
						new SigOkHighLimit(    EMode.ro, -0.5),
						new SigOkLowLimit(     EMode.inv, -22.5),
						new DiffOkHighLimit(   EMode.ro),
						new DiffOkLowLimitStd( EMode.inv),
						new DiffOkLowLimitVar( EMode.inv),
						new ACSignalRange(     EMode.inv),
						new MeasuringRange(    EMode.inv),
						new ZeroOffset(        EMode.rw)
					}
				)
			);
			nw.Add(
				new OkLimits(
					"TachoDisplacementSensor", null, "Direct",
					new OkLimit[] {
						new OkDelay(           EMode.ro),
						new ComOkHighLimit(    EMode.ro, 1),
						new ComOkLowLimit(     EMode.ro, -22.5),
						new SigOkHighLimit(    EMode.ro, -0.5),
						new SigOkLowLimit(     EMode.inv, -22.5),
						new DiffOkHighLimit(   EMode.rw),
						new DiffOkLowLimitStd( EMode.inv),
						new DiffOkLowLimitVar( EMode.inv),
						new ACSignalRange(     EMode.inv),
						new MeasuringRange(    EMode.inv),
						new ZeroOffset(        EMode.rw)
					}
				)
			);
			nw.Add(
				new OkLimits(
					"AC/DCSensor", null, "Direct",
					new OkLimit[] {
						new OkDelay(           EMode.ro),
						new ComOkHighLimit(    EMode.ro, 1),
						new ComOkLowLimit(     EMode.ro, -22.5),
						new SigOkHighLimit(    EMode.ro, -0.5),
						new SigOkLowLimit(     EMode.ro, -22.5),
						new DiffOkHighLimit(   EMode.rw),
						new DiffOkLowLimitStd( EMode.rw),
						new DiffOkLowLimitVar( EMode.rw),
						new ACSignalRange(     EMode.inv),
						new MeasuringRange(    EMode.inv),
						new ZeroOffset(        EMode.rw)
					}
				)
			);
			nw.Add(
				new OkLimits(
					"VSSensor", null, "Direct",
					new OkLimit[] {
						new OkDelay(           EMode.ro),
						new ComOkHighLimit(    EMode.ro, -0.5),
						new ComOkLowLimit(     EMode.ro, -22.5),
						new SigOkHighLimit(    EMode.ro, -0.5),
						new SigOkLowLimit(     EMode.ro, -22.5),
						new DiffOkHighLimit(   EMode.inv),
						new DiffOkLowLimitStd( EMode.inv),
						new DiffOkLowLimitVar( EMode.inv),
						new ACSignalRange(     EMode.rw),
						new MeasuringRange(    EMode.rw),
						new ZeroOffset(        EMode.inv)
					}
				)
			);
			nw.Add(
				new OkLimits(
					"ACSensor", "AS Model", "Direct",
					new OkLimit[] {
						new OkDelay(           EMode.ro),
						new ComOkHighLimit(    EMode.ro, 1),
						new ComOkLowLimit(     EMode.ro, -1),
						new SigOkHighLimit(    EMode.ro, -0.5),
						new SigOkLowLimit(     EMode.ro, -22.5),
						new DiffOkHighLimit(   EMode.inv),
						new DiffOkLowLimitStd( EMode.inv),
						new DiffOkLowLimitVar( EMode.inv),
						new ACSignalRange(     EMode.rw),
						new MeasuringRange(    EMode.rw),
						new ZeroOffset(        EMode.inv)
					}
				)
			);
			nw.Add(
				new OkLimits(
					"ACSensor", "TV Model", "Direct",
					new OkLimit[] {
						new OkDelay(           EMode.ro),
						new ComOkHighLimit(    EMode.ro, -19),
						new ComOkLowLimit(     EMode.ro, -24),
						new SigOkHighLimit(    EMode.ro, -23.5),
						new SigOkLowLimit(     EMode.ro, -24.5),
						new DiffOkHighLimit(   EMode.inv),
						new DiffOkLowLimitStd( EMode.inv),
						new DiffOkLowLimitVar( EMode.inv),
						new ACSignalRange(     EMode.rw),
						new MeasuringRange(    EMode.rw, 5.0),
						new ZeroOffset(        EMode.inv)
					}
				)
			);
			nw.Add(
				new OkLimits(
					"ACSensor", null, "Direct",
					new OkLimit[] {
						new OkDelay(           EMode.ro),
						new ComOkHighLimit(    EMode.ro, 1),
						new ComOkLowLimit(     EMode.ro, -22.5),
						new SigOkHighLimit(    EMode.ro, -0.5),
						new SigOkLowLimit(     EMode.ro, -22.5),
						new DiffOkHighLimit(   EMode.inv),
						new DiffOkLowLimitStd( EMode.inv),
						new DiffOkLowLimitVar( EMode.inv),
						new ACSignalRange(     EMode.rw),
						new MeasuringRange(    EMode.rw),
						new ZeroOffset(        EMode.inv)
					}
				)
			);
			// Fallback for Direct wiring. A ProcessSensor with Direct wiring also lands here,
			// because no Direct row names ProcessSensor and this row comes before the
			// wiring-independent ProcessSensor row.
			nw.Add(
				new OkLimits(
					null, null, "Direct",
					new OkLimit[] {
						new OkDelay(           EMode.ro),
						new ComOkHighLimit(    EMode.ro, 1),
						new ComOkLowLimit(     EMode.ro, -22.5),
						new SigOkHighLimit(    EMode.ro, -0.5),
						new SigOkLowLimit(     EMode.ro, -22.5),
						new DiffOkHighLimit(   EMode.ro),
						new DiffOkLowLimitStd( EMode.ro),
						new DiffOkLowLimitVar( EMode.ro),
						new ACSignalRange(     EMode.rw),
						new MeasuringRange(    EMode.rw),
						new ZeroOffset(        EMode.inv)
					}
				)
			);
			// Start of the Isolator block, which mostly uses -20 where the Direct block uses
			// -22.5. Here the Diff entries are rw, so their -0.5 and -10.5 values are never
			// written by SetLimitValue.
			nw.Add(
				new OkLimits(
					"ProcessSensor", null, "Isolator",
					new OkLimit[] {
						new OkDelay(           EMode.ro),
						new ComOkHighLimit(    EMode.ro, 1),
						new ComOkLowLimit(     EMode.ro, -20),
						new SigOkHighLimit(    EMode.ro, -0.5),
						new SigOkLowLimit(     EMode.ro, -20),
						new DiffOkHighLimit(   EMode.rw, -0.5),
						new DiffOkLowLimitStd( EMode.rw, -10.5),
						new DiffOkLowLimitVar( EMode.rw, -10.5),
						new ACSignalRange(     EMode.inv),
						new MeasuringRange(    EMode.inv),
						new ZeroOffset(        EMode.inv, 0)
					}
				)
			);
			nw.Add(
				new OkLimits(
					"DisplacementSensor", "DS Model", "Isolator",
					new OkLimit[] {
						new OkDelay(           EMode.ro),
						new ComOkHighLimit(    EMode.ro, 1),
						new ComOkLowLimit(     EMode.ro, -1),
						new SigOkHighLimit(    EMode.ro, -0.5),
						new SigOkLowLimit(     EMode.ro, -20),
						new DiffOkHighLimit(   EMode.ro, -1),
						new DiffOkLowLimitStd( EMode.ro),
						new DiffOkLowLimitVar( EMode.ro),
						new ACSignalRange(     EMode.inv),
						new MeasuringRange(    EMode.inv),
						new ZeroOffset(        EMode.rw),
					}
				)
			);
			nw.Add(
				new OkLimits(
					"DisplacementSensor", null, "Isolator",
					new OkLimit[] {
						new OkDelay(           EMode.ro),
						new ComOkHighLimit(    EMode.ro, 1),
						new ComOkLowLimit(     EMode.ro, -20),
						new SigOkHighLimit(    EMode.ro, -0.5),
						new SigOkLowLimit(     EMode.ro, -20),
						new DiffOkHighLimit(   EMode.ro, -1),
						new DiffOkLowLimitStd( EMode.ro),
						new DiffOkLowLimitVar( EMode.ro),
						new ACSignalRange(     EMode.inv),
						new MeasuringRange(    EMode.inv),
						new ZeroOffset(        EMode.rw),
					}
				)
			);
			nw.Add(
				new OkLimits(
					"TachoSensor", "DS Model", "Isolator",
					new OkLimit[] {
						new OkDelay(           EMode.inv),
						new ComOkHighLimit(    EMode.inv, 1),
						new ComOkLowLimit(     EMode.inv, -1),
						new SigOkHighLimit(    EMode.inv, -0.5),
						new SigOkLowLimit(     EMode.inv, -20),
						new DiffOkHighLimit(   EMode.inv),
						new DiffOkLowLimitStd( EMode.inv),
						new DiffOkLowLimitVar( EMode.inv),
						new ACSignalRange(     EMode.inv),
						new MeasuringRange(    EMode.inv),
						new ZeroOffset(        EMode.rw)
					}
				)
			);
			nw.Add(
				new OkLimits(
					"TachoSensor", null, "Isolator",
					new OkLimit[] {
						new OkDelay(           EMode.inv),
						new ComOkHighLimit(    EMode.inv, 1),
						new ComOkLowLimit(     EMode.inv, -20),
						new SigOkHighLimit(    EMode.inv, -0.5),
						new SigOkLowLimit(     EMode.inv, -20),
						new DiffOkHighLimit(   EMode.inv),
						new DiffOkLowLimitStd( EMode.inv),
						new DiffOkLowLimitVar( EMode.inv),
						new ACSignalRange(     EMode.inv),
						new MeasuringRange(    EMode.inv),
						new ZeroOffset(        EMode.rw)
					}
				)
			);
			nw.Add(
				new OkLimits(
					"TachoDisplacementSensor", "DS Model", "Isolator",
					new OkLimit[] {
						new OkDelay(           EMode.ro),
						new ComOkHighLimit(    EMode.ro, 1),
						new ComOkLowLimit(     EMode.ro, -1),
						new SigOkHighLimit(    EMode.ro, -0.5),
						new SigOkLowLimit(     EMode.inv, -20),
						new DiffOkHighLimit(   EMode.ro, -1),
						new DiffOkLowLimitStd( EMode.inv),
						new DiffOkLowLimitVar( EMode.inv),
						new ACSignalRange(     EMode.inv),
						new MeasuringRange(    EMode.inv),
						new ZeroOffset(        EMode.rw)
					}
				)
			);
			nw.Add(
				new OkLimits(
					"TachoDisplacementSensor", null, "Isolator",
					new OkLimit[] {
						new OkDelay(           EMode.ro),
						new ComOkHighLimit(    EMode.ro, 1),
						new ComOkLowLimit(     EMode.ro, -20),
						new SigOkHighLimit(    EMode.ro, -0.5),
						new SigOkLowLimit(     EMode.inv, -20),
						new DiffOkHighLimit(   EMode.ro, -1),
						new DiffOkLowLimitStd( EMode.inv),
						new DiffOkLowLimitVar( EMode.inv),
						new ACSignalRange(     EMode.inv),
						new MeasuringRange(    EMode.inv),
						new ZeroOffset(        EMode.rw)
					}
				)
			);
			nw.Add(
				new OkLimits(
					"AC/DCSensor", null, "Isolator",
					new OkLimit[] {
						new OkDelay(           EMode.ro),
						new ComOkHighLimit(    EMode.ro, 1),
						new ComOkLowLimit(     EMode.ro, -20),
						new SigOkHighLimit(    EMode.ro, -0.5),
						new SigOkLowLimit(     EMode.ro, -20),
						new DiffOkHighLimit(   EMode.ro),
						new DiffOkLowLimitStd( EMode.ro),
						new DiffOkLowLimitVar( EMode.ro),
						new ACSignalRange(     EMode.inv),
						new MeasuringRange(    EMode.inv),
						new ZeroOffset(        EMode.rw)
					}
				)
			);
			nw.Add(
				new OkLimits(
					"VSSensor", null, "Isolator",
					new OkLimit[] {
						new OkDelay(           EMode.ro),
						new ComOkHighLimit(    EMode.ro, -0.5),
						new ComOkLowLimit(     EMode.ro, -20),
						new SigOkHighLimit(    EMode.ro, -0.5),
						new SigOkLowLimit(     EMode.ro, -20),
						new DiffOkHighLimit(   EMode.inv),
						new DiffOkLowLimitStd( EMode.inv),
						new DiffOkLowLimitVar( EMode.inv),
						new ACSignalRange(     EMode.rw),
						new MeasuringRange(    EMode.rw),
						new ZeroOffset(        EMode.inv)
					}
				)
			);
			nw.Add(
				new OkLimits(
					"ACSensor", "AS Model", "Isolator",
					new OkLimit[] {
						new OkDelay(           EMode.ro),
						new ComOkHighLimit(    EMode.ro, 1),
						new ComOkLowLimit(     EMode.ro, -1),
						new SigOkHighLimit(    EMode.ro, -0.5),
						new SigOkLowLimit(     EMode.ro, -20),
						new DiffOkHighLimit(   EMode.ro),
						new DiffOkLowLimitStd( EMode.ro),
						new DiffOkLowLimitVar( EMode.ro),
						new ACSignalRange(     EMode.rw),
						new MeasuringRange(    EMode.rw),
						new ZeroOffset(        EMode.inv)
					}
				)
			);
			nw.Add(
				new OkLimits(
					"ACSensor", "TV Model", "Isolator",
					new OkLimit[] {
						new OkDelay(           EMode.ro),
						new ComOkHighLimit(    EMode.ro, -19),
						new ComOkLowLimit(     EMode.ro, -24),
						new SigOkHighLimit(    EMode.ro, -23.5),
						new SigOkLowLimit(     EMode.ro, -24.5),
						new DiffOkHighLimit(   EMode.inv),
						new DiffOkLowLimitStd( EMode.inv),
						new DiffOkLowLimitVar( EMode.inv),
						new ACSignalRange(     EMode.rw),
						new MeasuringRange(    EMode.rw, 5.0),
						new ZeroOffset(        EMode.inv)
					}
				)
			);
			nw.Add(
				new OkLimits(
					"ACSensor", null, "Isolator",
					new OkLimit[] {
						new OkDelay(           EMode.ro),
						new ComOkHighLimit(    EMode.ro, 1),
						new ComOkLowLimit(     EMode.ro, -20),
						new SigOkHighLimit(    EMode.ro, -0.5),
						new SigOkLowLimit(     EMode.ro, -20),
						new DiffOkHighLimit(   EMode.inv),
						new DiffOkLowLimitStd( EMode.inv),
						new DiffOkLowLimitVar( EMode.inv),
						new ACSignalRange(     EMode.rw),
						new MeasuringRange(    EMode.rw),
						new ZeroOffset(        EMode.inv)
					}
				)
			);
			nw.Add(
				new OkLimits(
					null, null, "Isolator",
					new OkLimit[] {
						new OkDelay(           EMode.ro),
						new ComOkHighLimit(    EMode.ro, 1),
						new ComOkLowLimit(     EMode.ro, -20),
						new SigOkHighLimit(    EMode.ro, -0.5),
						new SigOkLowLimit(     EMode.ro, -20),
						new DiffOkHighLimit(   EMode.ro),
						new DiffOkLowLimitStd( EMode.ro),
						new DiffOkLowLimitVar( EMode.ro),
						new ACSignalRange(     EMode.rw),
						new MeasuringRange(    EMode.rw),
						new ZeroOffset(        EMode.inv)
					}
				)
			);
			// Start of the block reached when SensorWiring is neither "Direct" nor "Isolator".
			// Most entries here are rw, so only the inv and ro entries get their table values
			// written.
			nw.Add(
				new OkLimits(
					"ProcessSensor", null, null,
					new OkLimit[] {
						new OkDelay(           EMode.rw),
						new ComOkHighLimit(    EMode.rw, 1),
						new ComOkLowLimit(     EMode.rw, -22.5),
						new SigOkHighLimit(    EMode.rw, -0.5),
						new SigOkLowLimit(     EMode.rw, -22.5),
						new DiffOkHighLimit(   EMode.rw, -0.5),
						new DiffOkLowLimitStd( EMode.rw, -10.5),
						new DiffOkLowLimitVar( EMode.rw, -10.5),
						new ACSignalRange(     EMode.inv),
						new MeasuringRange(    EMode.inv),
						new ZeroOffset(        EMode.inv, 0)
					}
				)
			);
			nw.Add(
				new OkLimits(
					"DisplacementSensor", "DS Model", null,
					new OkLimit[] {
						new OkDelay(           EMode.rw),
						new ComOkHighLimit(    EMode.rw, 1),
						new ComOkLowLimit(     EMode.rw, -1),
						new SigOkHighLimit(    EMode.rw, -0.5),
						new SigOkLowLimit(     EMode.rw, -22.5),
						new DiffOkHighLimit(   EMode.rw),
						new DiffOkLowLimitStd( EMode.rw),
						new DiffOkLowLimitVar( EMode.rw),
						new ACSignalRange(     EMode.inv),
						new MeasuringRange(    EMode.inv),
						new ZeroOffset(        EMode.rw)
					}
				)
			);
			nw.Add(
				new OkLimits(
					"DisplacementSensor", null, null,
					new OkLimit[] {
						new OkDelay(           EMode.rw),
						new ComOkHighLimit(    EMode.rw, 1),
						new ComOkLowLimit(     EMode.rw, -22.5),
						new SigOkHighLimit(    EMode.rw, 1),
						new SigOkLowLimit(     EMode.rw, -22.5),
						new DiffOkHighLimit(   EMode.rw),
						new DiffOkLowLimitStd( EMode.rw),
						new DiffOkLowLimitVar( EMode.rw),
						new ACSignalRange(     EMode.inv),
						new MeasuringRange(    EMode.inv),
						new ZeroOffset(        EMode.rw)
					}
				)
			);
			nw.Add(
				new OkLimits(
					"TachoSensor", "DS Model", null,
					new OkLimit[] {
						new OkDelay(           EMode.inv),
						new ComOkHighLimit(    EMode.inv, 1),
						new ComOkLowLimit(     EMode.inv, -1),
						new SigOkHighLimit(    EMode.inv, -0.5),
						new SigOkLowLimit(     EMode.inv, -22.5),
						new DiffOkHighLimit(   EMode.inv),
						new DiffOkLowLimitStd( EMode.inv),
						new DiffOkLowLimitVar( EMode.inv),
						new ACSignalRange(     EMode.inv),
						new MeasuringRange(    EMode.inv),
						new ZeroOffset(        EMode.rw)
					}
				)
			);
			nw.Add(
				new OkLimits(
					"TachoSensor", null, null,
					new OkLimit[] {
						new OkDelay(           EMode.inv),
						new ComOkHighLimit(    EMode.inv, 1),
						new ComOkLowLimit(     EMode.inv, -22.5),
						new SigOkHighLimit(    EMode.inv, 1),
						new SigOkLowLimit(     EMode.inv, -22.5),
						new DiffOkHighLimit(   EMode.inv),
						new DiffOkLowLimitStd( EMode.inv),
						new DiffOkLowLimitVar( EMode.inv),
						new ACSignalRange(     EMode.inv),
						new MeasuringRange(    EMode.inv),
						new ZeroOffset(        EMode.rw)
					}
				)
			);
			nw.Add(
				new OkLimits(
					"TachoDisplacementSensor", "DS Model", null,
					new OkLimit[] {
						new OkDelay(           EMode.rw),
						new ComOkHighLimit(    EMode.rw, 1),
						new ComOkLowLimit(     EMode.rw, -1),
						new SigOkHighLimit(    EMode.rw, -0.5),
						new SigOkLowLimit(     EMode.inv, -22.5),
						new DiffOkHighLimit(   EMode.rw),
						new DiffOkLowLimitStd( EMode.inv),
						new DiffOkLowLimitVar( EMode.inv),
						new ACSignalRange(     EMode.inv),
						new MeasuringRange(    EMode.inv),
						new ZeroOffset(        EMode.rw)
					}
				)
			);
			nw.Add(
				new OkLimits(
					"TachoDisplacementSensor", null, null,
					new OkLimit[] {
						new OkDelay(           EMode.rw),
						new ComOkHighLimit(    EMode.rw, 1),
						new ComOkLowLimit(     EMode.rw, -22.5),
						new SigOkHighLimit(    EMode.rw, 1),
						new SigOkLowLimit(     EMode.inv, -22.5),
						new DiffOkHighLimit(   EMode.rw),
						new DiffOkLowLimitStd( EMode.inv),
						new DiffOkLowLimitVar( EMode.inv),
						new ACSignalRange(     EMode.inv),
						new MeasuringRange(    EMode.inv),
						new ZeroOffset(        EMode.rw)
					}
				)
			);
			nw.Add(
				new OkLimits(
					"AC/DCSensor", null, null,
					new OkLimit[] {
						new OkDelay(           EMode.rw),
						new ComOkHighLimit(    EMode.rw, 1),
						new ComOkLowLimit(     EMode.rw, -22.5),
						new SigOkHighLimit(    EMode.rw, 1),
						new SigOkLowLimit(     EMode.rw, -22.5),
						new DiffOkHighLimit(   EMode.rw),
						new DiffOkLowLimitStd( EMode.rw),
						new DiffOkLowLimitVar( EMode.rw),
						new ACSignalRange(     EMode.inv),
						new MeasuringRange(    EMode.inv),
						new ZeroOffset(        EMode.rw)
					}
				)
			);
			nw.Add(
				new OkLimits(
					"VSSensor", null, null,
					new OkLimit[] {
						new OkDelay(           EMode.rw),
						new ComOkHighLimit(    EMode.rw, -0.5),
						new ComOkLowLimit(     EMode.rw, -22.5),
						new SigOkHighLimit(    EMode.rw, -0.5),
						new SigOkLowLimit(     EMode.rw, -22.5),
						new DiffOkHighLimit(   EMode.inv),
						new DiffOkLowLimitStd( EMode.inv),
						new DiffOkLowLimitVar( EMode.inv),
						new ACSignalRange(     EMode.rw),
						new MeasuringRange(    EMode.rw),
						new ZeroOffset(        EMode.inv)
					}
				)
			);
			nw.Add(
				new OkLimits(
					"ACSensor", "AS Model", null,
					new OkLimit[] {
						new OkDelay(           EMode.rw),
						new ComOkHighLimit(    EMode.rw, 1),
						new ComOkLowLimit(     EMode.rw, -1),
						new SigOkHighLimit(    EMode.rw, -0.5),
						new SigOkLowLimit(     EMode.rw, -22.5),
						new DiffOkHighLimit(   EMode.inv),
						new DiffOkLowLimitStd( EMode.inv),
						new DiffOkLowLimitVar( EMode.inv),
						new ACSignalRange(     EMode.rw),
						new MeasuringRange(    EMode.rw),
						new ZeroOffset(        EMode.inv)
					}
				)
			);
			nw.Add(
				new OkLimits(
					"ACSensor", "TV Model", null,
					new OkLimit[] {
						new OkDelay(           EMode.rw),
						new ComOkHighLimit(    EMode.rw, -19),
						new ComOkLowLimit(     EMode.rw, -24),
						new SigOkHighLimit(    EMode.rw, -23.5),
						new SigOkLowLimit(     EMode.rw, -24.5),
						new DiffOkHighLimit(   EMode.inv),
						new DiffOkLowLimitStd( EMode.inv),
						new DiffOkLowLimitVar( EMode.inv),
						new ACSignalRange(     EMode.rw),
						new MeasuringRange(    EMode.rw, 5.0),
						new ZeroOffset(        EMode.inv)
					}
				)
			);
			nw.Add(
				new OkLimits(
					"ACSensor", null, null,
					new OkLimit[] {
						new OkDelay(           EMode.rw),
						new ComOkHighLimit(    EMode.rw, 1),
						new ComOkLowLimit(     EMode.rw, -22.5),
						new SigOkHighLimit(    EMode.rw, 1),
						new SigOkLowLimit(     EMode.rw, -22.5),
						new DiffOkHighLimit(   EMode.inv),
						new DiffOkLowLimitStd( EMode.inv),
						new DiffOkLowLimitVar( EMode.inv),
						new ACSignalRange(     EMode.rw),
						new MeasuringRange(    EMode.rw),
						new ZeroOffset(        EMode.inv)
					}
				)
			);
			// Final fallback of NewOkLimits. Its keys are all null, so every call with this table
			// matches at least this row.
			nw.Add(
				new OkLimits(
					null, null, null,
					new OkLimit[] {
						new OkDelay(           EMode.rw),
						new ComOkHighLimit(    EMode.rw, 1),
						new ComOkLowLimit(     EMode.rw, -22.5),
						new SigOkHighLimit(    EMode.rw, 1),
						new SigOkLowLimit(     EMode.rw, -22.5),
						new DiffOkHighLimit(   EMode.ro),
						new DiffOkLowLimitStd( EMode.ro),
						new DiffOkLowLimitVar( EMode.ro),
						new ACSignalRange(     EMode.rw),
						new MeasuringRange(    EMode.rw),
						new ZeroOffset(        EMode.inv)
					}
				)
			);
			NewOkLimits = nw;
		}
		#endregion

		#region BusinessRules
		/// <summary>
		/// Looks up the seven driving parameters, applies the limits at once and subscribes to
		/// later changes. If any parameter is missing, the rule is left inactive.
		/// </summary>
		public override void ActivateRule() {
			// Activating twice does nothing, so the ValueChanged handlers are never added twice.
			if( _IsActive ) return;

			base.ActivateRule();

			// base.ActivateRule may leave the rule inactive; in that case nothing is looked up or
			// subscribed.
			if( !_IsActive ) return;

			// The rackbench and sensor-module parameters are looked up on _Owner.Owner, while the
			// three sensor parameters are fetched without an element argument.
			Rackbench        = GetLookupParameter(_Owner.Owner as CLElementBase, "HardwareVersion");
			Rackbench_10_00  =   GetParameterBase(_Owner.Owner as CLElementBase, "Rackbench010_00_xx");
			Rackbench_10_01  =   GetParameterBase(_Owner.Owner as CLElementBase, "Rackbench010_01_xx");

			SensorModule     = GetLookupParameter(_Owner.Owner as CLElementBase, "SensorHardwareVersion");
			SensorModel      = GetLookupParameter( "SensorModel" );
			SensorType       = GetLookupParameter( "SensorType" );
			SensorWiring     = GetLookupParameter( "SensorWiring" );

			// All seven must exist, because ExecuteRule and SetLimitValue use them without null
			// checks.
			if(
				Rackbench       == null ||
				Rackbench_10_00 == null ||
				Rackbench_10_01 == null ||

				SensorModule    == null ||
				SensorModel     == null ||
				SensorType      == null ||
				SensorWiring    == null
			) {
				_IsActive = false;
				return;
			}

			// Applies the limits for the current selection before subscribing, so the parameters
			// match it immediately.
			ExecuteRule(null, EventArgs.Empty);

			// Only these five lookups trigger a rerun. Rackbench_10_00 and Rackbench_10_01 are
			// read on each run but not subscribed to.
			Rackbench       .ValueChanged += new EventHandler(TriggerRule);

			SensorModule    .ValueChanged += new EventHandler(TriggerRule);
			SensorModel     .ValueChanged += new EventHandler(TriggerRule);
			SensorType      .ValueChanged += new EventHandler(TriggerRule);
			SensorWiring    .ValueChanged += new EventHandler(TriggerRule);
		}

		/// <summary>
		/// Removes the same five handlers. Removing a newly created EventHandler works because
		/// delegates compare equal by target and method.
		/// </summary>
		public override void DeactivateRule() {
			if( !_IsActive ) return;

			if( Rackbench       != null ) Rackbench        .ValueChanged -= new EventHandler(TriggerRule);

			if( SensorModule    != null ) SensorModule     .ValueChanged -= new EventHandler(TriggerRule);
			if( SensorModel     != null ) SensorModel      .ValueChanged -= new EventHandler(TriggerRule);
			if( SensorType      != null ) SensorType       .ValueChanged -= new EventHandler(TriggerRule);
			if( SensorWiring    != null ) SensorWiring     .ValueChanged -= new EventHandler(TriggerRule);

			// The base deactivation runs last, after the handlers are removed.
			base.DeactivateRule();
		}

		/// <summary>
		/// Chooses a table and applies it. Returns false without touching any parameter when
		/// base.ExecuteRule declines; otherwise returns true.
		/// </summary>
		public override bool ExecuteRule(object sender, EventArgs args) {
			// When the base declines, no table is applied and no progress is shown.
			if( !base.ExecuteRule(sender, args) ) return false;
			
			// Both ids are reduced to table keys before matching. For example, "AirGapSensor"
			// becomes "ProcessSensor" and "SD08xR" becomes "DS Model".
			string sensorType       = findSensorTypeGroup (SensorType .LookupId);
			string sensorModelGroup = findSensorModelGroup(SensorModel.LookupId);
			// Both conditions are needed for NewOkLimits. A module other than "AMD6321" on a
			// transferred Rackbench_10_00 still gets OldOkLimits.
			if ( Rackbench_10_00.IsTransferred ) {
				if ( SensorModule.LookupId == "AMD6321") {
					ShowProgress( string.Format("Loading NewLimits for {0}/{1}/{2}.", sensorModelGroup, sensorType, SensorWiring.LookupId) );
					// SensorWiring is made editable only on this path, because only NewOkLimits
					// has rows keyed by wiring.
					SetParameterEnabled("SensorWiring", true);
					SetOkLimitParameters( NewOkLimits, sensorModelGroup, sensorType, SensorWiring.LookupId );
				}
				else {
					ShowProgress( string.Format("Loading OldLimits for {0}/{1}/{2}.", sensorModelGroup, sensorType, SensorWiring.LookupId) );
					// Every old row has null wiring, so the wiring parameter is disabled here. Its
					// LookupId is still passed, but it matches any row.
					SetParameterEnabled("SensorWiring", false);
					SetOkLimitParameters( OldOkLimits, sensorModelGroup, sensorType, SensorWiring.LookupId );
				}
			}
			else {
				// Same old-table path, taken when Rackbench_10_00 is not transferred, whatever
				// SensorModule holds.
				ShowProgress( string.Format("Loading OldLimits for {0}/{1}/{2}.", sensorModelGroup, sensorType, SensorWiring.LookupId) );
				SetParameterEnabled("SensorWiring", false);
				SetOkLimitParameters( OldOkLimits, sensorModelGroup, sensorType, SensorWiring.LookupId );
			}

			// Reached on every path that got past base.ExecuteRule, after whichever table was
			// applied.
			ShowCallbackEnded();
			
			return true;

		}
		#endregion

		#region Parameter LookupIds to SensorModelGroups
		/// <summary>
		/// Folds several type ids into the keys "VSSensor" and "ProcessSensor"; any other id is
		/// returned unchanged. A null id falls to default and comes back null, which matches only
		/// rows whose SensorType is null.
		/// </summary>
		private String findSensorTypeGroup( string SensorTypeLookupId ) {
			switch( SensorTypeLookupId ) {
				case "VS-8HzEQSensor":
				case "VS-15HzEQSensor":
				case "VSnEQSensor":
					return "VSSensor";

				case "ProcessSensor":
				case "AirGapSensor":
				case "MagneticFlux":
				case "RotorTemp":
				case "RunnerGap":
					return "ProcessSensor";

				default:
					return SensorTypeLookupId;
			}
		}

		/// <summary>
		/// Maps model ids to a model group. Only "DS Model", "AS Model" and "TV Model" appear as
		/// keys in the tables, so "Generic", "Process" and "VS Model" match only rows whose
		/// SensorModelGroup is null.
		/// </summary>
		private String findSensorModelGroup( string SensorModelLookupId ) {
			switch( SensorModelLookupId ) {
				case "Generic":
					return "Generic";

				case "Process":
					return "Process";

				case "AS020":
				case "AS022":
				case "AS030":
				case "AS062":
				case "AS063":
				case "AS064":
				case "AS065":
				case "AS068":
				case "AS069":
				case "AS070":
				case "AS073":
				case "AS079":
				case "AS080":
				case "AS477":
				case "AS667":
				case "AS668":
					return "AS Model";

				// AS247 alone maps to this group. It matches the TV Model rows, which have shifted
				// Com and Sig limits and a MeasuringRange of 5.0.
				case "AS247":
					return "TV Model";

				case "VS066":
				case "VS067":
				case "VS068":
				case "VS069":
				case "VS0168":
				case "VS0169":
				case "VS288":
				case "VS289":
				case "VS077":
				case "VS080":
				case "VS0177":
				case "VS277":
				case "VS079":
					return "VS Model";

				case "SD05x":
				case "DS82x1":
				case "DS82x3":
				case "DS82x5":
				case "DS105x":
				case "IN08x":
				case "INA08x":
				case "TS08x":
				case "SD08x":
				case "SDH15x":
				case "SD16x":
				case "SD05xR":
				case "DS82x1R":
				case "DS82x3R":
				case "DS82x5R":
				case "DS105xR":
				case "IN08xR":
				case "INA08xR":
				case "TS08xR":
				case "SD08xR":
				case "SDH15xR":
				case "SD16xR":
					return "DS Model";
			}
			// Any id not listed above, including null, becomes "Generic".
			return "Generic";
		}
		#endregion

		#region Applying the OkLimitTables to the Parameters
		/// <summary>
		/// Applies the first row of limitList whose keys all match, then returns. A null or empty
		/// list, or one with no matching row, leaves every parameter untouched.
		/// </summary>
		protected void SetOkLimitParameters(
			ArrayList limitList,
			string sensorModelGroup,
			string sensorType,
			string sensorWiring
		) {
			if( limitList == null || limitList.Count == 0 ) return;

			// Decides which of the chosen row's two "OkLow" entries is applied. It stays false
			// unless the owner's owner is a CLModule and one of the checks below holds.
			bool buggyOkLimits = false;
			if ( _Owner  != null && _Owner.Owner is CLModule ) {
				CLModule module = _Owner.Owner as CLModule;
				CLChannel channel = _Owner as CLChannel;
				CLLookupParameter myChannelType = GetLookupParameter(channel, "ChannelType");
				// A module carrying the FromResource flag sets it, whatever its application id or
				// channel type.
				if(module.ModuleFlags(EModuleFlags.FromResource)) {
					buggyOkLimits = true;
				}
				// For these two application ids, the flag depends on the channel's ChannelType
				// lookup; a missing ChannelType leaves it unset.
				if( module.ApplicationId == "SM-610-108" && myChannelType!=null && myChannelType.LookupId== "Vib.(ISO-Dual-2)") {
					buggyOkLimits = true;
				}
				if( module.ApplicationId == "SM-610-112" && myChannelType!=null && myChannelType.LookupId== "AxialPosition") {
					buggyOkLimits = true;
				}
				// These two application ids set the flag for every channel.
				if( module.ApplicationId == "SM-610-115") {
					buggyOkLimits = true;
				}
				if( module.ApplicationId == "SM-610-116") {
					buggyOkLimits = true;
				}

			}

			// Rows are tested in list order. Example in NewOkLimits: a DisplacementSensor with
			// model group "Generic" and wiring "Isolator" passes over the Direct rows, fails the
			// DS Model Isolator row on the model key, and matches the next row, which has a null
			// model group.
			foreach( OkLimits limits in limitList ) {
				// A null key in the row acts as a wildcard. A non-null key must equal the argument
				// exactly, using ordinal string comparison.
				if( limits.SensorModelGroup == null || limits.SensorModelGroup == sensorModelGroup ) {
					if( limits.SensorType == null || limits.SensorType == sensorType ) {
						if( limits.SensorWiring == null || limits.SensorWiring == sensorWiring ) {
							ShowProgress (
								string.Format( "Using Limits for {0}/{1}/{2}.",
									limits.SensorModelGroup ?? "<null>",
									limits.SensorType       ?? "<null>",
									limits.SensorWiring     ?? "<null>"
								)
							);

							foreach( OkLimit limit in limits.Limits ) {
								// The empty statements skip an entry: DiffOkLowLimitStd when the
								// flag is set, DiffOkLowLimitVar when it is not. Every other entry
								// is applied.
								if( limit is DiffOkLowLimitStd && buggyOkLimits);
								else if( limit is DiffOkLowLimitVar && !buggyOkLimits);
								else SetOkLimitParameter( limit );
							}
							// Stops at the first match, so later, broader rows never overwrite it.
							return;
						}
					}
				}
			}
			return;
		}

		/// <summary>
		/// Fetches the parameter by the entry's Name and sets mode and then value between one
		/// BeginUpdate and EndUpdate pair. A null entry or a name with no parameter does nothing.
		/// </summary>
		protected void SetOkLimitParameter( OkLimit limit ) {
			if( limit == null ) return;

			CLParameterBase param = GetParameterBase( limit.Name );
			if( param == null ) return;

			param.BeginUpdate();

				SetLimitMode (limit, param);
				SetLimitValue(limit, param);

			param.EndUpdate();
		}

		/// <summary>
		/// A Mode outside the three listed cases leaves IsDisplayed and IsEnabled as they are.
		/// </summary>
		private static void SetLimitMode( OkLimit limit, CLParameterBase param ) {
			switch( limit.Mode ) {
				case EMode.rw:
					param.IsDisplayed = true;
					param.IsEnabled   = true;
					break;

				case EMode.ro:
					param.IsDisplayed = true;
					param.IsEnabled   = false;
					break;

				case EMode.inv:
					param.IsDisplayed = false;
					param.IsEnabled   = false;
					break;
			}
		}

		/// <summary>
		/// Writes the table value only for ro and inv entries that carry one, so rw parameters keep
		/// whatever they already hold. It then sets min, max and step by limit type, for every
		/// mode.
		/// </summary>
		private void SetLimitValue( OkLimit limit, CLParameterBase param ) {
			if( limit.SetLimits && limit.Mode != EMode.rw ) {
				string u = null;

				// Range values are assigned while Unit is "g", and the previous unit is restored
				// afterwards. If the previous unit was null, u stays null and the unit is left as
				// "g".
				if( limit.LimitType == ELimitType.Range ) {
					u = param.Unit;
					param.Unit = "g";
				}

				param.D = limit.Value;

				if( u != null ) param.Unit = u;
			}

			// Other and Range match no case, so OkDelay and MeasuringRange keep their existing
			// min, max and step.
			switch( limit.LimitType ) {
				case ELimitType.Sig:
				case ELimitType.Com:
					// For Sig and Com, only the Rackbench_10_01 flag picks the bounds;
					// SensorModule plays no part, unlike the Diff case below.
					if( Rackbench_10_01.IsTransferred ) {
						param.QuantityD = 0.01;
						param.MinD =  -24.50;
						param.MaxD =    1.45;
					}
					else {
						param.QuantityD = 0.1;
						param.MinD =  -22.50;
						param.MaxD =    1.00;
					}
					break;

				// Diff has three outcomes. With Rackbench_10_01 transferred, steps are 0.01 and
				// the minimum is -23.5 for "AMD6321" or -23 for other modules. Otherwise steps are
				// 0.1 with a maximum of -0.5.
				case ELimitType.Diff:
					if( Rackbench_10_01.IsTransferred ) {
						if ( SensorModule.LookupId == "AMD6321") {
							param.QuantityD = 0.01;
							param.MinD =  -23.50;
							param.MaxD =    1.50;
						}
						else {
							param.QuantityD = 0.01;
							param.MinD =  -23.00;
							param.MaxD =    1.50;
						}
					}
					else {
						param.QuantityD = 0.1;
						param.MinD =  -22.50;
						param.MaxD =   -0.50;
					}
					break;

				// AC bounds are set without a step; QuantityD keeps its current value.
				case ELimitType.AC:
					param.MinD =    0.50;
					param.MaxD =   24.00;
					break;

				// Offset bounds allow only zero or negative values, and as with AC no step is set.
				case ELimitType.Zero:
					param.MinD = -25.00;
					param.MaxD =   0.00;
					break;
			}
		}
		#endregion
	}
}
