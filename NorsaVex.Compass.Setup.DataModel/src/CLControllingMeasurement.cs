using System;
using System.Collections;
using NorsaVex.Compass.Setup.XmlTransmitter;
using NorsaVex.Compass.Setup.DataModel.Validation;
using NorsaVex.Compass.Setup;

namespace NorsaVex.Compass.Setup.DataModel
{
	/// <summary>
	/// Summary description for CLControllingMeasurement.
	/// </summary>
	[CLXmlNodeNameAttribute("ControllingMeasurement")]
	public class CLControllingMeasurement : CLElementBase, IVerifiable
	{
		private EMeasurementLimitType	_MeasType;

		/// <summary>
		/// Picks the limit type from the measurement: none gives _EMeasurementLimitTypeMin, order
		/// amplitude gives OrdersAmplitude, all others Amplitude. The layout for that type must be
		/// an XLControllingMeasurement, otherwise NotImplementedException is thrown.
		/// </summary>
		public
			static CLControllingMeasurement Create(CLPrimaryMeasurement meas)
		{
			EMeasurementLimitType measType;

			if(meas == null)
				measType = EMeasurementLimitType._EMeasurementLimitTypeMin;
			else if(meas.MeasurementType == EPrimaryMeasurementType.OrderAmplitude)
				measType = EMeasurementLimitType.OrdersAmplitude;
			else
				measType = EMeasurementLimitType.Amplitude;

			XLSetupBase layout = CLLayoutFileProvider.Instance.GetLayoutByType(typeof(XLControllingMeasurement), measType);
			if(!(layout is XLControllingMeasurement))
				throw new NotImplementedException();

			// SetMeasurement reads RefParameter, so the layout must define the
			// ControllingMeasurement parameter or this dereferences null.
			CLControllingMeasurement result = CLXmlSetup.CreateElement(layout) as CLControllingMeasurement;

			result.SetMeasurement(meas);
			
			return result;
		}
		protected CLSMM SMM
		{
			get { return Module as CLSMM; }
		}

		// this methode returns always false in order to process all childs of SMMModule independet on node state
		public override bool HasNodeKey()
		{
			return false;
		}
		/*!
		 * \brief Returns the corresponded measurement type.
		 * 
		 * Returns the corresponded measurement type:
		 * - EMeasurementLimitType.Amplitude for non-order upper/lower limits
		 * - EMeasurementLimitType::OrdersAmplitude for order upper/lower limits.
		 * 
		 * \return the corresponded measurement type
		*/
		public EMeasurementLimitType MeasurementType { get { return _MeasType; } } //!< the corresponded measurement type
        
		/*!
		 * \brief Returns the name of node to display in Setup Explorer
		 * 
		 * Returns the name, displayed as node name in Setup Explorer.
		 * 
		 * \return the node name to display
		*/
		public override string NodeName
		{
			get
			{
				// A control without a reference measurement is shown as "EmptyLine".
				if(Measurement != null)
					return Measurement.FullName;
				else
					return "EmptyLine";
			}
			set
			{
				base.NodeName = value;
			}
		}

		/*!
		 * \brief Returns the reference parameter
		 * \return the reference parameter
		*/
		protected virtual CLReferenceParameter RefParameter
		{
			get { return ParameterList[EMachineStateSetupNames.ControllingMeasurement] as CLReferenceParameter; }
		}

		/*!
		 * \brief Returns the reference measurement
		 * 
		 * Returns the reference measurement or null if no reference measurement was set.	
		 * 
		 * \return the primary measurement of this control.
		*/
		public CLPrimaryMeasurement Measurement
		{
			get
			{
				if(RefParameter != null && RefParameter.Reference != null)
					return RefParameter.Reference as CLPrimaryMeasurement;

				return null;
			}
		}

		/*!
		 * \brief Returns the display name of associated measurement
		 * \return the display name of associated measurement
		*/
		public string ReferenceDisplayName { get { return RefParameter.Val; } }

		/*!
		 * \brief Reads all attributes members and sub node members from xml document.
		 * 
		 * The function is called by deserializer while reading each node of setup file. 
		 * The function is caled only once after creating xml node and after reading
		 * all node's attrubutes and subnodes.
		 * 
		*/
		public override void ReadFromXmlClass(XLSetupBase member)
		{
			if(!(member is XLControllingMeasurement))
				throw new NotSupportedException("For this member: " + member);

			XLControllingMeasurement xml = member as XLControllingMeasurement;

			try
			{
				// Round-trips the XML type through its name, so XML and model enums must share
				// member names; an unknown name makes Enum.Parse throw.
				_MeasType = (EMeasurementLimitType) Enum.Parse(typeof(EMeasurementLimitType), xml.Type.ToString());
			}
			catch(Exception exc)
			{
				throw exc;
			}

			// _MeasType is set before the base reads the rest of the node.
			base.ReadFromXmlClass(member);
		}

		/*!
		 * \brief Writes class to xml Element
		 * 
		 * The function is called by the framework  while it is writing database
		 * to disk.
		 * 
		*/
		public override void SaveToXml(CLXmlElement element)
		{
			// A control with no limit type that still has an owner is an empty line and is not
			// written.
			if(_MeasType == EMeasurementLimitType._EMeasurementLimitTypeMin &&
				Owner != null)
				// skip empty control
				return;

			// this is done because the class name for all machine states is the same
			CLXmlElement node = element.AppendChild("ControllingMeasurement");
			
			base.SaveToXml(node);
			
			node.AppendAttribute("Type", _MeasType.ToString());
		}

