namespace NorsaVex.CMM.Common {
    using System.Xml.Serialization;
    
    
    /// <summary>
    /// Each member's XmlEnum text is its serialized name and its BackendEnum names the backend
    /// measurement kind it maps to. Several members share one backend kind, so mapping back from
    /// the backend cannot tell them apart.
    /// </summary>
    public enum EValueType {
        
        /// <summary>
        /// Serialized as a dash rather than "none"; stored XML with "-" reads back as this member.
        /// </summary>
        [System.Xml.Serialization.XmlEnumAttribute("-")]
        [BackendEnum(NorsaVex.CMM.cvmWebService.MeasKindEnum.CMKNOMON)]
        none,
        
        [System.Xml.Serialization.XmlEnumAttribute("DC")]
        [BackendEnum(NorsaVex.CMM.cvmWebService.MeasKindEnum.CMKDC)]
        DC,
        
        [System.Xml.Serialization.XmlEnumAttribute("LP")]
        [BackendEnum(NorsaVex.CMM.cvmWebService.MeasKindEnum.CMKLP)]
        LP,
        
        [System.Xml.Serialization.XmlEnumAttribute("BP")]
        [BackendEnum(NorsaVex.CMM.cvmWebService.MeasKindEnum.CMKBP)]
        BP,
        
        [System.Xml.Serialization.XmlEnumAttribute("RO")]
        [BackendEnum(NorsaVex.CMM.cvmWebService.MeasKindEnum.CMKRO)]
        RO,
        
        [System.Xml.Serialization.XmlEnumAttribute("LV")]
        [BackendEnum(NorsaVex.CMM.cvmWebService.MeasKindEnum.CMKLV)]
        LV,
        
        [System.Xml.Serialization.XmlEnumAttribute("RPM")]
        [BackendEnum(NorsaVex.CMM.cvmWebService.MeasKindEnum.CMKRPM)]
        RPM,
        
        [System.Xml.Serialization.XmlEnumAttribute("BCU")]
        [BackendEnum(NorsaVex.CMM.cvmWebService.MeasKindEnum.CMKBCU)]
        BCU,
        
        [System.Xml.Serialization.XmlEnumAttribute("XH2MA")]
        [BackendEnum(NorsaVex.CMM.cvmWebService.MeasKindEnum.CMKXH2MA)]
        XH2MA,
        
        [System.Xml.Serialization.XmlEnumAttribute("X1MA")]
        [BackendEnum(NorsaVex.CMM.cvmWebService.MeasKindEnum.CMKX1MA)]
        X1MA,
        
        [System.Xml.Serialization.XmlEnumAttribute("X1PH")]
        [BackendEnum(NorsaVex.CMM.cvmWebService.MeasKindEnum.CMKX1PH)]
        X1PH,
        
        [System.Xml.Serialization.XmlEnumAttribute("X2MA")]
        [BackendEnum(NorsaVex.CMM.cvmWebService.MeasKindEnum.CMKX2MA)]
        X2MA,
        
        [System.Xml.Serialization.XmlEnumAttribute("X2PH")]
        [BackendEnum(NorsaVex.CMM.cvmWebService.MeasKindEnum.CMKX2PH)]
        X2PH,
        
        [System.Xml.Serialization.XmlEnumAttribute("MIN")]
        [BackendEnum(NorsaVex.CMM.cvmWebService.MeasKindEnum.CMKMINMEAS)]
        MIN,
        
        [System.Xml.Serialization.XmlEnumAttribute("MAX")]
        [BackendEnum(NorsaVex.CMM.cvmWebService.MeasKindEnum.CMKMAXMEAS)]
        MAX,
        
        [System.Xml.Serialization.XmlEnumAttribute("RMS")]
        [BackendEnum(NorsaVex.CMM.cvmWebService.MeasKindEnum.CMKRMSMEAS)]
        RMS,
        
        [System.Xml.Serialization.XmlEnumAttribute("RDA")]
        [BackendEnum(NorsaVex.CMM.cvmWebService.MeasKindEnum.CMKRDA)]
        RDA,
        
        [System.Xml.Serialization.XmlEnumAttribute("CYDC")]
        [BackendEnum(NorsaVex.CMM.cvmWebService.MeasKindEnum.CMKCYDC)]
        CYDC,
        
        [System.Xml.Serialization.XmlEnumAttribute("CYPP")]
        [BackendEnum(NorsaVex.CMM.cvmWebService.MeasKindEnum.CMKCYPP)]
        CYPP,
        
        [System.Xml.Serialization.XmlEnumAttribute("SMAX")]
        [BackendEnum(NorsaVex.CMM.cvmWebService.MeasKindEnum.CMKSMAX)]
        SMAX,
        
