/*
 * Holds the display state of one plot window: plot, x-axis, scale and 3-D modes, cursor and limit
 * positions, selector and delta time windows, the shown and selector measurement lists, layout
 * sizes, performance maps, annotations and EGT angles. Most setters store the value and then raise
 * PlotModelChanged with a plotCommands value, so listeners read the new state back from the model
 * while the setter is still running. Shown measurements live in an ArrayList that the add methods
 * keep with visible entries before invisible ones, and the selector list is rebuilt whenever a
 * different SelectorMeasurement is assigned. Saving goes through GetObjectData under named keys.
 * Loading runs the protected constructor, which reads those keys in guarded groups with fallbacks,
 * and then OnDeserialization, which derives selector measurements from the completed graph. Both
 * constructors attach a handler that forwards the analyzer-light sub-model's commands to
 * PlotModelChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using NorsaVex.Compass.Extensions;
using log4net;
using NorsaVex.Compass.DataCollector;
using NorsaVex.Compass.WebServiceDef.LogViewService;

namespace NorsaVex.Compass.DataModel.Plot
{
    /// <summary>
    /// Plot settings that persist through custom ISerializable. The deserialization constructor
    /// reads keys in groups so that older saved files still load, and OnDeserialization rebuilds
    /// the selector measurements once the whole object graph exists.
    /// </summary>
    [Serializable]
    public class PlotModel : ISerializable, IDeserializationCallback, ICloneable
    {
        #region Fields

        /// <summary>
        /// One logger for all instances. Change notifications and the split-position accessors
        /// write to it at debug level.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof (PlotModel));
        /// <summary>
        /// Created here rather than in a constructor so that it also exists on the deserialization
        /// path. The SelectorMeasurement setter clears and refills it during loading.
        /// </summary>
        private ArrayList selectorMeasurements = new ArrayList();

        /// <summary>
        /// Read-only. GetObjectData does not save it, so it is always 201 after construction or
        /// loading.
        /// </summary>
        private int s3DResolution = 201;
        /// <summary>
        /// The public constructor does not assign this, so a new model keeps None. The first
        /// guarded group of the deserialization constructor reads it from "smooth" and also falls
        /// back to None. The Smooth property stores it without raising any command.
        /// </summary>
        private SmoothType smooth = SmoothType.None;

        /// <summary>
        /// Handler type for PlotModelChanged. It carries only the command, so a listener must read
        /// the new value back from the model.
        /// </summary>
        public delegate void delegateForPlotSettingsChanged(plotCommands cmd);

        /// <summary>
        /// Saved as an int under "orbitRotationAngleType" and cast back with no range check, so
        /// none, setupAngle and manual must keep the numbers 0, 1 and 2. The capitalised names
        /// share those numbers, except Off, which is a separate value of 1000.
        /// </summary>
        public enum OrbitRotationType
        {
            none,
            setupAngle,
            manual,
            // Names the plots (010) use.
            Manual = manual,
            None = none,
            Off = 1000,
            SetupAngle = setupAngle,
        };

        /// <summary>
        /// Saved as an int under "rotationDirection". A new model holds unknown (0) because its
        /// constructor never assigns the field. Several names share each number, and Enum.ToString
        /// on such a value may return any one of them, so comparing values is reliable where
        /// comparing names is not.
        /// </summary>
        public enum RotationDirection
        {
            unknown,
            clockwise,
            counterClockwise,
            // Names the plots (010) use.
            CCW = counterClockwise,
            CW = clockwise,
            Clockwise = clockwise,
            Counterclockwise = counterClockwise,
            NONE = unknown,
            Unknown = unknown,
            counterclockwise = counterClockwise,
        };

        /// <summary>
        /// Saved as an int under "clearanceCircleType". none (2), also named Hide, is the default
        /// both in the public constructor and in the load fallback. Floating (1000) has no
        /// lower-case counterpart.
        /// </summary>
        public enum ClearanceType
        {
            circle,
            ellipse,
            none,
            // Names the plots (010) use.
            Circle = circle,
            Ellipse = ellipse,
            Floating = 1000,
            Hide = none,
        };

        /// <summary>
        /// Saved as an int under "readoutDifftype". undefinded (0), also named Auto, is what new
        /// models hold and what files lacking the late key group load as.
        /// </summary>
        public enum ReadoutDiffType
        {
            undefinded,
            revolution,
            time,
            frequency,
            frequencyCPM,
            // Names the plots (010) use.
            Auto = undefinded,
            CPM = frequencyCPM,
            Hz = frequency,
            Revolutions = revolution,
            Time = time,
        };

        public enum EnumOverlayPlotView
        {
            singleAll,
            dual
        }

        /// <summary>
        /// MaxHold, MinHold and Single are 0, 1 and 2, and the upper-case and Compression names
        /// alias them, while Curve and Raw are separate numbers. The value is saved under
        /// "CompressionDisplayMode", and loading may turn a stored Single into MinHold depending on
        /// the first shown measurement.
        /// </summary>
        public enum CompressionMode
        {
            MaxHold,
            MinHold,
            Single,
            // Names the plots (010) use.
            Curve = 1000,
            MAX = MaxHold,
            MIN = MinHold,
            MaxHoldCompression = MaxHold,
            MinHoldCompression = MinHold,
            Raw = 1003,
            SINGLE = Single,
            SingleDisplay = Single,
        }

        /// <summary>
        /// The numeric values (0, 1) are part of saved data through the "scaleMode" key. Reordering
        /// or inserting members changes how existing files load.
        /// </summary>
        [Serializable]
        public enum ScaleModes { linScaling = 0, logScaling,
            // Names the plots (010) use.
            AUTO = logScaling,
            /// <summary>
            /// AUTO, Fixed, PerClass and the other log-style names all equal logScaling (1).
            /// Assigning any of them to ScaleMode raises logCommand, and once saved they cannot be
            /// told apart from logScaling.
            /// </summary>
            Fixed = logScaling,
            LINEAR = linScaling,
            LOG = logScaling,
            Lin = linScaling,
            Log = logScaling,
            LogLog = logScaling,
            LogOrExpon = logScaling,
            Logarithmic = logScaling,
            PerClass = logScaling, }

        /// <summary>
        /// dot and join are 0 and 1. The XYPlotMode setter raises dotCommand only for dot; any
        /// other value, including Compare, Lines, Normal and Scatter (1000 and up), raises
        /// joinCommand.
        /// </summary>
        [Serializable]
        public enum XYPlotModes { dot = 0, join,
            // Names the plots (010) use.
            Compare = 1000,
            Lines = 1001,
            Normal = 1002,
            PlotAsDots = dot,
            PlotAsJoin = join,
            Scatter = 1003, }

        /// <summary>
        /// Saved under "vsMode". Add new members only at the end, or saved files will map to
        /// different modes.
        /// </summary>
        [Serializable]
        public enum VsModes { vsTime = 0, vsSpeed, vsFreq, vsQuef, vsOrder, vsRoder, vsScalar, vsSegment,
            // Names the plots (010) use.
            AmpRPM = 1000,
            AmpTM = 1001,
            Angle = 1002,
            Freq = vsFreq,
            HistoryMinMaxCursor = 1003,
            Normal = 1004,
            OrbitPlot = 1005,
            /// <summary>
            /// Order equals vsFreq (2), not vsOrder (4). With VsMode set to Order, the setter
            /// raises vsFreqCommand and CursorXValue reads and writes the frequency cursor, not the
            /// order cursor.
            /// </summary>
            Order = vsFreq,
            Q = vsQuef,
            Scalar = vsScalar,
            Speed = vsSpeed,
            Time = vsTime,
            TimePlot = 1006,
            UmRPM = 1007,
            UmTM = 1008,
            Vec = 1009,
            VsTime = vsTime,
            Xo1 = 1011,
            vsSums = 1012, }

        /// <summary>
        /// Stored under "threeDVsMode". Both named aliases equal one of the two base values, so the
        /// ThreeDVsMode setter raises a command for each named member; only cast numbers outside 0
        /// and 1 pass without one.
        /// </summary>
        [Serializable]
        public enum ThreeDVsModes { threeDVsTime = 0, threeDVsSpeed,
            // Names the plots (010) use.
            Speed = threeDVsSpeed,
            Time = threeDVsTime, }

        /// <summary>
        /// Saved under "plotMode". Member order fixes the stored numbers, so append new modes only
        /// at the end.
        /// </summary>
        [Serializable]
        public enum PlotModes
        {
            /// <summary>
            /// singleAS through magneticflux are numbered 0 to 28 in this order. These are the
            /// values the PlotMode setter switches on, that GetColor tests and that
            /// multiSelectorMode lists.
            /// </summary>
            singleAS = 0,
            singleCPB70,
            singleCPB23,
            singleCPB6,
            dual,
            dualmulti,
            overlay,
            multi,
            threeD,
            waterfall,
            singleAll,
            polar,
            campbell,
            vector,
            centerline,
            xy,
            ScalarVsScalar,
            egt,
            pv,
            singleOnlineAS,
            vectorOnline,
            orbitOnline,
            filteredOrbit,
            agoverlay,
            agmulti,
            agprofile,
            tempprofile,
            bladetip,
            magneticflux,
            // Names the plots (010) use; the toolbar's display modes stand for the modes the plot windows open in.
            AWEK = 1000,
            Airgap = 1001,
            BLADE = 1002,
            BladeTipCurve = 1003,
            /// <summary>
            /// Bode resolves through Vector to 1079, not to the lower-case vector (13). Assigning
            /// Bode to PlotMode therefore raises no command, while VECTOR equals vector and raises
            /// vectorCommand.
            /// </summary>
            Bode = Vector,
            Bodechart = 1005,
            CAMPELL = Campbell,
            CD = 1007,
            CEPSTRUM = 1008,
            CEPSTRUM_RPM = 1009,
            CEPSTRUM_TIME = 1010,
            Campbell = campbell,
            /// <summary>
            /// CampbellDiagram equals ScalarVsScalar (16), not campbell (12). PlotMode stores it
            /// with no command, and GetColor shifts its colour index by one; CAMPELL is the alias
            /// that reaches campbell.
            /// </summary>
            CampbellDiagram = ScalarVsScalar,
            Cascade = 1012,
            CenterShaft = centerline,
            CompleteOrbit = 1014,
            Diagram = 1015,
            Digital = 1016,
            DualTime = dual,
            EGT = egt,
            EGTAWEK = 1017,
            EGTPLOT = EGT,
            Eccentricity = 1019,
            FilteredOrbit = filteredOrbit,
            FullSpectrum = 1020,
            History = 1021,
            MF = 1022,
            MFDATA = 1023,
            MULTI = Trend,
            MaxHold = 1024,
            /// <summary>
            /// MultiOrbit, and with it ORBIT and displayMeas_Torsional, equals dual (4). These
            /// raise dualCommand in PlotMode and count as multi-selector modes during loading.
            /// </summary>
            MultiOrbit = dual,
            ODS_XY = 1026,
            ONLINE = OnlineVector,
            ORBIT = MultiOrbit,
            ORBITPLOT = CenterShaft,
            ORBITSTRIPS = 1030,
            ORDER_DOMAIN = 1031,
            OVERLAY = overlay,
            OnlineAwek = 1032,
            OnlineOrbit = orbitOnline,
            OnlineVector = vectorOnline,
            Orbit = 1033,
            OrbitFanPlot = 1034,
            OrbitMultiple = dualmulti,
            OrbitPlot = 1036,
            OrbitXY = 1037,
            OrderInTime = 1038,
            Overlay = 1039,
            OverlayODS = 1040,
            OverlayPhase = 1041,
            PHASEANDAMPLITUDE = 1042,
            PROFILE = 1043,
            PV = pv,
            ParameterVariation = 1044,
            Performance = 1045,
            PhasorScatter = 1046,
            Plot_3D = 1047,
            PolarBode = 1048,
            PolarDiagram = XYScalar,
            ProfileCurve = 1049,
            ProfileTrend = 1050,
            RA = 1051,
            RU = 1052,
            RelativeShaft = 1053,
            SEGDATA = 1054,
            Scatter = 1055,
            ScatterEnvelope = 1056,
            Scope = 1057,
            SelectorVector = 1058,
            Shaft = 1059,
            ShaftCenterLine = centerline,
            SkfAWEK12 = 1060,
            SkfTrend = 1061,
            SnapshotCompare = 1062,
            SortOrbit = 1063,
            Sos = 1064,
            Spec = Spectrum,
            SpecSpecWf = 1066,
            Spectrum = 1067,
            SpectrumClassic = 1068,
            Speed = 1069,
            Standard = 1070,
            TEMPERATURE = 1071,
            THREED = __3D,
            /// <summary>
            /// Time equals overlay (6), the default mode. Assigning Time to a new model therefore
            /// hits the PlotMode setter's equality check and raises nothing.
            /// </summary>
            Time = overlay,
            TimeAvgMax = 1073,
            TimeWaveform = 1074,
            Trend = 1075,
            Trend_SEG = 1076,
            VECTOR = vector,
            VECTORPLOT = Vector,
            VECTORSTRIPS = 1078,
            Vector = 1079,
            WATERFALL = WaterFall,
            WaterFall = 1080,
            Waterfall = 1081,
            Waterfall3D = WaterFall,
            XYScalar = xy,
            /// <summary>
            /// __3D equals threeD (8), so THREED and displayInstantMeas_MultiChartMode, which point
            /// at it, raise threeDCommand.
            /// </summary>
            __3D = threeD,
            displayHydroAC = 1084,
            displayHydroDC = 1085,
            displayHydroDCStacked = 1086,
            displayHydroEccentricity = 1087,
            displayInstantMeas_LightModelMinMaxAvgMode = 1088,
            displayInstantMeas_LightModelOverlayMode = 1089,
            displayInstantMeas_MultiChartMode = __3D,
            /// <summary>
            /// displayInstantMeas_PSDMode equals overlay and displayInstantMeas_TimeWaveMode equals
            /// multi, so in PlotMode they raise overlayCommand and multiCommand.
            /// </summary>
            displayInstantMeas_PSDMode = overlay,
            displayInstantMeas_TimeWaveMode = multi,
            displayInstantMeas_Torsional = 1093,
            displayLiveRun1_2 = 1094,
            displayLiveRun1_3 = 1095,
            displayLiveRun3_4 = 1096,
            displayMeas_Campbell = Campbell,
            displayMeas_MultiChartMode = 1098,
            displayMeas_OrbitMode = 1099,
            displayMeas_Overlay_MultiChartMode = 1100,
            displayMeas_Overlay_PSDMode = 1101,
            displayMeas_Overlay_TimeWaveMode = 1102,
            displayMeas_PSDMode = Spectrum,
            displayMeas_Peak2Peak = 1104,
            displayMeas_SingleChartMode = Spectrum,
            displayMeas_TimeWaveMode = 1106,
            displayMeas_Torsional = MultiOrbit,
            displayMeas_TorsionalMulti = OrbitMultiple,
            displayMeas_Trend = 1109,
            displayMeas_WaterfallMode = WaterFall,
            displayXYCompare = XYScalar,
            time3d = 1112,
        };

        /// <summary>
        /// Cubic, Linear and None are 0, 1 and 2, and the lower-case names alias the first two. The
        /// numbered names from 1000 up are distinct values. The value is saved under "smooth".
        /// </summary>
        public enum SmoothType
        {
            Cubic = 0,
            Linear,
            None,
            // Names the plots (010) use.
            Default = 1000,
            DefaultDeactivatedByUser = 1001,
            Exeption = 1002,
            PointWise = 1003,
            STANDARD = 1004,
            STEP = 1005,
            SmoothActive = 1006,
            SplineClassic = 1007,
            SplineSimple = 1008,
            cubic = Cubic,
            linear = Linear,
        }

        /// <summary>
        /// Commands passed to PlotModelChanged listeners. The analyzer-light sub-model raises these
        /// too, and they are forwarded unchanged.
        /// </summary>
        public enum plotCommands
        {
            /// <summary>
            /// linCommand through SpectrumDisplaySelection are numbered 0 to 80 in declaration
            /// order, and the block of aliases continues the numbering at 81.
            /// </summary>
            linCommand,
            logCommand,
            vsTimeCommand,
            vsSpeedCommand,
            vsScalarCommand,
            vsFreqCommand,
            vsOrderCommand,
            threeDVsTimeCommand,
            threeDVsSpeedCommand,
            singleCommand,
            dualCommand,
            dualMultiCommand,
            polarCommand,
            vectorCommand,
            centerlineCommand,
            waterFallCommand,
            overlayCommand,
            multiCommand,
            threeDCommand,
            rotationChanged,
            selectionTimeUpdate,
            selectionElementUpdate,
            gridOnCommand,
            gridOffCommand,
            showLimitsCommand,
            showMeasurementsCommand,
            showSnapShotCommand,
            loadSnapShotCommand,
            allCommand,
            IsLoadedChanged,
            RequestLastValidData,
            LimitCursorOnCommand,
            LimitCursorOffCommand,
            HzCommand,
            CpmCommand,
            vsQuefCommand,
            vsRoderCommand,
            zoomCommand,
            campbellCommand,
            dotCommand,
            joinCommand,
            timeIntervalChanged,
            xyAnnotationChanged,
            copyCommand,
            printCommand,
            egtAnglesChanged,
            cutCursorOnCommand,
            cutCursorOffCommand,
            harmoCursorOnCommand,
            harmoCursorOffCommand,
            sbCursorOnCommand,
            sbCursorOffCommand,
            deltadiffCursorOnCommand,
            deltadiffCursorOffCommand,
            trendCursorOnCommand,
            trendCursorOffCommand,
            showSMaxOnCommand,
            showSMaxOffCommand,
            showPeakOnCommand,
            showPeakOffCommand,
            slowRollOnCommand,
            slowRollOffCommand,
            submitMeasurementOnDemand,
            shaftCentreCursorOffsetcommand,
            autoUpdateOnCommand,
            autoUpdateOffCommand,
            CaptureLiveDataOnCommand,
            CaptureLiveDataOffCommand,
            agoverlayCommand,
            agmultiCommand,
            airgapReadoutCommandOn,
            airgapReadoutCommandOff,
            statorCommandOn,
            statorCommandOff,
            selectSensor,
            CompressionSelection,
            MaxHoldSpectrumCompression,
            MinHoldSpectrumCompression,
            SingleSpectrumDisplay,
            RefreshData,
            SpectrumDisplaySelection,
            // Names the plots (010) use.
            AddScalarMeasurement = 81,
            AddScalarMeasurements = 82,
            AnnotationsChanged = xyAnnotationChanged,
            AxisChange = 84,
            Connect2Meas = 85,
            CopyToReport = 86,
            CursorAssignmentChanged = 87,
            CursorDisplay = 88,
            DisableCrosshairGrid = 89,
            Disconnect4Meas = 90,
            DisplayTypeChanged = 91,
            EnableCrosshairGrid = 92,
            FrequencyScaleChanged = 93,
            GridOff = gridOffCommand,
            GridOn = gridOnCommand,
            HIDE_CUT = cutCursorOffCommand,
            HIDE_DELTADIFF = deltadiffCursorOffCommand,
            HIDE_GRID_LINES = gridOffCommand,
            HIDE_HARMO = harmoCursorOffCommand,
            HIDE_LIMITS = LimitCursorOffCommand,
            HIDE_SIDEBAND = sbCursorOffCommand,
            HideDeltaDiffCursor = deltadiffCursorOffCommand,
            HideGrid = gridOffCommand,
            HidePeak = 104,
            HidePeakCursor = showPeakOffCommand,
            HideSMaxCursor = showSMaxOffCommand,
            HideSmax = 107,
            HistoryLenth = 108,
            LOAD_LIMITS = showLimitsCommand,
            /// <summary>
            /// LastValidData points at toggleShowLastValidDataCommand (256), declared further down;
            /// C# allows such forward references in enum initialisers.
            /// </summary>
            LastValidData = toggleShowLastValidDataCommand,
            LimitCursorOff = 111,
            LimitLevelChanged = showLimitsCommand,
            LimitResolutionChange = 113,
            LimitType = 114,
            LimitsDisplay = 115,
            LiveUpdateOff = 116,
            LiveUpdateOn = 117,
            MeasurementOnDemand = toggleSubmitModCommand,
            NEW_ALARM_LIMITS = 119,
            NEW_LIMITS = 120,
            NEW_LIMIT_CURSOR_DISABLED = 121,
            NEW_LIMIT_CURSOR_ENABLED = 122,
            NEW_MEAS = 123,
            NEW_MEASUREMENTS = 124,
            NEW_PLOT_ANNOTATIONS_XY = xyAnnotationChanged,
            NEW_PULL = 126,
            NEW_SCD_LIMITS = 127,
            NEW_SELECTION_MEASUREMENTS = 128,
            NEW_SELECTION_RANGE = 129,
            NEW_SEL_MEAS = 130,
            NEW_TREND_LIMITS = 131,
            NEW_VEC_MODE = 132,
            OnlineDataStart = 133,
            OnlineDataStop = 134,
            PDefault = 135,
            PDisplayedMeasurementsPreset = 136,
            PLOTMODEWATER = 137,
            PLOT_RESOLUTION = 138,
            PlotAllPoints = 139,
            PlotAnnotationChange = xyAnnotationChanged,
            /// <summary>
            /// PlotMeasurementAdded equals LimitResolutionChange (113), so a handler for one of
            /// them also runs for the other.
            /// </summary>
            PlotMeasurementAdded = LimitResolutionChange,
            PlotNotInterpolated = 142,
            PlotTypeChanged = 143,
            PlotUpDisplay = 144,
            Print = printCommand,
            RelayoutPixel = 145,
            Reload = 146,
            Repagenate = 147,
            ResetScaling = 148,
            SHOW_CUT = cutCursorOnCommand,
            SHOW_DELTADIFF = deltadiffCursorOnCommand,
            SHOW_GRID_LINES = gridOnCommand,
            SHOW_HARMO = harmoCursorOnCommand,
            SHOW_LIMITS = LimitCursorOnCommand,
            SHOW_SIDEBAND = sbCursorOnCommand,
            ScalarMeasurementReceived = 155,
            ScalarMeasurementUpdated = showMeasurementsCommand,
            SelectorBindingChange = 157,
            SelectorSelected = 158,
            SelectorTimeChanged = 159,
            SetLinear = 160,
            SetLog = 161,
            SetReferencePositionMeasurement = 162,
            SetResolution = timeIntervalChanged,
            SetScalings = 164,
            SetTimeSpan = 165,
            SetUnit = 166,
            SettingsRead = 167,
            ShowAlarmLimits = 168,
            ShowChanged = 169,
            ShowCursorValues = 170,
            ShowCursorYAxis = 171,
            ShowDeltaDiffCursor = deltadiffCursorOnCommand,
            ShowGrid = gridOnCommand,
            ShowMeasurement = 174,
            ShowMeasurementAdded = showMeasurementsCommand,
            ShowMeasurementsChanged = showMeasurementsCommand,
            ShowMeasurementsDeleted = 177,
            ShowPeak = 178,
            ShowPeakCursor = showPeakOnCommand,
            ShowSMaxCursor = showSMaxOnCommand,
            ShowSmax = 181,
            TimeScaleChanged = 182,
            UNIT_CHANGED = 183,
            /// <summary>
            /// Update, ShowMeasurementAdded, ShowMeasurementsChanged, ScalarMeasurementUpdated and
            /// showMeasurementsChanged all equal showMeasurementsCommand. That is the command
            /// raised when shown or selector measurements change.
            /// </summary>
            Update = showMeasurementsCommand,
            UpdateChartBounds = 185,
            UseSecondaryAlarmSetChanged = 186,
            WATUPDATEUNIT = 187,
            WaterfallPropertyChanged = 188,
            X_AXIS_AUTO = 189,
            X_AXIS_MANU = 190,
            X_AXIS_MIN = 191,
            YMaxAutomatic = 192,
            YMaxManual = 193,
            alarmLimitsHidden = 194,
            alarmLimitsShowToggled = 195,
            axisFormatChanged = 196,
            changesShowMeasurement = 197,
            changesSlowRollCompensation = 198,
            cmdCompressionContainer = 199,
            cmdContainer = 200,
            copyBitmapCommand = 201,
            copyDocuCommand = copyCommand,
            dataexport = 202,
            dataexportscalar = 203,
            dateimebeginendloaded = 204,
            deltadiffcursorhide = 205,
            deltadiffcursorshow = 206,
            disableMeasurementOnDemand = 207,
            displayUnitChanged = 208,
            enableMeasurementOnDemand = 209,
            hideLimitSet = 210,
            limitcursorhide = LimitCursorOffCommand,
            limitcursorshow = LimitCursorOnCommand,
            /// <summary>
            /// loadRange, requestdataplotmode, showLimitSet, LOAD_LIMITS and LimitLevelChanged all
            /// equal showLimitsCommand, so a listener receives them as one command.
            /// </summary>
            loadRange = showLimitsCommand,
            logLimitsShown = 214,
            overlapLimitsChanged = 215,
            refreshPlotAfterCylindeNr = 216,
            refreshSelector = 217,
            requestdataplotmode = showLimitsCommand,
            selectTimerangeChanged = 219,
            selectionupdated = 220,
            selectorMeasurementAdded = 221,
            shouldDeltadiffCursorBeTurnOff = deltadiffCursorOffCommand,
            shouldDeltadiffCursorBeTurnOn = deltadiffCursorOnCommand,
            shouldLimitCursorBeTurnOff = LimitCursorOffCommand,
            shouldLimitCursorBeTurnOn = LimitCursorOnCommand,
            shouldTrendCursorBeTurnOff = trendCursorOffCommand,
            shouldTrendCursorBeTurnOn = trendCursorOnCommand,
            show = 228,
            show3DCommand = threeDCommand,
            show3DLightCommand = 229,
            showLimitSet = showLimitsCommand,
            showMaxHoldCommand = 231,
            showMeasurementsChanged = showMeasurementsCommand,
            showMinHoldCommand = 233,
            showMultiCommand = multiCommand,
            showMultiInstantCommand = 234,
            showMultiLightCommand = 235,
            showOverlayCommand = overlayCommand,
            showOverlayCommand_LiveRun = 236,
            showOverlayInstantCommand = 237,
            showOverlayLightCommand = 238,
            showSingleChartCommand = 239,
            showSingleDisplayCommand = 240,
            showWaterFallCommand = waterFallCommand,
            submSingleChart_CampbellCommand = 241,
            threeDVsSpeed = threeDVsSpeedCommand,
            threeDVsTime = threeDVsTimeCommand,
            toggleAirGapCommand = 242,
            toggleAutoUpdateCommand = 243,
            toggleCaptureLiveDataCommand = 244,
            toggleCompressionDisplayModeCommand = 245,
            toggleCutCursorCommand = 246,
            toggleDataMode = 247,
            toggleDeltadiffCursorCommand = 248,
            toggleGridCommand = 249,
            toggleHarmoCursorCommand = 250,
            toggleHydroEccentricityCommand = 251,
            toggleLimitCursorCommand = 252,
            togglePeakCommand = 253,
            toggleRunnerHousingCommand = 254,
            toggleSMaxCommand = 255,
            toggleShowLastValidDataCommand = 256,
            toggleSidebandCursorCommand = 257,
            toggleSlowRollCommand = 258,
            toggleSlowRollToggled = 259,
            toggleStatorCommand = 260,
            toggleStopUpdateCommand = 261,
            toggleSubmitModCommand = 262,
            toggleTrendCursorCommand = 263,
            update = 264,
            vsLin = linCommand,
            vsLog = logCommand,
            vsScalar = vsScalarCommand,
            vsSpeed = vsSpeedCommand,
            vsTime = vsTimeCommand,
        };

        #endregion Fields

        #region Events

        /// <summary>
        /// Raised synchronously on the thread that changes a property. A listener runs before the
        /// setter returns.
        /// </summary>
        public event delegateForPlotSettingsChanged PlotModelChanged;

        /// <summary>
        /// Raised with this model as sender by AddShowMeasurement, AddInivisibleShowMeasurement and
        /// InsertShowMeasurement, before any PlotModelChanged they raise. Replacing the list
        /// through the ShowMeasurements setter does not raise it.
        /// </summary>
        public event ShowMeasurementChanged ShowMeasurementAdded;

        /// <summary>
        /// Raised by RemoveShowMeasurement for the passed item, even when the item was not in the
        /// list, and again for each entry that it removes recursively.
        /// </summary>
        public event ShowMeasurementChanged ShowMeasurementDeleted;

        #endregion Events

        #region Constructors

        /// <summary>
        /// Defaults for a new plot. The deserialization constructor repeats many of these as
        /// fallbacks, so a changed default should be changed in both places.
        /// </summary>
        public PlotModel()
        {
            // Fields are mostly assigned directly, and the few properties used here raise nothing,
            // so construction raises no PlotModelChanged. No handler could be attached before the
            // constructor returns in any case.
            showLabels = true;
            showGrid = false;
            scaleMode = ScaleModes.linScaling;

            vsMode = VsModes.vsTime;
            threeDVsMode = ThreeDVsModes.threeDVsTime;
            // The PlotMode setter compares against this value. A later assignment of overlay, or
            // of its aliases Time and OVERLAY, raises nothing until a different mode has been set.
            plotMode = PlotModes.overlay;

            xyPlotMode = XYPlotModes.dot;

            // The 3-D view starts at 30 and 70. On loading, these two keys are in the unguarded
            // group, so that path has no default for them.
            angle3DX = 30;
            angle3DY = 70;
            rotatedView = false;

            // The field has no initialiser, so the deserialization constructor must set it from
            // the "showMeasurements" key. A new model starts with an empty list and no selector
            // element.
            showMeasurements = new ArrayList();
            measElement = null;

            cursorSpeedValue = 800;
            // The cursor time starts at the current time as a Unix-time double. The limit time
            // below is taken separately, so the two can differ by the few ticks between the calls.
            cursorTimeValue = CompassCore.DataCollectorFacade.DataModel.UnixTime.FromDateTime(DateTime.Now);
            // The u suffix makes these uint literals, which widen to double on assignment.
            cursorFreqValue = 1000u;
            cursorOrderValue = 1.0;
            // The two CPM fields are saved and loaded, but neither CursorXValue nor LimitXValue
            // reads or writes them.
            cursorCPMValue = 60000u;

            limitSpeedValue = 800;
            limitTimeValue = CompassCore.DataCollectorFacade.DataModel.UnixTime.FromDateTime(DateTime.Now);
            limitFreqValue = 1000u;
            limitOrderValue = 1.0;
            limitCPMValue = 60000u;

            // The default selector window runs from 19 days before now to 13 days after now, which
            // is 32 days wide.
            selectorEndTime = DateTime.Now + TimeSpan.FromDays(13);
            selectorStartTime = DateTime.Now - TimeSpan.FromDays(19);

            // The delta window is placed inside the selector window. It starts 9 × 24 × 3600 =
            // 777600 s after the selector start and ends 17 days = 1468800 s after it, so it is 8
            // days wide.
            deltaStartTime = CompassCore.DataCollectorFacade.DataModel.UnixTime.FromDateTime(selectorStartTime) + 24 * 3600*9;
            deltaEndTime = CompassCore.DataCollectorFacade.DataModel.UnixTime.FromDateTime(selectorStartTime) + 24 * 3600*17;

            // lastValidData and hzcpm start true, so HzRatherThanCpm reads true on a new model.
            // Both are assigned to fields, so no HzCommand is raised.
            lastValidData = true;
            hzcpm = true;

            // KeepDelta goes through its property here, which stores the value with no event.
            // PrepareReportWindow later sets it true.
            lastSelectormeas = 0;
            testMode = false;
            KeepDelta = false;

            xAngle = 0;
            verticalOffset = 0;
            horizontalOffset = 0;
            rotatingCCW = true;
            // rotationDirection is not assigned here, so it stays at its zero value,
            // RotationDirection.unknown.
            orbitRotationAngleType = OrbitRotationType.none;

            // Panel sizes and the interval match the fallbacks of the first guarded load group, so
            // an older file without those keys loads with a new model's values.
            rightPanelWidth = 200;
            bottomPanelHeight = 120;
            timeInterval = (60);

            // Each list starts empty. The load path reads them from the file or creates new empty
            // ones when a key of their group is missing.
            performanceMaps = new ArrayList();
            xyAnnotations = new ArrayList();
            egtAngles = new ArrayList();

            // Same values as the x-axis fallback group of the deserialization constructor: manual
            // scaling off, zoom 1 and a range of 0 to 1.
            xAxisManualScaling = false;
            xAxisZoomFactor = 1;
            xAxisMax = 1;
            xAxisMin = 0;

            // A quarter of the selector's x points (the delta cursor's width in them).
            selectorFraction = PlotDisplay.Resolution(Xtype.DateTime) / 4d;

            // Here -1 means the cursor position is not yet set. The deserialization fallbacks use
            // the same marker.
            cutCursorXFrom = -1;
            cutCursorXTo = -1;

            // The delta-diff and trend cursors also start at the -1 marker, but deltaDiffSelected
            // and trendSelected stay false here, while the load fallback sets them true.
            deltaDiffXCursor1 = -1;
            deltaDiffXCursor2 = -1;

            trendXCursor1 = -1;
            trendXCursor2 = -1;

            // PerfBackground starts as an empty array rather than null, which matches the load
            // fallback.
            PerfMarker = new PerformanceMarker{Marker = PerformanceMarker.MarkerType.Circle, Size = 0};
            PerfBackground = new PerformanceBackgroundMap[0];
            LiveUpdateActive = false; 
            analyzerLightPlotModel = new AnalyzerLightPlotModel();
            xElement = null;
            yElement = null;
            // showSMax and showPeak are set through their fields, so the initial false does not
            // raise showSMaxOffCommand or showPeakOffCommand.
            showSMax = false;
            showPeak = false;
            showDeltaDiffAsSection = false;
            slowRollVectorCompensation = false;
            // The clearance shape starts as ClearanceType.none with zero size and position, the
            // same values as the late load fallback.
            clearanceCircleWidth = 0.0;
            clearanceCircleHeight = 0.0;
            clearanceCircleXPos = 0.0;
            clearanceCircleYPos = 0.0;
            clearanceCircleType = ClearanceType.none;
            readoutDifftype = ReadoutDiffType.undefinded;
            // The subscription must be made again after any replacement of analyzerLightPlotModel.
            // The deserialization constructor does this at its end.
            analyzerLightPlotModel.AnalyzerLightPlotModelChangedEvent += HandleAnalyzerLightPlotModelChangedEvent;
        }

        #endregion Constructors

        #region Properties

        #region Public Accessors

        /// <summary>
        /// Every assignment raises logCommand or linCommand, even when the value is unchanged.
        /// </summary>
        public ScaleModes ScaleMode
        {
            get { return scaleMode; }
            set
            {
                scaleMode = value;
                // The test is against logScaling only, so any other cast value counts as linear:
                // (ScaleModes)5 is stored and raises linCommand.
                if (value == ScaleModes.logScaling)
                    raisePlotModelChanged(plotCommands.logCommand);
                else
                    raisePlotModelChanged(plotCommands.linCommand);
            }
        }

        public XYPlotModes XYPlotMode
        {
            get { return xyPlotMode; }
            set
            {
                xyPlotMode = value;
                // The value is stored before raising, so a listener that reads XYPlotMode during
                // the event sees the new mode.
                if (xyPlotMode == XYPlotModes.dot)
                    raisePlotModelChanged(plotCommands.dotCommand);
                else
                    raisePlotModelChanged(plotCommands.joinCommand);
            }
        }

        /// <summary>
        /// Always stores the value and raises a command. vsSegment has no matching command, so
        /// setting it raises nothing.
        /// </summary>
        public VsModes VsMode
        {
            get { return vsMode; }
            set
            {
                vsMode = value;
                // There is no equality check, so assigning the current mode again raises the same
                // command again. A vsMode read from a file is never vsSpeed, because loading maps
                // it to vsScalar.
                switch (vsMode)
                {
                    case VsModes.vsFreq:
                        raisePlotModelChanged(plotCommands.vsFreqCommand);
                        break;
                    case VsModes.vsQuef:
                        raisePlotModelChanged(plotCommands.vsQuefCommand);
                        break;
                    case VsModes.vsOrder:
                        raisePlotModelChanged(plotCommands.vsOrderCommand);
                        break;
                    case VsModes.vsRoder:
                        raisePlotModelChanged(plotCommands.vsRoderCommand);
                        break;
                    case VsModes.vsSpeed:
                        raisePlotModelChanged(plotCommands.vsSpeedCommand);
                        break;
                    case VsModes.vsTime:
                        raisePlotModelChanged(plotCommands.vsTimeCommand);
                        break;
                    case VsModes.vsScalar:
                        raisePlotModelChanged(plotCommands.vsScalarCommand);
                        break;
                }
            }
        }

        public ThreeDVsModes ThreeDVsMode
        {
            get { return threeDVsMode; }
            set
            {
                threeDVsMode = value;
                // Each assignment raises, even for an unchanged value; unlike PlotMode, there is
                // no early return.
                switch (threeDVsMode)
                {
                    case ThreeDVsModes.threeDVsTime:
                        raisePlotModelChanged(plotCommands.threeDVsTimeCommand);
                        break;
                    case ThreeDVsModes.threeDVsSpeed:
                        raisePlotModelChanged(plotCommands.threeDVsSpeedCommand);
                        break;
                }
            }
        }

        /// <summary>
        /// Unlike most setters, this returns early on an unchanged value, so setting the same mode
        /// never raises an event. Modes without a case (for example singleAS, xy, egt) are stored
        /// silently. orbitOnline shares dualCommand, and vectorOnline shares vectorCommand.
        /// </summary>
        public PlotModes PlotMode
        {
            get { return plotMode; }

            set
            {
                // Compares through the getter, which returns the field, so the check sees the
                // stored mode. The field is updated before the switch, so listeners read the new
                // mode.
                if (PlotMode == value) return;
                plotMode = value;
                switch (plotMode)
                {
                    case PlotModes.dual:
                    case PlotModes.orbitOnline:
                        raisePlotModelChanged(plotCommands.dualCommand);
                        break;
                    case PlotModes.dualmulti:
                        raisePlotModelChanged(plotCommands.dualMultiCommand);
                        break;
                    case PlotModes.multi:
                        raisePlotModelChanged(plotCommands.multiCommand);
                        break;
                    case PlotModes.overlay:
                        raisePlotModelChanged(plotCommands.overlayCommand);
                        break;
                    case PlotModes.polar:
                        raisePlotModelChanged(plotCommands.polarCommand);
                        break;
                    case PlotModes.vector:
                    case PlotModes.vectorOnline:
                        raisePlotModelChanged(plotCommands.vectorCommand);
                        break;
                    case PlotModes.centerline:
                        raisePlotModelChanged(plotCommands.centerlineCommand);
                        break;
                    case PlotModes.singleAll:
                        raisePlotModelChanged(plotCommands.singleCommand);
                        break;
                    case PlotModes.threeD:
                        raisePlotModelChanged(plotCommands.threeDCommand);
                        break;
                    case PlotModes.waterfall:
                        raisePlotModelChanged(plotCommands.waterFallCommand);
                        break;
                    case PlotModes.campbell:
                        raisePlotModelChanged(plotCommands.campbellCommand);
                        break;
                    case PlotModes.agoverlay:
                        raisePlotModelChanged(plotCommands.agoverlayCommand);
                        break;
                    case PlotModes.agmulti:
                        raisePlotModelChanged(plotCommands.agmultiCommand);
                        break;
                }
            }
        }

        /// <summary>
        /// No command is raised. The value is saved under "useOffset" in the late load group and
        /// falls back to false.
        /// </summary>
        public bool UseOffset
        {
            get { return useOffset; }
            set
            {
                useOffset = value;
            }
        }

        /// <summary>
        /// Starts true in both constructors, is stored without an event and is saved under
        /// "showLabels".
        /// </summary>
        public bool ShowLabels
        {
            get { return showLabels; }
            set { showLabels = value; }
        }

        /// <summary>
        /// Computed from the current plot mode on every read, so it changes when PlotMode changes.
        /// </summary>
        public int PlotResolution
        {
            get
            {
                // Because the result depends on plotMode, the load fallback for selectorFraction
                // uses the mode already read from the file.
                return PlotDisplay.Resolution(plotMode);
            }
        }
        
        public int S3DResolution
        {
            get { return s3DResolution; }
        }

        /// <summary>
        /// Stores the value first, then raises showSMaxOnCommand or showSMaxOffCommand on each
        /// assignment, even when the value is unchanged. ShowPeak, ShowGrid, the cursor switches,
        /// ShowAirGap, ShowStatorProfile and SlowRollVectorCompensation follow the same pattern.
        /// </summary>
        public bool ShowSMax
        {
            get { return showSMax; }
            set
            {
                showSMax = value;
                if (value)
                {
                    raisePlotModelChanged(plotCommands.showSMaxOnCommand);
                }
                else
                {
                    raisePlotModelChanged(plotCommands.showSMaxOffCommand);
                }
            }
        }

        public bool ShowPeak
        {
            get { return showPeak; }
            set
            {
                showPeak = value;
                if (value)
                {
                    raisePlotModelChanged(plotCommands.showPeakOnCommand);
                }
                else
                {
                    raisePlotModelChanged(plotCommands.showPeakOffCommand);
                }
            }
        }

        /// <summary>
        /// Saved under "showGrid" in the unguarded first group, so a file without that key does not
        /// load.
        /// </summary>
        public bool ShowGrid
        {
            get { return showGrid; }
            set
            {
                showGrid = value;
                if (value)
                    raisePlotModelChanged(plotCommands.gridOnCommand);
                else
                    raisePlotModelChanged(plotCommands.gridOffCommand);
            }
        }

        /// <summary>
        /// With no selector measurement this is false rather than an exception.
        /// </summary>
        public bool UsingSelectorTimeArrayData
        {
            get { return (selectorMeasurement == null) ? false : selectorMeasurement.IsTimeArrayData; }
        }

        /// <summary>
        /// true stores Hz mode and raises HzCommand, and false raises CpmCommand. Saved as "hzcpm",
        /// another key that loading requires.
        /// </summary>
        public bool HzRatherThanCpm
        {
            get { return hzcpm; }
            set
            {
                hzcpm = value;
                if (value)
                {
                    raisePlotModelChanged(plotCommands.HzCommand);
                }
                else
                {
                    raisePlotModelChanged(plotCommands.CpmCommand);
                }
            }
        }

        /// <summary>
        /// No event is raised. Saved under "lastValidData" in the required key group.
        /// </summary>
        public bool LastValidData
        {
            get { return lastValidData; }
            set { lastValidData = value; }
        }

        /// <summary>
        /// Saved under "limitCursor" in the required group, unlike the other cursor switches, which
        /// sit in a guarded group.
        /// </summary>
        public bool LimitCursor
        {
            get { return limitCursor; }
            set
            {
                limitCursor = value;
                if (value)
                {
                    raisePlotModelChanged(plotCommands.LimitCursorOnCommand);
                }
                else
                {
                    raisePlotModelChanged(plotCommands.LimitCursorOffCommand);
                }
            }
        }

        /// <summary>
        /// The five cursor switches from here to ShowTrendCursor are saved in one guarded group. A
        /// file missing any key of that group loads all five as false.
        /// </summary>
        public bool ShowCutCursor
        {
            get { return showCutCursor; }
            set
            {
                showCutCursor = value;
                if (value)
                {
                    raisePlotModelChanged(plotCommands.cutCursorOnCommand);
                }
                else
                {
                    raisePlotModelChanged(plotCommands.cutCursorOffCommand);
                }
            }
        }

        public bool ShowHarmoCursor
        {
            get { return showHarmoCursor; }
            set
            {
                showHarmoCursor = value;
                if (value)
                {
                    raisePlotModelChanged(plotCommands.harmoCursorOnCommand);
                }
                else
                {
                    raisePlotModelChanged(plotCommands.harmoCursorOffCommand);
                }
            }
        }

        public bool ShowSidebandCursor
        {
            get { return showSidebandCursor; }
            set
            {
                showSidebandCursor = value;
                if (value)
                {
                    raisePlotModelChanged(plotCommands.sbCursorOnCommand);
                }
                else
                {
                    raisePlotModelChanged(plotCommands.sbCursorOffCommand);
                }
            }
        }

        public bool ShowDeltadiffCursor
        {
            get { return showDeltadiffCursor; }
            set
            {
                showDeltadiffCursor = value;
                if (value)
                {
                    raisePlotModelChanged(plotCommands.deltadiffCursorOnCommand);
                }
                else
                {
                    raisePlotModelChanged(plotCommands.deltadiffCursorOffCommand);
                }
            }
        }

        public bool ShowTrendCursor
        {
            get { return showTrendCursor; }
            set
            {
                showTrendCursor = value;
                if (value)
                {
                    raisePlotModelChanged(plotCommands.trendCursorOnCommand);
                }
                else
                {
                    raisePlotModelChanged(plotCommands.trendCursorOffCommand);
                }
            }
        }
        
        /// <summary>
        /// Saved in the last guarded group with ignoreInitialSync, selectedSegment and the
        /// compression mode. A missing key there sets it false.
        /// </summary>
        public bool ShowAirGap
        {
            get { return showAirGap; }
            set
            {
                showAirGap = value;
                if (value)
                    raisePlotModelChanged(plotCommands.airgapReadoutCommandOn);
                else
                    raisePlotModelChanged(plotCommands.airgapReadoutCommandOff);
            }
        }

        /// <summary>
        /// GetObjectData does not write this, so it is false after loading.
        /// </summary>
        public bool ShowStatorProfile
        {
            get { return showStatorProfile; }
            set
            {
                showStatorProfile = value;
                if (value)
                    raisePlotModelChanged(plotCommands.statorCommandOn);
                else
                    raisePlotModelChanged(plotCommands.statorCommandOff);
            }
        }

        /// <summary>
        /// These two auto-properties are not saved by GetObjectData, so they are null after
        /// loading.
        /// </summary>
        public List<SensorInfo> VisibleSensors { get; set; }
        public List<string> SegChannels { get; set; }
        /// <summary>
        /// Saved under "ignoreInitialSync". PrepareReportWindow resets it to false.
        /// </summary>
        public bool IgnoreInitialSync
        {
            get { return ignoreInitialSync; }
            set{ ignoreInitialSync = value;}
    }

        /// <summary>
        /// One logical cursor value that is stored in a separate field for each x-axis kind.
        /// Switching VsMode switches which stored value is read and written.
        /// </summary>
        public double CursorXValue
        {
            get
            {
                // Starts at 0, so a vsMode with no case below, such as the aliases from 1000 up,
                // reads 0.
                double res = 0.0;
                switch (vsMode)
                {
                    case VsModes.vsFreq:
                        res = cursorFreqValue;
                        break;
                    // vsOrder and vsRoder share the order field, so both modes show the same
                    // cursor position.
                    case VsModes.vsOrder:
                    case VsModes.vsRoder:
                        res = cursorOrderValue;
                        break;
                    case VsModes.vsSpeed:
                    case VsModes.vsScalar:
                        res = cursorSpeedValue;
                        break;
                    // Time and quefrency share the time field, so moving the cursor in one moves
                    // it in the other.
                    case VsModes.vsTime:
                    case VsModes.vsQuef:
                        res = cursorTimeValue;
                        break;
                    // The segment cursor is an int. The setter rounds through Convert.ToInt32,
                    // which rounds halves to even, so 2.5 becomes 2 and 3.5 becomes 4.
                    case PlotModel.VsModes.vsSegment:
                        res = selectedSegment;
                        break;
                }
                return res;
            }
            set
            {
                // Moving the cursor raises no command. In vsSegment mode, 2.7 is stored as the
                // segment 3.
                switch (vsMode)
                {
                    case VsModes.vsFreq:
                        cursorFreqValue = value;
                        break;
                    case VsModes.vsOrder:
                    case VsModes.vsRoder:
                        cursorOrderValue = value;
                        break;
                    case VsModes.vsSpeed:
                    case VsModes.vsScalar:
                        cursorSpeedValue = value;
                        break;
                    case VsModes.vsTime:
                    case VsModes.vsQuef:
                        cursorTimeValue = value;
                        break;
                    case PlotModel.VsModes.vsSegment:
                        selectedSegment = Convert.ToInt32(value);
                        break;
                    default:
                      break;
                }
            }
        }

        /// <summary>
        /// Limit value routed by VsMode. Its grouping differs from CursorXValue: quefrency shares
        /// the frequency field here, not the time field. vsSegment has no case, so it reads 0 and
        /// ignores writes.
        /// </summary>
        public double LimitXValue
        {
            get
            {
                double res = 0.0;
                switch (vsMode)
                {
                    case VsModes.vsFreq:
                    // Example: with vsQuef set, writing 5 to LimitXValue changes limitFreqValue,
                    // whereas writing 5 to CursorXValue changes cursorTimeValue.
                    case VsModes.vsQuef:
                        res = limitFreqValue;
                        break;
                    case VsModes.vsOrder:
                    case VsModes.vsRoder:
                        res = limitOrderValue;
                        break;
                    case VsModes.vsSpeed:
                    case VsModes.vsScalar:
                        res = limitSpeedValue;
                        break;
                    case VsModes.vsTime:
                        res = limitTimeValue;
                        break;
                }
                return res;
            }
            set
            {
                switch (vsMode)
                {
                    case VsModes.vsFreq:
                    case VsModes.vsQuef:
                        limitFreqValue = value;
                        break;
                    case VsModes.vsOrder:
                    case VsModes.vsRoder:
                        limitOrderValue = value;
                        break;
                    case VsModes.vsSpeed:
                    case VsModes.vsScalar:
                        limitSpeedValue = value;
                        break;
                    case VsModes.vsTime:
                        limitTimeValue = value;
                        break;
                }
            }
        }

        /// <summary>
        /// The four x-axis values are stored without events and saved together. A missing key
        /// resets all four to false, 1, 1 and 0.
        /// </summary>
        public bool XAxisManualScaling
        {
            get { return xAxisManualScaling; }
            set { xAxisManualScaling = value; }
        }

        public double XAxisZoomFactor
        {
            get { return xAxisZoomFactor; }
            set { xAxisZoomFactor = value; }
        }

        public double XAxisMax
        {
            get { return xAxisMax; }
            set { xAxisMax = value; }
        }

        public double XAxisMin
        {
            get { return xAxisMin; }
            set { xAxisMin = value; }
        }

        /// <summary>
        /// RotatedView, Angle3DX and Angle3DY all raise rotationChanged, so the command does not
        /// say which of them changed.
        /// </summary>
        public bool RotatedView
        {
            get { return rotatedView; }
            set
            {
                rotatedView = value;
                raisePlotModelChanged(plotCommands.rotationChanged);
            }
        }

        public int Angle3DX
        {
            get { return angle3DX; }
            set
            {
                angle3DX = value;
                raisePlotModelChanged(plotCommands.rotationChanged);
            }
        }

        public int Angle3DY
        {
            get { return angle3DY; }
            set
            {
                angle3DY = value;
                raisePlotModelChanged(plotCommands.rotationChanged);
            }
        }

        /// <summary>
        /// A new model holds local times taken from DateTime.Now. The setters do not check that
        /// start stays before end, and they raise nothing.
        /// </summary>
        public DateTime SelectorStartTime
        {
            get { return selectorStartTime; }
            set { selectorStartTime = value; }
        }

        public DateTime SelectorEndTime
        {
            get { return selectorEndTime; }
            set { selectorEndTime = value; }
        }


        /// <summary>
        /// Unix-time doubles as produced by UnixTime.FromDateTime, unlike the DateTime selector
        /// bounds. Saved under "deltaStartTime" and "deltaEndTime" in the required group.
        /// </summary>
        public double DeltaUnixStartTime
        {
            get { return deltaStartTime; }
            set { deltaStartTime = value; }
        }

        public double DeltaUnixEndTime
        {
            get { return deltaEndTime; }
            set { deltaEndTime = value; }
        }

        /// <summary>
        /// A new model computes this in floating point as resolution / 4d, while the load fallback
        /// uses integer division.
        /// </summary>
        public double SelectorFraction
        {
            get { return selectorFraction; }
            set { selectorFraction = value; }
        }

        /// <summary>
        /// Backed by lastSelectormeas and saved under "lastMeas"; it starts at 0.
        /// </summary>
        public double LastMeas
        {
            get { return lastSelectormeas; }
            set { lastSelectormeas = value; }
        }

        /// <summary>
        /// Selecting a new measurement replaces the whole selector list with that single entry.
        /// Assigning the same instance again is a no-op and keeps any extra selectors.
        /// </summary>
        public SelectorMeasurement SelectorMeasurement
        {
            get { return selectorMeasurement; }
            set
            {
                // Uses reference identity, so a different instance that is Equal to the current
                // one still replaces the list.
                if (ReferenceEquals(selectorMeasurement,value)) return;
                selectorMeasurement = value;
                // The loop variable hides the field. This loop disposes the old entries. ToList
                // snapshots them first because the list is cleared immediately afterwards.
                foreach (var selectorMeasurement in SelectorMeasurements.OfType<SelectorMeasurement>().ToList())
                {
                    // CleanUp runs on each old entry, including the outgoing selector when it is
                    // in the list, before the list is emptied.
                    selectorMeasurement.CleanUp();
                }
                SelectorMeasurements.Clear();
                // Refers to the field again, that is, the new value. A null value, or one without
                // a Measurement, leaves the list empty.
                AddSelectorMeasurement(selectorMeasurement);
            }
        }

        /// <summary>
        /// Returns the live list, not a copy. Adding to it directly bypasses the PlotKey
        /// deduplication and the showMeasurementsCommand that AddSelectorMeasurement provides.
        /// </summary>
        public ArrayList SelectorMeasurements
        {
            get { return selectorMeasurements; }
        }

        /// <summary>
        /// Not saved by GetObjectData, so it is null after loading until set again.
        /// </summary>
        public Hashtable OverlaySelectorPlotData { get; set; }
        
        /// <summary>
        /// Public so that other code can push a command to listeners without changing a property.
        /// Nothing happens when there are no subscribers.
        /// </summary>
        public void raisePlotModelChanged(plotCommands cmd)
        {
            if (log.IsDebugEnabled)
                log.Debug("PlotModelChanged: " + cmd);
            if (PlotModelChanged != null)
            {
                PlotModelChanged(cmd);
            }
        }

        /// <summary>
        /// Raises with this model as sender. Nothing happens when no handler is attached.
        /// </summary>
        private void OnShowMeasurementAdded(ShowMeasurementChangedEventArgs e)
        {
            if (ShowMeasurementAdded != null)
            {
                ShowMeasurementAdded(this, e);
            }
        }

        private void OnShowMeasurementDeleted(ShowMeasurementChangedEventArgs e)
        {
            if (ShowMeasurementDeleted != null)
            {
                ShowMeasurementDeleted(this, e);
            }
        }

        /// <summary>
        /// The clearance properties raise no command. They are saved in the late load group, and a
        /// missing key there resets them to zero and the type to none.
        /// </summary>
        public double ClearanceCircleWidth
        {
            get { return clearanceCircleWidth; }
            set { clearanceCircleWidth = value; }
        }

        public double ClearanceCircleHeight
        {
            get { return clearanceCircleHeight; }
            set { clearanceCircleHeight = value; }
        }

        public double ClearanceCircleXPos
        {
            get { return clearanceCircleXPos; }
            set { clearanceCircleXPos = value; }
        }

        public double ClearanceCircleYPos
        {
            get { return clearanceCircleYPos; }
            set { clearanceCircleYPos = value; }
        }

        public ClearanceType ClearanceCircleType
        {
            get { return clearanceCircleType; }
            set { clearanceCircleType = value; }
        }

        /// <summary>
        /// Saved as an int. A stored number outside the enum is kept as is.
        /// </summary>
        public OrbitRotationType OrbitRotationAngleType
        {
            get { return orbitRotationAngleType; }
            set { orbitRotationAngleType = value; }
        }

        /// <summary>
        /// Backed by rotationDirection and saved as an int under that name.
        /// </summary>
        public RotationDirection PlotRotationDirection
        {
            get { return rotationDirection; }
            set { rotationDirection = value; }
        }

        /// <summary>
        /// XAngle and the two offsets belong to the first guarded load group and reset to 0 when
        /// any key of that group is missing.
        /// </summary>
        public double XAngle
        {
            get { return xAngle; }
            set { xAngle = value; }
        }

        public double VerticalOffset
        {
            get { return verticalOffset; }
            set { verticalOffset = value; }
        }

        public double HorizontalOffset
        {
            get { return horizontalOffset; }
            set { horizontalOffset = value; }
        }

        /// <summary>
        /// Starts true in a new model and in the load fallback.
        /// </summary>
        public bool RotatingCCW
        {
            get { return rotatingCCW; }
            set { rotatingCCW = value; }
        }

        /// <summary>
        /// The panel sizes start at 200 and 120, are saved and raise no event.
        /// </summary>
        public int RightPanelWidth
        {
            get { return rightPanelWidth; }
            set { rightPanelWidth = value; }
        }

        public int BottomPanelHeight
        {
            get { return bottomPanelHeight; }
            set { bottomPanelHeight = value; }
        }

        /// <summary>
        /// Getter and setter both log at debug level so that layout restores can be traced. The
        /// value is saved, and it stays 0 when an older file lacks it.
        /// </summary>
        public int VerticalSplitPos
        {
            get
            {
                log.DebugFormat("{0} <- VerticalSplitPos",verticalSplitPos);
                return verticalSplitPos;
            }
            set
            {
                log.DebugFormat("VerticalSplitPos <- {0}",value);
                verticalSplitPos = value;
            }
        }

        /// <summary>
        /// Logs the same way as VerticalSplitPos. A missing key on loading leaves the unread
        /// position at 0.
        /// </summary>
        public int HorizontalSplitPos
        {
            get
            {
                log.DebugFormat("{0} <- HorizontalSplitPos",horizontalSplitPos);
                return horizontalSplitPos;
            }
            set
            {
                log.DebugFormat("HorizontalSplitPos <- {0}",value);
                horizontalSplitPos = value;
            }
        }

        /// <summary>
        /// Raises timeIntervalChanged on every assignment, with no equality check.
        /// </summary>
        public double TimeInterval
        {
            get { return timeInterval; }
            set
            {
                timeInterval = value;
                raisePlotModelChanged(plotCommands.timeIntervalChanged);
            }
        }

        /// <summary>
        /// Saved under "PerfMarker" and "PerfBackground". A missing key resets both, to a size-0
        /// circle and an empty array.
        /// </summary>
        public PerformanceMarker PerfMarker { get; set; }
        public PerformanceBackgroundMap[] PerfBackground { get; set; }
        /// <summary>
        /// Saved; it is false by default and in the load fallback, and PrepareReportWindow sets it
        /// false.
        /// </summary>
        public bool LiveUpdateActive { get; set; }

        /// <summary>
        /// Returns a new array, so changing it does not affect the model. Reading it also sets each
        /// entry's Parent to this model.
        /// </summary>
        public ShowMeasurement[] ShowMeasurements
        {
            get
            {
                // Null entries are skipped here but still copied into the returned array.
                foreach (ShowMeasurement showMeasurement in showMeasurements)
                {
                    if (showMeasurement != null)
                        showMeasurement.Parent = this;
                }
                // One copy: the parent machine is added from a worker thread while a plot window
                // opens.
                return (ShowMeasurement[])showMeasurements.ToArray(typeof(ShowMeasurement));
            }
            // Reorders the incoming items: visible ones first, then invisible ones, each group in
            // its original order. A null value throws before anything is added, but only after the
            // list has already been cleared.
            set
            {
                showMeasurements.Clear();
                foreach (var showMeasurement in value.Where(item => item.Visible))
                {
                    showMeasurements.Add(showMeasurement);
                }
                foreach (var showMeasurement in value.Where(item => !item.Visible))
                {
                    showMeasurements.Add(showMeasurement);
                }

                // Raises showMeasurementsCommand but neither ShowMeasurementAdded nor
                // ShowMeasurementDeleted, and sets no Parent; the getter sets Parent on the next
                // read.
                raisePlotModelChanged(plotCommands.showMeasurementsCommand);
            }
        }

        /// <summary>
        /// Entries without an Id or measurement definition are skipped. Machine-state measurements
        /// are included only while visible; all other types are included whether visible or not.
        /// </summary>
        public List<ShowMeasurement> DisplayedMeasurements
        {
            get
            {
                var displayedMeasurements = new List<ShowMeasurement>();
                foreach (ShowMeasurement sm in showMeasurements)
                {
                    // Parent is set on each entry, including those that are then skipped.
                    sm.Parent = this;
                    if (sm.Measurement?.Id != null && sm.Measurement.Id.Measurement != null)
                    {
                        // An invisible machine-state entry is left out, while an invisible entry
                        // of any other type is kept.
                        if (!sm.Measurement.Id.Measurement.Type.IsMachineState || sm.Visible)
                        {
                            displayedMeasurements.Add(sm);
                        }
                    }
                }
                return displayedMeasurements;
            }
        }

        /// <summary>
        /// Duplicates are detected by CacheKeyObj equality, not by reference. Every stored entry
        /// must have a non-null Measurement.
        /// </summary>
        public bool MeasurementExists(ITreeElement testMeasurement)
        {
            foreach (ShowMeasurement sm in showMeasurements)
            {
                // Returns at the first match; an empty list gives false.
                if (sm.Measurement.CacheKeyObj.Equals(testMeasurement.CacheKeyObj))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Keeps the invariant that visible entries come before invisible ones. For example, adding
        /// a visible item to [V, V, I] inserts it at index 2. An already-present measurement is
        /// ignored with no event.
        /// </summary>
        public void AddShowMeasurement(ShowMeasurement addMeasurement)
        {
            // The duplicate check runs before Parent is set, so a rejected item keeps its previous
            // Parent and no event is raised.
            if (MeasurementExists(addMeasurement.Measurement)) return;
            addMeasurement.Parent = this;
            if (addMeasurement.Visible)
            {
                // Example: with [V1, I1, I2], a visible item goes to index 1, before I1. With [V1,
                // V2] there is no invisible entry, so it is appended.
                ShowMeasurement firstInvisible =
                    showMeasurements.Cast<ShowMeasurement>().FirstOrDefault(item => !item.Visible);
                if (firstInvisible == null)
                {
                    showMeasurements.Add(addMeasurement);
                }
                else
                {
                    int i = showMeasurements.IndexOf(firstInvisible);
                    showMeasurements.Insert(i, addMeasurement);
                }
            }
            else
                showMeasurements.Add(addMeasurement);

            // ShowMeasurementAdded fires before PlotModelChanged, so its handlers see the updated
            // list before plots react to the command.
            OnShowMeasurementAdded(new ShowMeasurementChangedEventArgs(addMeasurement.Measurement));
            raisePlotModelChanged(plotCommands.showMeasurementsCommand);
        }

        /// <summary>
        /// Appends without reordering and raises only ShowMeasurementAdded. It does not raise
        /// PlotModelChanged, so plots are not told to redraw.
        /// </summary>
        public void AddInivisibleShowMeasurement(ShowMeasurement addMeasurement)
        {
            if (MeasurementExists(addMeasurement.Measurement))
                return;
            addMeasurement.Parent = this;
            // Appended at the end whatever its Visible flag, so a visible item added here lands
            // after any invisible ones.
            showMeasurements.Add(addMeasurement);
            OnShowMeasurementAdded(new ShowMeasurementChangedEventArgs(addMeasurement.Measurement));
        }

        /// <summary>
        /// Removing the last entry that refers to a machine key also removes, recursively, the
        /// entry whose PlotKey is that machine key. Events are raised even when the item was not in
        /// the list.
        /// </summary>
        public void RemoveShowMeasurement(ShowMeasurement showMeasurement)
        {
            // ArrayList.Remove uses Equals and removes only the first match; an absent item leaves
            // the list unchanged.
            showMeasurements.Remove(showMeasurement);

            // Example: A and B both have MachineKey K, and M has PlotKey K. Removing A leaves B
            // referring to K, so M stays. Removing B afterwards also removes M.
            if ((showMeasurement.MachineKey != null) && showMeasurements.Cast<ShowMeasurement>().All(item => item.MachineKey == null || (!(item.MachineKey.Equals(showMeasurement.MachineKey)))))
            {
                ShowMeasurement measurement =
                    showMeasurements.Cast<ShowMeasurement>().FirstOrDefault(
                        item => ((item.Measurement.PlotKey).Equals(showMeasurement.MachineKey)));
                if (measurement != null)
                    RemoveShowMeasurement(measurement);
            }

            // A single remaining measurement is always forced visible.
            if (showMeasurements.Count == 1)
            {
                ((ShowMeasurement)showMeasurements[0]).Visible = true;
            }

            // A recursive removal raises its own pair of events first, so listeners see the
            // machine entry deleted before the item originally passed.
            OnShowMeasurementDeleted(new ShowMeasurementChangedEventArgs(showMeasurement.Measurement));
            raisePlotModelChanged(plotCommands.showMeasurementsCommand);
        }

        /// <summary>
        /// Deduplicates by the string form of PlotKey, so two different instances for the same plot
        /// key are never both added. Null input, or input without a Measurement, is ignored.
        /// </summary>
        public void AddSelectorMeasurement(SelectorMeasurement selectorMeasurement)
        {
            if (selectorMeasurement?.Measurement == null) return;

            // Compares PlotKey strings, so each stored selector needs a non-null Measurement.
            if (selectorMeasurements.Cast<SelectorMeasurement>().Any(selector => selector.Measurement.PlotKey.ToString() == selectorMeasurement.Measurement.PlotKey.ToString()))
                return;

            selectorMeasurements.Add(selectorMeasurement);
            // Raises the same showMeasurementsCommand that changes to the shown measurements
            // raise.
            raisePlotModelChanged(plotCommands.showMeasurementsCommand);
        }

        /// <summary>
        /// A match is found by PlotKey string but removed by ArrayList.Remove, which uses Equals on
        /// the passed instance. The break is required: continuing to enumerate after Remove would
        /// throw.
        /// </summary>
        public void RemoveSelectorMeasurement(SelectorMeasurement selMeas)
        {
            if (selMeas != null)
            {
                // When no entry matches, nothing is removed and no command is raised.
                foreach (var m in selectorMeasurements)
                {
                    if (((SelectorMeasurement)m).Measurement.PlotKey.ToString() == selMeas.Measurement.PlotKey.ToString())
                    {
                        selectorMeasurements.Remove(selMeas);
                        raisePlotModelChanged(plotCommands.showMeasurementsCommand);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Inserts at the given index with no duplicate check and no visible/invisible ordering.
        /// The index must be between 0 and Count.
        /// </summary>
        public void InsertShowMeasurement(int index, ShowMeasurement showMeasurement)
        {
            showMeasurement.Parent = this;
            showMeasurements.Insert(index, showMeasurement);
            // Raises both ShowMeasurementAdded and showMeasurementsCommand, as AddShowMeasurement
            // does.
            OnShowMeasurementAdded(new ShowMeasurementChangedEventArgs(showMeasurement.Measurement));
            raisePlotModelChanged(plotCommands.showMeasurementsCommand);
        }

        /// <summary>
        /// Replacing the maps raises no change event, unlike the annotation and EGT setters.
        /// </summary>
        public PerformanceMap[] PerformanceMaps
        {
            // Returns a fresh array on each read. Each element is cast, so an entry that is not a
            // PerformanceMap throws InvalidCastException.
            get
            {
                var ret = new PerformanceMap[performanceMaps.Count];
                for (int i = 0; i < performanceMaps.Count; i++)
                    ret[i] = (PerformanceMap)performanceMaps[i];
                return ret;
            }
            set
            {
                // Clears first and then copies, so a null value throws after the old maps are
                // already gone.
                performanceMaps.Clear();
                foreach (PerformanceMap map in value)
                {
                    performanceMaps.Add(map);
                }
            }
        }

        /// <summary>
        /// Adding is deduplicated by ArrayList.Contains, that is, by Equals.
        /// </summary>
        public void AddPerformanceMap(PerformanceMap map)
        {
            if (!performanceMaps.Contains(map))
            {
                performanceMaps.Add(map);
            }
        }

        /// <summary>
        /// Removes the first Equals match, with no event.
        /// </summary>
        public void RemovePerformanceMap(PerformanceMap map)
        {
            performanceMaps.Remove(map);
        }

        /// <summary>
        /// No duplicate check and no event. The index must be between 0 and Count.
        /// </summary>
        public void InsertPerformanceMap(int index, PerformanceMap map)
        {
            performanceMaps.Insert(index, map);
        }

        public PlotAnnotation[] XYAnnotations
        {
            // Returns a copy, as PerformanceMaps does, so changing the array does not change the
            // model.
            get
            {
                var ret = new PlotAnnotation[xyAnnotations.Count];
                for (int i = 0; i < xyAnnotations.Count; i++)
                    ret[i] = (PlotAnnotation)xyAnnotations[i];
                return ret;
            }
            set
            {
                // Replaces all annotations and raises xyAnnotationChanged once, however many were
                // passed.
                xyAnnotations.Clear();
                foreach (PlotAnnotation annotation in value)
                {
                    xyAnnotations.Add(annotation);
                }
                raisePlotModelChanged(plotCommands.xyAnnotationChanged);
            }
        }

        /// <summary>
        /// Raises xyAnnotationChanged even when the annotation was already present and nothing was
        /// added.
        /// </summary>
        public void AddXYAnnotation(PlotAnnotation annotation)
        {
            if (!xyAnnotations.Contains(annotation))
            {
                xyAnnotations.Add(annotation);
            }
            raisePlotModelChanged(plotCommands.xyAnnotationChanged);
        }

        public void RemoveXYAnnotation(PlotAnnotation annotation)
        {
            // Raises xyAnnotationChanged even when the annotation was not present.
            xyAnnotations.Remove(annotation);
            raisePlotModelChanged(plotCommands.xyAnnotationChanged);
        }
        
        /// <summary>
        /// Read-only. The same instance is shared with copies made by Clone.
        /// </summary>
        public AnalyzerLightPlotModel AnalyzerLightPlotModel
        {
            get { return analyzerLightPlotModel; }
        }

        /// <summary>
        /// ToArray(typeof(double)) throws if the list holds anything other than a double. The
        /// setter only ever adds doubles.
        /// </summary>
        public double[] EGTAngles
        {
            get { return (double[])egtAngles.ToArray(typeof(double)); }
            set
            {
                egtAngles.Clear();
                // Each value is boxed as a double, which keeps the getter's
                // ToArray(typeof(double)) valid.
                foreach (double angle in value)
                {
                    egtAngles.Add(angle);
                }
                raisePlotModelChanged(plotCommands.egtAnglesChanged);
            }
        }

        /// <summary>
        /// Not saved, so both RPM bounds are 0 after loading.
        /// </summary>
        public double ProfileMaxRPM
        {
            get { return profileMaxRPM; }
            set { profileMaxRPM = value; }
        }

        public double ProfileMinRPM
        {
            get { return profileMinRPM; }
            set { profileMinRPM = value; }
        }

        /// <summary>
        /// -1 marks an unset cut cursor. Both positions are saved with the cursor group.
        /// </summary>
        public double CutCursorXFrom
        {
            get { return cutCursorXFrom; }
            set { cutCursorXFrom = value; }
        }

        public double CutCursorXTo
        {
            get { return cutCursorXTo; }
            set { cutCursorXTo = value; }
        }


        /// <summary>
        /// A new model leaves this at 0, while the load fallback sets -1. Saved with the cursor
        /// group.
        /// </summary>
        public double HarmoCursorXFund
        {
            get { return harmoCursorXFund; }
            set { harmoCursorXFund = value; }
        }

        public bool HarmoCursorAutoAdjust
        {
            get { return harmoCursorAutoAdjust; }
            set { harmoCursorAutoAdjust = value; }
        }

        public int HarmoCursorSelectedHarmo
        {
            get { return harmoCursorSelectedHarmo; }
            set { harmoCursorSelectedHarmo = value; }
        }

        public double SidebandCursorXCentral
        {
            get { return sidebandCursorXCentral; }
            set { sidebandCursorXCentral = value; }
        }

        public double SidebandCursorXDelta
        {
            get { return sidebandCursorXDelta; }
            set { sidebandCursorXDelta = value; }
        }

        public int SidebandCursorSelectedMod
        {
            get { return sidebandCursorSelectedMod; }
            set { sidebandCursorSelectedMod = value; }
        }

        public bool SidebandCursorAutoAdjust
        {
            get { return sidebandCursorAutoAdjust; }
            set { sidebandCursorAutoAdjust = value; }
        }

        /// <summary>
        /// Saved under "deltadiffCursorX1" and "deltadiffCursorX2". These key names differ from the
        /// field names, and renaming a key makes older files fall back to defaults.
        /// </summary>
        public double DeltaDiffXCursor1
        {
            get { return deltaDiffXCursor1; }
            set { deltaDiffXCursor1 = value; }
        }

        public double DeltaDiffXCursor2
        {
            get { return deltaDiffXCursor2; }
            set { deltaDiffXCursor2 = value; }
        }

        public bool DeltaDiffSelected
        {
            get { return deltaDiffSelected; }
            set { deltaDiffSelected = value; }
        }
        /// <summary>
        /// Saved as an int and cast back without a range check.
        /// </summary>
        public ReadoutDiffType ReadoutDifftype
        {
            get { return readoutDifftype; }
            set { readoutDifftype = value; }
        }
        /// <summary>
        /// Saved under "trendCursorX1" and "trendCursorX2", in the same guarded group as the other
        /// cursors.
        /// </summary>
        public double TrendXCursor1
        {
            get { return trendXCursor1; }
            set { trendXCursor1 = value; }
        }

        public double TrendXCursor2
        {
            get { return trendXCursor2; }
            set { trendXCursor2 = value; }
        }

        public bool TrendSelected
        {
            get { return trendSelected; }
            set { trendSelected = value; }
        }
        /// <summary>
        /// Stored without an event and saved under "smooth".
        /// </summary>
        public SmoothType Smooth
        {
            get { return smooth; }
            set { smooth = value; }
        }

        /// <summary>
        /// Saved under "cursor3DWSerie". A new model leaves it at 0, while the load fallback sets
        /// -1.
        /// </summary>
        public int Cursor3DWaterSerie
        {
            get { return cursor3DWaterSerie; }
            set { cursor3DWaterSerie = value; }
        }

        /// <summary>
        /// XElement and YElement are saved and fall back to null with the late load group.
        /// </summary>
        public ITreeElement XElement
        {
            get { return xElement; }
            set { xElement = value; }
        }

        public ITreeElement YElement
        {
            get { return yElement; }
            set { yElement = value; }
        }

        public bool ShowDeltaDiffAsSection
        {
            get { return showDeltaDiffAsSection; }
            set { showDeltaDiffAsSection = value; }
        }

        /// <summary>
        /// Both orbit scale bounds start at 1 from their field initialisers, which also run before
        /// the deserialization constructor's body. No event is raised on change.
        /// </summary>
        public double ScaleMaxOrbitXCh
        {
            get { return scaleMaxOrbitXCh; }
            set { scaleMaxOrbitXCh = value; }
        }

        public double ScaleMinOrbitXCh
        {
            get { return scaleMinOrbitXCh; }
            set { scaleMinOrbitXCh = value; }
        }

        public bool ScaleXChManually
        {
            get { return scaleXChManually; }
            set { scaleXChManually = value; }
        }

        public bool SlowRollVectorCompensation
        {
            get { return slowRollVectorCompensation; }
            set
            {
                slowRollVectorCompensation = value;
                if (value)
                {
                    raisePlotModelChanged(plotCommands.slowRollOnCommand);
                }
                else
                {
                    raisePlotModelChanged(plotCommands.slowRollOffCommand);
                }
            }
        }

        /// <summary>
        /// Raises shaftCentreCursorOffsetcommand on each assignment. Not saved, so it is false
        /// after loading.
        /// </summary>
        public bool ShaftCentrelineCursorOffset
        {
            get { return shaftCentrelineCursorOffset; }
            set
            {
                shaftCentrelineCursorOffset = value;
                raisePlotModelChanged(plotCommands.shaftCentreCursorOffsetcommand);
            }
        }

        /// <summary>
        /// Saved as a float and read back through GetValue(typeof(float)); the fallback is 0.
        /// </summary>
        public float SlowRollMagnitude
        {
            get { return slowRollMagnitude; }
            set { slowRollMagnitude = value; }
        }

        public float SlowRollPhase
        {
            get { return slowRollPhase; }
            set { slowRollPhase = value; }
        }

        #endregion Public Accessors

        #endregion Properties

        #region Methods

        /// <summary>
        /// Picks a series colour from the ten-entry palette. XY-style modes shift the index by one,
        /// so colPos must be at most 8 there. orbitOnline alternates 0→2, 1→1, 2→2. Other modes
        /// wrap, so 13 gives 3, and negatives clamp to 0 (-3 % 10 is -3, which becomes 0).
        /// </summary>
        public Color GetColor(int colPos)
        {
            switch (plotMode)
            {
                case PlotModes.vector:
                case PlotModes.centerline:
                case PlotModes.xy:
                case PlotModes.ScalarVsScalar:
                case PlotModes.pv:
                case PlotModes.vectorOnline:
                    // These modes shift by one, so colPos 0 uses the second colour and the first
                    // palette colour is not used.
                    colPos++;
                    break;
                case PlotModes.orbitOnline:
                    // (colPos + 1) % 2 + 1 gives 1 or 2 for non-negative input: 3 gives 1 and 4
                    // gives 2. A negative even colPos such as -2 gives (-1 % 2) + 1 = 0.
                    colPos = (colPos + 1) %2 + 1;
                    break;
                default:
                    colPos %= 10;
                    if (colPos < 0)
                        colPos = 0;
                    break;
            }
            // col holds ten entries, so an index outside 0 to 9 throws IndexOutOfRangeException.
            return col[colPos];
        }

        /// <summary>
        /// Removes this plot's entries from the shared data cache so that the next draw reloads
        /// them. Only loaded measurements are removed.
        /// </summary>
        public void FlushPlotData()
        {
            // A machine-state selector is also cached under its tree-element key, so that entry is
            // removed in addition to the PlotKey entry below.
            if ((selectorMeasurement != null) && SelectorMeasurement.IsLoaded &&
                selectorMeasurement.Measurement.Id.Measurement.Type.IsMachineState)
            {
                global::NorsaVex.Compass.DataCollector.DataCollector.DataCache.Remove(new global::NorsaVex.CompassCore.DataCollectorFacade.DataModel.CacheKey(typeof(PlotModel),
                    ((TreeElement) selectorMeasurement.Measurement).key.ToString()));
            }

            // The PlotKey entry of a loaded selector is removed whether or not it is a
            // machine-state measurement.
            if ((selectorMeasurement != null) && SelectorMeasurement.IsLoaded)
                global::NorsaVex.Compass.DataCollector.DataCollector.DataCache.Remove(new global::NorsaVex.CompassCore.DataCollectorFacade.DataModel.CacheKey(typeof(PlotModel),
                    selectorMeasurement.Measurement.PlotKey.ToString()));

            // Entries without a Measurement, or not loaded, are skipped; each entry itself is
            // dereferenced.
            foreach (ShowMeasurement sm in showMeasurements)
            {
                if ((sm.Measurement != null) && sm.Measurement.IsLoaded)
                    global::NorsaVex.Compass.DataCollector.DataCollector.DataCache.Remove(new global::NorsaVex.CompassCore.DataCollectorFacade.DataModel.CacheKey(typeof(PlotModel),
                        sm.Measurement.PlotKey.ToString()));
            }
        }

        /// <summary>
        /// Shallow copy, except that shown measurements are cloned one by one. The selector list,
        /// performance maps, annotations, EGT angles, the analyzer-light model and the event
        /// subscribers are shared with the original.
        /// </summary>
        public object Clone()
        {
            // MemberwiseClone copies the event fields, so the clone raises to the original's
            // subscribers. The forwarding handler on the shared sub-model is bound to the
            // original, so sub-model commands are raised through the original, not the clone.
            var cloned = MemberwiseClone() as PlotModel;
            // A new list is needed; otherwise both models would add to and remove from one
            // ArrayList of shown measurements.
            cloned.showMeasurements = new ArrayList();
            foreach (ShowMeasurement sm in showMeasurements)
            {
                // This loop does not set Parent on the copies; the clone's ShowMeasurements getter
                // sets it on the next read.
                cloned.showMeasurements.Add(sm.Clone());
            }
            return cloned;
        }

        /// <summary>
        /// Not saved; false in a new model and after loading.
        /// </summary>
        public bool TestMode
        {
            get { return testMode; }
            set
            {
                testMode = value;
            }
        }

        /// <summary>
        /// Not saved. PrepareReportWindow sets it true.
        /// </summary>
        public bool KeepDelta
        {
            get { return keepDelta; }
            set
            {
                keepDelta = value;
            }
        }

        /// <summary>
        /// An auto-property whose default is MaxHold (0). Saved under "CompressionDisplayMode";
        /// files without it get a mode derived from the first shown measurement.
        /// </summary>
        public CompressionMode CompressionDisplayMode { get; set; }

        /// <summary>
        /// Not saved, so it is false after loading.
        /// </summary>
        public bool OpenedFromSetup { get; set; }


        #endregion Methods

        #region Fields

        private bool testMode;
        private bool keepDelta;

        /// <summary>
        /// The split positions get no constructor default and stay 0 until set or loaded.
        /// </summary>
        private int verticalSplitPos;
        private int horizontalSplitPos;
        private bool showLabels;
        private bool useOffset; //true if one wants the plots to show the offset
        /// <summary>
        /// Ordered with visible entries first when filled through AddShowMeasurement or the
        /// ShowMeasurements setter.
        /// </summary>
        private ArrayList showMeasurements;
        /// <summary>
        /// Set only by the deserialization constructor, from the "selectMeasurement" key of older
        /// files. OnDeserialization uses it when no selector was stored.
        /// </summary>
        private ITreeElement measElement;
        /// <summary>
        /// Right after the SelectorMeasurement setter runs, this is the single entry of
        /// selectorMeasurements, unless it was null or had no Measurement.
        /// </summary>
        private SelectorMeasurement selectorMeasurement;
        private bool showSMax;
        private bool showPeak;
        private bool showGrid;
        private bool showAirGap;
        private bool showTrend;

        private bool lastValidData;
        private bool limitCursor;
        private bool showCutCursor;
        private bool showHarmoCursor;
        private bool showSidebandCursor;
        private bool showDeltadiffCursor;
        private bool showTrendCursor;
        private bool hzcpm;
        /// <summary>
        /// The constructors assign the mode fields directly, and GetColor and PlotResolution read
        /// plotMode; only the public setters raise commands.
        /// </summary>
        private ScaleModes scaleMode;
        private XYPlotModes xyPlotMode;
        private VsModes vsMode;
        private ThreeDVsModes threeDVsMode;
        private PlotModes plotMode;

        private bool rotatedView;
        private int angle3DX;
        private int angle3DY;

        /// <summary>
        /// One cursor position for each x-axis kind. CursorXValue picks among them by vsMode.
        /// </summary>
        private double cursorSpeedValue;
        private double cursorTimeValue;
        private double cursorFreqValue;
        private double cursorCPMValue;
        private double cursorOrderValue;

        /// <summary>
        /// One limit position for each x-axis kind. LimitXValue picks among them by vsMode, grouped
        /// differently from the cursors.
        /// </summary>
        private double limitSpeedValue;
        private double limitTimeValue;
        private double limitFreqValue;
        private double limitCPMValue;
        private double limitOrderValue;

        /// <summary>
        /// Local DateTime bounds of the selector window, saved with GetDateTime-compatible values
        /// under "selectorStartTime" and "selectorEndTime".
        /// </summary>
        private DateTime selectorStartTime;
        private DateTime selectorEndTime;

        private double deltaStartTime;
        private double deltaEndTime;

        private double lastSelectormeas;

        private OrbitRotationType orbitRotationAngleType;
        private RotationDirection rotationDirection;
        private double xAngle;
        private double verticalOffset;
        private double horizontalOffset;
        private double clearanceCircleWidth;
        private double clearanceCircleHeight;
        private double clearanceCircleXPos;
        private double clearanceCircleYPos;
        private ClearanceType clearanceCircleType;
        private bool rotatingCCW;
        private int rightPanelWidth;
        private int bottomPanelHeight;
        private double timeInterval;
        private ArrayList performanceMaps;
        private ArrayList xyAnnotations;
        private ArrayList egtAngles;

        private bool xAxisManualScaling;
        private double xAxisZoomFactor;
        private double xAxisMax;
        private double xAxisMin;
        private double scaleMaxOrbitXCh = 1;
        private double scaleMinOrbitXCh = 1;

        private double profileMaxRPM;
        private double profileMinRPM;

        private double cutCursorXFrom;
        private double cutCursorXTo;

        private double harmoCursorXFund;
        private int harmoCursorSelectedHarmo;
        private bool harmoCursorAutoAdjust;

        private double sidebandCursorXCentral;
        private double sidebandCursorXDelta;
        private int sidebandCursorSelectedMod;
        private bool sidebandCursorAutoAdjust;

        private double deltaDiffXCursor1;
        private double deltaDiffXCursor2;
        private bool deltaDiffSelected;

        private double trendXCursor1;
        private double trendXCursor2;
        private bool trendSelected;

        private bool showDeltaDiffAsSection;

        private int cursor3DWaterSerie;
        private ITreeElement xElement;
        private ITreeElement yElement;
        private ReadoutDiffType readoutDifftype;
        private bool scaleXChManually;
        private bool shaftCentrelineCursorOffset;
        private bool slowRollVectorCompensation;
        /// <summary>
        /// Ten-colour series palette indexed by GetColor; not saved.
        /// </summary>
        private Color[] col = new Color[] {
            CompassColor.C1, CompassColor.C2, CompassColor.C3, CompassColor.C4, CompassColor.C5, 
            CompassColor.C6, CompassColor.C7, CompassColor.C8, CompassColor.C9, CompassColor.C10};

        private float slowRollMagnitude;
        private float slowRollPhase;

        private double selectorFraction;

        /// <summary>
        /// Plot modes that keep one selector measurement per shown measurement. OnDeserialization
        /// consults this list.
        /// </summary>
        private readonly List<PlotModes> multiSelectorMode = new List<PlotModes>
        {
            PlotModes.dual, PlotModes.dualmulti, PlotModes.agprofile, PlotModes.bladetip, PlotModes.tempprofile,
            PlotModes.magneticflux
        };

        private AnalyzerLightPlotModel analyzerLightPlotModel;
        private bool showStatorProfile;
        private bool ignoreInitialSync;

        /// <summary>
        /// Starts at 1 in both constructors through this initialiser, and the load fallback also
        /// uses 1.
        /// </summary>
        private int selectedSegment = 1;

        #endregion Fields

        /// <summary>
        /// Runs before the rest of the object graph is complete. The first block of keys has no
        /// guard, so a file missing any of them fails to load. Each later try block is a group
        /// added to the format afterwards. One missing key in a group resets every field of that
        /// group to defaults, including ones already read.
        /// </summary>
        protected PlotModel(SerializationInfo info, StreamingContext context)
        {
            // Read first because later steps in this constructor (the compression mode) and
            // OnDeserialization rely on the shown measurements.
            showMeasurements = (ArrayList)info.GetValue("showMeasurements", typeof(ArrayList));
            // Null entries are skipped when Parent is set, but they stay in the list.
            foreach (ShowMeasurement sm in showMeasurements)
            {
                if (sm != null)
                    sm.Parent = this;
            }
            // From here to "hzcpm", the reads are unguarded; GetBoolean, GetDouble and the other
            // getters throw SerializationException for a missing key, which ends the load.
            showGrid = info.GetBoolean("showGrid");
            scaleMode = (ScaleModes)info.GetValue("scaleMode", typeof(ScaleModes));
            // vsMode may be read as vsSpeed here; the end of this constructor turns it into
            // vsScalar.
            vsMode = (VsModes)info.GetValue("vsMode", typeof(VsModes));
            // Assigned to the field, not through PlotMode, so no command is raised and the
            // setter's equality check does not apply.
            plotMode = (PlotModes)info.GetValue("plotMode", typeof(PlotModes));
            rotatedView = info.GetBoolean("rotatedView");
            angle3DX = info.GetInt32("angle3DX");
            angle3DY = info.GetInt32("angle3DY");
            cursorSpeedValue = info.GetDouble("cursorSpeedValue");
            cursorTimeValue = info.GetDouble("cursorTimeValue");
            cursorFreqValue = info.GetDouble("cursorFreqValue");
            cursorCPMValue = info.GetDouble("cursorCPMValue");
            cursorOrderValue = info.GetDouble("cursorOrderValue");
            selectorStartTime = info.GetDateTime("selectorStartTime");
            selectorEndTime = info.GetDateTime("selectorEndTime");
            deltaStartTime = info.GetDouble("deltaStartTime");
            deltaEndTime = info.GetDouble("deltaEndTime");
            lastValidData = info.GetBoolean("lastValidData");
            limitCursor = info.GetBoolean("limitCursor");
            limitSpeedValue = info.GetDouble("limitSpeedValue");
            limitTimeValue = info.GetDouble("limitTimeValue");
            limitFreqValue = info.GetDouble("limitFreqValue");
            limitCPMValue = info.GetDouble("limitCPMValue");
            limitOrderValue = info.GetDouble("limitOrderValue");
            // The key is "lastMeas", not the field name.
            lastSelectormeas = info.GetDouble("lastMeas");
            hzcpm = info.GetBoolean("hzcpm");
            // Any missing key here resets all nine values together to the constructor defaults.
            try
            {
                xAngle = info.GetDouble("xAngle");
                verticalOffset = info.GetDouble("verticalOffset");
                horizontalOffset = info.GetDouble("horizontalOffset");
                rotatingCCW = info.GetBoolean("rotatingCCW");
                rightPanelWidth = info.GetInt32("rightPanelWidth");
                bottomPanelHeight = info.GetInt32("bottomPanelHeight");
                xyPlotMode = (XYPlotModes)info.GetValue("xyPlotMode", typeof(XYPlotModes));
                timeInterval = info.GetDouble("timeInterval");
                smooth = (SmoothType)info.GetValue("smooth", typeof(SmoothType));
            }
            catch
            {
                xAngle = 0;
                verticalOffset = 0;
                horizontalOffset = 0;
                rotatingCCW = true;
                rightPanelWidth = 200;
                bottomPanelHeight = 120;
                xyPlotMode = XYPlotModes.dot;
                timeInterval = 60;
                smooth = SmoothType.None;
            }
            try
            {
                // Both lists are in one group, so a file that has performance maps but no
                // annotations loses its maps as well.
                performanceMaps = (ArrayList)info.GetValue("performanceMaps", typeof(ArrayList));
                xyAnnotations = (ArrayList)info.GetValue("xyAnnotations", typeof(ArrayList));
            }
            catch
            {
                performanceMaps = new ArrayList();
                xyAnnotations = new ArrayList();
            }
            try
            {
                // A missing key gives an empty list, and the EGTAngles getter then returns an
                // empty array.
                egtAngles = (ArrayList)info.GetValue("egtAngles", typeof(ArrayList));
            }
            catch
            {
                egtAngles = new ArrayList();
            }

            try
            {
                xAxisManualScaling = info.GetBoolean("xAxisManualScaling");
                xAxisZoomFactor = info.GetDouble("xAxisZoomFactor");
                xAxisMax = info.GetDouble("xAxisMax");
                xAxisMin = info.GetDouble("xAxisMin");
            }
            catch
            {
                xAxisManualScaling = false;
                xAxisZoomFactor = 1.0;
                xAxisMax = 1.0;
                xAxisMin = 0.0;
            }

            try
            {
                // The catch below sets the harmonic and sideband positions to -1, while a new
                // model leaves them at 0, and it sets both selection flags true.
                harmoCursorXFund = info.GetDouble("harmoCursorXFund");
                harmoCursorAutoAdjust = info.GetBoolean("harmoCursorAutoAdjust");

                sidebandCursorXCentral = info.GetDouble("sidebandCursorXCentral");
                sidebandCursorXDelta = info.GetDouble("sidebandCursorXDelta");
                sidebandCursorAutoAdjust = info.GetBoolean("sidebandCursorAutoAdjust");

                showCutCursor = info.GetBoolean("showCutCursor");
                showHarmoCursor = info.GetBoolean("showHarmoCursor");
                showSidebandCursor = info.GetBoolean("showSidebandCursor");
                showDeltadiffCursor = info.GetBoolean("showDeltadiffCursor");
                showTrendCursor = info.GetBoolean("showTrendCursor");

                cutCursorXFrom = info.GetDouble("cutCursorXFrom");
                cutCursorXTo = info.GetDouble("cutCursorXTo");

                deltaDiffXCursor1 = info.GetDouble("deltadiffCursorX1");
                deltaDiffXCursor2 = info.GetDouble("deltadiffCursorX2");
                deltaDiffSelected = info.GetBoolean("deltadiffSelected");

                trendXCursor1 = info.GetDouble("trendCursorX1");
                trendXCursor2 = info.GetDouble("trendCursorX2");
                trendSelected = info.GetBoolean("trendSelected");
            }
            catch
            {
                harmoCursorAutoAdjust = false;
                harmoCursorXFund = -1;

                sidebandCursorXCentral = -1;
                sidebandCursorXDelta = -1;
                sidebandCursorAutoAdjust = false;

                showCutCursor = false;
                showHarmoCursor = false;
                showSidebandCursor = false;
                showDeltadiffCursor = false;
                showTrendCursor = false;

                cutCursorXFrom = -1.0;
                cutCursorXTo = -1.0;

                deltaDiffXCursor1 = -1.0;
                deltaDiffXCursor2 = -1.0;
                deltaDiffSelected = true;

                trendXCursor1 = -1.0;
                trendXCursor2 = -1.0;
                trendSelected = true;
            }

            try
            {
                // The key "cursor3DWSerie" differs from the field name.
                cursor3DWaterSerie = info.GetInt32("cursor3DWSerie");
                threeDVsMode = (ThreeDVsModes)info.GetValue("threeDVsMode", typeof(ThreeDVsModes));
            }
            catch
            {
                cursor3DWaterSerie = -1;
                threeDVsMode = ThreeDVsModes.threeDVsTime;
            }

            try
            {
                // Uses the setter, not the field, so the selector list is rebuilt with this single
                // entry.
                SelectorMeasurement = (SelectorMeasurement)info.GetValue("selectorMeasurement", typeof(SelectorMeasurement));
            }
            catch
            {
                // When the key was missing, the field is still null, so this assignment returns at
                // the setter's ReferenceEquals check and changes nothing.
                SelectorMeasurement = null;
                // Older files stored only a tree element under "selectMeasurement".
                // OnDeserialization turns it into a selector measurement once the graph is
                // complete.
                try
                {
                    measElement = (ITreeElement)info.GetValue("selectMeasurement", typeof(ITreeElement));
                }
                catch
                {
                    measElement = null;
                }
            }

            try
            {
                this.selectorFraction = info.GetDouble("selectorFraction");
            }
            catch
            {
                // Integer division here, so a resolution of 201 gives 50, not the 50.25 a new
                // model gets.
                this.selectorFraction = this.PlotResolution / 4;
            }

            try
            {
                this.PerfMarker = (PerformanceMarker)info.GetValue("PerfMarker", typeof(PerformanceMarker));
                this.PerfBackground = (PerformanceBackgroundMap[])info.GetValue("PerfBackground", typeof(PerformanceBackgroundMap[]));
            }
            catch (Exception)
            {
                this.PerfMarker = new PerformanceMarker() { Marker = PerformanceMarker.MarkerType.Circle, Size = 0 };
                this.PerfBackground = new PerformanceBackgroundMap[0];
            }

            try
            {
                this.LiveUpdateActive = info.GetBoolean("LiveUpdateActive");
            }
            catch (Exception)
            {
                this.LiveUpdateActive = false; 
            }

            // When the sub-model is missing, it is rebuilt from older flat keys. Any of those that
            // are missing are skipped silently, and the rest stay at the sub-model's defaults.
            try
            {
                // A stored sub-model comes without this model's handler; the subscription at the
                // end of this constructor attaches it.
                this.analyzerLightPlotModel = (AnalyzerLightPlotModel)info.GetValue("analyzerLightPlotModel", typeof(AnalyzerLightPlotModel));
            }
            catch (Exception)
            {
                this.analyzerLightPlotModel = new AnalyzerLightPlotModel();
                try
                {
                    // The three older keys are read in order, so a missing one stops the rest
                    // while the ones already read stay assigned.
                    this.analyzerLightPlotModel.OnlineLines = (string)info.GetValue("onlineLines", typeof(string));
                    this.analyzerLightPlotModel.OnlineFreqRange = info.GetInt32("onlineFreqRange");
                    this.analyzerLightPlotModel.OnlineSpectrumDetector = (string)info.GetValue("onlineSpectrumDetector", typeof(string));
                }
                catch (Exception) { }
            }
            try
            {
                // The catch resets most of this group, but not scaleMaxOrbitXCh, scaleMinOrbitXCh
                // or scaleXChManually, which keep whatever was read before the failing key or
                // their initial values of 1, 1 and false.
                this.xElement = (ITreeElement)info.GetValue("xElement", typeof(ITreeElement));
                this.yElement = (ITreeElement)info.GetValue("yElement", typeof(ITreeElement));
                this.showSMax = info.GetBoolean("showSMax");
                this.showPeak = info.GetBoolean("showPeak");
                this.showDeltaDiffAsSection = info.GetBoolean("showDeltaDiffAsSection");
                this.clearanceCircleWidth = info.GetDouble("clearanceCircleWidth");
                this.clearanceCircleHeight = info.GetDouble("clearanceCircleHeight");
                this.clearanceCircleXPos = info.GetDouble("clearanceCircleXPos");
                this.clearanceCircleYPos = info.GetDouble("clearanceCircleYPos");                
                // These enums are stored as ints and cast back with no range check. A value
                // unknown to the enum is kept as is.
                this.clearanceCircleType = (ClearanceType)info.GetInt32("clearanceCircleType");
                this.readoutDifftype = (ReadoutDiffType)info.GetInt32("readoutDifftype");
                this.scaleMaxOrbitXCh = info.GetDouble("scaleMaxOrbitXCh");
                this.scaleMinOrbitXCh = info.GetDouble("scaleMinOrbitXCh");
                this.scaleXChManually = info.GetBoolean("scaleXChManually");
                this.orbitRotationAngleType = (OrbitRotationType)info.GetInt32("orbitRotationAngleType");
                this.rotationDirection = (RotationDirection)info.GetInt32("rotationDirection");
                this.useOffset = info.GetBoolean("useOffset");
                this.slowRollVectorCompensation = info.GetBoolean("slowRollVectorCompensation");
                this.slowRollMagnitude = (float)info.GetValue("slowRollMagnitude", typeof(float));
                this.slowRollPhase = (float)info.GetValue("slowRollPhase", typeof(float));
                this.showLabels = info.GetBoolean("showLabels");
            }
            catch (Exception)
            {
                xElement = null;
                yElement = null;
                showSMax = false;
                showPeak = false;
                useOffset = false;
                clearanceCircleWidth = 0.0;
                clearanceCircleHeight = 0.0;
                clearanceCircleXPos = 0.0;
                clearanceCircleYPos = 0.0;
                clearanceCircleType = ClearanceType.none;
                showDeltaDiffAsSection = false;
                orbitRotationAngleType = OrbitRotationType.none;
                rotationDirection = RotationDirection.unknown;
                useOffset = false;
                slowRollVectorCompensation = false;
                slowRollMagnitude = 0.0f;
                slowRollPhase = 0.0f;
                showLabels = true;
            }
            try
            {
                this.showAirGap = info.GetBoolean("showAirGap");
                this.ignoreInitialSync = info.GetBoolean("ignoreInitialSync");
                this.selectedSegment = info.GetInt32("selectedSegment");
                // Example: a stored Single with a WVF first measurement stays Single here, while
                // the fallback below would give MinHold for WVF.
                this.CompressionDisplayMode = (CompressionMode)info.GetValue("CompressionDisplayMode", typeof(CompressionMode));
                // A stored Single mode is replaced by MinHold when the first shown measurement is
                // SGL4 or SGL8. Reading ShowMeasurements also sets each entry's Parent.
                if (CompressionDisplayMode == CompressionMode.Single && ShowMeasurements.Any() &&
                    (ShowMeasurements[0]?.Measurement?.Id?.Measurement?.Type?.MeasNameEnum == MeasName.SGL4 ||
                     ShowMeasurements[0]?.Measurement?.Id?.Measurement?.Type?.MeasNameEnum == MeasName.SGL8))
                    CompressionDisplayMode = CompressionMode.MinHold;
            }
            catch (Exception)
            {
                this.showAirGap = false;
                this.ignoreInitialSync = false;
                this.selectedSegment = 1;

                // Files without a stored mode get one derived from the first shown measurement:
                // SGL4 or WVF gives MinHold, and everything else, including no measurement, gives
                // MaxHold.
                if (!ShowMeasurements.Any() || ShowMeasurements.First() == null)
                {
                    // An empty list or a null first entry gives MaxHold.
                    this.CompressionDisplayMode = CompressionMode.MaxHold;
                }
                else
                {
                    // Any null along the chain from Measurement to MeasNameEnum gives a null
                    // msrName and so MaxHold.
                    var msrName = ShowMeasurements[0].Measurement?.Id?.Measurement?.Type?.MeasNameEnum;
                    if (!msrName.HasValue)
                    {
                        this.CompressionDisplayMode = CompressionMode.MaxHold;
                    }
                    else
                    {
                        switch (msrName)
                        {
                            case MeasName.SGL4:
                            case MeasName.WVF:
                                this.CompressionDisplayMode = CompressionMode.MinHold;
                                break;
                            default:
                                this.CompressionDisplayMode = CompressionMode.MaxHold;
                                break;
                        }
                    }
                }
            }
            // Missing split positions are left at 0, with no explicit default.
            try
            {
                // verticalSplitPos is read first, so if only horizontalSplitPos is missing, the
                // vertical value is still kept.
                this.verticalSplitPos = info.GetInt32("verticalSplitPos");
                this.horizontalSplitPos = info.GetInt32("horizontalSplitPos");
            }
            catch (Exception)
            {
            }
            // vsSpeed is never restored from a file; it becomes vsScalar. Both share the speed
            // cursor and limit fields, so the stored cursor positions carry over.
            if (vsMode == VsModes.vsSpeed)
                vsMode = VsModes.vsScalar;
            // Event subscriptions are not saved, so the handler must be attached to the loaded or
            // rebuilt sub-model here.
            analyzerLightPlotModel.AnalyzerLightPlotModelChangedEvent += HandleAnalyzerLightPlotModelChangedEvent;
        }

        /// <summary>
        /// Forwards sub-model changes unchanged to this model's listeners.
        /// </summary>
        private void HandleAnalyzerLightPlotModelChangedEvent(plotCommands cmd)
        {
            // The command value is passed through without translation, on the thread that the
            // sub-model raises on.
            raisePlotModelChanged(cmd);
        }

        #region "IDeserializationCallback implementation"

        /// <summary>
        /// Runs after the whole graph has been deserialized, so the measurements' contents are
        /// available. The fallback order for the selector is: the stored selector, then the older
        /// tree-element key, then the first shown measurement.
        /// </summary>
        void IDeserializationCallback.OnDeserialization(object sender)
        {
            if (SelectorMeasurement == null)
            {
                if (measElement != null)
                {
                    // measElement comes from the "selectMeasurement" key of older files.
                    SelectorMeasurement = new SelectorMeasurement(measElement);
                }
                else if (ShowMeasurements.Length != 0)
                {
                    // The fallback uses the first shown measurement regardless of its Visible
                    // flag.
                    SelectorMeasurement = new SelectorMeasurement(ShowMeasurements[0].Measurement);
                }
            }
            // For multi-selector modes, one selector is added per shown measurement. Duplicates by
            // PlotKey are skipped by AddSelectorMeasurement, so the stored selector is not
            // doubled.
            if (ShowMeasurements.Length != 0 && MultiSelectorPlot)
            {
                // Each selector actually added raises showMeasurementsCommand, but during loading
                // no handler is attached yet, so nothing receives it.
                foreach (var measurement in ShowMeasurements)
                {
                    AddSelectorMeasurement(new SelectorMeasurement(measurement.Measurement));
                }
            }
        }

        /// <summary>
        /// True for the plot modes listed in multiSelectorMode.
        /// </summary>
        private bool MultiSelectorPlot
        {
            // Searches the six-entry list on each read.
            get { return multiSelectorMode.Contains(plotMode); }
        }

        /// <summary>
        /// Sets a report window to a static state: live updates off and delta kept.
        /// IgnoreInitialSync is reset so that the initial sync is honoured.
        /// </summary>
        public void PrepareReportWindow()
        {
            // None of these three properties raises a command, so preparing a report window
            // notifies no listener.
            this.LiveUpdateActive = false;
            this.KeepDelta = true;
            this.IgnoreInitialSync = false;
        }

        #endregion

        #region "ISerializable"

        /// <summary>
        /// Key names must match those read in the deserialization constructor exactly. A renamed
        /// key silently falls back to defaults on load. Fields not added here (for example the
        /// harmonic and sideband selection indexes, profile RPMs, panel sensors) come back at their
        /// field or zero values. The clearance, readout, orbit-rotation and direction enums are
        /// written as ints because the constructor reads them with GetInt32.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // SerializationInfo looks values up by name, so the order of these calls does not
            // matter for loading.
            info.AddValue("showMeasurements", showMeasurements);
            // Only the current selector is written. Other entries of selectorMeasurements are not
            // saved; OnDeserialization rebuilds them for multi-selector modes.
            info.AddValue("selectorMeasurement", selectorMeasurement);
            // The sub-model is written as a whole. The flat keys onlineLines, onlineFreqRange and
            // onlineSpectrumDetector, which the load fallback reads, are not written here.
            info.AddValue("analyzerLightPlotModel", analyzerLightPlotModel);
            info.AddValue("showGrid", showGrid);
            // These enums are written as enum values and read back with GetValue and the enum
            // type, unlike the int-written enums further down.
            info.AddValue("scaleMode", scaleMode);
            info.AddValue("vsMode", vsMode);
            info.AddValue("plotMode", plotMode);
            info.AddValue("rotatedView", rotatedView);
            info.AddValue("angle3DX", angle3DX);
            info.AddValue("angle3DY", angle3DY);
            info.AddValue("cursorSpeedValue", cursorSpeedValue);
            info.AddValue("cursorTimeValue", cursorTimeValue);
            info.AddValue("cursorFreqValue", cursorFreqValue);
            info.AddValue("harmoCursorXFund", harmoCursorXFund);
            info.AddValue("harmoCursorAutoAdjust", harmoCursorAutoAdjust);
            info.AddValue("sidebandCursorXCentral", sidebandCursorXCentral);
            info.AddValue("sidebandCursorXDelta", sidebandCursorXDelta);
            info.AddValue("sidebandCursorAutoAdjust", sidebandCursorAutoAdjust);
            info.AddValue("deltadiffCursorX1", deltaDiffXCursor1);
            info.AddValue("deltadiffCursorX2", deltaDiffXCursor2);
            info.AddValue("deltadiffSelected", deltaDiffSelected);
            info.AddValue("trendCursorX1", trendXCursor1);
            info.AddValue("trendCursorX2", trendXCursor2);
            info.AddValue("trendSelected", trendSelected);
            info.AddValue("cursorCPMValue", cursorCPMValue);
            info.AddValue("cursorOrderValue", cursorOrderValue);
            info.AddValue("selectorStartTime", selectorStartTime);
            info.AddValue("selectorEndTime", selectorEndTime);
            info.AddValue("deltaStartTime", deltaStartTime);
            info.AddValue("deltaEndTime", deltaEndTime);
            info.AddValue("lastValidData", lastValidData);
            info.AddValue("limitCursor", limitCursor);
            info.AddValue("limitSpeedValue", limitSpeedValue);
            info.AddValue("limitTimeValue", limitTimeValue);
            info.AddValue("limitFreqValue", limitFreqValue);
            info.AddValue("limitCPMValue", limitCPMValue);
            info.AddValue("limitOrderValue", limitOrderValue);
            info.AddValue("lastMeas", lastSelectormeas);
            info.AddValue("hzcpm", hzcpm);
            info.AddValue("xAngle", xAngle);
            info.AddValue("verticalOffset", verticalOffset);
            info.AddValue("horizontalOffset", horizontalOffset);
            info.AddValue("rotatingCCW", rotatingCCW);
            info.AddValue("rightPanelWidth", rightPanelWidth);
            info.AddValue("bottomPanelHeight", bottomPanelHeight);
            // The split positions are written here but read in their own guarded group at the end
            // of loading.
            info.AddValue("verticalSplitPos", verticalSplitPos);
            info.AddValue("horizontalSplitPos", horizontalSplitPos);
            info.AddValue("xyPlotMode", xyPlotMode);
            info.AddValue("timeInterval", timeInterval);
            info.AddValue("performanceMaps", performanceMaps);
            info.AddValue("xyAnnotations", xyAnnotations);
            info.AddValue("egtAngles", egtAngles);
            info.AddValue("xAxisManualScaling", xAxisManualScaling);
            info.AddValue("xAxisZoomFactor", xAxisZoomFactor);
            info.AddValue("xAxisMax", xAxisMax);
            info.AddValue("xAxisMin", xAxisMin);
            info.AddValue("showCutCursor", showCutCursor);
            info.AddValue("showHarmoCursor", showHarmoCursor);
            info.AddValue("showSidebandCursor", showSidebandCursor);
            info.AddValue("showDeltadiffCursor", showDeltadiffCursor);
            info.AddValue("showTrendCursor", showTrendCursor);
            info.AddValue("cutCursorXFrom", cutCursorXFrom);
            info.AddValue("cutCursorXTo", cutCursorXTo);
            info.AddValue("selectorFraction", selectorFraction);
            info.AddValue("PerfMarker", this.PerfMarker);
            info.AddValue("PerfBackground", this.PerfBackground);
            info.AddValue("LiveUpdateActive", this.LiveUpdateActive);
            info.AddValue("smooth", this.smooth);
            info.AddValue("cursor3DWSerie", cursor3DWaterSerie);
            info.AddValue("threeDVsMode", threeDVsMode);
            info.AddValue("xElement", xElement);
            info.AddValue("yElement", yElement);
            info.AddValue("showSMax", showSMax);
            info.AddValue("showPeak", showPeak);
            info.AddValue("showDeltaDiffAsSection", showDeltaDiffAsSection);
            info.AddValue("clearanceCircleWidth", clearanceCircleWidth);
            info.AddValue("clearanceCircleHeight", clearanceCircleHeight);
            info.AddValue("clearanceCircleXPos", clearanceCircleXPos);
            info.AddValue("clearanceCircleYPos", clearanceCircleYPos);
            info.AddValue("clearanceCircleType", (int)clearanceCircleType);
            info.AddValue("readoutDifftype", (int)readoutDifftype);
            info.AddValue("scaleMaxOrbitXCh", scaleMaxOrbitXCh);
            info.AddValue("scaleMinOrbitXCh", scaleMinOrbitXCh);
            info.AddValue("scaleXChManually", scaleXChManually);
            info.AddValue("orbitRotationAngleType", (int)orbitRotationAngleType);
            info.AddValue("rotationDirection", (int)rotationDirection);
            info.AddValue("useOffset", useOffset);
            info.AddValue("showLabels", showLabels);
            info.AddValue("slowRollVectorCompensation", slowRollVectorCompensation);
            info.AddValue("slowRollMagnitude", slowRollMagnitude);
            info.AddValue("slowRollPhase", slowRollPhase);
            info.AddValue("showAirGap",showAirGap);
            // Written as the enum value. Loading may turn a stored Single into MinHold.
            info.AddValue("CompressionDisplayMode",this.CompressionDisplayMode);
            info.AddValue("ignoreInitialSync",this.ignoreInitialSync);
            // selectedSegment backs CursorXValue in vsSegment mode and falls back to 1 on loading.
            info.AddValue("selectedSegment", this.selectedSegment);
        }

        #endregion
    }
}
