namespace NorsaVex.Compass.WebServiceDef.PlotServer {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/plot")]
    public class SpectrumInfo {
        
        private int trackingField;
        
        private float[] xaxizField;
        
        private Spectrum[] speclistField;
        
        public int Tracking {
            get {
                return this.trackingField;
            }
            set {
                this.trackingField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public float[] Xaxiz {
            get {
                return this.xaxizField;
            }
            set {
                this.xaxizField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public Spectrum[] Speclist {
            get {
                return this.speclistField;
            }
            set {
                this.speclistField = value;
            }
        }
    }
}
