using System;
using System.Collections;

using NorsaVex.Compass.Setup;

namespace NorsaVex.Compass.Setup.DataModel
{
	/// <summary>
	/// The class implements a normalized representation of physical values with units.
	/// </summary>
	public class CLPhysicalValue
	{
		#region definition of units

		/// <summary>
		/// Definition of a unit. Unit multipliers are related to the SI definition of the full unit.
		/// Dimension is derived from the SI representation of the unit.
		/// </summary>
		protected class CLUnitDef
		{
			/// <summary>
			/// The text representation of the unit
			/// </summary>
			public string Unit;
			/// <summary>
			/// The physical quantity the unit is defined for.
			/// </summary>
			public string Dimension;
			/// <summary>
			/// The true scale of the unit.
			/// </summary>
			public double Scale;
			/// <summary>
			/// The empirical normalized scale of the unit.
			/// </summary>
			public double Rounded;
			/// <summary>
			/// The absolut offset of the SI unit in this unit.
			/// </summary>
			public double Offset;
			/// <summary>
			/// TRUE if the unit is a reciprocal of a multiple of the SI unit.
			/// </summary>
			public bool Reciprocal;

			public CLUnitDef (string unit, string dimension, double scale)
			{
				Unit = unit;
				Dimension = dimension;
				Scale = scale;
				Rounded = scale;
			}

			public CLUnitDef (string unit, string dimension, double scale, double rounded)
			{
				Unit = unit;
				Dimension = dimension;
				Scale = scale;
				Rounded = rounded;
			}

			/// <summary>
			/// The reciprocal argument is not stored here, so a unit built with an offset is never
			/// reciprocal.
			/// </summary>
			public CLUnitDef (string unit, string dimension, double scale, double offset, bool reciprocal)
			{
				Unit = unit;
				Dimension = dimension;
				Scale = scale;
				Rounded = scale;
				Offset = offset;
			}

			public CLUnitDef (string unit, string dimension, double scale, bool reciprocal)
			{
				Unit = unit;
				Dimension = dimension;
				Scale = scale;
				Rounded = scale;
				Reciprocal = reciprocal;
			}
		}

		/// <summary>
		/// Scale converts a value in this unit to the common base of its dimension; Rounded is the
		/// value used when the Exact flag is not set. Example: 10 mils give 25.4 exactly, or 25
		/// rounded. Dimension must match for a conversion, and the text is case-sensitive, so the
		/// "avdui" and "AVDUI" groups never convert into each other.
		/// </summary>
		static readonly CLUnitDef[] _UnitDefinitions = {
			new CLUnitDef ("µm", "avdui", 0.1			),
			new CLUnitDef ("mm", "avdui", 100				),
			new CLUnitDef ("mils", "avdui", 2.54, 2.5		),
			new CLUnitDef ("in", "avdui", 2.54*1000, 2.5*1000	),

			new CLUnitDef ("mm/s", "avdui", 1				),
			new CLUnitDef ("in/s", "avdui", 25.4, 25		),

			new CLUnitDef ("m/s²", "avdui", 1/9.81, 1.0/10	),
			new CLUnitDef ("g", "avdui", 1				),

			new CLUnitDef ("V", "avdui", 1.0/10				),
			new CLUnitDef ("mV", "avdui", 1.0/10000			),
			new CLUnitDef ("eu", "avdui", 1.0/10				),

			new CLUnitDef ("A", "avdui", 100				),
			new CLUnitDef ("mA", "avdui", 1.0/10			),
			new CLUnitDef ("µA", "avdui", 1.0/10000			),

			new CLUnitDef ("mV/µm", "AVDUI", 10 		),
			new CLUnitDef ("mV/mm", "AVDUI", 1.0/100 	),
			new CLUnitDef ("mV/mil", "AVDUI", 1/2.54, 	1/2.5		),
			new CLUnitDef ("mV/in", "AVDUI", 1/2.54/1000, 1/2.5/1000	),

			new CLUnitDef ("mV/mm/s", "AVDUI", 1000/1000			),
			new CLUnitDef ("mV/in/s", "AVDUI", 1/25.4, 1/25.0		),

			new CLUnitDef ("mV/m/s²", "AVDUI", 9.81,	10		),
			new CLUnitDef ("mV/g", "AVDUI", 1				),
	
			new CLUnitDef ("mV/mV", "AVDUI", 1			),
			new CLUnitDef ("mV/T", "AVDUI", 1			),

			new CLUnitDef ("mV/°C", "AVDUI", 1			),
			new CLUnitDef ("mV/°F", "AVDUI", 1			),
			new CLUnitDef ("mV/K", "AVDUI", 1			),

			new CLUnitDef ("µA/µm", "AVDUI", 10 		),
			new CLUnitDef ("µA/mm", "AVDUI", 1.0/100 	),
			new CLUnitDef ("µA/mil", "AVDUI", 1/2.54, 1/2.5		),
			new CLUnitDef ("µA/in", "AVDUI", 1/2.54/1000, 1/2.5/1000		),

			new CLUnitDef ("µA/mm/s", "AVDUI", 1			),
			new CLUnitDef ("µA/in/s", "AVDUI", 1/25.4, 1/25.0		),

			new CLUnitDef ("µA/m/s²", "AVDUI",9.81,10			),
			new CLUnitDef ("µA/g", "AVDUI", 1			),

			new CLUnitDef ("µA/µA", "AVDUI", 1			),
			new CLUnitDef ("µA/T", "AVDUI", 1			),

			new CLUnitDef ("µA/°C", "AVDUI", 1			),
			new CLUnitDef ("µA/°F", "AVDUI", 1			),
			new CLUnitDef ("µA/K", "AVDUI", 1			),

			new CLUnitDef ("s", "t", 1.0			),
			new CLUnitDef ("ms", "t", 1.0/1000			),
			new CLUnitDef ("rpm", "t", 1.0/60, true			),
			new CLUnitDef ("cpm", "t", 1.0/60, true			),
			new CLUnitDef ("Hz", "t", 1.0, true			),
			new CLUnitDef ("K", "T", 1.0			),
			new CLUnitDef ("°C", "T", 1/1,        273, false		),
			new CLUnitDef ("°F", "T", 5.0/9.0,  255.22222222222223, false		)
		};
		#endregion
   
