/*
 * Wraps a formula expression as a parameter that is stored as XML, as a database value and as OPC
 * text. Every token change in the expression raises this parameter's value-changed notification.
 * Verification is skipped unless the owning measurement, its channel and its machine are all
 * active and the channel is visible.
 */
using System;
using System.Collections;
using NorsaVex.Compass.Setup.DataModel.Validation;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.DataModel
{
	[CLXmlNodeName("FormulaParameter")]
	public class CLFormulaParameter : CLParameterBase, IVerifiable, IValues, IRefer
	{
		protected CLFormulaExpression _Expression;

		/// <summary>
		/// Created on first use; each node key holds one element, and a later add for the same key
		/// replaces it.
		/// </summary>
		private Hashtable _DummyMeasurementList;

		public CLFormulaParameter()
		{
			Initialize();
		}

		public CLFormulaParameter(string name)
			: base(name)
		{
			Initialize();
		}

		public CLFormulaParameter(Enum name)
			: base(name)
		{
			Initialize();
		}

		private void Initialize()
		{
			_Expression = new CLFormulaExpression(this);
			_Expression.ListChanged += Expression_ListChanged;
		}

		public override string GetXmlName()
		{
			return "FormulaParameter";
		}

		public CLFormulaExpression Expression
		{
			get { return _Expression; }
		}

		public override string ToString()
		{
			return Expression.ToString();
		}

		public void AddDummyMeasurement(string nodeKey, CLElementBase meas)
		{
			if (_DummyMeasurementList == null)
				_DummyMeasurementList = new Hashtable();
			_DummyMeasurementList[nodeKey] = meas;
		}

		public CLElementBase GetDummyMeasurement(string nodeKey)
		{
			if (_DummyMeasurementList == null)
				return null;
			return _DummyMeasurementList[nodeKey] as CLElementBase;
		}

		public override string Val
		{
			get { return Expression.ToString(); }
			set
			{
				// Null or empty text is ignored here, so the expression cannot be cleared through
				// Val; SetDBValue with null does clear it.
				if (!String.IsNullOrEmpty(value))
				{
					Expression.TokenString = value;
				}
			}
		}

		public override string GetOPCValue()
		{
			return Expression.TokenString;
		}

		public override string GetDBValue()
		{
			if (Expression == null)
			{
				return null;
			}

			return Expression.TokenString;
		}

		public override void SetDBValue(string dbValue)
		{
			if (Expression != null)
			{
				Expression.TokenString = dbValue;
			}
		}

		/// <summary>
		/// References are built base first, then tokens, and released in the reverse order.
		/// </summary>
		public override void CreateReferences()
		{
			base.CreateReferences();
			_Expression.CreateReferences();
		}

		public override void ReleaseReferences()
		{
			_Expression.ReleaseReferences();
			base.ReleaseReferences();
		}

		public override void ReadCheckedValue(XTCheckedValue xmlElement)
		{
			if (xmlElement == null)
				return;

			base.ReadCheckedValue(xmlElement);

			if (xmlElement.Value != null)
			{
				// The stored path text is parsed into tokens the same way as a token string.
				_Expression.PathString = xmlElement.Value.Value;
			}
		}

		public override void SaveToXml(CLXmlElement element)
		{
			CLXmlElement myelement = null;
			// An element whose name ends in "Parameter" is written into directly; any other parent
			// gets a new FormulaParameter child.
			if (!element.LocalName.EndsWith("Parameter"))
			{
				myelement = element.AppendChild(GetXmlName());
			}
			else
			{
				myelement = element;
			}

			base.SaveToXml(myelement);
		}

		public override void SaveCheckedValue(CLXmlElement myvalue)
		{
			myvalue.AppendChild("Value").AppendAttribute("Value", Expression.PathString);
			SaveCheckedValueFlags(myvalue);
		}

		public override void CopyFrom(CLMemberBase source)
		{
			if (DontCopy)
				return;

			base.CopyFrom(source);

			CLFormulaParameter src = source as CLFormulaParameter;
			if (src != null)
			{
				// Tokens are rebuilt from the source's text rather than shared, so later edits to
				// either side stay separate.
				Expression.TokenString = src.Expression.TokenString;
			}
		}

		/// <summary>
		/// The text passed in is not examined; only IsEmpty decides the result.
		/// </summary>
		protected override EParameterErrors CheckValue(string str)
		{
			EParameterErrors result = EParameterErrors.Nothing;
			if (IsEmpty)
				result = EParameterErrors.Empty;
			return result;
		}

		private void Expression_ListChanged(object sender, EventArgs e)
		{
			OnValueChanged();
		}

		#region IVerifiable Members

		public XLMessage[] Verify()
		{
			if (_Owner == null)
				return null;

			// Each early return yields null, meaning no messages, when the chain from measurement
			// through machine state and channel to machine is broken or inactive.
			CLMeasurement owner = _Owner as CLMeasurement;
			if ((owner == null) || (!owner.Active))
				return null;

			CLMachineState mState = owner.Owner as CLMachineState;
			if (mState == null)
				return null;

			CLChannel chn = mState.Owner as CLChannel;
			if ((chn == null) || (!chn.Active) || (!chn.Visible))
				return null;

			CLMachine machine = chn.Machine;
			if ((machine == null) || (!machine.Active))
				return null;

			return Expression.Verify();
		}

		#endregion

		#region IRefer Members

		public override XLMessage[] ListReferrer(CLElementBase target)
		{
			return Expression.ListReferrer(target);
		}

		public override bool DropReference(CLElementBase Target)
		{
			return false;
		}

		#endregion
	}
}
