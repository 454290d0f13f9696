/*
 * Models the VC6000 module, whose element list holds SMM modules in four fixed slots, indices 0 to
 * 3. Insert, Move and Remove keep each slot tied to its SMM. The device's SlotNEquipmentId and
 * SlotNAppId parameters (N being the 1-based slot) are linked to the SMM's EquipmentId and
 * ApplicationId through ConnectedParameterChanged, which copies a changed value to its
 * counterpart. Every IP address assignment is checked against the owning Plant. Verify adds
 * duplicate-address, netmask and master-trigger errors to the base checks.
 */
#region
using System;
using System.Collections;
using System.Text.RegularExpressions;
using NorsaVex.Compass.Setup.DataModel.Validation;
using NorsaVex.Compass.Setup.XmlTransmitter;
#endregion

namespace NorsaVex.Compass.Setup.DataModel
{
    [CLXmlNodeName("VC6000")]
    public class CLVC6000 : CLModule, IVerifiable
    {
        /// <summary>
        /// Format strings for the device-side slot parameters. The placeholder is the 1-based slot,
        /// so the SMM at index 2 maps to Slot3AppId and Slot3EquipmentId.
        /// </summary>
        static private string SMMAppId = "Slot{0}AppId";
        static private string SMMEquipmentId = "Slot{0}EquipmentId";

        #region Newly defined class methods
        protected string _IPAddress;
        public CLVC6000()
        {
            Initialize();
        }

        private void Initialize()
        {
        }

        public override string GetXmlName()
        {
            return "VC6000";
        }

        public override bool HasUniqueId()
        {
            return true;
        }

        public override bool HasUniqueName()
        {
            return true;
        }

        [CLParameterNameAttribute("LanAIPAddress")]
        public string IPAddress
        {
            get { return _IPAddress; }
            // If Plant.CheckIPAddress returns a negative result, an empty string is stored instead
            // of the requested address. Without a Plant the value is taken as given.
            set
            {
                string check = value;
                if (null != Plant)
                {
                    if (0 > Plant.CheckIPAddress(this, value))
                    {
                        check = string.Empty;
                    }
                }
                // Only a real change sets _ModifiedFlag and raises OnChanged. SetParameterOf is
                // called for IPAddress in both cases, and before OnChanged when the value changed.
                if (_IPAddress != check)
                {
                    _IPAddress = check;
                    _ModifiedFlag = true;
                    CLParameterNameAttribute.SetParameterOf(this, "IPAddress");
                    OnChanged();
                    return;
                }
                CLParameterNameAttribute.SetParameterOf(this, "IPAddress");
            }
        }

        /// <summary>
        /// Gives every parameter in all the same CLRackbench instance as its CIRackbench, replacing
        /// each reference rather than copying values into it.
        /// </summary>
        protected override void InternalPropagateRackbench(CLRackbench rackbench, ArrayList all)
        {
            foreach (CLParameterBase pb in all)
            {
                pb.CIRackbench = rackbench;
            }
        }

        /// <summary>
        /// Reports only the parameter list's device-modified state. The _ModifiedFlag set by the
        /// IPAddress setter is not consulted here.
        /// </summary>
        public bool IsThisDeviceModified
        {
            get
            {
                if (_ParameterList.IsDeviceModified) return true;
                return false;
            }
        }

        /// <summary>
        /// Returns the 1-based numbers of the empty slots among the first four entries. With SMMs
        /// at indices 0 and 2 the result is {2, 4}; with all four filled it is an empty array.
        /// </summary>
        public int[] FreeSlotNumbers
        {
            get
            {
                ArrayList list = new ArrayList();
                for (int i = 0; i < 4; i++)
                {
                    if (null == ElementList[i])
                    {
                        list.Add(i + 1);
                    }
                }
                int[] result = new int[list.Count];
                list.CopyTo(result);
                return result;
            }
        }

        /// <summary>
        /// Places an SMM in a slot. An index outside 0 to 3 falls back to 0. If that slot is taken,
        /// the first empty slot from 0 upward is used, so index 7 with slot 0 taken and slot 1 free
        /// lands in slot 1. With no free slot the loop leaves index at 4 and the method throws.
        /// Other members go to the base insert with their index unchanged.
        /// </summary>
        public override void Insert(int index, IMember member)
        {
            if (member is CLSMM)
            {
                if ((0 > index) || (3 < index))
                {
                    index = 0;
                }
                if (null != _ElementList[index])
                {
                    for (index = 0; index < 4; index++)
                    {
                        if (null == _ElementList[index])
                        {
                            break;
                        }
                    }
                }
                if (index < 4)
                {
                    base.Insert(index, member);
                    // ConnectParameters builds the slot parameter names from member.Index, so it
                    // runs only after base.Insert has placed the SMM.
                    ConnectParameters(member as CLSMM);
                    (member as CLSMM).PropagateRackbench();
                    return;
                }
                throw new NotImplementedException("No more free space in the SMM list.");
            }
            base.Insert(index, member);
        }

