namespace NorsaVex.Compass.Setup.Controller.VimConnection
{
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.norsavex.com/vim/setup")]
    public class Network {
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ipAddress;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string netmask;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string gateway;
        
        public Network() {
            this.ipAddress = "192.168.0.2";
            this.netmask = "255.255.255.0";
            this.gateway = "0.0.0.0";
        }
    }
}
