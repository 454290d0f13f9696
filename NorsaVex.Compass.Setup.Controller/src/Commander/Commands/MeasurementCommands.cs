/*
 * Commands that edit measurements: changing the type or setup number of a primary or adapted
 * measurement, creating and deleting adapted measurements inside machine states, and hiding a
 * primary measurement. Adapted measurements sit in a CLMachineState inside a channel. Creating one
 * adds a machine state with the matching MachineStateIndex when the channel has none, and deleting
 * the last measurement of a machine state also removes that state. Setup numbers are 1-based and
 * become 0-based positions by subtracting one. Each create and delete records what it added or
 * removed, so Undo and Redo can restore positions in reverse order.
 */
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.XmlTransmitter;
using System;

namespace NorsaVex.Compass.Setup.Controller.Commander.Commands
{
    public class CLSetMeasurementTypeCommand : CLCommandBase
    {
        /// <summary>
        /// The constructor sets exactly one of PrimMeas and AdaptMeas; the other stays null and
        /// decides which branch every method takes.
        /// </summary>
        CLPrimaryMeasurement PrimMeas;
        CLAdaptedMeasurement AdaptMeas;

        EPrimaryMeasurementType NewPrimMeasType;
        EPrimaryMeasurementType OldPrimMeasType;
        EAdaptedMeasurementType NewAdaptMeasType;
        EAdaptedMeasurementType OldAdaptMeasType;

        /// <summary>
        /// Unsupported element types or enum types throw NotSupportedException here, so a
        /// constructed command always holds a measurement.
        /// </summary>
        public CLSetMeasurementTypeCommand(CLElementBase meas, Enum measType)
        {
            if (meas is CLPrimaryMeasurement) PrimMeas = meas as CLPrimaryMeasurement;
            else if (meas is CLAdaptedMeasurement) AdaptMeas = meas as CLAdaptedMeasurement;
            else
            {
                throw new NotSupportedException("Element must be Primary- or Adapted measurement!");
            }

            // The enum type picks which new-type field is filled; the field for the other enum
            // keeps its default value.
            if (measType is EPrimaryMeasurementType)
            {
                NewPrimMeasType = (EPrimaryMeasurementType)measType;
            }
            else if (measType is EAdaptedMeasurementType)
            {
                NewAdaptMeasType = (EAdaptedMeasurementType)measType;
            }
            else
            {
                throw new NotSupportedException("Enum must be EPrimaryMeasurementType or EAdaptedMeasurementType!");
            }
        }

        public override int Execute()
        {
            if (PrimMeas != null)
            {
                // The previous type is stored only in Execute; Redo writes the new type again
                // without reading the current one.
                OldPrimMeasType = PrimMeas.MeasurementType;
                PrimMeas.MeasurementType = NewPrimMeasType;
            }
            else if (AdaptMeas != null)
            {
                OldAdaptMeasType = AdaptMeas.MeasurementType;
                AdaptMeas.MeasurementType = NewAdaptMeasType;
            }
            else
            {
                return -1; // Error: no measurement ...
            }

            return 0;
        }

        public override int Undo()
        {
            if (PrimMeas != null)
            {
                PrimMeas.MeasurementType = OldPrimMeasType;
            }
            else if (AdaptMeas != null)
            {
                AdaptMeas.MeasurementType = OldAdaptMeasType;
            }
            else
            {
                return -1;
            }

            return 0;
        }

        public override int Redo()
        {
            if (PrimMeas != null)
            {
                PrimMeas.MeasurementType = NewPrimMeasType;
            }
            else if (AdaptMeas != null)
            {
                AdaptMeas.MeasurementType = NewAdaptMeasType;
            }
            else
            {
                return -1;
            }

            return 0;
        }
    }

    public class CLSetSetupNumberCommand : CLCommandBase
    {
        CLPrimaryMeasurement PrimMeas;
        CLAdaptedMeasurement AdaptMeas;

        int NewIndex;
        int OldIndex;

        public CLSetSetupNumberCommand(CLElementBase meas, int setupNo)
        {
            if (meas is CLPrimaryMeasurement) PrimMeas = meas as CLPrimaryMeasurement;
            else if (meas is CLAdaptedMeasurement) AdaptMeas = meas as CLAdaptedMeasurement;
            else
            {
                throw new NotSupportedException("Element must be Primary- or Adapted measurement!");
            }

            // Setup number 1 becomes Index 0, and setup number 4 becomes Index 3.
            NewIndex = setupNo - 1;
        }

        public override int Execute()
        {
            if (PrimMeas != null)
            {
                // The current Index is saved before it is overwritten, so Undo can write it back.
                OldIndex = PrimMeas.Index;
                PrimMeas.Index = NewIndex;
            }
            else if (AdaptMeas != null)
            {
                OldIndex = AdaptMeas.Index;
                AdaptMeas.Index = NewIndex;
            }
            else
            {
                return -1;
            }

            return 0;
        }

        public override int Undo()
        {
            if (PrimMeas != null)
            {
                PrimMeas.Index = OldIndex;
            }
            else if (AdaptMeas != null)
            {
                AdaptMeas.Index = OldIndex;
            }
            else
            {
                return -1;
            }

            return 0;
        }

