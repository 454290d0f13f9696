namespace NorsaVex.Compass.WebServiceDef.LogViewService {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/compass")]
    public enum AlarmCode {
        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-ALERT-HIGH")]
        XPACOALERTHIGH,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-ALERT-LOW")]
        XPACOALERTLOW,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-ALERT-LEAD")]
        XPACOALERTLEAD,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-ALERT-LAG")]
        XPACOALERTLAG,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-ALERT-ACT")]
        XPACOALERTACT,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-ALERT-DEL")]
        XPACOALERTDEL,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-ALERT-PAS")]
        XPACOALERTPAS,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-ALERT-TREND")]
        XPACOALERTTREND,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-RELAY-ALERT")]
        XPACORELAYALERT,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-ALERT-DUM0")]
        XPACOALERTDUM0,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-ALERT-DUM1")]
        XPACOALERTDUM1,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-ALERT-DUM2")]
        XPACOALERTDUM2,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-ALERT-DUM3")]
        XPACOALERTDUM3,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-ALERT-DUM4")]
        XPACOALERTDUM4,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-ALERT-DUM5")]
        XPACOALERTDUM5,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-ALERT-DUM6")]
        XPACOALERTDUM6,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-ALERT-DUM7")]
        XPACOALERTDUM7,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-ALERT-DUM8")]
        XPACOALERTDUM8,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-ALERT-DUM9")]
        XPACOALERTDUM9,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-DANGER-HIGH")]
        XPACODANGERHIGH,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-DANGER-LOW")]
        XPACODANGERLOW,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-DANGER-LEAD")]
        XPACODANGERLEAD,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-DANGER-LAG")]
        XPACODANGERLAG,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-DANGER-ACT")]
        XPACODANGERACT,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-DANGER-DEL")]
        XPACODANGERDEL,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-DANGER-PAS")]
        XPACODANGERPAS,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-RELAY-DANGER")]
        XPACORELAYDANGER,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-DANGER-DUM0")]
        XPACODANGERDUM0,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-DANGER-DUM1")]
        XPACODANGERDUM1,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-DANGER-DUM2")]
        XPACODANGERDUM2,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-DANGER-DUM3")]
        XPACODANGERDUM3,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-DANGER-DUM4")]
        XPACODANGERDUM4,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-DANGER-DUM5")]
        XPACODANGERDUM5,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-DANGER-DUM6")]
        XPACODANGERDUM6,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-DANGER-DUM7")]
        XPACODANGERDUM7,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-DANGER-DUM8")]
        XPACODANGERDUM8,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-DANGER-DUM9")]
        XPACODANGERDUM9,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-OVERLOAD")]
        XPACOOVERLOAD,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-TRACKING-ERROR")]
        XPACOTRACKINGERROR,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-TACHO-ERROR")]
        XPACOTACHOERROR,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-ANALYZER-OVERLOAD")]
        XPACOANALYZEROVERLOAD,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-ANALYZER-TRACKING-ERROR")]
        XPACOANALYZERTRACKINGERROR,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-ANALYZER-TACHO-ERROR")]
        XPACOANALYZERTACHOERROR,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-SETUP-ERROR")]
        XPACOSETUPERROR,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-RELAY-ERROR")]
        XPACORELAYERROR,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-DC-MUX-ERROR")]
        XPACODCMUXERROR,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-SYSTEM-DUM0")]
        XPACOSYSTEMDUM0,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-PSEUDO-FAILED")]
        XPACOPSEUDOFAILED,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-POWER-FAILED")]
        XPACOPOWERFAILED,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CALIBRATION-ERROR")]
        XPACOCALIBRATIONERROR,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-PROGRAM-ERROR")]
        XPACOPROGRAMERROR,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-ADC-ERROR")]
        XPACOADCERROR,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-ANALYZER-SAMPLE-LOST")]
        XPACOANALYZERSAMPLELOST,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-ANALYZER-TIME-OUT")]
        XPACOANALYZERTIMEOUT,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-STACK-ERROR")]
        XPACOSTACKERROR,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-ILLEGAL-INSTR")]
        XPACOILLEGALINSTR,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-LO-TEMPERATURE")]
        XPACOLOTEMPERATURE,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-HI-TEMPERATURE")]
        XPACOHITEMPERATURE,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-THERMOMETER-ERROR")]
        XPACOTHERMOMETERERROR,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-VM-ACCESS-ERROR")]
        XPACOVMACCESSERROR,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CONFIG-ERROR")]
        XPACOCONFIGERROR,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-MAX-WRITINGS-EXCEEDED")]
        XPACOMAXWRITINGSEXCEEDED,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-NO-SYS-ALARM")]
        XPACONOSYSALARM,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CHECKSUM-ERROR")]
        XPACOCHECKSUMERROR,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-RAM-CHECK-ERROR")]
        XPACORAMCHECKERROR,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-PROGRAM-TOO-LARGE")]
        XPACOPROGRAMTOOLARGE,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-MODULE-ACCESS-ERROR")]
        XPACOMODULEACCESSERROR,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-SELFTEST-FAILED")]
        XPACOSELFTESTFAILED,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-OSCILLATOR-ERROR")]
        XPACOOSCILLATORERROR,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-VERSION-ERROR")]
        XPACOVERSIONERROR,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-OUT-OF-TACHOLINES")]
        XPACOOUTOFTACHOLINES,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-DUE")]
        XPACODUE,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-SW-SYS-ALARM")]
        XPACOSWSYSALARM,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-INVALID-VALUE")]
        XPACOINVALIDVALUE,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-BLANK-VALUE")]
        XPACOBLANKVALUE,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-DISABLED-SETUP")]
        XPACODISABLEDSETUP,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-NO-SETUP-EXISTS")]
        XPACONOSETUPEXISTS,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-DATABASE-FULL")]
        XPACODATABASEFULL,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-DATABASE-DANGER")]
        XPACODATABASEDANGER,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-DATABASE-ALERT")]
        XPACODATABASEALERT,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-BACKUP-ERROR")]
        XPACOBACKUPERROR,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-BACKUP-DUE")]
        XPACOBACKUPDUE,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-VM-BUFFER-FULL")]
        XPACOVMBUFFERFULL,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-USER-DEF-TIMEOUT")]
        XPACOUSERDEFTIMEOUT,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-COMM-NOT-STARTED")]
        XPACOCOMMNOTSTARTED,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-NOT-INSTALLED")]
        XPACONOTINSTALLED,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-DIAL-UNKNOWN-ERROR")]
        XPACODIALUNKNOWNERROR,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-DIAL-LINE-IN-USE")]
        XPACODIALLINEINUSE,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-DIAL-ABORTED")]
        XPACODIALABORTED,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-DIAL-INVALID-ARGUMENTS")]
        XPACODIALINVALIDARGUMENTS,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-DIAL-INVALID-PHONE-NO")]
        XPACODIALINVALIDPHONENO,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-DIAL-INVALID-SPEED")]
        XPACODIALINVALIDSPEED,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-SERIAL-CANNOT-OPEN")]
        XPACOSERIALCANNOTOPEN,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-SERIAL-IOCTL-FAILED")]
        XPACOSERIALIOCTLFAILED,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-DIAL-NO-MODEM")]
        XPACODIALNOMODEM,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-DIAL-NO-DIAL-TONE")]
        XPACODIALNODIALTONE,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-DIAL-PHONE-BUSY")]
        XPACODIALPHONEBUSY,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-DIAL-NO-CARRIER")]
        XPACODIALNOCARRIER,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-DIAL-NO-ANSWER")]
        XPACODIALNOANSWER,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CVM-SWA-1")]
        XPACOCVMSWA1,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CVM-SWA-2")]
        XPACOCVMSWA2,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CVM-SWA-3")]
        XPACOCVMSWA3,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CVM-SWA-4")]
        XPACOCVMSWA4,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CVM-SWA-5")]
        XPACOCVMSWA5,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CVM-SWA-6")]
        XPACOCVMSWA6,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CVM-SWA-7")]
        XPACOCVMSWA7,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CVM-SWA-8")]
        XPACOCVMSWA8,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CVM-SWA-9")]
        XPACOCVMSWA9,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CVM-SWA-10")]
        XPACOCVMSWA10,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CVM-SWA-11")]
        XPACOCVMSWA11,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CVM-SWA-12")]
        XPACOCVMSWA12,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CVM-SWA-13")]
        XPACOCVMSWA13,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CVM-SWA-14")]
        XPACOCVMSWA14,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CVM-SWA-15")]
        XPACOCVMSWA15,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CVM-SWA-16")]
        XPACOCVMSWA16,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CVM-SWA-17")]
        XPACOCVMSWA17,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CVM-SWA-18")]
        XPACOCVMSWA18,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CVM-SWA-19")]
        XPACOCVMSWA19,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CVM-SWA-20")]
        XPACOCVMSWA20,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CVM-SWA-21")]
        XPACOCVMSWA21,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CVM-SWA-22")]
        XPACOCVMSWA22,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CVM-SWA-23")]
        XPACOCVMSWA23,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CVM-SWA-24")]
        XPACOCVMSWA24,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CVM-SWA-25")]
        XPACOCVMSWA25,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CVM-SWA-26")]
        XPACOCVMSWA26,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CVM-SWA-27")]
        XPACOCVMSWA27,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CVM-SWA-28")]
        XPACOCVMSWA28,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CVM-SWA-29")]
        XPACOCVMSWA29,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CVM-SWA-30")]
        XPACOCVMSWA30,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CVM-SWA-31")]
        XPACOCVMSWA31,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CVM-SWA-32")]
        XPACOCVMSWA32,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CVM-SWA-33")]
        XPACOCVMSWA33,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CVM-SWA-34")]
        XPACOCVMSWA34,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CVM-SWA-35")]
        XPACOCVMSWA35,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CVM-SWA-36")]
        XPACOCVMSWA36,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CVM-SWA-37")]
        XPACOCVMSWA37,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CVM-SWA-38")]
        XPACOCVMSWA38,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CVM-SWA-39")]
        XPACOCVMSWA39,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CVM-SWA-40")]
        XPACOCVMSWA40,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CVM-SWA-41")]
        XPACOCVMSWA41,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CVM-SWA-42")]
        XPACOCVMSWA42,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CVM-SWA-43")]
        XPACOCVMSWA43,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CVM-SWA-44")]
        XPACOCVMSWA44,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CVM-SWA-45")]
        XPACOCVMSWA45,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CVM-SWA-46")]
        XPACOCVMSWA46,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CVM-SWA-47")]
        XPACOCVMSWA47,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CVM-SWA-48")]
        XPACOCVMSWA48,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CVM-SWA-49")]
        XPACOCVMSWA49,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CVM-SWA-50")]
        XPACOCVMSWA50,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CVM-SWA-51")]
        XPACOCVMSWA51,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CVM-SWA-52")]
        XPACOCVMSWA52,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CVM-SWA-53")]
        XPACOCVMSWA53,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CVM-SWA-54")]
        XPACOCVMSWA54,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CVM-SWA-55")]
        XPACOCVMSWA55,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CVM-SWA-56")]
        XPACOCVMSWA56,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CVM-SWA-57")]
        XPACOCVMSWA57,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CVM-SWA-58")]
        XPACOCVMSWA58,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CVM-SWA-59")]
        XPACOCVMSWA59,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CVM-SWA-60")]
        XPACOCVMSWA60,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-REMOVED-MEMCARD")]
        XPACOREMOVEDMEMCARD,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-PROGRAM-NOT-STORED")]
        XPACOPROGRAMNOTSTORED,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-VM-ALARM-1")]
        XPACOVMALARM1,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-VM-ALARM-2")]
        XPACOVMALARM2,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-VM-ALARM-3")]
        XPACOVMALARM3,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-VM-ALARM-4")]
        XPACOVMALARM4,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-VM-ALARM-5")]
        XPACOVMALARM5,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CANNOT-START-SERVICE")]
        XPACOCANNOTSTARTSERVICE,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CANNOT-CONNECT-DA-SERVER")]
        XPACOCANNOTCONNECTDASERVER,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CANNOT-DISCONNECT-DA-SERVER")]
        XPACOCANNOTDISCONNECTDASERVER,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CANNOT-REFRESH-DA-SERVER")]
        XPACOCANNOTREFRESHDASERVER,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-DA-SERVER-SHUTDOWN")]
        XPACODASERVERSHUTDOWN,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-DA-SERVER-UNAVAILABLE")]
        XPACODASERVERUNAVAILABLE,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CANNOT-CONNECT-AE-SERVER")]
        XPACOCANNOTCONNECTAESERVER,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CANNOT-DISCONNECT-AE-SERVER")]
        XPACOCANNOTDISCONNECTAESERVER,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CANNOT-REFRESH-AE-SERVER")]
        XPACOCANNOTREFRESHAESERVER,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-AE-SERVER-SHUTDOWN")]
        XPACOAESERVERSHUTDOWN,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-AE-SERVER-UNAVAILABLE")]
        XPACOAESERVERUNAVAILABLE,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-UNKNOWN-EVENT-ATTRIBUTES")]
        XPACOUNKNOWNEVENTATTRIBUTES,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-HANDLE-EVENTS-ERROR")]
        XPACOHANDLEEVENTSERROR,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-ACK-EVENTS-ERROR")]
        XPACOACKEVENTSERROR,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-HANDLE-ITEMS-ERROR")]
        XPACOHANDLEITEMSERROR,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-COMPASS-COMMUNICATION-ERROR")]
        XPACOCOMPASSCOMMUNICATIONERROR,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-FAILED-TO-SUBSCRIBE-TO-ITEM")]
        XPACOFAILEDTOSUBSCRIBETOITEM,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-DATA-BUFFER-OVERRUN")]
        XPACODATABUFFEROVERRUN,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-ALARM-BUFFER-OVERRUN")]
        XPACOALARMBUFFEROVERRUN,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-ILLEGAL-ALIAS-DEFINITION")]
        XPACOILLEGALALIASDEFINITION,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-ALIAS-RUNTIME-ERROR")]
        XPACOALIASRUNTIMEERROR,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-BAD-NO-DATA-AVAILABLE")]
        XPACOBADNODATAAVAILABLE,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-BAD-SENSOR-FAILURE")]
        XPACOBADSENSORFAILURE,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-UNCERTAIN-LOWER-LIMIT-EXCEEDED")]
        XPACOUNCERTAINLOWERLIMITEXCEEDED,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-UNCERTAIN-HIGHER-LIMIT-EXCEEDED")]
        XPACOUNCERTAINHIGHERLIMITEXCEEDED,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-UNCERTAIN-TRIGGER-TIMEOUT")]
        XPACOUNCERTAINTRIGGERTIMEOUT,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-VECTOR-COMPANION-CHANNEL-SENSOR-OK-VIOLATION")]
        XPACOVECTORCOMPANIONCHANNELSENSOROKVIOLATION,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-ILLEGAL-PHASE")]
        XPACOILLEGALPHASE,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-ILLEGAL-AMPLITUDE")]
        XPACOILLEGALAMPLITUDE,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-BAD")]
        XPACOBAD,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-UNCERTAIN")]
        XPACOUNCERTAIN,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-UNKNOWN-ERROR-FROM-AE-SERVER")]
        XPACOUNKNOWNERRORFROMAESERVER,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-OPC-CLIENT-DISCONNECT")]
        XPACOOPCCLIENTDISCONNECT,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-CONNECTION-LOST")]
        XPACOCMMCONNECTIONLOST,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-SYSTEM-ALARM")]
        XPACOCMMSYSTEMALARM,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-GENERAL-ALARM")]
        XPACOCMMGENERALALARM,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-PANIC")]
        XPACOCMMPANIC,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-OUT-OF-MEMORY")]
        XPACOCMMOUTOFMEMORY,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-05")]
        XPACOCMMUNSPECIFIED05,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-06")]
        XPACOCMMUNSPECIFIED06,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-07")]
        XPACOCMMUNSPECIFIED07,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-08")]
        XPACOCMMUNSPECIFIED08,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-09")]
        XPACOCMMUNSPECIFIED09,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-10")]
        XPACOCMMUNSPECIFIED10,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-11")]
        XPACOCMMUNSPECIFIED11,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-12")]
        XPACOCMMUNSPECIFIED12,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-13")]
        XPACOCMMUNSPECIFIED13,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-14")]
        XPACOCMMUNSPECIFIED14,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-15")]
        XPACOCMMUNSPECIFIED15,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-16")]
        XPACOCMMUNSPECIFIED16,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-17")]
        XPACOCMMUNSPECIFIED17,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-18")]
        XPACOCMMUNSPECIFIED18,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-19")]
        XPACOCMMUNSPECIFIED19,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-20")]
        XPACOCMMUNSPECIFIED20,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-21")]
        XPACOCMMUNSPECIFIED21,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-22")]
        XPACOCMMUNSPECIFIED22,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-23")]
        XPACOCMMUNSPECIFIED23,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-24")]
        XPACOCMMUNSPECIFIED24,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-25")]
        XPACOCMMUNSPECIFIED25,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-26")]
        XPACOCMMUNSPECIFIED26,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-27")]
        XPACOCMMUNSPECIFIED27,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-28")]
        XPACOCMMUNSPECIFIED28,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-29")]
        XPACOCMMUNSPECIFIED29,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-30")]
        XPACOCMMUNSPECIFIED30,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-31")]
        XPACOCMMUNSPECIFIED31,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-32")]
        XPACOCMMUNSPECIFIED32,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-33")]
        XPACOCMMUNSPECIFIED33,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-34")]
        XPACOCMMUNSPECIFIED34,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-35")]
        XPACOCMMUNSPECIFIED35,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-36")]
        XPACOCMMUNSPECIFIED36,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-37")]
        XPACOCMMUNSPECIFIED37,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-38")]
        XPACOCMMUNSPECIFIED38,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-39")]
        XPACOCMMUNSPECIFIED39,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-40")]
        XPACOCMMUNSPECIFIED40,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-41")]
        XPACOCMMUNSPECIFIED41,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-42")]
        XPACOCMMUNSPECIFIED42,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-43")]
        XPACOCMMUNSPECIFIED43,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-44")]
        XPACOCMMUNSPECIFIED44,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-45")]
        XPACOCMMUNSPECIFIED45,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-46")]
        XPACOCMMUNSPECIFIED46,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-47")]
        XPACOCMMUNSPECIFIED47,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-48")]
        XPACOCMMUNSPECIFIED48,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-49")]
        XPACOCMMUNSPECIFIED49,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-50")]
        XPACOCMMUNSPECIFIED50,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-51")]
        XPACOCMMUNSPECIFIED51,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-52")]
        XPACOCMMUNSPECIFIED52,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-53")]
        XPACOCMMUNSPECIFIED53,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-54")]
        XPACOCMMUNSPECIFIED54,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-55")]
        XPACOCMMUNSPECIFIED55,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-56")]
        XPACOCMMUNSPECIFIED56,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-57")]
        XPACOCMMUNSPECIFIED57,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-58")]
        XPACOCMMUNSPECIFIED58,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-59")]
        XPACOCMMUNSPECIFIED59,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-60")]
        XPACOCMMUNSPECIFIED60,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-61")]
        XPACOCMMUNSPECIFIED61,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-62")]
        XPACOCMMUNSPECIFIED62,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-63")]
        XPACOCMMUNSPECIFIED63,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-64")]
        XPACOCMMUNSPECIFIED64,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-65")]
        XPACOCMMUNSPECIFIED65,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-66")]
        XPACOCMMUNSPECIFIED66,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-67")]
        XPACOCMMUNSPECIFIED67,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-68")]
        XPACOCMMUNSPECIFIED68,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-69")]
        XPACOCMMUNSPECIFIED69,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-70")]
        XPACOCMMUNSPECIFIED70,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-71")]
        XPACOCMMUNSPECIFIED71,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-72")]
        XPACOCMMUNSPECIFIED72,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-73")]
        XPACOCMMUNSPECIFIED73,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-74")]
        XPACOCMMUNSPECIFIED74,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-75")]
        XPACOCMMUNSPECIFIED75,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-76")]
        XPACOCMMUNSPECIFIED76,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-77")]
        XPACOCMMUNSPECIFIED77,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-78")]
        XPACOCMMUNSPECIFIED78,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-79")]
        XPACOCMMUNSPECIFIED79,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-80")]
        XPACOCMMUNSPECIFIED80,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-81")]
        XPACOCMMUNSPECIFIED81,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-82")]
        XPACOCMMUNSPECIFIED82,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-83")]
        XPACOCMMUNSPECIFIED83,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-84")]
        XPACOCMMUNSPECIFIED84,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-85")]
        XPACOCMMUNSPECIFIED85,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-86")]
        XPACOCMMUNSPECIFIED86,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-87")]
        XPACOCMMUNSPECIFIED87,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-88")]
        XPACOCMMUNSPECIFIED88,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-89")]
        XPACOCMMUNSPECIFIED89,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-90")]
        XPACOCMMUNSPECIFIED90,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-91")]
        XPACOCMMUNSPECIFIED91,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-92")]
        XPACOCMMUNSPECIFIED92,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-93")]
        XPACOCMMUNSPECIFIED93,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-94")]
        XPACOCMMUNSPECIFIED94,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-95")]
        XPACOCMMUNSPECIFIED95,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-96")]
        XPACOCMMUNSPECIFIED96,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-97")]
        XPACOCMMUNSPECIFIED97,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-98")]
        XPACOCMMUNSPECIFIED98,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-CMM-UNSPECIFIED-99")]
        XPACOCMMUNSPECIFIED99,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-VC6K-UNSPECIFIED-00")]
        XPACOVC6KUNSPECIFIED00,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-VC6K-UNSPECIFIED-01")]
        XPACOVC6KUNSPECIFIED01,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-VC6K-UNSPECIFIED-02")]
        XPACOVC6KUNSPECIFIED02,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-VC6K-UNSPECIFIED-03")]
        XPACOVC6KUNSPECIFIED03,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-VC6K-UNSPECIFIED-04")]
        XPACOVC6KUNSPECIFIED04,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-VC6K-UNSPECIFIED-05")]
        XPACOVC6KUNSPECIFIED05,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-VC6K-UNSPECIFIED-06")]
        XPACOVC6KUNSPECIFIED06,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-VC6K-UNSPECIFIED-07")]
        XPACOVC6KUNSPECIFIED07,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-VC6K-UNSPECIFIED-08")]
        XPACOVC6KUNSPECIFIED08,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-VC6K-UNSPECIFIED-09")]
        XPACOVC6KUNSPECIFIED09,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-VC6K-UNSPECIFIED-10")]
        XPACOVC6KUNSPECIFIED10,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-VC6K-UNSPECIFIED-11")]
        XPACOVC6KUNSPECIFIED11,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-VC6K-UNSPECIFIED-12")]
        XPACOVC6KUNSPECIFIED12,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-VC6K-UNSPECIFIED-13")]
        XPACOVC6KUNSPECIFIED13,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-VC6K-UNSPECIFIED-14")]
        XPACOVC6KUNSPECIFIED14,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-VC6K-UNSPECIFIED-15")]
        XPACOVC6KUNSPECIFIED15,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-VC6K-UNSPECIFIED-16")]
        XPACOVC6KUNSPECIFIED16,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-VC6K-UNSPECIFIED-17")]
        XPACOVC6KUNSPECIFIED17,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-VC6K-UNSPECIFIED-18")]
        XPACOVC6KUNSPECIFIED18,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-VC6K-UNSPECIFIED-19")]
        XPACOVC6KUNSPECIFIED19,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-VC6K-UNSPECIFIED-20")]
        XPACOVC6KUNSPECIFIED20,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-VC6K-UNSPECIFIED-21")]
        XPACOVC6KUNSPECIFIED21,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-VC6K-UNSPECIFIED-22")]
        XPACOVC6KUNSPECIFIED22,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-VC6K-UNSPECIFIED-23")]
        XPACOVC6KUNSPECIFIED23,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-VC6K-UNSPECIFIED-24")]
        XPACOVC6KUNSPECIFIED24,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-VC6K-UNSPECIFIED-25")]
        XPACOVC6KUNSPECIFIED25,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-VC6K-UNSPECIFIED-26")]
        XPACOVC6KUNSPECIFIED26,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-VC6K-UNSPECIFIED-27")]
        XPACOVC6KUNSPECIFIED27,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-VC6K-UNSPECIFIED-28")]
        XPACOVC6KUNSPECIFIED28,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-VC6K-UNSPECIFIED-29")]
        XPACOVC6KUNSPECIFIED29,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-VC6K-UNSPECIFIED-30")]
        XPACOVC6KUNSPECIFIED30,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-VC6K-UNSPECIFIED-31")]
        XPACOVC6KUNSPECIFIED31,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-VC6K-UNSPECIFIED-32")]
        XPACOVC6KUNSPECIFIED32,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-VC6K-UNSPECIFIED-33")]
        XPACOVC6KUNSPECIFIED33,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-VC6K-UNSPECIFIED-34")]
        XPACOVC6KUNSPECIFIED34,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-VC6K-UNSPECIFIED-35")]
        XPACOVC6KUNSPECIFIED35,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-VC6K-UNSPECIFIED-36")]
        XPACOVC6KUNSPECIFIED36,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-VC6K-UNSPECIFIED-37")]
        XPACOVC6KUNSPECIFIED37,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-VC6K-UNSPECIFIED-38")]
        XPACOVC6KUNSPECIFIED38,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-VC6K-UNSPECIFIED-39")]
        XPACOVC6KUNSPECIFIED39,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-VC6K-UNSPECIFIED-40")]
        XPACOVC6KUNSPECIFIED40,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-VC6K-UNSPECIFIED-41")]
        XPACOVC6KUNSPECIFIED41,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-VC6K-UNSPECIFIED-42")]
        XPACOVC6KUNSPECIFIED42,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-VC6K-UNSPECIFIED-43")]
        XPACOVC6KUNSPECIFIED43,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-VC6K-UNSPECIFIED-44")]
        XPACOVC6KUNSPECIFIED44,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-VC6K-UNSPECIFIED-45")]
        XPACOVC6KUNSPECIFIED45,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-VC6K-UNSPECIFIED-46")]
        XPACOVC6KUNSPECIFIED46,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-VC6K-UNSPECIFIED-47")]
        XPACOVC6KUNSPECIFIED47,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-VC6K-UNSPECIFIED-48")]
        XPACOVC6KUNSPECIFIED48,

        [System.Xml.Serialization.SoapEnumAttribute("XP-ACO-VC6K-UNSPECIFIED-49")]
        XPACOVC6KUNSPECIFIED49,

        [System.Xml.Serialization.SoapEnumAttribute("XP-NO-OF-ALARM-CODES")]
        XPNOOFALARMCODES,

        AllAlarmCode,
        
        /// <remarks/>
        NUMBER_OF_LOGVIEW_ALARMS,
        
        /// <remarks/>
        all,
    }
}
