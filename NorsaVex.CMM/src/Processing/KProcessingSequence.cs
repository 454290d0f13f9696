/*
 * Drives a measurement's blocks through configure, activate, execute and deactivate, and the list
 * class passes the same four calls on to every sequence of an application. Configure and Activate
 * visit every block even after one fails and report the combined result, so all failures show up
 * in one pass. Execute gives each block its own exception handler, while Deactivate shuts the
 * blocks down before the sequence itself, the reverse of Activate. The order of the blocks in the
 * list, as read from the setup XML, is their execution order.
 */
namespace NorsaVex.CMM.Processing
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using NorsaVex.CMM.AlarmDetector;
    using NorsaVex.CMM.Common;
    using NorsaVex.CMM.MachineStateDetector;
    using NorsaVex.CMM.Monitoring;

    /// <summary>
    /// A chain of processing blocks of one measurement, executed in the order of the setup: each
    /// block reads the registers the blocks before it wrote.
    /// </summary>
    public class KProcessingSequence : CmmBaseBlock
    {
        /// <summary>
        /// Identifies the sequence in its log lines through LoggerIndex.
        /// </summary>
        [XmlAttribute("ID")]
        public int ID;

        [XmlElement("Alias")]
        public string Alias;

        /// <summary>
        /// Each element name maps to one block class, so a block class can only be read from or
        /// written to the setup XML once it is listed here; the order of the list is the execution
        /// order.
        /// </summary>
        [XmlArray("ProcessBlockList")]
        [XmlArrayItem("ScalingBlock", typeof(KScalingBlock))]
        [XmlArrayItem("ArrayScalingBlock", typeof(KArrayScalingBlock))]
        [XmlArrayItem("ScalarMonitor", typeof(KScalarAlarmDetector))]
        [XmlArrayItem("ArrayMonitor", typeof(KArrayAlarmDetector))]
        [XmlArrayItem("ProfileMonitor", typeof(KProfileAlarmDetector))]
        [XmlArrayItem("TrackingMonitor", typeof(KTrackingAlarmDetector))]
        [XmlArrayItem("SegMonitor", typeof(KSegMonitorBlock))]
        [XmlArrayItem("PrimaryMonitor", typeof(KPrimaryMonitorBlock))]
        [XmlArrayItem("DiscreteMonitor", typeof(KDiscreteMonitorBlock))]
        [XmlArrayItem("AmplitudeTrigger", typeof(KAmplitudeTriggerBlock))]
        [XmlArrayItem("LTSC", typeof(KLTSCBlock))]
        [XmlArrayItem("LogicConverter", typeof(KLogicConverterBlock))]
        [XmlArrayItem("RelayConverter", typeof(KRelayConverterBlock))]
        [XmlArrayItem("FormulaBlock", typeof(KFormulaBlock))]
        [XmlArrayItem("CalculationBlock", typeof(KCalculationBlock))]
        [XmlArrayItem("ValueOutputBlock", typeof(KValueOutputBlock))]
        [XmlArrayItem("AlarmOutputBlock", typeof(KAlarmOutputBlock))]
        [XmlArrayItem("MachineStateDetector", typeof(KMachineStateDetector))]
        public List<KBaseProcessingBlock> ProcessBlockList = new List<KBaseProcessingBlock>();

        public override bool Configure(ILoggable owner)
        {
            // A sequence that fails its own configuration leaves its blocks unconfigured.
            if (!base.Configure(owner))
            {
                return false;
            }
            bool result = true;
            // The &= keeps the loop going after a failure, so every block is configured and
            // reports its own errors; the blocks get the sequence as their owner, not the caller's
            // owner.
            foreach (KBaseProcessingBlock block in ProcessBlockList)
            {
                result &= block.Configure(this);
            }
            return EndConfigure(result);
        }

        public override bool Activate(KTimestamp activateTime)
        {
            // Base activation comes first; when it fails, no block is activated.
            if (!base.Activate(activateTime))
            {
                return false;
            }
            bool result = true;
            // As in Configure, every block is activated, and one failure makes the result false
            // without stopping the rest.
            foreach (KBaseProcessingBlock block in ProcessBlockList)
            {
                result &= block.Activate(activateTime);
            }
            return result;
        }

        /// <summary>Executes the blocks in order; a failing block does not stop the others.</summary>
        public void Execute()
        {
            // Active comes from the base block; an inactive sequence runs none of its blocks.
            if (!Active)
            {
                return;
            }
            foreach (KBaseProcessingBlock block in ProcessBlockList)
            {
                // The handler is per block, so an exception is logged with the block's type name
                // and the next block still runs.
                try
                {
                    block.Execute();
                }
                catch (Exception e)
                {
                    Logger.Error(string.Format("Exception in Execute() of {0}.", block.GetType().Name), e);
                }
            }
        }

        public override void Deactivate(KTimestamp deactivateTime)
        {
            // Blocks are deactivated before the sequence, the reverse of the order in Activate.
            foreach (KBaseProcessingBlock block in ProcessBlockList)
            {
                block.Deactivate(deactivateTime);
            }
            base.Deactivate(deactivateTime);
        }

        [XmlIgnore]
        public override string LoggerPrefix
        {
            // Log lines of a sequence carry this prefix and the ID as index.
            get { return "PS"; }
        }

        [XmlIgnore]
        public override int LoggerIndex
        {
            get { return ID; }
        }
    }

    /// <summary>
    /// The processing sequences of a machine application or machine state application.
    /// </summary>
    public class KProcessingSequenceList : CollectionBase
    {
        /// <summary>
        /// Neither back reference is set or read here, and both are left out of the XML.
        /// </summary>
        [XmlIgnore]
        public KMachineApplication MachineApplication;

        [XmlIgnore]
        public KMachineStateApplication MachineStateApplication;

        /// <summary>
        /// Only a getter is offered; the cast assumes entries were added through Add.
        /// </summary>
        public virtual KProcessingSequence this[int index]
        {
            get { return (KProcessingSequence)List[index]; }
        }

        public virtual int Add(KProcessingSequence sequence)
        {
            return List.Add(sequence);
        }

        /// <summary>
        /// Unlike a sequence, which hands itself to its blocks, the list passes the caller's owner
        /// on to each sequence; all sequences are configured even after a failure.
        /// </summary>
        public bool Configure(ILoggable owner)
        {
            bool result = true;
            foreach (KProcessingSequence sequence in this)
            {
                result &= sequence.Configure(owner);
            }
            return result;
        }

        /// <summary>
        /// Every sequence is activated, and the result is the logical AND of all of them.
        /// </summary>
        public bool Activate(KTimestamp activateTime)
        {
            bool result = true;
            foreach (KProcessingSequence sequence in this)
            {
                result &= sequence.Activate(activateTime);
            }
            return result;
        }

        public void Execute()
        {
            // Sequences run in list order; a sequence that is not active returns at once.
            foreach (KProcessingSequence sequence in this)
            {
                sequence.Execute();
            }
        }

        public void Deactivate(KTimestamp deactivateTime)
        {
            // Each sequence deactivates its blocks before itself.
            foreach (KProcessingSequence sequence in this)
            {
                sequence.Deactivate(deactivateTime);
            }
        }
    }
}
