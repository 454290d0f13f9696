#define ERROR_INVALIDREF_DISABLED
using System;
using System.Collections.Generic;
using NorsaVex.Compass.Setup.XmlTransmitter;
using NorsaVex.Compass.Setup.DataModel.Validation;
using NorsaVex.Compass.Setup.DataModel.LookupLists;

namespace NorsaVex.Compass.Setup.DataModel
{
	///<summary>
	/// Lives in a Module (a measurement or computation).
	/// Is connected to a Sensor, a Channel or a MeasurementParameter.
	///</summary>
	[CLXmlNodeName("CLChannelTaskReferenceParameter")]
	public class CLChannelTaskReferenceParameter : CLIndexReferenceParameter, IValues, IVerifiable
	{
		#region Meta data
		public CLChannelTaskReferenceParameter()
			: base()
		{ }

		#endregion

		#region override assembly implementation
		public override string GetXmlName()
		{
			return "ChannelTaskReferenceParameter";
		}
		#endregion
		#region IValues
		public override string Val
		{
			set
			{
				if (LookupList != null)
				{
					XLLookupItem li = _LookupList.GetItem(value, "UserInterface");
					if (li == null)
					{
						li = _LookupList.GetItem(null, "DefaultItem");
						LookupItem = li;
						ShowParameterInfo(
                            "({1}[{2}]) Val '{3}' used DefaultItem",
                            ToString(),
                            _LookupList != null ? _LookupList.ListID : "<none>",
                            _LookupItem != null ? _LookupItem.ItemID : "<none>",
							value);
					}
                    else{
                        ShowParameterInfo(
                            "({1}[{2}]) Val '{3}' found item",
                            ToString(),
                            _LookupList != null ? _LookupList.ListID : "<none>",
                            _LookupItem != null ? _LookupItem.ItemID : "<none>",
                            value);
                    }
                    LookupItem = li;
                    OnValueChanged();
				}
                else
                {
                    base.Val = value;
                    ShowParameterInfo(
                        "({1}[{2}]) Val '{3}' no LookupList available",
                        ToString(),
                        _LookupList != null ? _LookupList.ListID : "<none>",
                        _LookupItem != null ? _LookupItem.ItemID : "<none>",
                        value);
                }
			}
			get
			{
				return base.Val;
			}
		}
		#endregion

		protected override void OnReferenceChanged()
		{
			ShowParameterInfo(
                "({1}[{2}]) OnReferenceChanged called. No idea what to do.",
                ToString(),
                _LookupList != null ? _LookupList.ListID : "<none>",
                _LookupItem != null ? _LookupItem.ItemID : "<none>");
		}

		protected override string FindReferenceName(CLElementBase element)
		{
			if (element == null)
			{
				return null;
			}
			switch (ReferenceType)
			{
				case EReferenceType.None:
					return null;
				case EReferenceType.ChannelContentType:
				case EReferenceType.ChannelRefConfig:
				case EReferenceType.MeasurementParamRef:
					if (LookupItem != null)
					{
						if (LookupItem.ItemID == "EmptyChannel")
						{
				            ShowParameterInfo(
                                "({1}[{2}]) FindReferenceName has EmptyChannel Id",
                                ToString(),
                                _LookupList != null ? _LookupList.ListID : "<none>",
                                _LookupItem != null ? _LookupItem.ItemID : "<none>");
							return String.Empty;
						}
                        ShowParameterInfo(
                            "({1}[{2}]) FindReferenceName returned '{3}'",
                            ToString(),
                            _LookupList != null ? _LookupList.ListID : "<none>",
                            _LookupItem != null ? _LookupItem.ItemID : "<none>",
                            _LookupItem != null ? _LookupItem.UserInterface : "<none>");
                        return LookupItem.UserInterface;
					}

					return element.NodeName;

				case EReferenceType.ChannelList:
					return element.NodeName;

				default:
					return element.FullName;
			}
		}

		#region Lookup List

