namespace NorsaVex.Compass.WebServiceDef.PlotServer {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/plot")]
    public class Spectrum {
        
        private double timeField;
        
        private float rpmField;
        
        private int noofcomponentsField;
        
        private int deltacolumnField;
        
        private float[] valueField;
        
        public double Time {
            get {
                return this.timeField;
            }
            set {
                this.timeField = value;
            }
        }
        
        public float Rpm {
            get {
                return this.rpmField;
            }
            set {
                this.rpmField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute("No-of-components")]
        public int Noofcomponents {
            get {
                return this.noofcomponentsField;
            }
            set {
                this.noofcomponentsField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute("Delta-column")]
        public int Deltacolumn {
            get {
                return this.deltacolumnField;
            }
            set {
                this.deltacolumnField = value;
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
