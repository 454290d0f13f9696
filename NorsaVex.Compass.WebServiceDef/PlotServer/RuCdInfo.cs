namespace NorsaVex.Compass.WebServiceDef.PlotServer {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/plot")]
    public class RuCdInfo {
        
        private int trackingField;
        
        private float upperSpeedField;
        
        private float lowerSpeedField;
        
        private float spanField;
        
        private rucd[] setField;
        
        public int Tracking {
            get {
                return this.trackingField;
            }
            set {
                this.trackingField = value;
            }
        }
        
        public float UpperSpeed {
            get {
                return this.upperSpeedField;
            }
            set {
                this.upperSpeedField = value;
            }
        }
        
        public float LowerSpeed {
            get {
                return this.lowerSpeedField;
            }
            set {
                this.lowerSpeedField = value;
            }
        }
        
        public float Span {
            get {
                return this.spanField;
            }
            set {
                this.spanField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public rucd[] Set {
            get {
                return this.setField;
            }
            set {
                this.setField = value;
            }
        }
    }
}
