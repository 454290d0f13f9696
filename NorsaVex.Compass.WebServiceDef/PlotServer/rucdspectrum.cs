namespace NorsaVex.Compass.WebServiceDef.PlotServer {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute("rucd-spectrum", Namespace="http://norsavex.com/plot")]
    public class rucdspectrum {
        
        private double timeField;
        
        private int speedIntervalNoField;
        
        private float[] valueField;
        
        public double Time {
            get {
                return this.timeField;
            }
            set {
                this.timeField = value;
            }
        }
        
        public int speedIntervalNo {
            get {
                return this.speedIntervalNoField;
            }
            set {
                this.speedIntervalNoField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public float[] Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }
}