		/// <summary>
		/// Handlers are attached before Reference is assigned so that assigning it already raises
		/// ReferenceAdded and wires the unit.
		/// </summary>
		private void SetMeasurement(CLPrimaryMeasurement meas)
		{
			CLReferenceParameter param = RefParameter;

			param.ReferenceRemoving += new EventHandler(Measurement_Going);
			param.ReferenceAdded += new EventHandler(Measurement_Comming);

			param.Reference = meas;
		}
		private void Measurement_Comming(object sender, EventArgs e)
		{
			CLReferenceParameter param = sender as CLReferenceParameter;

			// Subscribes to the measurement's Unit parameter so later unit edits are mirrored into
			// this control.
			ConnectUnit(param.Reference);
			UpdateUnitParameter();
		}
		private void Measurement_Going(object sender, EventArgs e)
		{
			CLReferenceParameter param = sender as CLReferenceParameter;

			// Must run on removal, before the reference changes, or the old measurement keeps
			// calling Unit_OnValueChanged.
			DisconnectUnit(param.Reference);
		}
		private void ConnectUnit(CLElementBase elem)
		{
			CLParameterBase unit = elem.ParameterList[EMeasurementParameterNames.Unit];
			if(unit != null)
				unit.ValueChanged += new EventHandler(Unit_OnValueChanged);
		}
		private void DisconnectUnit(CLElementBase elem)
		{
			CLParameterBase unit = elem.ParameterList[EMeasurementParameterNames.Unit];
			if(unit != null)
				unit.ValueChanged -= new EventHandler(Unit_OnValueChanged);
		}
		private void Unit_OnValueChanged(object sender, EventArgs e)
		{
			UpdateUnitParameter();
		}
		/// <summary>
		/// Copies the measurement's unit into ControllingMeasurementUnit; with no measurement or no
		/// unit the value becomes an empty string.
		/// </summary>
		private void UpdateUnitParameter()
		{
			CLParameterBase unit = ParameterList[EMachineStateSetupNames.ControllingMeasurementUnit];
			if(unit == null)
				return;

			string unitStr = String.Empty;
			if(Measurement != null)
			{
				CLParameterBase meunit = Measurement.ParameterList[EMeasurementParameterNames.Unit];
				if(meunit != null)
					unitStr = meunit.Val;
			}

			unit.Val = unitStr;
		}

		#region IVerifiable Members

		/// <summary>
		/// Limits are checked for any machine; reachability of the measurement only for an active
		/// machine. Returns null, not an empty array, when there is nothing to report or the
		/// owner's owner is not a machine.
		/// </summary>
		public virtual XLMessage[] Verify()
		{
			CLMachine machine = Owner.Owner as CLMachine;
			if (machine == null)
				return null;

			ArrayList messages = new ArrayList();

			ValidateLimits(messages);

			if (!machine.Active)
			{
				return (messages.Count == 0) ? null : (XLMessage[])messages.ToArray(typeof(XLMessage));
			}

			ValidateMeasurement(messages);

			return (messages.Count == 0) ? null : (XLMessage[])messages.ToArray(typeof(XLMessage));
		}
		protected void ValidateMeasurement(ArrayList messages)
		{
			if (Measurement != null)
			{
				// Validate Measurements
				CLChannel channel = Measurement.Owner as CLChannel;
				CLMachine machine = Owner.Owner as CLMachine;

				// A measurement hidden or inactive itself, in its channel or in the hierarchy
				// counts as disabled; this is reported in place of the unreachable check.
				if (!Measurement.Active || !Measurement.ResVisible || !Measurement.HierVisible ||
					channel == null || !channel.Active || !channel.Visible)
				{
					messages.Add(new XLMessage(XTMessageType.Error,
						CLTextRepository.Instance.GetTextFormatString(
						"Validate.Reference.MeasurementDisabled", "controlling measurement", Measurement.FullName)));
				}
				else if (channel != null && channel.Machine != machine)
				{
					messages.Add(new XLMessage(XTMessageType.Error,
						CLTextRepository.Instance.GetTextFormatString(
						"Validate.Reference.MeasurementUnreachable", "Controlling", Measurement.FullName)));
				}
			}
		}
		/// <summary>
		/// Needs at least one valid limit among states enabled in the editor; without a
		/// CLMachineStateSetup owner every state counts. With no measurement nothing is checked.
		/// </summary>
		protected void ValidateLimits(ArrayList messages)
		{
			// Validating Machine States contains Measurements

			if (Measurement == null)
				return;

			bool valid = false;
			foreach (CLMachineStateLimit msl in this.ElementList)
			{
				if (msl == null)
					continue;

				CLMachineStateSetup parentMSS = Owner as CLMachineStateSetup;
				if (parentMSS == null || parentMSS.IsStateEnabledInEditor(msl.Index))
				{
					if (msl.IsValid)
					{
						valid = true;
						break;
					}
				}
			}

			if(!valid)
				messages.Add(new XLMessage(XTMessageType.Error, NoLimitsErrorMessage));
		}

		#endregion

		/// <summary>
		/// Only reached from ValidateLimits after Measurement was checked non-null.
		/// </summary>
		protected virtual string NoLimitsErrorMessage
		{
			get
			{
				return CLTextRepository.Instance.GetTextFormatString("Validate.MachineState.ControllingMeasurement.NoLimits", Measurement.FullName);
			}
		}
	}
}