		protected string _LookupName;
		public virtual string LookupName
		{
			get
			{
				return _LookupName;
			}
			set
			{
				if (_LookupName == value)
				{
					return;
				}

				_LookupName = value != null ? value : String.Empty;
				if (_LookupName != null && _LookupName.Length > 0)
				{
					ShowParameterInfo(
                        "({1}[{2}]) New LookupName '{3}'",
                        ToString(),
                        _LookupList != null ? _LookupList.ListID : "<none>",
                        _LookupItem != null ? _LookupItem.ItemID : "<none>",
                        value);
					LookupList = CLLookupListProvider.GetLookupList( _LookupName );
					if (LookupList == null)
					{
						throw new NullReferenceException( String.Format( "Lookup List with name '{0}' not found.", _LookupName ) );
					}
				}

				OnValueChanged();
			}
		}


		protected XLLookupList _LookupList;

		public virtual XLLookupList LookupList
		{
			get
			{
				return _LookupList;
			}
			set
			{
				if (ReferenceEquals( _LookupList, value ))
				{
					return;
				}

				XLLookupItem li = null;
				string id = LookupId;
				string _Value = Val;
				_LookupList = value;

				if (_LookupList != null)
				{
					if (LookupItem != null)
					{
						li = _LookupList.GetItem( id );
						ShowParameterInfo(
                            "({1}[{2}]) New LookupList found item '{3}' for id '{4}'",
                            ToString(),
                            _LookupList != null ? _LookupList.ListID : "<none>",
                            _LookupItem != null ? _LookupItem.ItemID : "<none>",
                            li != null ? li.ToString() : "<none>",
                            id);
					}
					else
					{
						li = _LookupList.GetItem( _Value, "UserInterface" );
						ShowParameterInfo(
                            "({1}[{2}]) New LookupList found item '{3}' for val '{4}'",
                            ToString(),
                            _LookupList != null ? _LookupList.ListID : "<none>",
                            _LookupItem != null ? _LookupItem.ItemID : "<none>",
                            li != null ? li.ToString() : "<none>",
                            _Value);
					}

					if (li == null)
					{
						li = _LookupList.GetItem(null, "DefaultItem");
						ShowParameterInfo(
                            "({1}[{2}]) New LookupList used default item '{3}'",
                            Name,
                            _LookupList != null ? _LookupList.ListID : "<none>",
                            _LookupItem != null ? _LookupItem.ItemID : "<none>",
                            li != null ? li.ToString() : "<none>");
					}
					LookupItem = li;
				}

				OnValueChanged();
			}
		}

		protected XLLookupItem _LookupItem;

		public virtual XLLookupItem LookupItem
		{

			get
			{
				return _LookupItem;
			}
			set
			{
				if (!ReferenceEquals( _LookupItem, value ))
				{
					_LookupItem = value;
					if (_LookupItem != null)
					{
						ShowParameterInfo(
                            "({1}[{2}]) New LookupItem '{3}'",
                            ToString(),
                            _LookupList != null ? _LookupList.ListID : "<none>",
                            _LookupItem != null ? _LookupItem.ItemID : "<none>",
                            value != null ? value.ItemID : "<null>");
						_Val = _LookupItem.UserInterface == "EmptyChannel" ? "" : _LookupItem.UserInterface;
					}
					else
					{
						ShowParameterInfo(
                            "({1}[{2}]) Null LookupItem provided",
                            ToString(),
                            _LookupList != null ? _LookupList.ListID : "<none>",
                            _LookupItem != null ? _LookupItem.ItemID : "<none>");
						_Val = "";
					}

					OnValueChanged();
				}
			}
		}

		public virtual string LookupId
		{
			get
			{
				if (_LookupItem != null)
				{
					return _LookupItem.ItemID;
				}
				return String.Empty;
			}
			set
			{
				if (_LookupList != null)
				{
					LookupItem = _LookupList.GetItem( value );
					ShowParameterInfo(
                        "({1}[{2}]) new LookupId '{3}' found item",
                        ToString(),
                        _LookupList != null ? _LookupList.ListID : "<none>",
                        _LookupItem != null ? _LookupItem.ItemID : "<none>",
                        value);
				}
				else
				{
					LookupItem = null;
				}
			}
		}

		#endregion

		#region internal load and save

		public override void ReadCheckedValue(XTCheckedValue xmlElement)
		{
			if (xmlElement == null)
			{
				return;
			}

			if (xmlElement.LookupName != null)
			{
				LookupName = xmlElement.LookupName.Value;
			}

			base.ReadCheckedValue( xmlElement );
		}