        public override int Redo()
        {
            if (PrimMeas != null)
            {
                PrimMeas.Index = NewIndex;
            }
            else if (AdaptMeas != null)
            {
                AdaptMeas.Index = NewIndex;
            }
            else
            {
                return -1;
            }

            return 0;
        }
    }

    /// <remarks>
    /// Checked: 
    /// MachineState Nr is done like &> index 12 in file MachineState3>
    ///                                           /
    ///                                           | SetupNumber 3 (SortIndex)
    ///                                           
    /// 
    /// === Changed MachineStateIndex/Setup-Nr behavior =======================================
    /// Msstate can only be created when it's not existing!
    /// example: machinestates 1,2 existing and ms-hierarchy popup is called via ms 1 or 2!
    ///          
    ///             1              1   ms1 - meas 1 <> meas 2 <> meas 3   
    ///             2              -
    ///             3              2   ms3 - meas 1
    ///        
    /// Further more create MS-menu can only call for one MS.
    /// Otherwise there can be gaps which is not allowed.
    /// 
    /// FYI: Setup number is only valid within a machine state!
    /// e.g.
    ///             MS1             MS4
    ///           Meas2 1         Meas2 1
    ///           Meas5 2         Meas6 2
    ///           Meas9 3         Meas7 3
    /// </remarks>
    public class CLCreateAdaptedMeasurementCommand : CLCommandBase
    {
        CLChannel Channel;

        #region Create -------------------------------------------

        /// <summary>
        /// Compared with each machine state's MachineStateIndex, and also used as the
        /// Channel.Insert position when a new machine state is created.
        /// </summary>
        int _MachineStateIndex;
        string MeasurementType;
        int SetupNumber;

        /// <summary>
        /// Machine state that receives the measurement; Execute finds or creates it, and Undo and
        /// Redo reuse it.
        /// </summary>
        CLMachineState MachineStateRef;
        /// <summary>
        /// True only when Execute created the machine state, so Undo and Redo add and remove the
        /// state only in that case.
        /// </summary>
        bool MachineStateRefAdded = false;

        /// <summary>
        /// Measurement to set up
        /// </summary>
        CLAdaptedMeasurement _AdaptedMeasurement;
        #endregion Create ------------------------------------------

        #region Undo ----------------------------------------------

        /// <summary>
        /// Position of the machine state in the channel, refreshed by Undo just before removal and
        /// used by Redo.
        /// </summary>
        int MachineStateRefIndex = -1;

        #endregion Undo -------------------------------------------

        // Constructor
        public CLCreateAdaptedMeasurementCommand(CLChannel channel, int machineStateIndex, string measurementType,
                                                 int setupNumber)
        {
            Channel = channel;
            _MachineStateIndex = machineStateIndex;
            MeasurementType = measurementType;
            SetupNumber = setupNumber;
        }

        public override int Execute()
        {
            // When the channel has no machine, Execute returns 0 without creating anything.
            if (Channel.Machine == null) return 0;

            #region Create ---------------------------------------

            try
            {
                #region Machine State

                // The first machine state whose MachineStateIndex equals the requested one is
                // reused; null entries are skipped.
                foreach (CLMachineState ms in Channel.MachineStateList)
                {
                    if (ms != null && (ms.MachineStateIndex == _MachineStateIndex))
                    {
                        MachineStateRef = ms;
                        break;
                    }
                }

                CLMachineStateSetup mss = Channel.Machine.MachineStateSetup;

                if (MachineStateRef == null)
                {
                    // There is no machine state existing!

                    XLSetupBase msSetup = CLController.Instance.LayoutFileProvider.GetLayoutByType(typeof(XLMachineState));
                    if (msSetup == null)
                    {
                        // These exceptions are caught below and reported through ErrorHandler, and
                        // Execute then returns 0.
                        throw new BaseException("Layoutfile for MachineState is missing!");
                    }

                    MachineStateRef = CLXmlSetup.CreateElement(msSetup) as CLMachineState;
                    if (MachineStateRef == null)
                    {
                        throw new BaseException("Error creating MachineState element!");
                    }

                    // The new state is tied to the machine's MachineStateSetup before it is
                    // inserted into the channel.
                    MachineStateRef.MachineStateSetup = mss;
                    MachineStateRef.IsLoaded = true;

                    // Example: requesting machine state 3 inserts the new state at channel
                    // position 3.
                    Channel.Insert(_MachineStateIndex, MachineStateRef);

                    MachineStateRefAdded = true;
                }

                MachineStateRefIndex = MachineStateRef.Index;

                #endregion Machine State

                // The No_Adapted_Measurement name creates only the machine state, which leaves
                // CreatedMeasurement null, so Undo and Redo handle the state alone.
                if (MeasurementType != EAdaptedMeasurementType.No_Adapted_Measurement.ToString())
                {
                    XLSetupBase setup = Ctrl.LayoutFileProvider.GetAdaptedMeasurementLayout(MeasurementType);
                    if (setup == null)
                    {
                        return -1;
                    }

                    _AdaptedMeasurement = CLXmlSetup.CreateElement(setup) as CLAdaptedMeasurement;
                    _AdaptedMeasurement.IsLoaded = true;
                    // Setup number 2 becomes position 1 inside the machine state; setup numbers
                    // count only within one machine state.
                    MachineStateRef.Insert(SetupNumber - 1, _AdaptedMeasurement);
                }
            }
            catch (Exception e)
            {
                ErrorHandler.GetInstance().Error("CreateAdaptedMeasurementCommand", e);
            }

            #endregion Create ------------------------------------
            return 0;
        }

