namespace NorsaVex.CMM.cvmWebService {
    using System.Xml.Serialization;
    using System;
    using System.Web.Services.Protocols;
    using System.Web.Services;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.6.1038.0")]
    public delegate void GetMoDListCompletedEventHandler(object sender, GetMoDListCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.6.1038.0")]
    public delegate void GetResultCompletedEventHandler(object sender, GetResultCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/compass")]
    public enum PlantAlarmEnum {
        
        [System.Xml.Serialization.SoapEnumAttribute("CPA-NoAlarm")]
        CPANoAlarm,
        
        [System.Xml.Serialization.SoapEnumAttribute("CPA-AlertHigh")]
        CPAAlertHigh,
        
        [System.Xml.Serialization.SoapEnumAttribute("CPA-AlertLow")]
        CPAAlertLow,
        
        [System.Xml.Serialization.SoapEnumAttribute("CPA-AlertLead")]
        CPAAlertLead,
        
        [System.Xml.Serialization.SoapEnumAttribute("CPA-AlertLag")]
        CPAAlertLag,
        
        [System.Xml.Serialization.SoapEnumAttribute("CPA-AlertAct")]
        CPAAlertAct,
        
        [System.Xml.Serialization.SoapEnumAttribute("CPA-AlertDel")]
        CPAAlertDel,
        
        [System.Xml.Serialization.SoapEnumAttribute("CPA-AlertPas")]
        CPAAlertPas,
        
        [System.Xml.Serialization.SoapEnumAttribute("CPA-AlertTrend")]
        CPAAlertTrend,
        
        [System.Xml.Serialization.SoapEnumAttribute("CPA-RelayAlert")]
        CPARelayAlert,
        
        [System.Xml.Serialization.SoapEnumAttribute("CPA-AlertDummy0")]
        CPAAlertDummy0,
        
        [System.Xml.Serialization.SoapEnumAttribute("CPA-AlertDummy1")]
        CPAAlertDummy1,
        
        [System.Xml.Serialization.SoapEnumAttribute("CPA-AlertDummy2")]
        CPAAlertDummy2,
        
        [System.Xml.Serialization.SoapEnumAttribute("CPA-AlertDummy3")]
        CPAAlertDummy3,
        
        [System.Xml.Serialization.SoapEnumAttribute("CPA-AlertDummy4")]
        CPAAlertDummy4,
        
        [System.Xml.Serialization.SoapEnumAttribute("CPA-AlertDummy5")]
        CPAAlertDummy5,
        
        [System.Xml.Serialization.SoapEnumAttribute("CPA-AlertDummy6")]
        CPAAlertDummy6,
        
        [System.Xml.Serialization.SoapEnumAttribute("CPA-AlertDummy7")]
        CPAAlertDummy7,
        
        [System.Xml.Serialization.SoapEnumAttribute("CPA-AlertDummy8")]
        CPAAlertDummy8,
        
        [System.Xml.Serialization.SoapEnumAttribute("CPA-AlertDummy9")]
        CPAAlertDummy9,
        
        [System.Xml.Serialization.SoapEnumAttribute("CPA-DangerHigh")]
        CPADangerHigh,
        
        [System.Xml.Serialization.SoapEnumAttribute("CPA-DangerLow")]
        CPADangerLow,
        
        [System.Xml.Serialization.SoapEnumAttribute("CPA-DangerLead")]
        CPADangerLead,
        
        [System.Xml.Serialization.SoapEnumAttribute("CPA-DangerLag")]
        CPADangerLag,
        
        [System.Xml.Serialization.SoapEnumAttribute("CPA-DangerAct")]
        CPADangerAct,
        
        [System.Xml.Serialization.SoapEnumAttribute("CPA-DangerDel")]
        CPADangerDel,
        
        [System.Xml.Serialization.SoapEnumAttribute("CPA-DangerPas")]
        CPADangerPas,
        
        [System.Xml.Serialization.SoapEnumAttribute("CPA-RelayDanger")]
        CPARelayDanger,
        
        [System.Xml.Serialization.SoapEnumAttribute("CPA-No-Of-PlantAlarms")]
        CPANoOfPlantAlarms,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/compass")]
    public enum AlarmKindEnum {
        
        [System.Xml.Serialization.SoapEnumAttribute("CAK-NotValidAlarmKind")]
        CAKNotValidAlarmKind,
        
        [System.Xml.Serialization.SoapEnumAttribute("CAK-PlantAlarmKind")]
        CAKPlantAlarmKind,
        
        [System.Xml.Serialization.SoapEnumAttribute("CAK-CMMSystemAlarmKind")]
        CAKCMMSystemAlarmKind,
        
        [System.Xml.Serialization.SoapEnumAttribute("CAK-No-of-AlarmKindEnum")]
        CAKNoofAlarmKindEnum,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/compass")]
    public enum SetupNodeType {
        
        [System.Xml.Serialization.SoapEnumAttribute("SNT-Illegal")]
        SNTIllegal,
        
        [System.Xml.Serialization.SoapEnumAttribute("SNT-Plant")]
        SNTPlant,
        
        [System.Xml.Serialization.SoapEnumAttribute("SNT-MachineGroup")]
        SNTMachineGroup,
        
        [System.Xml.Serialization.SoapEnumAttribute("SNT-Machine")]
        SNTMachine,
        
        [System.Xml.Serialization.SoapEnumAttribute("SNT-MachinePart")]
        SNTMachinePart,
        
        [System.Xml.Serialization.SoapEnumAttribute("SNT-Channel")]
        SNTChannel,
        
        [System.Xml.Serialization.SoapEnumAttribute("SNT-MachineState")]
        SNTMachineState,
        
        [System.Xml.Serialization.SoapEnumAttribute("SNT-PrimaryMeasurement")]
        SNTPrimaryMeasurement,
        
        [System.Xml.Serialization.SoapEnumAttribute("SNT-AdaptedMeasurement")]
        SNTAdaptedMeasurement,
        
        [System.Xml.Serialization.SoapEnumAttribute("SNT-Vc6000")]
        SNTVc6000,
        
        [System.Xml.Serialization.SoapEnumAttribute("SNT-Smm")]
        SNTSmm,
        
        [System.Xml.Serialization.SoapEnumAttribute("SNT-Cmm")]
        SNTCmm,
        
        [System.Xml.Serialization.SoapEnumAttribute("SNT-OpcServer")]
        SNTOpcServer,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/compass")]
    public enum ReqKindType {
        
        [System.Xml.Serialization.SoapEnumAttribute("Crk-Unknown")]
        CrkUnknown,
        
        [System.Xml.Serialization.SoapEnumAttribute("Crk-Scalar-Req")]
        CrkScalarReq,
        
        [System.Xml.Serialization.SoapEnumAttribute("Crk-Array-Req")]
        CrkArrayReq,
        
        [System.Xml.Serialization.SoapEnumAttribute("Crk-Alarm-Req")]
        CrkAlarmReq,
        
        [System.Xml.Serialization.SoapEnumAttribute("Crk-Clarstate-Req")]
        CrkClarstateReq,
        
        [System.Xml.Serialization.SoapEnumAttribute("Crk-No-Of-Reqkind-Enum")]
        CrkNoOfReqkindEnum,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/compass")]
    public enum MeasKindEnum {
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-NO-MON")]
        CMKNOMON,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-DC")]
        CMKDC,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-LP")]
        CMKLP,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-BP")]
        CMKBP,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-XH2-MA")]
        CMKXH2MA,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-X1-MA")]
        CMKX1MA,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-X1-PH")]
        CMKX1PH,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-X2-MA")]
        CMKX2MA,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-X2-PH")]
        CMKX2PH,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-X3-MA")]
        CMKX3MA,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-X3-PH")]
        CMKX3PH,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-X4-MA")]
        CMKX4MA,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-X4-PH")]
        CMKX4PH,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-X5-MA")]
        CMKX5MA,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-X5-PH")]
        CMKX5PH,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-X6-MA")]
        CMKX6MA,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-X6-PH")]
        CMKX6PH,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-X7-MA")]
        CMKX7MA,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-X7-PH")]
        CMKX7PH,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-X8-MA")]
        CMKX8MA,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-X8-PH")]
        CMKX8PH,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-X9-MA")]
        CMKX9MA,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-X9-PH")]
        CMKX9PH,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-X10-MA")]
        CMKX10MA,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-X10-PH")]
        CMKX10PH,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-AP")]
        CMKAP,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-RPM")]
        CMKRPM,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-DI")]
        CMKDI,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-RO")]
        CMKRO,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-SP")]
        CMKSP,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-AS")]
        CMKAS,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-CEP")]
        CMKCEP,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-ES")]
        CMKES,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-OCT-1")]
        CMKOCT1,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-OCT-3")]
        CMKOCT3,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-OCT-12")]
        CMKOCT12,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-BCU")]
        CMKBCU,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-CYDC")]
        CMKCYDC,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-CS")]
        CMKCS,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-CYBP")]
        CMKCYBP,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-CYAS")]
        CMKCYAS,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-RUAS")]
        CMKRUAS,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-CDAS")]
        CMKCDAS,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-LPT")]
        CMKLPT,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-DUT")]
        CMKDUT,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-BCS")]
        CMKBCS,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-MS")]
        CMKMS,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-KI")]
        CMKKI,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-MC")]
        CMKMC,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-SV")]
        CMKSV,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-LV")]
        CMKLV,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-SMAX")]
        CMKSMAX,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-CV")]
        CMKCV,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-IV")]
        CMKIV,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-OLD-NO-OF")]
        CMKOLDNOOF,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-AllMeasName")]
        CMKAllMeasName,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-MAXMEAS")]
        CMKMAXMEAS,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-MAXXY")]
        CMKMAXXY,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-RDA")]
        CMKRDA,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-MINMEAS")]
        CMKMINMEAS,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-RESIDUAL")]
        CMKRESIDUAL,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-XXMA")]
        CMKXXMA,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-XXPH")]
        CMKXXPH,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-XYMA")]
        CMKXYMA,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-XYPH")]
        CMKXYPH,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-AUX")]
        CMKAUX,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-SVS")]
        CMKSVS,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-RMSMEAS")]
        CMKRMSMEAS,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-CYPP")]
        CMKCYPP,
        
        CMKSEG,
        
        CMKCM,
        
        [System.Xml.Serialization.SoapEnumAttribute("CMK-NO-OF-MEAS-ENUM")]
        CMKNOOFMEASENUM,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.6.1038.0")]
    public delegate void SegImportCompletedEventHandler(object sender, SegImportCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.6.1038.0")]
    public delegate void SetupInfoCompletedEventHandler(object sender, SetupInfoCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/compass")]
    public enum RotationDirection {
        
        Undefined,
        
        Clockwise,
        
        CounterClockwise,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/compass")]
    public enum AlarmSetEnum {
        
        [System.Xml.Serialization.SoapEnumAttribute("CAS-NOTUSED")]
        CASNOTUSED,
        
        [System.Xml.Serialization.SoapEnumAttribute("CAS-SET")]
        CASSET,
        
        [System.Xml.Serialization.SoapEnumAttribute("CAS-CLEAR")]
        CASCLEAR,
        
        [System.Xml.Serialization.SoapEnumAttribute("CAS-SPIKE")]
        CASSPIKE,
        
        [System.Xml.Serialization.SoapEnumAttribute("CAS-CLEAR-ALL-ALARMS")]
        CASCLEARALLALARMS,
        
        [System.Xml.Serialization.SoapEnumAttribute("CAS-CLEAR-SYS-ALARMS")]
        CASCLEARSYSALARMS,
        
        [System.Xml.Serialization.SoapEnumAttribute("CAS-CLEAR-ALL-RECURSIVE")]
        CASCLEARALLRECURSIVE,
        
        [System.Xml.Serialization.SoapEnumAttribute("CAS-CLEAR-SYS-RECURSIVE")]
        CASCLEARSYSRECURSIVE,
        
        [System.Xml.Serialization.SoapEnumAttribute("CAS-NO-OF-ALARMSET")]
        CASNOOFALARMSET,
    }
}