        /// <summary>
        /// Ignores null and hands non-SMM members to the base. An SMM from another owner is removed
        /// there and inserted through Insert, which applies the slot rules and connects its
        /// parameters. An SMM already here is moved with every SMM disconnected first and
        /// reconnected afterwards, because the slot names come from each SMM's index and the move
        /// can shift those indices.
        /// </summary>
        public override void Move(IMember member, int index)
        {
            if (null == member) return;

            if (!(member is CLSMM))
            {
                base.Move(member, index);
                return;
            }
            //Lookup the IList that contains Member;
            IList iList = this.ListOf(member);
            // In this class ListOf returns _ElementList for every CLSMM, so the exception below is
            // reached only if an override of ListOf returns null.
            if (null != iList)
            {
                if (0 > IndexOf(member))
                {
                    if (null != member.Owner)
                    {
                        member.Owner.Remove(member);
                    }
                    Insert(index, member);
                }
                else
                {
                    // first disconnect the parameters
                    foreach (CLElementBase smm in _ElementList)
                    {
                        if (smm is CLSMM)
                        {
                            DisconnectParameters(smm as CLSMM);
                        }
                    }
                    // The disconnect pass above cleared every device-side slot value. The
                    // reconnect pass below refills them from each SMM at its new position.
                    iList.Move(member, index);

                    // now reconnect
                    foreach (CLElementBase smm in _ElementList)
                    {
                        if (smm is CLSMM)
                        {
                            ConnectParameters(smm as CLSMM);
                        }
                    }
                }
            }
            else
            {
                throw new NotImplementedException("This class data type cannot be handled here.");
            }
        }

        /// <summary>
        /// Disconnects before base.Remove, so member.Index still names the slot being vacated. The
        /// slot's device-side values are cleared and its EquipmentId layouts disabled.
        /// </summary>
        public override void Remove(IMember member)
        {
            if (member is CLSMM)
            {
                DisconnectParameters(member as CLSMM);
            }
            base.Remove(member);
        }

        /// <summary>
        /// Links the two parameter pairs of one SMM. For EquipmentId, the device slot's layouts are
        /// enabled and the SMM value is pushed to the slot by calling ConnectedParameterChanged
        /// directly. For ApplicationId the slot is assigned the SMM value outright. A missing side
        /// is skipped. Each call adds one more handler to each present parameter, and each
        /// DisconnectParameters call removes one.
        /// </summary>
        public virtual void ConnectParameters(CLSMM member)
        {
            int id = member.Index + 1;
            string SMMName = string.Format(SMMEquipmentId, id);
            string VC6000Name = "EquipmentId";
            CLParameterBase vc6000Para = this.ParameterList[SMMName];
            CLParameterBase smmPara = member.ParameterList[VC6000Name];
            if (null != vc6000Para)
            {
                vc6000Para.SetAllLayoutsEnable(true);
                vc6000Para.ValueChanged += ConnectedParameterChanged;
            }
            if (null != smmPara)
            {
                smmPara.ValueChanged += ConnectedParameterChanged;
                ConnectedParameterChanged(smmPara, EventArgs.Empty);
            }

            SMMName = string.Format(SMMAppId, id);
            VC6000Name = "ApplicationId";
            vc6000Para = this.ParameterList[SMMName];
            smmPara = member.ParameterList[VC6000Name];
            if (null != vc6000Para)
            {
                vc6000Para.ValueChanged += ConnectedParameterChanged;
            }
            if (null != smmPara)
            {
                // The copy runs from the SMM to the device slot, never the other way.
                if (null != vc6000Para) vc6000Para.Val = smmPara.Val;
                smmPara.ValueChanged += ConnectedParameterChanged;
            }
        }