		public override void SaveCheckedValue(CLXmlElement myvalue)
		{
			if (LookupName != null && LookupName.Length > 0)
			{
				myvalue.AppendChild("LookupName").AppendAttribute("Value", LookupName);
			}

			base.SaveCheckedValue( myvalue );
		}
		#endregion

		public XLMessage[] Verify()
		{
			if (ReferenceType == EReferenceType.ChannelReference)
			{
				CLChannel ch = Owner as CLChannel;
				if (ch != null && ch.Active && ch.Visible)
				{
					if (Reference != null)
					{
						ch = Reference.Owner as CLChannel;
						if (ch != null && ch.ChannelFlags(EChannelFlags.Empty))
						{
							return new XLMessage[] { new XLMessage( XTMessageType.Error, CLTextRepository.Instance.GetTextFormatString("Validate.Reference.MeasurementNotLoaded", Val))};
						}
					}
				}
			}
			return null;
		}

	}

	/// <summary>
	/// This Parameter contains the CLUIndex as Val, i.e. a symlink to any level in the
	/// CLTree hierarchy
	/// </summary>
	[CLXmlNodeName("CLIndexReferenceParameter")]
	public class CLIndexReferenceParameter : CLReferenceParameter
	{
		#region class members
		protected int _ReferenceIndex;
		protected int _OPCIndex;
		#endregion
		#region override assembly implementation
		public override string GetXmlName()
		{
			return "IndexReferenceParameter";
		}
		#endregion
		#region Events for GuiBuilder
		public override void CreateReferences() // GuiBuilder
		{
			base.CreateReferences();
			if (Reference == null && _ReferenceIndex > 0)
			{
				SetReference(_ReferenceIndex);
				if (Reference != null)
				{
					_ReferenceIndex = 0;
				}
            else
            {
                ErrorCode = EParameterErrors.ERROR_InvalidRef;
            }
        }
		}

		public override void UpdateReferences()
		{
			base.UpdateReferences();
#if ERROR_INVALIDREF_DISABLED
            if (Reference == null && _ReferenceIndex > 0 && ErrorCode == EParameterErrors.ERROR_InvalidRef )
            {
				SetReference(_ReferenceIndex);
				ShowParameterInfo(
                    "UpdateReference: ReferenceIndex '{1}', new Reference {2}", 
                    ToString(),
                    _ReferenceIndex,
                    (_Reference != null ? _Reference.NodeName : "<null>"));

				if (Reference != null)
				{
					_ReferenceIndex = 0;
				}
            else
            {
                ErrorCode = EParameterErrors.ERROR_InvalidRef;
            }
        }
		}
#endif
		public override void ReleaseReferences() // GuiBuilder
		{
			_ReferenceIndex = GetReferenceIndex();
			SetReference( null );
			
			base.ReleaseReferences();
		}
		#endregion
		#region internal load and save

		public override void ReadCheckedValue(XTCheckedValue xmlElement)
		{
			if (xmlElement == null)
			{
				return;
			}
			base.ReadCheckedValue(xmlElement);
			if (xmlElement.Reference != null && xmlElement.Reference.Index > 0)
			{
				_ReferenceIndex = xmlElement.Reference.Index;
			}
		}

		public override void SaveCheckedValue( CLXmlElement myvalue )
		{
			CLXmlElement child = myvalue.AppendChild("Reference");
			child.AppendAttribute("Type", _ReferenceType.ToString());
			child.AppendAttribute("Index", GetReferenceIndex().ToString());

			base.SaveCheckedValue(myvalue);
		}

		#region I, index value
		public override int I
		{
			get 
			{
				return GetReferenceIndex();
			}
			set
			{
			}
		}

		public int GetSavedReferenceIndex()
		{
			return _ReferenceIndex;
		}
		#endregion

		protected virtual int GetReferenceIndex()
		{
			CLElementBase referenceObject = _Reference;

			if (referenceObject == null)
			{
				return 0;
			}

			if ((ReferenceType & EReferenceType.LOGICAL) == EReferenceType.LOGICAL)
			{
				CLParameterBase param = referenceObject.ParameterList[EOtherParameterNames.Name];

				if (param != null)
				{
					return param.NodeTabs[NodeTab];
				}
			}
			else if ((ReferenceType & EReferenceType.PHYSICAL) == EReferenceType.PHYSICAL)
			{
				return (referenceObject.Index);
			}

			return 0;
		}

