/*
 * A numeric parameter whose value, minimum and maximum each live in a CLPhysicalValue: Unit is
 * applied to all three, while Conversion governs only the value. The Val, Unit, Min, Max and
 * Quantity setters each store the new content and recompute _ErrorCode through CheckValue. Each
 * logs through ShowParameterInfo and raises OnValueChanged when the content changed and
 * IgnoreChangeEvent is off. Five named parameters such as Offset get the Relative conversion flag
 * added. For Transfer_Output3 and Transfer_Output4 of a channel under a CLSMM, OPC reads can
 * report "-1", and writing Transfer_Output4 sets Transfer_NoOfPoints and zeroes unused inputs and
 * outputs.
 */
using System;

namespace NorsaVex.Compass.Setup.DataModel
{
	using NorsaVex.Compass.Setup.XmlTransmitter;
	
	[CLXmlNodeName("PhysicalParameter")]
	public class CLPhysicalParameter : CLDoubleParameter, IValues
	{
		#region Attributes

		/// <summary>
		/// Holds the value together with its unit, quantity and conversion; Val, Unit, Quantity and
		/// Conversion all go through it.
		/// </summary>
		private CLPhysicalValue _PhysicalValue;
		/// <summary>
		/// The bounds are created without conversion, and only their unit follows Unit.
		/// </summary>
		private CLPhysicalValue _PhysicalMin;
		private CLPhysicalValue _PhysicalMax;

		protected EConversionType _Conversion = EConversionType.Rounded;

		#endregion Attributes

		#region Constructors

		public CLPhysicalParameter()
		{
			Initialize();
		}

		public CLPhysicalParameter(string name)
			: base(name)
		{
			Initialize();
		}

		public CLPhysicalParameter(Enum name)
			: base(name)
		{
			Initialize();
		}

		#endregion Constructors

		#region Methods

		private void Initialize()
		{
			// this.Conversion yields the field initializer's Rounded here, because field
			// initializers run before the constructor body.
			_PhysicalValue = new CLPhysicalValue(this, this.Conversion);
			_PhysicalMin = new CLPhysicalValue(this, EConversionType.None);
			_PhysicalMax = new CLPhysicalValue(this, EConversionType.None);
		}

		public override string GetXmlName()
		{
			var result = string.Empty;
			result = "PhysicalParameter";
			return result;
		}

		#region Conversion

		public EConversionType Conversion
		{
			get
			{
				return (_Conversion);
			}

			set
			{
				var oldConversion = _Conversion;
				
                _Conversion = value;
                _PhysicalValue.Conversion = Conversion;

				// For these five names the Relative flag is added to whatever conversion was just
				// assigned, so it survives every Conversion change.
				if (Name == "Offset" || Name == "Deadband" || Name == "Hysteresis_High" || Name == "Hysteresis_Low" || Name == "MeasuringRange")
				{
					_PhysicalValue.Conversion = _PhysicalValue.Conversion.Insert(EConversionType.Relative);
				}

				ShowParameterInfo("Conversion-Setter to '{1}': old Conversion '{2}', Conversion '{3}',  ErrorCode {4}",
					ToString(), value, oldConversion, _PhysicalValue.Conversion, ErrorCode.ToString());
			}
		}

		#endregion Conversion

		#region Value

		public override string Val
		{
			get
			{
				return (_PhysicalValue.Value);
			}

			set
			{
				var oldVal = _PhysicalValue.Value;
                var oldUnit = _PhysicalValue.Unit;
				// Compared with the stored value before assignment; setting the same text again
				// raises no event but still re-runs CheckValue and logs.
				var valueChanged = _PhysicalValue.Value != value;

				_PhysicalValue.Value = value;
				_ErrorCode = CheckValue(_PhysicalValue.Value);

				if (valueChanged && (!IgnoreChangeEvent))
				{
					OnValueChanged();
				}

				ShowParameterInfo("Val-Setter to '{1}': old Val '{2} {3}', new Val '{4} {5}', Conversion '{6}',  ErrorCode {7}",
					ToString(), value, oldVal, oldUnit, this.Val, this.Unit, _PhysicalValue.Conversion, ErrorCode.ToString());
			}
		}

		#endregion Value

		#region Unit

