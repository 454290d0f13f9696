namespace NorsaVex.Compass.WebServiceDef.PlotServer {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/plot")]
    public class MstBits {
        
        private bool otherwiseField;
        
        private bool stoppedField;
        
        private bool turningField;
        
        private bool coastDownField;
        
        private bool runUpField;
        
        private bool runningField;
        
        public bool Otherwise {
            get {
                return this.otherwiseField;
            }
            set {
                this.otherwiseField = value;
            }
        }
        
        public bool Stopped {
            get {
                return this.stoppedField;
            }
            set {
                this.stoppedField = value;
            }
        }
        
        public bool Turning {
            get {
                return this.turningField;
            }
            set {
                this.turningField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute("Coast-Down")]
        public bool CoastDown {
            get {
                return this.coastDownField;
            }
            set {
                this.coastDownField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute("Run-Up")]
        public bool RunUp {
            get {
                return this.runUpField;
            }
            set {
                this.runUpField = value;
            }
        }
        
        public bool Running {
            get {
                return this.runningField;
            }
            set {
                this.runningField = value;
            }
        }
    }
}
