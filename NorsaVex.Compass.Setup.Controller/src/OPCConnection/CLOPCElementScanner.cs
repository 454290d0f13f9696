/*
 * Scans an OPC server for racks and their modules and creates them in the plant model through
 * controller commands. ExecuteFunction clears old errors and runs ScanForElements, which browses
 * the root for "CI*" branches and passes them to CreatePlant. CreatePlant reads each branch's
 * LAN_A IP address, sorts the branches by it and creates one rack per branch. Each rack that is
 * actually created then has its device info read by ReadVC6000, its four slots probed and
 * described, and its modules created. Cancellation is checked between steps, and errors are
 * collected through AddError instead of being thrown.
 */
using System;
using System.Collections;
using System.Diagnostics;
using NorsaVex.Common.OPCClient6000;
using NorsaVex.Compass.Setup.Controller.Commander.Commands;
using NorsaVex.Compass.Setup.DataModel;
using log4net;
using Opc.Da;
using NorsaVex.Compass.Plugin;


namespace NorsaVex.Compass.Setup.Controller.OPCConnection
{
    /// <summary>
    /// Browses an OPC server for racks and their modules and adds them to the plant model through
    /// commands.
    /// </summary>
    public class CLOPCElementScanner : CLOPCElementBase
    {
        /// <summary>
        /// CreatePlant ignores the bool a handler returns.
        /// </summary>
        public delegate bool RackFoundEventHandler(CLOPCElementScanner rackScanner, CLVC6000 vc6000);

        /// <summary>
        /// Raised once per created rack whose device info read and connection check succeeded,
        /// whatever the module scan returned.
        /// </summary>
        public event RackFoundEventHandler OnRackFound;


        public CLOPCElementScanner(CLOPCServer opcServer) : base(opcServer, false)
	    {
        }

        public CLOPCElementScanner(CLOPCServer opcServer, IStatusBarService statusBarService) : base(opcServer, statusBarService, false)
        {
        }

        /// <summary>
        /// Null when the element is not a CLOPCServer, which ScanForElements reports as a missing
        /// connection.
        /// </summary>
        public CLOPCServer OPCServer
        {
            get { return _Element as CLOPCServer; }
        }

        /// <summary>
        /// The threaded entry point runs the same work as the direct one.
        /// </summary>
        protected override void ExecuteThread()
        {
            ExecuteFunction();
        }

        protected override void ExecuteFunction()
        {
            ClearErrors();
            ScanForElements();
        }

        private class OPCItem6000Sorter : IComparer
        {
            #region IComparer Member

            /// <summary>
            /// Sorts by the string read value; null values compare lowest.
            /// </summary>
            public int Compare(object x, object y)
            {
                OPCItem6000 item1 = x as OPCItem6000;
                OPCItem6000 item2 = y as OPCItem6000;
                // A read value that is not a string counts as null here, and string.Compare places
                // null before any string.
                string s1 = item1.ReadValue as string;
                string s2 = item2.ReadValue as string;
                return string.Compare(s1, s2, StringComparison.InvariantCultureIgnoreCase);
            }

            #endregion
        }

        /// <summary>
        /// Per-slot state collected across the three slot passes. Being a struct, it must be
        /// written back to the hashtable after each change.
        /// </summary>
        struct SlotInfo
        {
            public int SlotNumber;
            public OPCItem6000 EquipmentIdItem; 

            public string EquipmentId;
            public string ApplicationID;
            public string HardwareVersion;
        }

        private void ScanForElements()
        {
            CLOPCServer opcServer = OPCServer;
            // A missing server address is reported immediately and completion is still signalled.
            if (opcServer == null || opcServer.OPCServer == string.Empty)
            {
                AddError(opcServer, EOPCXMLError.NoOpcServerConnection);
                OnCompleted();
                return;
            }

            Connect(opcServer);

            // here we can take a long enough time for execution
            try
            {
                OPCItem6000Collection ciBranch;
                // Only root children matching "CI*" are taken as rack branches.
                OPCItem6000 itemRoot = _OPCClient.GetRoot();
                _OPCClient.BrowseBranch(itemRoot, "CI*", out ciBranch);
                // The return on cancel still passes through the finally block, so OnCompleted
                // runs.
                if (IsCanceled)
                    return;

                CreatePlant(ciBranch);
            }
            catch(OPCClient6000Exception opcEx)
            {
                AddError (opcServer, opcEx.ExceptionCode);
            }
            catch (Exception ex)
            {
                AddError(opcServer, EnumOPCClientException.UnknownError);
                ErrorHandler.GetInstance().Error("Error while scanning", ex);
            } 
            finally
            {
                OnCompleted();
            }
        }

