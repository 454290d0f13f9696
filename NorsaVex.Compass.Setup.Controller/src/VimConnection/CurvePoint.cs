namespace NorsaVex.Compass.Setup.Controller.VimConnection
{
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.norsavex.com/vim/setup")]
    public class CurvePoint {
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double value;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double output;
        
        public CurvePoint() {
            this.value = 0d;
            this.output = 0d;
        }
    }
}