		public override string Unit
		{
			get
			{
				return (_PhysicalValue.Unit);
			}

			set
			{
				// An unchanged unit does nothing. Otherwise the Relative flag is re-added for the
				// five names before the new unit is applied.
				if (value != _PhysicalValue.Unit)
				{
					var oldValue = _PhysicalValue.Value;
					var oldUnit = _PhysicalValue.Unit;
					var unitChanged = _PhysicalValue.Unit != value;

					if(Name == "Offset" || Name == "Deadband" || Name == "Hysteresis_High" || Name == "Hysteresis_Low" || Name == "MeasuringRange")
					{
					    _PhysicalValue.Conversion = _PhysicalValue.Conversion.Insert(EConversionType.Relative);
					}

					// The bounds take the same unit as the value before CheckValue runs.
					_PhysicalValue.Unit = value;
					_PhysicalMin.Unit = value;
					_PhysicalMax.Unit = value;
					_ErrorCode = CheckValue(_PhysicalValue.Value);

					ShowParameterInfo("Unit-Setter to '{1}': old Val '{2} {3}', new Val '{4} {5}', Conversion '{6}',  ErrorCode {7}",
						ToString(), value, oldValue, oldUnit, this.Val, this.Unit, _PhysicalValue.Conversion, ErrorCode.ToString());

					if (unitChanged && (!IgnoreChangeEvent))
					{
						OnValueChanged();
					}
				}
			}
		}

		#endregion Unit

		#region Min

		public override string Min
		{
			get
			{
				return (_PhysicalMin.Value);
			}

			set
			{
				var valueChanged = _PhysicalMin.Value != value;
				var oldValue = Min ?? "<null>";

				_PhysicalMin.Value = value;
				// The new bound is checked first, and only if it passes is the current value
				// re-checked, so _ErrorCode holds the first failure.
				_ErrorCode = CheckValue(_PhysicalMin.Value);
				if (_ErrorCode == 0)
				{
					_ErrorCode = CheckValue(_PhysicalValue.Value);
				}
				ShowParameterInfo("Min-Setter to '{1}': old Min {2}, new Min {3}, no Conversion, ErrorCode {4}",
					ToString(), value ?? "<null>", oldValue, this.Min, ErrorCode.ToString());

				if (valueChanged && (!IgnoreChangeEvent))
				{
					OnValueChanged();
				}
			}
		}

		#endregion Min

		#region Max

		public override string Max
		{
			get
			{
				return (_PhysicalMax.Value);
			}

			set
			{
				var valueChanged = _PhysicalMax.Value != value;
				var oldValue = Max ?? "<null>";

				_PhysicalMax.Value = value;
				// Same order as Min: first the bound, then the value against the updated bounds.
				_ErrorCode = CheckValue(_PhysicalMax.Value);
				if (_ErrorCode == 0)
				{
					_ErrorCode = CheckValue(_PhysicalValue.Value);
				}
				ShowParameterInfo("Max-Setter to '{1}': old Max {2}, new Max {3}, no Conversion, ErrorCode {4}",
					ToString(), value ?? "<null>", oldValue, this.Max, ErrorCode.ToString());

				if (valueChanged && (!IgnoreChangeEvent))
				{
					OnValueChanged();
				}
			}
		}

		#endregion Max

		#region Quantity

		public override string Quantity
		{
			get
			{
				return (_PhysicalValue.Quantity);
			}

			set
			{
				// Only a changed quantity is applied; _ErrorCode is then recomputed for the
				// current value.
				if (value != _PhysicalValue.Quantity)
				{
					var oldValue = _PhysicalValue.Value;
					var quantityChanged = _PhysicalValue.Quantity != value;

					_PhysicalValue.Quantity = value;
					_ErrorCode = CheckValue(_PhysicalValue.Value);

					ShowParameterInfo("Quantity-Setter to '{1}': old Val '{2}', new Val '{3}', Conversion '{4}',  ErrorCode {5}",
						ToString(), value, oldValue, this.Val, _PhysicalValue.Conversion, ErrorCode.ToString());

					if (quantityChanged && (!IgnoreChangeEvent))
					{
						OnValueChanged();
					}
				}
			}
		}

		#endregion Quantity

        #region DisplayHandling

		private Boolean InLayout
		{
			get
			{
				var primaryMeasurement = Owner as CLPrimaryMeasurement;

				if (primaryMeasurement != null)
				{
					if (!primaryMeasurement.ResVisible)
					{
						return (false);
					}

					var channel = Owner.Owner as CLChannel;

					if (channel != null && !channel.Visible)
					{
						return (false);
					}
				}

				var ch = Owner as CLChannel;
				if (ch != null && !ch.Visible)
				{
					return (false);
				}

				return (PropertyLayout != null);
			}
		}

