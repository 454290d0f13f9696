namespace NorsaVex.Compass.Setup.Controller.VimConnection
{
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.norsavex.com/vim/setup")]
    public class Sensitivity {
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string text;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double scaling;
        
        public Sensitivity() {
            this.text = "";
            this.scaling = 1d;
        }
    }
}
