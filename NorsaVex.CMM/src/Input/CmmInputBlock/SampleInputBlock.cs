/*
 * Runs one configured measurement from setup to delivered result. Configure checks the settings,
 * registers the block with the KSampleManager singleton and fixes the parameter's LineCount for
 * its value type. StartRequest then asks that manager to start a request. When the manager answers
 * TooBusy, the block retries on the thread pool, guarded by a generation counter that
 * CancelRequest bumps. ProcessValue receives the finished value, converts it by value type, hands
 * it to the base class and clears the Processing flag that StartRequest set. CreateMeasParams
 * turns the XML-bound parameter, channel list and trigger channel into a MeasParams for the
 * sampling layer. The intended order is Configure, Activate, then StartRequest, with ProcessValue
 * or CancelRequest closing each request.
 */
using NorsaVex.CMM.Common;
using NorsaVex.CMM.Input.Samples;
using NorsaVex.CMM.SamDataTypes;
using NorsaVex.CMM.Values;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml.Serialization;
using System.Diagnostics;

namespace NorsaVex.CMM.Input.CmmInputBlock
{
    /// <summary>
    /// One instance covers one value type on one device address. Its configuration fields are read
    /// from XML, and its request state (Processing, retry counter, generation) lives only at run
    /// time.
    /// </summary>
    public class SampleInputBlock : BaseInputBlock
    {

