/*
 * Copies a primary measurement's settings between its element in the configuration tree and a
 * typed setup record from the XmlTransmitter data model. Save picks a concrete setup class from
 * the measurement type, fills it and hands it to the parent channel handler. Load takes a setup
 * from the channel handler by setup number, or from a MeasurementProvider for a single node, and
 * writes it back to the element. TransferMeasurementSetup does the shared fields,
 * condition-monitor settings, limits and trend settings, then uses reflection to call the
 * type-specific overload for each setup class in the chain. The ParticleLoad flag set by the two
 * Load entry points decides whether pool element assignments are rebuilt from the setup's generic
 * parameters.
 */
using System;
using System.Reflection;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.Setup.Controller.Helper;
using NorsaVex.Compass.Setup.CompassSimulator;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.XmlTransmitter;
using MeasurementType = NorsaVex.Compass.Setup.XmlTransmitter.EPrimaryMeasurementType;

namespace NorsaVex.Compass.Setup.Controller.DatabaseConnection
{
    /// <summary>
    /// Works only when the element given to the constructor is a CLPrimaryMeasurement. Save, the
    /// private Load and SetPoolElementAssignments throw BaseException as soon as the cast gives
    /// null.
    /// </summary>
    public class CLDBPrimaryMeasurementHandler : CLDBMeasurementHandler
    {
        /// <summary>
        /// The element is handed to the base handler, which keeps it as _Element; every transfer
        /// below reads and writes through that field.
        /// </summary>
        public CLDBPrimaryMeasurementHandler(CLElementBase element): base(element) { }

        #region Save.. 
        /// <summary>
        /// Save runs in this order: type check, choice of setup class, common and type-specific
        /// transfer, generic parameters, the default-machine visibility override, and finally
        /// registration with the parent. The parent handler must be a CLDBChannelHandler because
        /// the last step casts it to one.
        /// </summary>
        public override void Save(CLDBHandler parentHandler)
        {
            // The result of an as cast is null for any other element type, which the next line
            // turns into an exception.
            CLPrimaryMeasurement meas = _Element as CLPrimaryMeasurement;

            if (meas == null) throw new BaseException("PrimaryMeasurementHandler used only for PrimaryMeasurement");

            // Gives a new, empty setup object whose class matches the measurement type. It gives
            // null only for OFF; an unknown type throws inside GetMeasurementSetup.
            PrimaryMeasurementSetup setup = GetMeasurementSetup(meas);

            // OFF measurements have no setup row, so Save stores nothing for them. Load mirrors
            // this by accepting a null setup when the type is OFF.
            if (setup == null) return;

            // This call sets Visible from the element's visibility flags, so the default-machine
            // override below has to come after it or it would be overwritten.
            TransferMeasurementSetup(setup, meas, Direction.Save);
            // The array returned by the base method replaces the setup's GenericParameters, so the
            // setup keeps whatever array comes back.
            setup.GenericParameters = TransferGenericParameters(setup.GenericParameters, _Element.ParameterList, Direction.Save);

            // for imex channels starting with IMEX CONCEPT you can have default machines, in these configurations these measurements shall be made invisible - directly after import
            if (meas.Owner != null && ((meas.Owner as CLChannel).Machine == null || (meas.Owner as CLChannel).Machine.IsDefault))
                setup.Visible = false;

            (parentHandler as CLDBChannelHandler).AddPrimaryMeasurementSetup(setup);
        }

        #endregion

        #region Load..

        /// <summary>
        /// Normal load path for a measurement inside a channel. The parent must be a
        /// CLDBChannelHandler that has already read the channel's setup rows.
        /// </summary>
        public override void Load(CLDBHandler parentHandler, bool fromServer)
        {
            // A false value makes the private Load rebuild pool element assignments from the
            // setup's generic parameters.
            ParticleLoad = false;

            // Setup numbers start at 1 while Index starts at 0, matching SetupNumber = Index + 1
            // written on Save. For example, the measurement at Index 2 fetches setup number 3.
            PrimaryMeasurementSetup setup = (parentHandler as CLDBChannelHandler).GetPrimaryMeasurementSetup(_Element.Index + 1);

            Load(setup);
        }


        /// <summary>
        /// Loads one measurement on its own, addressed by node key, without going through a channel
        /// handler. ParticleLoad is set so that pool element assignments are left as they are.
        /// </summary>
        public void LoadParticle(NodeKey nodeKey)
        {
            ParticleLoad = true;

            // The key is kept in the handler's _NodeKey field as well as being used for the
            // provider below.
            _NodeKey = nodeKey;

            MeasurementProvider mProvider = new MeasurementProvider(_NodeKey);

            // A request is made only when the provider has not loaded its data yet.
            if (!mProvider.IsLoaded)
                mProvider.DoSRequest(true);

            // If the provider's measurement is not a PrimaryMeasurementSetup the as cast gives
            // null, and the private Load then throws unless the type is OFF.
            PrimaryMeasurementSetup setup = mProvider.Measurement as PrimaryMeasurementSetup;

            Load(setup);
        }


        /// <summary>
        /// Shared by both load paths. It validates the setup, applies the visibility override,
        /// optionally rebuilds pool assignments, and copies setup values into the element before
        /// marking it loaded.
        /// </summary>
        private void Load(PrimaryMeasurementSetup setup)
        {
            CLPrimaryMeasurement meas = _Element as CLPrimaryMeasurement;

            if (meas == null) throw new BaseException("PrimaryMeasurementHandler used only for PrimaryMeasurement");

            //
            // setup == null [because lack of table row] if this is an AUX MESSUREMENT [having MeasurementType==OFF]
            //
            if (setup == null)
            {
                // An OFF measurement with no row is marked loaded without any transfer, so its
                // parameters keep the values they already had.
                if (meas.MeasurementType == MeasurementType.OFF)
                {
                    _Element.IsLoaded = true; return;
                }
                else
                {
                    // Any other type without setup data is an error, and IsLoaded stays unset.
                    throw new BaseException("No setup data for PrimaryMeasurement: " + meas.FullName);
                }
            }

            // for imex channels starting with IMEX CONCEPT you can have default machines, in these configurations these measurements shall be made visible by default - the opposite of Save
            if (!setup.Visible && meas.Owner != null && ((meas.Owner as CLChannel).Machine == null || (meas.Owner as CLChannel).Machine.IsDefault)) 
                setup.Visible = true;

            // The pool assignments read GenericParameters before the transfer below runs on them,
            // and only on the channel load path.
            if (!ParticleLoad) SetPoolElementAssignments(setup);

            // Common and type-specific fields are copied first, then the generic parameters. On
            // Load both write into the element's parameters.
            TransferMeasurementSetup(setup, meas, Direction.Load);
            setup.GenericParameters = TransferGenericParameters(setup.GenericParameters, _Element.ParameterList, Direction.Load);

            // Reached only when every transfer above returned without an exception.
            _Element.IsLoaded = true;
        }



