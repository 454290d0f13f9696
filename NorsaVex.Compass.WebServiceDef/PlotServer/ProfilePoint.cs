namespace NorsaVex.Compass.WebServiceDef.PlotServer {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/plot")]
    public class ProfilePoint {
        
        private float pMinField;
        
        private float pMaxField;
        
        private float pLastField;
        
        public float pMin {
            get {
                return this.pMinField;
            }
            set {
                this.pMinField = value;
            }
        }
        
        public float pMax {
            get {
                return this.pMaxField;
            }
            set {
                this.pMaxField = value;
            }
        }
        
        public float pLast {
            get {
                return this.pLastField;
            }
            set {
                this.pLastField = value;
            }
        }
    }
}