        #endregion DisplayHandling

		#region Transmission Handling

		public override string GetOPCValue()
		{
			// These two outputs may report "-1" instead of their value; see
			// correctDCOutputOPCValue.
			if (this.Name == "Transfer_Output3" || this.Name == "Transfer_Output4")
			{
				return (correctDCOutputOPCValue());
			}

			return (base.GetOPCValue());
		}

		public override void SetOPCValue(string opcUrl, string opcValue)
		{
			base.SetOPCValue(opcUrl, opcValue);

			// Writing Transfer_Output4 recomputes Transfer_NoOfPoints and may zero sibling OPC
			// values.
			if (this.Name == "Transfer_Output4")
			{
				correctDCOutputOPCValues();
			}
		}

		public override void TransferOPCValue(Boolean accept)
		{
			base.TransferOPCValue(accept);

			// An accepted Transfer_Output4 also transfers the Transfer_NoOfPoints value set by
			// correctDCOutputOPCValues.
			if (accept && this.Name == "Transfer_Output4")
			{
				transferDCOutputOPCValues(accept);
			}
		}

		#endregion Transmission Handling

		#region serialization

		public override void ReadCheckedValue(XTCheckedValue xmlElement)
		{
			if (xmlElement == null)
			{
				return;
			}

			if (xmlElement.Numeric != null)
			{
				// Unit is read before Min, Max and Quantity so they are stored in the new unit.
				// Val is read last so it is checked against the unit, bounds and conversion
				// already loaded.
				Unit = xmlElement.Numeric.Unit;
				Min = xmlElement.Numeric.Min;
				Max = xmlElement.Numeric.Max;
				Quantity = xmlElement.Numeric.Quantity;
				if (xmlElement.Numeric.ConversionSpecified)
				{
					// Enum.Parse maps the serialized conversion by name and throws if
					// EConversionType has no such name. The Replace call runs after the setter, so
					// it works on the flags the setter left, including any added Relative flag.
					Conversion = (EConversionType)Enum.Parse(typeof(EConversionType), xmlElement.Numeric.Conversion.ToString());
                    _PhysicalValue.Conversion = _PhysicalValue.Conversion.Replace(EConversionType.TypeMask, Conversion);
				}
			}

			if (xmlElement.Value != null)
			{
				Val = xmlElement.Value.Value;
			}

			ReadCheckedValueFlags(xmlElement);
		}

		public override void SaveCheckedValue(CLXmlElement myvalue)
		{
            var NumW = myvalue.AppendChild("Numeric");
			NumW.AppendAttribute("Unit", Unit);
			// Bounds and quantity are written from their numeric forms in culture-neutral format,
			// so they read back the same in any locale.
			NumW.AppendAttribute("Min", CLNumberFormatter.ToNeutralString(MinD));
			NumW.AppendAttribute("Max", CLNumberFormatter.ToNeutralString(MaxD));
			NumW.AppendAttribute("Quantity", CLNumberFormatter.ToNeutralString(QuantityD));
			NumW.AppendAttribute("Conversion", Conversion.ToString());

			// A null or empty value is saved as an empty attribute instead of its numeric D form.
			if (Val != null && Val.Length > 0)
			{
				myvalue.AppendChild("Value")
						   .AppendAttribute("Value", CLNumberFormatter.ToNeutralString(D));
			}
			else
			{
				myvalue.AppendChild("Value")
						   .AppendAttribute("Value", "");
			}

			SaveCheckedValueFlags(myvalue);
		}

		#endregion serialization

		#region Any Sensor

		private string correctDCOutputOPCValue()
		{
			// Applies only to a channel inside a CLSMM whose Rackbench010_00_xx parameter is
			// transferred; otherwise the base OPC value is returned.
			if (this.Owner is CLChannel && this.Owner.Owner is CLSMM)
			{
				var _RB = (this.Owner.Owner as CLElementBase).ParameterList[ESMMParameterNames.Rackbench010_00_xx];

				if (_RB != null && _RB.IsTransferred)
				{
					var _NP = (this.Owner as CLElementBase).ParameterList["Transfer_NoOfPoints"];

					if (_NP != null)
					{
						var nodes = _NP.I;

						// With Transfer_NoOfPoints at 3, Output3 reports its own value and Output4
						// reports "-1"; at 2 both report "-1".
						if (nodes < 3 && this.Name == "Transfer_Output3")
						{
							return ("-1");
						}

						if (nodes < 4 && this.Name == "Transfer_Output4")
						{
							return ("-1");
						}
					}
				}
			}

			return (base.GetOPCValue());
		}

