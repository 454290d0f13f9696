namespace NorsaVex.Compass.WebServiceDef.PlotServer {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/plot")]
    public class DiBits {
        
        private bool passiveField;
        
        private bool activeField;
        
        private bool delayedField;
        
        public bool Passive {
            get {
                return this.passiveField;
            }
            set {
                this.passiveField = value;
            }
        }
        
        public bool Active {
            get {
                return this.activeField;
            }
            set {
                this.activeField = value;
            }
        }
        
        public bool Delayed {
            get {
                return this.delayedField;
            }
            set {
                this.delayedField = value;
            }
        }
    }
}
