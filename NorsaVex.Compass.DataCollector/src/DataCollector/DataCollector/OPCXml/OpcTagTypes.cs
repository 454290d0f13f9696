using System;
using NorsaVex.Compass.OpcXmlClientLib.XMLService;

namespace NorsaVex.Compass.WebServiceDef
{
    /// <summary>
    /// One OPC item the client watches: its node key (also the client item handle), the OPC item
    /// name, the device serial (group name) and the OPC server it lives on.
    /// </summary>
    public class OPCMeasTag
    {
        public string NodeKey;
        public string OpcTag;
        public string Serial;
        public string Servername;
        public Type dataType;
        public float Deadband;
        public int OpdateRate;
    }

    /// <summary>
    /// An alarm tag: the state tag (OpcTag) plus the optional danger/alert high/low limit tags,
    /// each cached under the node key plus its own extension.
    /// </summary>
    public class OPCAlarmTag : OPCMeasTag
    {
        public string Alarm;
        public bool EnableState;
        public string DHTag;
        public string AHTag;
        public string DLTag;
        public string ALTag;
        public string OKextension = "/OK";
        public string DHextension = "/DH";
        public string AHextension = "/AH";
        public string DLextension = "/DL";
        public string ALextension = "/AL";
    }

    public class OPCMeasValue
    {
        public string NodeKey;
        public string OpcTag;
        public double Value;
        public bool Updated;
    }

    public class OPCMeasValueEx : OPCMeasValue
    {
        public DateTime Time;
        public OPCQuality Quality;
        public System.Xml.XmlQualifiedName ResultId;
    }

    public class OPCAlarmValueEx
    {
        public string NodeKey;
        public OPCMeasValueEx Value;
        public OPCMeasValueEx DHValue;
        public OPCMeasValueEx AHValue;
        public OPCMeasValueEx ALValue;
        public OPCMeasValueEx DLValue;
    }
}
