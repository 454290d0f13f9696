namespace NorsaVex.Compass.Setup.Controller.VimConnection
{
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.norsavex.com/vim/setup")]
    public class NetworkTimeProtocol {
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool enable;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string server1;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string server2;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string server3;
        
        public NetworkTimeProtocol() {
            this.enable = false;
            this.server1 = "";
            this.server2 = "";
            this.server3 = "";
        }
    }
}
