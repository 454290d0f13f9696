/*
 * Translates an adapted measurement element to and from its MeasurementSetup record, using one
 * shared transfer routine for both directions. On Save, GetMeasurementSetup picks the setup class
 * from the measurement type, TransferMeasurementSetup fills it, and the parent CLDBChannelHandler
 * stores it. On Load, the parent supplies the record for the machine state index and one-based
 * setup number, and the same routine copies it back onto the element. The routine moves the common
 * fields first, then uses reflection to call the TransferMeasurementSetup overload for the setup's
 * class and for each of its base classes, and finishes with the generic parameters. Helpers
 * convert spectrum limits between double and float arrays, and turn reference parameters into
 * channel node ids or measurement node keys and back.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.CompassSimulator;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.Controller.DatabaseConnection
{
	/// <summary>
	/// Save and Load require the base handler's _Element to be a CLAdaptedMeasurement owned by a
	/// CLMachineState, because both read from it through as-casts without checking the result.
	/// </summary>
	public class CLDBAdaptedMeasurementHandler : CLDBMeasurementHandler
	{
		/// <summary>
		/// Passes the element straight to the base handler; no setup object is built until Save or
		/// Load runs.
		/// </summary>
		public CLDBAdaptedMeasurementHandler(CLElementBase element) : base(element)
		{}
 
		#region Save >>
 
		/// <summary>
		/// Builds a blank setup of the class that matches the measurement type, fills it from the
		/// element, then hands it to the parent. The parent must be a CLDBChannelHandler or the
		/// cast throws. The setup is handed over only after it has been filled, so an exception
		/// during the transfer adds nothing to the parent.
		/// </summary>
		public override void Save (CLDBHandler parentHandler)
		{
			CLAdaptedMeasurement am = _Element as CLAdaptedMeasurement;

			MeasurementSetup setup = GetMeasurementSetup(am);
			TransferMeasurementSetup(setup, am, Direction.Save);
			((CLDBChannelHandler)parentHandler).AddAdaptedMeasurementSetup(setup);
		}

		#endregion << Save

		#region Load >>
 
		/// <summary>
		/// loads an adapted measurement with the setup held by the parent channel handler
		/// </summary>
		/// <param name="parentHandler">parent DB provider</param>
		/// <param name="fromServer">not used</param>
		public override void Load(CLDBHandler parentHandler, bool fromServer)
		{
			CLAdaptedMeasurement am = _Element as CLAdaptedMeasurement;

			// The element's owner must be a CLMachineState, since ms.Index is read without a null
			// check.
			CLMachineState ms = am.Owner as CLMachineState;
		    // The lookup key mirrors Save: the machine state index plus the one-based setup
		    // number. An element with Index 2 in machine state 0 is fetched as setup 3 of state 0.
		    MeasurementSetup setup = ((CLDBChannelHandler)parentHandler).GetAdaptedMeasurementSetup(ms.Index, am.Index + 1);

			// A missing record aborts the load with BaseException before any field of the element
			// is touched.
			if(setup == null)
			{
				throw new BaseException("No setup data for AdaptedMeasurement: "+ am.FullName);
			}
			Load(setup);
		}
 
		/// <summary>
		/// loads an adapted measurement with a setup
		/// </summary>
		/// <param name="setup">the setup</param>
		public void Load(MeasurementSetup setup)
		{
			// Can also be called directly with a setup obtained elsewhere. IsLoaded is set only
			// after the transfer finishes, so an exception thrown by any transfer step leaves the
			// flag as it was.
			CLAdaptedMeasurement am = _Element as CLAdaptedMeasurement;
			TransferMeasurementSetup(setup, am, Direction.Load);

			_Element.IsLoaded = true;
		}
 
		/// <summary>
		/// Refreshes only the spectrum alarm limits of the element, from the measurement found by
		/// the element's node key, and leaves every other field alone. Returns false when that
		/// measurement is not loaded or is not array based, and true once the limits have been
		/// copied.
		/// </summary>
		public bool UpdateArrayLimits()
		{
			MeasurementProvider measurement = new MeasurementProvider(_Element.GetNodeKey());

			if(!measurement.IsLoaded) return false;
			if(!(measurement.Measurement is ArrayMeasurementSetup)) return false;

			TransferArrayLimits(measurement.Measurement as ArrayMeasurementSetup, Direction.Load);
			return true;
		}
 
		#endregion << Load
 
		#region TransferValue

		/// <summary>
		/// Typed wrappers around the base TransferValue(Enum, ...) overload. The value is boxed as
		/// Enum and passed through; on Save the returned Enum is cast back to the field's type. On
		/// Load the base call's result is discarded and the incoming value is returned unchanged,
		/// so the setup field keeps its value and only the base call's own effect counts.
		/// </summary>
		protected FrequencyMode TransferValue(FrequencyMode toSave, Enum parameterName, Direction direction)
		{
			Enum save = toSave;

			save = TransferValue(save, parameterName, direction);
			if(direction == Direction.Save)
			{
				// The cast requires the base call to return a value of this same enum type; any
				// other enum raises InvalidCastException.
				toSave = (FrequencyMode)save;
			}
			return toSave;
		}

		protected Weighting TransferValue(Weighting toSave, Enum parameterName, Direction direction)
		{
			Enum save = toSave;

			save = TransferValue(save, parameterName, direction);
			if(direction == Direction.Save)
			{
				toSave = (Weighting)save;
			}
			return toSave;
		}

		protected FrequencySpan TransferValue(FrequencySpan toSave, Enum parameterName, Direction direction)
		{
			Enum save = toSave;

			save = TransferValue(save, parameterName, direction);
			if(direction == Direction.Save)
			{
				toSave = (FrequencySpan)save;
			}
			return toSave;
		}

		protected OrderSpan TransferValue(OrderSpan toSave, Enum parameterName, Direction direction)
		{
			Enum save = toSave;

			save = TransferValue(save, parameterName, direction);
			if(direction == Direction.Save)
			{
				toSave = (OrderSpan)save;
			}
			return toSave;
		}

		protected FreqEnvelope TransferValue(FreqEnvelope toSave, Enum parameterName, Direction direction)
		{
			Enum save = toSave;

			save = TransferValue(save, parameterName, direction);
			if(direction == Direction.Save)
			{
				toSave = (FreqEnvelope)save;
			}
			return toSave;
		}

		protected FreqOct12 TransferValue(FreqOct12 toSave, Enum parameterName, Direction direction)
		{
			Enum save = toSave;

			save = TransferValue(save, parameterName, direction);
			if(direction == Direction.Save)
			{
				toSave = (FreqOct12)save;
			}
			return toSave;
		}

		protected FreqOct3 TransferValue(FreqOct3 toSave, Enum parameterName, Direction direction)
		{
			Enum save = toSave;

			save = TransferValue(save, parameterName, direction);
			if(direction == Direction.Save)
			{
				toSave = (FreqOct3)save;
			}
			return toSave;
		}

		protected FreqOct1 TransferValue(FreqOct1 toSave, Enum parameterName, Direction direction)
		{
			Enum save = toSave;

			save = TransferValue(save, parameterName, direction);
			if(direction == Direction.Save)
			{
				toSave = (FreqOct1)save;
			}
			return toSave;
		}

		protected AverageMode TransferValue(AverageMode toSave, Enum parameterName, Direction direction)
		{
			Enum save = toSave;

			save = TransferValue(save, parameterName, direction);
			if(direction == Direction.Save)
			{
				toSave = (AverageMode)save;
			}
			return toSave;
		}

		protected RotationDirection TransferValue(RotationDirection toSave, Enum parameterName, Direction direction)
		{
			Enum save = toSave;

			save = TransferValue(save, parameterName, direction);
			if(direction == Direction.Save)
			{
				toSave = (RotationDirection)save;
			}
			return toSave;
		}

		/// <summary>
		/// Overload resolution picks these typed wrappers whenever the field has the matching enum
		/// type, so callers such as the cm transfer get a typed value back without casting.
		/// </summary>
		protected MeasurementSubType TransferValue(MeasurementSubType toSave, Enum parameterName, Direction direction)
		{
			Enum save = toSave;

			save = TransferValue(save, parameterName, direction);
			if(direction == Direction.Save)
			{
				toSave = (MeasurementSubType)save;
			}
			return toSave;
		}

		#endregion << TransferValue
 
		#region TransferMeasurement

		/// <summary>
		/// Factory keyed on the measurement type; each supported type gets a fresh, unfilled setup
		/// object. Any other type throws. Adding a new EAdaptedMeasurementType therefore needs a
		/// case here and a matching TransferMeasurementSetup overload for the reflection dispatch.
		/// </summary>
		protected MeasurementSetup GetMeasurementSetup(CLAdaptedMeasurement am)
		{
			switch(am.MeasurementType)
			{
				case EAdaptedMeasurementType.Autospectrum:
					return new autospectrum();
				case EAdaptedMeasurementType.SlowEnvDemod:
					return new sed();
				case EAdaptedMeasurementType.CustomParameterBand70:
					return new cpb70();
				case EAdaptedMeasurementType.CustomParameterBand23:
					return new cpb23();
				case EAdaptedMeasurementType.CustomParameterBand6:
					return new cpb6();
				case EAdaptedMeasurementType.CustomScalar:
					return new cs();
				case EAdaptedMeasurementType.DataUpdateTime:
					return new dut();
				case EAdaptedMeasurementType.SetValueStatus:
					return new svs();
				case EAdaptedMeasurementType.BlockedNoProcessParameter:
					return new bp();
				case EAdaptedMeasurementType.RotationalSpeed:
					return new rpm();
				case EAdaptedMeasurementType.GapDelayCompGap:
					return new gdc();
				case EAdaptedMeasurementType.Harmonics2Mag:
					return new xh2ma();
				case EAdaptedMeasurementType.OrderMag:
					return new x1ma();
				case EAdaptedMeasurementType.OrderPhase:
					return new x1ph();
				case EAdaptedMeasurementType.Subharmonics2Mag:
					return new x2ma();
				case EAdaptedMeasurementType.Subharmonics2Phase:
					return new x2ph();
				case EAdaptedMeasurementType.HarmonicIndicesMag:
					return new xxma();
				case EAdaptedMeasurementType.HarmonicIndicesPhase:
					return new xxph();
				case EAdaptedMeasurementType.IntegerHarmonicIndicesMag:
					return new xyma();
				case EAdaptedMeasurementType.IntegerHarmonicIndicesPhase:
					return new xyph();
				case EAdaptedMeasurementType.RestodPosition:
					return new res();
				// These four segmented-cable cases share the seg class. On Save they are told
				// apart only by the Measname that GetSegmentedMeasName derives.
				case EAdaptedMeasurementType.SegmentedCableEndOverallValue:
				case EAdaptedMeasurementType.SegmentedCableEndWithMotorValue:
				case EAdaptedMeasurementType.SegmentedCableToPedestalValue:
				case EAdaptedMeasurementType.SegmentedCableOverallValue:
					return new seg();
				case EAdaptedMeasurementType.InstantaneousMultiplexer:
					return new cm();
				default:
					throw new BaseException("No Setup data class for adapted measurement: " + am.FullName);
			}
		}

		/// <summary>
		/// Runs one transfer in either direction, in this order: common fields, then every
		/// type-specific overload reached by reflection, then the generic parameter list. The same
		/// code serves both directions: on Save each step reads the element and writes the setup,
		/// and on Load it does the reverse.
		/// </summary>
		private void TransferMeasurementSetup(MeasurementSetup setup, CLAdaptedMeasurement am, Direction direction)
		{
			if(direction == Direction.Save)
			{
				// Setup numbers are one-based. Element Index 0 is saved as SetupNumber 1, which
				// matches the Index + 1 lookup in Load.
				setup.SetupNumber = am.Index + 1;
				setup.Visible = am.Visible;
				// MachineVisible is written as true on every Save and is not read back on Load.
				setup.MachineVisible = true;
				setup.Enable = am.Active;
			}
			else
			{
				// On Load, Visible and Active come straight from the setup; SetupNumber and
				// MachineVisible are not copied back.
				am.Visible = setup.Visible;
				am.Active = setup.Enable;
			}

			if(direction == Direction.Load)
			{
				// For cm setups the subtype is transferred on Load ahead of the common fields. The
				// cm overload reached by the reflection loop below transfers it once more.
				if(setup is cm)
				{
					(setup as cm).MeasurementSubType = TransferValue((setup as cm).MeasurementSubType, EAdaptedMeasurementParameterNames.MeasurementSubType, direction);
				}
			}

            setup.Description = TransferValue(setup.Description, EMeasurementParameterNames.Description, direction);
            setup.Unit = TransferValue(setup.Unit, EMeasurementParameterNames.Unit, direction);
            // DeletePrevious is transferred only on Save.
            if (direction == Direction.Save)
            {
                setup.DeletePrevious = TransferValue(setup.DeletePrevious, EMeasurementParameterNames.DeletePrevious, direction);
            }
            // The absolute deadband is skipped for svs, tf and dut setups.
            if (!(setup is svs) && !(setup is tf) && !(setup is dut))
            {
                setup.Deadband = TransferValue(setup.Deadband, EMeasurementParameterNames.Deadband, direction);
            }
            // Reflection dispatch. Every public subclass of MeasurementSetup in that assembly that
            // is the setup's own class or one of its base classes gets its
            // TransferMeasurementSetup(type, Direction) overload invoked. A setup deriving from
            // ArrayMeasurementSetup or ScalarMeasurementSetup therefore runs both that shared
            // overload and its own. The overloads run in the order GetTypes lists the types.
            // MeasurementSetup itself fails IsSubclassOf, so this method is not re-entered.
            Type setupBaseType = typeof(MeasurementSetup);
            foreach (Type t in setupBaseType.Assembly.GetTypes())
            {
                if (t.IsPublic && t.IsSubclassOf(setupBaseType))
                {
                    if (t == setup.GetType() || setup.GetType().IsSubclassOf(t))
                    {
                        // The lookup runs on this.GetType() with instance, public and non-public
                        // flags, so protected and public overloads are found alike. Each matching
                        // type needs such an overload, because Invoke is called directly on
                        // GetMethod's result.
                        this.GetType().GetMethod("TransferMeasurementSetup", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { t, typeof(Direction) }, null).Invoke(this, new Object[] { setup, direction });
                    }
                }
            }

			// Generic parameters are transferred last against the element's ParameterList, after
			// all typed fields.
			setup.GenericParameters = TransferGenericParameters(setup.GenericParameters, _Element.ParameterList, direction);
		}
 
		/// <summary>
		/// Shared part for array-based setups, reached through the reflection loop. Save stamps the
		/// owning machine state's index and throws if the owner is not a CLMachineState; Load does
		/// not read MachineState back.
		/// </summary>
		protected void TransferMeasurementSetup(ArrayMeasurementSetup setup, Direction direction)
		{
			if(direction == Direction.Save)
			{
				CLMachineState ms = _Element.Owner as CLMachineState;

				if(ms == null)
				{
					throw new BaseException("No MachineState for this adapted measurement: "+ _Element.FullName);
				}
				setup.MachineState = ms.Index;
			}
			// The relative deadband is skipped for svs, tf, dut and seg setups.
			if(!(setup is svs) && !(setup is tf) && !(setup is dut) && !(setup is seg))
			{
				setup.DeadbandRel = TransferValue(setup.DeadbandRel, EMeasurementParameterNames.DeadbandRel, direction);
			}
			// The spectrum alarm limits are moved by the same helper that UpdateArrayLimits uses.
			TransferArrayLimits(setup, direction);

			// Every array setup except svs carries LogPeriod.
			if(!(setup is svs))
			{
				setup.LogPeriod = TransferValue(setup.LogPeriod, EAdaptedMeasurementParameterNames.LogPeriod, direction);
			}
		}

		/// <summary>
		/// Copies the four spectrum alarm limits and the reference between the setup and the
		/// element. Returns false only when the element is not an adapted measurement. On Load a
		/// setup without Limits leaves the element unchanged. On Save a missing Limits object is
		/// created first, so all five entries are written.
		/// </summary>
		private bool TransferArrayLimits(ArrayMeasurementSetup setup, Direction direction)
		{
			CLAdaptedMeasurement am = _Element as CLAdaptedMeasurement;
 
			if(am == null)
			{
				return false;
			}
 
			if((direction == Direction.Load) && (setup.Limits != null))
			{
				// On Load each limit is rebuilt by widening its float data into doubles. A limit
				// that is absent, or has no LimitData, becomes null on the element.
				am.DhLimit = GetSpectrumLimits(setup.Limits.DangerHigh);
				am.DlLimit = GetSpectrumLimits(setup.Limits.DangerLow);
				am.AhLimit = GetSpectrumLimits(setup.Limits.AlertHigh);
				am.AlLimit = GetSpectrumLimits(setup.Limits.AlertLow);
				am.Reference   = GetSpectrumReference(setup.Limits.Reference);
			}
			else if(direction == Direction.Save)
			{
				if(setup.Limits == null)
					setup.Limits = new SpectrumLimitSetup();

				// On Save the doubles are narrowed to float. A limit of 0.1 is stored as 0.1f and
				// reads back as about 0.10000000149.
				setup.Limits.DangerHigh = GetSpectrumLimits(am.DhLimit);
				setup.Limits.DangerLow  = GetSpectrumLimits(am.DlLimit);
				setup.Limits.AlertHigh  = GetSpectrumLimits(am.AhLimit);
				setup.Limits.AlertLow   = GetSpectrumLimits(am.AlLimit);
				setup.Limits.Reference  = GetSpectrumReference(am.Reference);
			}
			return true;
		}
 
		/// <summary>
		/// Shared part for scalar setups, reached through the reflection loop. Save stamps the
		/// machine state index as in the array overload, then the trend settings and the limits are
		/// transferred in that order.
		/// </summary>
		protected void TransferMeasurementSetup(ScalarMeasurementSetup setup, Direction direction)
		{
			if(direction == Direction.Save)
			{
				CLMachineState ms = _Element.Owner as CLMachineState;

				if(ms == null)
				{
					throw new BaseException("No MachineState for this adapted measurement: " + _Element.FullName);
				}
				setup.MachineState = ms.Index;
			}
 			TransferTrendSettings(setup, direction);
			TransferLimitValues(setup, direction);
		}
 
		/// <summary>
		/// Measname is written only on Save. The tacho reference parameter must carry exactly the
		/// ADAPTED_MEASURMENT reference type, or TransferReferenceParameter throws.
		/// </summary>
		protected void TransferMeasurementSetup(autospectrum setup, Direction direction)
		{
			if(direction == Direction.Save)
			{
				setup.Measname = MeasName.AUTO_SPEC;
			}
			setup.Average = TransferValue(setup.Average, EMeasurementParameterNames.Average, direction);
			setup.Detector = TransferValue(setup.Detector, EMeasurementParameterNames.Detector, direction);
			setup.Divider = TransferValue(setup.Divider, EAdaptedMeasurementParameterNames.Divider, direction);
			setup.Multiplier = TransferValue(setup.Multiplier, EAdaptedMeasurementParameterNames.Multiplier, direction);
			setup.OverLap = TransferValue(setup.OverLap, EAdaptedMeasurementParameterNames.AutoSpectrumOverlap, direction);
			setup.Mode	 = TransferValue(setup.Mode, EAdaptedMeasurementParameterNames.AutoSpectrumMode, direction);
			setup.Lines	 = TransferValue(setup.Lines, EAdaptedMeasurementParameterNames.AutoSpectrumLines, direction);
			setup.Weighting	= TransferValue(setup.Weighting, EAdaptedMeasurementParameterNames.AutoSpectrumWeighting, direction);
			setup.Frequencyspan	= TransferValue(setup.Frequencyspan, EAdaptedMeasurementParameterNames.AutoSpectrumFSpan, direction);
			setup.Orderspan	= TransferValue(setup.Orderspan, EAdaptedMeasurementParameterNames.AutoSpectrumOSpan, direction);
			setup.TachoChannelId = TransferReferenceParameter(setup.TachoChannelId, EAdaptedMeasurementParameterNames.TachoChannel, EReferenceType.ADAPTED_MEASURMENT, direction);
		}
 
		/// <summary>
		/// Same averaging, detector, overlap, lines, weighting and span fields as autospectrum,
		/// without mode, order span, gear or tacho. Lower and Upper map to the frequency high-pass
		/// and low-pass parameters.
		/// </summary>
		protected void TransferMeasurementSetup(sed setup, Direction direction)
		{
			if(direction == Direction.Save)
			{
				setup.Measname = MeasName.SED;
			}
			setup.Average = TransferValue(setup.Average, EMeasurementParameterNames.Average, direction);
			setup.Detector = TransferValue(setup.Detector, EMeasurementParameterNames.Detector, direction);
			setup.Overlap = TransferValue(setup.Overlap, EAdaptedMeasurementParameterNames.AutoSpectrumOverlap, direction);
			setup.Lines	 = TransferValue(setup.Lines, EAdaptedMeasurementParameterNames.AutoSpectrumLines, direction);
			setup.Weighting	= TransferValue(setup.Weighting, EAdaptedMeasurementParameterNames.AutoSpectrumWeighting, direction);
			setup.Span	= TransferValue(setup.Span, EAdaptedMeasurementParameterNames.AutoSpectrumFSpan, direction);
			setup.Lower	= TransferValue(setup.Lower, EAdaptedMeasurementParameterNames.FreqHPFilter, direction);
			setup.Upper	= TransferValue(setup.Upper, EAdaptedMeasurementParameterNames.FreqLPFilter, direction);
		}
 
		/// <summary>
		/// For the cpb setups the Average field is bound to the MeasTime parameter, not to Average
		/// as in autospectrum and sed. The three cpb overloads differ only in Measname.
		/// </summary>
		protected void TransferMeasurementSetup(cpb70 setup, Direction direction)
		{
			if(direction == Direction.Save)
			{
				setup.Measname = MeasName.CPB_70;
			}
			setup.Average = TransferValue(setup.Average, EMeasurementParameterNames.MeasTime, direction);
			setup.Detector = TransferValue(setup.Detector, EMeasurementParameterNames.Detector, direction);
            setup.Lower = TransferValue(setup.Lower, EAdaptedMeasurementParameterNames.CpbHPFilter, direction);
            setup.Upper = TransferValue(setup.Upper, EAdaptedMeasurementParameterNames.CpbLPFilter, direction);
		}
 
		protected void TransferMeasurementSetup(cpb23 setup, Direction direction)
		{
			if(direction == Direction.Save)
			{
				setup.Measname = MeasName.CPB_23;
			}
			setup.Average = TransferValue(setup.Average, EMeasurementParameterNames.MeasTime, direction);
			setup.Detector = TransferValue(setup.Detector, EMeasurementParameterNames.Detector, direction);
			setup.Lower = TransferValue(setup.Lower, EAdaptedMeasurementParameterNames.CpbHPFilter, direction);
			setup.Upper = TransferValue(setup.Upper, EAdaptedMeasurementParameterNames.CpbLPFilter, direction);
		}
 
		protected void TransferMeasurementSetup(cpb6 setup, Direction direction)
		{
			if(direction == Direction.Save)
			{
				setup.Measname = MeasName.CPB_6;
			}
			setup.Average = TransferValue(setup.Average, EMeasurementParameterNames.MeasTime, direction);
			setup.Detector = TransferValue(setup.Detector, EMeasurementParameterNames.Detector, direction);
			setup.Lower = TransferValue(setup.Lower, EAdaptedMeasurementParameterNames.CpbHPFilter, direction);
			setup.Upper = TransferValue(setup.Upper, EAdaptedMeasurementParameterNames.CpbLPFilter, direction);
		}

		/// <summary>
		/// On Save the detector is forced to CUSTOM, and on Load it is not transferred back.
		/// Formula and range move in both directions.
		/// </summary>
		protected void TransferMeasurementSetup(cs setup, Direction direction)
		{
			if(direction == Direction.Save)
			{
				setup.Measname = MeasName.CS;
				setup.Detector = DetectorType.CUSTOM;
			}
			setup.Formula = TransferValue(setup.Formula, EAdaptedMeasurementParameterNames.FullFormula, direction);
			setup.RangeHigh = TransferValue(setup.RangeHigh, EAdaptedMeasurementParameterNames.RangeHigh, direction);
			setup.RangeLow = TransferValue(setup.RangeLow, EAdaptedMeasurementParameterNames.RangeLow, direction);
		}

		/// <summary>
		/// YChannel is moved only when the element has an XChannel parameter. That parameter's
		/// reference type must equal CHANNEL, STATIC_VALUE and ADAPTED_MEASURMENT combined, because
		/// the type check is an equality test.
		/// </summary>
		protected void TransferMeasurementSetup(bp setup, Direction direction)
		{
            if (direction == Direction.Save)
            {
                setup.Measname = MeasName.BP;
            }
            setup.Detector = TransferValue(setup.Detector, EMeasurementParameterNames.Detector, direction);
			setup.MeasTime = TransferValue(setup.MeasTime, EMeasurementParameterNames.MeasTime, direction);
			setup.LogPeriod = TransferValue(setup.LogPeriod, EAdaptedMeasurementParameterNames.LogPeriod, direction);
			// The bp upper and lower limits reuse the primary measurement's X alarm parameter
			// names.
			setup.UpperLimit = TransferValue(setup.UpperLimit, EPrimaryMeasurementParameterNames.XAlarmHigh, direction);
			setup.LowerLimit = TransferValue(setup.LowerLimit, EPrimaryMeasurementParameterNames.XAlarmLow, direction);
			if(_Element.ParameterList[EAdaptedMeasurementParameterNames.XChannel] != null)
			{
			    setup.YChannel = TransferReferenceParameter(setup.YChannel, EAdaptedMeasurementParameterNames.XChannel, EReferenceType.CHANNEL | EReferenceType.STATIC_VALUE | EReferenceType.ADAPTED_MEASURMENT, direction);
			}
		}

		/// <summary>
		/// Beyond the common fields only the gear multiplier, divider and log period are moved;
		/// there is no tacho reference.
		/// </summary>
		protected void TransferMeasurementSetup(rpm setup, Direction direction)
		{
			if(direction == Direction.Save)
			{
				setup.Measname = MeasName.RPM;
			}
			setup.Multiplier = TransferValue(setup.Multiplier, EAdaptedMeasurementParameterNames.Multiplier, direction);
			setup.Divider = TransferValue(setup.Divider, EAdaptedMeasurementParameterNames.Divider, direction);
			setup.LogPeriod = TransferValue(setup.LogPeriod, EAdaptedMeasurementParameterNames.LogPeriod, direction);
		}

		/// <summary>
		/// Moves the same gear, log period and tacho fields as the order overloads, plus a
		/// measurement time, but no detector.
		/// </summary>
		protected void TransferMeasurementSetup(gdc setup, Direction direction)
		{
			if(direction == Direction.Save)
			{
				setup.Measname = MeasName.GDC;
			}
			setup.MeasTime = TransferValue(setup.MeasTime, EMeasurementParameterNames.MeasTime, direction);
			setup.Multiplier = TransferValue(setup.Multiplier, EAdaptedMeasurementParameterNames.Multiplier, direction);
			setup.Divider = TransferValue(setup.Divider, EAdaptedMeasurementParameterNames.Divider, direction);
			setup.LogPeriod = TransferValue(setup.LogPeriod, EAdaptedMeasurementParameterNames.LogPeriod, direction);
			setup.TachoChannelId = TransferReferenceParameter(setup.TachoChannelId, EAdaptedMeasurementParameterNames.TachoChannel, EReferenceType.ADAPTED_MEASURMENT, direction);
        }

		/// <summary>
		/// The magnitude overloads for xh2ma, x1ma and x2ma move identical fields and differ only
		/// in Measname. xxma and xyma add an order bound to Order and HOrder respectively.
		/// </summary>
		public void TransferMeasurementSetup(xh2ma setup, Direction direction)
		{
			if(direction == Direction.Save)
			{
				setup.Measname = MeasName.XH2MAG;
			}
			setup.Detector = TransferValue(setup.Detector, EMeasurementParameterNames.Detector, direction);
			setup.MeasTime = TransferValue(setup.MeasTime, EMeasurementParameterNames.MeasTime, direction);
			setup.LogPeriod = TransferValue(setup.LogPeriod, EAdaptedMeasurementParameterNames.LogPeriod, direction);
			setup.Divider = TransferValue(setup.Divider, EAdaptedMeasurementParameterNames.Divider, direction);
			setup.Multiplier = TransferValue(setup.Multiplier, EAdaptedMeasurementParameterNames.Multiplier, direction);
			setup.TachoChannelId = TransferReferenceParameter(setup.TachoChannelId, EAdaptedMeasurementParameterNames.TachoChannel, EReferenceType.ADAPTED_MEASURMENT, direction);
		}
 
		public void TransferMeasurementSetup(x1ma setup, Direction direction)
		{
			if(direction == Direction.Save)
			{
				setup.Measname = MeasName.ORDERMAG;
			}
			setup.Detector = TransferValue(setup.Detector, EMeasurementParameterNames.Detector, direction);
			setup.MeasTime = TransferValue(setup.MeasTime, EMeasurementParameterNames.MeasTime, direction);
			setup.LogPeriod = TransferValue(setup.LogPeriod, EAdaptedMeasurementParameterNames.LogPeriod, direction);
			setup.Divider = TransferValue(setup.Divider, EAdaptedMeasurementParameterNames.Divider, direction);
			setup.Multiplier = TransferValue(setup.Multiplier, EAdaptedMeasurementParameterNames.Multiplier, direction);
			setup.TachoChannelId = TransferReferenceParameter(setup.TachoChannelId, EAdaptedMeasurementParameterNames.TachoChannel, EReferenceType.ADAPTED_MEASURMENT, direction);
        }
 
		/// <summary>
		/// Phase setups move only the name here. Any other fields they carry come from base-class
		/// overloads reached by the reflection loop and from the generic parameters.
		/// </summary>
		protected void TransferMeasurementSetup(x1ph setup, Direction direction)
		{
			if(direction == Direction.Save)
			{
				setup.Measname = MeasName.ORDERPHASE;
			}
		}
  
		public void TransferMeasurementSetup(x2ma setup, Direction direction)
		{
			if(direction == Direction.Save)
			{
				setup.Measname = MeasName.H2MAG;
			}
			setup.Detector = TransferValue(setup.Detector, EMeasurementParameterNames.Detector, direction);
			setup.MeasTime = TransferValue(setup.MeasTime, EMeasurementParameterNames.MeasTime, direction);
			setup.LogPeriod = TransferValue(setup.LogPeriod, EAdaptedMeasurementParameterNames.LogPeriod, direction);
			setup.Divider = TransferValue(setup.Divider, EAdaptedMeasurementParameterNames.Divider, direction);
			setup.Multiplier = TransferValue(setup.Multiplier, EAdaptedMeasurementParameterNames.Multiplier, direction);
			setup.TachoChannelId = TransferReferenceParameter(setup.TachoChannelId, EAdaptedMeasurementParameterNames.TachoChannel, EReferenceType.ADAPTED_MEASURMENT, direction);
        }
 
		protected void TransferMeasurementSetup(x2ph setup, Direction direction)
		{
			if(direction == Direction.Save)
			{
				setup.Measname = MeasName.H2PH;
			}
		}
 
		public void TransferMeasurementSetup(xxma setup, Direction direction)
		{
			if(direction == Direction.Save)
			{
				setup.Measname = MeasName.ORDERMAG_SC;
			}
			setup.Detector = TransferValue(setup.Detector, EMeasurementParameterNames.Detector, direction);
			setup.Order = TransferValue(setup.Order, EMeasurementParameterNames.Order, direction);
			setup.MeasTime = TransferValue(setup.MeasTime, EMeasurementParameterNames.MeasTime, direction);
			setup.LogPeriod = TransferValue(setup.LogPeriod, EAdaptedMeasurementParameterNames.LogPeriod, direction);
			setup.Divider = TransferValue(setup.Divider, EAdaptedMeasurementParameterNames.Divider, direction);
			setup.Multiplier = TransferValue(setup.Multiplier, EAdaptedMeasurementParameterNames.Multiplier, direction);
			setup.TachoChannelId = TransferReferenceParameter(setup.TachoChannelId, EAdaptedMeasurementParameterNames.TachoChannel, EReferenceType.ADAPTED_MEASURMENT, direction);
        }
 
		/// <summary>
		/// Besides the name, only the order is moved, through Order; xyph uses HOrder instead.
		/// </summary>
		protected void TransferMeasurementSetup(xxph setup, Direction direction)
		{
			if(direction == Direction.Save)
			{
				setup.Measname = MeasName.ORDERPHASE_SC;
			}
			setup.Order = TransferValue(setup.Order, EMeasurementParameterNames.Order, direction);
		}
 
		public void TransferMeasurementSetup(xyma setup, Direction direction)
		{
			if(direction == Direction.Save)
			{
				setup.Measname = MeasName.H3MAG;
			}
			setup.Detector = TransferValue(setup.Detector, EMeasurementParameterNames.Detector, direction);
			setup.Order = TransferValue(setup.Order, EMeasurementParameterNames.HOrder, direction);
			setup.MeasTime = TransferValue(setup.MeasTime, EMeasurementParameterNames.MeasTime, direction);
			setup.LogPeriod = TransferValue(setup.LogPeriod, EAdaptedMeasurementParameterNames.LogPeriod, direction);
			setup.Divider = TransferValue(setup.Divider, EAdaptedMeasurementParameterNames.Divider, direction);
			setup.Multiplier = TransferValue(setup.Multiplier, EAdaptedMeasurementParameterNames.Multiplier, direction);
			setup.TachoChannelId = TransferReferenceParameter(setup.TachoChannelId, EAdaptedMeasurementParameterNames.TachoChannel, EReferenceType.ADAPTED_MEASURMENT, direction);
		}
 
		protected void TransferMeasurementSetup(xyph setup, Direction direction)
		{
			if(direction == Direction.Save)
			{
				setup.Measname = MeasName.H3PH;
			}
			setup.Order = TransferValue(setup.Order, EMeasurementParameterNames.HOrder, direction);
		}
 
		/// <summary>
		/// On Load the setup's detector is replaced by NO_PROCESS before the transfer below. The
		/// transfer therefore sees NO_PROCESS rather than the detector stored in the record.
		/// </summary>
		protected void TransferMeasurementSetup(res setup, Direction direction)
		{
			if(direction == Direction.Save)
			{
				setup.Measname = MeasName.RESTOD;
			}
			else
			{
				setup.Detector = DetectorType.NO_PROCESS;
			}
			setup.Detector = TransferValue(setup.Detector, EMeasurementParameterNames.Detector, direction);
			setup.MeasTime = TransferValue(setup.MeasTime, EMeasurementParameterNames.MeasTime, direction);
			setup.LogPeriod = TransferValue(setup.LogPeriod, EAdaptedMeasurementParameterNames.LogPeriod, direction);
			setup.Divider = TransferValue(setup.Divider, EAdaptedMeasurementParameterNames.Divider, direction);
			setup.Multiplier = TransferValue(setup.Multiplier, EAdaptedMeasurementParameterNames.Multiplier, direction);
			setup.TachoChannelId = TransferReferenceParameter(setup.TachoChannelId, EAdaptedMeasurementParameterNames.TachoChannel, EReferenceType.ADAPTED_MEASURMENT, direction);
		}
 
		protected void TransferMeasurementSetup(dut setup, Direction direction)
		{
			if(direction == Direction.Save)
			{
				setup.Measname = MeasName.DATAUPDATETIME;
			}
			setup.Average		= TransferValue(setup.Average,	EMeasurementParameterNames.Average, direction);
			setup.Mode			= TransferValue(setup.Mode,		EAdaptedMeasurementParameterNames.AutoSpectrumMode, direction);
			setup.AverageMode	= TransferValue(setup.AverageMode,		EAdaptedMeasurementParameterNames.AverageMode, direction);

			// Mode is transferred first because it decides which parameter names carry Span,
			// Lower, Upper and TriggerDelay. Frequency mode uses the frequency parameters, order
			// mode uses the order ones, and any other mode throws.
			if(setup.Mode == FrequencyMode.FREQUENCY)
			{
				setup.Span	 = TransferValue(setup.Span,		EAdaptedMeasurementParameterNames.AutoSpectrumFSpan, direction);
				setup.Lower	 = TransferValue(setup.Lower,		EAdaptedMeasurementParameterNames.FrequencyLowFilterFreq, direction);
				setup.Upper  = TransferValue(setup.Upper,		EAdaptedMeasurementParameterNames.FrequencyHighFilterFreq, direction);
										 
				setup.TriggerDelay = TransferValue(setup.TriggerDelay,		EAdaptedMeasurementParameterNames.TriggerDelay, direction);
			}
			else if(setup.Mode == FrequencyMode.ORDER)
			{
				setup.Span	 = TransferValue(setup.Span,		EAdaptedMeasurementParameterNames.AutoSpectrumOSpan, direction);
				setup.Lower	 = TransferValue(setup.Lower,		EAdaptedMeasurementParameterNames.OrderLowFilterFreq, direction);
				setup.Upper  = TransferValue(setup.Upper,		EAdaptedMeasurementParameterNames.OrderHighFilterFreq, direction);
										 
				setup.TriggerDelay = TransferValue(setup.TriggerDelay,		EAdaptedMeasurementParameterNames.OrderTriggerDelay, direction);
			}
			else
			{
				throw new BaseException(string.Format("Unknown autospectrum enum: '{0}'  for adapted measurement: {1}", setup.Mode, _Element.FullName));
			}
			// On Load a zero gear divider or multiplier is replaced by 1 before the transfer. A
			// record with divider 0 and multiplier 3 loads as divider 1 and multiplier 3.
			if(direction == Direction.Load)
			{
				if(setup.GearDivider == 0)
				{
					setup.GearDivider = 1;
				}
				if(setup.GearMultiplier == 0)
				{
					setup.GearMultiplier = 1;
				}
			}

			setup.GearDivider	= TransferValue(setup.GearDivider,		EAdaptedMeasurementParameterNames.Divider, direction);
			setup.GearMultiplier	= TransferValue(setup.GearMultiplier,		EAdaptedMeasurementParameterNames.Multiplier, direction);
			setup.YUnit			= TransferValue(setup.YUnit,	EAdaptedMeasurementParameterNames.YUnit, direction);

			// The XChannel parameter must have exactly the combined CHANNEL, ADAPTED_MEASURMENT
			// and STATIC_VALUE reference type. Unlike bp, it is transferred unconditionally, so it
			// must exist.
			setup.YChannel = TransferReferenceParameter(setup.YChannel, EAdaptedMeasurementParameterNames.XChannel, EReferenceType.CHANNEL | EReferenceType.ADAPTED_MEASURMENT | EReferenceType.STATIC_VALUE, direction);
			setup.TachoChannelId = TransferReferenceParameter(setup.TachoChannelId, EAdaptedMeasurementParameterNames.TachoChannel, EReferenceType.ADAPTED_MEASURMENT, direction);
        }
 
		/// <summary>
		/// The range bounds are plain values. The reference and monitor scalars are stored as
		/// measurement node keys through TransferSvSMeasurement.
		/// </summary>
		protected void TransferMeasurementSetup(svs setup, Direction direction)
		{
            if (direction == Direction.Save)
            {
                setup.Measname = MeasName.SETVALUESTATUS;
            }
            setup.LowerRange = TransferValue(setup.LowerRange, EAdaptedMeasurementParameterNames.SetValueOutLower, direction);
			setup.UpperRange = TransferValue(setup.UpperRange, EAdaptedMeasurementParameterNames.SetValueOutUpper, direction);

			setup.ReferenceScalar = TransferSvSMeasurement(setup.ReferenceScalar, EMeasurementParameterNames.ReferenceScalar, direction);
			setup.MonitorScalar = TransferSvSMeasurement(setup.MonitorScalar, EAdaptedMeasurementParameterNames.MonitorScalar, direction);
		}

		/// <summary>
		/// Stores a referenced measurement by node key on Save and resolves a key back to a
		/// CLMeasurement on Load. The parameter must exist as a CLReferenceParameter in either
		/// direction. On Save, a reference that is missing or is not a CLMeasurement gives an empty
		/// key.
		/// </summary>
		private string TransferSvSMeasurement(string sms, Enum parameterName, Direction direction)
		{
			CLReferenceParameter rp = _Element.ParameterList[parameterName] as CLReferenceParameter;
			if(rp == null)
			{
				throw new BaseException("No reference parameter found for this adapted measurement: " + _Element.FullName);
			}
			if(direction == Direction.Save)
			{
				sms = string.Empty;

				if(rp.Reference is CLMeasurement)
				{
					CLMeasurement measurement = rp.Reference as CLMeasurement;
                    
                    if (measurement != null)
                    {
                        sms = measurement.NodeKey;
                    }
				}
			}
			else
			{
				// An empty key, or one ending in this suffix, counts as no reference. The method
				// then returns an empty string and leaves rp.Reference as it was.
				if(string.IsNullOrEmpty(sms) || sms.EndsWith("/-1/8/-1"))
				{
					return string.Empty;
				}
				// The key is resolved through the plant of the element's grandparent, which must
				// be a CLChannel. A key that does not resolve to a measurement throws.
				CLMeasurement measurement = ((this._Element.Owner.Owner as CLChannel).Plant.FindNodeByKey(sms)) as CLMeasurement;

				if(measurement == null)
				{
					throw new BaseException("Can not find the referenced Measurement for AdaptedMeasurement: "+ _Element.FullName);
				}
				rp.Reference = measurement;
			}
			return sms;
		}
 
		public void TransferMeasurementSetup(seg setup, Direction direction)
		{
			if(direction == Direction.Save)
			{
				// Measname is derived from the measurement type because four types share this
				// class.
				setup.Measname = GetSegmentedMeasName(_Element);
			}
			setup.Detector = TransferValue(setup.Detector, EMeasurementParameterNames.Detector, direction);
			setup.LogPeriod = TransferValue(setup.LogPeriod, EAdaptedMeasurementParameterNames.LogPeriod, direction);
			// Sensor keys are positional: entry i belongs to the i-th connected parameter.
			setup.SensorNodeKeys = TransferSegChannelKeys(setup.SensorNodeKeys, direction);
			setup.FirstPoleAngle = TransferValue(setup.FirstPoleAngle, EAdaptedMeasurementParameterNames.FirstPoleAngle, direction);
			setup.PoleNumberDirection = TransferValue(setup.PoleNumberDirection, EAdaptedMeasurementParameterNames.PoleNumberDirection, direction);
            setup.Average = TransferValue(setup.Average, EMeasurementParameterNames.Average, direction);
			setup.TachoChannelId = TransferReferenceParameter(setup.TachoChannelId, EAdaptedMeasurementParameterNames.TachoChannel, EReferenceType.ADAPTED_MEASURMENT, direction);
			// This call binds to the seg-specific TransferLimitValues overload, which is more
			// specific than the ScalarMeasurementSetup one.
			TransferLimitValues(setup, direction);
		}
 
		/// <summary>
		/// Transfers the channels which used by SEG adapted measurements. 
		/// </summary>
		/// <param name="toSave">String array which contains the linked channel node keys</param>
		/// <param name="direction">Direction of transfer</param>
		private string[] TransferSegChannelKeys(string[] toSave, Direction direction)
		{
		    // The connected parameters are read in both directions. If the element is not an
		    // adapted measurement, this is null and the fallback paths below apply.
		    List<CLParameterBase> parameters = (this._Element as CLAdaptedMeasurement)?.ConnectedParameters();
			
			if(direction == Direction.Save)
			{
				// Save writes one key per connected parameter so that positions line up on Load. A
				// parameter that does not reference a channel yields an empty string, so channels
				// keyed k1 and none give ["k1", ""].
				if(parameters != null && parameters.Count > 0)
				{
					List<string> keys = new List<string>();
					for(int index = 0; index < parameters.Count; ++index)
					{
						CLMachineReferenceParameter mp = parameters[index] as CLMachineReferenceParameter;
						if(mp?.Reference is CLChannel)
						{
							keys.Add((mp.Reference as CLChannel).LocalKey);
						}
						else
						{
							keys.Add(string.Empty);
						}
					}
					return keys.ToArray();
				}
				// With no connected parameters, the single key is that of the channel owning the
				// element's owner; it is null when that chain breaks.
				return new string[] 
				{
					(this._Element?.Owner?.Owner as CLChannel)?.LocalKey
				};
			}
		    
		    // On Load each machine reference parameter is reset from the key at its index. A
		    // missing, out-of-range or empty entry clears the reference, so ["k1", ""] restores
		    // the first and sets the second to null. Parameters that are not
		    // CLMachineReferenceParameter keep their position but are left untouched.
		    if (parameters != null && parameters.Count > 0)
		    {
		        for (int index = 0; index < parameters.Count; ++index)
		        {
		            CLMachineReferenceParameter mp = parameters[index] as CLMachineReferenceParameter;
                    if (mp != null)
                    {
                        if (toSave != null && index < toSave.Length && !string.IsNullOrEmpty(toSave[index])) 
                        {
                            // The lookup goes by key through the element's plant. Unlike
                            // TransferSvSMeasurement, no error is raised here when it yields null.
                            mp.Reference = this._Element.Plant.FindNodeByKey(toSave[index]); 
                        }
                        else
                        {
                            mp.Reference = null;
                        }
                    }
                }
			}
			// On Load the incoming array is returned unchanged.
			return toSave;
		}
 
		/// <summary>
		/// Besides Measname only the subtype is moved.
		/// </summary>
		public void TransferMeasurementSetup(cm setup, Direction direction)
		{
			if(direction == Direction.Save)
			{
				setup.Measname = MeasName.CM;
			}
			setup.MeasurementSubType = TransferValue(setup.MeasurementSubType, EAdaptedMeasurementParameterNames.MeasurementSubType, direction);
		}
 
		#endregion << TransferMeasurement
 
		#region helper functions for AdaptedMeasurement >>
 
		/// <summary>
		/// Maps a reference parameter to a channel node id. The parameter must exist and its
		/// ReferenceType must equal refType exactly, or BaseException is thrown. Save: a channel
		/// gives its NodeId, a primary measurement gives its owning channel's NodeId, no reference
		/// gives -1, and anything else throws. Load resolves only ids above zero; 0 and -1 leave
		/// the reference as it is.
		/// </summary>
		private int TransferReferenceParameter(int setupId, Enum parameterName, EReferenceType refType, Direction direction)
		{
			CLReferenceParameter rp = _Element.ParameterList[parameterName] as CLReferenceParameter;

			if(rp == null)
			{
				throw new BaseException(string.Format("No Reference parameter '{0}' in this adapted measurement: {1}", parameterName, _Element.FullName));
			}
			if(rp.ReferenceType != refType)
			{
				throw new BaseException(string.Format("Wrong ReferenceType: {0} for adapted measurement: {1}", refType, _Element.FullName));
			}
			if(direction == Direction.Save)
			{
				if(rp.Reference is CLChannel)
				{
					setupId = (rp.Reference as CLChannel).NodeId;
				}
				else if(rp.Reference is CLPrimaryMeasurement)
				{
					setupId = (rp.Reference.Owner as CLChannel).NodeId;
				}
				else if(rp.Reference == null)
				{
					setupId = -1;
				}
				else
				{
					throw new BaseException("Wrong data in Reference parameter, for adapted measurement: "+ _Element.FullName);
				}
			}
			else
			{
				if(setupId > 0)
				{
					// Load always restores a channel, so a reference saved from a primary
					// measurement comes back as that measurement's channel. An id that does not
					// resolve to a channel throws.
					CLChannel chn = (_Element.Owner.Owner as CLChannel).Plant.FindNodeById(setupId) as CLChannel;
					if(chn != null)
					{
						rp.ReferenceType = refType;
						rp.Reference = chn;
					}
					else
					{
						throw new BaseException("Referenced channel is not available, in adapted measurement: "+ _Element.FullName);
					}
				}
			}
 			return setupId;
		}
 
		/// <summary>
		/// Save starts from a fresh TrendLimit, discarding any previous one. Load expects
		/// setup.Trend to be present, because it is read without a check.
		/// </summary>
		private void TransferTrendSettings(ScalarMeasurementSetup setup, Direction direction)
		{
			if(direction == Direction.Save)
			{
				setup.Trend = new TrendLimit();
			}
			setup.Trend.TrendEnable = TransferValue(setup.Trend.TrendEnable,	EMeasurementParameterNames.TrendEnable,		direction);
		    setup.Trend.RegressionTime = TransferValue(setup.Trend.RegressionTime, EMeasurementParameterNames.RegressionTime, direction);
		    setup.Trend.AlertLeadTime = TransferValue(setup.Trend.AlertLeadTime, EMeasurementParameterNames.AlertLeadTime, direction);
		    setup.Trend.CorrCoeff = TransferValue(setup.Trend.CorrCoeff, EMeasurementParameterNames.CorrCoeff, direction);
		}
 
		/// <summary>
		/// Load is skipped entirely when the setup has no Limits; Save always replaces them with a
		/// new ScalarLimit.
		/// </summary>
		private void TransferLimitValues(ScalarMeasurementSetup setup, Direction direction)
		{
			if((direction == Direction.Load) && (setup.Limits == null))return;
 
			if(direction == Direction.Save)
				setup.Limits = new ScalarLimit();
 
			// For bp setups whose element carries the ignore-limit-check flag, limits are still
			// written on Save but not applied on Load.
			bool ignoreTransfer = ((setup is bp) && (_Element as CLAdaptedMeasurement).MeasurementFlags(EMeasurementFlags.XDP_IgnoreLimitCheck));

			if(setup.Limits != null)
			{
				if(!ignoreTransfer || (direction == Direction.Save)) 
				{ 
					TransferLimitValues(setup.Limits, direction);
				}
			}
		}

		/// <summary>
		/// Variant for seg setups, which keep their scalar limits in ScalarLimits. On Load this
		/// returns early when setup.Limits is null; otherwise ScalarLimits, freshly created on
		/// Save, is transferred.
		/// </summary>
		private void TransferLimitValues(seg setup, Direction direction)
		{
			if((direction == Direction.Load) && (setup.Limits == null))return;

			if(direction == Direction.Save)
				setup.ScalarLimits = new ScalarLimit();

			if(setup.ScalarLimits != null)
			{ 
				TransferLimitValues(setup.ScalarLimits, direction);
			}
		}
 
		/// <summary>
		/// Each of the four limits is moved together with its own hysteresis parameter, high danger
		/// with HDangerHysteresis and so on. The reference value is moved last through
		/// ReferenceScalar.
		/// </summary>
		private void TransferLimitValues(ScalarLimit limits, Direction direction)
		{
			limits.DangerHigh	= TransferLimitValueDetails(limits.DangerHigh, EMeasurementParameterNames.DangerHighLimit, null, null, EMeasurementParameterNames.HDangerHysteresis,  direction);
			limits.AlertHigh	= TransferLimitValueDetails(limits.AlertHigh,  EMeasurementParameterNames.AlertHighLimit, null, null, EMeasurementParameterNames.HAlertHysteresis,  direction);
			
			limits.DangerLow	= TransferLimitValueDetails(limits.DangerLow,  EMeasurementParameterNames.DangerLowLimit, null, null, EMeasurementParameterNames.LDangerHysteresis,  direction);
			limits.AlertLow		= TransferLimitValueDetails(limits.AlertLow,   EMeasurementParameterNames.AlertLowLimit, null, null, EMeasurementParameterNames.LAlertHysteresis,  direction);
			
			limits.Reference	= TransferReferenceValueDetails(limits.Reference, EMeasurementParameterNames.ReferenceScalar, direction);
		}

		/// <summary>
		/// Load-side conversion of one spectrum limit: the float data are widened into a new double
		/// array, and enable, offset, log offset and smearing factor are copied. A null limit, or
		/// one without data, gives null.
		/// </summary>
		private CLAdaptedMeasurement.AlarmLimit GetSpectrumLimits(SpectrumLimit slimit)
		{
			if((slimit == null)|| (slimit.LimitData == null))return null;

			CLAdaptedMeasurement.AlarmLimit	aLimit = new CLAdaptedMeasurement.AlarmLimit();
			double[] limits = new double[slimit.LimitData.Length];

			for(int index = 0; index < slimit.LimitData.Length; ++index)
			{
				limits[index] = slimit.LimitData[index];
			}
			aLimit.Limits = limits;
			aLimit.Enable = slimit.Enable;
			aLimit.Offset = slimit.Offset;
			aLimit.LogOffset = slimit.LogOffset;
			aLimit.SmearingFactor = slimit.SmearingFactor;

			return aLimit;
		}

		/// <summary>
		/// Reference counterpart: only the data and the enable flag are carried, so the returned
		/// AlarmLimit keeps default offsets.
		/// </summary>
		private CLAdaptedMeasurement.AlarmLimit GetSpectrumReference(Reference slimit)
		{
			if((slimit == null)|| (slimit.ReferenceData == null))return null;

			CLAdaptedMeasurement.AlarmLimit	alimit = new CLAdaptedMeasurement.AlarmLimit();
			double[] limits = new double[slimit.ReferenceData.Length];

			for(int index = 0; index < slimit.ReferenceData.Length; ++index)
			{
				limits[index] = slimit.ReferenceData[index];
			}
			alimit.Limits = limits;
			alimit.Enable = slimit.Enable;

			return alimit;
		}

		/// <summary>
		/// Save-side conversion. It always returns a SpectrumLimit, empty when the element has no
		/// limit or no data, so each of the five entries in Limits is non-null after Save. Offset
		/// and log offset are narrowed to float.
		/// </summary>
		private SpectrumLimit GetSpectrumLimits(CLAdaptedMeasurement.AlarmLimit alimit)
		{
			SpectrumLimit slimit = new SpectrumLimit();
			
			if((alimit == null)|| (alimit.Limits == null))return slimit;

			float[] limits = new float[alimit.Limits.Length];

			for(int index = 0; index < alimit.Limits.Length; ++index)
			{
				limits[index] = (float)alimit.Limits[index];
			}
			slimit.LimitData = limits;
			slimit.Enable = alimit.Enable;
			slimit.Offset = (float)alimit.Offset;
			slimit.LogOffset = (float)alimit.LogOffset;
			slimit.SmearingFactor = alimit.SmearingFactor;

			return slimit;
		}

		/// <summary>
		/// Save-side reference conversion: returns an empty Reference when nothing is set,
		/// otherwise float data and the enable flag.
		/// </summary>
		private Reference GetSpectrumReference(CLAdaptedMeasurement.AlarmLimit alimit)
		{
			Reference slimit = new Reference();
			
			if((alimit == null)|| (alimit.Limits == null))return slimit;

			float[] limits = new float[alimit.Limits.Length];

			for(int index = 0; index < alimit.Limits.Length; ++index)
			{
				limits[index] = (float)alimit.Limits[index];
			}
			slimit.ReferenceData = limits;
			slimit.Enable = alimit.Enable;

			return slimit;
		}

		/// <summary>
		/// Maps the four segmented-cable types to their names. Any other type, or an element that
		/// is not an adapted measurement, gives UNKOWN. The parameter hides the field of the same
		/// name; Save passes the field itself.
		/// </summary>
		private MeasName GetSegmentedMeasName(CLElementBase _Element)
		{
			CLAdaptedMeasurement _AM = _Element as CLAdaptedMeasurement;

			if(_AM == null) return MeasName.UNKOWN;

			switch(_AM.MeasurementType)
			{
				case EAdaptedMeasurementType.SegmentedCableEndOverallValue:
					return MeasName.SCABLE_END_OVERALL;
				case EAdaptedMeasurementType.SegmentedCableEndWithMotorValue:
					return MeasName.SCABLE_END_W_MOTOR;
				case EAdaptedMeasurementType.SegmentedCableToPedestalValue:
					return MeasName.SCABLE_TO_PEDEST;
				case EAdaptedMeasurementType.SegmentedCableOverallValue:
					return MeasName.SCABLE_OVERALL;
				default:
					return MeasName.UNKOWN;
			}
		}
 
		#endregion << helper functions for AdaptedMeasurement
	}
}
