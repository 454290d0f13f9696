/*
 * Maps the eight-bit event field of a device logbook identifier to an EventDescriptor by array
 * position, and names the blocks those events belong to. EventParser indexes ErrorSource with the
 * field value, so each entry's position must equal its event code, and codes past the last entry
 * have no descriptor. The public block names are the ones EventParser compares against: three of
 * them give an empty source, and three are cases in the text mapping, of which only DualMoniabs
 * changes messages. Several private names share one text, so every block-name comparison treats
 * them alike.
 */
namespace NorsaVex.Compass.Setup.Controller
{
    /// <summary>
    /// Pure static data: EventParser reads ErrorSource and compares descriptor block names with the
    /// public constants by exact string equality, so changing a constant's text changes which
    /// events get special handling and which parameters they match.
    /// </summary>
    internal class LookupTable
    {
        #region Constants

        // Block names
        public const string SystemEvent = "System Event";
        /// <summary>
        /// Used only on entries with the socket flag set (codes 8, 105 and 106), so the source
        /// comes from the socket text or a channel probe match, never from a block-name search.
        /// </summary>
        private const string WrongModule = "Wrong Module";
        /// <summary>
        /// Codes 9–14 use this name; their source comes from the block-name search, and their
        /// message text passes through unchanged because UpdateMessageText maps only DualMoniabs.
        /// </summary>
        public const string Moniabs = "MONITOR(ABS.)";
        /// <summary>
        /// Every entry with this name sets the socket flag with reference A, so the source is the
        /// channel whose MeasureProbe equals the block number plus "A", e.g. block 4 → "4A".
        /// </summary>
        private const string SensorA = "SENSOR";
        /// <summary>
        /// Used two ways: entries for channel A or B set the socket flag and match the probe value,
        /// e.g. block 2 with B → "2B", while code 120 has no flag and goes through the block-name
        /// search.
        /// </summary>
        private const string SensorAB = "SENSOR(A/B)";

        /// <summary>
        /// Same text as SensorTcsx and Sensorblocks, so events under any of the three match the
        /// same parameters and share source-cache entries for a given block number. Codes 108, 109
        /// and 144 use it.
        /// </summary>
        private const string SensorTcs = "AMD-632 INPUT";

        /// <summary>
        /// Code 145 only; found by the block-name search like other unflagged entries.
        /// </summary>
        private const string SensorTca = "AMA-642 INPUT";