		CLParameterBase _Owner;
		/// <summary>
		/// Data Conversion settings
		/// </summary>
		EConversionType _Conversion = EConversionType.None;

		public CLPhysicalValue (CLParameterBase owner)
		{
			_Owner = owner;
			Initialize (EConversionType.None);
		}

		public CLPhysicalValue (CLParameterBase owner,
								EConversionType conv)
		{
			_Owner = owner;
			Initialize (conv);
		}

		public EConversionType Conversion
		{
			get { return _Conversion; }
			set { _Conversion = value; }
		}

		/// <summary>
		/// Inittializes the instance.
		/// </summary>
		void Initialize (EConversionType conv)
		{
			_Conversion = conv;
			_UnitTable = new Hashtable ();
			// Hashtable.Add throws on a duplicate key, so every Unit text in _UnitDefinitions must
			// be unique.
			foreach (CLUnitDef udef in _UnitDefinitions)
				_UnitTable.Add (udef.Unit, udef);
		}

		/// <summary>
		/// Transforms the value from the specified unit in the SI unit.
		/// </summary>
		/// <param name="def"></param>
		/// <param name="val"></param>
		/// <returns></returns>
		double ScaleToSI (CLUnitDef def,
						  double    val)
		{
			// With None set, values pass through unchanged, whatever other flags are present.
			if (_Conversion.Contains (EConversionType.None))
				return val;

			double scale = _Conversion.Contains (EConversionType.Exact) ? def.Scale : def.Rounded;

			if (!def.Reciprocal)
			{
				// Relative drops the offset, so a temperature difference converts without a zero
				// shift: 10 °F becomes about 5.56 K, not about 260.8 K.
				if (_Conversion.Contains (EConversionType.Relative))
					return val * scale;
				else
					return (val * scale) + def.Offset;
			}
			else
			{
				// A zero frequency or speed maps to 0 rather than to infinity.
				if (val == 0)
					return 0.0;
				// Example: 1200 rpm times 1/60 gives 20, and 1/20 gives 0.05 s.
				return 1 / (val * scale);
			}
		}

		/// <summary>
		/// Transforms the value from the SI unit in the argument unit.
		/// </summary>
		/// <param name="def"></param>
		/// <param name="val"></param>
		/// <returns></returns>
		double ScaleFromSI (CLUnitDef def,
						  double      val)
		{
			if (_Conversion.Contains (EConversionType.None))
				return val;

			double scale = _Conversion.Contains (EConversionType.Exact) ? def.Scale : def.Rounded;

			if (!def.Reciprocal)
			{
				if (_Conversion.Contains (EConversionType.Relative))
					return val / scale;
				else
					return (val - def.Offset) / scale;
			}
			else
			{
				if (val == 0)
					return 0.0;
				// The same expression as ScaleToSI, because inverting a reciprocal unit is its own
				// inverse. Example: 0.05 s times 1/60, then inverted, gives 1200 rpm.
				return 1 / (val * scale);
			}
		}

