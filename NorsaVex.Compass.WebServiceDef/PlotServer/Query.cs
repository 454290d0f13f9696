namespace NorsaVex.Compass.WebServiceDef.PlotServer {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/plot")]
    public class Query {
        
        private string keyField;
        
        private double startTicksField;
        
        private double endTicksField;
        
        private int numberOfPlotStepsField;
        
        private int maxField;
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string key {
            get {
                return this.keyField;
            }
            set {
                this.keyField = value;
            }
        }
        
        public double startTicks {
            get {
                return this.startTicksField;
            }
            set {
                this.startTicksField = value;
            }
        }
        
        public double endTicks {
            get {
                return this.endTicksField;
            }
            set {
                this.endTicksField = value;
            }
        }
        
        public int numberOfPlotSteps {
            get {
                return this.numberOfPlotStepsField;
            }
            set {
                this.numberOfPlotStepsField = value;
            }
        }
        
        public int max {
            get {
                return this.maxField;
            }
            set {
                this.maxField = value;
            }
        }
    }
}
