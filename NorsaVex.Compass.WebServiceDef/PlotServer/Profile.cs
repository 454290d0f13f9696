namespace NorsaVex.Compass.WebServiceDef.PlotServer {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/plot")]
    public class Profile {
        
        private double timeField;
        
        private ProfilePoint[] dataField;
        
        private float lowerSpeedField;
        
        private float upperSpeedField;
        
        public double Time {
            get {
                return this.timeField;
            }
            set {
                this.timeField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public ProfilePoint[] data {
            get {
                return this.dataField;
            }
            set {
                this.dataField = value;
            }
        }
        
        public float lowerSpeed {
            get {
                return this.lowerSpeedField;
            }
            set {
                this.lowerSpeedField = value;
            }
        }
        
        public float upperSpeed {
            get {
                return this.upperSpeedField;
            }
            set {
                this.upperSpeedField = value;
            }
        }
    }
}
