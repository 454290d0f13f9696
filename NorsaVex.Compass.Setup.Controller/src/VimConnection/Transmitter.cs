namespace NorsaVex.Compass.Setup.Controller.VimConnection {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.vendor.example/vim/setup")]
    public enum ChannelType {
        
        /// <remarks/>
        none,
        
        /// <remarks/>
        axial,
        
        /// <remarks/>
        process,
        
        /// <remarks/>
        shaft,
        
        /// <remarks/>
        @case,
        
        /// <remarks/>
        speed,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.vendor.example/vim/setup")]
    public enum Detector {
        
        /// <remarks/>
        rms,
        
        /// <remarks/>
        peak,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("peak-peak")]
        peakpeak,
    }
}
