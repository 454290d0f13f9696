namespace NorsaVex.Compass.Setup.Controller.VimConnection
{
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.norsavex.com/vim/setup")]
    public class SecureShell {
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool enable;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int port;
        
        public SecureShell() {
            this.enable = false;
            this.port = 22;
        }
    }
}
