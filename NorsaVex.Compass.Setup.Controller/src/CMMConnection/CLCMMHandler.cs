/*
 * Writes the configuration of one CMM, held in _CMM, into a CLCMMConfig stream. OutputCMM opens
 * the output, adds the header tags and then emits four sections in a fixed order: device
 * descriptors, the MoD node-key table, the machine monitors and the system outputs. Each section
 * walks the CMM's machines, their channels and their measurements, and skips inactive or hidden
 * items. Per-measurement and per-machine blocks are written by the measurement and machine handler
 * classes. The stream keeps shared state between sections: object IDs from FindIdOfObject and the
 * SystemOutputBlockId set at the start, which OutputSystemOutputs reads at the end.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using log4net;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.XmlTransmitter;
using NorsaVex.Compass.Setup.Controller;
using NorsaVex.Compass.Setup.DataModel.PacketFiles;

namespace NorsaVex.Compass.Setup.Controller.CMMConnection
{
    /// <summary>
    /// This class handles the output of the CMM configuration.
    /// </summary>
    public class CLCMMHandler
    {
        #region Fields

        /// <summary>
        /// The CMM whose elements every output method walks; the parameterless constructor leaves
        /// it null, so CMM must be assigned before any Output method runs.
        /// </summary>
        protected CLCMM _CMM = null;

        #endregion

        #region Constructor

        /// <summary>
        /// Binds the handler to the CMM it will write.
        /// </summary>
        public CLCMMHandler(CLCMM member)
		{
            _CMM = member;
		}

        /// <summary>
        /// Leaves _CMM null; assign the CMM property before calling any output method.
        /// </summary>
        public CLCMMHandler()
        {

        }

        #endregion

        #region Properties

        public CLCMM CMM
        {
            get { return _CMM; }
            set { _CMM = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Writes the whole CMM configuration. StartCMMOutput and EndCMMOutput bracket everything
        /// else, and the sections follow in a fixed order, so the stream has a single root.
        /// </summary>
        public void OutputCMM(CLCMMConfig stream)
        {
            stream.StartCMMOutput();
            // The version in this comment is the version of the assembly that contains this
            // handler class.
            stream.AddComment(String.Format("Config file was generated with Compass6000Setup {0}", this.GetType().Assembly.GetName().Version.ToString()));
            
            // The system output block is the CMM object
            stream.SystemOutputBlockId = stream.FindIdOfObject(_CMM);

            // The doubled backslashes in the literal become single ones; for example, data model
            // "D", plant "P" and CMM "C" give "CMM 'D\P\C'".
            stream.AddTag("Alias", String.Format("CMM '{0}\\{1}\\{2}'", _CMM.DataModel.NodeName, _CMM.Plant.NodeName, _CMM.NodeName));

            // A missing SetupVersion parameter is read as 0.
            int setupVersion = (_CMM.ParameterList[ECMMParameterNames.SetupVersion] == null ? 0 : _CMM.ParameterList[ECMMParameterNames.SetupVersion].I);

            // Zero or negative versions only add an error to the stream; output continues and the
            // SetupVersion tag below still carries that value.
            if (setupVersion <= 0)
            {
                stream.AddError("Invalid setup version");
            }
            stream.AddTag("SetupVersion", setupVersion.ToString());
            stream.AddTag("EnableSoE", "true");
            stream.AddParameter(_CMM, ECMMParameterNames.TimeResolution, "TimeResolution");
            stream.AddParameter(_CMM, ECMMParameterNames.TimeAccuracy, "TimeAccuracy");

            OutputDeviceDescriptorBlocks(stream);
            OutputMoDTable(stream);
            OutputMachineMonitors(stream);
            OutputSystemOutputs(stream);

            stream.EndCMMOutput();
        }

        /// <summary>
        /// Writes one descriptor per device that feeds this CMM. Devices that have nothing to
        /// contribute, default modules, and modules that are neither SMM nor VIM are skipped, which
        /// can leave an empty DeviceDescriptors tag.
        /// </summary>
        public void OutputDeviceDescriptorBlocks(CLCMMConfig stream)
        {
            stream.StartTag("DeviceDescriptors");
            foreach (CLModule module in this.GetCMMDevices(CMM))
            {
                if (HasSystemInputs(stream, module) && !module.IsDefault)
                {
                    if (module is CLSMM)
                    {
                        OutputSMMDescriptorBlock(stream, module as CLSMM);
                    }
                    else if (module is CLVim)
                    {
                        OutputVimDescriptorBlock(stream, module as CLVim);
                    }
                }
            }
            stream.EndTag(); // DeviceDescriptors
        }

        /// <summary>
        /// Collects the distinct modules this CMM uses, in order of first appearance. A module
        /// counts if a machine's SM reference parameter points to it or if it owns one of the
        /// machine's channels. ArrayList.Contains stops duplicates; with no machines the result is
        /// an empty array.
        /// </summary>
        private CLModule[] GetCMMDevices(CLCMM cmm)
        {
            ArrayList list = new ArrayList();
            // Null entries in the machine list are skipped; inactive machines are still scanned
            // here, and HasSystemInputs filters them out later.
            foreach (CLMachine machine in cmm.ElementList)
            {
                if (machine != null)
                {
                    CLReferenceParameter reference = machine.ParameterList[EOtherParameterNames.SM] as CLReferenceParameter;
                    if (reference != null && reference.Reference is CLModule && !list.Contains(reference.Reference))
                    {
                        list.Add(reference.Reference as CLModule);
                    }
                    foreach (CLElementBase element in machine.ElementList)
                    {
                        CLChannel channel = element as CLChannel;
                        if (channel != null)
                        {
                            CLModule device = channel.Owner as CLModule;
                            if (device != null && !list.Contains(device))
                            {
                                list.Add(device);
                            }
                        }
                    }
                }
            }
            // ToArray with the element type returns a typed CLModule array instead of object[].
            return (CLModule[])list.ToArray(typeof(CLModule));
        }

        /// <summary>
        /// Writes an SMDescriptor block. It assumes the SMM sits inside a VC6000, which sits inside
        /// an OPC server, and it reads addresses and IDs from that chain.
        /// </summary>
        private void OutputSMMDescriptorBlock(CLCMMConfig stream, CLSMM smm)
        {
            // Get the OPC Server and VC6000
            CLOPCServer server = smm.Owner.Owner as CLOPCServer;
            // The SMM's direct owner is taken as the VC6000 and that owner's owner as the OPC
            // server.
            CLVC6000 vc6000    = smm.Owner as CLVC6000;

            // Get parameters
            string serverAddress = server.ParameterList.Contents(EOPCServerParameterNames.IPAddress, null);
            // The count depends on the VC6000's NTP settings; the SMM argument is only checked for
            // null.
            int ntpServerCount   = CountNtpServers(vc6000, smm);
            // Despite its name, slot holds the SMM's EquipmentId and is written as SM_EquipmentID,
            // while the rack slot comes from LinRackSlot on the next line.
            string slot          = smm.ParameterList.Contents(ESMMParameterNames.EquipmentId, null);
            string smmSlot       = smm.ParameterList.Contents(ESMMParameterNames.LinRackSlot, null);
            string equipID       = vc6000.ParameterList.Contents(EVC6000ParameterNames.DeviceNumber, null);
            bool useFast         = UseFastPrimaries(vc6000, smm);
            // Unlike the CMM header, this reads SetupVersion without a null check.
            int setupVersion     = smm.ParameterList[ESMMParameterNames.SetupVersion].I;
            int descID           = stream.FindIdOfObject(smm);

            // Example alias: server "S", VC6000 "V", SMM "M", device number "7", rack slot "3" and
            // application ID "A" give "SM 'S\V\M' [7#3] (A)".
            stream.StartTag("SMDescriptor", "ID", descID.ToString());

            // Output alias
            stream.AddTag("Alias", String.Format("SM '{0}\\{1}\\{2}' [{3}#{4}] ({5})",
                                                 server.NodeName,
                                                 vc6000.NodeName,
                                                 smm.NodeName,
                                                 equipID,
                                                 smmSlot,
                                                 smm.ApplicationId));

            // The SystemInputs and MachineList tags therefore come inside SMDescriptor, before the
            // connection tags that follow.
            OutputSystemInputs(stream, smm, useFast);

            stream.AddTag("OPCServerURL", String.Format(CLCMMConfig.OPCServerUrlFormat, serverAddress));
            stream.AddTag("SM_EquipmentID", slot);
            stream.AddTag("CI_EquipmentID", vc6000.EquipmentId);
            stream.AddTag("IPAddress", vc6000.IPAddress);
            stream.AddTag("NtpServers", ntpServerCount.ToString());
            stream.AddTag("SmmSlot", smmSlot);
            stream.AddTag("SetupVersion", setupVersion.ToString());

            stream.EndTag(); // SMDescriptor
        }

        /// <summary>
        /// Returns 0 unless NtpEnable exists, is displayed and is true. Otherwise it returns the
        /// number of the highest server slot that is filled: if servers 1 and 3 are set and 2 is
        /// empty, it returns 3.
        /// </summary>
        private int CountNtpServers(CLElementBase ci, CLElementBase smm)
        {
            if (ci == null || smm == null || ci.ParameterList[EVC6000ParameterNames.NtpEnable] == null ||
                !ci.ParameterList[EVC6000ParameterNames.NtpEnable].IsDisplayed ||
                !ci.ParameterList[EVC6000ParameterNames.NtpEnable].B)
                return 0;

            if (!string.IsNullOrEmpty(ci.ParameterList.Contents(EVC6000ParameterNames.NtpServer3, null)))
                return 3;

            if (!string.IsNullOrEmpty(ci.ParameterList.Contents(EVC6000ParameterNames.NtpServer2, null)))
                return 2;

            if (!string.IsNullOrEmpty(ci.ParameterList.Contents(EVC6000ParameterNames.NtpServer1, null)))
                return 1;

            return 0;
        }

        /// <summary>
        /// Writes a VimDescriptor block. It needs four parameters; if any of them is missing, it
        /// writes only the bare tag and an error.
        /// </summary>
        private void OutputVimDescriptorBlock(CLCMMConfig stream, CLVim vim)
        {
            CLPlant plant = vim.Plant;

            int descId = stream.FindIdOfObject(vim);

            CLParameterBase paramEQ     = vim.ParameterList[EVimParameterNames.EquipmentID];
            CLParameterBase paramIP     = vim.ParameterList[EVimParameterNames.IPAddress];
            CLParameterBase paramSetup  = vim.ParameterList[EVimParameterNames.SetupVersion];
            CLParameterBase paramNTPSta = vim.ParameterList[EVimParameterNames.NTPStatus];

            // The VIM is passed as both arguments, so NtpEnable and the server entries are read
            // from the VIM's own parameter list.
            int ntpServerCount = CountNtpServers(vim, vim);

            if (paramEQ == null || paramIP == null || paramSetup == null || paramNTPSta == null)
            {
                // AddTag is used here instead of StartTag, so the placeholder descriptor keeps its
                // ID but has no children, and no EndTag is needed.
                stream.AddTag("VimDescriptor", "ID", descId.ToString());
                stream.AddError(String.Format("Necessary parameters for VI-6080 '{0}' missing", vim.NodeName));
            }
            else
            {
                stream.StartTag("VimDescriptor", "ID", descId.ToString());
                stream.AddTag("Alias", String.Format("VI '{0}' [{1}] ({2})",
                                                     vim.NodeName,
                                                     paramIP.Val,
                                                     paramEQ.Val));

                // VIM inputs always use fast primaries; the fast-primary conditions are checked
                // only for SMMs.
                OutputSystemInputs(stream, vim, true);

                stream.AddTag("IPAddress", paramIP.Val);
                stream.AddTag("NtpServers", ntpServerCount.ToString());
                stream.AddTag("SetupVersion", paramSetup.Val);
                // The position fields give the packet positions of the OPC tags behind the
                // setup-version and NTP-status parameters.
                stream.AddTag("SetupVersionPosition", paramSetup.OPCTag.PacketID.PacketPosition.ToString());
                stream.AddTag("NTPStatusPosition", paramNTPSta.OPCTag.PacketID.PacketPosition.ToString());

                stream.EndTag(); // VimDescriptor
            }
        }

        /// <summary>
        /// Builds the MoD node-key table. It first collects an item for each reportable quantity
        /// and then writes one NodeKeyItem per item inside MoDNodeKeyTable, whose PollInterval
        /// attribute comes from the CMM.
        /// </summary>
        public void OutputMoDTable(CLCMMConfig stream)
        {
            // Make a structure that holds Foundation ParamID, NodeKey and MachineKey for each mod quantity.
            List<modItem> toBeOutput = new List<modItem>();

            stream.StartTag("MoDNodeKeyTable", "PollInterval", this.CMM.ParameterList.Contents(ECMMParameterNames.PollInterval, null));
            foreach (CLMachine machine in CMM.ElementList)
            {
                // A lot of shortcuts are taken here, assuming that the structure is correct. This function
                // masks theses structures on purpose (Machine-Channel-Measurement) since a more correct
                // output would either extend on lot on that structure or add it to the resources.
                // The first variant at least would be desireable, because the setup software could then
                // change its layout.
                
                // Check if the machine is active
                if (machine != null && machine.Active && !machine.IsDefault)
                {
                    // Unlike the other walks, this one also skips default machines.
                    foreach (CLElementBase element in machine.ElementList)
                    {
                        if (element is CLChannel)
                        {
                            CLChannel chan = element as CLChannel;
                            // Here we check if a channel is active
                            if (chan.Active)
                            {
                                // No imex here!
                                if (chan.Visible && (!chan.IsImexChannel))
                                {
                                    // Primary Trend and Diagram
                                    foreach (CLPrimaryMeasurement prim in chan.ElementList)
                                    {
                                        if (prim != null)
                                        {
                                            // A primary measurement is listed only if it is
                                            // active, visible in resources and visible in the
                                            // hierarchy.
                                            if (prim.Active && prim.ResVisible && prim.HierVisible)
                                            {
                                                toBeOutput.Add(new modItem(stream.FindIdOfObject(prim), prim.NodeKey, machine.NodeKey));
                                            }
                                        }
                                    }
                                    // Machine States
                                    foreach (CLMachineState state in chan.MachineStateList)
                                    {
                                        if (state != null)
                                        {
                                            foreach (CLAdaptedMeasurement adapMeas in state.ElementList)
                                            {
                                                if (adapMeas == null) { continue; }
                                                if (!adapMeas.Active) { continue; }
                                                if (!adapMeas.Visible) { continue; }

                                                // The Attention Period time needs the same structure as the primary measurement
                                                if (adapMeas.MeasurementKind == EMeasurementKind.AttentionTime ||
                                                    adapMeas.MeasurementKind == EMeasurementKind.SecondaryOscillationTime ||
                                                    adapMeas.MeasurementKind == EMeasurementKind.AlarmSuppressionTime)
                                                {
                                                    // These kinds use their own object ID and node key.
                                                    toBeOutput.Add(new modItem(stream.FindIdOfObject(adapMeas), adapMeas.NodeKey, machine.NodeKey));
                                                } // "Measurement period is measured on the Trip Multiply measurement
                                                else if (adapMeas.MeasurementKind == EMeasurementKind.MeasurementPeriodTime)
                                                {
                                                    // The ID comes from the owner of the period
                                                    // measurement, but the node key stays the adapted
                                                    // measurement's own key.
                                                    toBeOutput.Add(new modItem(stream.FindIdOfObject(adapMeas.Owner as IMember), adapMeas.NodeKey, machine.NodeKey));
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // With no items collected, MoDNodeKeyTable is written with its PollInterval attribute
            // and no children.
            if (toBeOutput.Count > 0)
            {
                foreach (modItem item in toBeOutput)
                {
                    Hashtable attributes = new Hashtable
                    {
                        {"ItemID", item.ID.ToString()},
                        {"NodeKey", item.NK},
                        {"MachineKey", item.MK}
                    };
                    stream.AddTag("NodeKeyItem", attributes);
                }
            }

            stream.EndTag(); // MoDNodeKeyTable
        }

        /// <summary>
        /// Returns true on the first sign that the device feeds an active machine. That is either a
        /// machine whose SM reference is the device, even without measurements, or an active,
        /// visible, non-imex channel owned by the device that has a visible primary measurement or
        /// an AttentionTime or SecondaryOscillationTime adapted measurement.
        /// </summary>
        private bool HasSystemInputs(CLCMMConfig stream, CLModule device)
        {
            foreach (CLMachine m in CMM.ElementList)
            {
                if (m == null)
                {
                    continue;
                }
                if (!m.Active)
                {
                    continue;
                }

                CLReferenceParameter referenceParameter = m.ParameterList[EOtherParameterNames.SM] as CLReferenceParameter;
                // Reference equality with the device decides the match.
                if (referenceParameter != null && referenceParameter.Reference == device)
                {
                    return true;
                }

                foreach (CLElementBase ele in m.ElementList)
                {
                    if (!(ele is CLChannel))
                    {
                        continue;
                    }

                    CLChannel channel = ele as CLChannel;
                    if (channel.Owner != device)
                    {
                        continue;
                    }

                    if (!channel.Active || !channel.Visible || channel.IsImexChannel)
                    {
                        continue;
                    }

                    // Elements are tested with "as", so items that are not primary measurements
                    // are skipped.
                    foreach (Object item in channel.ElementList)
                    {
                        CLPrimaryMeasurement meas = item as CLPrimaryMeasurement;
                        if (meas != null)
                        {
                            if (!meas.Active || !meas.ResVisible)
                            {
                                continue;
                            }

                            if (!meas.HierVisible)
                            {
                                continue;
                            }

                            return true;
                        }
                    }

                    foreach (CLMachineState state in channel.MachineStateList)
                    {
                        if (state == null)
                        {
                            continue;
                        }
                        foreach (CLAdaptedMeasurement adapMeas in state.ElementList)
                        {
                            if (adapMeas == null)
                            {
                                continue;
                            }
                            if (!adapMeas.Active)
                            {
                                continue;
                            }
                            if (!adapMeas.Visible)
                            {
                                continue;
                            }

                            // Only these two adapted kinds count here; AlarmSuppressionTime alone
                            // does not make a device qualify.
                            if (adapMeas.MeasurementKind == EMeasurementKind.AttentionTime ||
                                adapMeas.MeasurementKind == EMeasurementKind.SecondaryOscillationTime)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Fast primaries need three things: the VC6000's EnhancedSampling lookup must be displayed
        /// and true, FastPrimaries must be transferred, and the SMM's FastPrimarySamplesPerIRC must
        /// be transferred. Any missing parameter gives false.
        /// </summary>
        public static bool UseFastPrimaries(CLVC6000 vc, CLSMM smm)
        {
            CLLookupParameter P4D57 = vc.ParameterList[EVC6000ParameterNames.EnhancedSampling] as CLLookupParameter;
            if (P4D57 == null || !P4D57.IsDisplayed || !P4D57.B)
            {
                return false;
            }

            CLParameterBase P5DB6 = vc.ParameterList[EVC6000ParameterNames.FastPrimaries];
            if (P5DB6 == null || !P5DB6.IsTransferred)
            {
                return false;
            }

            CLParameterBase P5E00 = smm.ParameterList[ESMMParameterNames.FastPrimarySamplesPerIRC];
            if (P5E00 == null || !P5E00.IsTransferred)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes the SystemInputs block for one device, then a MachineList of the machines that
        /// contributed a block. The inputs come from the SMM reference measurement, overall primary
        /// measurements and adapted state measurements, all taken from channels owned by the
        /// device.
        /// </summary>
        public void OutputSystemInputs(CLCMMConfig stream, CLModule device, bool useFast)
        {
            stream.StartTag("SystemInputs");
            bool outputReferenceBlock = false; // An output block needs to exist for a complete vector calculation -> if one or more blocks are missing a dummy block is output
            List<string> activeMachines = new List<string>(); // List of active machines. All inactive machines need to be excluded from the monitors
            // outputReferenceBlock lives outside this loop, so at most one SMM reference block is
            // written across all machines.
            foreach (CLMachine m in CMM.ElementList)
            {
                if (m == null)
                    continue;
                if (m.Active == false)
                    continue;

                if (device is CLSMM)
                {
                    CLSMM smm = device as CLSMM;
                    // A reference block is considered only if the SMM has at least one of these
                    // six states enabled.
                    if (smm.IsStateEnabled((int)EMteState.TransientST) ||
                        smm.IsStateEnabled((int)EMteState.IPWRST) ||
                        smm.IsStateEnabled((int)EMteState.IRTSWRST) ||
                        smm.IsStateEnabled((int)EMteState.IPWRDead) ||
                        smm.IsStateEnabled((int)EMteState.IPWRWiring) ||
                        smm.IsStateEnabled((int)EMteState.IPWRCalibration))
                    {
                        CLPrimaryMeasurement meas = CLMachineHandler.FindMSMeasurement(m);
                        if (meas != null)
                        {
                            // The double negation means the measurement's owner's owner must be
                            // this device.
                            if (!(meas.Owner.Owner != device))
                            {
                                if (!outputReferenceBlock)
                                {
                                    CLPrimaryMeasurementHandler handler = new CLPrimaryMeasurementHandler(meas);
                                    handler.OutputSMInputBlock(stream, useFast);
                                    outputReferenceBlock = true;
                                    if (!activeMachines.Contains(m.NodeKey))
                                    {
                                        activeMachines.Add(m.NodeKey);
                                    }
                                }
                            }
                        }
                    }
                }

                foreach (CLElementBase ele in m.ElementList)
                {
                    if (ele is CLChannel)
                    {
                        CLChannel channel = ele as CLChannel;
                        if (channel.Active == false)
                            continue;
                        if (channel.Visible == false)
                            continue;
                        if (channel.IsImexChannel)
                            continue;
                        if (channel.Owner != device)
                            continue;
                        foreach (Object item in channel.ElementList)
                        {
                            CLPrimaryMeasurement meas = item as CLPrimaryMeasurement;
                            if (meas != null)
                            {
                                if (meas.Active == false)
                                    continue;
                                if (meas.ResVisible == false)
                                    continue;
                                if (meas.HierVisible == false)
                                    continue;
                                // Only Overall and OverallVelocity primaries become input blocks
                                // here; the device type decides between the VIM and SM block
                                // formats.
                                if (meas.MeasurementKind == EMeasurementKind.Overall || meas.MeasurementKind == EMeasurementKind.OverallVelocity)
                                {
                                    CLPrimaryMeasurementHandler primHandler = new CLPrimaryMeasurementHandler(meas);
                                    if (device is CLVim)
                                    {
                                        primHandler.OutputVimInputBlock(stream);
                                    }
                                    else
                                    {
                                        primHandler.OutputSMInputBlock(stream, useFast);
                                    }
                                    if (!activeMachines.Contains(m.NodeKey))
                                    {
                                        activeMachines.Add(m.NodeKey);
                                    }
                                }
                            }
                        }

                        foreach (CLMachineState state in channel.MachineStateList)
                        {
                            if (state == null)
                            {
                                continue;
                            }
                            // Variable to test if the machine state has a reference block
                            CLAdaptedMeasurement refMeas = null;
                            // First check if there is a reference block and keep it
                            foreach (CLAdaptedMeasurement adapMeas in state.ElementList)
                            {
                                if (adapMeas == null) continue;
                                if (!adapMeas.Active) continue;
                                if (!adapMeas.Visible) continue;

                                if (adapMeas.MeasurementKind == EMeasurementKind.MeasurementPeriodTime &&
                                    adapMeas.MeasurementFlags(EMeasurementFlags.Flag16))
                                {
                                    refMeas = adapMeas;
                                    break;
                                }
                            }
                            if (refMeas != null)
                            {
                                CLAdaptedMeasurementHandler amh = new CLAdaptedMeasurementHandler(refMeas);
                                amh.OutputSystemInputBlock(stream);
                                if (!activeMachines.Contains(m.NodeKey))
                                {
                                    activeMachines.Add(m.NodeKey);
                                }
                            }

                            // Second. Output the remaining blocks
                            foreach (CLAdaptedMeasurement adapMeas in state.ElementList)
                            {
                                if (adapMeas == null) continue;
                                if (!adapMeas.Active) continue;
                                if (!adapMeas.Visible) continue;

                                if (adapMeas.MeasurementKind == EMeasurementKind.AttentionTime ||
                                    adapMeas.MeasurementKind == EMeasurementKind.SecondaryOscillationTime ||
                                    adapMeas.MeasurementKind == EMeasurementKind.AlarmSuppressionTime)
                                {
                                    CLAdaptedMeasurementHandler amh = new CLAdaptedMeasurementHandler(adapMeas);
                                    amh.OutputSystemInputBlock(stream);
                                    if (!activeMachines.Contains(m.NodeKey))
                                    {
                                        activeMachines.Add(m.NodeKey);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            stream.EndTag(); // SystemInputs
            // MachineList is written after SystemInputs closes and only when at least one machine
            // contributed a block. It lists each node key once, in the order the machines first
            // contributed.
            if (activeMachines.Count > 0)
            {
                stream.StartTag("MachineList");
                foreach (string mk in activeMachines)
                {
                    stream.AddTag("NodeKey", mk);
                }
                stream.EndTag(); // MachineList
            }
        }

        /// <summary>
        /// Delegates to CLMachineHandler for each non-null, active machine. Default machines are
        /// not filtered out here.
        /// </summary>
        public void OutputMachineMonitors(CLCMMConfig stream)
        {
            // MachineMonitors
            stream.StartTag("MachineMonitors");

            foreach (CLMachine m in CMM.ElementList)
            {
                if (m == null)
                    continue;
                if (m.Active == false)
                    continue;
                CLMachineHandler machine = new CLMachineHandler(m);
                machine.OutputMachineMonitor(stream);
            }

            stream.EndTag(); // MachineMonitors
        }

        /// <summary>
        /// Writes the CompassOutput block: FIFO limits, save counts, timers, the web service path,
        /// server and database names, the active machines and the requester ID.
        /// </summary>
        public void OutputSystemOutputs(CLCMMConfig stream)
        {
            stream.StartTag("SystemOutputs");
            // SystemOutputBlockId is the CMM's object ID, which OutputCMM set before any section
            // was written.
            stream.StartTag("CompassOutput", "ID", stream.SystemOutputBlockId.ToString());
            
            // FIFO
            stream.StartTag("FIFO");
            stream.AddParameter(this._CMM, ECMMParameterNames.MaxRecordsFIFO, "MaxCount");
            stream.AddParameter(this._CMM, ECMMParameterNames.AlarmRecordsFIFO, "AlarmFillLevel", 1.0);
            stream.EndTag(); // FIFO

            // MaximumCounts
            stream.AddParameter(this._CMM, ECMMParameterNames.MaxTrendSaveCount, "MaxSaveCountScalar", true, null);
            stream.AddParameter(this._CMM, ECMMParameterNames.MaxWaveformSaveCount, "MaxSaveCountArray", true, null);
            stream.AddParameter(this._CMM, ECMMParameterNames.MaxAlarmSaveCount, "MaxSaveCountAlarm", true, null);

            // Tracking period
            stream.AddParameter(this._CMM, ECMMParameterNames.TrackingPeriodRaw, "TriggerTimerInterval", 1000.0 /* Compass needs milliseconds */, true, null);

            // XmlTransmitter endpoint
            CLParameterBase endpoint = this._CMM.ParameterList[ECMMParameterNames.CompassVibrationMonitoringBackendEndpoint];
            if (endpoint != null)
            {
                // The configured endpoint is written with a leading slash; for example, "api"
                // becomes "/api".
                stream.AddTag("WebService", "/" + endpoint.Val);
            }
            else
            {
                // Legacy
                stream.AddTag("WebService", CLController.Instance.CVMBackendDir.Replace("/cmmServer", ""));
            }
            
            // Server name
            stream.AddTag("Server", _CMM.Plant.DataModel.NodeName);

            // Export-Import name (database name)
            stream.AddTag("Database", _CMM.Plant.DatabaseName);

            // Machine list
            stream.StartTag("MachineList");
            // This list holds every non-null active machine, even ones that contributed no input
            // blocks.
            foreach (CLMachine m in CMM.ElementList)
            {
                if (m == null)
                    continue;
                if (m.Active == false)
                    continue;
                stream.AddTag("NodeKey", m.NodeKey);
            }
            stream.EndTag(); // MachineList

            stream.AddTag("RequesterID", _CMM.NodeId.ToString());

            stream.AddParameter(this._CMM, ECMMParameterNames.KeepAliveInterval, "KeepAliveInterval", 1000.0, true, null);
            stream.AddParameter(this._CMM, ECMMParameterNames.WebServiceTimeout, "WebServiceTimeout", 1000.0, true, null);
            // ScheduledExecution is written only when the SessionStateTimeout parameter's boolean
            // value is true.
            if (this._CMM.ParameterList[ECMMParameterNames.SessionStateTimeout].B)
            {
                stream.AddParameter(this._CMM, ECMMParameterNames.ScheduledExecution, "ScheduledExecution");
            }
            stream.EndTag();// CompassOutput
            stream.EndTag();// SystemOutputs
        }

        // A structure that holds Foundation ParamID, NodeKey and MachineKey for each mod quantity.
        private class modItem
        {
            /// <summary>
            /// ID comes from FindIdOfObject, so for MeasurementPeriodTime items it is the owner's
            /// ID while NK is still the adapted measurement's key.
            /// </summary>
            public int ID;
            public string NK;
            public string MK;
            
            public modItem(int id, string nk, string mk)
            {
                ID = id;
                NK = nk;
                MK = mk;
            }
        }

        #endregion

        #region Statics

        /// <summary>
        /// A single named logger shared by all handler instances.
        /// </summary>
        internal static readonly ILog TraceLogger = LogManager.GetLogger("CMMConfig");

        #endregion
    }
}
