using System;
using log4net;
using NorsaVex.Compass.Setup.DataModel;
using System.Text.RegularExpressions;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.Controller.CMMConnection
{
    /// <summary>
    /// Procedures for writing the measurement specific blocks in a CMM configuration file.
    ///
    /// No global variables should be used here. All data should belong to the measurement being handled.
    /// </summary>
    public class CLMeasurementHandler
    {
        public CLMeasurementHandler() {
        }

        /// <summary>Measurement physical value to name for writing configurations dealing with physical units</summary>
        /// <remarks>
        /// The order of the list matters. The first entry whose unit ends the searched unit string is used,
        /// so a longer unit must come before any unit that is a suffix of it. The last entry is the fallback
        /// for unknown units.
        /// </remarks>
        public static readonly UnitEntry[] UnitList = new UnitEntry[] {
            new UnitEntry("m/s²","a",1.0),
            new UnitEntry("g","a",1.0/9.80665),
            new UnitEntry("mm/s","v",1000.0),
            new UnitEntry("inch/s","v",1000.0/25.4),
            new UnitEntry("in/s","v",1000.0/25.4),
            new UnitEntry("mm","s",1000.0),
            new UnitEntry("µm","s",1000000.0),
            new UnitEntry("inch","s",1000.0/25.4),
            new UnitEntry("in","s",1000.0/25.4),
            new UnitEntry("mils","s",1000000.0/25.4),
            new UnitEntry("rpm","t",60.0),
            new UnitEntry("cpm","t",60.0),
            new UnitEntry("Hz","t",1.0),
            new UnitEntry("","",1.0),
        };


        /// <summary>Measurement physical value to name for writing configurations dealing with physical units</summary>
        public class UnitEntry
        {
            public string Unit;
            public string Dim;
            public double Factor;

            public UnitEntry(string unit, string dim, double factor) {
                this.Unit = unit;
                this.Dim = dim;
                this.Factor = factor;
            }
        }

        /// <summary>
        /// Logging framework.
        ///
        /// To log message for normal trace information, use TraceLogger.Debug("message");
        /// </summary>
        internal static readonly ILog TraceLogger = LogManager.GetLogger("CMMConfig");

        #region ==================== Generic Primary/Adapted ==========

        /// <summary> Finds the UnitEntry of a Unit Parameter. </summary>
        /// <param name="unitElement">
        /// The object that may contain a Unit parameter.
        /// </param>
        /// <returns>
        /// Null, if not found. Otherwise UnitEntry from UnitList with dimension.
        /// </returns>
        public static UnitEntry FindUnitEntry(CLElementBase unitElement) {
            if (unitElement != null) {
                return FindUnitEntry(unitElement.ParameterList[EMeasurementParameterNames.Unit]);
            }
            return null;
        }

        /// <summary> Finds the UnitEntry of a Unit Parameter. </summary>
        /// <param name="unitParam">
        /// The parameter object that refers to Unit.
        /// </param>
        /// <returns>
        /// Null, if not found. Otherwise UnitEntry from UnitList with dimension.
        /// </returns>
        public static UnitEntry FindUnitEntry(CLParameterBase unitParam) {
            if (unitParam != null) {
                return FindUnitEntry(unitParam.Val);
            }
            return null;
        }

        /// <summary> Finds the UnitEntry of a Unit String. </summary>
        /// <param name="unitString">
        /// The string that names a Unit. Ex: "mm/s"
        /// </param>
        /// <returns>
        /// Null, if not found. Otherwise UnitEntry from UnitList with dimension.
        /// </returns>
        public static UnitEntry FindUnitEntry(string unitString) {
            // Null, empty or blank unit text yields null, so callers can tell "no unit" apart from
            // "unknown unit"; FindDimension then falls back to "s".
            if (string.IsNullOrWhiteSpace(unitString)) {
                return null;
            }
            // Matching is by suffix in list order, so "µm" must precede "mm" is not needed but
            // "mm/s" must precede "mm", and "inch/s" must precede "in/s". A unit such as "kg" ends
            // with "g" and resolves to the "a" entry.
            foreach (UnitEntry unit in UnitList) {
                if (unitString.EndsWith(unit.Unit)) {
                    return unit;
                }
            }
            // Unreachable in practice, since the last entry has an empty unit and every string
            // ends with an empty string; the loop already returns it.
            return UnitList[UnitList.Length - 1];
        }

        /// <summary> Find the CMM dimension corresponding to the unit. </summary>
        /// <param name="unitParam">
        /// The Unit parameter of w measurement.
        /// </param>
        public string FindDimension(CLParameterBase unitParam) {
            UnitEntry unit = FindUnitEntry(unitParam);
            if (unit != null) {
                return unit.Dim;
            }
            return "s";
        }

        /// <summary>
        /// Create boilerplate structure for configuration item. Boilerplate structure consist of tag as well as
        /// element for input and output for relevant value for tag.
        /// </summary>
        /// <param name="stream">CMM Configuration stream</param>
        /// <param name="id">
        /// Id for input value.
        /// </param>
        /// <param name="name">
        /// Name of configuration item.
        /// </param>
        /// <param name="alias">
        /// Optional alias.
        /// </param>
        /// <returns>
        /// Id of output value.
        /// </returns>
        // ReSharper disable once UnusedMethodReturnValue.Local
        protected static int OutputBoilerplate(CLCMMConfig stream, int id, string name, string alias = null) {
            // The element is left open so callers can add block-specific tags; each caller must
            // close it with EndTag.
            stream.StartTag(name);
            if (!string.IsNullOrEmpty(alias)) {
                stream.AddTag("Alias", alias);
            }

            stream.StartTag("Inputs");
            stream.AddTag("Port", "RegisterID", id.ToString());
            stream.EndTag();

            stream.StartTag("Outputs");
            // The input id passed in is replaced by a freshly allocated register, which becomes
            // the output and is returned for chaining the next block.
            id = stream.FindIdOfObject(null);
            stream.AddTag("Port", "RegisterID", id.ToString());
            stream.EndTag();

            return id;
        }

        /// <summary>
        /// Create monitor configuration item. Boilerplate structure consist of tag as well as element for input and
        /// output for relevant value for tag. An output Id of zero gets a new register, a negative one is not written.
        /// </summary>
        /// <param name="stream">CMM Configuration stream</param>
        /// <param name="inputId">Input Id</param>
        /// <param name="valueId">Optional out value Id</param>
        /// <param name="alarmId">Optional alarm Id</param>
        /// <param name="name">Name of CMM element</param>
        /// <param name="alias">Optional alias</param>
        protected static void OutputMonitorBoilerplate(CLCMMConfig stream, int inputId, string name, ref int valueId, ref int alarmId, string alias = null) {
            stream.StartTag(name);
            if (!string.IsNullOrEmpty(alias)) {
                stream.AddTag("Alias", alias);
            }

            stream.StartTag("Inputs");
            stream.AddTag("Port", "RegisterID", inputId.ToString());
            stream.EndTag();

            stream.StartTag("Outputs");
            // Zero means "allocate a fresh register" and the new id is written back through ref; a
            // negative id means no port is written at all.
            if (valueId == 0) {
                valueId = stream.FindIdOfObject(null);
            }
            if (valueId > 0) {
                stream.AddTag("Port", "RegisterID", valueId.ToString());
            }
            if (alarmId == 0) {
                alarmId = stream.FindIdOfObject(null);
            }
            if (alarmId > 0) {
                stream.AddTag("Port", "RegisterID", alarmId.ToString());
            }
            stream.EndTag();
        }

        /// <summary>Outputs DeviceUpdateRate parameter if existing in element.</summary>
        /// <param name="stream">CMM Configuration stream</param>
        /// <param name="measurement">Measurement object</param>
        protected static void OutputDeviceUpdateRate(CLCMMConfig stream, CLMeasurement measurement) {
            if (measurement is CLPrimaryMeasurement) {
                stream.AddParameter(measurement, EPrimaryMeasurementParameterNames.DeviceUpdateRate, "DeviceUpdateRate", 1000);
            }
            else if (measurement is CLAdaptedMeasurement) {
                var meas = measurement as CLAdaptedMeasurement;
                // These three adapted types write no generator block either, and get no
                // DeviceUpdateRate here.
                if (meas.MeasurementType != EAdaptedMeasurementType.dtf
                    && meas.MeasurementType != EAdaptedMeasurementType.pj
                    && meas.MeasurementType != EAdaptedMeasurementType.hg) {
                    stream.AddParameter(measurement, EAdaptedMeasurementParameterNames.DeviceUpdateRate, "DeviceUpdateRate", 1000);
                }
            }
        }

        #endregion

        #region ==================== AdaptedMeasurement Generator block ==========

        protected string FindValidGeneratorFile(CLMeasurement meas) {
            // Generator data files are used only when diagnostics are shown.
            if (!CLController.Instance.ShowDiagnostics) {
                return null;
            }
            string fileName = meas.ParameterList.Contents(EMeasurementParameterNames.SampleFile);
            // Only an absolute path starting with a drive letter and backslash is accepted; any
            // other value returns null.
            if (!Regex.IsMatch(fileName, @"^[A-Z]:\\")) {
                return null;
            }
            return fileName;
        }

        /// <summary> Output Generator Block for AdaptedMeasurement </summary>
        /// <param name="stream">CMM Configuration stream</param>
        /// <param name="measurement">AdaptedMeasurement</param>
        /// <param name="blockType">See comnent for GeneratorBlock</param>
        /// <param name="dataFile">
        /// Filename Name of file to be used by generator as source of data.
        /// </param>
        /// <remarks>
        ///   "InputType" may be:
        ///     DataFile  @
        ///     Manual    &gt;
        ///     Disabled
        /// </remarks>
        public void OutputGeneratorBlock(CLCMMConfig stream, CLAdaptedMeasurement measurement, EGeneratorInputType blockType, string dataFile) {
            CLChannel channel = null;
            CLModule module = null;
            CLElementBase owner = null;

            channel = measurement.Channel;
            if (channel != null) {
                module = channel.Owner as CLModule;
            }

            // The owner could be a signal processing board, so we check after casting channel.Owner.
            if (module is CLSMM) {
                owner = module.Owner as CLElementBase;
            }
            else {
                owner = module;
            }
            // A missing link anywhere in channel, module or owner records an error and writes
            // nothing.
            if (channel == null || module == null || owner == null) {
                stream.AddError("Measurement can not reach its Owner objects");
                return;
            }
            // Find number of lines scanned.
            string NumberOfLines = null;
            string NumberOfChannels = null;

            string DeviceUpdateRate = null;
            // Analysis results carry only the update rate; the line and channel counts are taken
            // from the measurement type otherwise.
            if (measurement.MeasurementKind == EMeasurementKind.AnalysisResult) {
                DeviceUpdateRate = measurement.ParameterList.Contents(EAdaptedMeasurementParameterNames.DeviceUpdateRate);
            }
            else {
                switch (measurement.MeasurementType) {
                    case EAdaptedMeasurementType.seg:
                    case EAdaptedMeasurementType.vs:
                        NumberOfLines = measurement.ParameterList.Contents(EAdaptedMeasurementParameterNames.SEG_NumberOfLines);
                        break;
                    case EAdaptedMeasurementType.shockpulse: // Snapshot SPM
                        NumberOfLines = "1";
                        break;
                    case EAdaptedMeasurementType.three_phase_minmax: // Snapshot VMM3
                        NumberOfLines = "3";
                        break;
                    case EAdaptedMeasurementType.dinsnap: // Snapshot on/off
                        NumberOfLines = "12";
                        break;
                    case EAdaptedMeasurementType.spec: // Hydroset spectrum
                        NumberOfLines = "1024";
                        NumberOfChannels = "2";
                        break;
                    case EAdaptedMeasurementType.dt:
                    case EAdaptedMeasurementType.df:
                        DeviceUpdateRate = measurement.ParameterList.Contents(EAdaptedMeasurementParameterNames.DeviceUpdateRate);
                        break;
                    case EAdaptedMeasurementType.trend:
                        DeviceUpdateRate = CLNumberFormatter.ToCMMString(CLAdaptedMeasurementHandler.GetSmallerLoggingInterval(measurement));
                        break;

                    case EAdaptedMeasurementType.@as:
                    case EAdaptedMeasurementType.tf:
                    case EAdaptedMeasurementType.br:
                    case EAdaptedMeasurementType.ke:
                        NumberOfLines = measurement.ParameterList.Contents(EAdaptedMeasurementParameterNames.Hydro_NumberOfLines);
                        int count = CLAdaptedMeasurementHandler.FindHydroChannels(measurement).Count;
                        NumberOfChannels = count.ToString();
                        break;
                    case EAdaptedMeasurementType.none:
                    case EAdaptedMeasurementType.pj:
                    case EAdaptedMeasurementType.dtf:
                    case EAdaptedMeasurementType.hg:
                        // These types have no generator block, so nothing is written.
                        return;
                    default:
                        // A new measurement type must be added to this switch or generation fails
                        // for it.
                        throw new Exception("Unknown MeasurementType " + measurement.MeasurementType.ToString() + " in AdaptedMeasurementHandler!");
                }
            }

            int id;
            // Analysis results share the register of their owning element rather than getting
            // their own.
            if (measurement.MeasurementKind == EMeasurementKind.AnalysisResult) {
                id = stream.FindIdOfObject(measurement.Owner as CLElementBase);
            }
            else {
                id = stream.FindIdOfObject(measurement);
            }
            stream.StartTag("GeneratorBlock", "ID", id.ToString());
            stream.AddTag("Alias", string.Format("Measurement '{0}\\{1}'", channel.Machine.NodeName, measurement.FullName));
            stream.AddTag("InputType", blockType.ToString());
            stream.AddTag("ValueType", FindInputValueType(measurement));
            stream.AddTag("DataFile", dataFile);
            if (NumberOfLines != null) {
                stream.AddTag("NumberOfLines", NumberOfLines);
            }
            if (NumberOfChannels != null) {
                stream.AddTag("NumberOfChannels", NumberOfChannels);
            }
            if (DeviceUpdateRate != null) {
                stream.AddTag("DeviceUpdateRate", DeviceUpdateRate);
            }
            stream.EndTag();
        }

        #endregion

        #region ==================== Scaling block ==========

        /// <summary> Output ScalingBlock for MeasurementColletion.Measurement </summary>
        /// <param name="stream">Output XML -Stream</param>
        /// <param name="measurement">The PrimaryMeasurement</param>
        /// <param name="id">Id of source register</param>
        public static int OutputScalingBlock(CLCMMConfig stream, CLMeasurement measurement, int id) {
            id = OutputBoilerplate(stream, id, "ScalingBlock");

            UnitEntry unit = FindUnitEntry(measurement);
            if (unit == null) {
                stream.AddError("No Unit Parameter for ScalingBlock found");
                stream.AddTag("Dimension", "");
            }
            else {
                stream.AddTag("Dimension", unit.Dim);
                CLChannel channel = measurement.Channel;

                double Factor = 1.0;
                // Tacho or friendly scaling channels keep factor 1.0, so the unit conversion
                // factor is applied only to plain channels. Example: a "mm/s" channel without
                // those flags gets factor 1000.
                if (!channel.ChannelFlags(EChannelFlags.TachoScaling) && !channel.ChannelFlags(EChannelFlags.MakeFriendlyScaling)) {
                    Factor = unit.Factor;
                }

                double Offset = 0.0;
                // The Bias value is written raw as the offset, without rescaling by the unit
                // factor, unlike the adapted blocks that use FindPrimaryOffset.
                if (measurement.ParameterList[EPrimaryMeasurementParameterNames.Bias] != null) {
                    Offset = measurement.ParameterList[EPrimaryMeasurementParameterNames.Bias].D;
                }

                stream.AddTag("Scaling",
                              "Factor", Factor.ToString(stream.ConfigFormat),
                              "Offset", Offset.ToString(stream.ConfigFormat));
            }
            stream.EndTag();
            return id;
        }

        /// <summary>
        /// Output ScalingBlock for AdaptedMeasurement using the primary offset of its own channel.
        /// </summary>
        /// <param name="stream"> CMM Configuration stream</param>
        /// <param name="measurement">AdaptedMeasurement</param>
        /// <param name="id">ID of forward block</param>
        /// <returns>New block ID</returns>
        #region gdc
        public static int Output_gdc_ScalingBlock(CLCMMConfig stream, CLAdaptedMeasurement measurement, int id) {
            id = OutputBoilerplate(stream, id, "ScalingBlock");

            UnitEntry unit = FindUnitEntry(measurement);
            if (unit == null) {
                stream.AddError("No Unit Parameter for ScalingBlock found");
                stream.AddTag("Dimension", "");
            }
            else {
                stream.AddTag("Dimension", unit.Dim);

                double Factor = 1.0;
                CLChannel channel = measurement.Channel;
                if (!channel.ChannelFlags(EChannelFlags.TachoScaling) && !channel.ChannelFlags(EChannelFlags.MakeFriendlyScaling)) {
                    Factor = unit.Factor;
                }
                double Offset = FindPrimaryOffset(channel, unit);
                stream.AddTag("Scaling",
                              "Factor", Factor.ToString(stream.ConfigFormat),
                              "Offset", Offset.ToString(stream.ConfigFormat)
                 );
            }
            stream.EndTag();
            return id;
        }
        #endregion gdc

        /// <summary>
        /// Output ScalingBlock for AdaptedMeasurement with radial and axial channel.
        /// </summary>
        /// <param name="stream"> CMM Configuration stream</param>
        /// <param name="measurement">AdaptedMeasurement</param>
        /// <param name="id">ID of forward block</param>
        /// <returns>New block ID</returns>
        /// <remarks>
        /// Uses the measurement channel for the radial scaling and the secondary channel for the axial scaling.
        /// </remarks>
        #region dut
        public static int Output_dut_ScalingBlock(CLCMMConfig stream, CLAdaptedMeasurement measurement, int id) {
            id = OutputBoilerplate(stream, id, "ScalingBlock");

            UnitEntry unit = FindUnitEntry(measurement);
            if (unit == null) {
                stream.AddError("No Unit Parameter for ScalingBlock found");
                stream.AddTag("Dimension", "");
            }
            else {
                stream.AddTag("Dimension", unit.Dim);

                // Factor same for all channels
                double Factor = 1.0;

                CLChannel channel = measurement.Channel;
                if (!channel.ChannelFlags(EChannelFlags.TachoScaling) && !channel.ChannelFlags(EChannelFlags.MakeFriendlyScaling)) {
                    Factor = unit.Factor;
                }

                bool useOffset = true;
                CLLookupParameter parameter = measurement.ParameterList[EAdaptedMeasurementParameterNames.Mode] as CLLookupParameter;
                // Any non-zero Peak1to1Allowed value, or absent text that is not "0", disables the
                // offset for both radial and axial scaling.
                if (parameter?.LookupId == "absolute") {
                    if (measurement.ParameterList.Contents(EAdaptedMeasurementParameterNames.AbsoluteRadialPeak1to1Allowed) != "0") {
                        useOffset = false;
                    }
                }
                else {
                    if (measurement.ParameterList.Contents(EAdaptedMeasurementParameterNames.Peak1to1Allowed) != "0") {
                        useOffset = false;
                    }
                }
                // Radial
                double Offset = 0.0;
                Offset = useOffset ? FindPrimaryOffset(channel, unit) : 0.0;
                stream.AddTag("Scaling",
                              "Factor", Factor.ToString(stream.ConfigFormat),
                              "Offset", Offset.ToString(stream.ConfigFormat)
                 );

                // Axial
                channel = ((measurement.ParameterList[EAdaptedMeasurementParameterNames.SecondaryChannel] as CLMachineReferenceParameter).Reference as CLChannel);
                Offset = useOffset ? FindPrimaryOffset(channel, unit) : 0.0;
                stream.AddTag("Scaling",
                              "Factor", Factor.ToString(stream.ConfigFormat),
                              "Offset", Offset.ToString(stream.ConfigFormat)
                 );
            }
            stream.EndTag();
            return id;
        }
        #endregion dut

        /// <summary>
        /// Output ScalingBlock for all connected channels of an AdaptedMeasurement.
        /// </summary>
        /// <param name="stream"> CMM Configuration stream</param>
        /// <param name="measurement">AdaptedMeasurement</param>
        /// <param name="id">ID of forward block</param>
        /// <returns>New block ID</returns>
        /// <remarks>
        /// This method gets a measurement, finds all connected channels and outputs the corresponding scaling entries.
        /// </remarks>
        #region seg
        public static int Output_seg_ScalingBlock(CLCMMConfig stream, CLAdaptedMeasurement measurement, int id) {
            id = OutputBoilerplate(stream, id, "ScalingBlock");

            UnitEntry unit = FindUnitEntry(measurement);
            if (unit == null) {
                stream.AddError("No Unit Parameter for ScalingBlock found");
                stream.AddTag("Dimension", "");
            }
            else {
                stream.AddTag("Dimension", unit.Dim);

                // Factor same for all channels
                double Factor = 1.0;
                CLChannel channel = measurement.Channel;
                if (!channel.ChannelFlags(EChannelFlags.TachoScaling) && !channel.ChannelFlags(EChannelFlags.MakeFriendlyScaling)) {
                    Factor = unit.Factor;
                }

                double Offset = 0.0;
                foreach (CLParameterBase param in measurement.ConnectedParameters()) {
                    channel = (param as CLMachineReferenceParameter)?.Reference as CLChannel;
                    if (channel == null) {
                        // Stops at the first connected parameter that is not a channel reference,
                        // so later channels get no Scaling entry, and the entry count matches the
                        // leading channels only.
                        break;
                    }
                    Offset = FindPrimaryOffset(channel, unit);
                    stream.AddTag("Scaling",
                                  "Factor", Factor.ToString(stream.ConfigFormat),
                                  "Offset", Offset.ToString(stream.ConfigFormat)
                     );
                }
            }
            stream.EndTag();
            return id;
        }
        #endregion seg


        /// <summary>Calculate primary offset to be used by adapted measurements</summary>
        /// <param name="channel">Source channel, ie. a primary measurement</param>
        /// <param name="adaptedUnit">Adapted measurement unit parameter.</param>
        /// <returns>Calculated primary bias for adapted mesurement</returns>
        /// <remarks>
        /// Adapted values are scaled directly from the raw value read from the device. There is no
        /// bias adjust. As sucha adapted measurement that rely on the bias being part of the result or
        /// being absent, must scale also the bias of the primary measurement accordingly. That is
        /// the bias of the primary measuremnent is multiplied with the ratio between the adaped
        /// measurement unit and the primary measurement unit. If one is [mm/s] and other is [m/s]
        /// then the ratio is 1000 and bias is also adjusted with a factor 1000.
        /// </remarks>
        #region ==================== Primary bias ==========

        private static double FindPrimaryOffset(CLChannel channel, UnitEntry adaptedUnit) {
            if (channel == null) {
                return 0.0;
            }
            // Stays 0.0 when there is no zero measurement, no Bias parameter on it, or no unit
            // entry for it, so the offset is simply left out.
            double multiplier = 0.0;
            CLPrimaryMeasurement meas = null;
            // First element is an optional Zero measurement
            var zero = channel.ElementList[0] as CLPrimaryMeasurement;
            if (zero != null && zero.ParameterList[EPrimaryMeasurementParameterNames.Bias] != null) {
                meas = zero;
            }
            if (meas != null) {
                UnitEntry primaryUnit = FindUnitEntry(meas);
                if (primaryUnit != null) {
                    // Rescales the zero measurement's bias into the adapted unit. Example: bias
                    // 0.002 in "mm" (factor 1000) for an adapted unit "µm" (factor 1000000) gives
                    // 0.002 * 1000000 / 1000 = 2.
                    multiplier = meas.ParameterList[EPrimaryMeasurementParameterNames.Bias].D * adaptedUnit.Factor / primaryUnit.Factor;
                }
            }
            return multiplier;
        }
        #endregion ==================== Primary bias ==========



        #endregion

        #region ==================== Primary measurements Monitor blocks ==========

        /// <summary>
        /// Output DiscreteMonitor based on a discrete value.
        /// </summary>
        /// <param name="stream">CMM Configuration stream</param>
        /// <param name="measurement">Measurement</param>
        /// <param name="id">Input ID</param>
        /// <returns>Output ID</returns>
        public static int OutputDiscreteMonitor(CLCMMConfig stream, CLMeasurement measurement, int id) {
            int OutValId = stream.FindIdOfObject(measurement.ParameterList[EMeasurementParameterNames.Value]);
            int OutAlrmId = -1;
            // The alarm id of -1 suppresses the alarm port, so only the value register is
            // produced.
            OutputMonitorBoilerplate(stream, id, "DiscreteMonitor", ref OutValId, ref OutAlrmId);
            // OutputMonitorBoilerplate leaves its element open; this closes it.
            stream.EndTag();

            return OutValId;
        }
        #endregion

        #region ==================== Relay Converter blocks ==========

        /// <summary> Output RelayConverter for SysDigIn/OutMeasurement </summary>
        /// <param name="stream">Output XML -Stream</param>
        /// <param name="measurement">SysDigIn/OutMeasurement</param>
        /// <param name="inputId">Source register Id</param>
        /// <param name="writeAlarm">Specifies if alarm output should be written.</param>
        public static int OutputRelayConverter(CLCMMConfig stream, CLMeasurement measurement, int inputId, bool writeAlarm) {
            CLElementBase owner = measurement.Module;
            if (owner == null) {
                stream.AddError(string.Format("Measurement {0} could not find its owner elements", measurement.FullName));
                return inputId;
            }
            bool invert = false;
            // Inputs on a CLVim are always inverted; on a CLSMM inversion follows
            // UseFastPrimaries.
            if (owner is CLVim) {
                invert = true;
            }
            else if (owner is CLSMM) {
                invert = CLCMMHandler.UseFastPrimaries(owner.Owner as CLVC6000, owner as CLSMM);
            }
            // Stays 0 when no alarm is written, and is then not used.
            int alarmId = 0;

            // RelayConverter will convert SysIn values from ST330 devices to an
            // output value. The output value become AlertDanger or NormalPosition,
            // depending on the input value. The input value uses AlertDanger and NormalPosition
            // to find if the input is high or low.
            stream.StartTag("RelayConverter");
            stream.StartTag("Inputs");
            stream.AddTag("Port", "RegisterID", inputId.ToString());
            stream.EndTag();

            stream.StartTag("Outputs");
            int valId = stream.FindIdOfObject(null);
            stream.AddTag("Port", "RegisterID", valId.ToString());
            if (writeAlarm) {
                alarmId = stream.FindIdOfObject(null);
                stream.AddTag("Port", "RegisterID", alarmId.ToString());
            }
            stream.EndTag();

            stream.AddParameter(measurement, EPrimaryMeasurementParameterNames.AlertDanger, "AlertDanger");
            stream.AddParameter(measurement, EPrimaryMeasurementParameterNames.NormalPosition, "NormalPosition");
            if (invert) {
                stream.AddTag("Invert", "true");
            }

            stream.EndTag();

            // The alarm output block is written after the converter is closed, so it becomes a
            // sibling element and not a child.
            if (writeAlarm) {
                OutputAlarmOutputBlock(stream, measurement, alarmId);
            }

            return valId;
        }
        #endregion Reay Converter blocks

        #region ==================== Logic Converter blocks ==========

        /// <summary> Output LogicConverter for SysDigIn/OutMeasurement </summary>
        /// <param name="stream">Output XML -Stream</param>
        /// <param name="measurement">SysDigIn/OutMeasurement</param>
        /// <param name="inputId">Source register Id</param>
        public static int OutputLogicConverter(CLCMMConfig stream, CLMeasurement measurement, int inputId) {
            CLElementBase owner = measurement.Module;
            if (owner == null) {
                stream.AddError(string.Format("Measurement {0} could not find its owner elements", measurement.FullName));
                return inputId;
            }
            bool invert = false;
            if (owner is CLVim) {
                invert = true;
            }
            else if (owner is CLSMM) {
                invert = CLCMMHandler.UseFastPrimaries(owner.Owner as CLVC6000, owner as CLSMM);
            }

            // LogicConverter will convert SysIn values from devices to a logical
            // value, inverted if "Invert" is true.
            stream.StartTag("LogicConverter");
            stream.StartTag("Inputs");
            stream.AddTag("Port", "RegisterID", inputId.ToString());
            stream.EndTag();

            stream.StartTag("Outputs");
            int outId = stream.FindIdOfObject(measurement.ParameterList[EMeasurementParameterNames.Value]);
            stream.AddTag("Port", "RegisterID", outId.ToString());
            stream.EndTag();

            stream.AddParameter(measurement, EPrimaryMeasurementParameterNames.ActiveState, "ActiveState");
            if (invert) {
                stream.AddTag("Invert", "true");
            }

            stream.EndTag();

            return outId;
        }
        #endregion Logic Converter blocks

        #region ==================== Alarm output block ==========

        /// <summary>
        /// Guess the alarm type from the measurement name.
        /// </summary>
        /// <param name="name">
        /// Name of the measurement.
        /// </param>
        /// <returns>
        /// Default is <c>EAlarmType.DangerHigh</c>
        /// </returns>
        protected static EAlarmType GuessAlarmType(string name) {
            // This seems simple, but will alse work with more complicated and
            // user defined alarm names.
            if (name.Contains("DH")) return EAlarmType.DangerHigh;
            if (name.Contains("AH")) return EAlarmType.AlertHigh;
            if (name.Contains("DL")) return EAlarmType.DangerLow;
            if (name.Contains("AL")) return EAlarmType.AlertLow;

            return EAlarmType.DangerHigh;
        }

        /// <summary> Find the CMM value-type of the measurement. </summary>
        /// <param name="measurement">The primary measurement.</param>
        /// <returns>
        ///   The CMM value-type.
        ///   For valid values; Refer to the document: Alarm Conv &amp; AlarmOutput C257/C945 - CMM integration CRS19722_1
        /// </returns>
        public static string FindInputValueType(CLMeasurement measurement) {
            string valueType = string.Empty;

            if (measurement is CLPrimaryMeasurement) {
                // "ms" is returned directly rather than through the CMM text of the type.
                if ((measurement as CLPrimaryMeasurement).MeasurementType == EPrimaryMeasurementType.ms)
                    return "ms";
                valueType = CLEnumTextAttribute.GetCMMText((measurement as CLPrimaryMeasurement).MeasurementType);
            }
            else if (measurement is CLAdaptedMeasurement) {
                valueType = CLEnumTextAttribute.GetCMMText((measurement as CLAdaptedMeasurement).MeasurementType);
                // CMM MP- is using the trk and abs suffix on some adapted measurements.
                // Find the Freq_Time_Mode parameter and append the frequency mode.
                // A missing parameter means no frequency mode (not required)
                if (valueType == "as" || valueType == "tf" || valueType == "dut") {
                    // A null LookupItem on an existing parameter would throw here.
                    CLLookupParameter param = measurement.ParameterList["Freq_Time_Mode"] as CLLookupParameter;
                    valueType += param != null && param.LookupItem.ItemID == "tracking" ? "-trk" : "-abs";
                }
            }
            return valueType;
        }

        /// <summary> Create an alarm converter chain item </summary>
        /// <param name="stream">CMM Configuration stream.</param>
        /// <param name="alarmType">AlarmType</param>
        /// <param name="id">Source register Id</param>
        /// <returns>New register Id</returns>
        protected int OutputAlarmConverter(CLCMMConfig stream, EAlarmType alarmType, int id) {
            id = OutputBoilerplate(stream, id, "PrimaryAlarmConverter");
            // The alarm type name written is the enum member name, such as DangerHigh.
            stream.AddTag("AlarmType", alarmType.ToString());
            stream.EndTag();
            return id;
        }


        /// <summary>
        /// Output value output block.
        /// </summary>
        /// <param name="stream">The XML output stream.</param>
        /// <param name="measurement">The measurement.</param>
        /// <param name="destId">The destination ID.</param>
        /// <returns>void</returns>
        public static void OutputValueOutputBlock(CLCMMConfig stream, CLMeasurement measurement, int destId) {
            string valueType = FindInputValueType(measurement);
            string address = measurement.NodeKey;
            OutputValueOutputBlock(stream, destId, valueType, address);
        }

        /// <summary>
        /// Output value output block.
        /// </summary>
        /// <param name="stream">The XML output stream.</param>
        /// <param name="destId">The destination ID.</param>
        /// <param name="valueType">The measurement value type.</param>
        /// <param name="address">The node address.</param>
        /// <returns>void</returns>
        public static void OutputValueOutputBlock(CLCMMConfig stream, int destId, string valueType, string address) {
            stream.StartTag("ValueOutputBlock");

            stream.StartTag("Inputs");
            stream.AddTag("Port", "RegisterID", destId.ToString());
            stream.EndTag();

            stream.StartTag("OutputItem");
            // Value and alarm outputs both feed the single system output block of the stream,
            // addressed by the measurement's node key.
            stream.AddTag("SystemOutputBlockID", stream.SystemOutputBlockId.ToString());
            stream.AddTag("OutputAddress", address);
            stream.EndTag();

            stream.AddTag("ValueType", valueType);

            stream.EndTag();
        }

        /// <summary>
        /// Output alarm output block.
        /// </summary>
        /// <param name="stream">The XML output stream.</param>
        /// <param name="measurement">The measurement.</param>
        /// <param name="destId">The destination ID.</param>
        /// <returns>void</returns>
        public static void OutputAlarmOutputBlock(CLCMMConfig stream, CLMeasurement measurement, int destId) {
            string valueType = FindInputValueType(measurement);
            string address = measurement.NodeKey;
            OutputAlarmOutputBlock(stream, destId, valueType, address);
        }

        /// <summary>
        /// Output alarm output block.
        /// </summary>
        /// <param name="stream">The XML output stream.</param>
        /// <param name="valueType">The measurement value type.</param>
        /// <param name="address">The node address.</param>
        /// <param name="destId">The destination ID.</param>
        /// <returns>void</returns>
        public static void OutputAlarmOutputBlock(CLCMMConfig stream, int destId, string valueType, string address) {
            stream.StartTag("AlarmOutputBlock");

            stream.StartTag("Inputs");
            stream.AddTag("Port", "RegisterID", destId.ToString());
            stream.EndTag();

            stream.StartTag("OutputItem");
            stream.AddTag("SystemOutputBlockID", stream.SystemOutputBlockId.ToString());
            stream.AddTag("OutputAddress", address);
            stream.EndTag();

            stream.AddTag("ValueType", valueType);

            stream.EndTag();
        }
        #endregion
    }
}
