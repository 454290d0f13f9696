/*
 * Translates a channel element of the configuration tree to and from a ChannelSetupData record in
 * both directions. On Save, a setup class is chosen from the channel type, and
 * reflection-dispatched TransferChannelSetup overloads fill it from the channel's parameters. The
 * result is wrapped in fresh setup data, child measurement handlers are saved with this handler as
 * parent, and the data goes to the parent handler and a ChannelProvider. On Load, the data is read
 * from a ChannelProvider, copied back into the parameters, and the child handlers are loaded,
 * twice for direct children. _SetupData is the shared state, and the internal Add/Get methods read
 * and grow its measurement arrays.
 */
using System;
using System.Collections;
using System.Reflection;

using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.Setup.Controller.Helper;
using NorsaVex.Compass.Setup.CompassSimulator;
using NorsaVex.Compass.Setup.XmlTransmitter;
using NorsaVex.Compass.Setup.DataModel;

namespace NorsaVex.Compass.Setup.Controller.DatabaseConnection
{
	/// <summary>
	/// Handler for CLChannel elements only. Every public entry point casts _Element to CLChannel
	/// and throws BaseException when the cast fails.
	/// </summary>
	public class CLDBChannelHandler : CLDBDefaultHandler
	{
        /// <summary>
        /// Assigned by Save (newly built), by the private Load (taken from the provider) or by
        /// SetSetupDataNative. The internal Add/Get measurement methods dereference it without a
        /// null check, so one of these must run first.
        /// </summary>
        private ChannelSetupData _SetupData;

        public CLDBChannelHandler(CLElementBase element)
            : base(element)
        {
        }

		/// <summary>
		/// Writes the channel and its adapted measurements. The order is: build and fill the
		/// channel setup, wrap it in new setup data, call base.Save, save the measurements,
		/// register with the parent, and finally push the data to the ChannelProvider.
		/// </summary>
		public override void Save( CLDBHandler parentHandler )
		{
			CLChannel channel = _Element as CLChannel;
			if ( channel == null )
			{
				throw new BaseException("ChannelHandler can be used only for Channels");
			}
            // Returning here skips base.Save, the measurements, parent registration and the
            // provider update, so nothing of a suppressed channel is written.
            if (channel.ChannelFlags(EChannelFlags.SuppressSave))
            {
                return;
            }

            BaseChannelSetup channelSetup = GetChannelSetup(channel);

            // GetChannelSetup returns null only for eCalcChannel. Such channels are skipped in
            // full, just like suppressed ones.
            if (channelSetup == null)
            {
                return;
            }
            // The setup is filled before _SetupData is created. The TransferChannelSetup overloads
            // read only the channel and its children, not _SetupData.
            TransferChannelSetup(channelSetup, channel, Direction.Save);

            // A new record is built on every Save, so measurement arrays from an earlier Load or
            // Save are dropped. The child handlers saved below start from empty arrays.
            _SetupData = GetChannelSetupData(channel);
            // The same setup object is referenced here, so the GenericParameters assignment on the
            // next line also shows up in _SetupData.ChannelSetting.
            _SetupData.ChannelSetting = channelSetup;

            channelSetup.GenericParameters = TransferGenericParameters(channelSetup.GenericParameters, _Element.ParameterList, Direction.Save);

			// Measurements are saved after this call and after _SetupData exists, with this
			// handler passed as their parent.
			base.Save( parentHandler );

			//	save child elements
			foreach ( CLMachineState ms in channel.MachineStateList )
			{
				// Null machine states and null measurements are skipped rather than treated as
				// errors.
				if ( ms != null )
				{
					foreach ( CLAdaptedMeasurement msMeasurement in ms.ElementList )
					{
                        if (msMeasurement != null)
                        {
                            // Each measurement gets its own handler from HandlerFromElement and
                            // saves into this channel through the parent argument.
                            CLDBHandler handler = HandlerFromElement(msMeasurement);
                            handler.Save(this);
                        }
					}
				}
			}

            // The parent's type decides what it receives. An SMM parent gets the full setup data.
            // VIM and Imex parents get only the node id and display index. Any other parent gets
            // nothing, but the provider update below still runs.
            if (parentHandler is CLDBSMMHandler)
            {
                (parentHandler as CLDBSMMHandler).AddChannelSetupData(_SetupData);
            }
            else if (parentHandler is CLDBVimHandler)
            {
                ChannelResource channelResource = new ChannelResource();
                channelResource.ChannelNodeId = channel.NodeId;
                channelResource.DisplayIndex = channel.Index;
                (parentHandler as CLDBVimHandler).AddChannelResourceData(channelResource);
            }
            else if (parentHandler is CLDBImexNodeHandler)
            {
                ChannelResource channelResource = new ChannelResource();
                channelResource.ChannelNodeId = channel.NodeId;
                channelResource.DisplayIndex = channel.Index;
                (parentHandler as CLDBImexNodeHandler).AddChannelResourceData(channelResource);
            }


            // The provider is keyed by _NodeKey. It receives the data only after all measurements
            // have been saved, so the record includes their setups.
            ChannelProvider channelProvider = new ChannelProvider(_NodeKey);
            channelProvider.Update(_SetupData);
		}


		/// <summary>
		/// Loads the channel, then its adapted measurements. ParticleLoad is cleared here because
		/// LoadParticle sets it. A parent of any type other than SMM, VIM or Imex returns silently
		/// and loads nothing.
		/// </summary>
		public override void Load( CLDBHandler parentHandler, bool fromServer )
		{
			ParticleLoad = false;
			CLChannel channel = _Element as CLChannel;
			if (channel == null)
			{
				throw new BaseException("ChannelHandler can be used only for Channels");
			}

			if ( !( parentHandler is CLDBSMMHandler || parentHandler is CLDBVimHandler || parentHandler is CLDBImexNodeHandler ) )
			{
                return;
			}

			// The private overload handles the channel and its direct ElementList children. The
			// loop below then loads the adapted measurements under each machine state, even when
			// the channel was suppressed.
			Load( fromServer );
			// Load the Machine states
			foreach (CLMachineState ms in channel.MachineStateList)
			{
				if ( ms != null )
				{
					foreach (CLAdaptedMeasurement msMeasurement in ms.ElementList)
					{
                        if (msMeasurement != null)
						{
                            CLDBHandler handler = HandlerFromElement(msMeasurement);
                            handler.Load(this, fromServer);
                        }
					}
				}
			}
		}