        [System.Xml.Serialization.XmlEnumAttribute("MAXXY")]
        [BackendEnum(NorsaVex.CMM.cvmWebService.MeasKindEnum.CMKMAXXY)]
        MAXXY,
        
        [System.Xml.Serialization.XmlEnumAttribute("XXMA")]
        [BackendEnum(NorsaVex.CMM.cvmWebService.MeasKindEnum.CMKXXMA)]
        XXMA,
        
        [System.Xml.Serialization.XmlEnumAttribute("XXPH")]
        [BackendEnum(NorsaVex.CMM.cvmWebService.MeasKindEnum.CMKXXPH)]
        XXPH,
        
        [System.Xml.Serialization.XmlEnumAttribute("XYMA")]
        [BackendEnum(NorsaVex.CMM.cvmWebService.MeasKindEnum.CMKXYMA)]
        XYMA,
        
        [System.Xml.Serialization.XmlEnumAttribute("XYPH")]
        [BackendEnum(NorsaVex.CMM.cvmWebService.MeasKindEnum.CMKXYPH)]
        XYPH,
        
        [System.Xml.Serialization.XmlEnumAttribute("RES")]
        [BackendEnum(NorsaVex.CMM.cvmWebService.MeasKindEnum.CMKRESIDUAL)]
        RES,
        
        [System.Xml.Serialization.XmlEnumAttribute("ms")]
        [BackendEnum(NorsaVex.CMM.cvmWebService.MeasKindEnum.CMKMS)]
        ms,
        
        [System.Xml.Serialization.XmlEnumAttribute("cs")]
        [BackendEnum(NorsaVex.CMM.cvmWebService.MeasKindEnum.CMKCS)]
        cs,
        
        /// <summary>
        /// as_abs and as_trk both map to CMKAS, so the backend kind alone cannot say which one was
        /// meant.
        /// </summary>
        [System.Xml.Serialization.XmlEnumAttribute("as-abs")]
        [BackendEnum(NorsaVex.CMM.cvmWebService.MeasKindEnum.CMKAS)]
        as_abs,
        
        [System.Xml.Serialization.XmlEnumAttribute("as-trk")]
        [BackendEnum(NorsaVex.CMM.cvmWebService.MeasKindEnum.CMKAS)]
        as_trk,
        
        [System.Xml.Serialization.XmlEnumAttribute("bcs")]
        [BackendEnum(NorsaVex.CMM.cvmWebService.MeasKindEnum.CMKBCS)]
        bcs,
        
        [System.Xml.Serialization.XmlEnumAttribute("sed")]
        [BackendEnum(NorsaVex.CMM.cvmWebService.MeasKindEnum.CMKES)]
        sed,
        
        /// <summary>
        /// The XML text contains a space and a percent sign, so the exact string must match when
        /// reading stored XML.
        /// </summary>
        [System.Xml.Serialization.XmlEnumAttribute("cpb 6%")]
        [BackendEnum(NorsaVex.CMM.cvmWebService.MeasKindEnum.CMKOCT12)]
        cpb_6,
        
        [System.Xml.Serialization.XmlEnumAttribute("cpb 23%")]
        [BackendEnum(NorsaVex.CMM.cvmWebService.MeasKindEnum.CMKOCT3)]
        cpb_23,
        
        [System.Xml.Serialization.XmlEnumAttribute("cpb 70%")]
        [BackendEnum(NorsaVex.CMM.cvmWebService.MeasKindEnum.CMKOCT1)]
        cpb_70,
        
        /// <summary>
        /// dut_abs and dut_trk share CMKDUT, just as tf_abs and tf_trk share CMKLPT below.
        /// </summary>
        [System.Xml.Serialization.XmlEnumAttribute("dut-abs")]
        [BackendEnum(NorsaVex.CMM.cvmWebService.MeasKindEnum.CMKDUT)]
        dut_abs,
        
        [System.Xml.Serialization.XmlEnumAttribute("dut-trk")]
        [BackendEnum(NorsaVex.CMM.cvmWebService.MeasKindEnum.CMKDUT)]
        dut_trk,
        
        [System.Xml.Serialization.XmlEnumAttribute("tf-abs")]
        [BackendEnum(NorsaVex.CMM.cvmWebService.MeasKindEnum.CMKLPT)]
        tf_abs,
        
        [System.Xml.Serialization.XmlEnumAttribute("tf-trk")]
        [BackendEnum(NorsaVex.CMM.cvmWebService.MeasKindEnum.CMKLPT)]
        tf_trk,
        
        [System.Xml.Serialization.XmlEnumAttribute("svs")]
        [BackendEnum(NorsaVex.CMM.cvmWebService.MeasKindEnum.CMKSVS)]
        svs,
        
