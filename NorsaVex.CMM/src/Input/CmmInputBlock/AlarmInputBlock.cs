/*
 * Turns raw 16-bit alarm words into scalar values and drops any word equal to the last one
 * accepted. Each new word becomes a KScalarValue with code OPCGood, and the value is passed to the
 * base block's ProcessValue. The timestamp is the device time when SoE is active, and the arrival
 * time otherwise. After each new word, a linked primary block, if there is one, gets its
 * PriorityFlag raised. Configure resets the remembered word, so the first word that arrives after
 * configuring always counts as new.
 */
using System;
using System.Xml.Serialization;
using NorsaVex.CMM.Common;

namespace NorsaVex.CMM.Input.CmmInputBlock
{
    public class AlarmInputBlock : CmmBaseInputBlock
    {
        /// <summary>
        /// ID of a PrimaryInputBlock whose PriorityFlag is raised on every new alarm word; a null
        /// value or an ID of zero or less turns this off.
        /// </summary>
        [XmlElement("Primary")]
        public TDeviceID PrimaryID { get; set; }

        /// <summary>
        /// Last alarm word accepted; it is stored as float so that -1 can stand outside every
        /// ushort value.
        /// </summary>
        private float LastData { get; set; }
        private Values.EValueCode LastQuality { get; set; }

        [XmlElement]
        public int PacketPosition { get; set; }

        public AlarmInputBlock()
        {
            PacketPosition = 0;
        }

        public override bool Configure(ILoggable owner)
        {
            if (!base.Configure(owner))
                return false;

            // -1 lies outside the ushort range 0–65535, so the first word after configuring can
            // never be dropped as a duplicate.
            LastData = -1;
            return EndConfigure(Configured);
        }

        public override bool Activate(Common.KTimestamp activateTime)
        {
            if (!base.Activate(activateTime))
                return false;

            return Active;
        }

        public bool UpdateData(ushort data, DateTime timestamp)
        {
            KTimestamp TS = CmmApplication.SoEActive ? KTimestamp.FromUtcDateTime(timestamp) : KTimestamp.UtcNow;

            // Example: the words 5, 5, 7 produce values for 5 and 7, and the call for the second 5
            // returns false.
            if (data == LastData)
            {
                Logger.DebugFormat("Dropped duplicate AlarmData: BlockID: {0}, Data: {1}, Dev-TS: {2}, TS: {3}", ID, data, new KTimestamp(timestamp), TS);
                return false;
            }

            bool bChanged = false;

            Logger.DebugFormat("New AlarmData: BlockID: {0}, Data: {1}, Dev-TS: {2}, TS: {3}", ID, data, new KTimestamp(timestamp), TS);

            LastData = data;
            bChanged = true;

            if (bChanged)
            {
                Values.KScalarValue svNew = new Values.KScalarValue();
                svNew.SystemInputBlockID = ID;
                svNew.Timestamp = TS;
                svNew.NumericValue = data;
                svNew.ValueCode = Values.EValueCode.OPCGood;

                Logger.InfoFormat("Adding AlarmData: BlockID: {0}, Value: {1}", ID, svNew.DumpString());
                ProcessValue(svNew);

                if (PrimaryID != null && PrimaryID.ID > 0)
                {
                    // If the ID is unknown or the block is not a PrimaryInputBlock, the cast
                    // yields null and no flag is set.
                    PrimaryInputBlock primary = CmmApplication.Instance.SystemInputs.InputBlockByID(PrimaryID.ID) as PrimaryInputBlock;
                    if (primary != null)
                        primary.PriorityFlag = true;
                }
            }

            return bChanged;
        }

        [XmlIgnore]
        public override string LoggerPrefix { get { return "AIB"; } }
    }
}
