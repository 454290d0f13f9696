namespace NorsaVex.Compass.WebServiceDef.PlotServer {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/plot")]
    public class ScalarLimits {
        
        private float lowLowField;
        
        private float lowField;
        
        private float refField;
        
        private float highField;
        
        private float highHighField;
        
        public float lowLow {
            get {
                return this.lowLowField;
            }
            set {
                this.lowLowField = value;
            }
        }
        
        public float low {
            get {
                return this.lowField;
            }
            set {
                this.lowField = value;
            }
        }
        
        public float @ref {
            get {
                return this.refField;
            }
            set {
                this.refField = value;
            }
        }
        
        public float high {
            get {
                return this.highField;
            }
            set {
                this.highField = value;
            }
        }
        
        public float highHigh {
            get {
                return this.highHighField;
            }
            set {
                this.highHighField = value;
            }
        }
    }
}