		protected virtual void SetReference(int referenceIndex)
		{
			SetReference(ResolveReferenceIndex(referenceIndex));
		}

		protected CLElementBase ResolveReferenceIndex(int referenceIndex)
		{
			CLParameterBase indexParameter;
			return ResolveReferenceIndex(referenceIndex, out indexParameter);
		}

		protected virtual CLElementBase ResolveReferenceIndex(int index, out CLParameterBase logicIndexParameter)
		{
			logicIndexParameter = null;
			CLElementBase referenceTarget = null;

			if (index > 0 && Module != null)
			{
				if ((ReferenceType & EReferenceType.LOGICAL) == EReferenceType.LOGICAL)
				{
					CLParameterBase param = Module.FindParameterByLogicIndex(NodeTab, index);
					if (param != null)
					{
						logicIndexParameter = param;
						referenceTarget = param.Owner as CLElementBase;
					}
				}
				else if ((ReferenceType & EReferenceType.PHYSICAL) == EReferenceType.PHYSICAL)
				{
					referenceTarget = Module.ElementList[index] as CLChannel;
				}

			}

			return referenceTarget;
		}
		#endregion

		#region copy
		public override void CopyFrom(CLMemberBase source)
		{
			if (GetType() != source.GetType())
			{
				throw new ArgumentException( "Source element data type differs from target element" );
			}

			if (DontCopy)
			{
				return;
			}

			if (Name != EChannelParameterNames.ReferenceMeasurement.ToString())
			{
				return;
			}

			CLIndexReferenceParameter p = source as CLIndexReferenceParameter;
			if (p != null)
			{
				ShowParameterInfo("Copying ReferenceIndex {3} from {1}\\{2}, current Index is {4}",
					ToString(), (p.Owner as CLElementBase).FullName, p.Name, p.GetSavedReferenceIndex(), GetReferenceIndex());
				SetReference(p.GetSavedReferenceIndex());
			}
		}
		#endregion

		#region OPC
		public override string GetOPCValue()
		{
			if (Reference == null)
			{
				return "0";
			}

			return GetReferenceIndex().ToString();
		}

		public int OPCIndex
		{
			get
			{
				return _OPCIndex;
			}
		}
		public override void SetOPCValue(string opcUrl, string opcValue)
		{
			OPCVal = String.Empty;

			try
			{
				_OPCIndex = Convert.ToInt32(opcValue);
			}
			catch (Exception ex)
			{
				ErrorHandler.GetInstance().Debug(
                    "Error in SetOPCValue for IndexReference parameter with value: " + opcValue,
                    ex);
				_OPCIndex = 0;
			}

			if (GetReferenceIndex() != _OPCIndex)
			{
				_ErrorCode = EParameterErrors.OPC_DB_OUT_OF_SYNC;
			}
			else if (_ErrorCode == EParameterErrors.OPC_DB_OUT_OF_SYNC)
			{
				_ErrorCode = EParameterErrors.NONE;
			}

			if (_OPCIndex > 0)
			{
				ResolveOpcIndex();
			}
		}

		protected virtual void ResolveOpcIndex()
		{
			CLElementBase referenceTarget = this.ResolveReferenceIndex(_OPCIndex);

			if (referenceTarget != null)
			{
				OPCVal = this.FindReferenceName(referenceTarget);
			}
		}

		public override string OPCVal
		{
			get
			{
				return _OPCVal;
			}
			set
			{
				_OPCVal = value;
			}
		}
		public override void TransferOPCValue(bool accept)
		{
			string old_val = Val != null ? Val : "<null>";
			string opc_val = _OPCVal != null ? _OPCVal : "<null>";

			if (accept)
			{
				ShowParameterInfo(
                    "TransferOPCValue: old Val '{1}', OPCVal '{2}', new Val '{3}', ErrorCode {4}",
                    ToString(),
                    old_val,
                    opc_val,
                    Val,
                    ErrorCode.ToString());

				if (GetReferenceIndex() != _OPCIndex)
				{
					this.SetReference(_OPCIndex);
				}

				if (_OPCIndex == 0) // set to invalid
				{
					SetReference(null);
				}
        }
			else
			{
				ShowParameterInfo(
                    "TransferOPCValue: old Val '{1}', OPCVal '{2}' was discarded, ErrorCode {3}",
                    ToString(),
                    old_val,
                    opc_val,
                    ErrorCode.ToString());
			}

			if (_ErrorCode == EParameterErrors.OPC_DB_OUT_OF_SYNC)
			{
				_ErrorCode = EParameterErrors.NONE;
			}

			_OPCVal = String.Empty;
			_OPCIndex = 0;

		}