        /// <summary>
        /// Looks up six node ids by parameter name in the setup's generic parameters and passes
        /// them to the three CLDBChannelTaskHelper calls. An id stays 0 when its parameter is
        /// missing or its value does not parse.
        /// </summary>
        public void SetPoolElementAssignments(PrimaryMeasurementSetup setup)
        {
            CLPrimaryMeasurement measurement = _Element as CLPrimaryMeasurement;

            if (measurement == null) throw new BaseException("PrimaryMeasurementHandler can be used only for PrimaryMeasurements");

            // The measurement's owner's owner is cast to a module. This assumes the measurement
            // sits two levels below a module.
            CLModule module = measurement.Owner.Owner as CLModule;

            // Zero is the value passed on for any selector or filter that the setup does not name.
            int filterTaskNodeId = 0;
            int highDualSelectorNodeId = 0;
            int lowDualSelectorNodeId = 0;
            int tm1SelectorNodeId = 0;
            int tm2SelectorNodeId = 0;
            int raiSelectorNodeId = 0;

            // With a null or empty array all six ids stay 0, and the helper calls below still run
            // with those zeros.
            if (setup.GenericParameters != null && setup.GenericParameters.Length > 0)
            {
                for (int i = 0; i < setup.GenericParameters.Length; i++)
                {
                    GenParameter parameter = setup.GenericParameters[i];

                    // Names are matched exactly and case-sensitively; names not listed here are
                    // ignored. If a name appears twice, the later entry wins because the loop runs
                    // in array order.
                    switch (parameter.Name)
                    {
                        case "FilterTask":
                            // TryParse writes 0 to the out variable on failure. For example, a
                            // value of "42" gives 42, while "abc" or an empty value gives 0.
                            Int32.TryParse(parameter.Value, out filterTaskNodeId);
                            break;
                        case "Selector_High":
                            Int32.TryParse(parameter.Value, out highDualSelectorNodeId);
                            break;
                        case "Selector_Low":
                            Int32.TryParse(parameter.Value, out lowDualSelectorNodeId);
                            break;
                        case "TM1_Selector":
                            Int32.TryParse(parameter.Value, out tm1SelectorNodeId);
                            break;
                        case "TM2_Selector":
                            Int32.TryParse(parameter.Value, out tm2SelectorNodeId);
                            break;
                        case "RDA_Selector":
                            Int32.TryParse(parameter.Value, out raiSelectorNodeId);
                            break;

                    }
                }
            }

            // The three helpers always run, even when every id is 0.
            CLDBChannelTaskHelper.SetFilterAssignments(measurement, filterTaskNodeId);
            // The RDA selector id goes to the dual-monitor assignment together with the high and
            // low selector ids.
            CLDBChannelTaskHelper.SetDualMonitorAssignments(measurement, highDualSelectorNodeId, lowDualSelectorNodeId, raiSelectorNodeId);
            CLDBChannelTaskHelper.SetSingleMonitorAssignments(measurement, tm1SelectorNodeId, tm2SelectorNodeId);
        }

        #endregion

        #region Standard Transfer Methodes overriden
        /// <summary>
        /// Boxes the LimitFreq value as Enum so the base Enum transfer can handle it. On Save the
        /// base result is cast back and returned. On Load the method returns the value it was
        /// given, so the setup field keeps its value and only the effect of the base call remains.
        /// </summary>
        protected LimitFreq TransferValue(LimitFreq toSave, Enum parameterName, Direction direction)
        {
            Enum enumVal = toSave;

            enumVal = base.TransferValue(enumVal, parameterName, direction);

            if (direction == Direction.Save)
            {
                toSave = (LimitFreq)enumVal;
            }
            return toSave;
        }
        /// <summary>
        /// Same boxing pattern as the LimitFreq overload, for CYDCMode. C# overload resolution
        /// picks it wherever the setup field has this type.
        /// </summary>
        protected CYDCMode TransferValue(CYDCMode toSave, Enum parameterName, Direction direction)
        {
            Enum enumVal = toSave;

            enumVal = base.TransferValue(enumVal, parameterName, direction);

            if (direction == Direction.Save)
            {
                toSave = (CYDCMode)enumVal;
            }
            return toSave;
        }
        /// <summary>
        /// Same boxing pattern for RelayAlarmType. On Save the cast back to RelayAlarmType requires
        /// that the base call returns a value of that enum.
        /// </summary>
        protected RelayAlarmType TransferValue(RelayAlarmType toSave, Enum parameterName, Direction direction)
        {
            Enum enumVal = toSave;

            enumVal = base.TransferValue(enumVal, parameterName, direction);

            if (direction == Direction.Save)
            {
                toSave = (RelayAlarmType)enumVal;
            }
            return toSave;
        }
        #endregion

        /// <summary>
        /// Maps the measurement type to a new setup object of the matching class. Most names map
        /// directly, while the X types map to their MA classes; for example XH2 gives XH2MA and Xx
        /// gives XxMA.
        /// </summary>
        private PrimaryMeasurementSetup GetMeasurementSetup(CLPrimaryMeasurement meas)
        {
            switch (meas.MeasurementType)
            {
                case MeasurementType.BP:
                    return new BP();

                case MeasurementType.BCU:
                    return new BCU();

                case MeasurementType.CYDC:
                    return new CYDC();

                case MeasurementType.CYPP:
                    return new CYPP();

                case MeasurementType.DC:
                    return new DC();

                case MeasurementType.SV:
                    return new SV();

                case MeasurementType.LV:
                    return new LV();

                case MeasurementType.MAX:
                    return new MAX();

                case MeasurementType.MAXXY:
                    return new MAXXY();

                case MeasurementType.MIN:
                    return new MIN();

                case MeasurementType.RDA:
                    return new RDA();

                case MeasurementType.RES:
                    return new RES();

                case MeasurementType.RMS:
                    return new RMS();

                case MeasurementType.RO:
                    return new RO();

                case MeasurementType.OFF:
                    // A null result makes Save skip the measurement.
                    return null;

                case MeasurementType.RPM:
                    // An RPM measurement with the RPM_EX flag gets an RPMEx setup; without the
                    // flag it gets a plain RPM setup.
                    if (meas.MeasurementFlags(EMeasurementFlags.RPM_EX))
                    {
                        return new RPMEx();
                    }
                    else
                    {
                        return new RPM();
                    }

                case MeasurementType.SMAX:
                    return new SMAX();

                case MeasurementType.XH2:
                    return new XH2MA();

                case MeasurementType.X1:
                    return new X1MA();

                case MeasurementType.X1PH:
                    return new X1PH();

                case MeasurementType.X2:
                    return new X2MA();

                case MeasurementType.X2PH:
                    return new X2PH();

                case MeasurementType.X3:
                    return new X3MA();

                case MeasurementType.X3PH:
                    return new X3PH();

                case MeasurementType.X4:
                    return new X4MA();

                case MeasurementType.X4PH:
                    return new X4PH();

                case MeasurementType.Xx:
                    return new XxMA();

                case MeasurementType.XxPH:
                    return new XxPH();

                case MeasurementType.Xy:
                    return new XyMA();

                case MeasurementType.XyPH:
                    return new XyPH();

                default:
                    // A type without a case here cannot be saved; the exception names the
                    // measurement.
                    throw new BaseException("No Setup data class for this measurement " + meas.FullName);
            }
        }
        #region Transfer..