        public CLAdaptedMeasurement CreatedMeasurement
        {
            get
            {
                return _AdaptedMeasurement;
            }
        }

        public override int Undo()
        {
            if (_AdaptedMeasurement != null)
            {
                // Stored as a 1-based number again, so Redo's SetupNumber - 1 gives the same
                // position: Index 1 gives SetupNumber 2 and reinsertion at position 1.
                SetupNumber = _AdaptedMeasurement.Index + 1;
                MachineStateRef.Remove(_AdaptedMeasurement);
            }

            // A machine state that existed before Execute stays in place; only a state this
            // command created is removed, and only after its measurement.
            if (MachineStateRefAdded)
            {
                MachineStateRefIndex = MachineStateRef.Index;
                Channel.Remove(MachineStateRef);
            }

            return 0;
        }

        public override int Redo()
        {
            // The machine state goes back first, so the measurement is reinserted into a state
            // that is already in the channel.
            if (MachineStateRefAdded)
            {
                Channel.Insert(MachineStateRefIndex, MachineStateRef);
            }

            if (_AdaptedMeasurement != null)
            {
                MachineStateRef.Insert(SetupNumber - 1, _AdaptedMeasurement);
            }

            return 0;
        }
    }

    /// <summary>
    /// Machinestate is owner of all measurements merged.
    /// If all adaptedmeasurements are deleted, machinestate is deleted as well!
    /// </summary>
    public class CLDeleteAdaptedMeasurementCommand : CLCommandBase
    {
        CLChannel Channel;

        CLAdaptedMeasurement AdaptedMeasurement;

        CLMachineState MachineStateRef;

        /// <summary>
        /// Undo things
        /// </summary>
        bool MachineStateRefRemoved = false;
        /// <summary>
        /// Channel position of the machine state, saved only when Execute removes the state.
        /// </summary>
        int MachineStateRefIndex = -1;

        /// <summary>
        /// 1-based setup number of the deleted measurement, derived from its Index before removal.
        /// </summary>
        int SetupNumber = -1;

        public CLDeleteAdaptedMeasurementCommand(CLChannel channel, CLMachineState msRef, 
                                                 CLAdaptedMeasurement adaptedMeasurement)
        {
            Channel = channel;
            MachineStateRef = msRef;
            AdaptedMeasurement = adaptedMeasurement;
        }

        public override int Execute()
        {
            // Index 0 gives SetupNumber 1, and Undo subtracts one again to reinsert at position 0.
            SetupNumber = AdaptedMeasurement.Index + 1;

            // delete only the adaptedmeasurement 
            MachineStateRef.Remove(AdaptedMeasurement);

            // check for elements > 0
            if (MachineStateRef.ElementList.Count <= 0)
            {
                // Removing the last measurement empties the machine state, so the state itself
                // leaves the channel and its position is kept for Undo.
                MachineStateRefRemoved = true;
                MachineStateRefIndex = MachineStateRef.Index;

                Channel.Remove(MachineStateRef);
            }

            return 0;
        }

        public override int Undo()
        {
            // The state is restored before the measurement, so the measurement is reinserted into
            // a state that is back in the channel.
            if (MachineStateRefRemoved)
            {
                Channel.Insert(MachineStateRefIndex, MachineStateRef);
            }

            MachineStateRef.Insert(SetupNumber - 1, AdaptedMeasurement);

            return 0;
        }

        public override int Redo()
        {
            // Running Execute again records the setup number and the state position again from the
            // restored tree.
            return Execute();
        }
    }

    /// <summary>
    /// Deletes a primarymeasurement from the machine
    /// 
    /// Known issue:
    /// measurement is hidden but not entirely remvoved.
    /// In routine RemoveUnsedMeasurement goes through all channels and removes
    /// all hidden machine measurements.
    /// </summary>
    public class CLDeleteMachineMeasurementCommand : CLCommandBase
    {
        CLPrimaryMeasurement Measurement;

        public CLDeleteMachineMeasurementCommand(CLPrimaryMeasurement measurement)
        {
            Measurement = measurement;
        }

        public override int Execute()
        {
            // just hide it!
            Measurement.HierVisible = false;

            return 0;
        }

        public override int Undo()
        {
            // Showing the measurement again is enough to undo, since Execute only changes
            // HierVisible.
            Measurement.HierVisible = true;

            return 0;
        }

        public override int Redo()
        {
            return Execute();
        }
    }
}