        /// <summary>
        /// Lower-case "bp" is a separate member from "BP" with the same backend kind; XML names are
        /// case sensitive, so both spellings are accepted.
        /// </summary>
        [System.Xml.Serialization.XmlEnumAttribute("bp")]
        [BackendEnum(NorsaVex.CMM.cvmWebService.MeasKindEnum.CMKBP)]
        bp,
        
        /// <summary>
        /// vec has no BackendEnum, so any lookup of its backend kind finds no value and must handle
        /// that case.
        /// </summary>
        [System.Xml.Serialization.XmlEnumAttribute("vec")]
        vec,
        
        /// <summary>
        /// The XML text holds a slash that an identifier cannot, hence the underscore in the member
        /// name.
        /// </summary>
        [System.Xml.Serialization.XmlEnumAttribute("x/2ma")]
        [BackendEnum(NorsaVex.CMM.cvmWebService.MeasKindEnum.CMKXH2MA)]
        x_2ma,
        
        [System.Xml.Serialization.XmlEnumAttribute("x1ma")]
        [BackendEnum(NorsaVex.CMM.cvmWebService.MeasKindEnum.CMKX1MA)]
        x1ma,
        
        [System.Xml.Serialization.XmlEnumAttribute("x1ph")]
        [BackendEnum(NorsaVex.CMM.cvmWebService.MeasKindEnum.CMKX1PH)]
        x1ph,
        
        [System.Xml.Serialization.XmlEnumAttribute("x2ma")]
        [BackendEnum(NorsaVex.CMM.cvmWebService.MeasKindEnum.CMKX2MA)]
        x2ma,
        
        [System.Xml.Serialization.XmlEnumAttribute("x2ph")]
        [BackendEnum(NorsaVex.CMM.cvmWebService.MeasKindEnum.CMKX2PH)]
        x2ph,
        
        [System.Xml.Serialization.XmlEnumAttribute("xxma")]
        [BackendEnum(NorsaVex.CMM.cvmWebService.MeasKindEnum.CMKXXMA)]
        xxma,
        
        [System.Xml.Serialization.XmlEnumAttribute("xxph")]
        [BackendEnum(NorsaVex.CMM.cvmWebService.MeasKindEnum.CMKXXPH)]
        xxph,
        
        [System.Xml.Serialization.XmlEnumAttribute("xyma")]
        [BackendEnum(NorsaVex.CMM.cvmWebService.MeasKindEnum.CMKXYMA)]
        xyma,
        
        [System.Xml.Serialization.XmlEnumAttribute("xyph")]
        [BackendEnum(NorsaVex.CMM.cvmWebService.MeasKindEnum.CMKXYPH)]
        xyph,
        
        [System.Xml.Serialization.XmlEnumAttribute("res")]
        [BackendEnum(NorsaVex.CMM.cvmWebService.MeasKindEnum.CMKRESIDUAL)]
        res,
        
        [System.Xml.Serialization.XmlEnumAttribute("rpm")]
        [BackendEnum(NorsaVex.CMM.cvmWebService.MeasKindEnum.CMKRPM)]
        rpm,
        
        /// <summary>
        /// dcgated maps to the same backend kind as DC, so the gating is lost in that mapping.
        /// </summary>
        [System.Xml.Serialization.XmlEnumAttribute("dcgated")]
        [BackendEnum(NorsaVex.CMM.cvmWebService.MeasKindEnum.CMKDC)]
        dcgated,
        
        [System.Xml.Serialization.XmlEnumAttribute("seg")]
        [BackendEnum(NorsaVex.CMM.cvmWebService.MeasKindEnum.CMKSEG)]
        seg,
        
        [System.Xml.Serialization.XmlEnumAttribute("cm")]
        [BackendEnum(NorsaVex.CMM.cvmWebService.MeasKindEnum.CMKCM)]
        cm,
        
        /// <summary>
        /// The kinds of test signal a GeneratorBlock replays; they have no backend kind.
        /// </summary>
        ScalarValue,
        
        TrigValue,
        
        AutoTrigValue,
        
        ArrayValue,
        
        VibrationValue,
        
        VibrationMultiValue,
        
        ProcessValue,
    }
    
    /// <summary>
    /// Window weighting choice; the XML names equal the member names.
    /// </summary>
    public enum EWeighting {
        
        [System.Xml.Serialization.XmlEnumAttribute("Hanning")]
        Hanning,
        
        [System.Xml.Serialization.XmlEnumAttribute("Rectangular")]
        Rectangular,
    }
    
