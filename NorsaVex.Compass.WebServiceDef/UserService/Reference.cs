namespace NorsaVex.Compass.WebServiceDef.UserService {

    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    [global::System.SerializableAttribute()]
    [global::System.Xml.Serialization.SoapType(TypeName="UMD-Messages", Namespace="http://norsavex.com/user")]
    public enum UMDMessages {
        
        /// <remarks/>
        [global::System.Xml.Serialization.SoapEnumAttribute("UMD-OK")]
        UMDOK,
        
        /// <remarks/>
        [global::System.Xml.Serialization.SoapEnumAttribute("UMD-NO-LICENCE")]
        UMDNOLICENCE,
        
        /// <remarks/>
        [global::System.Xml.Serialization.SoapEnumAttribute("UMD-ALL-TOKENS-INVALID")]
        UMDALLTOKENSINVALID,
        
        /// <remarks/>
        [global::System.Xml.Serialization.SoapEnumAttribute("UMD-TIMEOUT")]
        UMDTIMEOUT,
        
        /// <remarks/>
        [global::System.Xml.Serialization.SoapEnumAttribute("UMD-NOT-THERE")]
        UMDNOTTHERE,
        
        /// <remarks/>
        [global::System.Xml.Serialization.SoapEnumAttribute("UMD-PLEASE-CLOSE-DOWN")]
        UMDPLEASECLOSEDOWN,
        
        /// <remarks/>
        [global::System.Xml.Serialization.SoapEnumAttribute("UMD-YOU-HAVE-IT-ALREADY")]
        UMDYOUHAVEITALREADY,
        
        /// <remarks/>
        [global::System.Xml.Serialization.SoapEnumAttribute("UMD-WRONG-VERSION-MAGIC")]
        UMDWRONGVERSIONMAGIC,
        
        /// <remarks/>
        [global::System.Xml.Serialization.SoapEnumAttribute("UMD-FUCK-UP")]
        UMDFUCKUP,
        
        /// <remarks/>
        [global::System.Xml.Serialization.SoapEnumAttribute("UMD-UNKNOWN-REQUEST")]
        UMDUNKNOWNREQUEST,
        
        /// <remarks/>
        [global::System.Xml.Serialization.SoapEnumAttribute("UMD-DB-TOKEN-LOST")]
        UMDDBTOKENLOST,
        
        /// <remarks/>
        [global::System.Xml.Serialization.SoapEnumAttribute("UMD-DOOMED-REQUEST")]
        UMDDOOMEDREQUEST,
        
        /// <remarks/>
        [global::System.Xml.Serialization.SoapEnumAttribute("UMD-MAX-CLIENTS")]
        UMDMAXCLIENTS,
        
        /// <remarks/>
        [global::System.Xml.Serialization.SoapEnumAttribute("UMD-NO-LOGIN")]
        UMDNOLOGIN,
        
        /// <remarks/>
        [global::System.Xml.Serialization.SoapEnumAttribute("UMD-ALLOC-ERROR")]
        UMDALLOCERROR,
        
        /// <remarks/>
        [global::System.Xml.Serialization.SoapEnumAttribute("NO-OF-UMD-MESSAGES")]
        NOOFUMDMESSAGES,
    }
    
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.34209")]
    public delegate void UnlockUsersCompletedEventHandler(object sender, UnlockUsersCompletedEventArgs e);
    
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.34209")]
    public delegate void UnLockSetupLogCompletedEventHandler(object sender, UnLockSetupLogCompletedEventArgs e);
}