		private void compareDCOutputOPCValue()
		{
			if (_ErrorCode == EParameterErrors.UnequalOPCAndApplicationData)
			{
				var _RB = (this.Owner.Owner as CLElementBase).ParameterList[ESMMParameterNames.Rackbench010_00_xx];

				if (_RB != null && _RB.IsTransferred)
				{
					var _NP = (this.Owner as CLElementBase).ParameterList["Transfer_NoOfPoints"];

					if (_NP != null && this.Val == "0" && this.OPCVal == "-1") // corrected request (reset value) in equal with not corrected current?
					{
						var nodes = _NP.I;

						if (nodes < 3 && this.Name == "Transfer_Output3")
						{
							_ErrorCode = EParameterErrors.None;
						}

						if (nodes < 4 && this.Name == "Transfer_Output4")
						{
							_ErrorCode = EParameterErrors.None;
						}
					}
				}
			}
		}

		private void correctDCOutputOPCValues()
		{
			//	Opposite to the OPC read situations, the output complex update
			//	to Transfer_Output(3|4) OPC values and the Transfer_NumberOfPoints
			//	belong together. ..
			//	-.. If the DC-Output of the SMM is coupled to PTL-1 than
			//	-- Set PTL-NoOfPoints transmission back to automatic mode by
			//	overwriting existing value.

			if (this.Owner is CLChannel && this.Owner.Owner is CLSMM)
			{
				var _Ch      = this.Owner as CLChannel;
				var _RB		 = (this.Owner.Owner as CLElementBase).ParameterList[ESMMParameterNames.Rackbench010_00_xx];
				var _NP		 = _Ch.ParameterList["Transfer_NoOfPoints"]                      as CLLookupParameter;
                var _CAI3    = _Ch.ParameterList["Transfer_Input3"]                          as CLPhysicalParameter;
                var _VAL3    = _Ch.ParameterList["Transfer_Output3"]                         as CLPhysicalParameter;
                var _CAI4    = _Ch.ParameterList["Transfer_Input4"]                          as CLPhysicalParameter;
                var _VAL4    = _Ch.ParameterList["Transfer_Output4"]                         as CLPhysicalParameter;

				// All seven related parameters must exist with the expected types, or nothing
				// changes.
				if (_RB != null &&  _NP != null &&
				    _CAI3 != null && _VAL3 != null && 
				    _CAI4 != null && _VAL4 != null  )
				{
					// Both outputs are read before any write below, so zeroing siblings cannot
					// change which branch is taken.
					var v3 = _VAL3.OPCVal;
					
					var v4 = _VAL4.OPCVal;
					
					if (_RB.IsTransferred)
					{
						// "-1" is the marker correctDCOutputOPCValue reports for an output beyond
						// the point count. Example: v3 "1.5" and v4 "-1" zero Transfer_Input4 and
						// Transfer_Output4 and set Transfer_NoOfPoints to "3".
						if (v3 == "-1")
						{
                            _CAI3.OPCVal = "0";
							_VAL3.OPCVal = "0";
                            _CAI4.OPCVal = "0";
                            _VAL4.OPCVal = "0";
							_NP.OPCVal  = "2";
						}
						else if (v4 == "-1")
						{
							_CAI4.OPCVal = "0";
							_VAL4.OPCVal = "0";
							_NP.OPCVal  = "3";
						}
						else
						{
							_NP.OPCVal = "4";
						}
					}
					else
					{
						// Without the rackbench transfer, zero outputs decide the count: both "0"
						// gives "2", only Output4 "0" gives "3", otherwise "4".
						if (v3 == "0" && v4 == "0")
						{
							_NP.OPCVal = "2";
						}
						else if (v4 == "0")
						{
							_NP.OPCVal = "3";
						}
						else
						{
							_NP.OPCVal = "4";
						}
					}
				}
			}
		}

		private void transferDCOutputOPCValues(Boolean accept)
		{
			// Its only caller runs it for an accepted transfer, so accept is true here.
			var _NP = (this.Owner as CLElementBase).ParameterList["Transfer_NoOfPoints"];

			if (_NP != null)
			{
				_NP.TransferOPCValue(accept);
			}
		}

		#endregion Any Sensor

		#endregion Methods
	}
}