        /// <summary>
        /// Reverses ConnectParameters for one SMM. The handler is detached before the device slot
        /// is cleared to an empty string, so the clearing is not passed on to the SMM through
        /// ConnectedParameterChanged. SMM-side values are left as they are.
        /// </summary>
        public virtual void DisconnectParameters(CLSMM member)
        {
            int id = member.Index + 1;
            string SMMName = string.Format(SMMEquipmentId, id);
            string VC6000Name = "EquipmentId";
            CLParameterBase vc6000Para = this.ParameterList[SMMName];
            CLParameterBase smmPara = member.ParameterList[VC6000Name];

            if (null != vc6000Para)
            {
                vc6000Para.SetAllLayoutsEnable(false);
                vc6000Para.ValueChanged -= ConnectedParameterChanged;
                vc6000Para.Val = string.Empty;
            }
            if (null != smmPara)
            {
                smmPara.ValueChanged -= ConnectedParameterChanged;
            }

            SMMName = string.Format(SMMAppId, id);
            VC6000Name = "ApplicationId";
            vc6000Para = this.ParameterList[SMMName];
            smmPara = member.ParameterList[VC6000Name];
            if (null != vc6000Para)
            {
                vc6000Para.ValueChanged -= ConnectedParameterChanged;
                vc6000Para.Val = string.Empty;
            }
            if (null != smmPara)
            {
                smmPara.ValueChanged -= ConnectedParameterChanged;
            }
        }

        /// <summary>
        /// these parameters are not really on the VC6000 device but get disrupted during load from setup device
        /// they need to be set manually by taking the value from the SMM-Parameters
        /// </summary>
        public virtual void ConnectParameters()
        {
            CLSMM member = null;
            // Visits only the first four ElementList entries, one per slot, and skips empty
            // entries and entries that are not SMMs.
            for (int i = 0; i < 4; ++i)
            {
                member = ElementList[i] as CLSMM;
                if (null != member)
                {
                    ConnectParameters(member);
                }
            }
        }

        /// <summary>
        /// Runs DisconnectParameters for each SMM in the first four slots, which clears all
        /// device-side slot values.
        /// </summary>
        public virtual void DisconnectParameters()
        {
            CLSMM member = null;
            for (int i = 0; i < 4; ++i)
            {
                member = ElementList[i] as CLSMM;
                if (null != member)
                {
                    DisconnectParameters(member);
                }
            }
        }

        /// <summary>
        /// Finds the counterpart of a changed parameter by its name; a sender that is not a
        /// CLParameterBase is ignored. SMM-side names use the owner's index plus one, so
        /// EquipmentId on the SMM at index 1 maps to Slot2EquipmentId. An owner that is not an SMM,
        /// or whose index lies outside 0 to 3, gets no counterpart. Device-side SlotN names read
        /// the matching parameter of ElementList[N-1]. Any other name leaves the counterpart null,
        /// and nothing is copied.
        /// </summary>
        public virtual void ConnectedParameterChanged(object sender, EventArgs args)
        {
            CLParameterBase parameter = sender as CLParameterBase;
            if (null == parameter) return;
            string changedParameter_Name = parameter.Name;
            string connectedParameterName = null;
            CLParameterBase connectedParameter = null;
            CLSMM smm = null;
            switch (changedParameter_Name)
            {
                case "EquipmentId":
                    smm = parameter.Owner as CLSMM;
                    if ((null != smm) && (0 <= smm.Index) && (3 >= smm.Index))
                    {
                        connectedParameterName = string.Format(SMMEquipmentId, ((parameter.Owner as CLElementBase).Index + 1));
                        connectedParameter = this.ParameterList[connectedParameterName];
                    }
                    break;
                case "Slot1EquipmentId":
                    connectedParameter = (ElementList[0] as CLElementBase).ParameterList["EquipmentId"];
                    break;
                case "Slot2EquipmentId":
                    connectedParameter = (ElementList[1] as CLElementBase).ParameterList["EquipmentId"];
                    break;
                case "Slot3EquipmentId":
                    connectedParameter = (ElementList[2] as CLElementBase).ParameterList["EquipmentId"];
                    break;
                case "Slot4EquipmentId":
                    connectedParameter = (ElementList[3] as CLElementBase).ParameterList["EquipmentId"];
                    break;

                case "ApplicationId":
                    smm = parameter.Owner as CLSMM;
                    if ((null != smm) && (0 <= smm.Index) && (3 >= smm.Index))
                    {
                        connectedParameterName = string.Format(SMMAppId, smm.Index + 1);
                        connectedParameter = this.ParameterList[connectedParameterName];
                    }
                    break;
                case "Slot1AppId":
                    connectedParameter = (ElementList[0] as CLElementBase).ParameterList["ApplicationId"];
                    break;
                case "Slot2AppId":
                    connectedParameter = (ElementList[1] as CLElementBase).ParameterList["ApplicationId"];
                    break;
                case "Slot3AppId":
                    connectedParameter = (ElementList[2] as CLElementBase).ParameterList["ApplicationId"];
                    break;
                case "Slot4AppId":
                    connectedParameter = (ElementList[3] as CLElementBase).ParameterList["ApplicationId"];
                    break;
            }
            if (null != connectedParameter)
            {
                // Copying only when the values differ stops echoes. If setting the counterpart
                // raises its ValueChanged, the call back here finds both values equal and does
                // nothing, so the two handlers do not loop.
                if (connectedParameter.Val != parameter.Val)
                {
                    connectedParameter.Val = parameter.Val;
                }
            }
        }