        private void CreatePlant(OPCItem6000Collection ciList)
        {
            UpdateStatusText(CLTextRepository.Instance.GetText("StatusText.Scan.CreatePlant"));
            // step 1: Create a copy of the ciList with the Equipment ID to find all the racks

            OPCItem6000Collection equipIdList = new OPCItem6000Collection();
            foreach (OPCItem6000 i in ciList)
            {
                equipIdList.Add(new OPCItem6000(i.ItemUrl + "/DEVICE INFO/Equipment ID"));
            }
            // Empty browse result: nothing to create.
            if (equipIdList.Count == 0)
                return;

            OPCItem6000Collection rackList = new OPCItem6000Collection();
            foreach (OPCItem6000 i in ciList)
            {
                OPCItem6000 it = new OPCItem6000(i.ItemUrl + "/LAN_A/IP_address");
                // UserTag keeps the originating CI branch item, so the rack can be recovered after
                // sorting.
                it.UserTag = i;
                rackList.Add(it);
            }

            try
            {
                // All IP addresses are read in one synchronous call; if it fails, the whole plant
                // creation stops with only a debug log entry.
                _OPCClient.ReadItemlistSync(rackList, false);
            }
            catch (Exception ex)
            {
                ErrorHandler.GetInstance().Debug("Error reading rack info", ex);
                return;
            }
            // sorting the rackList by IP address
            ArrayList sl = new ArrayList(rackList);
            sl.Sort(new OPCItem6000Sorter());

            foreach (object o in sl)
            {
                // The CI branch item is recovered from UserTag, and its ItemName is passed to the
                // rack creation command.
                OPCItem6000 item = ((OPCItem6000)o).UserTag as OPCItem6000;
                CLCreateVC6000Command cmd = new CLCreateVC6000Command(OPCServer, CLTextRepository.Instance.GetTextDelegated("DefaultVC6000Name"), item.ItemName);
                CLController.Instance.Commander.ExecuteCommandControled(cmd);

                // A rack is read only if the command actually created it.
                if (cmd.CreatedVC6000 != null)
                {
                    if (IsCanceled)
                        return;

                    // Modules are read, and the rack event raised, only when the rack's device
                    // info and connection check succeed.
                    if (ReadVC6000(item, cmd.CreatedVC6000))
                    {
                        ReadSMMList(item, cmd.CreatedVC6000);

                        if (OnRackFound != null)
                            OnRackFound(this, cmd.CreatedVC6000);
                    }
                }
            }
        }

        private void ReadCallback(object Group, object Request, ItemValueResult[] Items)
        {
        }

        /// <summary>
        /// Reads the application id, equipment id and release number in one call and copies them
        /// into the rack's parameters. It then checks the device connection and returns false on a
        /// failed read or a connection error.
        /// </summary>
        private bool ReadVC6000(OPCItem6000 vc6000Item, CLVC6000 vc6000)
        {
            OPCItem6000Collection infoList = new OPCItem6000Collection();

            UpdateStatusText(CLTextRepository.Instance.GetTextFormatString("StatusText.Scan.LoadVc6000", vc6000.NodeName));

            OPCItem6000 appId = new OPCItem6000(vc6000Item.ItemUrl + "/DEVICE INFO/Application ID");
            OPCItem6000 equipId = new OPCItem6000(vc6000Item.ItemUrl + "/DEVICE INFO/Equipment ID");
            OPCItem6000 release = new OPCItem6000(vc6000Item.ItemUrl + "/DEVICE INFO/Release no.");

            infoList.Add(appId);
            infoList.Add(equipId);
            infoList.Add(release);

            try
            {
                _OPCClient.ReadItemlistSync(infoList, false);
            }
            catch (Exception ex)
            {
                ErrorHandler.GetInstance().Debug("Error reading rack info", ex);
                return false;
            }

            // SetVC6000Value skips any parameter that the list returns as null.
            SetVC6000Value(vc6000.ParameterList[EVC6000ParameterNames.ApplicationID], appId);
            SetVC6000Value(vc6000.ParameterList[EVC6000ParameterNames.EquipmentId], equipId);
            SetVC6000Value(vc6000.ParameterList[EVC6000ParameterNames.ReleaseNo], release);

            string msg;
            // The connection check comes after the values are stored, so a rack reported as
            // failing still keeps the values read.
            EOPCXMLError err = CheckDeviceConnection(vc6000, true, out msg);
            if (err != EOPCXMLError.NoError)
            {
                AddError(vc6000, err, msg);
                return false;
            }

            return true;
        }

        private void SetVC6000Value(CLParameterBase pb, OPCItem6000 source)
        {
            if (pb != null)
            {
                // A null ReadValue from a failed read is passed on as an empty string with its
                // quality bits.
                pb.SetOPCValue(pb.OPCUrl, 0, Convert.ToString(source.ReadValue), source.QualityBits);
                pb.TransferOPCValue(true);
            }
        }