        #region Construction
        /// <summary>
        /// Before the ICOM reports anything, the last error is marked Undefined rather than left at
        /// the enum's default.
        /// </summary>
        public SampleInputBlock()
        {
            LastErrorCode = EErrorCode.Undefined;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Speed as last reported to the block; StartRequest copies it into LastSpeed when a
        /// request begins.
        /// </summary>
        public float CurrentSpeed { get; set; }
        /// <summary>
        /// Holds the speed at the start of the current request. While Processing is true, a
        /// colliding StartRequest returns before the copy, so this value stays fixed for the whole
        /// request.
        /// </summary>
        public float LastSpeed { get; set; }

        /// <summary>
        /// The last error code that was reported by the ICOM
        /// </summary>
        public EErrorCode LastErrorCode { get; set; }

        /// <summary>
        /// Process single spinner for Auto/Manual Scan/Alarms
        /// </summary>
        [XmlIgnore]
        public ERotDirection? CurrentRotDir { get; set; }

        /// <summary>
        /// Written only on the accepted-request path of InternalStartRequest. StartRequestCallBack
        /// passes it back in on each retry, and ProcessValue records it in the statistics.
        /// </summary>
        [XmlIgnore]
        public TriggerSource LastTriggerSource { get; private set; }

        /// <summary>
        /// Not serialized; filled at run time.
        /// </summary>
        [XmlIgnore]
        public byte[] SignalChannelContainer { get; set; }

        /// <summary>
        /// CleanUp releases this with Marshal.FreeHGlobal, so it must hold memory from
        /// Marshal.AllocHGlobal or be left unset.
        /// </summary>
        [XmlIgnore]
        public IntPtr SignalChannelPointer { get; set; }

        /// <summary>
        /// Serialized under the element name "Primary" rather than the property name.
        /// </summary>
        [XmlElement("Primary")]
        public TInputBlockID PrimaryID { get; set; }

        /// <summary>
        /// Set to the ICOMHandler singleton during Configure.
        /// </summary>
        private ICOMHandler ICOMHandler;

        /// <summary>
        /// Gets signal channel 0.
        /// </summary>
        public KSignalChannel Channel
        {
            // Falls back to null when the list is missing, empty or has a null first slot.
            // CreateMeasParams, GetDimensionFromCfg and DumpString dereference it without a check,
            // so they need a real first channel.
            get
            {
                if (ChannelList != null && ChannelList.Length > 0 && ChannelList[0] != null)
                {
                    return ChannelList[0];
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the second signal channel. 
        /// </summary>
        public KSignalChannel SecondChannel
        {
            get
            {
                // Same null rules as Channel, but for index 1. A one-element list therefore yields
                // null here.
                if (ChannelList != null && ChannelList.Length > 1 && ChannelList[1] != null)
                {
                    return ChannelList[1];
                }

                return null;
            }
        }

        /// <summary>
        /// True from StartRequest until ProcessValue, CancelRequest, a failed manager call or the
        /// retry limit clears it. While it is true, further StartRequest calls are ignored.
        /// </summary>
        [XmlIgnore]
        public Boolean Processing { get; protected set; }

        /// <summary>
        /// Stamped with UTC time when the manager accepts a request. The collision log and the
        /// ProcessValue log use it to report elapsed seconds.
        /// </summary>
        public DateTime ProcessingStarted { get; set; }

        /// <summary>
        /// Set to true in Configure only for dut_abs or dut_trk on a VimDevice, and never set back
        /// to false in this class.
        /// </summary>
        private bool dutNeedsPampering;
        public bool DutNeedsPampering
        {
            get
            {
                return this.dutNeedsPampering;
            }
        }

        /// <summary>
        /// Number of consecutive TooBusy answers. Any other outcome resets it to zero, as do
        /// ProcessValue, CancelRequest and GenerateBlueAlarm.
        /// </summary>
        private int retryCounter = 0;
        /// <summary>
        /// Lock shared by StartRequestCallBack and CancelRequest, so a retry cannot start while a
        /// cancel is half done.
        /// </summary>
        private readonly object retrySync = new object();
        /// <summary>
        /// Each queued retry carries a snapshot of this value. CancelRequest increments it, so
        /// retries queued before the cancel see a mismatch and stop.
        /// </summary>
        private int requestGeneration = 0;
        /// <summary>
        /// Computed in Configure from requestDelay; it stays zero until Configure gets that far.
        /// </summary>
        private int maxRetryCount = 0;
        /// <summary>
        /// Milliseconds each retry sleeps before asking the manager again.
        /// </summary>
        private int requestDelay = 400;
        #endregion

        #region public methods

        /// <summary>
        /// Prepares the sample input block for it's measurement.
        /// </summary>
        /// <returns>true, if successful, false otherwise</returns>
        public override bool Configure(ILoggable owner)
        {
            // Base configuration runs first. If it fails, this method returns at once and leaves
            // Configured as the base set it.
            if (!base.Configure(owner))
            {
                return false;
            }

            Logger.DebugFormat("Configure() called.");

            // Without an address the block cannot be registered with the sample manager, so it is
            // marked unconfigured.
            if (String.IsNullOrEmpty(IPAddress))
            {
                Logger.Error("Configure() failed. IP Address is empty.");
                Configured = false;
                return Configured;
            }

            // These singletons must be in place before StartRequest or CancelRequest, which both
            // call SampleManager directly.
            SampleManager = KSampleManager.Instance;
            ICOMHandler = ICOMHandler.Instance;


            // MaxRetryCount: when the max sample submission is reached, requests are retried for 60 s.
            maxRetryCount = (int)(60000 / requestDelay); // (60 * 1000(ms) = 60s)  / _requestDelay


            // This registration result seeds the final outcome. The switch below can only turn it
            // false, never true.
            bool tempResult = SampleManager.CreateIcomEntry(IPAddress, VimDevice);

            // Pampering depends on both the DUT value types and the VimDevice flag; either alone
            // leaves it false.
            if (this.ValueType == EValueType.dut_abs || this.ValueType == EValueType.dut_trk)
            {
                // If this is a VimDevice measurement DUT pampering is needed
                if (VimDevice)
                {
                    this.dutNeedsPampering = true;
                }
            }

            // LineCount depends on the value type. For seg it is the pole count, for spectrum-like
            // types the configured line count and for DUT/TF types the number of time samples. CPB
            // types get fixed values, and scalar types get 1.
            switch (ValueType)
            {
                case EValueType.seg:
                    // This uses a direct cast, so a mismatched parameter type throws
                    // InvalidCastException here. The as-casts in the other cases yield null and
                    // then throw NullReferenceException.
                    ValueParameter.LineCount = Convert.ToInt32(((KSegValueParameter)ValueParameter).NumberOfPoles);
                    break;

                case EValueType.as_abs:
                case EValueType.as_trk:
                    ValueParameter.LineCount = Convert.ToInt32((ValueParameter as KAsValueParameter).NumberOfLines);
                    break;

                case EValueType.bcs:
                    ValueParameter.LineCount = Convert.ToInt32((ValueParameter as KBcsValueParameter).NumberOfLines);
                    break;

                case EValueType.sed:
                    ValueParameter.LineCount = Convert.ToInt32((ValueParameter as KSedValueParameter).NumberOfLines);
                    break;

                case EValueType.cpb_6:
                    ValueParameter.LineCount = 12;
                    break;
                case EValueType.cpb_23:
                    ValueParameter.LineCount = 3;
                    break;
                case EValueType.cpb_70:
                    ValueParameter.LineCount = 1;
                    break;

                case EValueType.dut_abs:
                    ValueParameter.LineCount = Convert.ToInt32((ValueParameter as KDutAbsValueParameter).NumberOfTimesamples);
                    break;

                case EValueType.dut_trk:
                    ValueParameter.LineCount = Convert.ToInt32((ValueParameter as KDutTrkValueParameter).NumberOfTimesamples);
                    break;

                case EValueType.tf_abs:
                    ValueParameter.LineCount = Convert.ToInt32((ValueParameter as KTfAbsValueParameter).NumberOfTimesamples);
                    break;
                case EValueType.tf_trk:
                    ValueParameter.LineCount = Convert.ToInt32((ValueParameter as KTfTrkValueParameter).NumberOfTimesamples);
                    break;
                case EValueType.bp:
                    ValueParameter.LineCount = 1;
                    break;

                case EValueType.rpm:
                    ValueParameter.LineCount = 1;
                    break;

                case EValueType.dcgated:
                    ValueParameter.LineCount = 1;
                    break;

                case EValueType.vec:
                    ValueParameter.LineCount = 1;
                    break;
                    

                // Any value type not listed here ends in a failed configuration, even when
                // registration succeeded.
                default:
                    Logger.ErrorFormat("Invalid ValueType '{0}' for LineCount calculation.", ValueType);
                    tempResult = false;
                    break;
            }

            // Configured is set only here and on the empty-address path. StartRequest requires it
            // to be true.
            Configured = tempResult;

            if (tempResult)
            {
                Logger.DebugFormat("Successfully configured.");
            }
            else
            {
                Logger.ErrorFormat("Configure() failed.");
            }
            return Configured;
        }

        /// <summary>
        /// Activates the sample input block for it's measurement.
        /// </summary>
        /// <param name="activateTime">The current KTimestamp used for activation.</param>
        public override bool Activate(KTimestamp activateTime)
        {
            // Activation is left entirely to the base class; a success returns the Active state it
            // produced.
            if (!base.Activate(activateTime))
            {
                return false;
            }

            return Active;
        }

        /// <summary>
        /// Deactivates the InputBlock.
        /// </summary>
        /// <param name="deactivateTime">The KTimestamp when the InputBlock should be deactivated.</param>
        public override void Deactivate(KTimestamp deactivateTime)
        {
            // Nothing block-specific happens on deactivation. A request that is still Processing
            // is not cancelled here.
            base.Deactivate(deactivateTime);
        }

        /// <summary>
        /// Starts the request.
        /// </summary>
        /// <param name="trigger">The trigger source.</param>
        public override bool StartRequest(TriggerSource trigger)
        {
            // Callers need a prior Configure and Activate, otherwise the request is refused.
            Logger.InfoFormat("StartRequest() called.");

            if (!Configured || !Active)
            {
                Logger.Warn("StartRequest() has been called, but block is not active (or configured).");
                return false;
            }
            // In single-spinner mode an Unknown rotation direction is refused outright. Unlike the
            // collision case, this returns false.
            if (CurrentRotDir != null) // Special handling for Auto/Manual Scan/Alarms: process spinners individually
            {
                if (CurrentRotDir == ERotDirection.Unknown)
                {    // do not process spinner in unknown rot direction (no back door, set nothing)
                    Logger.Debug(string.Format("{0} measurement request ignored: current rotation direction is {1}", ValueType, CurrentRotDir));
                    return false;
                }
            }

            // A request already in flight makes this call a no-op, but it still returns true, so
            // callers cannot tell a collision from a new start.
            if (Processing)
            {
                Logger.InfoFormat("Colliding StartRequest(), already processing for {0:0.00} sec. Call ignored.", (DateTime.UtcNow - ProcessingStarted).TotalSeconds);
                return true;
            }
            Processing = true; // prevent StartRequestCallBack (called by ThreadPool) from changing _lastSpeed
            LastSpeed = CurrentSpeed;
            // Success is judged by the RequestResult's numeric value being above zero. Which
            // results count as success therefore depends on how that enum is numbered.
            UInt32 tempResult = (UInt32)InternalStartRequest(trigger);

            Logger.InfoFormat("StartRequest() finished, result {0}.", (RequestResult)tempResult);
            return tempResult > 0;

        }

        /// <summary>
        /// Frees the unmanaged signal channel buffer; failures are logged rather than rethrown.
        /// </summary>
        public virtual void CleanUp()
        {
            try
            {
                Marshal.FreeHGlobal(SignalChannelPointer);

            }
            catch (Exception ex)
            {
                Logger.Error("Failed to free Signal Channel Pointer. This will cause a memory leak.", ex);
            }
        }

        /// <summary>
        /// Maps the manager's answer to block state. Ignored changes nothing, and Failed clears
        /// Processing only while the block is still active. TooBusy queues a delayed retry or gives
        /// up, and any other result records the start time, the trigger and a new stopwatch.
        /// </summary>
        private RequestResult InternalStartRequest(TriggerSource trigger)
        {
            Logger.InfoFormat("InternalStartRequest() was called.");
            RequestResult tempResult = SampleManager.StartRequest(this);
            if (tempResult == RequestResult.Ignored)
            {
                Logger.Info("InternalStartRequest: Request ignored.");
            }
            else if (tempResult == RequestResult.Failed)
            {
                // If the block was deactivated or cancelled meanwhile, a failure leaves the state
                // as it is.
                if (this.Processing && this.Active)
                {
                    Logger.Error("InternalStartRequest(): SampleManager failed.");
                    Processing = false;
                    retryCounter = 0;
                }
            }
            else if (tempResult == RequestResult.TooBusy)
            {
                // Only the first TooBusy in a run is logged, so a long wait does not flood the
                // log.
                if (retryCounter == 0)
                {
                    Logger.Info("InternalStartRequest(): Reached Max Sample manager requests. Waiting for retry.");
                }
                retryCounter++;
                // With maxRetryCount 150, the first 150 TooBusy answers each queue a retry. The
                // 151st raises the alarm and returns Failed.
                if (retryCounter > maxRetryCount)
                {
                    Logger.ErrorFormat("InternalStartRequest(): Too many retries (>{0}). Sending blue alarm, aborting.", maxRetryCount);
                    // The alarm value goes through ProcessValue, which already clears Processing
                    // and the counter; the two lines after it repeat that for this path.
                    GenerateBlueAlarm(EErrorCode.SampleProcessorMaxStreams);
                    Processing = false; 
                    retryCounter = 0;
                    return RequestResult.Failed;
                }

                try
                {
                    // The current generation is boxed as the work item state. The callback
                    // compares it against the live field to detect a CancelRequest in between.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(StartRequestCallBack), requestGeneration);

                }
                catch (Exception ex)
                {
                    Logger.Error("InternalStartRequest(): Exception in re-try start request", ex);
                }
            }
            else
            {
                // A new Stopwatch per accepted request lets ProcessValue report how long this
                // request took.
                this.ProcessingStarted = DateTime.UtcNow;
                MeasurementDuration = new Stopwatch();
                MeasurementDuration.Start();
                this.LastTriggerSource = trigger;
                retryCounter = 0;
            }

            Logger.InfoFormat("InternalStartRequest() finished, result {0}.", tempResult);
            return tempResult;
        }

        /// <summary>
        /// Runs on a pool thread. The sleep happens outside the lock, so CancelRequest is not held
        /// up for the delay.
        /// </summary>
        private void StartRequestCallBack(object state)
        {
            Thread.Sleep(requestDelay);
            lock (retrySync)
            {
                // A changed generation means CancelRequest ran after this retry was queued, so the
                // retry is dropped.
                if ((int)state != requestGeneration)
                {
                    return;
                }
                // The retry runs inside the lock. If the manager is still busy, it queues the next
                // retry from within this call.
                InternalStartRequest(LastTriggerSource);
            }

        }


        /// <summary>
        /// Builds an error value in place of a real measurement and sends it through ProcessValue.
        /// bp, dcgated and rpm get a scalar with -1e37; every other type gets an empty array.
        /// ProcessValue then ends the request.
        /// </summary>
        private void GenerateBlueAlarm(EErrorCode errorCode)
        {
            retryCounter = 0;

            KMeasurementValue mv;
            if (ValueType == EValueType.bp || ValueType == EValueType.dcgated || ValueType == EValueType.rpm)
            {
                mv = new KScalarValue();
                (mv as KScalarValue).NumericValue = -1e37;
            }
            else
            {
                mv = new KArrayValue();
                (mv as KArrayValue).NumericValue = new double[0];
            }
            // These stamps are set again by ProcessValue, which overwrites ValueType and
            // SystemInputBlockID with the same block values.
            mv.ValueType = this.ValueType;
            mv.Timestamp = DateTime.UtcNow;
            mv.SystemInputBlockID = ID;
            mv.ErrorCode = errorCode;
            this.ProcessValue(mv);

        }

        public override void CancelRequest()
        {

            Logger.DebugFormat("CancelRequest() was called.");
            // Clearing Processing lets a new StartRequest run at once; a retry already queued on
            // the thread pool sees the changed generation and does not start again.
            lock (retrySync)
            {
                // The generation is raised before the manager cancel, all under the lock. A retry
                // that wakes meanwhile waits for the lock and then sees the new value.
                requestGeneration++;
                SampleManager.CancelRequest(this);
                Processing = false;
                retryCounter = 0;
            }
        }

        /// <summary>
        /// Copies the common fields into a new scalar. An invalid state gets -1e37; otherwise the
        /// value is the first element of the first channel or of the array. An empty array throws,
        /// is logged as Fatal, and the copied scalar is still returned.
        /// </summary>
        private KMeasurementValue ConvertToScalar(KMeasurementValue measVal)
        {
            KScalarValue scalarValue = new KScalarValue();

            try
            {
                measVal.CopyTo(scalarValue);

                if (scalarValue.ValueState != EValueState.Valid)
                {
                    scalarValue.NumericValue = -1e37;
                }
                else if (measVal is KMultiArrayValue)
                {
                    // For a multi-array whose first channel is [2.5, 3.1], the scalar becomes 2.5;
                    // the other channels are dropped.
                    scalarValue.NumericValue = (measVal as KMultiArrayValue).ChannelData[0][0];
                }
                else if (measVal is KArrayValue)
                {
                    scalarValue.NumericValue = (measVal as KArrayValue).NumericValue[0];
                }
            }
            catch (Exception ex)
            {
                Logger.Fatal("Error in ConvertToScalar(): ", ex);
            }

            return scalarValue;
        }

        /// <summary>
        /// Segmented results pass through without conversion; this only checks shape and sets error
        /// codes. Values in any state other than Valid are returned untouched.
        /// </summary>
        private KMeasurementValue ConvertToMultiArray(KMeasurementValue measVal)
        {
            if (measVal.ValueState != EValueState.Valid)
            {
                return measVal;
            }

            if (!(measVal is KMultiArrayValue))
            {
                // A valid seg value of the wrong type is tagged DimensionMismatch. It is raised
                // through OnNewMeasurementValue here and is still returned to ProcessValue.
                Logger.InfoFormat("Segmented Measurement with wrong ValueType in {0}", measVal.DumpString());
                measVal.ErrorCode = EErrorCode.DimensionMismatch;

                this.OnNewMeasurementValue(measVal);
                return measVal;
            }
            try
            {
                KMultiArrayValue mav = (measVal as KMultiArrayValue);
                // Every channel must hold exactly NumberOfPoles entries. With 8 poles, a channel
                // of 7 entries sets LineCountMismatch, and the loop stops at the first mismatch.
                int _numOfPoles = Convert.ToInt32(((KSegValueParameter)ValueParameter).NumberOfPoles);
                foreach (double[] channelData in mav.ChannelData)
                {
                    if (channelData.Length != _numOfPoles)
                    {
                        Logger.InfoFormat("Segmented Measurement with invalid pole count in {0}", mav.DumpString());
                        mav.ErrorCode = EErrorCode.LineCountMismatch;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Fatal("Error in ConvertToMultiArray(): ", ex);
            }

            return measVal;
        }

        /// <summary>
        /// Entry point for finished values, including the error values from GenerateBlueAlarm. It
        /// stamps block identity, records optional statistics and converts by value type. It always
        /// returns true, after clearing Processing and the retry counter.
        /// </summary>
        public override bool ProcessValue(KMeasurementValue arrVal)
        {
            // ValueType is overwritten first, so the conversion switch below keys on the block's
            // configured type, not on what the producer set.
            arrVal.ValueType = ValueType;
            arrVal.SystemInputBlockID = ID;
            Logger.InfoFormat("ProcessValue(): New measurement value received. Started {0:0.00} sec ago, Value: {1}", (DateTime.UtcNow - ProcessingStarted).TotalSeconds, arrVal.DumpString());

            if (MeasurementStatisticsCollector.StatisticsActive)
            {
                // Without a stopwatch, that is with no accepted request yet, the duration is
                // recorded as zero. The restart makes the next value count from now.
                MeasurementStatisticsCollector.Instance.IncreaseResult(this.Alias, MeasurementDuration != null ? MeasurementDuration.Elapsed : TimeSpan.Zero, LastTriggerSource);
                if (MeasurementDuration != null)
                {
                    MeasurementDuration.Restart();
                }

                // The first element stands in for the whole value in the statistics text. An empty
                // plain array leaves it at 0, while an empty multi-array channel throws here.
                double v = 0;
                if (arrVal is KScalarValue)
                {
                    v = (arrVal as KScalarValue).NumericValue;
                }
                else if (arrVal is KMultiArrayValue)
                {
                    v = (arrVal as KMultiArrayValue).ChannelData[0][0];
                }
                else if (arrVal is KArrayValue)
                {
                    double[] values = (arrVal as KArrayValue).NumericValue;
                    if (values != null && values.Length > 0)
                    {
                        v = values[0];
                    }
                }
                
                // The logged figure is v multiplied by 60, not v itself.
                MeasurementStatisticsCollector.Instance.StoreMeasurementInformation(this.Alias, string.Format("SIB ProcessValue: V: {0} TS: {1} Trig: {2} ", 60 * v, arrVal.Timestamp, LastTriggerSource));
            }

            KMeasurementValue convertedValue = arrVal;
            switch (arrVal.ValueType)
            {
                case EValueType.rpm:
                case EValueType.dcgated:
                case EValueType.bp:
                    // The scalar types bp, dcgated and rpm are collapsed to one number. This
                    // matches the scalar type GenerateBlueAlarm creates for them.
                    convertedValue = ConvertToScalar(arrVal);
                    break;

                case EValueType.seg:
                    convertedValue = ConvertToMultiArray(arrVal);
                    break;

                // All other types reach the base class unchanged.
                default:
                    break;
            }

            base.ProcessValue(convertedValue);
            // Processing is cleared only after the base class has the value, so a StartRequest
            // running on another thread stays blocked until then.
            Processing = false;
            retryCounter = 0;
            return true;
        }

        /// <summary>
        /// Reads the frequency from the XmlEnum name attached to the enum member. Parsing allows
        /// only digits and a decimal point under invariant culture, so "12.5" gives 12.5. A sign,
        /// an exponent or thousands separators give NaN, as does a missing attribute or a null
        /// enum.
        /// </summary>
        private double ConvertCPBFreqEnumToDouble(Enum en)
        {
            // The CPB frequency has to match the filter coefficients.
            if (en == null)
            {
                return double.NaN;
            }
            // The enum value's name is used to look up its field, since the attribute sits on the
            // field and not on the value.
            FieldInfo memInfo = en.GetType().GetField(Enum.GetName(en.GetType(), en));

            if (memInfo == null) return double.NaN;

            Attribute attr = Attribute.GetCustomAttribute(memInfo, typeof(XmlEnumAttribute));


            if (attr == null)
            {
                return double.NaN;
            }
            double retVal;
            if (double.TryParse(((XmlEnumAttribute)attr).Name, System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out retVal) == false)
            {
                return double.NaN;
            }
            return retVal;
        }

        /// <summary>
        /// The Smax and MaxXY detector types need two input channels; every other detector type,
        /// including unmapped ones, uses one.
        /// </summary>
        private int GetChannels(EDetectorType detector)
        {
            switch (detector)
            {
                case EDetectorType.RMS:
                    return 1;
                case EDetectorType.Peak:
                    return 1;
                case EDetectorType.PeakPeak:
                    return 1;
                case EDetectorType.Smax:
                    return 2;
                case EDetectorType.MaxXYrms:
                    return 2;
                case EDetectorType.MaxXYPk:
                    return 2;
                case EDetectorType.MaxXYPP:
                    return 2;
                default:
                    return 1;
            }
        }

        /// <summary>
        /// Converts either detector enum to the sampling layer's Detectors value. The MaxXY
        /// variants map to the plain RMS, peak and peak-peak detectors, and GetChannels gives them
        /// their second channel. Unmapped values are logged and end as DT_INVALID; an enum of
        /// another type ends there without a log.
        /// </summary>
        private Detectors GetDetector(Enum en)
        {
            if (en is EDetectorType)
            {
                EDetectorType det = (EDetectorType)en;
                switch (det)
                {
                    case EDetectorType.Min:
                        return Detectors.DT_MIN;

                    case EDetectorType.Max:
                        return Detectors.DT_MAX;

                    case EDetectorType.AbsMax:
                        return Detectors.DT_ABS_MAX;

                    case EDetectorType.Peak:
                        return Detectors.DT_PEAK;

                    case EDetectorType.PeakPeak:
                        return Detectors.DT_PEAK_PEAK;

                    case EDetectorType.RMS:
                        return Detectors.DT_RMS;

                    case EDetectorType.Smax:
                        return Detectors.DT_SMAX;

                    case EDetectorType.MaxXYrms:
                        return Detectors.DT_RMS;

                    case EDetectorType.MaxXYPk:
                        return Detectors.DT_PEAK;

                    case EDetectorType.MaxXYPP:
                        return Detectors.DT_PEAK_PEAK;

                    default:
                        Logger.Error("No detector for this type: " + det.ToString());
                        break;
                }
            }
            else if (en is EBcsDetectorType)
            {
                EBcsDetectorType det = (EBcsDetectorType)en;

                switch (det)
                {
                    case EBcsDetectorType.HighPass:
                        return Detectors.DT_HIGH_PASS;

                    default:
                        Logger.Error("No detector for this type: " + det.ToString());
                        break;
                }
            }

            return Detectors.DT_INVALID;
        }

        /// <summary>
        /// Only Hanning and Rectangular are mapped; any other weighting is logged and gives
        /// WIN_INVALID.
        /// </summary>
        private Windows GetWindow(EWeighting weighting)
        {
            switch (weighting)
            {
                case EWeighting.Hanning: return Windows.WIN_HANNING;
                case EWeighting.Rectangular: return Windows.WIN_RECTANGULAR;
            }

            Logger.Error("No EWeighting for this type: " + weighting.ToString());
            return Windows.WIN_INVALID;
        }

        /// <summary>
        /// Picks the measurement dimension from the sensor's dimension and the requested one. For
        /// example, an acceleration channel measured as velocity gives DIM_METRIC_UNIT. Every
        /// combination not listed, including an unknown channel dimension, falls back to
        /// DIM_ACCELERATION.
        /// </summary>
        private SamDimensions GetDimensionFromCfg()
        {
            SamDataTypes.Types.EDimensions dim = Channel.ChannelDimension;
            switch (dim)
            {
                case SamDataTypes.Types.EDimensions.DIM_ACCELERATION:
                    switch (ValueParameter.MeasurementDimension)
                    {
                        case SamDataTypes.Types.EDimensions.DIM_ACCELERATION: return SamDimensions.DIM_ACCELERATION;
                        case SamDataTypes.Types.EDimensions.DIM_VELOCITY:
                        case SamDataTypes.Types.EDimensions.DIM_DISPLACEMENT:
                        case SamDataTypes.Types.EDimensions.DIM_POSITION:
                            return SamDimensions.DIM_METRIC_UNIT;
                        case SamDataTypes.Types.EDimensions.DIM_DEGREE_PER_SECOND: return SamDimensions.DIM_DEGREE_UNIT;
                        default: return SamDimensions.DIM_ACCELERATION;
                    }
                case SamDataTypes.Types.EDimensions.DIM_METRIC_UNIT:
                    switch (ValueParameter.MeasurementDimension)
                    {
                        case SamDataTypes.Types.EDimensions.DIM_DEGREE_UNIT:
                            return SamDimensions.DIM_METRIC_UNIT;
                        default:
                            return SamDimensions.DIM_ACCELERATION;
                    }
                case SamDataTypes.Types.EDimensions.DIM_DEGREE_UNIT:
                    return SamDimensions.DIM_ACCELERATION;
            }
            return SamDimensions.DIM_ACCELERATION;
        }

        /// <summary>
        /// Unknown and any unlisted direction fall back to counter-clockwise with an error log.
        /// StartRequest already refuses Unknown in single-spinner mode.
        /// </summary>
        private SamWrapper.RotationDirection GetRotationDirection(ERotDirection rd)
        {
            switch (rd)
            {
                case ERotDirection.ClockWise: return SamWrapper.RotationDirection.RD_CLOCK_WISE;
                case ERotDirection.CounterClockWise: return SamWrapper.RotationDirection.RD_COUNTER_CLOCK_WISE;
                case ERotDirection.Unknown:
                default:
                    Logger.Error(string.Format("unexpected ERotDirection {0}; falling back to {1}", rd, SamWrapper.RotationDirection.RD_COUNTER_CLOCK_WISE));
                    return SamWrapper.RotationDirection.RD_COUNTER_CLOCK_WISE;
            }
        }

        /// <summary>
        /// Fills mp for the configured value type; mp is created first, so the caller always gets
        /// an object even on failure. It returns false for a seg measurement without a rotation
        /// direction, for an unparsable CPB band and for an unlisted value type. Otherwise the
        /// common channel fields are added and it returns true.
        /// </summary>
        public virtual bool CreateMeasParams(SamCallback callback, out MeasParams mp)
        {
            mp = new MeasParams();
            mp.Callback = callback;

            switch (this.ValueType)
            {
                case EValueType.seg:
                    {
                        KSegValueParameter param = ValueParameter as KSegValueParameter;
                        // Segmented measurements use every configured channel, unlike the fixed
                        // channel counts of the other types.
                        mp.Channels = ChannelList.Length;
                        mp.Averages = param.NumberOfAverages;
                        mp.Detector = GetDetector(param.DetectorType);
                        mp.Lines = param.NumberOfPoles;

                        if (CurrentRotDir != null)
                        {
                            mp.RotationDirection = GetRotationDirection(CurrentRotDir.Value);
                        }
                        else
                        {
                            Logger.Error("dynamic rotation direction not specified.");
                            return false;
                        }

                        mp.SpanUpperEdge = 1;
                        // Shifts angles at or below -180 up by a full turn. For example, -180
                        // becomes 180, -200 becomes 160 and -179 stays as it is; angles above 180
                        // are not changed.
                        Func<double, double> normalize = (v) =>
                        {
                            return v <= -180 ? v + 360 : v;
                        };

                        mp.FirstPoleOffset = normalize(param.FirstPoleAngle);
                        // First() throws on an empty channel list, so a seg block needs at least
                        // one channel.
                        mp.FirstSensorOffset = normalize(ChannelList.First().SensorAngle);    //All sensors in one measurement are aligned so taking the first should be ok.

                        // A seg measurement is triggered only when a trigger channel exists. In
                        // that case delay, divider and multiplier are set to neutral values rather
                        // than read from the parameter.
                        mp.Triggered = 0;
                        if (TriggerChannel != null)
                        {
                            mp.Triggered = 1;
                            mp.Trigger.ChanNum = TriggerChannel.ChanNum;
                            mp.Trigger.Smm = TriggerChannel.SmmSlot;

                            mp.TriggerDelay = 0;
                            mp.TriggerDivider = 1;
                            mp.TriggerMultiplier = 1;
                        }
                    }
                    break;
                case EValueType.as_abs:
                    {
                        KAsAbsValueParameter param = ValueParameter as KAsAbsValueParameter;
                        mp.Channels = 1;
                        mp.Averages = param.NumberOfAverages;
                        mp.Detector = GetDetector(param.DetectorType);
                        mp.Lines = param.LineCount;
                        mp.Overlap = param.AveragingOverlap;
                        mp.Window = GetWindow(param.Weighting);
                        mp.SpanUpperEdge = Convert.ToDouble(param.AbsoluteSpan);
                    }
                    break;
                case EValueType.as_trk:
                    {
                        KAsTrkValueParameter param = ValueParameter as KAsTrkValueParameter;
                        // Order tracking uses the order span as its upper edge. Trigger fields are
                        // copied only when a trigger channel exists, and Triggered itself is not
                        // set here.
                        mp.Tracking = 1;
                        mp.Channels = 1;
                        mp.Averages = param.NumberOfAverages;
                        mp.Detector = GetDetector(param.DetectorType);
                        mp.Lines = param.LineCount;
                        mp.Overlap = param.AveragingOverlap;
                        mp.Window = GetWindow(param.Weighting);
                        mp.SpanUpperEdge = Convert.ToDouble(param.OrderSpan);

                        if (TriggerChannel != null)
                        {
                            mp.Trigger.ChanNum = TriggerChannel.ChanNum;
                            mp.Trigger.Smm = TriggerChannel.SmmSlot;
                            mp.TriggerDivider = param.TriggerDivider;
                            mp.TriggerMultiplier = param.TriggerMultiplier;
                        }
                    }
                    break;

                case EValueType.bcs:
                    {
                        KBcsValueParameter param = ValueParameter as KBcsValueParameter;
                        mp.Channels = 1;
                        mp.Averages = param.NumberOfAverages;
                        mp.Detector = GetDetector(param.DetectorType);
                        mp.Lines = param.LineCount;
                        mp.Overlap = param.AveragingOverlap;
                        mp.Window = GetWindow(param.Weighting);
                        mp.SpanUpperEdge = Convert.ToDouble(param.FrequencySpan);
                    }
                    break;

                case EValueType.cpb_6:
                case EValueType.cpb_23:
                case EValueType.cpb_70:
                    {
                        KCpbValueParameter param = ValueParameter as KCpbValueParameter;
                        mp.Channels = 1;
                        // CPB blocks use the averaging time as the averages value.
                        mp.Averages = param.AveragingTime;
                        mp.Detector = GetDetector(param.DetectorType);
                        mp.Lines = param.LineCount;

                        // The upper band is checked first. If the lower band then fails, mp
                        // already holds the upper edge even though the method returns false.
                        double v = ConvertCPBFreqEnumToDouble(param.UpperBand.Frequency as Enum);
                        if (Double.IsNaN(v) == true)
                        {
                            Logger.Error(String.Format("CPB Frequency for Upperband is invalid. [InputBlockID={0} ; Alias={1} ; ValueType={2}].", ID, Alias, ValueType));
                            return false;
                        }
                        mp.SpanUpperEdge = v;
                        v = ConvertCPBFreqEnumToDouble(param.LowerBand.Frequency as Enum);
                        if (Double.IsNaN(v) == true)
                        {
                            Logger.ErrorFormat("CPB Frequency for Lowerband is invalid. [InputBlockID={0} ; Alias={1} ; ValueType={2}].", ID, Alias, ValueType);
                            return false;
                        }
                        mp.SpanLowerEdge = v;
                    }
                    break;

                case EValueType.dut_abs:
                    {
                        KDutAbsValueParameter param = ValueParameter as KDutAbsValueParameter;
                        // DUT measurements always use two channels, and the filter edges come from
                        // the limiting frequencies.
                        mp.Channels = 2;
                        mp.Averages = param.NumberOfAverages;
                        mp.Lines = param.LineCount;
                        mp.FilterLowerEdge = param.LowerLimitingFrequency;
                        mp.FilterUpperEdge = param.UpperLimitingFrequency;

                        mp.SpanUpperEdge = param.TimeSpan;

                        if (TriggerChannel != null)
                        {
                            // Trigger channel, delay and scaling are copied whenever a trigger
                            // channel exists. Triggered is set only when the parameter asks for
                            // triggered averaging.
                            if (param.TriggeredAverage)
                                mp.Triggered = 1;

                            mp.Trigger.ChanNum = TriggerChannel.ChanNum;
                            mp.Trigger.Smm = TriggerChannel.SmmSlot;
                            mp.TriggerDelay = param.TriggerDelay;
                            mp.TriggerMultiplier = param.TriggerMultiplier;
                            mp.TriggerDivider = param.TriggerDivider;
                        }
                    }
                    break;

                case EValueType.dut_trk:
                    {
                        KDutTrkValueParameter param = ValueParameter as KDutTrkValueParameter;
                        mp.Channels = 2;
                        mp.Tracking = 1;
                        mp.Averages = param.NumberOfAverages;
                        mp.Lines = param.LineCount;
                        // The tracking variant uses order limits as its filter edges instead of
                        // frequencies.
                        mp.FilterLowerEdge = param.LowerLimitOrder;
                        mp.FilterUpperEdge = param.UpperLimitOrder;

                        mp.SpanUpperEdge = param.TimeSpan;
                        if (TriggerChannel != null)
                        {
                            if (param.TriggeredAverage)
                                mp.Triggered = 1;

                            mp.Trigger.ChanNum = TriggerChannel.ChanNum;
                            mp.Trigger.Smm = TriggerChannel.SmmSlot;
                            mp.TriggerDelay = param.TriggerDelay;
                            mp.TriggerMultiplier = param.TriggerMultiplier;
                            mp.TriggerDivider = param.TriggerDivider;
                            mp.Tracking = 1;
                        }
                    }
                    break;

                // Envelope measurements pass the envelope band as the filter edges and the
                // frequency span as the upper span edge.
                case EValueType.sed:
                    {
                        KSedValueParameter param = ValueParameter as KSedValueParameter;
                        mp.Channels = 1;
                        mp.Averages = param.NumberOfAverages;
                        mp.Detector = GetDetector(param.DetectorType);
                        mp.Lines = param.LineCount;
                        mp.Window = GetWindow(param.Weighting);
                        mp.Overlap = param.AveragingOverlap;
                        mp.FilterLowerEdge = param.LowerEnvelopeFrequency;
                        mp.FilterUpperEdge = param.UpperEnvelopeFrequency;

                        mp.SpanUpperEdge = Convert.ToDouble(param.FrequencySpan);
                    }
                    break;

                case EValueType.vec:
                    {
                        KVecValueParameter param = ValueParameter as KVecValueParameter;
                        mp.Channels = 1;
                        mp.Tracking = 0;
                        mp.Detector = GetDetector(param.DetectorType);
                        mp.Averages = param.NumberOfAverages;
                        mp.Lines = param.LineCount;
                        mp.FilterLowerEdge = 0;   // Hard-coded to prevent undefined filter from clipping out required values
                        mp.FilterUpperEdge = 25000;
                        // For vector measurements the X and Y harmonics are passed in the span
                        // edge fields.
                        mp.SpanLowerEdge = param.X_Harm;
                        mp.SpanUpperEdge = param.Y_Harm;
                        mp.Overlap = 0.5;
                        mp.Triggered = 0;
                        if (TriggerChannel != null)
                        {
                            mp.Triggered = 1;
                            mp.Trigger.ChanNum = TriggerChannel.ChanNum;
                            mp.Trigger.Smm = TriggerChannel.SmmSlot;
                            mp.TriggerDelay = param.TriggerDelay;
                            mp.TriggerDivider = param.TriggerDivider;
                            mp.TriggerMultiplier = param.TriggerMultiplier;
                        }
                    }
                    break;

                case EValueType.bp:
                    {
                        KBpValueParameter param = ValueParameter as KBpValueParameter;
                        // The channel count follows the detector, so a MaxXY or Smax detector
                        // requests two channels.
                        mp.Channels = GetChannels(param.DetectorType);
                        mp.Tracking = 0;
                        mp.Triggered = 0;
                        mp.Overlap = 0.5;
                        mp.Detector = GetDetector(param.DetectorType);
                        mp.Averages = param.NumberOfAverages;
                        mp.Lines = 0;

                        // The parameter's span values feed the filter edges, and its edge values
                        // feed the span edges.
                        mp.FilterLowerEdge = param.FilterLowerSpan;
                        mp.FilterUpperEdge = param.FilterUpperSpan;
                        mp.SpanLowerEdge = param.FilterLowerEdge;
                        mp.SpanUpperEdge = param.FilterUpperEdge;

                        mp.Triggered = 0;
                        if (TriggerChannel != null)
                        {
                            mp.Triggered = 1;
                            mp.Trigger.ChanNum = TriggerChannel.ChanNum;
                            mp.Trigger.Smm = TriggerChannel.SmmSlot;
                            mp.TriggerDelay = param.TriggerDelay;
                            mp.TriggerDivider = param.TriggerDivider;
                            mp.TriggerMultiplier = param.TriggerMultiplier;
                        }
                    }
                    break;
                case EValueType.dcgated:
                    {
                        KGatedDcValueParameter param = ValueParameter as KGatedDcValueParameter;
                        mp.Channels = 1;
                        mp.Tracking = 0;
                        // Gated DC is marked triggered whether or not a trigger channel exists.
                        // Without one, the trigger channel fields keep their defaults.
                        mp.Triggered = 1;
                        mp.Lines = 0;

                        // Like CPB, gated DC takes its averages from the averaging time, and it
                        // always uses the direct detector.
                        mp.Averages = param.AveragingTime;
                        mp.Detector = Detectors.DT_DIRECT;
                        mp.SpanLowerEdge = 0;
                        mp.SpanUpperEdge = 1;

                        mp.Triggered = 1;
                        if (TriggerChannel != null)
                        {
                            mp.Triggered = 1;
                            mp.Trigger.ChanNum = TriggerChannel.ChanNum;
                            mp.Trigger.Smm = TriggerChannel.SmmSlot;
                            mp.TriggerDelay = param.TriggerDelay;
                            mp.TriggerDivider = param.TriggerDivider;
                            mp.TriggerMultiplier = param.TriggerMultiplier;
                        }
                    }
                    break;
                case EValueType.rpm:
                    {
                        KRpmValueParameter param = ValueParameter as KRpmValueParameter;
                        // Speed measurement requests no signal channels and a single average.
                        // Triggered is reset to 0 below and becomes 1 only when a trigger channel
                        // exists.
                        mp.Channels = 0;
                        mp.Tracking = 0;
                        mp.Triggered = 1;
                        mp.Lines = 0;

                        mp.Averages = 1;

                        mp.SpanLowerEdge = 0;
                        mp.SpanUpperEdge = 1;

                        mp.Triggered = 0;
                        if (TriggerChannel != null)
                        {
                            mp.Triggered = 1;
                            mp.Trigger.ChanNum = TriggerChannel.ChanNum;
                            mp.Trigger.Smm = TriggerChannel.SmmSlot;
                            mp.TriggerDelay = param.TriggerDelay;
                            mp.TriggerDivider = param.TriggerDivider;
                            mp.TriggerMultiplier = param.TriggerMultiplier;
                        }
                    }
                    break;

                default:
                    Logger.Error("Undefind EValueType: " + ValueType.ToString());
                    return false;
            }

            // These common fields come from Channel, so every value type needs a non-null first
            // channel to get this far without an exception.
            mp.SensorType = this.Channel.SensorType;
            mp.ChannelDimension = this.Channel.ChannelDimension;
            // Fixed at three for every value type.
            mp.RetryCount = 3;
            mp.MeasurementDimension = GetDimensionFromCfg();

            // No sample buffer is attached when the parameters are built.
            mp.Samples = IntPtr.Zero;

            return true;
        }

        #endregion

        #region KObject members

        /// <summary>
        /// Reads SmmSlot and ChanNum from Channel directly, so it needs a non-null first channel.
        /// </summary>
        public string DumpString()
        {
            return string.Format("SampleInputBlock: ID={0}, IP={1}, ValueType={2}, UpdateRate={3}, Active={4}, SMM={5}, Channel={6}", ID, IPAddress, ValueType, DeviceUpdateRate, Active, Channel.SmmSlot, Channel.ChanNum);
        }
        #endregion

        /// <summary>
        /// Short tag put in front of this block's log lines.
        /// </summary>
        [XmlIgnore]
        public override string LoggerPrefix
        {
            get
            {
                return "SIB";
            }
        }

        /// <summary>
        /// Log lines are indexed by the block ID.
        /// </summary>
        [XmlIgnore]
        public override int LoggerIndex
        {
            get
            {
                return ID;
            }
        }
        /// <summary>
        /// Set in Configure. StartRequest, CancelRequest and InternalStartRequest call it without a
        /// null check, and CancelRequest does not test Configured first.
        /// </summary>
        private KSampleManager SampleManager;

        /// <summary>
        /// Null until the first accepted request. ProcessValue handles the null case.
        /// </summary>
        private Stopwatch MeasurementDuration;

        #region Configuration
        /// <summary>
        /// Excluded from XML, so it must be set in code before Configure reads it.
        /// </summary>
        [XmlIgnore]
        public bool VimDevice;

        [XmlElement]
        public String IPAddress;

        /// <summary>
        /// Each XML "Channel" element becomes one entry. Index 0 backs Channel and index 1 backs
        /// SecondChannel.
        /// </summary>
        [XmlElement("Channel")]
        public KSignalChannel[] ChannelList;

        /// <summary>
        /// Null means no trigger. Most parameter builders then leave Triggered at 0 and copy no
        /// trigger fields.
        /// </summary>
        public KSignalChannel TriggerChannel;

        /// <summary>
        /// The XML element name decides which parameter subtype is created. Configure and
        /// CreateMeasParams cast it to the subtype that matches ValueType, so the element and the
        /// value type must agree.
        /// </summary>
        [XmlElement("BaseValueParameter", typeof(KBaseValueParameter))]
        [XmlElement("AsValueParameter", typeof(KAsValueParameter))]
        [XmlElement("AsAbsValueParameter", typeof(KAsAbsValueParameter))]
        [XmlElement("AsTrkValueParameter", typeof(KAsTrkValueParameter))]
        [XmlElement("BcsValueParameter", typeof(KBcsValueParameter))]
        [XmlElement("SedValueParameter", typeof(KSedValueParameter))]
        [XmlElement("CpbValueParameter", typeof(KCpbValueParameter))]
        [XmlElement("DutTfAbsValueParameter", typeof(KDutTfAbsValueParameter))]
        [XmlElement("DutTfTrkValueParameter", typeof(KDutTfTrkValueParameter))]
        [XmlElement("DutAbsValueParameter", typeof(KDutAbsValueParameter))]
        [XmlElement("DutTrkValueParameter", typeof(KDutTrkValueParameter))]
        [XmlElement("TfAbsValueParameter", typeof(KTfAbsValueParameter))]
        [XmlElement("TfTrkValueParameter", typeof(KTfTrkValueParameter))]
        [XmlElement("BpValueParameter", typeof(KBpValueParameter))]
        [XmlElement("VecValueParameter", typeof(KVecValueParameter))]
        [XmlElement("RpmValueParameter", typeof(KRpmValueParameter))]
        [XmlElement("GatedDcValueParameter", typeof(KGatedDcValueParameter))]
        [XmlElement("SegValueParameter", typeof(KSegValueParameter))]
        public KBaseValueParameter ValueParameter;

        #endregion         
    }
}