    /// <summary>
    /// count carries the queue size reported when the overflow is raised.
    /// </summary>
    public delegate void FIFOOverflowEventHandler(object sender, int count);

    /// <summary>
    /// This is a simple FIFO queue that used as a messaging device between hightly assync peers
    /// </summary>
    /// <typeparam name="T">A type of a queue item</typeparam>
    public interface ICommonQueue<T> {
        /// <summary>
        /// Number of items in a queue
        /// </summary>
        int Count { get; }
        /// <summary>
        /// Removes an item from a queue
        /// </summary>
        /// <returns>a dequeued item</returns>
        T Dequeue();
        /// <summary>
        /// Adds the item to the queue
        /// </summary>
        /// <param name="obj">an item to enqueue</param>
        void Enqueue(T obj);
        /// <summary>
        /// Clears the queue
        /// </summary>
        void Clear();
    }

    /// <summary>
    /// An interface provided by objects integrated to components tree
    /// </summary>
    public interface IControllable {
        /// <summary>
        /// A method to prepare an object to some service state by assigning
        /// a list of worksheets to it, getting channels configuration etc. should 
        /// not access anything closed from a parent
        /// </summary>
        /// <param name="owner">A parent object </param>
        /// <returns>true if the object successfully configured itself</returns>
        bool Configure(ILoggable owner);

        /// <summary>
        /// Should be true once Configure has succeeded; Activate relies on a configured object.
        /// </summary>
        bool Configured { get; }

        /// <summary>
        /// The component tree calls this method to initiate entering an object in 
        /// operation state. 
        /// </summary>
        /// <returns>True if the object sucessfully entered operation state see Configure</returns>
        bool Activate(KTimestamp activateTime);
        /// <summary>
        /// The component tree calls this method to initiate leaving an object in 
        /// operation state. 
        /// </summary>
        void Deactivate(KTimestamp deactivateTime);
        /// <summary>
        /// when called the object should response if it is in operation state.
        /// </summary>
        bool Active { get; }
    }

    /// <summary>
    /// An interface provided by the object that can act as a messaging component in 
    /// components tree.
    /// </summary>
    public interface ILoggable {
        /// <summary>
        /// A messaging component. see also ILoggable
        /// </summary>
        ILoggable Owner { get; }
        /// <summary>
        /// A logger object used or NullObject if 
        /// </summary>
        KLogger Logger { get; }
        /// <summary>
        /// A string that should be putted on logger output before any message
        /// </summary>
        string LoggerPrefix { get; }
        /// <summary>
        /// An ordinal that should be putted on logger output before any message
        /// </summary>
        int LoggerIndex { get; }
        /// <summary>
        /// Configures a logger subsystem of the object 
        /// </summary>
        /// <param name="owner">A parent that logging component </param>
        bool Configure(ILoggable owner);
    }

    /// <summary>
    /// The low four bits hold the system version state and the next four hold the setup version
    /// state. Test each group through its mask rather than by equality.
    /// </summary>
    [System.SerializableAttribute()]
    [System.FlagsAttribute()]
    public enum ServerConnectionState {
        
        Undefined = 0,
        
        SystemVersionUndetermined = 1,
        
        SystemVersionError = 2,
        
        SystemVersionValid = 4,
        
        SystemVersionInvalid = 8,
        
        /// <summary>
        /// 15 = 1|2|4|8, which covers every system version bit.
        /// </summary>
        SystemVersionMask = 15,
        
        SetupVersionUndetermined = 16,
        
        SetupVersionError = 32,
        
        SetupVersionValid = 64,
        
        SetupVersionInvalid = 128,
        
        /// <summary>
        /// 240 = 16|32|64|128, which covers every setup version bit.
        /// </summary>
        SetupVersionMask = 240,
        
        /// <summary>
        /// 17 = SystemVersionUndetermined | SetupVersionUndetermined, meaning both halves are not
        /// yet known.
        /// </summary>
        Undetermined = 17,
    }
    
    /// <summary>
    /// The low four bits give the validity state, selected with Mask; Disabled and Enabled lie
    /// outside the mask.
    /// </summary>
    [System.FlagsAttribute()]
    public enum StatusFlags {
        None = 0,
        Invalid = 1,
        Valid = 2,
        Undefined = 4,
        Changing = 8,
        /// <summary>
        /// 15 = Invalid|Valid|Undefined|Changing; flags &amp; Mask drops the enable bits.
        /// </summary>
        Mask = 15,
        Disabled = 16,
        Enabled = 32,
    }

    public enum TriggerSource {
        Interval,
        Speed,
        Amplitude,
        MoD,
        // The sequencer's names for its periodic and on-demand requests.
        Cmm = Interval,
        MachineState = MoD,
    }

}
