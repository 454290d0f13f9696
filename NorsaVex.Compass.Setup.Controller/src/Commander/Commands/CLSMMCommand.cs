namespace NorsaVex.Compass.Setup.Controller.Commander.Commands
{
    #region Using Directives
    using SM = NorsaVex.Compass.Setup.DataModel.SetupModel;
    using DM = NorsaVex.Compass.Setup.DataModel;
    using System;
    #endregion

    #region CLCreateSMMCommand

    /// <summary>
    /// CLCreateSMMCommand
    /// </summary>
    public class CLCreateSMMCommand : CLCommandBase
    {
        #region private

        /// <summary>
        /// The VC6000
        /// </summary>
        private DM.CLVC6000 VC6000;

        /// <summary>
        /// The SMM
        /// </summary>
        private DM.CLSMM _SMM;

        /// <summary>
        /// The SMM Name
        /// </summary>
        private string SMMName;

        /// <summary>
        /// The slot
        /// </summary>
        private int Slot;

        /// <summary>
        /// The ModuleID
        /// </summary>
        private string ApplicationID;

        /// <summary>
        /// Applied only when not null or empty, so the element keeps its layout default otherwise.
        /// </summary>
        private string EquipmentId;

        /// <summary>
        /// The Hardware VErsion
        /// </summary>
        private string HardwareVersion;

        /// <summary>
        /// The index
        /// </summary>
        private int Index = -1;

        #endregion

        #region Public

        /// <summary>
        /// CLCreateSMMCommand CTor
        /// </summary>
        /// <param name="vc6000"></param>
        /// <param name="smmName"></param>
        public CLCreateSMMCommand(DM.CLVC6000 vc6000, string smmName, int slot, string appID)
            : this(vc6000, smmName, slot, appID, string.Empty)
        {

        }

        /// <summary>
        /// A null hardware version leaves HardwareVersion unset, so the layout's own value is kept.
        /// </summary>
        public CLCreateSMMCommand(DM.CLVC6000 vc6000, string smmName, int slot, string appID, string equipmentId) : this(vc6000, smmName, slot, appID, equipmentId, null) {}

        /// <summary>
        /// CLCreateSMMCommand CTor
        /// </summary>
        /// <param name="vc6000"></param>
        /// <param name="smmName"></param>
        public CLCreateSMMCommand(DM.CLVC6000 vc6000, string smmName, int slot, string appID, string equipmentId, string hardwareVersion)
        {
            VC6000 = vc6000;
            SMMName = smmName;
            Slot = slot;
            ApplicationID = appID;
            EquipmentId = equipmentId;

            // An empty or null hardware version leaves the field null, and Execute then skips
            // assigning it.
            if (!string.IsNullOrEmpty(hardwareVersion))
            {
                HardwareVersion = hardwareVersion;
            }
        }
        /// <summary>
        /// Execute
        /// </summary>
        /// <returns></returns>
        public override int Execute()
        {
            try
            {
                // The wait cursor is set again after each slow step; the finally block restores
                // the default cursor on every path, including the early return.
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                XLSetupBase xlSMM = Ctrl.LayoutFileProvider.GetSMMLayout(ApplicationID);

                // Returning -1 without creating anything means Undo would dereference a null
                // module.
                if (xlSMM == null)
                {
                    // No layout data => exit
                    return -1;
                }
                // Build the module from its layout; if the cast fails, the next line throws and
                // the catch block logs the error and execute returns -1.
                _SMM = DM.CLXmlSetup.CreateElement(xlSMM) as DM.CLSMM;

                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

                _SMM.NodeName = SMMName;
                _SMM.ApplicationId = ApplicationID;
                if (!string.IsNullOrEmpty(EquipmentId))
                {
                    _SMM.EquipmentId = EquipmentId;
                }

                if (!string.IsNullOrEmpty(HardwareVersion))
                { 
                    _SMM.HardwareVersion = HardwareVersion;
                }
                
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                // Set IsLoaded for element list and all subelements
                SetElementsLoaded(_SMM);

                // Marking the Modbus data as changed makes its registers show up for deployment
                // from the moment the module is created.
                _SMM.ModbusData.HasChanged = true; //Test to display registers to deploy from start
                // The insert is wrapped in StartUpdate/EndUpdate to batch change notifications;
                // EndUpdate runs even if the insert throws.
                Ctrl.StartUpdate();
                try
                {
                    // Slots are numbered from 1 and indexes from 0, so slot 3 goes to index 2.
                    VC6000.Insert(Slot - 1, _SMM);
                }
                finally
                {
                    Ctrl.EndUpdate();
                }
            }
            catch (Exception exc)
            {
                ErrorHandler.GetInstance().Error("CreateSMMCommand", exc);
                return -1;
            }
            finally
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            }
            return 0;
        }

        /// <summary>
        /// Executes recursive on all DataModel.Element
        /// </summary>
        /// <param name="parentElem"></param>
        private void SetElementsLoaded(DM.CLElementBase parentElem)
        {
            // Children are handled before the parent, so the parent is marked loaded only after
            // its whole subtree; null entries are skipped.
            foreach (DM.CLElementBase elem in parentElem.ElementList)
            {
                if (elem != null)
                {
                    SetElementsLoaded(elem);
                }
            }
            parentElem.IsLoaded = true;
        }

        /// <summary>
        /// Undo
        /// </summary>
        /// <returns></returns>
        public override int Undo()
        {
            // The position is recorded at undo time, so redo reinserts the module where it was
            // just before removal rather than at the original slot.
            Index = _SMM.Index;
            VC6000.Remove(_SMM);
            return 0;
        }

        /// <summary>
        /// Redo
        /// </summary>
        /// <returns></returns>
        public override int Redo()
        {
            VC6000.Insert(Index, _SMM);
            return 0;
        }

        /// <summary>
        /// CreatedSMM
        /// </summary>
        public DM.CLSMM CreatedSMM
        {
            get
            {
                return _SMM;
            }
        }
        #endregion
    }
    #endregion

    #region CLDeleteSMMCommand

    /// <summary>
    /// CLDeleteSMMCommand
    /// </summary>
    public class CLDeleteSMMCommand : CLCommandBase
    {
        #region private

        /// <summary>
        /// The VC6000
        /// </summary>
        private DM.CLVC6000 VC6000;

        /// <summary>
        /// The SMM
        /// </summary>
        private DM.CLSMM SMM;

        /// <summary>
        /// The index
        /// </summary>
        private int Index = -1;

        #endregion

        #region Public

        /// <summary>
        /// CLDeleteSMMCommand CTor
        /// </summary>
        /// <param name="vc6000"></param>
        /// <param name="smm"></param>
        public CLDeleteSMMCommand(DM.CLVC6000 vc6000, DM.CLSMM smm)
        {
            VC6000 = vc6000;
            SMM = smm;
        }
        /// <summary>
        /// Execute
        /// </summary>
        /// <returns></returns>
        public override int Execute()
        {
            // Index is read before removal, because once the module is removed that position is
            // gone.
            Index = SMM.Index;
            VC6000.Remove(SMM);
            return 0;
        }

        /// <summary>
        /// Undo
        /// </summary>
        /// <returns></returns>
        public override int Undo()
        {
            VC6000.Insert(Index, SMM);
            return 0;
        }

        /// <summary>
        /// Redo
        /// </summary>
        /// <returns></returns>
        public override int Redo()
        {
            // Redo reruns execute, which reads the index again, so it follows any moves made since
            // then.
            return Execute();
        }
        #endregion
    }
    #endregion

    #region CLSetSMMEquipmentIdCommand

    /// <summary>
    /// CLSetSMMEquipmentIdCommand
    /// </summary>
    public class CLSetSMMEquipmentIdCommand : CLCommandBase
    {
        #region private

        /// <summary>
        /// The SMM
        /// </summary>
        private DM.CLSMM SMM;

        /// <summary>
        /// new EquipmentId
        /// </summary>
        private string NewEquipmentId;

        /// <summary>
        /// The SMM's old EquipmentId
        /// </summary>
        private string OldEquipmentId;

        #endregion

        #region public

        /// <summary>
        /// CLSetSMMEquipmentIdCommand Constructor
        /// </summary>
        /// <param name="smm">CLSMM</param>
        /// <param name="newEquipmentId">string</param>
        public CLSetSMMEquipmentIdCommand(DM.CLSMM smm, string newEquipmentId)
        {
            SMM = smm;
            NewEquipmentId = newEquipmentId;
        }

        /// <summary>
        /// execute
        /// </summary>
        /// <returns></returns>
        public override int Execute()
        {
            // The old id is read at execute time so undo restores what was current just before
            // this change.
            OldEquipmentId = SMM.EquipmentId;
            SMM.EquipmentId = NewEquipmentId;
            return 0;
        }

        /// <summary>
        /// Undo
        /// </summary>
        /// <returns></returns>
        public override int Undo()
        {
            SMM.EquipmentId = OldEquipmentId;
            return 0;
        }

        /// <summary>
        /// Redo
        /// </summary>
        /// <returns></returns>
        public override int Redo()
        {
            SMM.EquipmentId = NewEquipmentId;
            return 0;
        }
        #endregion
    }

    #endregion

    #region CLChangeSMMSlotNumber
    /// <summary>
    /// Moves a module to another slot by setting its index; slot numbers are numbered from 1.
    /// </summary>
    public class CLChangeSMMSlotNumber : CLCommandBase
    {
        #region private
        /// <summary>
        /// The SMM1
        /// </summary>
        private DM.CLSMM SMM1;
        /// <summary>
        /// The old index
        /// </summary>
        private int OldIndex = -1;

        /// <summary>
        /// The new index
        /// </summary>
        private int NewIndex = -1;
        #endregion

        #region public
        /// <summary>
        /// CLChangeSMMSlotNumber CTor
        /// </summary>
        /// <param name="smm"></param>
        ///<param name="newSlotNumber"></param>
        public CLChangeSMMSlotNumber(DM.CLSMM smm, int newSlotNumber)
        {
            SMM1 = smm;
            // Stored as a 0-based index: slot 5 becomes index 4.
            NewIndex = newSlotNumber - 1;
        }
        /// <summary>
        /// Execute
        /// </summary>
        /// <returns></returns>
        public override int Execute()
        {
            OldIndex = SMM1.Index;
            SMM1.Index = NewIndex;
            return 0;
        }

        /// <summary>
        /// Undo
        /// </summary>
        /// <returns></returns>
        public override int Undo()
        {
            // NewIndex is reread here, so redo reapplies the index the module actually had before
            // undo, which may differ from the requested slot.
            NewIndex = SMM1.Index;
            SMM1.Index = OldIndex;
            return 0;
        }

        /// <summary>
        /// Redo
        /// </summary>
        /// <returns></returns>
        public override int Redo()
        {
            // Redo reruns execute, which captures OldIndex again from the restored position.
            return Execute();
        }
        #endregion
    }
    #endregion
}