        #endregion

        #region	CLModule overrides
        public override CLModule Module
        {
            get { return null; }
        }

        public override void CreateReferences()
        {
            EquipmentId = EquipmentId;
            base.CreateReferences();
        }

        /// <summary>
        /// XML objects that are not XLVC6000 are ignored, including the base read. The address goes
        /// through the IPAddress setter, so a conflict reported by Plant stores an empty string. An
        /// empty or missing Host keeps the current value.
        /// </summary>
        public override void ReadFromXmlClass(XLSetupBase member)
        {
            if (!(member is XLVC6000)) return;

            XLVC6000 smmDevice = member as XLVC6000;
            if ((null != smmDevice.IPAddress) && (null != smmDevice.IPAddress.Host) && (0 < smmDevice.IPAddress.Host.Length))
            {
                IPAddress = smmDevice.IPAddress.Host;
            }
            base.ReadFromXmlClass(member);
        }

        /// <summary>
        /// Writes into a new VC6000 child of element, not into element itself. The base content
        /// comes first and the IPAddress child with its Host attribute last; that child is left out
        /// when the address is empty.
        /// </summary>
        public override void SaveToXml(CLXmlElement element)
        {
            CLXmlElement node = element.AppendChild(GetXmlName());
            base.SaveToXml(node);

            if ((null != _IPAddress) && (0 < _IPAddress.Length))
            {
                CLXmlElement parameterNode = node.AppendChild("IPAddress");
                parameterNode.AppendAttribute("Host", _IPAddress);
            }
        }

        /// <summary>
        /// Every SMM belongs to the slot list, and Move relies on this to find an SMM's list.
        /// </summary>
        public override IList ListOf(IMember member)
        {
            if (member is CLSMM)
            {
                return _ElementList;
            }
            return base.ListOf(member);
        }

        public virtual bool SupportsFirmware(string version)
        {
            return base.InternalSupportsVersion(version);
        }

        /// <summary>
        /// Gathers the base messages and the checks below into one list. Returns null, not an empty
        /// array, when there is nothing to report.
        /// </summary>
        public XLMessage[] Verify()
        {
            ArrayList msgs = new ArrayList();

            XLMessage[] result = base.Verify();

            if (null != result)
            {
                msgs.AddRange(result);
            }

            // check duplicate IP-addresses
            if (null != Plant)
            {
                // Uses the same Plant check as the IPAddress setter and is skipped when the module
                // has no Plant. A module without a LanANetmask parameter also skips the netmask
                // check below.
                if (0 > Plant.CheckIPAddress(this, IPAddress))
                {
                    msgs.Add(new XLMessage(XTMessageType.Error, CLTextRepository.Instance.GetTextFormatString("Validate.VC6000.DuplicateAddress")));
                }
            }

            // check netmask
            if (null != ParameterList[EVC6000ParameterNames.LanANetmask])
            {
                string netmask = ParameterList[EVC6000ParameterNames.LanANetmask].Val;
                // Accepts only contiguous masks: one octet from the set 0, 128, 192, 224, 240,
                // 248, 252, 254, 255, with 255 before it and 0 after it, for example
                // 255.255.240.0. The pattern is anchored, so a valid mask inside longer text
                // does not match.
                string expr = @"^((0|1(28|92)|2(24|4(0|8)|5(2|4|5)))\.0\.0\.0|255\.(0|1(28|92)|2(24|4(0|8)|5(2|4|5)))\.0\.0|255\.255\.(0|1(28|92)|2(24|4(0|8)|5(2|4|5)))\.0|255\.255\.255\.(0|1(28|92)|2(24|4(0|8)|5(2|4|5))))$";
                if (!Regex.IsMatch(netmask, expr, RegexOptions.Compiled))
                {
                    msgs.Add(new XLMessage(
                        XTMessageType.Error, CLTextRepository.Instance.GetTextFormatString("Validate.VC6000.Netmask")));
                }
            }

            // check for more than one master trigger configured
            if (1 < CountMasterTriggers())
            {
                // Two or more qualifying channels across all SMMs produce a single error; zero or
                // one passes.
                msgs.Add(new XLMessage(
                    XTMessageType.Error, CLTextRepository.Instance.GetTextFormatString("Validate.Trigger.MultipleMasterTriggers")));
            }


            if (0 != msgs.Count)
            {
                return (XLMessage[])msgs.ToArray(typeof(XLMessage));
            }
            return null;
        }

