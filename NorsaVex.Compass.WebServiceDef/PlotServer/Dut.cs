namespace NorsaVex.Compass.WebServiceDef.PlotServer {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/plot")]
    public class Dut {
        
        private double timeField;
        
        private float speedField;
        
        private bool trackingField;
        
        private float timeSpanField;
        
        private analyzerTriggerEnum triggerValueField;
        
        private float triggerDelayField;
        
        private float[] xField;
        
        private float[] yField;
        
        public double Time {
            get {
                return this.timeField;
            }
            set {
                this.timeField = value;
            }
        }
        
        public float Speed {
            get {
                return this.speedField;
            }
            set {
                this.speedField = value;
            }
        }
        
        public bool Tracking {
            get {
                return this.trackingField;
            }
            set {
                this.trackingField = value;
            }
        }
        
        public float timeSpan {
            get {
                return this.timeSpanField;
            }
            set {
                this.timeSpanField = value;
            }
        }
        
        public analyzerTriggerEnum triggerValue {
            get {
                return this.triggerValueField;
            }
            set {
                this.triggerValueField = value;
            }
        }
        
        public float triggerDelay {
            get {
                return this.triggerDelayField;
            }
            set {
                this.triggerDelayField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public float[] X {
            get {
                return this.xField;
            }
            set {
                this.xField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public float[] Y {
            get {
                return this.yField;
            }
            set {
                this.yField = value;
            }
        }
    }
}