		#region database value

		public override string GetDBValue()
		{
			return GetReferenceIndex().ToString();
		}

		public override void SetDBValue(string dbValue)
		{
			int refInd;

			try
			{
				refInd = Convert.ToInt32(dbValue);
			}
			catch (Exception ex)
			{
				ErrorHandler.GetInstance().Debug(
                    "Error in SetOPCValue for IndexReference parameter with value: " + dbValue,
                    ex);
				refInd = 0;
			}

			if (refInd > 0)
			{
				SetReference(refInd);
			}
			else
            {
				SetReference(null);
			}

			if (_OldOwnerOwner != null)
			{
				_OldOwnerOwner = null;
			}
		}

		#endregion
		#endregion
	}

	///<summary>
	/// Is a CLMachineParameter
	///</summary>
	[CLXmlNodeName("CLMachineReferenceParameter")]
	public class CLMachineReferenceParameter : CLPathReferenceParameter
	{
		#region Standard methods
		public CLMachineReferenceParameter()
			: base()
		{ }


		public override string GetXmlName()
		{
			return "MachineReferenceParameter";
		}

		#endregion

		protected override void ConnectReference(CLElementBase elem)
		{
			base.ConnectReference( elem );
			RegisterMachine( elem );
		}

		protected override void DisconnectReference(CLElementBase elem)
		{
			UnregisterMachine( elem );
			base.DisconnectReference( elem );
		}

		private void RegisterMachine(CLElementBase elem)
		{
			for (; elem != null && !(elem is CLChannel); elem = elem.Owner as CLElementBase)
			{
			}
			if (elem is CLChannel)
			{
				(elem as CLChannel).MachineRemoving += new EventHandler( CLMachineReferenceParameter_MachineRemoving );
				(elem as CLChannel).MachineAdded -=new EventHandler(CLMachineReferenceParameter_MachineAdded);
			}
		}

		private void UnregisterMachine(CLElementBase elem)
		{
			for (; elem != null && !(elem is CLChannel); elem = elem.Owner as CLElementBase)
			{
			}
			if (elem is CLChannel)
			{
				(elem as CLChannel).MachineRemoving -= new EventHandler( CLMachineReferenceParameter_MachineRemoving );
				(elem as CLChannel).MachineAdded +=new EventHandler(CLMachineReferenceParameter_MachineAdded);
			}
		}

		void CLMachineReferenceParameter_MachineAdded(object sender, EventArgs e)
		{
			OnReferenceReturns(sender, e);
		}
		void CLMachineReferenceParameter_MachineRemoving(object sender, EventArgs e)
		{
			OnReferenceQuits(sender, e);
		}

		public override bool OwnerReferenceRecreated(CLElementBase elem)
		{
			if (!ReferenceEquals(GetRootMachine(), GetRootMachine(elem)))
			{
				return false;
			}

			return base.OwnerReferenceRecreated( elem );
		}

		protected override string GetReferencePath(CLElementBase elem)
		{
			string path = String.Empty;
			for (; elem != null; elem = elem.Owner as CLElementBase)
			{
				if (elem is CLChannel)
				{
					CLMachine mach = (elem as CLChannel).Machine;
					if (mach == null)
					{
						return String.Empty;
					}
					if (this.Name == "Measurement")
					{
						path = "@C" + path;
						break;
					}
					else
					{
						path = String.Format( "@M\\={0}{1}", mach.ChannelIndex( elem ) + 1, path );
						break;
					}
				}
				else if (elem is CLPrimaryMeasurement)
				{
					path = String.Format("\\=8\\={0}{1}", elem.Index + 1, path);
				}
				else if (elem is CLMachineState)
				{
					path = String.Format("\\.{1}", elem.Index, path);
				}
				else
				{
					path = String.Format( "\\={0}{1}", elem.Index + 1, path );
				}
			}

			return path;
		}

