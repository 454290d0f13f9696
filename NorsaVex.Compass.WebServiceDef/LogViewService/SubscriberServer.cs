namespace NorsaVex.Compass.WebServiceDef.LogViewService {
    using System.Web.Services;
    using System;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.34209")]
    public delegate void FindNodesCompletedEventHandler(object sender, FindNodesCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.34209")]
    public delegate void GetAncestorsCompletedEventHandler(object sender, GetAncestorsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.34209")]
    public delegate void GetLogViewDataCompletedEventHandler(object sender, GetLogViewDataCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.34209")]
    public delegate void GetMachineStateCompletedEventHandler(object sender, GetMachineStateCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.34209")]
    public delegate void GetNodeDetailsCompletedEventHandler(object sender, GetNodeDetailsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.34209")]
    public delegate void GetNodeDetailsExCompletedEventHandler(object sender, GetNodeDetailsExCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.34209")]
    public delegate void GetNodeDetailsEx2CompletedEventHandler(object sender, GetNodeDetailsEx2CompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.34209")]
    public delegate void ChangeNotesCompletedEventHandler(object sender, ChangeNotesCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.34209")]
    public delegate void ResetVMRelayCompletedEventHandler(object sender, ResetVMRelayCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.34209")]
    public delegate void GetTreeCompletedEventHandler(object sender, GetTreeCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.34209")]
    public delegate void GetTrafficCompletedEventHandler(object sender, GetTrafficCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.34209")]
    public delegate void GetTrafficDeltaCompletedEventHandler(object sender, GetTrafficDeltaCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.34209")]
    public delegate void GetRpmCandidatesCompletedEventHandler(object sender, GetRpmCandidatesCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.34209")]
    public delegate void GetOPCHostCompletedEventHandler(object sender, GetOPCHostCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/compass")]
    public enum NodeType {
        
        Server,
        
        Plant,
        
        MachineGroup,
        
        Machine,
        
        MachinePart,
        
        Channel,
        
        MachineState,
        
        Measurement,
        
        DoNotExist,
        
        /// <remarks/>
        Application,
        
        /// <remarks/>
        MEASUREMENT_TYPE,
        
        /// <remarks/>
        NodeKeyContainer,
        
        /// <remarks/>
        PLANT_TREE,
        
        /// <remarks/>
        RESOURCE_CHANNEL_TYPE,
        
        /// <remarks/>
        RESOURCE_TYPE,
        
        /// <remarks/>
        SERVER_TYPE,
        
        /// <remarks/>
        Singelnode,
        
        /// <remarks/>
        instrument,
        
        // Values the current client code names (newer contract).
        Root, ConfigurationLog, OverAll, ndServer, ndRack, ndDevice, ndHW, ndGroup, ndMeasurement, group, Group, Module, Part, machineState, MachineChannel, MachineStateMeasurements, MeasurmentFld, MeasurmentNode,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/compass")]
    public enum MonExt {
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-ME-CORRELATION")]
        XPMECORRELATION,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-ME-RESTRICTED")]
        XPMERESTRICTED,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-ME-PROFILE")]
        XPMEPROFILE,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-NO-OF-MON-EXTS")]
        XPNOOFMONEXTS,
        AllMonExt,
        
        /// <remarks/>
        Calculated,
        
        /// <remarks/>
        M,
        
        /// <remarks/>
        Natural,
        
        /// <remarks/>
        Order,
        
        /// <remarks/>
        ShowMonitoring,
        
        /// <remarks/>
        Unknown,
        
        /// <remarks/>
        meFormX1100,
        
        /// <remarks/>
        mux,
        
        // Values the current client code names (newer contract).
        NA, PROFILE, RESTRICTED, RESTRICTED_MM,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/compass")]
    public enum NodeLine {
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-ONLINE")]
        XPONLINE,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-OFFLINE")]
        XPOFFLINE,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-COMPUTED")]
        XPCOMPUTED,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-WEBIMP")]
        XPWEBIMP,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-CMM")]
        XPCMM,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-VIM")]
        XPVIM,
        AllNodeLine,
        
        /// <remarks/>
        BKINTELLIetc,
        
        /// <remarks/>
        BK_MKII,
        
        /// <remarks/>
        DIGITAL_BKINTELLI,
        
        /// <remarks/>
        DMS,
        
        /// <remarks/>
        DemodPoint,
        
        /// <remarks/>
        M0,
        
        /// <remarks/>
        MD6000,
        
        /// <remarks/>
        MEASUREDROUTING,
        
        /// <remarks/>
        NONE,
        
        /// <remarks/>
        None,
        
        /// <remarks/>
        P_WAVE,
        
        /// <remarks/>
        Root,
        
        /// <remarks/>
        SPE,
        
        /// <remarks/>
        ScalarMeasPoint,
        
        /// <remarks/>
        Special,
        
        /// <remarks/>
        SpectrumMeasPoint,
        
        /// <remarks/>
        SportMeasPoint,
        
        /// <remarks/>
        TraceAnalysis,
        
        /// <remarks/>
        Unknown,
        
        /// <remarks/>
        VC6000,
        
        /// <remarks/>
        line4,
        
        /// <remarks/>
        line6000,
        
        /// <remarks/>
        lineNGS,
        
        /// <remarks/>
        nlMM,
        
        // The measurement type reads the wire lines under these names.
        ONLINE = XPONLINE,
        OFFLINE = XPOFFLINE,
        COMPUTED = XPCOMPUTED,
        MEASUREDDATA = XPCMM,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/compass")]
    public enum Language {
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-DB-LANG-NOT-SET-YET")]
        XPDBLANGNOTSETYET,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-DB-LANG-ENG")]
        XPDBLANGENG,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-DB-LANG-GER")]
        XPDBLANGGER,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-DB-LANG-FRA")]
        XPDBLANGFRA,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-DB-LANG-POR")]
        XPDBLANGPOR,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-DB-LANG-RUS")]
        XPDBLANGRUS,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-NO-OF-DB-LANG")]
        XPNOOFDBLANG,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/compass")]
    public enum NoteChangeAction {
        
        NewAction,
        
        EditAction,
        
        DeleteAction,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/compass")]
    public enum MachineState {
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-STOPPED")]
        XPSTOPPED,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-TURNING")]
        XPTURNING,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-RUN-UP")]
        XPRUNUP,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-RUNNING")]
        XPRUNNING,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-COAST-DOWN")]
        XPCOASTDOWN,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-OTHERW")]
        XPOTHERW,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-ALL-STATES")]
        XPALLSTATES,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-INVALID-STATE")]
        XPINVALIDSTATE,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-TEMPORARY-STATE")]
        XPTEMPORARYSTATE,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-NO-OF-MACHINE-STATES")]
        XPNOOFMACHINESTATES,
        AllMachineState,
        
        /// <remarks/>
        Unknown,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/compass")]
    public enum Transducer {
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-RADIAL-ACCELEROMETER")]
        XPRADIALACCELEROMETER,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-AXIAL-ACCELEROMETER")]
        XPAXIALACCELEROMETER,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-X-ACCELEROMETER")]
        XPXACCELEROMETER,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-Y-ACCELEROMETER")]
        XPYACCELEROMETER,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-USER-TEXT-AC")]
        XPUSERTEXTAC,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-RADIAL-DISPL-TRANSDUCER")]
        XPRADIALDISPLTRANSDUCER,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-AXIAL-DISPL-TRANSDUCER")]
        XPAXIALDISPLTRANSDUCER,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-X-DISPL-TRANSDUCER")]
        XPXDISPLTRANSDUCER,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-Y-DISPL-TRANSDUCER")]
        XPYDISPLTRANSDUCER,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-USER-TEXT-DC-AC")]
        XPUSERTEXTDCAC,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-PHASE-REF-TACHO")]
        XPPHASEREFTACHO,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-PULSE-DIV-TACHO")]
        XPPULSEDIVTACHO,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-KEYBOARD-INPUT-TACHOMETER")]
        XPKEYBOARDINPUTTACHOMETER,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-ANALOG-TACHO")]
        XPANALOGTACHO,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-DC-AXIAL-DISPL-TRANSDUCER")]
        XPDCAXIALDISPLTRANSDUCER,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-THERMOMETER")]
        XPTHERMOMETER,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-USER-TEXT-DC")]
        XPUSERTEXTDC,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-MACHINE-DRIVE")]
        XPMACHINEDRIVE,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-TURNING-DRIVE")]
        XPTURNINGDRIVE,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-USER-TEXT-DI")]
        XPUSERTEXTDI,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-DANGER-RELAY")]
        XPDANGERRELAY,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-ALERT-RELAY")]
        XPALERTRELAY,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-MACHINE-STATE-RELAY")]
        XPMACHINESTATERELAY,

        [System.Xml.Serialization.SoapEnumAttribute("XP-TRIP-RELAY")]
        XPTRIPRELAY,

        [System.Xml.Serialization.SoapEnumAttribute("XP-USER-TEXT-KI")]
        XPUSERTEXTKI,

        [System.Xml.Serialization.SoapEnumAttribute("XP-MANOMETER")]
        XPMANOMETER,

        [System.Xml.Serialization.SoapEnumAttribute("XP-MEASUREMENT-TRIGGER")]
        XPMEASUREMENTTRIGGER,

        [System.Xml.Serialization.SoapEnumAttribute("XP-USER-TEXT-COMPUTED")]
        XPUSERTEXTCOMPUTED,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-NO-OF-TRANSDUCERS")]
        XPNOOFTRANSDUCERS,
        
        [System.Xml.Serialization.SoapEnumAttribute("NO-TRANSDUCER-DEFINED")]
        NOTRANSDUCERDEFINED,
        
        /// <remarks/>
        AE_PHISICAL,
        
        /// <remarks/>
        ALERTRELAY,
        
        /// <remarks/>
        CUSTOM,
        
        /// <remarks/>
        DANGERRELAY,
        
        /// <remarks/>
        DE_QP,
        
        /// <remarks/>
        ENTITYRELAY,
        
        /// <remarks/>
        INTERNALEC,
        
        /// <remarks/>
        INTERNALEXT1,
        
        /// <remarks/>
        INTERNALEXT2,
        
        /// <remarks/>
        KEYPHASOR_V,
        
        /// <remarks/>
        MACHINERYDRIVESTARTTIME,
        
        /// <remarks/>
        PROCESS1,
        
        /// <remarks/>
        RATIO,
        
        /// <remarks/>
        RELAY,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/compass")]
    public enum NodeAlarmState {
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-Off")]
        XPOff,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-On")]
        XPOn,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-Blink")]
        XPBlink,
        AllNodeAlarmState,
        
        /// <remarks/>
        alarm,
        
        /// <remarks/>
        none,
        
        /// <remarks/>
        off,
        
        /// <remarks/>
        on,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/compass")]
    public enum AlarmKind {
        
        YellowAlarm,
        
        RedAlarm,
        
        BlueAlarm,
        AllAlarmKind,
        
        /// <remarks/>
        ALARM_KIND_ALL,
        
        /// <remarks/>
        Measurement,
        
        /// <remarks/>
        System,
        
        /// <remarks/>
        WholeAlarm,
        
        /// <remarks/>
        all,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/compass")]
    public enum MeasName {
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-NO-MON")]
        XPNOMON,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-DC")]
        XPDC,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-LP")]
        XPLP,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-BP")]
        XPBP,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-XH2-MA")]
        XPXH2MA,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-X1-MA")]
        XPX1MA,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-X1-PH")]
        XPX1PH,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-X2-MA")]
        XPX2MA,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-X2-PH")]
        XPX2PH,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-X3-MA")]
        XPX3MA,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-X3-PH")]
        XPX3PH,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-X4-MA")]
        XPX4MA,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-X4-PH")]
        XPX4PH,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-X5-MA")]
        XPX5MA,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-X5-PH")]
        XPX5PH,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-X6-MA")]
        XPX6MA,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-X6-PH")]
        XPX6PH,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-X7-MA")]
        XPX7MA,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-X7-PH")]
        XPX7PH,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-X8-MA")]
        XPX8MA,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-X8-PH")]
        XPX8PH,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-X9-MA")]
        XPX9MA,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-X9-PH")]
        XPX9PH,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-X10-MA")]
        XPX10MA,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-X10-PH")]
        XPX10PH,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-AP")]
        XPAP,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-RPM")]
        XPRPM,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-DI")]
        XPDI,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-RO")]
        XPRO,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-SP")]
        XPSP,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-AS")]
        XPAS,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-CEP")]
        XPCEP,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-ES")]
        XPES,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-OCT-1")]
        XPOCT1,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-OCT-3")]
        XPOCT3,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-OCT-12")]
        XPOCT12,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-KURTH")]
        XPKURTH,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-CYDC")]
        XPCYDC,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-CYLP")]
        XPCYLP,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-CYBP")]
        XPCYBP,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-CYAS")]
        XPCYAS,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-RUAS")]
        XPRUAS,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-CDAS")]
        XPCDAS,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-LPT")]
        XPLPT,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-DUT")]
        XPDUT,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-ET")]
        XPET,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-MS")]
        XPMS,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-KI")]
        XPKI,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-MC")]
        XPMC,

        [System.Xml.Serialization.SoapEnumAttribute("XP-PHONE")]
        XPPHONE,

        [System.Xml.Serialization.SoapEnumAttribute("XP-DDC")]
        XPDDC,

        [System.Xml.Serialization.SoapEnumAttribute("XP-SMAX")]
        XPSMAX,

        [System.Xml.Serialization.SoapEnumAttribute("XP-CV")]
        XPCV,

        [System.Xml.Serialization.SoapEnumAttribute("XP-IV")]
        XPIV,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-NO-OF-MEAS-NAMES")]
        XPNOOFMEASNAMES,
        AllMeasName,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-MAXMEAS")]
        XPMAXMEAS,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-MAXXY")]
        XPMAXXY,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-RDA")]
        XPRDA,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-MINMEAS")]
        XPMINMEAS,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-RESIDUAL")]
        XPRESIDUAL,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-XXMA")]
        XPXXMA,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-XXPH")]
        XPXXPH,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-XYMA")]
        XPXYMA,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-XYPH")]
        XPXYPH,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-AUX")]
        XPAUX,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-SVS")]
        XPSVS,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-RMSMEAS")]
        XPRMSMEAS,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-CYPP")]
        XPCYPP,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-NO-OF-MEAS-ENUM")]
        XPNOOFMEASENUM,
        
        /// <remarks/>
        ALARMSTATUS,
        
        /// <remarks/>
        ALERTDELTAPHASE,
        
        /// <remarks/>
        ALERTMINUS,
        
        /// <remarks/>
        ALERTPLUS,
        
        /// <remarks/>
        ALERTSTART,
        
        /// <remarks/>
        ALERTTIMERMAX,
        
        /// <remarks/>
        AMPLALERTMODE,
        
        /// <remarks/>
        Amplitude,
        
        /// <remarks/>
        Angle1XMAIN,
        
        /// <remarks/>
        BAND,
        
        /// <remarks/>
        BASEPHASE,
        
        /// <remarks/>
        BINARY,
        
        /// <remarks/>
        BINENABLED,
        
        /// <remarks/>
        BINSTATUS,
        
        /// <remarks/>
        CompareAngleOfSpeed1XMAIN,
        
        /// <remarks/>
        DANGERMINUS,
        
        /// <remarks/>
        DANGERPLUS,
        
        /// <remarks/>
        DANGERSTART,
        
        /// <remarks/>
        DANGERTIMERMAX,
        
        /// <remarks/>
        DUT,
        
        /// <remarks/>
        DemodulatedPhase,
        
        /// <remarks/>
        DeviationFilterOrder1,
        
        /// <remarks/>
        DeviationFilterOrder2,
        
        /// <remarks/>
        DvPhaseFilterOrder1,
        
        /// <remarks/>
        DvPhaseFilterOrder2,
        
        /// <remarks/>
        Envelope,
        
        /// <remarks/>
        FALSE,
        
        /// <remarks/>
        Fas,
        
        /// <remarks/>
        FilteredOrbit,
        
        /// <remarks/>
        FirstOrderAmplitude,
        
        /// <remarks/>
        FirstOrderPhase,
        
        /// <remarks/>
        GENERIC,
        
        /// <remarks/>
        KOMPLEXC,
        
        /// <remarks/>
        LOGGING,
        
        /// <remarks/>
        LastProcessInfo,
        
        /// <remarks/>
        OVERALLPHASEALERT,
        
        /// <remarks/>
        OneCTCurrent,
        
        /// <remarks/>
        OrbitX1MA,
        
        /// <remarks/>
        OverallValues,
        
        /// <remarks/>
        P,
        
        /// <remarks/>
        PEAKTOPEAK,
        
        /// <remarks/>
        PHASEACCYSIDEA,
        
        /// <remarks/>
        PHASEACCYSIDEB,
        
        /// <remarks/>
        PHASEAXIALIE,
        
        /// <remarks/>
        PHASEAXIALSIDEA,
        
        /// <remarks/>
        PHASEAXIALSIDEB,
        
        /// <remarks/>
        PHASERADIALSIDEA,
        
        /// <remarks/>
        PHASERADIALSIDEB,
        
        /// <remarks/>
        PHASEVELYSIDEA,
        
        /// <remarks/>
        PHASEVELYSIDEB,
        
        /// <remarks/>
        POSITION,
        
        /// <remarks/>
        POTENTIALNI,
        
        /// <remarks/>
        RATIONORMALIZED,
        
        /// <remarks/>
        RELAYPOSITION,
        
        /// <remarks/>
        RMS,
        
        /// <remarks/>
        ROTATIONALSPEED,
        
        /// <remarks/>
        ROUGH_FREQUENCY_DOMAIN_SPECTRUM,
        
        /// <remarks/>
        SGL4,
        
        /// <remarks/>
        SGL8,
        
        /// <remarks/>
        SIMSQSTATUS,
        
        /// <remarks/>
        SIMSSTATUS,
        
        /// <remarks/>
        STATISTIC,
        
        /// <remarks/>
        SecondOrderAmplitude,
        
        /// <remarks/>
        SecondOrderPhase,
        
        /// <remarks/>
        SortOrbitML,
        
        /// <remarks/>
        Spectrum,
        
        /// <remarks/>
        SpeedDER_SELECT1XMAIN,
        
        /// <remarks/>
        TACHO_RAW_DAQ,
        
        /// <remarks/>
        TESTDANGER,
        
        /// <remarks/>
        TESTRELAY,
        
        /// <remarks/>
        TESTWARNING,
        
        /// <remarks/>
        Temp,
        
        /// <remarks/>
        WVF,
        
        /// <remarks/>
        X,
        
        /// <remarks/>
        XDisplacement1XMAIN,
        
        /// <remarks/>
        Xc,
        
        /// <remarks/>
        Y,
        
        /// <remarks/>
        Yc,
        
        /// <remarks/>
        awek,
        
        /// <remarks/>
        from6000,
        
        /// <remarks/>
        measHydroEccentricity,
        
        /// <remarks/>
        measHydroRotor,
        
        /// <remarks/>
        measPeak2Peak,
        
        /// <remarks/>
        measTorsional,
        
        /// <remarks/>
        measTransAE,
        
        /// <remarks/>
        measTransCrest,
        
        /// <remarks/>
        measTransValues,
        
        /// <remarks/>
        measTransVelocity,
        
        /// <remarks/>
        measTrend,
        
        /// <remarks/>
        measUnknown,
        
        /// <remarks/>
        measXYCompare,
        
        /// <remarks/>
        mnPeakValues,
        
        /// <remarks/>
        mnResource,
        
        /// <remarks/>
        mnUnbalValues,
        
        /// <remarks/>
        mug,
        
        /// <remarks/>
        skf12,
        
        /// <remarks/>
        skf6,
        
        /// <remarks/>
        ContinuousFFT,
        
        // Values the current client code names (newer contract).
        AlarmEvents, INST_RPM_1, INST_RPM_2, ISO10816_7, MD_ACE_V, MD_AC_DC_V, MD_AC_G, MD_AC_M12_A, MD_AC_M12_G, MD_AC_M12_V, MD_AC_PEAK_A, MD_AC_PEAK_G, MD_AC_RMS_12_A, MD_AC_RMS_A, MD_AC_RMS_A_12, MD_AC_RMS_HP_A, MD_AC_RMS_MF_A, MD_AC_RMS_RT_A, MD_AC_RMS_ST_A, MD_AC_TRUE_A, MD_AC_TRUE_G, MD_AC_TRUE_V, MD_AC_V, MD_AIRGAP, MD_BLADETIP, MD_BODE_FREQ, MD_DC_A, MD_DC_G, MD_DC_GAP, MD_DC_GAP_STEP, MD_DERIVED_SPECTRUM, MD_DIG_OUT, MD_GAP_STEP, MD_HARM_1_A, MD_HARM_1_G, MD_HARM_2_A, MD_HARM_2_G, MD_HARM_2_V, MD_HARM_3_A, MD_HARM_3_G, MD_HARM_3_V, MD_MF, MD_PEAK_A, MD_PEAK_G, MD_PEAK_M12_A, MD_PEAK_M12_G, MD_PEAK_M12_V, MD_PEAK_TRANS_NORM_A, MD_PEAK_TRANS_NORM_G, MD_PEAK_TRANS_NORM_V, MD_PEAK_US_A, MD_PEAK_US_G, MD_PEAK_US_V, MD_PEAK_V_SPECTRUM, MD_RT, MD_TEMP, MD_VMETER, MachineState, ORDER_INV_ACC, ORDER_INV_DISP, ORDER_INV_POS, ORDER_INV_VELOC, SE_GAPVOLTAGE,
        // The spectra the server names: auto spectrum, cepstrum, run-up and coast-down spectra; and its DC value.
        MD_RAW_SPECTRUM = XPAS, MD_CEPSTRUM = XPCEP, MD_RU_SPECTRUM = XPRUAS, MD_CD_SPECTRUM = XPCDAS, MD_DC_V = XPDC,
        // The CPB (1/1, 1/3, 1/12 octave) spectra, by the names of the data model's flags and of the plots' CPB displays.
        MD_FD_RMS_A = XPOCT1, MD_FD_RMS_G = XPOCT3, MD_FD_RMS_V = XPOCT12, Ru = XPOCT1, Cd = XPOCT3, Ra = XPOCT12,
        // Its 1X vector (magnitude, phase) and its dual time waveform (orbit).
        MD_HARM_1_V = XPX1MA, MD_PEAK_V = XPX1PH, MD_DUT = XPDUT,
        // Its digital input and relay output, the digital and logic measurements.
        MD_LOGIC_FREQ = XPDI, MD_RELAY_STATUS = XPRO,
        // Its machine-state measurement (the states the CMM detects).
        MD_MACHINE_STATE = XPMS,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/compass")]
    public enum Detector {
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-RMS")]
        XPRMS,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-RMS-P")]
        XPRMSP,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-RMS-PP")]
        XPRMSPP,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-PEAK")]
        XPPEAK,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-PEAK-TO-PEAK")]
        XPPEAKTOPEAK,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-PEAK-DIV-RMS")]
        XPPEAKDIVRMS,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-PEAK-MUL-RMS")]
        XPPEAKMULRMS,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-ORBIT-PEAK")]
        XPORBITPEAK,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-ESD")]
        XPESD,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-OLD-NO-OF-DETECTORS")]
        XPOLDNOOFDETECTORS,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-DSMAX")]
        XPDSMAX,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-MAXXY-RMS")]
        XPMAXXYRMS,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-MAXXY-P")]
        XPMAXXYP,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-MAXXY-PP")]
        XPMAXXYPP,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-NO-OF-DETECTORS")]
        XPNOOFDETECTORS,
        
        [System.Xml.Serialization.SoapEnumAttribute("NO-DETECTOR-DEFINED")]
        NODETECTORDEFINED,
        
        /// <remarks/>
        AC,
        
        /// <remarks/>
        Absolute,
        
        /// <remarks/>
        CREST,
        
        /// <remarks/>
        CW,
        
        /// <remarks/>
        DC,
        
        /// <remarks/>
        KOMPLEX,
        
        /// <remarks/>
        MAXXY,
        
        /// <remarks/>
        MAXXY1,
        
        /// <remarks/>
        MAXXYPP,
        
        /// <remarks/>
        MAX_X_Y_PP,
        
        /// <remarks/>
        MAX_X_Y_Pk,
        
        /// <remarks/>
        MAX_X_Y_RMS,
        
        /// <remarks/>
        None,
        
        /// <remarks/>
        PEAK,
        
        /// <remarks/>
        Peak,
        
        /// <remarks/>
        PeakPeak,
        
        /// <remarks/>
        RMS,
        
        /// <remarks/>
        SQUARE,
        
        /// <remarks/>
        SQUAREDSECONDORDER,
        
        /// <remarks/>
        Smax_1040,
        
        /// <remarks/>
        True,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/compass")]
    public enum Integration {
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-INTEGRATION-0")]
        XPINTEGRATION0,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-INTEGRATION-1")]
        XPINTEGRATION1,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-INTEGRATION-2")]
        XPINTEGRATION2,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-NO-OF-NO-OF-INTEGRATIONS")]
        XPNOOFNOOFINTEGRATIONS,
        
        [System.Xml.Serialization.SoapEnumAttribute("NO-INTEGRATION-DEFINED")]
        NOINTEGRATIONDEFINED,
        
        /// <remarks/>
        DOUBLE_INTEGRATION,
        
        /// <remarks/>
        INTEGRATION_DEFAULT,
        
        /// <remarks/>
        SINGLE_INTEGRATION,
        
        /// <remarks/>
        TRIPPLE_INTEGRATION,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/compass")]
    public enum AmplitudeScale {
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-LOGARITHMIC")]
        XPLOGARITHMIC,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-LINEAR")]
        XPLINEAR,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-NO-OF-SCALINGS")]
        XPNOOFSCALINGS,
        
        [System.Xml.Serialization.SoapEnumAttribute("NO-AMPLITUDESCALE-DEFINED")]
        NOAMPLITUDESCALEDEFINED,
        
        /// <remarks/>
        LOGARITHMIC,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/compass")]
    public enum Weighting {
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-RECTANGULAR")]
        XPRECTANGULAR,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-HANNING")]
        XPHANNING,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-NO-OF-WEIGHTING-MODES")]
        XPNOOFWEIGHTINGMODES,
        
        [System.Xml.Serialization.SoapEnumAttribute("NO-WEIGHTING-DEFINED")]
        NOWEIGHTINGDEFINED,
        
        /// <remarks/>
        CWeighting,
    }
}
