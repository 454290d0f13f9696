namespace NorsaVex.Compass.WebServiceDef.PlotServer {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/plot")]
    public class SpectrumLimits {
        
        private float[] highHighField;
        
        private float[] highField;
        
        private float[] lowField;
        
        private float[] lowLowField;
        
        private float[] refField;
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public float[] highHigh {
            get {
                return this.highHighField;
            }
            set {
                this.highHighField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public float[] high {
            get {
                return this.highField;
            }
            set {
                this.highField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public float[] low {
            get {
                return this.lowField;
            }
            set {
                this.lowField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public float[] lowLow {
            get {
                return this.lowLowField;
            }
            set {
                this.lowLowField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public float[] @ref {
            get {
                return this.refField;
            }
            set {
                this.refField = value;
            }
        }
    }
}