		/// <summary>
		/// value setter/getter for the physical value.
		/// </summary>
		public string Value
		{
			get
			{
				return _CurrentValue;
			}
			set
			{
				// A change of unit alone also rebases, so the stored value becomes the new
				// original in the current unit.
				if (value != _CurrentValue ||
					_OriginalUnit != _CurrentUnit)
				{
					_OriginalUnit = _CurrentUnit;
					_CurrentValue = CLDoubleParameter.QuantifyValue (_Quantity, value);
					_OriginalValue = _CurrentValue;
				}
			}
		}

		double ValueD
		{
			get
			{
				// Null or empty text reads as 0.
				if (string.IsNullOrEmpty (_CurrentValue))
					return 0.0;
				return CLNumberFormatter.ToNeutralDouble (_CurrentValue);
			}

			set
			{
				Value = CLNumberFormatter.ToNeutralString (value);
			}
		}

		double OriginalValueD
		{
			get
			{
				if (string.IsNullOrEmpty (_OriginalValue))
					return 0.0;
				return CLNumberFormatter.ToNeutralDouble (_OriginalValue);
			}
		}

		/// <summary>
		/// unit setter/getter for the physical value.
		/// </summary>
		public string Unit
		{
			set
			{
				if (_CurrentUnit != value)
				{
					// The name does not fit the check: this flag is true when None is set, and
					// then no conversion between units happens.
					bool bExactConversion = _Conversion.Contains (EConversionType.None);
					bool bPercentConversion = _Conversion.Contains (EConversionType.Percent);

					// Check on the first call to Unit.set there is an obvious basis for conversion
					_CurrentUnit = value;
					// The first unit set becomes the conversion basis, together with whatever
					// value is held at that moment.
					if (string.IsNullOrEmpty(_OriginalUnit))
					{
						_OriginalUnit = _CurrentUnit;
						_OriginalValue = _CurrentValue;
					}
					else if (_CurrentUnit == _OriginalUnit)
					{
						// Otherwise back to original unit will always restore original value, 
						// even if declared in the context of another unit
						if (!string.IsNullOrEmpty (_OriginalValue))
							_CurrentValue = _OriginalValue;
					}
					else if (!bExactConversion && !bPercentConversion)
					{
						// We can only convert between different units if a conversion is requested
						// and it is not a percentage.

						// We have to check the magnitude of the unit prefixes here
						string str = null;
						CLUnitDef udOriginal = null;
						CLUnitDef udCurrent = null;

						if (_UnitTable.ContainsKey (_OriginalUnit))
							udOriginal = _UnitTable[_OriginalUnit] as CLUnitDef;

						if (_UnitTable.ContainsKey (_CurrentUnit))
							udCurrent = _UnitTable[_CurrentUnit] as CLUnitDef;
						
						if (udOriginal != null && udCurrent != null &&
							udOriginal.Dimension == udCurrent.Dimension)
						{
							// Dimensionally equal we can convert
							if (!string.IsNullOrEmpty (_CurrentValue))
							{
								// The conversion always starts from the original value, not from
								// the current one, so repeated unit changes do not build up
								// rounding error.
								double vSI = ScaleToSI (udOriginal, OriginalValueD);
								str = CLNumberFormatter.ToNeutralString (ScaleFromSI (udCurrent, vSI));

								_CurrentValue = CLDoubleParameter.QuantifyValue (_Quantity, str);
							}
						}
						else
						{
							// The units are unknown or have different dimensions
							_OriginalUnit = _CurrentUnit;
							_OriginalValue = _CurrentValue;
						}
					}
				}
			}

			get
			{
				return _CurrentUnit;
			}
		}

		public string Quantity
		{
			set
			{
				if (value != _Quantity)
				{
					_Quantity = value;
					// Setting Value here also resets the original value and unit to the current
					// ones.
					Value = CLDoubleParameter.QuantifyValue (_Quantity, Value);
				}
			}

			get
			{
				return _Quantity;
			}
		}

		// disse fields holder verdien uniformt
		string _OriginalValue;
		string _CurrentValue;
		string _OriginalUnit;
		string _CurrentUnit;
		string _Quantity;

		Hashtable _UnitTable = null;
	}
}
