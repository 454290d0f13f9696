namespace NorsaVex.Compass.Setup.Controller.VimConnection
{
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.norsavex.com/vim/setup")]
    public class Linear {
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double offset;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double scaling;
        
        public Linear() {
            this.offset = 0d;
            this.scaling = 1d;
        }
    }
}