        /// <summary>
        /// Stops at the first failing step, and checks cancellation once more before any module is
        /// created.
        /// </summary>
        private bool ReadSMMList(OPCItem6000 vc6000Item, CLVC6000 vc6000)
        {
            Hashtable smmList = new Hashtable();
            if (!ReadRackInfoList(vc6000Item, smmList))
                return false;

            if (!ReadSMMListInfo(smmList))
                return false;

            if (IsCanceled)
                return false;

            return CreateSMMList(vc6000, smmList);
        }

        private bool ReadRackInfoList(OPCItem6000 vc6000Item, Hashtable smmList)
        {
            OPCItem6000Collection col = new OPCItem6000Collection();

            // A rack is probed for exactly four slots, numbered 1 to 4; the hashtable keys are 0
            // to 3.
            for (int i = 0; i < 4; i++)
            {
                OPCItem6000 idItem = new OPCItem6000(vc6000Item.ItemUrl + "/RACK_INFO/Slot" + (i + 1));
                col.Add(idItem);

                SlotInfo smm = new SlotInfo();
                smm.SlotNumber = i + 1;
                smm.EquipmentIdItem = idItem;

                // The table is keyed by the int values 0 to 3; ReadSMMListInfo and CreateSMMList
                // read it with the same keys.
                smmList.Add(i, smm);
            }

            try
            {
                // All four slot items are read in a single call; a failure discards the whole
                // rack's slot scan.
                _OPCClient.ReadItemlistSync(col, false);
            }
            catch (Exception ex)
            {
                ErrorHandler.GetInstance().Debug("Error reading rack info", ex);
                return false;
            }

            for (int i = 0; i < 4; i++)
            {
                SlotInfo smm = (SlotInfo)smmList[i];
                // Slots with bad quality keep a null EquipmentId and are skipped later.
                if (smm.EquipmentIdItem.QualityBits == opc_quality_bits.OPC_QUALITY_GOOD)
                {
                    smm.EquipmentId = smm.EquipmentIdItem.ReadValue.ToString();
                    // SlotInfo is a struct, so the modified copy must be stored back into the
                    // table.
                    smmList[i] = smm;
                }
            }

            return true;
        }

        /// <summary>
        /// Always returns true; failed reads show up only as NoSMMAvailable errors on the element.
        /// </summary>
        private bool ReadSMMListInfo(Hashtable smmList)
        {
            for (int i = 0; i < 4; i++)
            {
                SlotInfo smm = (SlotInfo)smmList[i];
                // Slots left with a null or empty equipment id after the probe are skipped.
                if (smm.EquipmentId != null && smm.EquipmentId != string.Empty)
                {
                    string str;
                    // The application id and the hardware version are both looked up by the slot's
                    // equipment id.
                    EOPCXMLError err = ReadApplicationID(smm.EquipmentId, out str);
                    if (err != EOPCXMLError.NoError)
                        AddError(_Element, EOPCXMLError.NoSMMAvailable);
                    // The value is stored even after an error, so ApplicationID may be null or
                    // empty; CreateSMMList skips such slots.
                    smm.ApplicationID = str;

                    err = ReadHardwareVersion(smm.EquipmentId, out str);
                    if (err != EOPCXMLError.NoError)
                        AddError(_Element, EOPCXMLError.NoSMMAvailable);
                    smm.HardwareVersion = str;

                    smmList[i] = smm;
                }
            }

            return true;
        }

        private bool CreateSMMList(CLVC6000 vc6000, Hashtable smmList)
        {
            for (int i = 0; i < 4; i++)
            {
                SlotInfo smm = (SlotInfo)smmList[i];
                // Only slots whose application ID could be read are created as modules.
                if (!string.IsNullOrEmpty(smm.ApplicationID))
                {
                    // The command gets the 1-based slot number, while the table key is 0-based.
                    int slot = i + 1;
                    CLCreateSMMCommand cmd = new CLCreateSMMCommand(
                        vc6000, CLTextRepository.Instance.GetText("DefaultSMMName"),
                        slot, smm.ApplicationID, smm.EquipmentId, smm.HardwareVersion);
                    UpdateStatusText(CLTextRepository.Instance.GetTextFormatString("StatusText.Scan.LoadSMM", smm.ApplicationID, slot));
                    CLController.Instance.Commander.ExecuteCommandControled(cmd);
                    // Cancellation is checked after each module, so modules created before the
                    // cancel remain.
                    if (IsCanceled)
                        return false;
                }
            }

            return true;
        }
    }
}
