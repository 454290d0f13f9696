/*
 * Replays measurement data from a CSV file as input-block values. Configure sizes a
 * TestSignalReader for the configured value type and loads DataFile; for multi-channel types it
 * also precomputes sensor and pole angles. StartRequest needs the block to be configured and
 * active. It sets Processing and starts a background task that waits 50 ms, reads the reader's
 * next data point, wraps it as an array, multi-array or scalar value and hands it to ProcessValue.
 * ProcessValue raises the new-value event only while Processing is still set and then clears it,
 * so a CancelRequest that lands before the task finishes drops that value.
 */
using NorsaVex.CMM.Common;
using NorsaVex.CMM.cvmWebService;
using NorsaVex.CMM.Input.Samples;
using NorsaVex.CMM.Values;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;


namespace NorsaVex.CMM.Input.CmmInputBlock
{
    public class GeneratorBlock : BaseInputBlock
    {
        [XmlElement]
        public EInputType InputType { get; set; }

        [XmlElement]
        public string DataFile { get; set; }

        [XmlElement]
        public int NumberOfLines { get; set; }

        [XmlElement]
        public int NumberOfChannels { get; set; }

        public double[] SensorAngles { get; set; }

        public double[] PoleAngles { get; set; }

        public float CurrentSpeed { get; set; }

        public float LastSpeed { get; set; }

        /// <summary>
        /// Created in Configure and null before it; the tasks started by StartRequest read from it.
        /// </summary>
        private TestSignalReader signalReader;

        /// <summary>
        /// Set by StartRequest and cleared by ProcessValue after delivery or by CancelRequest;
        /// while set, further start requests are ignored.
        /// </summary>
        [XmlIgnore]
        public bool Processing { get; protected set; }

        /// <summary>
        /// Read only to report elapsed seconds in log messages.
        /// </summary>
        public DateTime ProcessingStarted { get; set; }
        
        public GeneratorBlock() : base()
        {

        }