        /// <summary>
        /// Shared transfer for every setup type. It first requires the owner to be a CLChannel,
        /// then handles identity and visibility, title, detector, unit, IMEX channel type updates,
        /// condition-monitor settings, limits and trend, and finally dispatches to the
        /// type-specific overloads.
        /// </summary>
        private void TransferMeasurementSetup(PrimaryMeasurementSetup setup, CLPrimaryMeasurement measurement, Direction direction)
        {
            CLChannel channel = measurement.Owner as CLChannel;
            if (channel == null) throw new BaseException("No channel for this measurement " + measurement.NodeName);

            if (direction == Direction.Save)
            {
                // On Save the owning channel's node id and the 1-based setup number identify the
                // row.
                setup.ChannelId = channel.NodeId;
                setup.SetupNumber = measurement.Index + 1;
                // Visible needs both flags, while MachineVisible follows HierVisible alone. For
                // example, HierVisible true and ResVisible false give Visible false and
                // MachineVisible true.
                setup.Visible = measurement.HierVisible && measurement.ResVisible;
                setup.MachineVisible = measurement.HierVisible;
                setup.Enable = (_Element as CLPrimaryMeasurement).Active;
            }

            // On Load only HierVisible and Active are restored; ResVisible is not read back from
            // Visible.
            if (direction == Direction.Load)
            {
                (_Element as CLPrimaryMeasurement).HierVisible = setup.MachineVisible;
                (_Element as CLPrimaryMeasurement).Active = setup.Enable;
            }

            // The title is transferred in both directions.
            setup.Description = TransferValue(setup.Description, EMeasurementParameterNames.Title, direction);

            // DeletePrevious is written only when saving.
            if (direction == Direction.Save)
            {
                setup.DeletePrevious = TransferValue(setup.DeletePrevious, EMeasurementParameterNames.DeletePrevious, direction);
            }

#region Setup tekniska storleksalternativ
            // On Load a BP setup's Detector goes through the base transfer here, before the
            // channel-type updates. The unconditional transfer further down runs again for both
            // directions.
            if (direction == Direction.Load)
            {
                if (setup is BP) (setup as BP).Detector = base.TransferValue((setup as BP).Detector, EMeasurementParameterNames.Detector, direction);
            }



#endregion

            // Unit is transferred on Load before the channel-type updates below. The unconditional
            // unit transfer further down repeats it.
            if (direction == Direction.Load && HasUnit)
            {
                setup.Unit = TransferValue(setup.Unit, EMeasurementParameterNames.Unit, direction);
            }

            if (direction == Direction.Load)
            {
                if (channel != null)
                {
                    // For IMEX channels the channel type is updated from the freshly loaded
                    // measurement. Index 0 updates the main type, 2 the secondary and 3 the
                    // auxiliary type; index 1 and any higher index update nothing.
                    if (channel.ChannelFlags(EChannelFlags.IMEX_CHANNEL))
                    {
                        if (measurement.Index == 0)
                        {
                            channel.UpdateMainChannelType();
                        }
                        else if (measurement.Index == 2)
                        {
                            channel.UpdateSecChannelType();
                        }
                        else if (measurement.Index == 3)
                        {
                            channel.UpdateAuxChannelType();
                        }
                    }
                }
            }

            // Runs in both directions for BP setups, using the base Enum transfer directly.
            if (setup is BP) (setup as BP).Detector = base.TransferValue((setup as BP).Detector, EMeasurementParameterNames.Detector, direction);

            // Skipped for RO, OFF and LV measurements, as decided by HasUnit.
            if (HasUnit) setup.Unit = TransferValue(setup.Unit, EMeasurementParameterNames.Unit, direction);

            // Update rate and deadband are shared by every setup class.
            TransferConditionMonitorSettings(setup, direction);

            // Creates the limit block if it is missing and fills the branches chosen by module and
            // flags.
            TransferLimitsIfPresent(setup, measurement, direction);

            // RO and LV measurements carry no trend settings.
            if (HasTrendSettings) TransferTrendSettings(setup, direction);

            // Reflective dispatch: it scans every public type in the assembly of
            // PrimaryMeasurementSetup that derives from it. It calls the matching overload for
            // each type that is the setup's runtime class or one of its base classes. So a setup
            // whose class derives from another public setup class gets both overloads run, in
            // whatever order GetTypes returns the types.
            Type objType = typeof(PrimaryMeasurementSetup);
            Assembly assembly = objType.Assembly;
            Type[] types = assembly.GetTypes();
            foreach (Type t in types)
            {
                if (t.IsPublic && t.IsSubclassOf(objType))
                {
                    if (t == setup.GetType() || setup.GetType().IsSubclassOf(t))
                    {
                        // GetMethod needs an exact (type, Direction) overload that is found with
                        // NonPublic | Instance, which matches the protected overloads below. A
                        // public subclass without such an overload makes GetMethod return null and
                        // the Invoke call fail.
                        GetType().GetMethod("TransferMeasurementSetup", BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { t, typeof(Direction) }, null).Invoke(
                            this, new Object[] { setup, direction });
                    }
                }
            }
        }

