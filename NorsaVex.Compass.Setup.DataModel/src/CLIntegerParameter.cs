/*
 * Integer-valued parameter: every assigned value is rounded to a whole number, and CheckValue
 * compares it against optional Min and Max limits that are read from and written to an XML Range
 * element.
 */
using System;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.DataModel
{
	[CLXmlNodeName("IntegerParameter")]
	public class CLIntegerParameter : CLParameterBase, IValues
	{
		public CLIntegerParameter()
		{
			Initialize();
		}

		public CLIntegerParameter(string name)
			: base(name)
		{
			Initialize();
		}

		public CLIntegerParameter(Enum name)
			: base(name)
		{
			Initialize();
		}

		private void Initialize()
		{
		}

		public override string GetXmlName()
		{
			return "IntegerParameter";
		}

		/// <summary>
		/// True when either limit is set; Min and Max do not both have to be set.
		/// </summary>
		public override bool IsMinMax
		{
			get
			{
				return (Min != null && Min.Length > 0) || (Max != null && Max.Length > 0);
			}
		}

		public override string Val
		{
			get
			{
				return base.Val;
			}
			// Stores the rounded value. Math.Round rounds halves to even by default, so "2.6"
			// becomes "3" but "2.5" becomes "2".
			set
			{
				string intValue = QuantifyValue(value);
				base.Val = intValue;
			}
		}

		/// <summary>
		/// Limits are overwritten only when the XML carries them; base data is read afterwards.
		/// </summary>
		public override void ReadCheckedValue(XTCheckedValue xmlElement)
		{
			if (xmlElement == null)
				return;
			if (xmlElement.Range != null)
			{
				if (xmlElement.Range.Min != null)
					Min = xmlElement.Range.Min;
				if (xmlElement.Range.Max != null)
					Max = xmlElement.Range.Max;
			}
			base.ReadCheckedValue(xmlElement);
		}

		/// <summary>
		/// The Range element is written only when both limits are set, so a single limit is not
		/// saved.
		/// </summary>
		public override void SaveCheckedValue(CLXmlElement myvalue)
		{
			if (Min != null && Min.Length > 0 && Max != null && Max.Length > 0)
			{
				CLXmlElement range = myvalue.AppendChild("Range");
				range.AppendAttribute("Min", Min);
				range.AppendAttribute("Max", Max);
			}
			base.SaveCheckedValue(myvalue);
		}

		/// <summary>
		/// Null, empty or unparsable input comes back unchanged, and CheckValue then rejects it.
		/// </summary>
		protected virtual string QuantifyValue(string str)
		{
			double dbl = 0;
			if (str == null || str.Length == 0)
				return str;
			try
			{
				dbl = CLNumberFormatter.ToNeutralDouble(str);
			}
			catch
			{
				return str;
			}
			dbl = Math.Round(dbl);
			return CLNumberFormatter.ToNeutralString(dbl);
		}

		/// <summary>
		/// Errors follow this order: empty, then not convertible to Int32 (including out of range),
		/// then outside the limits.
		/// </summary>
		protected override EParameterErrors CheckValue(string str)
		{
			EParameterErrors retval = EParameterErrors.OK;
			int intValue = 0;

			if (str == null || str.Length == 0)
				retval = EParameterErrors.VALUE_EMPTY;
			if (retval == EParameterErrors.OK)
			{
				str = QuantifyValue(str);
				try
				{
					intValue = Convert.ToInt32(str);
				}
				catch
				{
					retval = EParameterErrors.PARAM_ERROR;
				}
			}
			if (retval == EParameterErrors.OK)
			{
				int intMax = 0;
				int intMin = 0;
				if (Max != null && Max.Length > 0)
				{
					try
					{
						// A limit that does not parse stays 0.
						intMax = Convert.ToInt32(Max);
					}
					catch
					{
					};
				}
				if (Min != null && Min.Length > 0)
				{
					try
					{
						intMin = Convert.ToInt32(Min);
					}
					catch
					{

					};
				}
				// When both limits come out as 0, no range check is done, so Min "0" with Max "0"
				// means unlimited. If Min exceeds Max, VALUE_TOO_SMALL wins because it is tested
				// last.
				if (!(intMax == 0 && intMin == 0))
				{
					if (Max != null && Max.Length > 0 && intMax < intValue)
						retval = EParameterErrors.VALUE_TOO_LARGE;
					if (Min != null && Min.Length > 0 && intMin > intValue)
						retval = EParameterErrors.VALUE_TOO_SMALL;
				}
			}
			return retval;
		}
	}
}
