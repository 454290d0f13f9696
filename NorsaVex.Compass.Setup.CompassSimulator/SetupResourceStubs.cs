using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.Collections;
using NorsaVex.Compass.CommonDataModel;

namespace NorsaVex.Compass.Setup.CompassSimulator
{
    [GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace = "http://norsavex.com/setup")]
    public class SMMResource
    {

        private string standardModuleField;

        private string serialNumberField;

        private int sMMNodeIdField;

        private int slotNumberField;

        private FreezeValue freezeField;

        private ModbusSlaveAddress modbusAddressField;

        private ModbusLayoutData[] modbusLayoutField;

        private int startRegField;

        private int endRegField;

        private double rDBGroupMeasTimeField;

        private double rDBGroupTimeOutField;

        private Band rDBGroupBandWidthField;

        private int defaultAssocTriggerField;

        private int setupVersionField;

        private string hardwareVersionField;

        [IgnoreDataMember]
        [XmlIgnore]
        public GenParameter[] GenericParameters { get; set; }

        public void AddGenericParameter(GenParameter parameter)
        {
            var arrList = GenericParameters != null ? new List<GenParameter>(GenericParameters) : new List<GenParameter>();
            arrList.Add(parameter);
            GenericParameters = arrList.ToArray();
        }

        public string StandardModule
        {
            get
            {
                return this.standardModuleField;
            }
            set
            {
                this.standardModuleField = value;
            }
        }

        public string SerialNumber
        {
            get
            {
                return this.serialNumberField;
            }
            set
            {
                this.serialNumberField = value;
            }
        }

        public int SMMNodeId
        {
            get
            {
                return this.sMMNodeIdField;
            }
            set
            {
                this.sMMNodeIdField = value;
            }
        }

        public int SlotNumber
        {
            get
            {
                return this.slotNumberField;
            }
            set
            {
                this.slotNumberField = value;
            }
        }

        public FreezeValue Freeze
        {
            get
            {
                return this.freezeField;
            }
            set
            {
                this.freezeField = value;
            }
        }

        public ModbusSlaveAddress ModbusAddress
        {
            get
            {
                return this.modbusAddressField;
            }
            set
            {
                this.modbusAddressField = value;
            }
        }

        public ModbusLayoutData[] ModbusLayout
        {
            get
            {
                return this.modbusLayoutField;
            }
            set
            {
                this.modbusLayoutField = value;
            }
        }

        public int StartReg
        {
            get
            {
                return this.startRegField;
            }
            set
            {
                this.startRegField = value;
            }
        }

        public int EndReg
        {
            get
            {
                return this.endRegField;
            }
            set
            {
                this.endRegField = value;
            }
        }

        public double RDBGroupMeasTime
        {
            get
            {
                return this.rDBGroupMeasTimeField;
            }
            set
            {
                this.rDBGroupMeasTimeField = value;
            }
        }

        public double RDBGroupTimeOut
        {
            get
            {
                return this.rDBGroupTimeOutField;
            }
            set
            {
                this.rDBGroupTimeOutField = value;
            }
        }

        public Band RDBGroupBandWidth
        {
            get
            {
                return this.rDBGroupBandWidthField;
            }
            set
            {
                this.rDBGroupBandWidthField = value;
            }
        }

        public int DefaultAssocTrigger
        {
            get
            {
                return this.defaultAssocTriggerField;
            }
            set
            {
                this.defaultAssocTriggerField = value;
            }
        }

        public int SetupVersion
        {
            get
            {
                return setupVersionField;
            }
            set
            {
                setupVersionField = value;
            }
        }

        public string HardwareVersion
        {
            get
            {
                return hardwareVersionField;
            }
            set
            {
                hardwareVersionField = value;
            }
        }
    }

    [GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace = "http://norsavex.com/setup")]
    public class VIMResource
    {

        private int vIMNodeIdField;

        private string vIMNameField;

        private int resGroupIdField;

        private int setupVersionField;

        private GenParameter[] genericField;

        private SetupStatus stateField;

        [IgnoreDataMember]
        [XmlIgnore]
        public GenParameter[] GenericParameters { get; set; }

        [IgnoreDataMember]
        [XmlIgnore]
        public ChannelResource[] ChannelList { get; set; }

        public void AddChannel(ChannelResource resource)
        {
            var arrList = ChannelList != null ? new List<ChannelResource>(ChannelList) : new List<ChannelResource>();
            arrList.Add(resource);
            ChannelList = arrList.ToArray();
        }

        public void AddGenericParameter(GenParameter parameter)
        {
            var arrList = GenericParameters != null ? new List<GenParameter>(GenericParameters) : new List<GenParameter>();
            arrList.Add(parameter);
            GenericParameters = arrList.ToArray();
        }

        public int VIMNodeId
        {
            get
            {
                return this.vIMNodeIdField;
            }
            set
            {
                this.vIMNodeIdField = value;
            }
        }

        public string VIMName
        {
            get
            {
                return this.vIMNameField;
            }
            set
            {
                this.vIMNameField = value;
            }
        }

        public int ResGroupId
        {
            get
            {
                return this.resGroupIdField;
            }
            set
            {
                this.resGroupIdField = value;
            }
        }

        public int SetupVersion
        {
            get
            {
                return setupVersionField;
            }
            set
            {
                setupVersionField = value;
            }
        }

        public GenParameter[] Generic
        {
            get
            {
                return genericField;
            }
            set
            {
                genericField = value;
            }
        }

        public SetupStatus State
        {
            get
            {
                return stateField;
            }
            set
            {
                stateField = value;
            }
        }
    }

    [GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace = "http://norsavex.com/setup")]
    public class ImexResource
    {

        private int imexNodeIdField;

        private string imexNameField;

        private int resGroupIdField;

        private int setupVersionField;

        private GenParameter[] genericField;

        private SetupStatus stateField;

        [IgnoreDataMember]
        [XmlIgnore]
        public GenParameter[] GenericParameters { get; set; }

        [IgnoreDataMember]
        [XmlIgnore]
        public ChannelResource[] ChannelList { get; set; }

        public void AddChannel(ChannelResource resource)
        {
            var arrList = ChannelList != null ? new List<ChannelResource>(ChannelList) : new List<ChannelResource>();
            arrList.Add(resource);
            ChannelList = arrList.ToArray();
        }

        public void AddGenericParameter(GenParameter parameter)
        {
            var arrList = GenericParameters != null ? new List<GenParameter>(GenericParameters) : new List<GenParameter>();
            arrList.Add(parameter);
            GenericParameters = arrList.ToArray();
        }

        public int ImexNodeId
        {
            get
            {
                return this.imexNodeIdField;
            }
            set
            {
                this.imexNodeIdField = value;
            }
        }

        public string ImexName
        {
            get
            {
                return this.imexNameField;
            }
            set
            {
                this.imexNameField = value;
            }
        }

        public int ResGroupId
        {
            get
            {
                return this.resGroupIdField;
            }
            set
            {
                this.resGroupIdField = value;
            }
        }

        public int SetupVersion
        {
            get
            {
                return setupVersionField;
            }
            set
            {
                setupVersionField = value;
            }
        }

        public GenParameter[] Generic
        {
            get
            {
                return genericField;
            }
            set
            {
                genericField = value;
            }
        }

        public SetupStatus State
        {
            get
            {
                return stateField;
            }
            set
            {
                stateField = value;
            }
        }
    }

    [GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace = "http://norsavex.com/setup")]
    public class MachineStateSetup
    {

        private int machineIdField;

        private MachineStateRow[] rowDefinitionsField;

        private SetupStatus stateField;

        [IgnoreDataMember]
        [XmlIgnore]
        public GenParameter[] GenericParameters { get; set; }

        public int MachineId
        {
            get
            {
                return this.machineIdField;
            }
            set
            {
                this.machineIdField = value;
            }
        }

        public MachineStateRow[] RowDefinitions
        {
            get
            {
                return rowDefinitionsField;
            }
            set
            {
                rowDefinitionsField = value;
            }
        }

        public SetupStatus State
        {
            get
            {
                return stateField;
            }
            set
            {
                stateField = value;
            }
        }
    }

    [GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace = "http://norsavex.com/setup")]
    public class CMMSetup
    {

        private int cMMIdField;

        private float keepAliveIntervalField;

        private float storageIntervalField;

        private int scalarValuesRequestField;

        private int alarmValuesRequestField;

        private int arrayValuesRequestField;

        private int inputBufferSizeField;

        private int outputBufferSizeField;

        private float inputBufferAlarmLimitField;

        private float outputBufferAlarmLimitField;

        private float webserviceTimeoutField;

        private int setupVersionField;

        private MachineResource[] machineListField;

        private SetupStatus stateField;

        [IgnoreDataMember]
        [XmlIgnore]
        public GenParameter[] GenericParameters { get; set; }

        public int CMMId
        {
            get
            {
                return this.cMMIdField;
            }
            set
            {
                this.cMMIdField = value;
            }
        }

        public float KeepAliveInterval
        {
            get
            {
                return this.keepAliveIntervalField;
            }
            set
            {
                this.keepAliveIntervalField = value;
            }
        }

        public float StorageInterval
        {
            get
            {
                return this.storageIntervalField;
            }
            set
            {
                this.storageIntervalField = value;
            }
        }

        public int ScalarValuesRequest
        {
            get
            {
                return this.scalarValuesRequestField;
            }
            set
            {
                this.scalarValuesRequestField = value;
            }
        }

        public int AlarmValuesRequest
        {
            get
            {
                return this.alarmValuesRequestField;
            }
            set
            {
                this.alarmValuesRequestField = value;
            }
        }

        public int ArrayValuesRequest
        {
            get
            {
                return this.arrayValuesRequestField;
            }
            set
            {
                this.arrayValuesRequestField = value;
            }
        }

        public int InputBufferSize
        {
            get
            {
                return this.inputBufferSizeField;
            }
            set
            {
                this.inputBufferSizeField = value;
            }
        }

        public int OutputBufferSize
        {
            get
            {
                return this.outputBufferSizeField;
            }
            set
            {
                this.outputBufferSizeField = value;
            }
        }

        public float InputBufferAlarmLimit
        {
            get
            {
                return this.inputBufferAlarmLimitField;
            }
            set
            {
                this.inputBufferAlarmLimitField = value;
            }
        }

        public float OutputBufferAlarmLimit
        {
            get
            {
                return this.outputBufferAlarmLimitField;
            }
            set
            {
                this.outputBufferAlarmLimitField = value;
            }
        }

        public float WebserviceTimeout
        {
            get
            {
                return this.webserviceTimeoutField;
            }
            set
            {
                this.webserviceTimeoutField = value;
            }
        }

        public int SetupVersion
        {
            get
            {
                return setupVersionField;
            }
            set
            {
                setupVersionField = value;
            }
        }

        public MachineResource[] MachineList
        {
            get
            {
                return machineListField;
            }
            set
            {
                machineListField = value;
            }
        }

        public SetupStatus State
        {
            get
            {
                return stateField;
            }
            set
            {
                stateField = value;
            }
        }
    }

    [XmlIncludeAttribute(typeof(VC6000SetupEx))]
    [GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace = "http://norsavex.com/setup")]
    public class VC6000Setup
    {

        private CommunicationType comTypeField;

        private NetworkSetup lanAField;

        private NetworkSetup lanBField;

        private SerialSetup rS232Field;

        private SerialSetup rS485Field;

        private string oPCServerURLField;

        private string cIAppIDField;

        private string cISerialField;

        private int setupVersionField;

        private int oPCServerIdField;

        private SMMResource[] sMMListField;

        private string hardwareVersionField;

        private SetupStatus stateField;

        [IgnoreDataMember]
        [XmlIgnore]
        public GenParameter[] GenericRackParameters { get; set; }

        public CommunicationType ComType
        {
            get
            {
                return this.comTypeField;
            }
            set
            {
                this.comTypeField = value;
            }
        }

        public NetworkSetup LanA
        {
            get
            {
                return this.lanAField;
            }
            set
            {
                this.lanAField = value;
            }
        }

        public NetworkSetup LanB
        {
            get
            {
                return this.lanBField;
            }
            set
            {
                this.lanBField = value;
            }
        }

        public SerialSetup RS232
        {
            get
            {
                return this.rS232Field;
            }
            set
            {
                this.rS232Field = value;
            }
        }

        public SerialSetup RS485
        {
            get
            {
                return this.rS485Field;
            }
            set
            {
                this.rS485Field = value;
            }
        }

        public string OPCServerURL
        {
            get
            {
                return this.oPCServerURLField;
            }
            set
            {
                this.oPCServerURLField = value;
            }
        }

        public string CIAppID
        {
            get
            {
                return this.cIAppIDField;
            }
            set
            {
                this.cIAppIDField = value;
            }
        }

        public string CISerial
        {
            get
            {
                return this.cISerialField;
            }
            set
            {
                this.cISerialField = value;
            }
        }

        public int SetupVersion
        {
            get
            {
                return setupVersionField;
            }
            set
            {
                setupVersionField = value;
            }
        }

        public int OPCServerId
        {
            get
            {
                return this.oPCServerIdField;
            }
            set
            {
                this.oPCServerIdField = value;
            }
        }

        public SMMResource[] SMMList
        {
            get
            {
                return sMMListField;
            }
            set
            {
                sMMListField = value;
            }
        }

        public string HardwareVersion
        {
            get
            {
                return hardwareVersionField;
            }
            set
            {
                hardwareVersionField = value;
            }
        }

        public SetupStatus State
        {
            get
            {
                return stateField;
            }
            set
            {
                stateField = value;
            }
        }
    }

    [GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace = "http://norsavex.com/setup")]
    public class VC6000SetupEx : VC6000Setup
    {
        private GenParameter[] allGenericField;

        public VC6000SetupEx()
        {
        }

        public VC6000SetupEx(VC6000Setup basic)
        {
            Type t = basic.GetType();
            System.Reflection.PropertyInfo[] pl = t.GetProperties();
            foreach (System.Reflection.PropertyInfo pi in pl)
            {
                if (pi.CanWrite)
                    pi.SetValue(this, pi.GetValue(basic, null), null);
            }
            AllGeneric = GetAllGenericParameters();
        }

        public GenParameter[] GetAllGenericParameters()
        {
            List<GenParameter> genericParameters = new List<GenParameter>();
            if (GenericRackParameters != null)
                genericParameters.AddRange(GenericRackParameters);
            if (SMMList != null)
            {
                foreach (var sr in SMMList)
                {
                    if (sr.GenericParameters != null)
                        genericParameters.AddRange(sr.GenericParameters);
                }
            }
            return genericParameters.ToArray();
        }

        public void Restore(int rackId)
        {
            if (AllGeneric != null)
            {
                List<GenParameter> genericParameters = new List<GenParameter>();
                foreach (var gp in AllGeneric)
                {
                    if (gp.NodeId == rackId)
                        genericParameters.Add(gp);
                    if (SMMList != null)
                    {
                        foreach (var sr in SMMList)
                        {
                            if (sr.SMMNodeId == gp.NodeId)
                                sr.AddGenericParameter(gp);
                        }
                    }
                }
                GenericRackParameters = genericParameters.ToArray();
            }
        }

        public void AddToAllGenericParameters(ArrayList parameters)
        {
            if (this.allGenericField != null)
                parameters.AddRange(this.allGenericField);
            this.allGenericField = (GenParameter[])parameters.ToArray(typeof(GenParameter));
        }

        public GenParameter[] AllGeneric
        {
            get
            {
                return this.allGenericField;
            }
            set
            {
                this.allGenericField = value;
            }
        }
    }

    [GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace = "http://norsavex.com/setup")]
    public class GenParameter
    {

        private int parameterIdField;

        private string nodeTypeField;

        private string nodeKeyField;

        private string nameField;

        private string valueField;

        private SetupStatus stateField;

        public override bool Equals(object obj)
        {
            GenParameter gen = obj as GenParameter;
            if (gen == null) return false;
            return gen.NodeKey == NodeKey && gen.Name == Name;
        }

        public int NodeId { get { return new NodeKey(NodeKey).NodeId; } }

        public int MachineState { get { return new NodeKey(NodeKey).MachineState; } }

        public int SetupNo { get { return new NodeKey(NodeKey).SetupNo; } }

        public int ParameterId
        {
            get
            {
                return this.parameterIdField;
            }
            set
            {
                this.parameterIdField = value;
            }
        }

        public string NodeType
        {
            get
            {
                return this.nodeTypeField;
            }
            set
            {
                this.nodeTypeField = value;
            }
        }

        public string NodeKey
        {
            get
            {
                return this.nodeKeyField;
            }
            set
            {
                this.nodeKeyField = value;
            }
        }

        public string Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }

        public string Value
        {
            get
            {
                return this.valueField;
            }
            set
            {
                this.valueField = value;
            }
        }

        public SetupStatus State
        {
            get
            {
                return stateField;
            }
            set
            {
                stateField = value;
            }
        }
        public static int MsPrimary = 8;
    }

    public class GenericParameterChanges
    {
        private ArrayList newParameters = new ArrayList();
        private ArrayList orgParameters = new ArrayList();

        public GenericParameterChanges(ArrayList newParams, ArrayList orgParams)
        {
            newParameters.AddRange(newParams);
            orgParameters.AddRange(orgParams);
        }

        public bool DetectParameterChanges(ArrayList allParameters, ArrayList changesList)
        {
            bool changes = false;
            allParameters.Clear();
            foreach (GenParameter newParameter in newParameters)
            {
                GenParameter orgParameter = null;
                foreach (GenParameter op in orgParameters)
                {
                    if (newParameter.Equals(op))
                    {
                        orgParameter = op;
                    }
                }
                if (orgParameter != null)
                {
                    orgParameters.Remove(orgParameter);
                    newParameter.ParameterId = orgParameter.ParameterId;
                    if (newParameter.Value != orgParameter.Value &&
                        (!string.IsNullOrEmpty(newParameter.Value) || !string.IsNullOrEmpty(orgParameter.Value)))
                    {
                        changes = true;
                        newParameter.State = SetupStatus.Modified;
                        changesList.Add(string.Format("Parameter {0} (ID={1} Changed)", newParameter.Name, newParameter.ParameterId));
                        changesList.Add(string.Format(" --> {0} -> {1} )", orgParameter.Value, newParameter.Value));
                    }
                    else
                    {
                        newParameter.State = SetupStatus.Unchanged;
                    }
                }
                else
                {
                    changes = true;
                    newParameter.State = SetupStatus.New;
                }
            }
            allParameters.AddRange(newParameters);
            if (orgParameters.Count > 0)
            {
                changes = true;
                foreach (GenParameter op in orgParameters)
                {
                    op.State = SetupStatus.Deleted;
                }
                allParameters.AddRange(orgParameters);
            }

            return changes;
        }
    }


    [XmlIncludeAttribute(typeof(autospectrum))]
    [XmlIncludeAttribute(typeof(cpb6))]
    [XmlIncludeAttribute(typeof(cpb23))]
    [XmlIncludeAttribute(typeof(cpb70))]
    [XmlIncludeAttribute(typeof(sed))]
    [XmlIncludeAttribute(typeof(svs))]
    [XmlIncludeAttribute(typeof(dut))]
    [XmlIncludeAttribute(typeof(tf))]
    [XmlIncludeAttribute(typeof(cep))]
    [XmlIncludeAttribute(typeof(seg))]
    [GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace = "http://norsavex.com/setup")]
    public class ArrayMeasurementSetup : MeasurementSetup
    {
        private int machineStateField;

        private int logPeriodField;

        private SpectrumLimitSetup limitsField;

        private float deadbandRelField;

        public override string Digest
        {
            get
            {
                return string.Format("//{0}/{1}/{2}({3})", ChannelId, MachineState, SetupNumber, Measname);
            }
        }

        public int MachineState
        {
            get
            {
                return this.machineStateField;
            }
            set
            {
                this.machineStateField = value;
            }
        }

        public int LogPeriod
        {
            get
            {
                return this.logPeriodField;
            }
            set
            {
                this.logPeriodField = value;
            }
        }

        public SpectrumLimitSetup Limits
        {
            get
            {
                return this.limitsField;
            }
            set
            {
                this.limitsField = value;
            }
        }

        public float DeadbandRel
        {
            get
            {
                return this.deadbandRelField;
            }
            set
            {
                this.deadbandRelField = value;
            }
        }
    }
}