        /// <summary>
        /// BP sets its name on Save. Measurement time and the upper and lower frequencies are
        /// transferred only for measurements that are not IMEX.
        /// </summary>
        protected void TransferMeasurementSetup(BP setup, Direction direction)
        {
            if (direction == Direction.Save)
            {
                setup.Measname = MeasName.Bumpcheck;
            }

            if (!(_Element as CLPrimaryMeasurement).IsImexMeasurement)
            {
                setup.MeasTime = TransferValue(setup.MeasTime, EMeasurementParameterNames.MeasurementTime, direction);
                setup.UpperLimit = TransferValue(setup.UpperLimit, EPrimaryMeasurementParameterNames.UpperFreq, direction);
                setup.LowerLimit = TransferValue(setup.LowerLimit, EPrimaryMeasurementParameterNames.LowerFreq, direction);
            }
        }
        /// <summary>
        /// CYDC transfers mode, averaging, two positions, offset, timeout, multiplier and divider
        /// in both directions. Mode goes through the CYDCMode overload above.
        /// </summary>
        protected void TransferMeasurementSetup(CYDC setup, Direction direction)
        {
            if (direction == Direction.Save)
            {
                setup.Measname = MeasName.CYDC;
            }

            setup.Mode = TransferValue(setup.Mode, EPrimaryMeasurementParameterNames.CYDCMode, direction);
            setup.Average = TransferValue(setup.Average, EMeasurementParameterNames.CYDCAverage, direction);
            setup.Position1 = TransferValue(setup.Position1, EPrimaryMeasurementParameterNames.CYDCPosition1, direction);
            setup.Position2 = TransferValue(setup.Position2, EPrimaryMeasurementParameterNames.CYDCPosition2, direction);
            setup.Offset = TransferValue(setup.Offset, EPrimaryMeasurementParameterNames.CYDel, direction);
            setup.Timeout = TransferValue(setup.Timeout, EPrimaryMeasurementParameterNames.Timeout, direction);
            setup.Multiplier = TransferValue(setup.Multiplier, EPrimaryMeasurementParameterNames.Multiplicator, direction);
            setup.Divider = TransferValue(setup.Divider, EPrimaryMeasurementParameterNames.Divider, direction);
        }
        /// <summary>
        /// CYPP transfers rise time, averaging and timeout in both directions. Its averaging uses
        /// the same parameter name as CYDC.
        /// </summary>
        protected void TransferMeasurementSetup(CYPP setup, Direction direction)
        {
            if (direction == Direction.Save)
            {
                setup.Measname = MeasName.CYPP;
            }

            setup.RiseTime = TransferValue(setup.RiseTime, EPrimaryMeasurementParameterNames.CypReg, direction);
            setup.Average = TransferValue(setup.Average, EMeasurementParameterNames.CYDCAverage, direction);
            setup.Timeout = TransferValue(setup.Timeout, EPrimaryMeasurementParameterNames.Timeout, direction);
        }
        /// <summary>
        /// DC offset and averaging are transferred only on channels that are not of a PROX type,
        /// and each only when the element has that parameter. On Load a CIV channel whose
        /// FailureMode parameter has a nonzero D value then runs its process transfer function.
        /// </summary>
        protected void TransferMeasurementSetup(DC setup, Direction direction)
        {
            if (direction == Direction.Save)
            {
                setup.Measname = MeasName.DC;
            }

            CLPrimaryMeasurement prim = _Element as CLPrimaryMeasurement;
            CLChannel channel = (_Element as CLPrimaryMeasurement).Owner as CLChannel;

            if (channel != null)
            {
                // On PROX, PROXCOIL and PROXNED channels the setup's offset and averaging are left
                // untouched in both directions.
                if (channel.ChannelType != EChannelType.PROX && channel.ChannelType != EChannelType.PROXCOIL && channel.ChannelType != EChannelType.PROXNED)
                {
                    if (prim.ParameterList[EPrimaryMeasurementParameterNames.DCOffset] != null)
                        setup.Offset = TransferValue(setup.Offset, EPrimaryMeasurementParameterNames.DCOffset, direction);
                    if (prim.ParameterList[EMeasurementParameterNames.DCAverage] != null)
                        setup.Average = TransferValue(setup.Average, EMeasurementParameterNames.DCAverage, direction);
                }
            }

            if (direction == Direction.Load)
            {
                if (channel != null)
                {
                    if (channel.ChannelFlags(EChannelFlags.CIV_CHANNEL))
                    {
                        CLParameterBase p = channel.ParameterList[EChannelParameterNames.FailureMode];
                        // The transfer function runs only when the parameter exists and D is not
                        // 0.
                        if (p != null && p.D != 0)
                        {
                            CLProcessTransferFunction.Execute(p);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// SV follows the same offset and averaging rule as DC, without the failure-mode step on
        /// Load.
        /// </summary>
        protected void TransferMeasurementSetup(SV setup, Direction direction)
        {
            if (direction == Direction.Save)
            {
                setup.Measname = MeasName.SV;
            }
            CLPrimaryMeasurement prim = _Element as CLPrimaryMeasurement;
            CLChannel channel = (_Element as CLPrimaryMeasurement).Owner as CLChannel;

            if (channel != null)
            {
                if (channel.ChannelType != EChannelType.PROX && channel.ChannelType != EChannelType.PROXCOIL && channel.ChannelType != EChannelType.PROXNED)
                {
                    if (prim.ParameterList[EPrimaryMeasurementParameterNames.DCOffset] != null)
                        setup.Offset = TransferValue(setup.Offset, EPrimaryMeasurementParameterNames.DCOffset, direction);
                    if (prim.ParameterList[EMeasurementParameterNames.DCAverage] != null)
                        setup.Average = TransferValue(setup.Average, EMeasurementParameterNames.DCAverage, direction);
                }
            }
        }
        /// <summary>
        /// LV has only its name to set; its unit and trend are also skipped by HasUnit and
        /// HasTrendSettings.
        /// </summary>
        protected void TransferMeasurementSetup(LV setup, Direction direction)
        {
            if (direction == Direction.Save)
            {
                setup.Measname = MeasName.LV;
            }
        }
        protected void TransferMeasurementSetup(BCU setup, Direction direction)
        {
            if (direction == Direction.Save)
            {
                setup.Measname = MeasName.BCU;
            }

            if (!(_Element as CLPrimaryMeasurement).IsImexMeasurement)
            {
                setup.MeasTime = TransferValue(setup.MeasTime, EMeasurementParameterNames.MeasurementTime, direction);
                setup.UpperLimit = TransferValue(setup.UpperLimit, EPrimaryMeasurementParameterNames.UpperFreq, direction);
                setup.LowerLimit = TransferValue(setup.LowerLimit, EPrimaryMeasurementParameterNames.LowerFreq, direction);
            }

        }
        /// <summary>
        /// The MAX, MAXXY and MIN overloads only set the measurement name on Save.
        /// </summary>
        protected void TransferMeasurementSetup(MAX setup, Direction direction)
        {
            if (direction == Direction.Save)
            {
                setup.Measname = MeasName.MaxAmp;
            }
        }
        protected void TransferMeasurementSetup(MAXXY setup, Direction direction)
        {
            if (direction == Direction.Save)
            {
                setup.Measname = MeasName.MaxAmpXY;
            }
        }
        protected void TransferMeasurementSetup(MIN setup, Direction direction)
        {
            if (direction == Direction.Save)
            {
                setup.Measname = MeasName.MinAmp;
            }
        }
        /// <summary>
        /// This overload transfers nothing. It gives the reflective dispatch a method to find when
        /// PrimaryAuxMeasurementSetup is a public setup class in the chain.
        /// </summary>
        protected void TransferMeasurementSetup(PrimaryAuxMeasurementSetup setup, Direction direction)
        {
        }
        /// <summary>
        /// RDA takes its bandwidth from the phasor sample frequency parameter, and also transfers
        /// measurement time, timeout and the X and Y axes.
        /// </summary>
        protected void TransferMeasurementSetup(RDA setup, Direction direction)
        {
            if (direction == Direction.Save)
            {
                setup.Measname = MeasName.RDA;
            }

            setup.Bandwidth = TransferValue(setup.Bandwidth, EPrimaryMeasurementParameterNames.PhasorSampleFreq, direction);
            setup.MeasTime = TransferValue(setup.MeasTime, EMeasurementParameterNames.MeasurementTime, direction);
            setup.Timeout = TransferValue(setup.Timeout, EPrimaryMeasurementParameterNames.Timeout, direction);
            setup.X = TransferValue(setup.X, EMeasurementParameterNames.Xaxis, direction);
            setup.Y = TransferValue(setup.Y, EMeasurementParameterNames.Yaxis, direction);
        }
        /// <summary>
        /// On Load the Detector is preset to RMS and then passed to the base transfer, so that call
        /// always starts from RMS on Load. The tachometer reference is written only on Save and
        /// only for measurements that are not IMEX.
        /// </summary>
        protected void TransferMeasurementSetup(RES setup, Direction direction)
        {
            if (direction == Direction.Save)
            {
                setup.Measname = MeasName.RES;
            }
            else
            {
                setup.Detector = DetectorType.RMS;
            }

            setup.Detector = base.TransferValue(setup.Detector, EMeasurementParameterNames.Detector, direction);


            if (!(_Element as CLPrimaryMeasurement).IsImexMeasurement && direction == Direction.Save)
            {
                // Gives the node id of the referenced channel, or -1 when no tachometer is
                // referenced.
                setup.TachoChannelId = TransferReferenceParameter(setup.TachoChannelId, EMeasurementParameterNames.Tachometer, EReferenceType.TACH_CHANNEL, direction);
            }
        }
        /// <summary>
        /// RMS uses the same detector preset and tachometer rule as RES, with its own measurement
        /// name.
        /// </summary>
        protected void TransferMeasurementSetup(RMS setup, Direction direction)
        {
            if (direction == Direction.Save)
            {
                setup.Measname = MeasName.RMS;
            }
            else
            {
                setup.Detector = DetectorType.RMS;
            }

            setup.Detector = base.TransferValue(setup.Detector, EMeasurementParameterNames.Detector, direction);


            if (!(_Element as CLPrimaryMeasurement).IsImexMeasurement && direction == Direction.Save)
            {
                setup.TachoChannelId = TransferReferenceParameter(setup.TachoChannelId, EMeasurementParameterNames.Tachometer, EReferenceType.TACH_CHANNEL, direction);
            }
        }
        /// <summary>
        /// RO transfers only its relay alarm setting beyond the name.
        /// </summary>
        protected void TransferMeasurementSetup(RO setup, Direction direction)
        {
            if (direction == Direction.Save)
            {
                setup.Measname = MeasName.ROfrequency;
            }

            setup.Alarm = TransferValue(setup.Alarm, EPrimaryMeasurementParameterNames.RO_alarm, direction);
        }
        /// <summary>
        /// For measurements that are not IMEX, RPM transfers measurement time and timeout.
        /// Multiplier and divider are transferred for every RPM setup.
        /// </summary>
        protected void TransferMeasurementSetup(RPM setup, Direction direction)
        {
            if (direction == Direction.Save)
            {
                setup.Measname = MeasName.RPM;
            }

            if (!(_Element as CLPrimaryMeasurement).IsImexMeasurement)
            {
                setup.MeasTime = TransferValue(setup.MeasTime, EMeasurementParameterNames.MeasurementTime, direction);
                setup.Timeout = TransferValue(setup.Timeout, EPrimaryMeasurementParameterNames.Timeout, direction);
            }
            setup.Multiplier = TransferValue(setup.Multiplier, EPrimaryMeasurementParameterNames.Multiplicator, direction);
            setup.Divider = TransferValue(setup.Divider, EPrimaryMeasurementParameterNames.Divider, direction);
        }
        /// <summary>
        /// RPMEx saves under the same RPM name and transfers set point, hysteresis, delay, speed
        /// change and trip multiplier.
        /// </summary>
        protected void TransferMeasurementSetup(RPMEx setup, Direction direction)
        {
            if (direction == Direction.Save)
            {
                setup.Measname = MeasName.RPM;
            }

            setup.SetPoint = TransferValue(setup.SetPoint, EMeasurementParameterNames.SetPoint, direction);
            setup.Hysteresis = TransferValue(setup.Hysteresis, EMeasurementParameterNames.Hysteresis, direction);
            setup.Delay = TransferValue(setup.Delay, EMeasurementParameterNames.Delay, direction);
            setup.SpeedChange = TransferValue(setup.SpeedChange, EMeasurementParameterNames.SpeedChange, direction);
            setup.TripMultiply = TransferValue(setup.TripMultiply, EMeasurementParameterNames.TripMultiply, direction);
        }
        /// <summary>
        /// SMAX rise and decay times and the frequency band are transferred only for measurements
        /// that are not IMEX.
        /// </summary>
        protected void TransferMeasurementSetup(SMAX setup, Direction direction)
        {
            if (direction == Direction.Save)
            {
                setup.Measname = MeasName.SMax;
            }

            if (!(_Element as CLPrimaryMeasurement).IsImexMeasurement)
            {
                setup.SMaxRiseTime = TransferValue(setup.SMaxRiseTime, EPrimaryMeasurementParameterNames.SMaxRise, direction);
                setup.SMaxDecayTime = TransferValue(setup.SMaxDecayTime, EPrimaryMeasurementParameterNames.SMaxDecay, direction);
                setup.UpperLimit = TransferValue(setup.UpperLimit, EPrimaryMeasurementParameterNames.UpperFreq, direction);
                setup.LowerLimit = TransferValue(setup.LowerLimit, EPrimaryMeasurementParameterNames.LowerFreq, direction);
            }
        }

        /// <summary>
        /// The harmonic amplitude setups transfer the detector in both directions. The tachometer
        /// channel id is written only on Save for measurements that are not IMEX.
        /// </summary>
        protected void TransferMeasurementSetup(XH2MA setup, Direction direction)
        {
            if (direction == Direction.Save)
            {
                setup.Measname = MeasName.XH2MA;
            }

            setup.Detector = base.TransferValue(setup.Detector, EMeasurementParameterNames.Detector, direction);

            if (!(_Element as CLPrimaryMeasurement).IsImexMeasurement && direction == Direction.Save)
            {
                setup.TachoChannelId = TransferReferenceParameter(setup.TachoChannelId, EMeasurementParameterNames.Tachometer, EReferenceType.TACH_CHANNEL, direction);
            }
        }
        /// <summary>
        /// Divider is transferred only when the element has a Divider parameter.
        /// </summary>
        protected void TransferMeasurementSetup(X1MA setup, Direction direction)
        {
            if (direction == Direction.Save)
            {
                setup.Measname = MeasName.X1MA;
            }
           
             setup.Detector = base.TransferValue(setup.Detector, EMeasurementParameterNames.Detector, direction);


            if (_Element.ParameterList[EPrimaryMeasurementParameterNames.Divider] != null)
                setup.Divider = TransferValue(setup.Divider, EPrimaryMeasurementParameterNames.Divider, direction);

            if (!(_Element as CLPrimaryMeasurement).IsImexMeasurement && direction == Direction.Save)
            {
                setup.TachoChannelId = TransferReferenceParameter(setup.TachoChannelId, EMeasurementParameterNames.Tachometer, EReferenceType.TACH_CHANNEL, direction);
            }
        }
        /// <summary>
        /// The phase setups for X1 to X4 carry only the tachometer reference beyond the name.
        /// </summary>
        protected void TransferMeasurementSetup(X1PH setup, Direction direction)
        {
            if (direction == Direction.Save)
            {
                setup.Measname = MeasName.X1PH;
            }

            if (!(_Element as CLPrimaryMeasurement).IsImexMeasurement && direction == Direction.Save)
            {
                setup.TachoChannelId = TransferReferenceParameter(setup.TachoChannelId, EMeasurementParameterNames.Tachometer, EReferenceType.TACH_CHANNEL, direction);
            }
        }
        protected void TransferMeasurementSetup(X2MA setup, Direction direction)
        {
            if (direction == Direction.Save)
            {
                setup.Measname = MeasName.X2MA;
            }

            setup.Detector = base.TransferValue(setup.Detector, EMeasurementParameterNames.Detector, direction);

            if (!(_Element as CLPrimaryMeasurement).IsImexMeasurement && direction == Direction.Save)
            {
                setup.TachoChannelId = TransferReferenceParameter(setup.TachoChannelId, EMeasurementParameterNames.Tachometer, EReferenceType.TACH_CHANNEL, direction);
            }
        }
        protected void TransferMeasurementSetup(X2PH setup, Direction direction)
        {
            if (direction == Direction.Save)
            {
                setup.Measname = MeasName.X2PH;
            }

            if (!(_Element as CLPrimaryMeasurement).IsImexMeasurement && direction == Direction.Save)
            {
                setup.TachoChannelId = TransferReferenceParameter(setup.TachoChannelId, EMeasurementParameterNames.Tachometer, EReferenceType.TACH_CHANNEL, direction);
            }
        }
        /// <summary>
        /// Same as X1MA: the divider is optional and depends on whether the parameter exists.
        /// </summary>
        protected void TransferMeasurementSetup(X3MA setup, Direction direction)
        {
            if (direction == Direction.Save)
            {
                setup.Measname = MeasName.X3MA;
            }

            setup.Detector = base.TransferValue(setup.Detector, EMeasurementParameterNames.Detector, direction);

            if (_Element.ParameterList[EPrimaryMeasurementParameterNames.Divider] != null)
                setup.Divider = TransferValue(setup.Divider, EPrimaryMeasurementParameterNames.Divider, direction);

            if (!(_Element as CLPrimaryMeasurement).IsImexMeasurement && direction == Direction.Save)
            {
                setup.TachoChannelId = TransferReferenceParameter(setup.TachoChannelId, EMeasurementParameterNames.Tachometer, EReferenceType.TACH_CHANNEL, direction);
            }
        }
        protected void TransferMeasurementSetup(X3PH setup, Direction direction)
        {
            if (direction == Direction.Save)
            {
                setup.Measname = MeasName.X3PH;
            }

            if (!(_Element as CLPrimaryMeasurement).IsImexMeasurement && direction == Direction.Save)
            {
                setup.TachoChannelId = TransferReferenceParameter(setup.TachoChannelId, EMeasurementParameterNames.Tachometer, EReferenceType.TACH_CHANNEL, direction);
            }
        }
        protected void TransferMeasurementSetup(X4MA setup, Direction direction)
        {
            if (direction == Direction.Save)
            {
                setup.Measname = MeasName.X4MA;
            }

            setup.Detector = base.TransferValue(setup.Detector, EMeasurementParameterNames.Detector, direction);

            if (!(_Element as CLPrimaryMeasurement).IsImexMeasurement && direction == Direction.Save)
            {
                setup.TachoChannelId = TransferReferenceParameter(setup.TachoChannelId, EMeasurementParameterNames.Tachometer, EReferenceType.TACH_CHANNEL, direction);
            }
        }
        protected void TransferMeasurementSetup(X4PH setup, Direction direction)
        {
            if (direction == Direction.Save)
            {
                setup.Measname = MeasName.X4PH;
            }

            if (!(_Element as CLPrimaryMeasurement).IsImexMeasurement && direction == Direction.Save)
            {
                setup.TachoChannelId = TransferReferenceParameter(setup.TachoChannelId, EMeasurementParameterNames.Tachometer, EReferenceType.TACH_CHANNEL, direction);
            }
        }
        /// <summary>
        /// The harmonic order is transferred relative to the source found by FindHarmonicSource,
        /// which throws when none exists, so a saved order always has a source.
        /// </summary>
        protected void TransferMeasurementSetup(XxMA setup, Direction direction)
        {
            if (direction == Direction.Save)
            {
                setup.Measname = MeasName.XXMA;
            }


            setup.Detector = base.TransferValue(setup.Detector, EMeasurementParameterNames.Detector, direction);

            CLElementBase source = FindHarmonicSource();
            setup.Order = TransferValue(setup.Order, source, EMeasurementParameterNames.Order, direction);

            if (!(_Element as CLPrimaryMeasurement).IsImexMeasurement && direction == Direction.Save)
            {
                setup.TachoChannelId = TransferReferenceParameter(setup.TachoChannelId, EMeasurementParameterNames.Tachometer, EReferenceType.TACH_CHANNEL, direction);
            }
        }
        protected void TransferMeasurementSetup(XxPH setup, Direction direction)
        {
            if (direction == Direction.Save)
            {
                setup.Measname = MeasName.XXPH;
            }

            CLElementBase source = FindHarmonicSource();
            setup.Order = TransferValue(setup.Order, source, EMeasurementParameterNames.Order, direction);

            if (!(_Element as CLPrimaryMeasurement).IsImexMeasurement && direction == Direction.Save)
            {
                setup.TachoChannelId = TransferReferenceParameter(setup.TachoChannelId, EMeasurementParameterNames.Tachometer, EReferenceType.TACH_CHANNEL, direction);
            }
        }
        /// <summary>
        /// Xy setups take their order from the NPOrder parameter rather than Order.
        /// </summary>
        protected void TransferMeasurementSetup(XyMA setup, Direction direction)
        {
            if (direction == Direction.Save)
            {
                setup.Measname = MeasName.XYMA;
            }

            setup.Detector = base.TransferValue(setup.Detector, EMeasurementParameterNames.Detector, direction);

            CLElementBase source = FindHarmonicSource();
            setup.Order = TransferValue(setup.Order, source, EMeasurementParameterNames.NPOrder, direction);

            if (!(_Element as CLPrimaryMeasurement).IsImexMeasurement && direction == Direction.Save)
            {
                setup.TachoChannelId = TransferReferenceParameter(setup.TachoChannelId, EMeasurementParameterNames.Tachometer, EReferenceType.TACH_CHANNEL, direction);
            }
        }
        /// <summary>
        /// Same order handling as XyMA, without a detector.
        /// </summary>
        protected void TransferMeasurementSetup(XyPH setup, Direction direction)
        {
            if (direction == Direction.Save)
            {
                setup.Measname = MeasName.XYPH;
            }

            CLElementBase source = FindHarmonicSource();
            setup.Order = TransferValue(setup.Order, source, EMeasurementParameterNames.NPOrder, direction);

            if (!(_Element as CLPrimaryMeasurement).IsImexMeasurement && direction == Direction.Save)
            {
                setup.TachoChannelId = TransferReferenceParameter(setup.TachoChannelId, EMeasurementParameterNames.Tachometer, EReferenceType.TACH_CHANNEL, direction);
            }
        }
        #endregion

        /// <summary>
        /// The four branches are exclusive: IMEX measurements, measurements on a CLVim module,
        /// measurements with the ALARM_EN or IS_GAP flags, and all others. They differ in which
        /// threshold, alarm source and gain parameters are passed. The reference value is handled
        /// after the branches in every case.
        /// </summary>
        private void TransferLimitsIfPresent(PrimaryMeasurementSetup setup, CLPrimaryMeasurement measurement, Direction direction)
        {
            // A missing limit block is created so every branch can assign into it.
            if (setup.Limits == null) setup.Limits = new ScalarLimit();

            if (measurement.IsImexMeasurement)
            {
                if (measurement.MeasurementFlags(EMeasurementFlags.UPPER_RED_ALARM_EN | EMeasurementFlags.UPPER_AMBER_ALARM_EN))
                {
                    // For IMEX measurements no alarm source or threshold parameter is passed, only
                    // the value and the detector.
                    setup.Limits.DangerHigh = TransferLimitValueDetails(setup.Limits.DangerHigh, EMeasurementParameterNames.UpperDangerValue, null,
                        null, EMeasurementParameterNames.UpperDangerDetector, direction);
                    setup.Limits.AlertHigh = TransferLimitValueDetails(setup.Limits.AlertHigh, EMeasurementParameterNames.UpperAlarmValue, null,
                        null, EMeasurementParameterNames.UpperAlarmDetector, direction);
                    // IMEX measurements pass no counter, gain select or gain parameter for the
                    // limit setup.
                    setup.Limits.HighLimitSetup = TransferLimitSettingDetails(setup.Limits.HighLimitSetup, null, null, null, direction);
                }
                if (measurement.MeasurementFlags(EMeasurementFlags.LOWER_RED_ALARM_EN | EMeasurementFlags.LOWER_AMBER_ALARM_EN))
                {
                    setup.Limits.DangerLow = TransferLimitValueDetails(setup.Limits.DangerLow, EMeasurementParameterNames.LowerDangerValue, null,
                        null, EMeasurementParameterNames.LowerDangerDetector, direction);
                    setup.Limits.AlertLow = TransferLimitValueDetails(setup.Limits.AlertLow, EMeasurementParameterNames.LowerAlarmValue, null,
                        null, EMeasurementParameterNames.LowerAlarmDetector, direction);
                    setup.Limits.LowLimitSetup = TransferLimitSettingDetails(setup.Limits.LowLimitSetup, null, null, null, direction);
                }
            }
            else if (measurement.Module is CLVim)
            {
                // A CLVim module adds thresholds and the gain counter but passes no alarm source
                // or gain select.
                if (measurement.MeasurementFlags(EMeasurementFlags.UPPER_RED_ALARM_EN | EMeasurementFlags.UPPER_AMBER_ALARM_EN))
                {
                    setup.Limits.DangerHigh = TransferLimitValueDetails(setup.Limits.DangerHigh, EMeasurementParameterNames.UpperDangerValue, null,
                        EMeasurementParameterNames.UpperDangerThreshold, EMeasurementParameterNames.UpperDangerDetector, direction);
                    setup.Limits.AlertHigh = TransferLimitValueDetails(setup.Limits.AlertHigh, EMeasurementParameterNames.UpperAlarmValue, null,
                        EMeasurementParameterNames.UpperAlarmThreshold, EMeasurementParameterNames.UpperAlarmDetector, direction);
                    setup.Limits.HighLimitSetup = TransferLimitSettingDetails(setup.Limits.HighLimitSetup, EMeasurementParameterNames.HighGainCounter, null, null, direction);
                }
                if (measurement.MeasurementFlags(EMeasurementFlags.LOWER_RED_ALARM_EN | EMeasurementFlags.LOWER_AMBER_ALARM_EN))
                {
                    setup.Limits.DangerLow = TransferLimitValueDetails(setup.Limits.DangerLow, EMeasurementParameterNames.LowerDangerValue, null,
                        EMeasurementParameterNames.LowerDangerThreshold,
                        EMeasurementParameterNames.LowerDangerDetector, direction);
                    setup.Limits.AlertLow = TransferLimitValueDetails(setup.Limits.AlertLow, EMeasurementParameterNames.LowerAlarmValue, null,
                        EMeasurementParameterNames.LowerAlarmThreshold, EMeasurementParameterNames.LowerAlarmDetector, direction);
                    setup.Limits.LowLimitSetup = TransferLimitSettingDetails(setup.Limits.LowLimitSetup, EMeasurementParameterNames.LowGainCounter, null, null, direction);
                }
            }
            else if (measurement.MeasurementFlags(EMeasurementFlags.ALARM_EN | EMeasurementFlags.IS_GAP))
            {
                // Upper limits i.e high limits
                if ((direction == Direction.Save && measurement.MeasurementFlags(EMeasurementFlags.UPPER_RED_ALARM_EN | EMeasurementFlags.UPPER_AMBER_ALARM_EN))
                    || (direction == Direction.Load && setup.Limits.DangerHigh != null))
                {
                    // In this branch Save is controlled by the alarm flags, but Load by whether
                    // the setup already carries DangerHigh. For example, a loaded setup with
                    // DangerHigh null and DangerLow set transfers only the low group.
                    setup.Limits.DangerHigh = TransferLimitValueDetails(setup.Limits.DangerHigh, EMeasurementParameterNames.UpperDangerValue, EMeasurementParameterNames.UpperDangerDetectifyAlarmSource,
                        EMeasurementParameterNames.UpperDangerThreshold, EMeasurementParameterNames.UpperDangerDetector, direction);
                    setup.Limits.AlertHigh = TransferLimitValueDetails(setup.Limits.AlertHigh, EMeasurementParameterNames.UpperAlarmValue, EMeasurementParameterNames.UpperAlarmDetectifyAlarmSource,
                        EMeasurementParameterNames.UpperAlarmThreshold, EMeasurementParameterNames.UpperAlarmDetector, direction);
                    setup.Limits.HighLimitSetup = TransferLimitSettingDetails(setup.Limits.HighLimitSetup, EMeasurementParameterNames.HighGainCounter, EMeasurementParameterNames.HighGainSelect, EMeasurementParameterNames.HighGain, direction);
                }
                if ((direction == Direction.Save && measurement.MeasurementFlags(EMeasurementFlags.LOWER_RED_ALARM_EN | EMeasurementFlags.LOWER_AMBER_ALARM_EN))
                    || (direction == Direction.Load && setup.Limits.DangerLow != null))
                {
                    // Lower limits i.e. low limits
                    setup.Limits.DangerLow = TransferLimitValueDetails(setup.Limits.DangerLow, EMeasurementParameterNames.LowerDangerValue, EMeasurementParameterNames.LowerDangerDetectifyAlarmSource,
                        EMeasurementParameterNames.LowerDangerThreshold,
                        EMeasurementParameterNames.LowerDangerDetector, direction);
                    setup.Limits.AlertLow = TransferLimitValueDetails(setup.Limits.AlertLow, EMeasurementParameterNames.LowerAlarmValue, EMeasurementParameterNames.LowerAlarmDetectifyAlarmSource,
                        EMeasurementParameterNames.LowerAlarmThreshold, EMeasurementParameterNames.LowerAlarmDetector, direction);
                    setup.Limits.LowLimitSetup = TransferLimitSettingDetails(setup.Limits.LowLimitSetup, EMeasurementParameterNames.LowGainCounter, EMeasurementParameterNames.LowGainSelect, EMeasurementParameterNames.LowGain, direction);
                }
            }
            else
            {
                // Only on Save, for IS_GAP measurements whose UpperRedAlarmEnable machine-state
                // parameter exists and is not enabled, are the high limits taken from the
                // machine-state parameters. The flag-controlled block right after can then
                // overwrite the same fields.
                if (direction == Direction.Save && measurement.MeasurementFlags(EMeasurementFlags.IS_GAP) && 
                    measurement.ParameterList[EMachineStateParameterNames.UpperRedAlarmEnable] != null && !measurement.ParameterList[EMachineStateParameterNames.UpperRedAlarmEnable].IsEnabled)
                {
                    setup.Limits.DangerHigh = TransferLimitValueDetails(setup.Limits.DangerHigh, EMachineStateParameterNames.UpperRedLimitValue, null,
                        EMeasurementParameterNames.UpperDangerThreshold, EMachineStateParameterNames.UpperRedDetectifyAlarmSource, direction);
                    setup.Limits.AlertHigh = TransferLimitValueDetails(setup.Limits.AlertHigh, EMachineStateParameterNames.UpperAmberLimitValue, null,
                        EMeasurementParameterNames.UpperAlarmThreshold, EMachineStateParameterNames.UpperAmberDetectifyAlarmSource, direction);
                    setup.Limits.HighLimitSetup = TransferLimitSettingDetails(setup.Limits.HighLimitSetup, EMeasurementParameterNames.HighGainCounter, EMachineStateParameterNames.UpperGainCommand,
                        EMeasurementParameterNames.HighGain, direction);
                }
                // Outside the IMEX, CLVim and ALARM_EN or IS_GAP cases, high and low limits depend
                // only on the alarm flags, in both directions.
                if (measurement.MeasurementFlags(EMeasurementFlags.UPPER_RED_ALARM_EN | EMeasurementFlags.UPPER_AMBER_ALARM_EN))
                {
                    setup.Limits.DangerHigh = TransferLimitValueDetails(setup.Limits.DangerHigh, EMeasurementParameterNames.UpperDangerValue, EMeasurementParameterNames.UpperDangerDetectifyAlarmSource,
                        EMeasurementParameterNames.UpperDangerThreshold, EMeasurementParameterNames.UpperDangerDetector, direction);
                    setup.Limits.AlertHigh = TransferLimitValueDetails(setup.Limits.AlertHigh, EMeasurementParameterNames.UpperAlarmValue, EMeasurementParameterNames.UpperAlarmDetectifyAlarmSource,
                        EMeasurementParameterNames.UpperAlarmThreshold, EMeasurementParameterNames.UpperAlarmDetector, direction);
                    setup.Limits.HighLimitSetup = TransferLimitSettingDetails(setup.Limits.HighLimitSetup, EMeasurementParameterNames.HighGainCounter, EMeasurementParameterNames.HighGainSelect,
                        EMeasurementParameterNames.HighGain, direction);
                }
                if (measurement.MeasurementFlags(EMeasurementFlags.LOWER_RED_ALARM_EN | EMeasurementFlags.LOWER_AMBER_ALARM_EN))
                {

                    setup.Limits.DangerLow = TransferLimitValueDetails(setup.Limits.DangerLow, EMeasurementParameterNames.LowerDangerValue, EMeasurementParameterNames.LowerDangerDetectifyAlarmSource,
                        EMeasurementParameterNames.LowerDangerThreshold,
                        EMeasurementParameterNames.LowerDangerDetector, direction);
                    setup.Limits.AlertLow = TransferLimitValueDetails(setup.Limits.AlertLow, EMeasurementParameterNames.LowerAlarmValue, EMeasurementParameterNames.LowerAlarmDetectifyAlarmSource,
                        EMeasurementParameterNames.LowerAlarmThreshold, EMeasurementParameterNames.LowerAlarmDetector, direction);

                    setup.Limits.LowLimitSetup = TransferLimitSettingDetails(setup.Limits.LowLimitSetup, EMeasurementParameterNames.LowGainCounter, EMeasurementParameterNames.LowGainSelect,
                        EMeasurementParameterNames.LowGain, direction);
                }
            }

            // The reference value is transferred whenever REF_EN is set, whichever branch ran
            // above.
            if (measurement.MeasurementFlags(EMeasurementFlags.REF_EN))
            {
                setup.Limits.Reference = TransferReferenceValueDetails(setup.Limits.Reference, EMeasurementParameterNames.Reference, direction);
            }

        }

        /// <summary>
        /// Works on the MeasurementSetup base type, so it applies the same way to every setup
        /// class.
        /// </summary>
        private void TransferConditionMonitorSettings(MeasurementSetup setup, Direction direction)
        {
            setup.UpdateRate = TransferValue(setup.UpdateRate, EPrimaryMeasurementParameterNames.UpdateRate, direction);
            setup.Deadband = TransferValue(setup.Deadband, EMeasurementParameterNames.DeadBand, direction);
        }

        /// <summary>
        /// False only for RO and LV; every other type, including OFF, reports trend settings.
        /// </summary>
        private bool HasTrendSettings
        {
            get
            {
                CLPrimaryMeasurement meas = _Element as CLPrimaryMeasurement;
                if (meas.MeasurementType == MeasurementType.RO || meas.MeasurementType == MeasurementType.LV)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// False for RO, OFF and LV.
        /// </summary>
        private bool HasUnit
        {
            get
            {
                CLPrimaryMeasurement meas = _Element as CLPrimaryMeasurement;
                if (meas.MeasurementType == MeasurementType.RO || meas.MeasurementType == MeasurementType.OFF || meas.MeasurementType == MeasurementType.LV)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Save always attaches a new TrendLimit before filling it. Load needs the setup to carry
        /// one already. Both directions stop early with a warning when the LimitAlarmType lookup
        /// parameter is missing, and stop silently for the noLimits and OctoLimits lookups.
        /// </summary>
        private void TransferTrendSettings(PrimaryMeasurementSetup setup, Direction direction)
        {
            if (direction == Direction.Save)
            {
                // Any trend object already on the setup is replaced on Save.
                setup.Trend = new TrendLimit();
            }

            if (setup.Trend == null)
            {
                _Log.Warn("This measurement has NULL Trend Setup: " + _Element.FullName);
                return;
            }
            CLLookupParameter p = _Element.ParameterList[EMeasurementParameterNames.LimitAlarmType] as CLLookupParameter;
            if (p == null)
            {
                _Log.Warn("This measurement has no AlarmType parameter: " + _Element.FullName);
                return;
            }
            // On Save the empty TrendLimit created above stays on the setup when these lookups
            // stop the transfer.
            if (p.LookupId == "noLimits" || p.LookupId == "OctoLimits")
            {
                return;
            }

            setup.Trend.TrendEnable = TransferValue(setup.Trend.TrendEnable, EMeasurementParameterNames.TrendEnable, direction);
            setup.Trend.RegressionTime = TransferValue(setup.Trend.RegressionTime, EMeasurementParameterNames.RegressionTime, direction);
            setup.Trend.AlertLeadTime = TransferValue(setup.Trend.AlertLeadTime, EMeasurementParameterNames.AlertLeadTime, direction);
            setup.Trend.CorrCoeff = TransferValue(setup.Trend.CorrCoeff, EMeasurementParameterNames.CorrelationCoeff, direction);
        }

        /// <summary>
        /// Picks the element that harmonic orders refer to. On an IMEX channel it is the
        /// measurement itself, on a module with the TTLTACH flag it is the module, and otherwise it
        /// is the target of the Tachometer reference parameter. If none is found it throws.
        /// </summary>
        private CLElementBase FindHarmonicSource()
        {
            CLElementBase source = null;
            if (_Element.Channel.IsImexChannel)
            {
                source = _Element;
            }
            else if (_Element.Module.ModuleFlags(EModuleFlags.TTLTACH))
            {
                source = _Element.Module;
            }
            else
            {
                CLReferenceParameter rp = _Element.ParameterList[EMeasurementParameterNames.Tachometer] as CLReferenceParameter;
                // A missing or non-reference Tachometer parameter leaves the source null, which
                // leads to the exception below.
                if (rp != null) source = rp.Reference;
            }

            if (source == null) throw new BaseException("No HarmonicSource found for measurement " + _Element.FullName);

            return source;
        }

        /// <summary>
        /// Validates that the named parameter is a reference parameter of the expected type, then
        /// maps it to a node id on Save or resolves the id to a channel on Load. The return value
        /// is the id to store in the setup.
        /// </summary>
        private int TransferReferenceParameter(int setupId, Enum parameterName, EReferenceType refType, Direction direction)
        {
            CLReferenceParameter param = _Element.ParameterList[parameterName] as CLReferenceParameter;

            if (param == null) throw new BaseException(String.Format("No Reference parameter '{0}' in this measurement: {1}", parameterName, _Element.FullName));

            if (param.ReferenceType != refType) throw new BaseException(String.Format("Wrong ReferenceType '{0}' for measurement: {1}", refType, _Element.FullName));

            if (direction == Direction.Save)
            {
                if (param.Reference is CLChannel)
                {
                    // A channel reference saves that channel's own node id.
                    setupId = (param.Reference as CLChannel).NodeId;
                }
                else if (param.Reference is CLPrimaryMeasurement)
                {
                    // A reference to a primary measurement saves its owning channel's node id. For
                    // example, a measurement on channel 17 gives 17.
                    setupId = ((param.Reference as CLPrimaryMeasurement).Owner as CLChannel).NodeId;   // another PrimaryMeasurement's owner is the bunch channel
                }
                else if (param.Reference == null)
                {
                    // -1 in the setup means no tachometer is referenced.
                    setupId = -1;       // Tachometer not used
                }
                else throw new BaseException("Wrong data in Reference parameter, for measurement: " + _Element.FullName);
            }
            else
            {
                // Only positive ids are resolved; 0 and -1 leave the parameter unchanged.
                if (setupId > 0)
                {
                    // The id is looked up in the plant of the channel two levels above this
                    // element. A node that is not a CLChannel gives null and the exception below.
                    CLChannel refChannel = (_Element.Owner.Owner as CLChannel).Plant.FindNodeById(setupId) as CLChannel;
                    if (refChannel != null)
                    {
                        param.ReferenceType = refType;
                        param.Reference = refChannel;
                    }
                    else
                    {
                        throw new BaseException("Referenced channel is not available, in measurement: " + _Element.FullName);
                    }
                }
            }

            // On Load the id passed in comes back unchanged; on Save the mapped id is returned.
            return setupId;
        }
    }
}