        /// <summary>
        /// Counts the channels across all SMMs in ElementList whose Socket lookup id is "1B" and
        /// whose MasterTriggerMode lookup id is "Yes". A channel without a MasterTriggerMode
        /// parameter uses the one on its first child element. Null slots and null channels are
        /// skipped. Two such channels in different SMMs give 2, which makes Verify report an error.
        /// </summary>
        public int CountMasterTriggers()
        {
            int num = 0;
            foreach (CLSMM smm in this.ElementList)
            {
                if (null != smm)
                {
                    foreach (CLChannel smmChannel in smm.ElementList)
                    {
                        if (null != smmChannel)
                        {
                            CLLookupParameter pb1 = smmChannel.ParameterList["Socket"] as CLLookupParameter;
                            if ((null != pb1) && ("1B" == pb1.LookupId))
                            {
                                CLLookupParameter pb2 = smmChannel.ParameterList["MasterTriggerMode"] as CLLookupParameter;

                                if ((null == pb2) && (smmChannel.ElementList[0] is CLElementBase))
                                {
                                    pb2 = (smmChannel.ElementList[0] as CLElementBase).ParameterList["MasterTriggerMode"] as CLLookupParameter;
                                }

                                if ((null != pb2) && ("Yes" == pb2.LookupId))
                                {
                                    num++;
                                }
                            }
                        }
                    }
                }
            }
            return num;
        }
        #endregion

        #region Struct for Connected Parameters references
        /// <summary>
        /// Pairs a 1-based slot number with a device parameter name and an SMM parameter name, both
        /// taken from enum value names. The three-argument constructor sets Enable to true.
        /// </summary>
        private struct SParameterListPair
        {
            public int SMMNumber;
            public string VC6000Name;
            public string SMMName;
            public bool Enable;

            public SParameterListPair(int n, System.Enum v, System.Enum s, bool e)
            {
                SMMNumber = n;
                VC6000Name = v.ToString();
                SMMName = s.ToString();
                Enable = e;
            }

            public SParameterListPair(int n, System.Enum v, System.Enum s)
            {
                SMMNumber = n;
                VC6000Name = v.ToString();
                SMMName = s.ToString();
                Enable = true;
            }
        }
        #endregion

        /// <summary>
        /// Holds eight pairs for slots 1 to 4. The EquipmentId pairs have Enable true and the AppId
        /// pairs have Enable false.
        /// </summary>
        private SParameterListPair[] ConnectedParameters = new SParameterListPair[] 
        {
            new SParameterListPair(   
                1                        ,  EVC6000ParameterNames.Slot1EquipmentId,    ESMMParameterNames.EquipmentId),
            new SParameterListPair(   
                2                        ,  EVC6000ParameterNames.Slot2EquipmentId,    ESMMParameterNames.EquipmentId),
           new SParameterListPair(   
                3                        ,  EVC6000ParameterNames.Slot3EquipmentId,    ESMMParameterNames.EquipmentId),
            new SParameterListPair(   
                4                        ,  EVC6000ParameterNames.Slot4EquipmentId,    ESMMParameterNames.EquipmentId),
            
            new SParameterListPair(   
                1                        ,  EVC6000ParameterNames.Slot1AppId,    ESMMParameterNames.ApplicationId, false),
            new SParameterListPair(   
                2                        ,  EVC6000ParameterNames.Slot2AppId,    ESMMParameterNames.ApplicationId, false),
           new SParameterListPair(   
                3                        ,  EVC6000ParameterNames.Slot3AppId,    ESMMParameterNames.ApplicationId, false),
            new SParameterListPair(   
                4                        ,  EVC6000ParameterNames.Slot4AppId,    ESMMParameterNames.ApplicationId, false),
        };
    }

}
