/*
 * Copies an SMM module's settings between its CLSMM element and the SMMResource record kept by the
 * parent VC6000 handler, in both directions. Save and Load work only under a CLDBVC6000Handler
 * parent; both route through TransferData, which moves the scalar parameters, the Modbus node
 * addresses and layout, and the generic parameters. Save also builds an SMMSetupData record, which
 * AddChannelSetupData extends with channel data, and then passes it to a ModuleProvider.
 * LoadParticle instead reads the resource from an SMMResourceProvider and sets ParticleLoad, which
 * makes TransferModbusLayout skip the node addresses and the Modbus layout.
 */
using System.Collections;
using System.Text.RegularExpressions;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.Setup.CompassSimulator;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.Controller.DatabaseConnection
{
	public class CLDBSMMHandler : CLDBDefaultHandler
	{
		#region Members

		/// <summary>
		/// Created fresh on each Save. AddChannelSetupData dereferences it, so it must be called
		/// only after Save has run on this handler.
		/// </summary>
		private SMMSetupData _SMMSetupData = null;

		#endregion

		#region Constructors / destructors

		public CLDBSMMHandler(CLElementBase element)
			: base(element)
		{ 
		}

		#endregion

		#region Methods

		public override void Save(CLDBHandler parentHandler)
		{
			// Any other parent type makes Save return without doing anything, so no resource is
			// added and no provider update happens.
			if (!(parentHandler is CLDBVC6000Handler))
				return;

			CLSMM smm = _Element as CLSMM;
			// The setup record ties this SMM's node id to the node id of its owning VC6000.
			_SMMSetupData = new SMMSetupData();
			_SMMSetupData.SMMId = smm.NodeId;
			_SMMSetupData.VC6000Id = (smm.Owner as CLElementBase).NodeId;

			SMMResource smmRes = new SMMResource();
			// The Modbus address object is created before the transfer because
			// TransferModbusLayout writes its RS232 and RS485 fields directly.
			smmRes.ModbusAddress = new ModbusSlaveAddress();
			TransferData(smm, smmRes, Direction.Save);

			(parentHandler as CLDBVC6000Handler).AddSMMResource(smmRes);
			// The resource is added to the parent before the base save runs, and the module
			// provider is updated only after both steps.
			base.Save(parentHandler);

			ModuleProvider provider = new ModuleProvider(_Element.GetNodeKey());
			provider.Update(_SMMSetupData);
		}

		public override void Load(CLDBHandler parentHandler, bool fromServer)
		{
			// A full load clears the particle flag so TransferModbusLayout transfers the node
			// addresses and the Modbus layout.
			ParticleLoad = false;
			if (!(parentHandler is CLDBVC6000Handler))
				return;

			SMMResource smmRes = (parentHandler as CLDBVC6000Handler).GetSMMResource(_Element.NodeId);
			LoadResource(smmRes);
			base.Load(parentHandler, fromServer);

			CLSMM smm = _Element as CLSMM;
			if (smm != null)
			{
				// Machine state setup is refreshed only for modules flagged with generic
				// parameters, and only after the base load has run.
				if (smm.ModuleFlags(EModuleFlags.HasGenericParm))
				{
					smm.UpdateMachineStateSetup();
				}
			}
		}

		public void LoadParticle(NodeKey nodeKey)
		{
			// The flag stays set after this call, so a later TransferData on this handler also
			// skips the Modbus layout unless Load resets it.
			ParticleLoad = true;
			SMMResourceProvider smmProvider = new SMMResourceProvider(nodeKey);
			if (!smmProvider.IsLoaded)
			{
				// The provider is asked to fetch only when it reports that the resource is not
				// already loaded.
				smmProvider.DoSRequest(true);
			}
			SMMResource smmRes = smmProvider.Resource;
			LoadResource(smmRes);

			CLSMM smm = _Element as CLSMM;

			// Each non-null channel gets its own handler, whose node key is built from this SMM's
			// key and the channel's NodeId.
			foreach (CLChannel channel in _Element.ElementList)
			{
				if (channel != null)
				{
					CLDBChannelHandler channelHandler = new CLDBChannelHandler(channel);
					channelHandler.LoadParticle(CLDatabaseHelper.GetNodeKey(nodeKey, channel.NodeId));
				}
			}

			if (smm != null)
				smm.UpdateMachineStateSetup();
		}

		/// <summary>
		/// Shared by Load and LoadParticle. A missing resource throws, naming the element, and a
		/// successful transfer marks the element as loaded.
		/// </summary>
		private void LoadResource(SMMResource smmRes)
		{
			if (smmRes == null)
				throw new BaseException("No SMM resource found for this SMM: " + _Element.FullName);

			TransferData(_Element as CLSMM, smmRes, Direction.Load);
			_Element.IsLoaded = true;
		}

		private void TransferData(CLSMM smm, SMMResource smmRes, Direction direction)
		{
			smmRes.Freeze = TransferValue(smmRes.Freeze, ESMMParameterNames.Enable, direction);
			// The bandwidth, timing and trigger fields are transferred only for modules with the
			// frequency response flag that also have an RDBBandWidth parameter.
			if (smm.ModuleFlags(EModuleFlags.FreqRespFunction) &&
				smm.ParameterList[EMeasurementParameterNames.RDBBandWidth] != null)
			{
				smmRes.RDBGroupBandWidth = TransferValue(smmRes.RDBGroupBandWidth, ESMMParameterNames.GroupRDBBandWidth, direction);
				if (direction == Direction.Save || smmRes.RDBGroupMeasTime > 0) // <<<< Skip load if we are still in init setup
				{
					smmRes.RDBGroupMeasTime = TransferValue(smmRes.RDBGroupMeasTime, EMeasurementParameterNames.RDBMeasTime, direction);
				}
				if (direction == Direction.Save || smmRes.RDBGroupTimeOut > 0) // <<<< Skip load if we are still in init setup
				{
					smmRes.RDBGroupTimeOut = TransferValue(smmRes.RDBGroupTimeOut, ESMMParameterNames.GroupRDBTimeOut, direction);
				}
				smmRes.DefaultAssocTrigger = TransferValue(smmRes.DefaultAssocTrigger, ESMMParameterNames.DefaultAssocTrigger, direction);
			}
			smmRes.HardwareVersion = TransferValue(smmRes.HardwareVersion, ESMMParameterNames.HardwareVersion, direction);
			smmRes.SetupVersion = TransferValue(smmRes.SetupVersion, ESMMParameterNames.FirmwareVersion, direction);

			// TransferModbusLayout either returns true or throws, so the steps below run whenever
			// it returns.
			if (!TransferModbusLayout(smm, smmRes, direction))
				return;

			if (direction == Direction.Save)
			{
				smmRes.SerialNumber = smm.EquipmentId;
				// The slot number is one-based while Index is zero-based, so the first module
				// (Index 0) is saved as slot 1.
				smmRes.SlotNumber = smm.Index + 1;
				smmRes.SMMNodeId = smm.NodeId;
				smmRes.StandardModule = smm.ApplicationId;
			}
			else
			{
				smm.EquipmentId = smmRes.SerialNumber;
			}

			// <<<< N.B. Generic parameters are "remembered" by VC6000 during pre-setup config
			// so we need to check for existing, but unused (such as Weight) generic parameters in VC6000, and evaluate their value
			// where it has a 'special' meaning for the generic parameter

			if ((direction == Direction.Load) &&
				(smmRes.GenericParameters != null) &&
				(smmRes.GenericParameters.Length > 0))
			{
				// The array is copied into an ArrayList so the two Hack methods can remove entries
				// before the list is turned back into a GenParameter array.
				var parmList = new ArrayList(smmRes.GenericParameters);
				HackMachineStateNames(parmList);
                HackA05AirGap(parmList);
				smmRes.GenericParameters = TransferGenericParameters(
					parmList.ToArray(typeof(GenParameter)) as GenParameter[],
					_Element.ParameterList, direction);
			}
			else
			{
				smmRes.GenericParameters = TransferGenericParameters(
					smmRes.GenericParameters, _Element.ParameterList, direction);
			}
		}

		/// <summary>
		/// Removes machine state name parameters from a loaded list. It does nothing when the plant
		/// is missing or VC6000Only, when the element is not a CLSMM, or when the module has the
		/// HasGenericParm flag.
		/// </summary>
		private void HackMachineStateNames(ArrayList genList)
		{
			// Machine State names only used in VC6000
			if (_Element.Plant == null ||
				_Element.Plant.VC6000Only)
				return;
			if (!(_Element is CLSMM) ||
				(_Element as CLSMM).ModuleFlags(EModuleFlags.HasGenericParm))
				return;
			for (int i = 0; i < genList.Count; i++)
			{
				GenParameter gp = genList[i] as GenParameter;
				if (gp == null)
					continue;
				// The pattern's dot matches any one character, so a name such as "MS1_Name" is
				// removed.
				if (Regex.IsMatch(gp.Name, "MS._Name", RegexOptions.Compiled))
				{
					genList.RemoveAt(i);
					// Stepping back after RemoveAt makes the next pass look at the entry that
					// moved into the freed slot.
					i--;
				} // has generic name
			} // for all
		}

        /// <summary>
        /// Applies only when ApplicationId equals "SM-610-A05". The two ChannelTask generic
        /// parameters are taken out of the list so they are not transferred, and their values
        /// decide which channels get the "AirGap" channel type.
        /// </summary>
        private void HackA05AirGap(ArrayList genList)
        {
            // Cannot strictly be through "channel tasks" as these are read-only
            // must also be an A05 card
            CLSMM module = _Element as CLSMM;
            if (module.ApplicationId != "SM-610-A05")
                return;

            bool chan1AirGap, chan2AirGap;
            chan1AirGap = chan2AirGap = false;

            for (int i = 0; i < genList.Count; i++)
            {
                GenParameter gp = genList[i] as GenParameter;
                if (gp == null)
                    continue;
                // If a name appears more than once, the last matching entry decides the flag, and
                // every match is removed.
                if (gp.Name == "ChannelTask1")
                {
                    chan1AirGap = (gp.Value == "AirGap");
                    genList.RemoveAt(i);
                    i--;
                } else if (gp.Name == "ChannelTask2")
                {
                    chan2AirGap = (gp.Value == "AirGap");
                    genList.RemoveAt(i);
                    i--;
                }
            }
            if (chan1AirGap || chan2AirGap)
            {
                foreach (CLChannel ch in _Element.ElementList)
                {
                    if (ch == null)
                        continue;
                    // Channels that lack either lookup parameter are skipped.
                    CLLookupParameter tdrParam = (ch.ParameterList[EChannelParameterNames.TransducerType] as CLLookupParameter);
                    CLLookupParameter ctParam = (ch.ParameterList[EChannelParameterNames.ChannelType] as CLLookupParameter);
                    if (tdrParam == null || ctParam == null)
                        continue;
                    // Contains is a plain substring test on the colon-separated string. For
                    // example, an ItemID of "3A" matches the first string, so its channel type
                    // becomes "AirGap" when ChannelTask1 was "AirGap".
                    if (chan1AirGap && ("2A:2B:3A:3B:4A".Contains(tdrParam.LookupItem.ItemID)))
                    {
                        ctParam.LookupId = "AirGap";
                    }
                    if (chan2AirGap && ("4B:5A:5B:6A:6B".Contains(tdrParam.LookupItem.ItemID)))
                    {
                        ctParam.LookupId = "AirGap";
                    }
                }
            }
        }

		/// <summary>
		/// The value is boxed as System.Enum for the base overload. On Save the result is cast back
		/// and returned; on Load the database value comes back unchanged, so the resource field is
		/// left as it was.
		/// </summary>
		protected FreezeValue TransferValue(
			FreezeValue dbValue,
			System.Enum parameterName,
			Direction direction)
		{
			System.Enum dbEnum = dbValue;
			dbEnum = base.TransferValue(dbEnum, parameterName, direction);
			if (direction == Direction.Save)
				dbValue = (FreezeValue)dbEnum;

			return dbValue;
		}

		private bool TransferModbusLayout(CLSMM smm, SMMResource smmRes, Direction direction)
		{
			// In a particle load, the address and layout transfer is skipped and success is
			// reported.
			if (ParticleLoad)
				return true;

			CLVC6000 vc = smm.Owner as CLVC6000;
			if (vc == null)
				throw new BaseException("No VC6000 found for this SMM: " + smm.FullName);

			// Index selects one of four parameter pairs on the owning VC6000. Index 2, for
			// example, uses the RS232 and RS485 node address parameters numbered 3. Any index
			// outside 0 to 3 throws.
			int i = smm.Index;
			switch (i)
			{
				case 0:
					smmRes.ModbusAddress.RS232 = TransferValue(smmRes.ModbusAddress.RS232, vc, EVC6000ParameterNames.RS232SMMNodeAddress1, direction);
					smmRes.ModbusAddress.RS485 = TransferValue(smmRes.ModbusAddress.RS485, vc, EVC6000ParameterNames.RS485SMMNodeAddress1, direction);
					break;
				case 1:
					smmRes.ModbusAddress.RS232 = TransferValue(smmRes.ModbusAddress.RS232, vc, EVC6000ParameterNames.RS232SMMNodeAddress2, direction);
					smmRes.ModbusAddress.RS485 = TransferValue(smmRes.ModbusAddress.RS485, vc, EVC6000ParameterNames.RS485SMMNodeAddress2, direction);
					break;
				case 2:
					smmRes.ModbusAddress.RS232 = TransferValue(smmRes.ModbusAddress.RS232, vc, EVC6000ParameterNames.RS232SMMNodeAddress3, direction);
					smmRes.ModbusAddress.RS485 = TransferValue(smmRes.ModbusAddress.RS485, vc, EVC6000ParameterNames.RS485SMMNodeAddress3, direction);
					break;
				case 3:
					smmRes.ModbusAddress.RS232 = TransferValue(smmRes.ModbusAddress.RS232, vc, EVC6000ParameterNames.RS232SMMNodeAddress4, direction);
					smmRes.ModbusAddress.RS485 = TransferValue(smmRes.ModbusAddress.RS485, vc, EVC6000ParameterNames.RS485SMMNodeAddress4, direction);
					break;
				default:
					throw new BaseException("Wrong index for SMM: " + smm.FullName + "   index: " + smm.Index.ToString());
			}

			// Save or load modbus layout
			if (direction == Direction.Save)
				SaveModbusData(smm, smmRes);
			else
				LoadModbusData(smm, smmRes);

			return true;
		}

		/// <summary>
		/// Works in two passes: the first counts the items without the VS_NOTCONFIGURED bit to size
		/// the array, and the second copies them in order. For example, five items with two not
		/// configured give a three-element array filled at indexes 0 to 2. If ModbusData or its
		/// items are null, the layout and the register bounds are not set.
		/// </summary>
		private void SaveModbusData(CLSMM smm, SMMResource smmRes)
		{
			int count = 0;
			int index = 0;
			if ((smm.ModbusData != null) && (smm.ModbusData.ModbusLayoutItems != null))
			{
				for (int i = 0; i < smm.ModbusData.ModbusLayoutItems.Length; i++)
				{
					if ((smm.ModbusData.ModbusLayoutItems[i].vs & VALSTATE.VS_NOTCONFIGURED) == 0)
						count++;
				}
				smmRes.ModbusLayout = new ModbusLayoutData[count];
				smmRes.StartReg = smm.ModbusData.StartRegister;
				smmRes.EndReg = smm.ModbusData.EndRegister;
				for (int i = 0; i < smm.ModbusData.ModbusLayoutItems.Length; i++)
				{
					if ((smm.ModbusData.ModbusLayoutItems[i].vs & VALSTATE.VS_NOTCONFIGURED) == 0)
					{
						smmRes.ModbusLayout[index] = new ModbusLayoutData();
						smmRes.ModbusLayout[index].nConfiguredAddress01 = smm.ModbusData.ModbusLayoutItems[i].nConfiguredAddress01;
						smmRes.ModbusLayout[index].nConfiguredAddress02 = smm.ModbusData.ModbusLayoutItems[i].nConfiguredAddress02;
						smmRes.ModbusLayout[index].nConfiguredAddress03 = smm.ModbusData.ModbusLayoutItems[i].nConfiguredAddress03;
						smmRes.ModbusLayout[index].nDefaultAddress01 = smm.ModbusData.ModbusLayoutItems[i].nDefaultAddress01;
						smmRes.ModbusLayout[index].nDefaultAddress02 = smm.ModbusData.ModbusLayoutItems[i].nDefaultAddress02;
						smmRes.ModbusLayout[index].nDefaultAddress03 = smm.ModbusData.ModbusLayoutItems[i].nDefaultAddress03;
						smmRes.ModbusLayout[index].nKey = smm.ModbusData.ModbusLayoutItems[i].nKey;
						smmRes.ModbusLayout[index].nNoOfBits = smm.ModbusData.ModbusLayoutItems[i].nNoOfBits;
						smmRes.ModbusLayout[index].nNoOfRegisters = smm.ModbusData.ModbusLayoutItems[i].nNoOfRegisters;
						smmRes.ModbusLayout[index].sChannel = smm.ModbusData.ModbusLayoutItems[i].sChannel;
						smmRes.ModbusLayout[index].sMeasurement = smm.ModbusData.ModbusLayoutItems[i].sMeasurement;
						smmRes.ModbusLayout[index].sOPCBlockName = smm.ModbusData.ModbusLayoutItems[i].sOPCBlockName;
						smmRes.ModbusLayout[index].sOPCParameterName = smm.ModbusData.ModbusLayoutItems[i].sOPCParameterName;
						smmRes.ModbusLayout[index].sParameter = smm.ModbusData.ModbusLayoutItems[i].sParameter;
						smmRes.ModbusLayout[index].sWritable = smm.ModbusData.ModbusLayoutItems[i].sWritable;
						index++;
					}
				}
			}
		}

		/// <summary>
		/// A start or end register of zero or less in the resource leaves the element's current
		/// value in place.
		/// </summary>
		private void LoadModbusData(CLSMM smm, SMMResource smmRes)
		{
			if (smmRes.StartReg > 0)
				smm.ModbusData.StartRegister = smmRes.StartReg;
			if (smmRes.EndReg > 0)
				smm.ModbusData.EndRegister = smmRes.EndReg;

			if (smmRes.ModbusLayout == null || smmRes.ModbusLayout.Length == 0)
			{
				// An empty array, rather than null, is stored when the resource has no layout
				// entries.
				smm.ModbusData.ModbusLayoutItems = new MODBUSLAYOUT[0];
			}
			else
			{
				ArrayList tmpLayout = new ArrayList();
				for (int i = 0; i < smmRes.ModbusLayout.Length; i++)
				{
					MODBUSLAYOUT item = new MODBUSLAYOUT();
					item.nConfiguredAddress01 = smmRes.ModbusLayout[i].nConfiguredAddress01;
					item.nConfiguredAddress02 = smmRes.ModbusLayout[i].nConfiguredAddress02;
					item.nConfiguredAddress03 = smmRes.ModbusLayout[i].nConfiguredAddress03;
					item.nDefaultAddress01 = smmRes.ModbusLayout[i].nDefaultAddress01;
					item.nDefaultAddress02 = smmRes.ModbusLayout[i].nDefaultAddress02;
					item.nDefaultAddress03 = smmRes.ModbusLayout[i].nDefaultAddress03;
					item.nKey = smmRes.ModbusLayout[i].nKey;
					item.nNoOfBits = smmRes.ModbusLayout[i].nNoOfBits;
					item.nNoOfRegisters = smmRes.ModbusLayout[i].nNoOfRegisters;
					item.sChannel = smmRes.ModbusLayout[i].sChannel;
					item.sMeasurement = smmRes.ModbusLayout[i].sMeasurement;
					item.sOPCBlockName = smmRes.ModbusLayout[i].sOPCBlockName;
					item.sOPCParameterName = smmRes.ModbusLayout[i].sOPCParameterName;
					item.sParameter = smmRes.ModbusLayout[i].sParameter;
					item.sWritable = smmRes.ModbusLayout[i].sWritable;
					// Each loaded item gets empty remarks and the VS_SETONEXPORT state, whatever
					// state it had when it was saved.
					item.sRemarks = string.Empty;
					item.vs = VALSTATE.VS_SETONEXPORT;
					
					tmpLayout.Add(item);
				}

				smm.ModbusData.ModbusLayoutItems = tmpLayout.ToArray(typeof(MODBUSLAYOUT)) as MODBUSLAYOUT[];
			}
			
		}

		/// <summary>
		/// Appends one entry by copying the array into an ArrayList and back, so each call
		/// allocates a new array. A null list is first replaced with an empty array.
		/// </summary>
		internal void AddChannelSetupData(ChannelSetupData channelSetupData)
		{
			if (_SMMSetupData.ChannelList == null)
				_SMMSetupData.ChannelList = new ChannelSetupData[0];
			ArrayList list = new ArrayList(_SMMSetupData.ChannelList);
			list.Add(channelSetupData);
			_SMMSetupData.ChannelList = list.ToArray(typeof(ChannelSetupData)) as ChannelSetupData[];
		}

		#endregion
	}
}