		/// <summary>
		/// Reads the channel's setup data and copies it into the element. A suppressed channel is
		/// only flagged as loaded. Otherwise, the transfer and the loading of direct children run
		/// twice, so each child handler's Load is called two times.
		/// </summary>
		private void Load(bool fromServer)
		{
			CLChannel channel = _Element as CLChannel;
			if (channel == null)
			{
				throw new BaseException("ChannelHandler used only for Channels");
			}

            if (channel.ChannelFlags(EChannelFlags.SuppressSave))
            {
                // Only the channel and its direct children are flagged. No provider request is
                // made and the parameters keep their current values.
                _Element.IsLoaded = true;
                foreach (CLElementBase child in _Element.ElementList)
                {
                    if (child != null)
                    {
                        child.IsLoaded = true;
                    }
                }
                return;
            }

            ChannelProvider channelProvider = new ChannelProvider(_NodeKey);

            // A server request is made only when the provider has no data yet. fromServer is
            // passed through to that request.
            if (!channelProvider.IsLoaded)
            {
                channelProvider.DoSRequest(fromServer);
            }
            // _SetupData is set before any child loads, so the measurement lookup methods see the
            // loaded record.
            _SetupData = channelProvider.Channel;

            // The typed settings are copied into parameters first, then the generic parameters.
            // The same pair is repeated after the children load.
            TransferChannelSetup(_SetupData.ChannelSetting, channel, Direction.Load);
            _SetupData.ChannelSetting.GenericParameters = TransferGenericParameters(_SetupData.ChannelSetting.GenericParameters, _Element.ParameterList, Direction.Load);

			// The channel is flagged as loaded before its children load.
			_Element.IsLoaded = true;

            // Load the Measurements
            foreach (CLElementBase childObj in _Element.ElementList)
            {
                if (childObj != null)
                {
                    // Direct children can include the primary measurements that some overloads
                    // look up, such as PM_LV, PM_RO, PM_TIME and the REP curve measurement.
                    CLDBHandler handler = HandlerFromElement(childObj);
                    handler.Load(this, fromServer);
                }
            }
            // refresh due to assoziations
            TransferChannelSetup(_SetupData.ChannelSetting, channel, Direction.Load);
            _SetupData.ChannelSetting.GenericParameters = TransferGenericParameters(_SetupData.ChannelSetting.GenericParameters, _Element.ParameterList, Direction.Load);

            foreach (CLElementBase childObj in _Element.ElementList)
            {
                if (childObj != null)
                {
                    CLDBHandler handler = HandlerFromElement(childObj);
                    handler.Load(this, fromServer);
                }
            }

        }

        /// <summary>
        /// Loads a single channel under an explicit node key. It always requests from the server,
        /// skips the parent-type check and does not load machine-state measurements.
        /// </summary>
        public void LoadParticle(NodeKey nodeKey)
        {
            ParticleLoad = true;
            _NodeKey = nodeKey;
            CLChannel channel = _Element as CLChannel;
            if (channel == null)
            {
                throw new BaseException("ChannelHandler can be used only for Channels");
            }
            // _NodeKey must be set before this call because the private Load builds its
            // ChannelProvider from it.
            Load(true);     
        }

		/// <summary>
		/// Replaces _SetupData directly without copying anything into parameters, for example
		/// before the Add/Get measurement methods are used.
		/// </summary>
		public void SetSetupDataNative(ChannelSetupData setupData)
		{
			_SetupData = setupData;
		}

		/// <summary>
		/// Derives the main, secondary and auxiliary task ids and passes them to
		/// CLDBChannelTaskHelper. A null csd also fails the type check and throws.
		/// </summary>
		public void SetDBTaskAssignments(ChannelSetupData csd)
		{
			CLChannel channel = _Element as CLChannel;
			if ( channel == null )
			{
				throw new BaseException("ChannelHandler can be used only for Channels");
			}
			if ( !(csd is ChannelSetupDataEx ) )
			{
				throw new BaseException("Invalid Data Type (or null reference) encountered in ChannelHandler");
			}
			int currentId = 0;
			int secId = 0;
			int addId = 0;
			// With no generic parameters, CurrentId and AddId come from the record itself, and the
			// secondary id stays 0.
			if ( csd.ChannelSetting.GenericParameters == null || csd.ChannelSetting.GenericParameters.Length == 0 )
			{
				currentId = csd.CurrentId;
				addId = csd.AddId;
			}
			else
			{
				// With generic parameters present, only the named entries count, and CurrentId and
				// AddId are ignored. A missing name leaves 0, and a duplicate name means the last
				// entry wins.
				for ( int i = 0; i < csd.ChannelSetting.GenericParameters.Length; i++ )
				{
					GenParameter param = csd.ChannelSetting.GenericParameters[i];
					switch ( param.Name )
					{
						case "MainChannelTask" :
							// TryParse writes 0 on failure. For example, MainChannelTask "12" and
							// AuxChannelTask "x" give currentId 12, secId 0 and addId 0.
							int.TryParse(param.Value, out currentId);
							break;

						case "SecChannelTask" :
							int.TryParse(param.Value, out secId);
							break;

						case "AuxChannelTask" :
							int.TryParse(param.Value, out addId);
							break;
					}
				}
			}
			CLDBChannelTaskHelper.SetDBTaskAssignments(channel, currentId, secId, addId);
		}

        /// <summary>
        /// Appends by copying the array into an ArrayList and back, so each call costs the length
        /// of the array. Duplicates are not checked, and a null array starts as empty.
        /// </summary>
        internal void AddPrimaryMeasurementSetup(PrimaryMeasurementSetup measurementSetup)
        {
            if (_SetupData.PrimaryMeasurements == null)
            {
                _SetupData.PrimaryMeasurements = new PrimaryMeasurementSetup[0];
            }
            ArrayList measurements = new ArrayList(_SetupData.PrimaryMeasurements);
            measurements.Add(measurementSetup);
            _SetupData.PrimaryMeasurements = (PrimaryMeasurementSetup[])measurements.ToArray(typeof(PrimaryMeasurementSetup));

        }