        public override bool Configure(ILoggable owner)
        {
            if (!base.Configure(owner))
                return false;

            Logger.DebugFormat("Configure() called.");

            var success = true;
            // A new reader is built on every Configure call, so data read by an earlier
            // configuration is discarded.
            signalReader = new TestSignalReader(Logger);

            switch (ValueType)
            {
                case EValueType.ArrayValue:
                case EValueType.VibrationValue:
                    // Zero lines fails configuration without reading the file.
                    if (NumberOfLines == 0)
                    {
                        success = false;
                        break;
                    }
                    // One row of NumberOfLines columns, so each data point is a single array.
                    signalReader.Rows = 1;
                    signalReader.Cols = NumberOfLines;
                    success = signalReader.ReadCsv(DataFile);
                    break;
                case EValueType.VibrationMultiValue:
                case EValueType.ProcessValue:
                    // Both counts must be positive before the reader is sized as channels by
                    // lines.
                    if (NumberOfChannels <= 0 || NumberOfLines <= 0)
                    {
                        success = false;
                        break;
                    }
                    signalReader.Rows = NumberOfChannels;
                    signalReader.Cols = NumberOfLines;

                    var empty = new double[NumberOfChannels];
                    var step = 360.0 / NumberOfChannels;
                    // Channel i gets (N - i) * step degrees; with N = 4 the step is 90 and the
                    // angles are 360, 270, 180, 90.
                    var angles = empty.Select((v, i) => ((NumberOfChannels - i) * step));

                    // Angles above 180 are shifted down by 360, so the N = 4 example becomes 0,
                    // -90, 180, 90, all within (-180, 180].
                    SensorAngles = angles.Select(v => v > 180.0 ? v - 360.0 : v).ToArray();

                    var parameter = new KSegValueParameter()
                    {
                        NumberOfPoles = NumberOfLines,
                        PoleNumbering = ERotDirection.CounterClockWise
                    };
                    // Pole angles come from KSegValueParameter, with one pole per line and
                    // counterclockwise numbering.
                    PoleAngles = parameter.PoleAngles();
                    success = signalReader.ReadCsv(DataFile);

                    break;
                case EValueType.AutoTrigValue:
                case EValueType.TrigValue:
                case EValueType.ScalarValue:
                default:
                    // Scalar, trigger and any unlisted value types read one value per data point.
                    signalReader.Rows = 1;
                    signalReader.Cols = 1;
                    success = signalReader.ReadCsv(DataFile);
                    break;
            }
            // Configured follows the CSV read result; StartRequest refuses to run while it is
            // false.
            this.Configured = success;

            if (success)
            {
                Logger.DebugFormat("Successfully configured.");
            }
            else
            {
                Logger.ErrorFormat("Configure() failed.");
            }
            return this.Configured;
        }
        public override bool Activate(KTimestamp activateTime)
        {
            if (!base.Activate(activateTime))
                return false;

            // After the base class accepts activation, the result is whatever the base left in
            // Active.
            return this.Active;
        }
        public override void Deactivate(KTimestamp deactivateTime)
        {
            base.Deactivate(deactivateTime);
        }
        public override bool StartRequest(TriggerSource triggerSource)
        {
            Logger.InfoFormat("StartRequest() called.");
            if (!Configured || !Active)
            {
                Logger.Warn("StartRequest() has been called, but block is not active (or configured).");
                return false;
            }

            // An overlapping request is logged and reported as accepted (true), but no second
            // value is produced.
            if (this.Processing)
            {
                Logger.InfoFormat("Colliding StartRequest(), already processing for {0:0.00} sec. Call ignored.", (DateTime.UtcNow-ProcessingStarted).TotalSeconds);
                return true;
            }
            this.Processing = true;
            // Snapshots the speed at request time.
            LastSpeed = CurrentSpeed;
            switch (ValueType)
            {

                case EValueType.ArrayValue:
                case EValueType.VibrationValue:
                    // The task is not awaited, so StartRequest returns true before any value
                    // exists; delivery happens later through ProcessValue.
                    Task.Factory.StartNew(
                        () =>
                        {
                            Thread.Sleep(50);
                            var value = new KArrayValue()
                            {
                                NumericValue = signalReader.NextDataPoint().First(),
                                Timestamp = (KTimestamp)DateTime.UtcNow,
                                ErrorCode = EErrorCode.Valid
                            };
                            Logger.Debug(string.Format("{0} | array (1x{1})", value.Timestamp, value.NumericValue.Length));

                            ProcessValue(value);
                        });
                    break;
                case EValueType.VibrationMultiValue:
                case EValueType.ProcessValue:
                    Task.Factory.StartNew(
                        () =>
                        {
                            Thread.Sleep(50);
                            // One row per channel, each NumberOfLines long; it is passed whole as
                            // ChannelData.
                            var values = signalReader.NextDataPoint();
                            var value = new KMultiArrayValue()
                            {
                                ChannelData = values,
                                SensorAngles = SensorAngles,
                                PoleAngles = PoleAngles,
                                RotationDirection = RotationDirection.CounterClockwise,
                                Timestamp = (KTimestamp)DateTime.UtcNow,
                                ErrorCode = EErrorCode.Valid
                            };
                            Logger.Debug(string.Format("{0} | seg ({1}x{2})", value.Timestamp, value.ChannelData.Count, value.ChannelData.First().Length));

                            ProcessValue(value);
                            return;
                        });
                    break;
                case EValueType.AutoTrigValue:
                case EValueType.TrigValue:
                case EValueType.ScalarValue:
                default:
                    Task.Factory.StartNew(
                        () =>
                        {
                            try
                            {
                                Thread.Sleep(50);
                                // Takes the single row, and NumericValue below takes its single
                                // column.
                                var onevalue = signalReader.NextDataPoint().First();

                                var value = new KScalarValue()
                                {
                                    NumericValue = onevalue.First(),
                                    Timestamp = (KTimestamp)DateTime.UtcNow,
                                    ErrorCode = EErrorCode.Valid
                                };
                                Logger.Debug(string.Format("{0} | scalar: {1}", value.Timestamp, value.NumericValue));

                                ProcessValue(value);
                            }
                            catch (Exception e)
                            {
                                Logger.Error("GeneratorBlock.StartRequest:", e);

                            }
                        });

                    break;
            }
            return true;
        }
        /// <summary>
        /// Clearing Processing makes a still-running task's ProcessValue return false without
        /// raising the event, and lets a new StartRequest proceed.
        /// </summary>
        public override void CancelRequest()
        {
            Logger.DebugFormat("CancelRequest() was called.");
            Processing = false;
        }
        /// <summary>
        /// Stamps the value with this block's type and ID and updates the statistics count before
        /// the Processing check, so a cancelled value is still counted.
        /// </summary>
        public override bool ProcessValue(KMeasurementValue val)
        {
            val.ValueType = this.ValueType;
            val.SystemInputBlockID = ID;
            Logger.DebugFormat("ProcessValue: started {0:0.00} sec ago, ValueType: {1}, Value: {2}", (DateTime.UtcNow - ProcessingStarted).TotalSeconds, ValueType, val.DumpString());
            if (MeasurementStatisticsCollector.StatisticsActive)
                MeasurementStatisticsCollector.Instance.IncreaseResult(Alias);
            // The event is raised and Processing cleared only for the request still pending;
            // returns false if it was cancelled.
            if (this.Processing)
            {
                OnNewMeasurementValue(val);
                Processing = false;
                return true;
            }
            return false;
        }

        public string DumpString()
        {
            // Shows ID, value type and DeviceUpdateRate, for log messages.
            return String.Format("GeneratorBlock: [{0}] ({1}) @{2}...", this.ID, this.ValueType, this.DeviceUpdateRate);
        }
        [XmlIgnore]
        public override string LoggerPrefix => "GB";

        [XmlIgnore]
        public override int LoggerIndex => this.ID;
    }
}
