namespace NorsaVex.Compass.Setup.Controller.VimConnection
{
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.norsavex.com/vim/setup")]
    public class Device {
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string equipmentID;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string firmwareVersion;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string hardwareRevision;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string macAddress;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string materialNumber;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string serialNumber;
        
        public Device() {
            this.equipmentID = "0";
            this.firmwareVersion = "0";
            this.hardwareRevision = "0";
            this.macAddress = "00:00:00:00:00:00";
            this.materialNumber = "0";
            this.serialNumber = "0";
        }
    }
}