        /// <summary>
        /// Matches on SetupNumber, not on array position. Returns the first match, or null when the
        /// array is null or nothing matches.
        /// </summary>
        internal PrimaryMeasurementSetup GetPrimaryMeasurementSetup(int index)
        {
            if (_SetupData.PrimaryMeasurements != null)
            {
                foreach (PrimaryMeasurementSetup measurementSetup in _SetupData.PrimaryMeasurements)
                {
                    if (measurementSetup.SetupNumber == index)
                    {
                        return measurementSetup;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Stamps the channel's node id on the setup, then appends it to the array for its runtime
        /// type. Any subtype other than scalar or array throws.
        /// </summary>
        internal void AddAdaptedMeasurementSetup(MeasurementSetup measurementSetup)
        {
            measurementSetup.ChannelId = _Element.NodeId;
            // Starts empty so that a null array on _SetupData behaves as an empty one.
            ArrayList measurements = new ArrayList();
            if (measurementSetup is ScalarMeasurementSetup)
            {
                if (_SetupData.ScalarMeasurements != null)
                {
                    measurements = new ArrayList(_SetupData.ScalarMeasurements);
                }
                measurements.Add(measurementSetup);
                _SetupData.ScalarMeasurements = (ScalarMeasurementSetup[])measurements.ToArray(typeof(ScalarMeasurementSetup));
            }
            else if (measurementSetup is ArrayMeasurementSetup)
            {
                if (_SetupData.ArrayMeasurements != null)
                {
                    measurements = new ArrayList(_SetupData.ArrayMeasurements);
                }
                measurements.Add(measurementSetup);
                _SetupData.ArrayMeasurements = (ArrayMeasurementSetup[])measurements.ToArray(typeof(ArrayMeasurementSetup));
            }
            else
            {
                throw new BaseException("Unknown adapted measurement type");
            }
        }

        /// <summary>
        /// Finds a measurement by machine state and setup number. Scalar setups are searched before
        /// array setups, so a scalar entry wins if both arrays hold the same pair. Returns null
        /// when neither matches.
        /// </summary>
        internal MeasurementSetup GetAdaptedMeasurementSetup(int msIndex, int measIndex)
        {

            if (_SetupData.ScalarMeasurements != null)
            {
                foreach (ScalarMeasurementSetup measurementSetup in _SetupData.ScalarMeasurements)
                {
                    if (measurementSetup.MachineState == msIndex && measurementSetup.SetupNumber == measIndex)
                    {
                        return measurementSetup;
                    }
                }
            }
            if (_SetupData.ArrayMeasurements != null)
            {
                foreach (ArrayMeasurementSetup measurementSetup in _SetupData.ArrayMeasurements)
                {
                    if (measurementSetup.MachineState == msIndex && measurementSetup.SetupNumber == measIndex)
                    {
                        return measurementSetup;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Highest setup number for one machine state across both arrays. It starts at 0, so it
        /// stays 0 when none exist or all are at most 0. For example, scalar setups 1 and 3 plus
        /// array setup 2 in that state give 3.
        /// </summary>
        internal int GetAdaptedMeasurementMaxSetupNumber(int msIndex)
        {
            int result = 0;

            if (_SetupData.ScalarMeasurements != null)
            {
                foreach (ScalarMeasurementSetup measurementSetup in _SetupData.ScalarMeasurements)
                {
                    if (measurementSetup.MachineState == msIndex && measurementSetup.SetupNumber > result)
                    {
                        result = measurementSetup.SetupNumber;
                    }
                }
            }
            if (_SetupData.ArrayMeasurements != null)
            {
                foreach (ArrayMeasurementSetup measurementSetup in _SetupData.ArrayMeasurements)
                {
                    if (measurementSetup.MachineState == msIndex && measurementSetup.SetupNumber > result)
                    {
                        result = measurementSetup.SetupNumber;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Builds a new record from the channel's position in the tree. The SMM id comes from the
        /// module and the VC6000 id from the module's owner; both stay 0 when the element is
        /// absent.
        /// </summary>
        private ChannelSetupData GetChannelSetupData(CLChannel channel)
        {
            ChannelSetupData csd = new ChannelSetupData();
            csd.ChannelId = channel.NodeId;
            csd.SMMId = 0;
            csd.VC6000Id = 0;
            CLElementBase parentElem = channel.Module;
            if (parentElem != null)
            {
                csd.SMMId = parentElem.NodeId;
                CLElementBase rackElem = parentElem.Owner as CLElementBase;
                if (rackElem != null)
                {
                    csd.VC6000Id = rackElem.NodeId;
                }
            }

            csd.DisplayIndex = channel.Index;
            // -1 marks a channel with no machine of its own and no default machine in its plant.
            // The CMM id stays 0 unless the channel's own machine has a CMM.
            csd.MachineId = -1;
            csd.CMMId = 0;
            csd.CurrentId = 0;
            csd.AddId = 0;
            if (channel.Machine != null)
            {
                csd.MachineId = channel.Machine.NodeId;
                if (channel.Machine.CMM != null)
                {
                    csd.CMMId = channel.Machine.CMM.NodeId;
                }
            }
            else
            {
                CLMachine defMachine = CLModuleHelper.GetDefaultMachine(channel.Plant);
                if (defMachine != null)
                {
                    csd.MachineId = defMachine.NodeId;
                }
            }
            return csd;
        }


        #region Transfer

        /// <summary>
        /// Each typed TransferValue boxes the value as Enum, delegates to the base Enum overload
        /// and casts the result back only on Save. On Load, the value passed in is returned
        /// unchanged.
        /// </summary>
        protected SocketType TransferValue(SocketType dbValue, Enum parameterName, Direction direction)
        {
            Enum enumValue = dbValue;
            enumValue = TransferValue(enumValue, parameterName, direction);
            if (direction == Direction.Save)
            {
                dbValue = (SocketType)(enumValue);
            }

            return dbValue;
        }

		protected SensorType TransferValue(SensorType dbValue, Enum parameterName, Direction direction)
		{
			Enum enumValue = dbValue;
			enumValue = TransferValue( enumValue, parameterName, direction );
			if ( direction == Direction.Save )
			{
				dbValue = (SensorType)(enumValue);
			}

			return dbValue;
		}

		protected SupplyType TransferValue(SupplyType dbValue, Enum parameterName, Direction direction)
		{
			Enum enumValue = dbValue;
			enumValue = TransferValue( enumValue, parameterName, direction );
			if ( direction == Direction.Save )
			{
				dbValue = (SupplyType)(enumValue);
			}

			return dbValue;
		}

		/// <summary>
		/// Same pattern as the overloads above, but the parameter is read from or written to the
		/// given element instead of the channel.
		/// </summary>
		protected ActiveState TransferValue(ActiveState dbValue, CLElementBase elem, Enum parameterName, Direction direction)
		{
			Enum enumValue = dbValue;
			enumValue = TransferValue( enumValue, elem, parameterName, direction );
			if ( direction == Direction.Save )
			{
				dbValue = (ActiveState)(enumValue);
			}

			return dbValue;
		}

		protected DcOutputRange TransferValue(DcOutputRange dbValue, Enum parameterName, Direction direction)
		{
			Enum enumValue = dbValue;
			enumValue = TransferValue( enumValue, parameterName, direction );
			if ( direction == Direction.Save )
			{
				dbValue = (DcOutputRange)(enumValue);
			}

			return dbValue;
		}

		protected RelayNormalType TransferValue(RelayNormalType dbValue, CLElementBase elem, Enum parameterName, Direction direction)
		{
			Enum enumValue = dbValue;
			enumValue = TransferValue( enumValue, elem, parameterName, direction );
			if ( direction == Direction.Save )
			{
				dbValue = (RelayNormalType)(enumValue);
			}

			return dbValue;
		}

		protected TriggerMode TransferValue(TriggerMode dbValue, Enum parameterName, Direction direction)
		{
			Enum enumValue = dbValue;
			enumValue = TransferValue( enumValue, parameterName, direction );
			if ( direction == Direction.Save )
			{
				dbValue = (TriggerMode)(enumValue);
			}

			return dbValue;
		}

		/// <summary>
		/// TriggerMode has two overloads: this one targets another element, such as the PM_TIME
		/// measurement used by the tacho transfer.
		/// </summary>
		protected TriggerMode TransferValue(TriggerMode dbValue, CLElementBase elem, Enum parameterName, Direction direction)
		{
			Enum enumValue = dbValue;
			enumValue = TransferValue( enumValue, elem, parameterName, direction );
			if ( direction == Direction.Save )
			{
				dbValue = (TriggerMode)(enumValue);
			}

			return dbValue;
		}

		protected DirectionType TransferValue(DirectionType dbValue, CLElementBase elem, Enum parameterName, Direction direction)
		{
			Enum enumValue = dbValue;
			enumValue = TransferValue( enumValue, elem, parameterName, direction );
			if ( direction == Direction.Save )
			{
				dbValue = (DirectionType)(enumValue);
			}

			return dbValue;
		}

		protected ModeType TransferValue(ModeType dbValue, CLElementBase elem, Enum parameterName, Direction direction)
		{
			Enum enumValue = dbValue;
			enumValue = TransferValue( enumValue, elem, parameterName, direction );
			if ( direction == Direction.Save )
			{
				dbValue = (ModeType)(enumValue);
			}

			return dbValue;
		}

		/// <summary>
		/// Resolves the type that selects the setup class. For an associated channel under a VIM,
		/// the lookup id of the association setting decides. Elsewhere, the type of the referenced
		/// channel is used. Any other case falls back to the channel's own type.
		/// </summary>
		private EChannelType GetChannelType( CLChannel channel )
		{
			if (channel.ChannelFlags(EChannelFlags.AssociatedChannel))
			{
				if ( channel.Owner is CLVim )
				{
                    CLLookupParameter typeParameter = channel.ParameterList[EChannelParameterNames.AssocChannelSetting] as CLLookupParameter;
                    if (typeParameter != null)
					{
                        // A lookup id other than the three listed falls through to
                        // channel.ChannelType at the end.
                        switch (typeParameter.LookupId)
						{
							case "AxialPosition" :
								return EChannelType.eAxPosition;

							case "ProcessInput" :
								return EChannelType.eUPPro;

							case "TachoInput" :
								return EChannelType.eRDTacho;
						}
					}
				}
                else
                {
                    CLChannelTaskReferenceParameter assocParam = channel.ParameterList[EChannelParameterNames.AssociatedChannelPath] as CLChannelTaskReferenceParameter;
                    if (assocParam != null)
                    {
                        CLChannel regChan = assocParam.Reference as CLChannel;
                        if (regChan != null)
                        {
                            return regChan.ChannelType;
                        }
                    }
                }
			}
			return channel.ChannelType;
		}

        /// <summary>
        /// Maps the resolved type to a new, empty setup object. Several input kinds share one
        /// class, for example every vibration variant uses VibrationInputChannelSetup. eCalcChannel
        /// yields null so Save skips it, and an unlisted type throws.
        /// </summary>
        protected BaseChannelSetup GetChannelSetup(CLChannel channel)
		{
			EChannelType channelType = GetChannelType( channel );
			switch ( channelType )
			{
				case EChannelType.eACInput:
					return new ACInputChannelSetup();
				case EChannelType.eSwitchInput:
					return new BinaryChannel();
				case EChannelType.eDCOutput:
					return new DCOutputChannel();
                case EChannelType.eSpeedInput:
				case EChannelType.eFPPro:
                case EChannelType.eOverSpeedProInput:
				case EChannelType.eUPPro:
                    return new ProcessInputChannelSetup();
				case EChannelType.eSwitchOutput:
					return new RelayChannelSetup();
                case EChannelType.eRDTacho:
                case EChannelType.eTacho:
                    // Both tacho types use the RDATacho flag to choose between the two tacho setup
                    // classes.
                    if ( channel.ChannelFlags(EChannelFlags.RDATacho) )
                    {
                        return new RDATachoChannelSetup();
                    }
                    else
                    {
                        return new TachoChannelSetup();
                    }
				case EChannelType.eVibFilter:
				case EChannelType.eVibFilter2:
				case EChannelType.eDemod:
				case EChannelType.eDemod2:
                case EChannelType.ePressureInput:
				case EChannelType.eHFVibInput:
				case EChannelType.eHFVibInput2:
				case EChannelType.eRpmRatioMeasurement:
				case EChannelType.eLowFreqVibInput:
				case EChannelType.eAbsVibInput:
				case EChannelType.eRelVibInput:
				case EChannelType.eEccentricity:
					return new VibrationInputChannelSetup();
				case EChannelType.eAxPosition:
					return new AxialPositionChannelSetup();
				case EChannelType.eExpCase:
				case EChannelType.eExpShaft:
					return new RelativeExpansionChannelSetup();
				case EChannelType.eCalcChannel:
                    return null;
                case EChannelType.eResultParameter:
                    return new ChannelSetup();
			} // end of switch (channelType)
			// Throws a plain Exception rather than BaseException, with the type and node name in
			// the message.
			throw new Exception("Unknown ChannelType '" + channelType.ToString() + "' found in ChannelHandler for " + channel.NodeName);
		}

        /// <summary>
        /// Copies common settings, then invokes the TransferChannelSetup overload for every public
        /// subclass of BaseChannelSetup that is the setup's runtime type or one of its ancestors. A
        /// setup derived from ChannelSetup therefore runs the ChannelSetup overload and its own.
        /// </summary>
        private void TransferChannelSetup(BaseChannelSetup setup, CLChannel channel, Direction direction)
        {
            TransferCommonSettings(setup, channel, direction);
            Type baseCls = typeof(BaseChannelSetup);
            // Only types in BaseChannelSetup's assembly are checked. BaseChannelSetup itself never
            // matches IsSubclassOf, and its settings are covered by TransferCommonSettings.
            foreach (Type t in baseCls.Assembly.GetTypes())
            {
                if (t.IsPublic && t.IsSubclassOf(baseCls))
                {
                    if (t == setup.GetType() || setup.GetType().IsSubclassOf(t))
                    {
                        // Finds a non-public instance overload taking exactly (t, Direction). Each
                        // public subclass that can be selected here needs a matching overload,
                        // because GetMethod returns null when none exists.
                        GetType().GetMethod("TransferChannelSetup", BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { t, typeof(Direction) }, null)
                            .Invoke(this, new object[] { setup, direction });
                    }
                }
            }
		}

        /// <summary>
        /// On Save, sets the machine name and version 0. Visible is cleared for DC outputs and for
        /// channels without a machine or with the default machine. On Load, only the machine name
        /// is copied back, and only when the controller is in VC6000-only mode.
        /// </summary>
        private void TransferCommonSettings(BaseChannelSetup setup, CLChannel channel, Direction direction)
        {
            if( direction == Direction.Save )
            {
			    setup.MachineName = channel.MachineName;
			    setup.SetupVersion = 0;
                setup.Visible = true;
                if (channel.ChannelType == EChannelType.eDCOutput)
                {
                    setup.Visible = false;
                }
                if (channel.Machine == null || channel.Machine.IsDefault)
                {
                    setup.Visible = false;
                }
            }
            else
            {
                // don't trust VC6000Data any more
                if (CLController.Instance.VC6000Only)
                {
                    channel.MachineName = setup.MachineName;
                }
            }
		}

        /// <summary>
        /// Shared settings for every ChannelSetup subclass. Result-parameter channels transfer only
        /// the standard name and get CurrentValue as their standard type on Save. Other types
        /// transfer socket, sensor group, OK range or offset, and unit, depending on the checks
        /// below.
        /// </summary>
        protected void TransferChannelSetup(ChannelSetup setup, Direction direction)
        {
            if (setup == null)
            {
                return;
            }
            CLChannel channel = _Element as CLChannel;
            setup.StandardName = TransferValue( setup.StandardName, EChannelParameterNames.ChannelStandardName, direction );
            // Uses the channel's own type, not the associated type from GetChannelType.
            if (channel.ChannelType == EChannelType.eResultParameter && direction == Direction.Save)
            {
                setup.Standardtype = ChannelBasicType.CurrentValue;
            }
			
            if ( channel.ChannelType != EChannelType.eResultParameter )
			{
                setup.Socket = TransferValue(setup.Socket, EChannelParameterNames.MainBoardPlateSocket, direction);
			}

            // Speed, FP, overspeed and result channels skip the sensor group. The optional values
            // are transferred only when the channel has the parameter.
            if (channel.ChannelType != EChannelType.eSpeedInput &&
                channel.ChannelType != EChannelType.eFPPro &&
                channel.ChannelType != EChannelType.eOverSpeedProInput &&
                channel.ChannelType != EChannelType.eResultParameter )
            {
                setup.Sensor = TransferValue(setup.Sensor, EChannelParameterNames.SensorType, direction);
                if (HasParameter(EChannelParameterNames.InputVoltageRange))
                {
                    setup.ACRange = TransferValue(setup.ACRange, EChannelParameterNames.InputVoltageRange, direction);
                }
                if (HasParameter(EChannelParameterNames.OffsetValue))
                {
                    setup.OffsetValue = TransferValue(setup.OffsetValue, EChannelParameterNames.OffsetValue, direction);
                }
                if (HasParameter(EChannelParameterNames.DCVoltageSource))
                {
                    setup.Supply = TransferValue(setup.Supply, EChannelParameterNames.DCVoltageSource, direction);
                }
            }

            // FP and overspeed channels transfer the offset here without a HasParameter check, and
            // they have no OK range or sensitivity.
            if (channel.ChannelType == EChannelType.eFPPro ||
                channel.ChannelType == EChannelType.eOverSpeedProInput)
            {
                setup.OffsetValue = TransferValue(setup.OffsetValue, EChannelParameterNames.OffsetValue, direction);
            }

            else if (channel.ChannelType != EChannelType.eResultParameter)
			{
                setup.OkHigh = TransferValue(setup.OkHigh, EChannelParameterNames.OkRangeHigh, direction);
                setup.OkLow = TransferValue(setup.OkLow, EChannelParameterNames.OkRangeLow, direction);
                setup.SensitivityUnit = TransferValue(setup.SensitivityUnit, EChannelParameterNames.SensitivityUnit, direction);
                setup.Sensitivity = TransferValue(setup.Sensitivity, EChannelParameterNames.Sensitivity, direction);
			}
            if (channel.ChannelType != EChannelType.eResultParameter)
            {
                setup.Unit = TransferValue(setup.Unit, EChannelParameterNames.ChannelUnit, direction);
		}
        }

        /// <summary>
        /// The AC signal range reads the same InputVoltageRange parameter that the ChannelSetup
        /// overload uses for ACRange.
        /// </summary>
        protected void TransferChannelSetup(ACInputChannelSetup setup, Direction direction)
		{
			if ( direction == Direction.Save )
			{
                setup.Standardtype = ChannelBasicType.Tacho_AC;
			}
			setup.ACSignalRange = TransferValue(setup.ACSignalRange, EChannelParameterNames.InputVoltageRange, direction );
		}

        /// <summary>
        /// The alarm state and delays live on the channel's first PM_LV primary measurement, and
        /// the transfer throws when there is none.
        /// </summary>
        protected void TransferChannelSetup(BinaryChannel setup, Direction direction)
		{
			if ( direction == Direction.Save )
			{
				setup.Standardtype = ChannelBasicType.Switch;
			}

			// Speedbezogene RW Kanäle
			CLPrimaryMeasurement pmLV = null;
			foreach (object assocMeasurement in _Element.ElementList)
			{
                CLPrimaryMeasurement assocPM = assocMeasurement as CLPrimaryMeasurement;
                if (assocPM != null && assocPM.MeasurementType == EPrimaryMeasurementType.PM_LV)
				{
                    pmLV = assocPM;
                    break;
				}
			}
			if ( pmLV == null )
			{
                throw new BaseException("No PM_LV Measurement found in Binary channel");
			}

            // The monitoring flag is optional on binary channels.
            if (HasParameter(EChannelParameterNames.MonitoringEnabled_Bin))
            {
                setup.ActiveSignal = TransferValue(setup.ActiveSignal, EChannelParameterNames.MonitoringEnabled_Bin, direction);
            }
            setup.State = TransferValue(setup.State, pmLV, EPrimaryMeasurementParameterNames.AlarmState, direction);
            setup.DelayHigh = TransferValue(setup.DelayHigh, pmLV, EPrimaryMeasurementParameterNames.DelayAlarm, direction);
            // Without a DelayNok parameter, DelayLow also maps to DelayAlarm, so on Save both
            // delays carry the same value.
            if (HasParameter(pmLV, EPrimaryMeasurementParameterNames.DelayNok))
            {
                setup.DelayLow = TransferValue(setup.DelayLow, pmLV, EPrimaryMeasurementParameterNames.DelayNok, direction);
            }
            else
            {
                setup.DelayLow = TransferValue(setup.DelayLow, pmLV, EPrimaryMeasurementParameterNames.DelayAlarm, direction);

            }
		}

        /// <summary>
        /// Transfers the output range and four curve points. On Save, four new points are created.
        /// On Load, setup.CurvePoints must already hold at least four entries. SpecialRA modules
        /// also exchange NodeTabIndex through the AddId reference parameter.
        /// </summary>
        protected void TransferChannelSetup(DCOutputChannel setup, Direction direction)
		{
			if ( direction == Direction.Save )
			{
				setup.Standardtype = ChannelBasicType.UDD;
			}

            setup.OutputRange = TransferValue(setup.OutputRange, EChannelParameterNames.OutputRange, direction);
			// Rearrange UDD Setpoints and Outputs
			if ( direction == Direction.Save )
			{
				// Each Save builds a fresh four-point array, so points 3 and 4 always exist, even
				// if unused.
				setup.CurvePoints = new CurveSetting[4];
				setup.CurvePoints[0] = new CurveSetting();
				setup.CurvePoints[1] = new CurveSetting();
				setup.CurvePoints[2] = new CurveSetting();
				setup.CurvePoints[3] = new CurveSetting();
			}

            setup.CurvePoints[0].Value = TransferValue(setup.CurvePoints[0].Value, EChannelParameterNames.Point1Normalized, direction);
            setup.CurvePoints[0].Output = TransferValue(setup.CurvePoints[0].Output, EChannelParameterNames.Point1Current, direction);
            setup.CurvePoints[1].Value = TransferValue(setup.CurvePoints[1].Value, EChannelParameterNames.Point2Normalized, direction);
            setup.CurvePoints[1].Output = TransferValue(setup.CurvePoints[1].Output, EChannelParameterNames.Point2Current, direction);
            setup.CurvePoints[2].Value = TransferValue(setup.CurvePoints[2].Value, EChannelParameterNames.Point3Normalized, direction);
            setup.CurvePoints[2].Output = TransferValue(setup.CurvePoints[2].Output, EChannelParameterNames.Point3Current, direction);
            setup.CurvePoints[3].Value = TransferValue(setup.CurvePoints[3].Value, EChannelParameterNames.Point4Normalized, direction);
            setup.CurvePoints[3].Output = TransferValue(setup.CurvePoints[3].Output, EChannelParameterNames.Point4Current, direction);

            // Runs in both directions after the points are transferred, so the point count
            // reflects the current parameter values.
            countDCOutputPoints();

            if (_Element.Module.ModuleFlags(EModuleFlags.SpecialRAModule))
            {
                if (direction == Direction.Save)
                {
                    // The source ids are always 0 here. NodeTabIndex stays 0 unless the reference
                    // parameter holds a positive integer, for example "7" gives 7 while "", "x" or
                    // "0" leave 0.
                    setup.SourceMeasId = 0;
                    setup.SourceChannelId = 0;
                    setup.NodeTabIndex = 0;
                    CLReferenceParameter refParam = _Element.ParameterList[EChannelParameterNames.AddId] as CLReferenceParameter;
                    if (refParam != null)
                    {
                        string refVal = refParam.GetDBValue();
                        if (refVal != null && refVal != string.Empty)
                        {
                            int refIndex = 0;
                            int.TryParse(refVal, out refIndex);
                            if (refIndex > 0)
                            {
                                setup.NodeTabIndex = refIndex;
                            }
                        }
                    }
                    else
                    {
                        CLDBHandler._Log.Info("No Reference parameter for channel " + _Element.FullName);
                    }
                }
                else
                {
                    // On Load, the stored index is written back as text, including 0.
                    CLReferenceParameter refParam = _Element.ParameterList[EChannelParameterNames.AddId] as CLReferenceParameter;
                    if (refParam != null)
                    {
                        refParam.SetDBValue(setup.NodeTabIndex.ToString());
                    }
                    else
                    {
                        CLDBHandler._Log.Info("No Reference parameter for channel " + _Element.FullName);
                    }
                }

            }
		}

        /// <summary>
        /// Sets the standard type, the optional latching flag and the sensor angle.
        /// </summary>
        protected void TransferChannelSetup(ProcessInputChannelSetup setup, Direction direction)
		{
			if ( direction == Direction.Save )
			{
                setup.Standardtype = ChannelBasicType.Process;
			}

            if (HasParameter(EChannelParameterNames.MonitoringState))
            {
                setup.OkLatching = TransferValue(setup.OkLatching, EChannelParameterNames.MonitoringState, direction);
            }
            setup.SensorAngle = TransferSensorAngle(setup.SensorAngle, direction);
            if (direction == Direction.Load)
            {
                CLLookupParameter sensitivityUnitParam = _Element.ParameterList[EChannelParameterNames.SensitivityUnit] as CLLookupParameter;
                // After loading, a sensitivity unit lookup that reports error code -94 is reset to
                // "mV/Unit".
                if (sensitivityUnitParam != null && (int)sensitivityUnitParam.ErrorCode == -94)
                {
                    sensitivityUnitParam.Val = "mV/Unit";
                }
            }
		}

        /// <summary>
        /// Latching and the optional logic expression come from the channel. The normal position
        /// comes from the first PM_RO primary measurement, and the transfer throws when there is
        /// none.
        /// </summary>
        protected void TransferChannelSetup(RelayChannelSetup setup, Direction direction)
		{
			if ( direction == Direction.Save )
			{
				setup.Standardtype = ChannelBasicType.Relay;
			}

			// Speedbezogene RW Kanäle
			CLPrimaryMeasurement pmRO = null;
			foreach (object assocMeasurement in _Element.ElementList)
            {
                CLPrimaryMeasurement assocPM = assocMeasurement as CLPrimaryMeasurement;
                if (assocPM != null && assocPM.MeasurementType == EPrimaryMeasurementType.PM_RO)
                {
                    pmRO = assocPM;
                    break;
                }
			}
			if ( pmRO == null )
			{
                throw new BaseException("No PM_RO Measurement found in Relay channel");
			}

            setup.Latching = TransferValue(setup.Latching, EChannelParameterNames.LatchingBehaviour, direction);
            if (HasParameter(EChannelParameterNames.RelayOutputLogicExp))
            {
                setup.LogicExpression = TransferValue(setup.LogicExpression, EChannelParameterNames.RelayOutputLogicExp, direction);
            }

            if (pmRO != null)
            {
                setup.NormalPosition = TransferValue(setup.NormalPosition, pmRO, EPrimaryMeasurementParameterNames.RelayNormalType, direction);
            }
        }

        /// <summary>
        /// On Load, a decentral-trigger channel transfers nothing, not even the sensor angle.
        /// Otherwise, a local trigger reads the trigger settings from the channel itself. Any other
        /// trigger reads them from the PM_TIME measurement, but only when it is flagged
        /// CreateAtStartup.
        /// </summary>
        protected void TransferChannelSetup(TachoChannelSetup setup, Direction direction)
		{
			if ( direction == Direction.Save )
			{
				setup.Standardtype = ChannelBasicType.Tacho;
			}
			// Dezentral nichts von der Zeitmessung übertragen
            if (direction == Direction.Save
                || !(_Element as CLChannel).ChannelFlags(EChannelFlags.DecentralTrigger)
                )
			{
				// Lokal Trigger direkt vom Channel, Pulses_Per_Rev & Trigger_Delay wird von der Zeitmessung im VC oder durch den CLMachine Startup Handler übernommen
                if ((_Element as CLChannel).ChannelFlags(EChannelFlags.LocalTrigger))
				{
                    setup.Trigger = TransferValue(setup.Trigger, EChannelParameterNames.TriggerMode, direction);
                    setup.Slope = TransferValue(setup.Slope, EChannelParameterNames.TriggerPolarity, direction);
                    setup.Level = TransferValue(setup.Level, EChannelParameterNames.TriggerLevel, direction);
                    setup.Hysteresis = TransferValue(setup.Hysteresis, EChannelParameterNames.TriggerHysteresis, direction);
				}
				else
				{
					// The PM_Time 
                    CLPrimaryMeasurement pmTime = null;  
                    // The PM_TIME measurement is expected at a fixed position: the third child
                    // under a VIM and the first child elsewhere. If that child is not a
                    // CreateAtStartup PM_TIME, the trigger settings are left untouched.
                    if (_Element.Owner is CLVim)
                    {
                        pmTime = _Element.ElementList[2] as CLPrimaryMeasurement;  // _Element.ElementList[2] im VIM ist der PM_TIME!!! index 0in channels -> pPrimMeas1
                    }
                    else
                    {
                        pmTime = _Element.ElementList[0] as CLPrimaryMeasurement;
                    }
                    if (pmTime != null
                        && pmTime.MeasurementType == EPrimaryMeasurementType.PM_TIME
                        && pmTime.MeasurementFlags(EMeasurementFlags.CreateAtStartup) )
					{
                       setup.Trigger = TransferValue(setup.Trigger, pmTime, EChannelParameterNames.TriggerMode, direction);
                       setup.Slope = TransferValue(setup.Slope, pmTime, EChannelParameterNames.TriggerPolarity, direction);
                       setup.Level = TransferValue(setup.Level, pmTime, EChannelParameterNames.TriggerLevel, direction);
                       setup.Hysteresis = TransferValue(setup.Hysteresis, pmTime, EChannelParameterNames.TriggerHysteresis, direction);
					}
				}
                setup.SensorAngle = TransferSensorAngle(setup.SensorAngle, direction);
			}
        }

        /// <summary>
        /// Sets the standard type and copies time weighting, timeout, active bank as bandwidth, and
        /// measuring time.
        /// </summary>
        protected void TransferChannelSetup(RDATachoChannelSetup setup, Direction direction)
        {
            if (direction == Direction.Save)
            {
                setup.Standardtype = ChannelBasicType.RDATacho;
            }
            setup.X = TransferValue(setup.X, EMeasurementParameterNames.TimeWeightingX, direction);
            setup.Y = TransferValue(setup.Y, EMeasurementParameterNames.TimeWeightingY, direction);
            setup.Timeout = TransferValue(setup.Timeout, EChannelParameterNames.TimeMeas_Timeout, direction);
            setup.Bandwidth = TransferValue(setup.Bandwidth, EChannelParameterNames.TimeMeas_ActiveBank, direction);
            setup.MeasTime = TransferValue(setup.MeasTime, EMeasurementParameterNames.MEASURE_TIME, direction);        
        }

        /// <summary>
        /// Vibration inputs add only their standard type and sensor angle to the shared
        /// ChannelSetup settings.
        /// </summary>
        protected void TransferChannelSetup(VibrationInputChannelSetup setup, Direction direction)
		{
			if ( direction == Direction.Save )
			{
				setup.Standardtype = ChannelBasicType.iMonitor;
			}
            setup.SensorAngle = TransferSensorAngle(setup.SensorAngle, direction);
		}

        /// <summary>
        /// On Save, sets the standard type and clears AssocTrigger. Nothing is copied on Load.
        /// </summary>
        protected void TransferChannelSetup(AxialPositionChannelSetup setup, Direction direction)
		{
			if ( direction == Direction.Save )
			{
                setup.Standardtype = ChannelBasicType.AxialPosition;
			}
			if ( direction == Direction.Save )
			{
				setup.AssocTrigger = 0;
			}
		}

        /// <summary>
        /// Uses the first primary measurement that has a REP_Curve value-pair parameter. The break
        /// keeps primMeas on that measurement for the angle, direction, mode and offset transfers.
        /// The transfer throws if no such measurement exists.
        /// </summary>
        protected void TransferChannelSetup(RelativeExpansionChannelSetup setup, Direction direction)
		{
			if ( direction == Direction.Save )
			{
				setup.Standardtype = ChannelBasicType.RelExpansion;
			}
            CLPrimaryMeasurement primMeas = null;  
			CLValuePairParameter vpParam = null;
			foreach(object child in _Element.ElementList)
			{
                primMeas = child as CLPrimaryMeasurement;
                if (primMeas != null)
                {
                    vpParam = primMeas.ParameterList[EPrimaryMeasurementParameterNames.REP_Curve] as CLValuePairParameter;
                    if (vpParam != null)
					{
						break;
					}
				}
			}
            if (vpParam == null)
            {
                throw new BaseException("No Measurement found for RelativeExpansionChannelSetup Details");
            }

            setup.ConeAngle = TransferValue(setup.ConeAngle, primMeas, EPrimaryMeasurementParameterNames.REP_Anglesense, direction);
			// Get Points
			if ( direction == Direction.Save )
			{
                // On Save, an empty or null point list leaves setup.Curve as created. Otherwise it
                // is rebuilt, for example three pairs give Count 3 and entries 0 to 2.
                if (vpParam.Points != null && vpParam.Points.Count > 0)
				{
                    int pointCount = vpParam.Points.Count;
					setup.Curve = new CurvePoints();
					setup.Curve.Count = pointCount;
					setup.Curve.Curve = new Points[pointCount];
					for ( int i = 0; i < pointCount; i++ )
					{
						Points vPair = new Points();
                        vPair.X = (vpParam.Points[i] as CLValuePairParameter.CLValuePair).X;
                        vPair.Y = (vpParam.Points[i] as CLValuePairParameter.CLValuePair).Y;
					    setup.Curve.Curve[i] = vPair;                       
					}
				}
			}
			// Set Points
			else
			{
				// On Load, the parameter's points are replaced with the first Curve.Count entries,
				// so setup.Curve must not be null here.
				vpParam.ClearPoints();
				for (int i=0; i < setup.Curve.Count; i++)
				{
					vpParam.AddPoint(setup.Curve.Curve[i].X, setup.Curve.Curve[i].Y);
				}
			}

			setup.Direction = TransferValue(setup.Direction, primMeas, EPrimaryMeasurementParameterNames.REP_Rotationsense, direction);
            setup.Mode = TransferValue(setup.Mode, primMeas, EPrimaryMeasurementParameterNames.REP_Mode, direction);
            setup.DisplacementOffset = TransferValue(setup.DisplacementOffset, primMeas, EPrimaryMeasurementParameterNames.REP_Disp_Offset, direction);
		}
        
        /// <summary>
        /// Returns 0 in both directions when the channel has no AngleOffsetSensor parameter.
        /// Callers assign the result, so the setup's angle then becomes 0 even on Load.
        /// </summary>
        private double TransferSensorAngle(double angle, Direction direction)
        {
            if (HasParameter(EChannelParameterNames.AngleOffsetSensor))
            {
                return TransferValue(angle, EChannelParameterNames.AngleOffsetSensor, direction);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Adjusts the point-count lookup only when it reads 2 and all four point-3/4 parameters
        /// exist. It raises the count to 3 when point 3 has a nonzero value and to 4 when point 4
        /// does, and never lowers it. For example, in3=5 with point 4 all zero gives 3, and out4=7
        /// gives 4.
        /// </summary>
        private void countDCOutputPoints()
        {
            CLChannel channel = _Element as CLChannel;
            CLLookupParameter numPar = channel.ParameterList["Transfer_NoOfPoints"] as CLLookupParameter;
            CLPhysicalParameter in3Par = channel.ParameterList["Transfer_Input3"] as CLPhysicalParameter;
            CLPhysicalParameter out3Par = channel.ParameterList["Transfer_Output3"] as CLPhysicalParameter;
            CLPhysicalParameter in4Par = channel.ParameterList["Transfer_Input4"] as CLPhysicalParameter;
            CLPhysicalParameter out4Par = channel.ParameterList["Transfer_Output4"] as CLPhysicalParameter;

            if (numPar != null && in3Par != null && out3Par != null && in4Par != null && out4Par != null && numPar.I == 2)
            {
                double in3 = in3Par.D;
                double out3 = out3Par.D;
                double in4 = in4Par.D;
                double out4 = out4Par.D;

                if (in3 == 0 && out3 == 0 && in4 == 0 && out4 == 0)
                {
                    numPar.I = 2;  
                }
                else if (in4 == 0 && out4 == 0)
                {
                    numPar.I = 3;
                }
                else
                {
                    numPar.I = 4;
                }
            }
        }
        #endregion

	}
}
