/*
 * Requests array measurements for one device channel from the shared sample manager and filters
 * the results before it publishes them. Configure registers the device address, collects the array
 * blocks that an rpm block triggers, and derives ValueParameter.LineCount from ValueType.
 * StartRequest marks the block as Processing and hands it to the sample manager. While the manager
 * answers TooBusy, the request is retried on the thread pool every requestDelay ms until
 * maxRetryCount is exceeded; at that point a failure value is published. Results come in through
 * ProcessValue, which turns bp, dcgated and rpm arrays into scalars, runs every other type through
 * the deadband, and clears Processing. For rpm blocks, ProcessRPM starts requests on the triggered
 * blocks when the rpm parameter reports an event.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using NorsaVex.CMM.Common;
using System.Threading;
using NorsaVex.CMM.Input.Samples;

namespace NorsaVex.CMM.Input.CmmInputBlock
{
    public class ArrayInputBlock : CmmBaseInputBlock
    {
        [XmlElement]
        public string IPAddress;
        public bool VimDevice;

        [XmlElement]
        public EValueType ValueType;
        public long UpdateInterval = 1000;
        [XmlElement]
        public KSignalChannel Channel;

        /// <summary>
        /// The element name picks the concrete parameter class during deserialization; Configure
        /// and ProcessValue cast it to the class that matches ValueType.
        /// </summary>
        [XmlElement("BaseValueParameter", typeof(KBaseValueParameter))]
        [XmlElement("AsValueParameter",    typeof(KAsValueParameter))]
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
        [XmlElement("dRpmValueParameter", typeof(KdRpmValueParameter))]
        [XmlElement("GatedDcValueParameter", typeof(KGatedDcValueParameter))]
        public KBaseValueParameter ValueParameter;

        private ICOMHandler ICOMHandler;
        private KSampleManager SampleManager;
        /// <summary>
        /// Array blocks that ProcessRPM starts and whose speed it updates; the list is filled in
        /// Configure from the rpm parameter's Blocks list.
        /// </summary>
        private List<ArrayInputBlock> triggeredBlocks;
        /// <summary>
        /// True only for dut_abs or dut_trk blocks on a VIM device; it is exposed read-only through
        /// DutNeedsPampering.
        /// </summary>
        private bool dutNeedsPampering = false;
        /// <summary>
        /// Number of TooBusy answers in a row; every path that ends or accepts a request sets it
        /// back to 0.
        /// </summary>
        private int retryCounter = 0;
        private int maxRetryCount;

        /// <summary>
        /// Deadband reference, meaning the last array that was let through; null makes the next
        /// array pass and become the new reference.
        /// </summary>
        public Values.KArrayValue oldValue = null;

        /// <summary>
        /// Set by the triggering rpm block; StartRequest copies it to LastSpeed, and CheckDeadband
        /// stamps LastSpeed on the result.
        /// </summary>
        public float CurrentSpeed { get; set; }
        public float LastSpeed { get; set; }
        /// <summary>
        /// When set, the next valid result is flagged Priority and skips the deadband and the rpm
        /// check; it is cleared once used.
        /// </summary>
        public bool IsMoDRequest { get; set; }

        [XmlElement("Primary")]
        public TDeviceID PrimaryID { get; set; }

        /// <summary>
        /// True from StartRequest until a result, a cancel or a failure arrives; it stops pending
        /// retries and decides whether results get published.
        /// </summary>
        [XmlIgnore]
        public bool Processing { get; protected set; }
        public bool StreamRunning { get; set; }
        public bool DutNeedsPampering { get { return dutNeedsPampering; } }
        /// <summary>
        /// Milliseconds between retries; it also sets maxRetryCount in Configure.
        /// </summary>
        private int requestDelay = 400;

        public ArrayInputBlock()
        {
            triggeredBlocks = new List<ArrayInputBlock>();
        }

        public override bool Configure(ILoggable owner)
        {
            if (!base.Configure(owner))
                return false;

            // Without an address no sample-manager entry can be created, so configuring stops
            // here.
            if (string.IsNullOrEmpty(IPAddress))
            {
                Logger.Error("Configure() failed. IP Address is empty.");
                Configured = false;
                return Configured;
            }

            Logger.DebugFormat("Configure() called.");

            SampleManager = KSampleManager.Instance;
            ICOMHandler = Samples.ICOMHandler.Instance;
            // Example: 60000 / 400 = 150 retries, which is about one minute of waiting before the
            // block gives up.
            maxRetryCount = (int)((60 * 1000) / requestDelay);
            // bRetVal starts from the registration result and is later changed only by the default
            // case, which sets it to false.
            bool bRetVal = SampleManager.CreateIcomEntry(IPAddress, VimDevice);

            if (ValueType == EValueType.rpm)
            {
                KdRpmValueParameter VP = ValueParameter as KdRpmValueParameter;
                if (VP != null)
                {
                    //Add triggered blocks to avoid triggering access to config in NotifyRpmEvent handler
                    foreach (RpmIDItem item in VP.Blocks)
                    {
                        // Blocks that are not yet registered, or are not ArrayInputBlocks, are
                        // skipped without a message, so they never get triggered.
                        ArrayInputBlock aib = CmmApplication.Instance.SystemInputs.InputBlockByID(item.ID) as ArrayInputBlock;

                        if (aib != null)
                        {
                            Logger.DebugFormat("Adding block {0} to triggered list.", aib.ID);
                            triggeredBlocks.Add(aib);
                        }
                    }
                }
            }

            if (ValueType == EValueType.dut_abs ||
                ValueType == EValueType.dut_trk)
            {
                if (VimDevice)
                {
                    dutNeedsPampering = true;
                }
            }

            // Compute requiered line counts for some special cases
            switch (ValueType)
            {
                case EValueType.as_abs:
                case EValueType.as_trk:
                    // For these types the parameter must cast to KAsValueParameter; its
                    // NumberOfLines is converted to an int line count.
                    ValueParameter.LineCount = Convert.ToInt32((ValueParameter as KAsValueParameter).NumberOfLines);
                    break;
                case EValueType.bcs:
                    ValueParameter.LineCount = Convert.ToInt32((ValueParameter as KBcsValueParameter).NumberOfLines);
                    break;
                case EValueType.sed:
                    ValueParameter.LineCount = Convert.ToInt32((ValueParameter as KSedValueParameter).NumberOfLines);
                    break;
                case EValueType.cpb_6:
                    // The cpb types use fixed line counts, not values taken from the parameter.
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
               
                // An unknown ValueType fails configuration even when registration succeeded.
                default:
                    Logger.ErrorFormat("Invalid ValueType '{0}' for LineCount calculation.", ValueType);
                    bRetVal = false;
                    break;

            }
            
            Configured = bRetVal;

            if (bRetVal)
                Logger.DebugFormat("Successfully configured.");
            else
                Logger.ErrorFormat("Configure() failed.");

            return Configured;
        }

        public override bool Activate(Common.KTimestamp activateTime)
        {
            if (!base.Activate(activateTime))
                return false;

            return Active;
        }

        public override void Deactivate(Common.KTimestamp deactivateTime)
        {
            base.Deactivate(deactivateTime);
        }

        public bool StartRequest()
        {
            Logger.InfoFormat("StartRequest() was called.");

            if (!Configured || !Active)
            {
                Logger.Warn("StartRequest() has been called, but block is not active (or configured).");
                return false;
            }

            // Returning true tells the caller the block is busy rather than failed; no second
            // request is queued.
            if (Processing)
            {
                Logger.Warn("StartRequest() has been called, but block is already processing. Call ignored.");
                //this switch was needed for direct call to cmm, but it caused und endless request!!!!!!
                return true;
            }

            Processing = true;
            // Snapshot of the speed at request time, used later as the result's speed.
            LastSpeed = CurrentSpeed;
            // TooBusy counts as success, because a retry has already been scheduled.
            return (InternalStartRequest() != RequestResult.Failed);
        }

        private RequestResult InternalStartRequest()
        {
            Logger.InfoFormat("InternalStartRequest() was called.");

            // The three outcomes are Failed, TooBusy, and anything else, which counts as accepted.
            RequestResult requestResult = SampleManager.StartRequest(this);
            if (requestResult == RequestResult.Failed)
            {
                // After a failure the deadband reference is dropped, so the next result passes
                // unfiltered.
                oldValue = null;
                if (Processing)
                {
                    Logger.Error("InternalStartRequest(): SampleManager failed.");
                    Processing = false;
                    retryCounter = 0;
                }
            }
            else if (requestResult == RequestResult.TooBusy)
            {
                if (retryCounter == 0)
                    Logger.Info("InternalStartRequest(): Reached Max Sample manager requests. Waiting for retry.");

                // Example: with maxRetryCount 150, the 151st TooBusy answer in a row aborts the
                // request.
                retryCounter++;
                if (retryCounter > maxRetryCount)
                {
                    Logger.WarnFormat("InternalStartRequest(): Too many retries (>{0}). Sending blue alarm, aborting.", maxRetryCount);
                    // Publishes a failure value so that consumers see the request has ended.
                    GenerateDelayBlueAlarm();

                    Processing = false;
                    retryCounter = 0;
                    return RequestResult.Failed;
                }

                //schedule a re-try ...
                try
                {
                    // The retry runs on a pool thread that sleeps first; this call returns at once
                    // with TooBusy.
                    System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(StartRequestCallBack));
                }
                catch (Exception ex)
                {
                    Logger.Error("InternalStartRequest(): Exception in re-try start request", ex);
                }
                return requestResult; // re-try...
            }
            else
            {
                retryCounter = 0;
            }

            return requestResult;
        }

        void StartRequestCallBack(object state)
        {
            // Processing is checked after the sleep, so a cancel or a result that arrives during
            // the wait stops the retry chain.
            Thread.Sleep(requestDelay);
            if (!Processing)
                return;
            InternalStartRequest();
        }

        /// <summary>
        /// Builds the failure value with code SampleProcessorMaxStreams: a -1e37 scalar for bp,
        /// dcgated and rpm, and an empty array for every other type.
        /// </summary>
        void GenerateDelayBlueAlarm()
        {
            retryCounter = 0;
            oldValue = null;

            //generate ....value.... here to report the failure ...
            Values.KMeasurementValue val;
            if (ValueType == EValueType.bp || ValueType == EValueType.dcgated || ValueType == EValueType.rpm)
            {
                val = new Values.KScalarValue();
                ((Values.KScalarValue)val).NumericValue = -1e37;
            }
            else
            {
                val = new Values.KArrayValue();
                ((Values.KArrayValue)val).NumericValue = new double[0];
            }
            val.ValueType = ValueType;
            val.Timestamp = System.DateTime.UtcNow; //... but we want to trigger the DSP, if any should be triggered...
            val.SystemInputBlockID = ID;
            val.ValueCode = Values.EValueCode.SampleProcessorMaxStreams;
            OnNewMeasurementValue(val);
        }

        public void CancelRequest()
        {
            Logger.DebugFormat("CancelRequest() was called.");

            // Clearing Processing after the cancel makes any pending retry callback return, and
            // makes late results go unpublished.
            SampleManager.CancelRequest(this);
            Processing = false;
            retryCounter = 0;

            if (ValueType == EValueType.bp || ValueType == EValueType.dcgated || ValueType == EValueType.rpm)
            {
                Values.KScalarValue val = new Values.KScalarValue();
                val.ValueCode = Values.EValueCode.Deactivated;
                val.Timestamp = DateTime.UtcNow;
                //Use -infinty for deactivated values
                val.NumericValue = -1e37;
                OnNewMeasurementValue(val);
            }
        }

        public void ProcessValue(Values.KArrayValue arrVal)
        {
            Logger.DebugFormat("ProcessValue(): New measurement value received: BlockID: {0}, ValueType: {1}, Value: {2}",
                ID, ValueType, arrVal.DumpString());

            // Stamps the type and block ID onto the incoming array so that downstream consumers
            // can attribute it.
            arrVal.ValueType = ValueType;
            arrVal.SystemInputBlockID = ID;

            Values.KScalarValue svVal = null;

            // bp and dcgated publish the first array element as a scalar; an invalid state gives
            // the -1e37 marker instead.
            if (arrVal.ValueType == EValueType.bp || arrVal.ValueType == EValueType.dcgated)
            {
                try
                {
                    svVal = new Values.KScalarValue();
                    arrVal.CopyTo(svVal);
                    svVal.ValueCode = arrVal.ValueCode;
                    if (svVal.ValueState == Values.EValueState.Valid)
                    {
                        svVal.NumericValue = arrVal.NumericValue[0];
                        if (IsMoDRequest == true)
                        {
                            svVal.Priority = true;
                            IsMoDRequest = false;
                        }
                    }
                    else
                    {
                        svVal.NumericValue = -1e37;
                    }
                }
                catch (Exception ex)
                {
                    // After an exception, svVal may be only partly filled, and it is still
                    // published if Processing is set.
                    Logger.Fatal("Error in ProcessValue(): ", ex);
                }

                // A result that arrives after CancelRequest is dropped here.
                if (Processing)
                    OnNewMeasurementValue(svVal);
            }
            else if (arrVal.ValueType == EValueType.rpm)
            {
                bool validRpmVal = true;
                try
                {
                    svVal = new Values.KScalarValue();
                    arrVal.CopyTo(svVal);
                    svVal.ValueCode = arrVal.ValueCode;

                    if (svVal.ValueState == Values.EValueState.Valid)
                    {
                        KdRpmValueParameter vp = ValueParameter as KdRpmValueParameter;
                        // Example: a raw value of 25 with ResultMultiplier 60 gives 1500.
                        svVal.NumericValue = arrVal.NumericValue[0] * vp.ResultMultiplier;
                        if (vp.Blocks != null)
                        {
                            // A value that fails CheckRpmVal goes to OnEventMeasurementValue
                            // rather than OnNewMeasurementValue, unless this is a MoD request.
                            if (vp.CheckRpmVal(svVal.NumericValue) == false)
                            {
                                validRpmVal = false;
                            }
                            if (IsMoDRequest == true)
                            {
                                svVal.Priority = true;
                                validRpmVal = true;
                                IsMoDRequest = false;
                            }
                        }
                    }
                    else
                    {
                        svVal.NumericValue = -1e37;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Fatal("Error in ProcessValue(): ", ex);
                }

                if (Processing)
                {
                    if (validRpmVal == true)
                        OnNewMeasurementValue(svVal);
                    else
                        OnEventMeasurementValue(svVal);
                }
            }
            else
            {
                // Changed arrays are published only while Processing; arrays inside the deadband
                // go to the event path whatever Processing is.
                if (CheckDeadband(arrVal))
                {
                    if (Processing)
                        OnNewMeasurementValue(arrVal);
                }
                else
                {
                    OnEventMeasurementValue(arrVal);
                }
            }

            // RPM handling moved to ProcessRpm!!!!
            Processing = false;
            // Together with clearing Processing, this ends the request cycle, so the next
            // StartRequest is accepted.
            retryCounter = 0;
        }

        /// <summary>
        /// Runs only for rpm blocks. It scales the raw value, asks CheckRpmEvent whether to
        /// trigger, and passes the speed to every triggered block in both cases.
        /// </summary>
        public void ProcessRPM(Values.KArrayValue arrVal)
        {
            if (ValueType != EValueType.rpm)
                return;

            try
            {
                Values.KScalarValue svVal = new Values.KScalarValue();
                arrVal.CopyTo(svVal);
                svVal.ValueCode = arrVal.ValueCode;

                if (svVal.ValueState == Values.EValueState.Valid)
                {
                    KdRpmValueParameter vp = ValueParameter as KdRpmValueParameter;
                    svVal.NumericValue = arrVal.NumericValue[0] * vp.ResultMultiplier;
                    bool TriggerRequest = false;
                    TriggerRequest = vp.CheckRpmEvent(svVal.NumericValue);

                    if (TriggerRequest == true)
                    {
                        foreach (ArrayInputBlock AIB in triggeredBlocks)
                        {
                            AIB.StreamRunning = true;
                            AIB.CurrentSpeed = (float)svVal.NumericValue;
                            // A triggered block that is still processing ignores this call, so
                            // repeated events do not stack requests.
                            AIB.StartRequest();
                        }
                    }
                    else
                    {
                        foreach (ArrayInputBlock AIB in triggeredBlocks)
                        {
                            AIB.CurrentSpeed = (float)svVal.NumericValue;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Fatal("ProcessRPM(): Error in ReceiveSampleRecord thread: ", ex);
            }
        }

        /// <summary>
        /// Returns true when the array should be published. It checks, in order: deadband off, MoD,
        /// no reference, invalid code, shape change, dual array, empty array, and last the
        /// element-wise comparison.
        /// </summary>
        private bool CheckDeadband(Values.KArrayValue arrVal)
        {
            bool blnChanged = false;

            try
            {
                // The speed is stamped before any filtering, so filtered arrays also carry it.
                arrVal.Speed = LastSpeed;

                // With both deadbands at zero every array passes; the MoD flag is cleared without
                // marking the array Priority.
                if (ValueParameter.DeadbandAbsolute == 0 && ValueParameter.DeadbandRelative == 0)
                {
                    IsMoDRequest = false;
                    return true;
                }

                if (IsMoDRequest == true)
                {
                    oldValue = arrVal;
                    arrVal.Priority = true;
                    IsMoDRequest = false;
                    return true;
                }

                if (oldValue == null)
                {
                    // No previous value stored: first value sets speed reference
                    oldValue = arrVal;
                    return true;
                }

                // Invalid or incomplete arrays always pass and replace the reference.
                if (arrVal.ValueCode != Values.EValueCode.Valid)
                {
                    // No timestamp in incomplete or invalid values: first one sets the rpm reference
                    oldValue = arrVal;
                    return true;
                }

                // A change in type, dimension or length resets the reference, because element-wise
                // comparison needs equal lengths.
                if (oldValue.ValueType != arrVal.ValueType ||
                    oldValue.Dimension != arrVal.Dimension ||
                    oldValue.NumericValue.Length != arrVal.NumericValue.Length)
                {
                    Logger.WarnFormat("CheckDeadband: value has diff type. Orig Type: {0}, newType: {1}",
                        oldValue.ValueType, arrVal.ValueType);
                    oldValue = arrVal;
                    return true;
                }

                if (arrVal is Values.KDualArrayValue)
                {
                    //dual is changed (it can be that one array is empty, so the compare here fails!)...
                    // report always this type to be processed in DualTfData...
                    //similar code in Values.CheckDeadband() and Signals.CheckDeadband()
                    return true;
                }

                if (arrVal.NumericValue.Length == 0)
                {
                    oldValue = arrVal;
                    return true;
                }

                double diff;
                // An element counts as changed only if its magnitude change exceeds both bounds.
                // Example: old 10, new 12, relative 0.1, absolute 1 gives diff 2 > 1 and 2 > 1, so
                // it is changed. Old -5, new 5 gives diff 0, so it is unchanged.
                for (int i = 0; i < oldValue.NumericValue.Length; i++)
                {
                    diff = Math.Abs(Math.Abs(arrVal.NumericValue[i]) - Math.Abs(oldValue.NumericValue[i]));
                    if ((diff > (Math.Abs(oldValue.NumericValue[i]) * ValueParameter.DeadbandRelative)) &&
                        diff > ValueParameter.DeadbandAbsolute)
                    {
                        blnChanged = true;
                        break;
                    }
                }

                // the changed value becomes the new reference
                if(blnChanged)
                    oldValue = arrVal;
            }
            catch (Exception ex)
            {
                // On an error the array passes and the reference is cleared, so the next array
                // passes too.
                Logger.Error("Error in check deadband", ex);
                oldValue = null;
                return true;
            }

            return blnChanged;
        }

        /// <summary>
        /// Reads Channel, so Channel must be set.
        /// </summary>
        public string DumpString()
        {
            return string.Format("ArrayInputBlock: ID={0}, IP={1}, ValueType={2}, UpdateInterval={3}, Active={4}, SMM={5}, Channel={6}",
                ID, IPAddress, ValueType, UpdateInterval, Active, Channel.SmmSlot, Channel.ChanNum);
        }

        [XmlIgnore]
        public override string LoggerPrefix { get { return "AYB"; } }
        [XmlIgnore]
        public override int LoggerIndex { get { return ID; } }
    }
}
