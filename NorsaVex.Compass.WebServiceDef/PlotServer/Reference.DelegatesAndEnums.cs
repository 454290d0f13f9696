namespace NorsaVex.Compass.WebServiceDef.PlotServer {
    
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    [global::System.SerializableAttribute()]
    [global::System.Xml.Serialization.SoapType(Namespace="http://norsavex.com/plot")]
    public enum BufferAdjust {
        
        /// <remarks/>
        [global::System.Xml.Serialization.SoapEnumAttribute("soap-fromStart")]
        soapfromStart,
        
        /// <remarks/>
        [global::System.Xml.Serialization.SoapEnumAttribute("soap-fromEnd")]
        soapfromEnd,
        
        /// <remarks/>
        neg,
    }
    
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    [global::System.SerializableAttribute()]
    [global::System.Xml.Serialization.SoapType(Namespace="http://norsavex.com/plot")]
    public enum DiEnum {
        
        /// <remarks/>
        [global::System.Xml.Serialization.SoapEnumAttribute("PASSIVE-DIG")]
        PASSIVEDIG,
        
        /// <remarks/>
        [global::System.Xml.Serialization.SoapEnumAttribute("DELAYED-DIG")]
        DELAYEDDIG,
        
        /// <remarks/>
        [global::System.Xml.Serialization.SoapEnumAttribute("ACTIVE-DIG")]
        ACTIVEDIG,
        
        /// <remarks/>
        [global::System.Xml.Serialization.SoapEnumAttribute("NO-DIG")]
        NODIG,
        
        /// <remarks/>
        [global::System.Xml.Serialization.SoapEnumAttribute("NO-OF-DIG-STATES")]
        NOOFDIGSTATES,
        
        // The states by the names the data model's digital collection reads.
        Active = ACTIVEDIG, Delayed = DELAYEDDIG, Passive = PASSIVEDIG,
    }
    
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.34209")]
    public delegate void GetEventsCompletedEventHandler(object sender, GetEventsCompletedEventArgs e);
    
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.34209")]
    public delegate void GetEventsSetCompletedEventHandler(object sender, GetEventsSetCompletedEventArgs e);
    
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.34209")]
    public delegate void GetLastTimeSetCompletedEventHandler(object sender, GetLastTimeSetCompletedEventArgs e);
    
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.34209")]
    public delegate void GetLastMeasurementSetCompletedEventHandler(object sender, GetLastMeasurementSetCompletedEventArgs e);
    
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.34209")]
    public delegate void GetLastTimeEventsSetCompletedEventHandler(object sender, GetLastTimeEventsSetCompletedEventArgs e);
    
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.34209")]
    public delegate void GetEventsOnlySetCompletedEventHandler(object sender, GetEventsOnlySetCompletedEventArgs e);
    
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.34209")]
    public delegate void GetPlotDataCompletedEventHandler(object sender, GetPlotDataCompletedEventArgs e);
    
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.34209")]
    public delegate void GetArrayTimesCompletedEventHandler(object sender, GetArrayTimesCompletedEventArgs e);
    
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.34209")]
    public delegate void GetSpectrumLimitsCompletedEventHandler(object sender, GetSpectrumLimitsCompletedEventArgs e);
    
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.34209")]
    public delegate void GetScalarLimitsCompletedEventHandler(object sender, GetScalarLimitsCompletedEventArgs e);
    
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.34209")]
    public delegate void GetLastMeasurementCompletedEventHandler(object sender, GetLastMeasurementCompletedEventArgs e);
    
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    [global::System.SerializableAttribute()]
    [global::System.Xml.Serialization.SoapType(Namespace="http://norsavex.com/plot")]
    public enum MachineState {
        
        /// <remarks/>
        [global::System.Xml.Serialization.SoapEnumAttribute("XP-STOPPED")]
        XPSTOPPED,
        
        /// <remarks/>
        [global::System.Xml.Serialization.SoapEnumAttribute("XP-TURNING")]
        XPTURNING,
        
        /// <remarks/>
        [global::System.Xml.Serialization.SoapEnumAttribute("XP-RUN-UP")]
        XPRUNUP,
        
        /// <remarks/>
        [global::System.Xml.Serialization.SoapEnumAttribute("XP-RUNNING")]
        XPRUNNING,
        
        /// <remarks/>
        [global::System.Xml.Serialization.SoapEnumAttribute("XP-COAST-DOWN")]
        XPCOASTDOWN,
        
        /// <remarks/>
        [global::System.Xml.Serialization.SoapEnumAttribute("XP-OTHERW")]
        XPOTHERW,
        
        /// <remarks/>
        [global::System.Xml.Serialization.SoapEnumAttribute("XP-ALL-STATES")]
        XPALLSTATES,
        
        /// <remarks/>
        [global::System.Xml.Serialization.SoapEnumAttribute("XP-INVALID-STATE")]
        XPINVALIDSTATE,
        
        /// <remarks/>
        [global::System.Xml.Serialization.SoapEnumAttribute("XP-TEMPORARY-STATE")]
        XPTEMPORARYSTATE,
        
        /// <remarks/>
        [global::System.Xml.Serialization.SoapEnumAttribute("XP-NO-OF-MACHINE-STATES")]
        XPNOOFMACHINESTATES,
        
        /// <remarks/>
        AllMachineState,
    }
    
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    [global::System.SerializableAttribute()]
    [global::System.Xml.Serialization.SoapType(Namespace="http://norsavex.com/plot")]
    public enum Resolution {
        
        /// <remarks/>
        [global::System.Xml.Serialization.SoapEnumAttribute("SOAP-RES-EVENT")]
        SOAPRESEVENT,
        
        /// <remarks/>
        [global::System.Xml.Serialization.SoapEnumAttribute("SOAP-RES-1SEC")]
        SOAPRES1SEC,
        
        /// <remarks/>
        [global::System.Xml.Serialization.SoapEnumAttribute("SOAP-RES-10SEC")]
        SOAPRES10SEC,
        
        /// <remarks/>
        [global::System.Xml.Serialization.SoapEnumAttribute("SOAP-RES-1MIN")]
        SOAPRES1MIN,
        
        /// <remarks/>
        [global::System.Xml.Serialization.SoapEnumAttribute("SOAP-RES-10MIN")]
        SOAPRES10MIN,
        
        /// <remarks/>
        [global::System.Xml.Serialization.SoapEnumAttribute("SOAP-RES-1HOUR")]
        SOAPRES1HOUR,
        
        /// <remarks/>
        [global::System.Xml.Serialization.SoapEnumAttribute("SOAP-RES-6HOUR")]
        SOAPRES6HOUR,
        
        /// <remarks/>
        [global::System.Xml.Serialization.SoapEnumAttribute("SOAP-RES-1DAY")]
        SOAPRES1DAY,
        
        /// <remarks/>
        [global::System.Xml.Serialization.SoapEnumAttribute("SOAP-RES-6DAY")]
        SOAPRES6DAY,
        
        /// <remarks/>
        [global::System.Xml.Serialization.SoapEnumAttribute("SOAP-RES-1MONTH")]
        SOAPRES1MONTH,
        
        /// <remarks/>
        [global::System.Xml.Serialization.SoapEnumAttribute("SOAP-NO-OF-RESOLUTIONS")]
        SOAPNOOFRESOLUTIONS,
        
        /// <remarks/>
        AllResolutions,
        
        /// <remarks/>
        average,
    }
    
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    [global::System.SerializableAttribute()]
    [global::System.Xml.Serialization.SoapType(Namespace="http://norsavex.com/plot")]
    public enum analyzerTriggerEnum {
        
        /// <remarks/>
        [global::System.Xml.Serialization.SoapEnumAttribute("XP-TACHO-TRIGGER")]
        XPTACHOTRIGGER,
        
        /// <remarks/>
        [global::System.Xml.Serialization.SoapEnumAttribute("XP-POS-TRIGGER-CHX")]
        XPPOSTRIGGERCHX,
        
        /// <remarks/>
        [global::System.Xml.Serialization.SoapEnumAttribute("XP-NEG-TRIGGER-CHX")]
        XPNEGTRIGGERCHX,
        
        /// <remarks/>
        [global::System.Xml.Serialization.SoapEnumAttribute("XP-FREE-RUN")]
        XPFREERUN,
        
        /// <remarks/>
        [global::System.Xml.Serialization.SoapEnumAttribute("XP-POS-TRIGGER-CHY")]
        XPPOSTRIGGERCHY,
        
        /// <remarks/>
        [global::System.Xml.Serialization.SoapEnumAttribute("XP-NEG-TRIGGER-CHY")]
        XPNEGTRIGGERCHY,
        
        /// <remarks/>
        [global::System.Xml.Serialization.SoapEnumAttribute("XP-START-MEAS")]
        XPSTARTMEAS,
        
        /// <remarks/>
        [global::System.Xml.Serialization.SoapEnumAttribute("XP-NO-OF-ANALYZER-TRIGGERS")]
        XPNOOFANALYZERTRIGGERS,
        
        /// <remarks/>
        Free,
        
        /// <remarks/>
        TachoPulse,
    }
    
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    [global::System.SerializableAttribute()]
    [global::System.Xml.Serialization.SoapType(TypeName="event-kind", Namespace="http://norsavex.com/plot")]
    public enum eventkind {
        
        /// <remarks/>
        [global::System.Xml.Serialization.SoapEnumAttribute("SOAP-SCALAR")]
        SOAPSCALAR,
        
        /// <remarks/>
        [global::System.Xml.Serialization.SoapEnumAttribute("SOAP-COMP-SCALAR")]
        SOAPCOMPSCALAR,
        
        /// <remarks/>
        [global::System.Xml.Serialization.SoapEnumAttribute("SOAP-PROFILE")]
        SOAPPROFILE,
        
        /// <remarks/>
        [global::System.Xml.Serialization.SoapEnumAttribute("SOAP-ARRAY")]
        SOAPARRAY,
        
        /// <remarks/>
        [global::System.Xml.Serialization.SoapEnumAttribute("SOAP-DIGITAL")]
        SOAPDIGITAL,
        
        /// <remarks/>
        [global::System.Xml.Serialization.SoapEnumAttribute("SOAP-MACHINE-STATE")]
        SOAPMACHINESTATE,
        
        /// <remarks/>
        [global::System.Xml.Serialization.SoapEnumAttribute("SOAP-MIN-MAX-ARRAY")]
        SOAPMINMAXARRAY,
        
        /// <remarks/>
        [global::System.Xml.Serialization.SoapEnumAttribute("SOAP-RU-ARRAY")]
        SOAPRUARRAY,
        
        /// <remarks/>
        [global::System.Xml.Serialization.SoapEnumAttribute("SOAP-CD-ARRAY")]
        SOAPCDARRAY,
        
        /// <remarks/>
        [global::System.Xml.Serialization.SoapEnumAttribute("SOAP-DUT")]
        SOAPDUT,
        
        /// <remarks/>
        [global::System.Xml.Serialization.SoapEnumAttribute("SOAP-TF")]
        SOAPTF,
        
        /// <remarks/>
        [global::System.Xml.Serialization.SoapEnumAttribute("SOAP-NO-OF-EVENT-KINDS")]
        SOAPNOOFEVENTKINDS,
        
        /// <remarks/>
        Profile,
        
        /// <remarks/>
        alarm_events,
        
        /// <remarks/>
        data,
        
        /// <remarks/>
        digital,
        
        /// <remarks/>
        dut,
        
        /// <remarks/>
        machine_state,
        
        /// <remarks/>
        machine_state_events,
        
        /// <remarks/>
        segment,
        
        /// <remarks/>
        spectrum,
        
        /// <remarks/>
        spektrum,
    }
}
