namespace NorsaVex.Compass.WebServiceDef.PlotServer {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/plot")]
    public class Mst {
        
        private double timeField;
        
        private MstBits valueField;
        
        private MachineState lastField;
        
        public double Time {
            get {
                return this.timeField;
            }
            set {
                this.timeField = value;
            }
        }
        
        public MstBits Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
        
        public MachineState Last {
            get {
                return this.lastField;
            }
            set {
                this.lastField = value;
            }
        }
    }
}