        /// <summary>
        /// Codes 28, 66, 67 and 78 use this name. Like every unflagged entry, the source is the
        /// first parameter whose BlockName equals this text exactly, including parentheses and
        /// comma, and whose BlockNumber matches.
        /// </summary>
        private const string Computation = "DIFF(X,Y)";
        /// <summary>
        /// Codes 29–31; resolved by the block-name search.
        /// </summary>
        private const string Relay = "RELAY";
        /// <summary>
        /// Codes 32 and 83; exact comparison keeps this distinct from Dc and DcOut.
        /// </summary>
        private const string CyclicDc = "CYCLIC-DC";
        /// <summary>
        /// Codes 52 and 131; resolved by the block-name search.
        /// </summary>
        private const string VarHighPass = "VAR. HIGHPASS";
        /// <summary>
        /// Code 170 only.
        /// </summary>
        private const string VarLowPass = "VAR. LOWPASS";
        /// <summary>
        /// Codes 68–76, 136 and 137 use this name. It is the only block whose message EventParser
        /// rewrites, inserting High or Low after Alert or Danger from the block's state parameter.
        /// </summary>
        public const string DualMoniabs = "D.-MONI.(ABS.)";
        /// <summary>
        /// Code 81 (MAX_RESET) matches parameters whose BlockName is this text.
        /// </summary>
        private const string MaxReset = "MAX_HOLD";
        /// <summary>
        /// Code 82 (MIN_RESET) matches parameters whose BlockName is this text.
        /// </summary>
        private const string MinReset = "MIN_HOLD";
        private const string Peak = "PEAK";
        private const string PeakPeak = "PEAK-PEAK";
        private const string STrigger = "S_Trigger";
        private const string TrigStreamer = "(Trig_streamer)";
        /// <summary>
        /// Codes 117 and 147; exact comparison keeps this distinct from TriggerMs.
        /// </summary>
        private const string Trigger = "TRIGGER";
        /// <summary>
        /// Codes 173 and 174.
        /// </summary>
        private const string TriggerMs = "TRIGGER_MS";
        private const string Streamer = "(Streamer)";
        private const string System = "(System)";
        /// <summary>
        /// Code 116 only.
        /// </summary>
        private const string SMax = "SMAX";
        /// <summary>
        /// Code 118 only.
        /// </summary>
        private const string Rda = "RDA";
        /// <summary>
        /// Code 172 only.
        /// </summary>
        private const string Rdb = "RDB";
        /// <summary>
        /// Code 171 only.
        /// </summary>
        private const string Bcu = "BCU";
        /// <summary>
        /// Codes 119 and 122.
        /// </summary>
        private const string IsoFilter = "ISO FILTER";
        /// <summary>
        /// Code 121 only.
        /// </summary>
        private const string MaxXY = "MAX(X,Y)";
        /// <summary>
        /// Codes 123–126, 128 and 129; all resolved by the block-name search.
        /// </summary>
        private const string DisplacementAB = "DISPL.(A/B)";
        /// <summary>
        /// Code 127 only; exact comparison keeps it distinct from DcOut.
        /// </summary>
        private const string Dc = "DC";
        /// <summary>
        /// Code 130 only.
        /// </summary>
        private const string DualVibration = "DUAL VIBRATION";
        /// <summary>
        /// Code 132 only.
        /// </summary>
        private const string ALogic = "ALOGIC";
        /// <summary>
        /// Code 133 only.
        /// </summary>
        private const string TNB = "TNB";
        /// <summary>
        /// Code 134 only.
        /// </summary>
        private const string TGP = "SENSOR TGP";
        /// <summary>
        /// Code 135 only; EventParser returns an empty source for this block name without searching
        /// or caching.
        /// </summary>
        public const string PowerMon = "(PowerMon)";
        /// <summary>
        /// Codes 138–142; resolved by the block-name search.
        /// </summary>
        private const string DcOut = "DC-OUT";

        /// <summary>
        /// Code 143 only; like PowerMon and SystemEvent, it yields an empty source with no search.
        /// </summary>
        public const string FlashLoader = "(FlashLoader)";
        private const string Adc = "(Adc)";
        /// <summary>
        /// Codes 148–168 use this name; their source comes from the block-name search, and their
        /// messages stay unchanged because UpdateMessageText passes only DualMoniabs to
        /// TextMapping.
        /// </summary>
        public const string Octomoniabs = "O.-MONI.(ABS.)";
        /// <summary>
        /// Code 169 only.
        /// </summary>
        private const string StateCoder = "STATECODER";

        /// <summary>
        /// Codes 175–183; shares its text with SensorTcs and Sensorblocks, so all three resolve
        /// against the same parameters.
        /// </summary>
        private const string SensorTcsx = "AMD-632 INPUT";
        /// <summary>
        /// Codes 184 and 185.
        /// </summary>
        private const string opcdata = "DEVICE INFO";
        /// <summary>
        /// Codes 186–191; same text as SensorTcs.
        /// </summary>
        private const string Sensorblocks = "AMD-632 INPUT";
        
        #endregion Constants

