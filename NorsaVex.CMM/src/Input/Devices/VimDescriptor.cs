using System.Timers;
using System.Xml;
using System.Xml.Serialization;
using NorsaVex.CMM.Common;
using NorsaVex.CMM.Input.CmmInputBlock;
using NorsaVex.CMM.Values;
using NorsaVex.CMM.SamDataTypes;

namespace NorsaVex.CMM.Input.Devices
{
    [XmlRoot("VimDescriptor", Namespace = "", IsNullable = false)]
    public class VimDescriptor : DeviceDescriptor
    {
        /// <summary>
        /// -1 is the default when the configuration leaves the position unset.
        /// </summary>
        [XmlElement]
        public int NTPStatusPosition { get; set; } // Position of NTP status

        [XmlElement]
        public int SetupVersionPosition { get; set; } // Position of setup

        private FastPrimaryBase FastPrimaryHandler = new VimFastPrimaries();

        [XmlElement]
        public string IPAddress { get; set; }
        
        public VimDescriptor()
        {
            NTPStatusPosition = -1;
            SetupVersionPosition = -1;
            IPAddress = string.Empty;
        }

        /// <summary>
        /// This method configures the descriptor well as its child.
        /// </summary>
        /// <param name="owner">The ILogable instance requesting configuration</param>
        /// <returns>The success of the operation</returns>
        public override bool Configure(ILoggable owner)
        {
            if (!base.Configure(owner))
                return false;

            if (string.IsNullOrEmpty(IPAddress))
            {
                Logger.Error("Configure() Error: IP Address is empty.");
                Configured = false;
                return Configured;
            }

            // Every block is configured even after one fails, so all errors are logged.
            bool okSub = true;

            // now we process all of our input blocks
            foreach (BaseInputBlock inpBlock in InputBlocks)
            {
                if (inpBlock is SampleInputBlock)
                    ((SampleInputBlock) inpBlock).VimDevice = true;
                okSub &= inpBlock.Configure(this);

                if (inpBlock is ScalarInputBlock || inpBlock is DiscreteInputBlock)
                    FastPrimaryHandler.InputBlocks.Add(inpBlock);
            }

            // The handler result lowers Configured directly instead of okSub, so EndConfigure sees
            // only the input block results.
            Configured &= FastPrimaryHandler.Configure(this, IPAddress, 1, true);
            FastPrimaryHandler.SetupVersion = SetupVersion;
            FastPrimaryHandler.NTPStatusPosition = NTPStatusPosition;
            FastPrimaryHandler.SetupVersionPosition = SetupVersionPosition;
            return EndConfigure(okSub);
        }

        /// <summary>
        /// Activate the VIM.
        /// This involves activating the input blocks and the fast primary handler.
        /// </summary>
        /// <returns>True if activation finished successfully</returns>
        public override bool Activate(KTimestamp activateTime)
        {
            if (!base.Activate(activateTime))
                return false;

            Active = true;

            InputBlocks.Activate(activateTime);
            if (FastPrimaryHandler.InputBlocks.Count > 0)
                FastPrimaryHandler.Activate();
            
            return true;
        }

        /// <summary>
        /// Deactivate the Device
        /// </summary>
        public override void Deactivate(KTimestamp deactivateTime)
        {
            base.Deactivate(deactivateTime);
            Active = false;

            FastPrimaryHandler.Deactivate();
            FastPrimaryHandler.Close();
        }

        /// <summary>
        /// Device time arrives from outside this class, since the VIM has no OPC system group.
        /// </summary>
        public void MonitorDeviceTime(KTimestamp deviceTime)
        {
            UpdateTimeStatus(deviceTime);
        }

        [XmlIgnore]
        public override string LoggerPrefix { get { return "VIM"; } }
    }
}
