namespace NorsaVex.CMM.cvmWebService {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/compass")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [System.SerializableAttribute()]
    public enum errEnum {
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CEC-ALL-OK")]
        CECALLOK,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CEC-TOO-MANY-ERRORS")]
        CECTOOMANYERRORS,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CEC-DB-NOT-ALIVE")]
        CECDBNOTALIVE,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CEC-CANT-OPEN-DB")]
        CECCANTOPENDB,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CEC-ID-ILLEGAL-DB")]
        CECIDILLEGALDB,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CEC-ID-ILLEGAL-ID")]
        CECIDILLEGALID,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CEC-ID-ILLEGAL-TSTAMP")]
        CECIDILLEGALTSTAMP,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CEC-NOT-USED")]
        CECNOTUSED,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CEC-WRONG-TSTAMP")]
        CECWRONGTSTAMP,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CEC-FUTURE-TSTAMP")]
        CECFUTURETSTAMP,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CEC-INVALID-NODE")]
        CECINVALIDNODE,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CEC-STIL-RUNNING")]
        CECSTILRUNNING,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CEC-ENABLED")]
        CECENABLED,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CEC-NID")]
        CECNID,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CEC-MST")]
        CECMST,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CEC-SNO")]
        CECSNO,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CEC-OVERLOAD")]
        CECOVERLOAD,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CEC-DATA-INVALID")]
        CECDATAINVALID,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CEC-INTERNAL-ERROR")]
        CECINTERNALERROR,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CEC-WRONG-FLAG")]
        CECWRONGFLAG,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CEC-WRONG-ALKIND")]
        CECWRONGALKIND,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CEC-ALARM-UNKNOWN")]
        CECALARMUNKNOWN,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CEC-ALARM-NOT-SET")]
        CECALARMNOTSET,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CEC-NO-SUCH-MEAS")]
        CECNOSUCHMEAS,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CEC-CANNOT-CLEAR")]
        CECCANNOTCLEAR,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CEC-SPECTRUM-SIZE")]
        CECSPECTRUMSIZE,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CEC-CLOSING-DOWN")]
        CECCLOSINGDOWN,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CEC-DATABASE-GONE")]
        CECDATABASEGONE,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CEC-UNICODE-PROBLEM")]
        CECUNICODEPROBLEM,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CEC-DEMO-DATABASE")]
        CECDEMODATABASE,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CEC-OUT-OF-MEMORY")]
        CECOUTOFMEMORY,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CEC-NO-SUCH-CMM")]
        CECNOSUCHCMM,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CEC-NOT-FOUND")]
        CECNOTFOUND,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CEC-UNKNOWN")]
        CECUNKNOWN,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CEC-LiCENSE-MISSING")]
        CECLiCENSEMISSING,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CEC-LiCENSE-INSUFFICIENT")]
        CECLiCENSEINSUFFICIENT,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CEC-SETUP-WRONG")]
        CECSETUPWRONG,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CEC-NO-OF-ERRORS")]
        CECNOOFERRORS,
    }
}