        /// <summary>
        /// An entry's position in the array is its event code: GetEventDescriptor masks bits 12–19
        /// of the identifier and uses the result as the index, so entry n must describe code n, and
        /// inserting or removing an entry shifts every later code. The table runs from 0 to 191, so
        /// field values 192–255 yield no descriptor and an error log. Flagged entries resolve their
        /// source from SourceRef and all others by block name. Code 50 has a SystemEvent name but
        /// is flagged with reference A, so it gets a channel lookup rather than an empty source.
        /// </summary>
        public static EventDescriptor[] ErrorSource = new[]
            {
                new EventDescriptor(0, "UNEXPECTED_INTERRUPT", SystemEvent),// = 0x00,
                new EventDescriptor(1, "ILL_CASE", SystemEvent),
                new EventDescriptor(2, "LOGBUFFER_FULL", SystemEvent),// = 0x02,
                new EventDescriptor(3, "INTPRIPWRFAIL", SystemEvent),// = 0x03,
                new EventDescriptor(4, "INTSECPWRFAIL", SystemEvent),// = 0x04,
                new EventDescriptor(5, "EXTPRIPWRFAIL", SystemEvent),// = 0x05,
                new EventDescriptor(6, "EXTSECPWRFAIL", SystemEvent),// = 0x06,
                new EventDescriptor(7, "RESETPLUG", SystemEvent),// = 0x07,
                new EventDescriptor(8, "WRONGMODULE", WrongModule, true, SourceReference.ParentSocket),// = 0x08,
                new EventDescriptor(9, "LIMITVIOLON", Moniabs),// = 0x09,
                new EventDescriptor(10, "LIMITVIOLOFF", Moniabs),// = 0x0a,
                new EventDescriptor(11, "LIMITACKN", Moniabs),// = 0x0b,
                new EventDescriptor(12, "TRIPOVERRON", Moniabs),// = 0x0c,
                new EventDescriptor(13, "TRIPOVERROFF", Moniabs),// = 0x0d,
                new EventDescriptor(14, "MULTLIMITVIOLON", Moniabs),// = 0x0e,
                new EventDescriptor(15, "MONITORINGON", SystemEvent),// = 0x0f,
                new EventDescriptor(16, "MONITORINGDISARM", SystemEvent),// = 0x10,
                new EventDescriptor(17, "MONITORINGTRPOVR", SystemEvent),// = 0x11,
                new EventDescriptor(18, "GLOBACTACKN", SystemEvent),// = 0x12,
                new EventDescriptor(19, "GLOBACTRESET", SystemEvent),// = 0x13,
                new EventDescriptor(20, "LOGINON", SystemEvent),// = 0x14,
                new EventDescriptor(21, "LOGINOFF", SystemEvent),// = 0x15,
                new EventDescriptor(22, "PARAMETERCHANGE", SystemEvent),// = 0x16,
                new EventDescriptor(23, "TIME_DATE_SET", SystemEvent),// = 0x17,
                new EventDescriptor(24, "SENSOR_OVERLOAD", SensorA, true, SourceReference.A),// = 0x18,
                new EventDescriptor(25, "SENSOR_NOK", SensorA, true, SourceReference.A),// = 0x19,
                new EventDescriptor(26, "SENSOR_A_OVERLOAD", SensorAB, true, SourceReference.A),// = 0x1a,
                new EventDescriptor(27, "SENSOR_B_OVERLOAD", SensorAB, true, SourceReference.B),// = 0x1b,
                new EventDescriptor(28, "FLOAT", Computation),// = 0x1c,
                new EventDescriptor(29, "RELAYRESET", Relay),// = 0x1d,
                new EventDescriptor(30, "RELAYDISARMED", Relay),// = 0x1e,
                new EventDescriptor(31, "RELAYENARMED", Relay),// = 0x1f,
                new EventDescriptor(32, "TRG_TOO_FAST", CyclicDc),// = 0x20,
                new EventDescriptor(33, "TIMEOUT_WRITE", SystemEvent),// = 0x21,
                new EventDescriptor(34, "", SystemEvent),// = 0x22,
                new EventDescriptor(35, "STRNG_TOOLONG", SystemEvent),// = 0x23,
                new EventDescriptor(36, "LIST_TOOLONG", SystemEvent),// = 0x24,
                new EventDescriptor(37, "NOK_RESET", SystemEvent),// = 0x25,
                new EventDescriptor(38, "DOWNLOAD", SystemEvent),// = 0x26,
                new EventDescriptor(39, "DAMAGED_OVERLAY", SystemEvent),// = 0x27,
                new EventDescriptor(40, "DIV_BY_ZERO", SystemEvent),// = 0x28,
                new EventDescriptor(41, "SAMPLER_TIMEOUT", SystemEvent),// = 0x29,
                new EventDescriptor(42, "ESSI_OVERRUN", SystemEvent),// = 0x2a,
                new EventDescriptor(43, "LOGBOOKFULL", SystemEvent),// = 0x2b,
                new EventDescriptor(44, "POWERON", SystemEvent),// = 0x2c,
                new EventDescriptor(45, "LOGSTARTER", SystemEvent),// = 0x2d,
                new EventDescriptor(46, "NO_Y_IMAGE", SystemEvent),// = 0x2e,
                new EventDescriptor(47, "STALE_Y_IMAGE", SystemEvent),// = 0x2f,
                new EventDescriptor(48, "WATCHDOG", SystemEvent),// = 0x30,
                new EventDescriptor(49, "CORRUPTED_CONSTS", SystemEvent),// = 0x31,
                new EventDescriptor(50, "NO_ADJUSTDATA", SystemEvent, true, SourceReference.A),// = 0x32,
                new EventDescriptor(51, "SAMPLER_STALLED", SystemEvent),// = 0x33,
                new EventDescriptor(52, "ARITH_OVL", VarHighPass),// = 0x34,
                new EventDescriptor(53, "INVALIDRANGE", SensorA, true, SourceReference.A),// = 0x35,
                new EventDescriptor(54, "OPC_MONITORINGON", SystemEvent),// = 0x36,
                new EventDescriptor(55, "OPC_MONITORINGDISARM", SystemEvent),// = 0x37,
                new EventDescriptor(56, "OPC_MONITORINGTRPOVR", SystemEvent),// = 0x38,
                new EventDescriptor(57, "OPC_GLOBACTACKN", SystemEvent),// = 0x39,
                new EventDescriptor(58, "OPC_GLOBACTRESET", SystemEvent),// = 0x3a,
                new EventDescriptor(59, "OPC_PARAMETERCHANGE", SystemEvent),// = 0x3b,
                new EventDescriptor(60, "FLASH_STILL_BUSY", SystemEvent),// = 0x3c,
                new EventDescriptor(61, "SECT_ERASE_TIMEOUT", SystemEvent),// = 0x3d,
                new EventDescriptor(62, "INTPRIPWRUP", SystemEvent),// = 0x3e,
                new EventDescriptor(63, "INTSECPWRUP", SystemEvent),// = 0x3f,
                new EventDescriptor(64, "EXTPRIPWRUP", SystemEvent),// = 0x40,
                new EventDescriptor(65, "EXTSECPWRUP", SystemEvent),// = 0x41,
                new EventDescriptor(66, "RPC_FISHY_FORMULA", Computation),// = 0x42,
                new EventDescriptor(67, "RPC_STK_OVFL", Computation),// = 0x43,
                new EventDescriptor(68, "ALERTON", DualMoniabs),// = 0x44,
                new EventDescriptor(69, "ALERTOFF", DualMoniabs),// = 0x45,
                new EventDescriptor(70, "MULTALERTON", DualMoniabs),// = 0x46,
                new EventDescriptor(71, "DANGERON", DualMoniabs),// = 0x47,
                new EventDescriptor(72, "DANGEROFF", DualMoniabs),// = 0x48,
                new EventDescriptor(73, "MULTDANGERON", DualMoniabs),// = 0x49,
                new EventDescriptor(74, "DUAL_ACKN", DualMoniabs),// = 0x4a,
                new EventDescriptor(75, "DUAL_TRIPOVERRON", DualMoniabs),// = 0x4b,
                new EventDescriptor(76, "DUAL_TRIPOVERROFF", DualMoniabs),// = 0x4c,
                new EventDescriptor(77, "STRIGGER_MISSYNC", SystemEvent),// = 0x4d,
                new EventDescriptor(78, "RPC_DOMAIN", Computation),// = 0x4e,
                new EventDescriptor(79, "TIMER_STALLED", SystemEvent),// = 0x4f,
                new EventDescriptor(80, "RAM_CORRUPTED", SystemEvent),// = 0x50,
                new EventDescriptor(81, "MAX_RESET", MaxReset),// = 0x51,
                new EventDescriptor(82, "MIN_RESET", MinReset),// = 0x52,
                new EventDescriptor(83, "TRG_TIMEOUT", CyclicDc),// = 0x53,
                new EventDescriptor(84, "EXTPWR1FAIL", SystemEvent),// = 0x54,
                new EventDescriptor(85, "EXTPWR2FAIL", SystemEvent),// = 0x55,
                new EventDescriptor(86, "EXTPWR3FAIL", SystemEvent),// = 0x56,
                new EventDescriptor(87, "EXTPWR1UP", SystemEvent),// = 0x57,
                new EventDescriptor(88, "EXTPWR2UP", SystemEvent),// = 0x58,
                new EventDescriptor(89, "EXTPWR3UP", SystemEvent),// = 0x59,
                new EventDescriptor(90, "TRIPMULTIPLUGOFF", SystemEvent),// = 0x5a,
                new EventDescriptor(91, "TRIPMULTIPLUGON", SystemEvent),// = 0x5b,
                new EventDescriptor(92, "STOPMONIPLUGOFF", SystemEvent),// = 0x5c,
                new EventDescriptor(93, "STOPMONIPLUGON", SystemEvent),// = 0x5d,
                new EventDescriptor(94, "TRM_FAULT", SystemEvent),// = 0x5e,
                new EventDescriptor(95, "INCOMPLETE_ENTRY", SystemEvent),// = 0x5f,
                new EventDescriptor(96, "HARDWARE_ERROR", SystemEvent),// = 0x60,
                new EventDescriptor(97, "INVALID_INTEGRATION", SensorA, true, SourceReference.A),// = 0x61,
                new EventDescriptor(98, "SENSOR_DISABLED", SensorA, true, SourceReference.A),// = 0x62,
                new EventDescriptor(99, "SENSOR_ENABLED", SensorA, true, SourceReference.A),// = 0x63,
                new EventDescriptor(100, "SENSOR_A_DISABLED", SensorAB, true, SourceReference.A),// = 0x64,
                new EventDescriptor(101, "SENSOR_A_ENABLED", SensorAB, true, SourceReference.A),// = 0x65,
                new EventDescriptor(102, "SENSOR_B_DISABLED", SensorAB, true, SourceReference.B),// = 0x66,
                new EventDescriptor(103, "SENSOR_B_ENABLED", SensorAB, true, SourceReference.B),// = 0x67,
                new EventDescriptor(104, "SORT_CORRUPT", SystemEvent),// = 0x68,
                new EventDescriptor(105, "SENSOR_A_NOK", WrongModule, true, SourceReference.A), // = 0x69,
                new EventDescriptor(106, "SENSOR_B_NOK", WrongModule, true, SourceReference.B), // = 0x6a,
                new EventDescriptor(107, "CORRUPT_DATA", SensorAB, true, SourceReference.A),// = 0x6b,
                new EventDescriptor(108, "INVALIDRANGE_A", SensorTcs),// = 0x6c,
                new EventDescriptor(109, "INVALIDRANGE_B", SensorTcs),// = 0x6d,
                new EventDescriptor(110, "PEAK_OVERFLOW", SystemEvent),// = 0x6e,
                new EventDescriptor(111, "STREAMER_ILL_CONFIG", SystemEvent),// = 0x6f,
                new EventDescriptor(112, "STREAMER_FAILED", SystemEvent),// = 0x70,
                new EventDescriptor(113, "OVERHEAT", SystemEvent),// = 0x71,
                new EventDescriptor(114, "CLOCK_ERROR", SystemEvent),// = 0x72,
                new EventDescriptor(115, "FATALPWRFAIL", SystemEvent),// = 0x73,
                new EventDescriptor(116, "SMAX_UNIT_MISMATCH", SMax),// = 0x74,
                new EventDescriptor(117, "TRIG_ILL_UNIT", Trigger),// = 0x75,
                new EventDescriptor(118, "RDA_ILL_UNIT", Rda),// = 0x76,
                new EventDescriptor(119, "ISO_ILL_UNIT", IsoFilter),// = 0x77,
                new EventDescriptor(120, "SENS_ILL_UNIT", SensorAB),// = 0x78,
                new EventDescriptor(121, "MAX_ILL_UNIT", MaxXY),// = 0x79,
                new EventDescriptor(122, "ISO_FIL_OVERF", IsoFilter),// = 0x7a,
                new EventDescriptor(123, "CURVE_ERROR_A", DisplacementAB),// = 0x7b,
                new EventDescriptor(124, "CURVE_ERROR_B", DisplacementAB),// = 0x7c,
                new EventDescriptor(125, "INPUT_INCORRECT", DisplacementAB),// = 0x7d,
                new EventDescriptor(126, "ANGLE_ERROR_B", DisplacementAB),// = 0x7e,
                new EventDescriptor(127, "MEAN_OVFL", Dc),// = 0x7f,
                new EventDescriptor(128, "CURVE_ILLCONF_A", DisplacementAB),// = 0x80,
                new EventDescriptor(129, "CURVE_ILLCONF_B", DisplacementAB),// = 0x81,
                new EventDescriptor(130, "DVIB_UNIT_MISMATCH", DualVibration),// = 0x82,
                new EventDescriptor(131, "NO_VAR_HIPASS", VarHighPass),// = 0x83,
                new EventDescriptor(132, "ALOGIC", ALogic),// = 0x84,
                new EventDescriptor(133, "TNB_ILL_UNIT", TNB),// = 0x85,
                new EventDescriptor(134, "TGP_ILL_UNIT", TGP),// = 0x86,
                new EventDescriptor(135, "PWR_REDUNDANCY_FAIL", PowerMon),// = 0x87,
                new EventDescriptor(136, "ALERT_DISABLE", DualMoniabs),// = 0x88,
                new EventDescriptor(137, "DANGER_DISABLE", DualMoniabs),// = 0x89,
                new EventDescriptor(138, "DC_OUT_UNORDERED", DcOut),// = 0x8a,
                new EventDescriptor(139, "DC_OUT_COVERAGE_X", DcOut),// = 0x8b,
                new EventDescriptor(140, "DC_OUT_COVERAGE_Y", DcOut),// = 0x8c,
                new EventDescriptor(141, "DC_OUT_AMBIG", DcOut),// = 0x8d,
                new EventDescriptor(142, "DC_OUT_INT_OVERFL", DcOut),// = 0x8e,
                new EventDescriptor(143, "FLASH_MANIPULATION", FlashLoader), // = 0x8F,
                new EventDescriptor(144, "TCS_ILL_UNIT", SensorTcs),// = 0x90,
                new EventDescriptor(145, "TCA_ILL_UNIT", SensorTca),// = 0x91,

                new EventDescriptor(146, "SAMPLER_TIMEOUT_1LEVEL", SystemEvent),// = 0x92,
                new EventDescriptor(147, "TRIGGERMASTERCONFLICT", Trigger),// = 0x93,
                new EventDescriptor(148, "ALERTON0", Octomoniabs),// = 0x94,
                new EventDescriptor(149, "ALERTON1", Octomoniabs),// = 0x95,
                new EventDescriptor(150, "ALERTON2", Octomoniabs),// = 0x96,
                new EventDescriptor(151, "ALERTON3", Octomoniabs),// = 0x97,
                new EventDescriptor(152, "ALERTON4", Octomoniabs),// = 0x98,
                new EventDescriptor(153, "ALERTON5", Octomoniabs),// = 0x99,
                new EventDescriptor(154, "ALERTON6", Octomoniabs),// = 0x9a,
                new EventDescriptor(155, "ALERTON7", Octomoniabs),// = 0x9b,
                new EventDescriptor(156, "DANGERON0", Octomoniabs),// = 0x9c,
                new EventDescriptor(157, "DANGERON1", Octomoniabs),// = 0x9d,
                new EventDescriptor(158, "DANGERON2", Octomoniabs),// = 0x9e,
                new EventDescriptor(159, "DANGERON3", Octomoniabs),// = 0x9f,
                new EventDescriptor(160, "DANGERON4", Octomoniabs),// = 0xa0,
                new EventDescriptor(161, "DANGERON5", Octomoniabs),// = 0xa1,
                new EventDescriptor(162, "DANGERON6", Octomoniabs),// = 0xa2,
                new EventDescriptor(163, "DANGERON7", Octomoniabs),// = 0xa3,
                new EventDescriptor(164, "OCTO_ACKN", Octomoniabs),// = 0xa4,
                new EventDescriptor(165, "OCTO_TRIPOVERRON", Octomoniabs),// = 0xa5,
                new EventDescriptor(166, "OCTO_TRIPOVERROFF", Octomoniabs),// = 0xa6,
                new EventDescriptor(167, "OCTO_ALERTOFF", Octomoniabs),// = 0xa7,
                new EventDescriptor(168, "OCTO_DANGEROFF", Octomoniabs),// = 0xa8,
                new EventDescriptor(169, "STATEC_BAD_CONF", StateCoder),// = 0xa9
                new EventDescriptor(170, "LOWP_ARITH_OVL", VarLowPass),// = 0xaa
                new EventDescriptor(171, "BCU_MEAN_OVFL", Bcu),// = 0xab
                new EventDescriptor(172, "RDB_ILL_UNIT", Rdb),// = 0xac
                new EventDescriptor(173, "TRIGMS_MCONFLICT", TriggerMs),// = 0xad
                new EventDescriptor(174, "TRIGMS_ILL_UNIT", TriggerMs),// = 0xae
                new EventDescriptor(175, "OKHIGHSIG", SensorTcsx),// = 0xaf,   
                new EventDescriptor(176, "OKLOWSIG", SensorTcsx),// = 0xb0,    
                new EventDescriptor(177, "OKHIGHCOM", SensorTcsx),// = 0xb1,    
                new EventDescriptor(178, "OKLOWCOM", SensorTcsx),// = 0xb2,    
                new EventDescriptor(179, "OKHIGHDIFF", SensorTcsx),// = 0xb3,    
                new EventDescriptor(180, "OKLOWDIFF", SensorTcsx),// = 0xb4,
                new EventDescriptor(181, "ADC_OVERDRIVE", SensorTcsx),// = 0xb5,
                new EventDescriptor(182, "AMD_ILL_CASE", SensorTcsx),// = 0xb6,
                new EventDescriptor(183, "AMD_ERR_SUPPLY", SensorTcsx),// = 0xb7,
                new EventDescriptor(184, "OPC_TRIPMULTI_OFF", opcdata),// = 0xb8,
                new EventDescriptor(185, "OPC_TRIPMULTI_ON", opcdata),// = 0xb9,
                new EventDescriptor(186, "SENSOR_INHIBITED", Sensorblocks),// = 0xba,
                new EventDescriptor(187, "SENSOR_A_INHIBITED", Sensorblocks),// = 0xbb,
                new EventDescriptor(188, "SENSOR_B_INHIBITED", Sensorblocks),// = 0xbc,
                new EventDescriptor(189, "TCSX_LPC_PROG", Sensorblocks),// = 0xbd,
                new EventDescriptor(190, "OKHWDIFF", Sensorblocks),// = 0xbe,
                new EventDescriptor(191, "AMD_ERR_ADJUST", Sensorblocks) // = 0xbf,
            };
    }
}
