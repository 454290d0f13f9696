namespace NorsaVex.Compass.Setup.Controller.VimConnection
{
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.norsavex.com/vim/setup")]
    public class AuxiliaryVibrationChannel : AuxiliaryChannel {
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Unit unit;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Limits limits;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Sensor sensor;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Sensitivity sensitivity;
        
        [System.Xml.Serialization.XmlArrayAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Xml.Serialization.XmlArrayItemAttribute("curvePoint", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=false)]
        public CurvePoint[] curveSetting;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Range range;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public ChannelType channelType;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public Detector detector;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double reference;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double deadband;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double updateRate;
        
        public AuxiliaryVibrationChannel() {
            this.channelType = ChannelType.none;
            this.detector = Detector.rms;
            this.reference = 0d;
            this.deadband = 0d;
            this.updateRate = 1d;
        }
    }
}