		#region database value

		public override string GetDBValue()
		{
			string ret = String.Empty;

			if (_Reference != null)
			{
				ret = _Reference.LocalKey;
			}

			return ret;
		}

		public override void SetDBValue(string dbValue)
		{
			if (dbValue == String.Empty)
			{
				Reference = null;
				ErrorCode = EParameterErrors.NONE;
			}
			else
			{
				_ReferencePath = dbValue;
				Reference = ResolveReferencePath( _ReferencePath );
				if (Reference != null)
				{
					_ReferencePath = null;
				}
				else
				{
					ErrorCode = EParameterErrors.ERROR_InvalidRef;
				}
			}
		}

		#endregion

		#region IValues
		public override string Val
		{
			set
			{
				if (_Val == value)
				{
					return;
				}

				_Val = value;
				ErrorCode = EParameterErrors.NONE;
				if (String.IsNullOrEmpty( _Val ))
				{
					Reference = null;
				}
				else
				{
					CLMachine root = GetRootMachine();
					if (root != null)
					{
						Reference = root.FindNodeByName( _Val );
						if (Reference == null)
						{
							ErrorCode = EParameterErrors.ERROR_InvalidRef;
						}
					}
				}
			}
		}
		#endregion

		#region object replication
		private CLMachine GetRootMachine()
		{
			return GetRootMachine( Owner as CLElementBase );
		}
		private CLMachine GetRootMachine(CLElementBase elem)
		{
			for (; elem != null; elem = elem.Owner as CLElementBase)
			{
				if (elem is CLMachine)
				{
					return elem as CLMachine;
				}
				else if (elem is CLChannel)
				{
					return (elem as CLChannel).Machine;
				}
			}
			return null;
		}

		public override void CopyFrom(CLMemberBase source)
		{
			if (DontCopy)
			{
				return;
			}

			CLMachineReferenceParameter p = source as CLMachineReferenceParameter;

			if (p == null)
			{
				return;
			}

			_ReferencePath = p._ReferencePath;
			if (_ReferencePath == null
				|| _ReferencePath.Length == 0)
			{
				Reference = null;
			}
			else
			{
				Reference = ResolveReferencePath( _ReferencePath );
				if (Reference != null)
				{
					_ReferencePath = null;
				}
				else
				{
					_Val = p.Val;
					_ErrorCode = EParameterErrors.ERROR_InvalidRef;
				}
			}
		}
		#endregion
	}

	/// <summary>
	/// This Parameter contains the CLUIndex as Val, i.e. a symlink to any level in the
	/// CLTree hierarchy
	/// </summary>
	[CLXmlNodeName( "CLMachineStateSourceReferenceParameter" )]
	public class CLMachineStateSourceReferenceParameter : CLParamReferenceParameter
	{
		protected override string GetParameterDisplayString(CLParameterBase parameter)
		{
			return GetDisplayString( parameter );
		}


		public static string GetDisplayString(CLParameterBase parameter)
		{
			if (parameter == null)
			{
				return String.Empty;
			}

			CLPrimaryMeasurement prim = parameter.Owner as CLPrimaryMeasurement;

			if (prim != null)
			{
				if (CLSmmMachineStateSetup.IsSuperControllingSignal( parameter ) || prim.MeasurementType == EPrimaryMeasurementType.LIC)
				{
					return String.Empty;
				}
			}
			if (parameter.SMMLayout != null && parameter.SMMLayout.Caption != null && parameter.SMMLayout.Caption.Length > 0)
			{
				return parameter.SMMLayout.Caption;
			}
			if (parameter.PropertyLayout != null && parameter.PropertyLayout.Caption != null && parameter.PropertyLayout.Caption.Length > 0)
			{
				return parameter.PropertyLayout.Caption;
			}
			return String.Empty;
		}

		protected override void OnReferenceQuits(object sender, EventArgs args)
		{
			CLControllingSignal cs = Owner as CLControllingSignal;
			if (cs != null)
			{
				cs.ReferenceQuits();
				base.OnReferenceQuits(sender, args);
			}
		}
	}
}
