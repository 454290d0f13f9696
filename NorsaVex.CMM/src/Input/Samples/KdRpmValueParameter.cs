/*
 * Holds the trigger settings of a speed input and decides, for each reading, whether a measurement
 * is due. CheckRpmVal returns true on a periodic logging tick, or when the reading has moved at
 * least DeltaSpeed from old_rpm; in that case it also snaps old_rpm to the nearest DeltaSpeed
 * step. CheckRpmEvent runs the same distance test against that stored step without moving it, and
 * also needs EnableTrigger and a reading of at least LowerSpeed.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using NorsaVex.CMM.Processing;
using NorsaVex.CMM.Common;

namespace NorsaVex.CMM.Input.Samples
{
    public class RpmIDItem
    {
        [XmlAttribute]
        public int ID = -1;
    }

    [XmlInclude(typeof (KdRpmValueParameter))]
    public class KdRpmValueParameter : KBaseValueParameter
    {
        public KSignalChannel TriggerChannel;
        public double TriggerMultiplier = 1.0;
        public double TriggerDivider = 1.0;
        public double TriggerDelay;
        public double LowerSpeed = 1.0;
        public double DeltaSpeed = 20;
        public double RpmDeadband = 10;
        public int DeviceUpdateRate = 100;
        public int LoggingInterval = 1000;
        [XmlElement("Factor")]
        public double ResultMultiplier = 60;

        private dRpmEnableTrigger enable_trigger = dRpmEnableTrigger.Yes;

        [XmlArray("TriggeredMeasurements")]
        [XmlArrayItem("InputBlock", typeof(RpmIDItem))]
        public List<RpmIDItem> Blocks { get; set; }

        /// <summary>
        /// Both start far below any real reading, so that the first reading passes the DeltaSpeed
        /// test.
        /// </summary>
        public double old_rpm = -1000000.0;
        public double old_rpm_event = -1000000.0;

        private NorsaVex.CMM.Common.KLogger Logger = NorsaVex.CMM.Common.KLogger.DefaultLogger;
        private int log_count = 0;

        public KdRpmValueParameter()
        {
            Blocks = new List<RpmIDItem>();
            Logger = NorsaVex.CMM.Common.KLogger.GetLogger(this, "dRPM");
        }


        private dRpmEnableTrigger EnableTrigger
        {
            get { return enable_trigger; }
            set { enable_trigger = value; }
        }

        public bool CheckRpmVal(double val)
        {
            bool result = false;


            // log_count grows by DeviceUpdateRate on each call and is reset once it exceeds
            // LoggingInterval. With 100 and 1000 it reads 0 on call 1 and 1100 after call 11, then
            // is reset to 0 on call 12, so every 11th call returns true even without a speed
            // change.
            if (log_count > LoggingInterval)
            {
                log_count = 0;
            }
            if (log_count == 0)
            {
                result = true;
            }
            log_count += DeviceUpdateRate;

            if (Math.Abs(val - old_rpm) >= DeltaSpeed)
            {
                // Snap old_rpm to the nearer multiple of DeltaSpeed, with ties going up: 127 with
                // DeltaSpeed 20 gives high 140 and low 120, so old_rpm becomes 120, while 130
                // gives 140.
                double high = Math.Ceiling(val / DeltaSpeed) * DeltaSpeed;
                double low  = Math.Floor(val / DeltaSpeed) * DeltaSpeed;
                double highDiff = Math.Abs(val - high);
                double lowDiff = Math.Abs(val - low);

                if (highDiff > lowDiff)
                {
                    old_rpm = low;
                }
                else
                {
                    old_rpm = high;
                }
                Logger.InfoFormat("CheckRpmVal: Exec Val= {0}, old = {1}, ", high, old_rpm);

                result = true;
            }
            return result;
        }

        public bool CheckRpmEvent(double val)
        {
            bool result = false;

            // Only CheckRpmVal moves old_rpm, so this answer depends on the step it last stored.
            if (Math.Abs(val - old_rpm) >= DeltaSpeed)
            {
                result = true;
            }

            if (EnableTrigger == dRpmEnableTrigger.No)
            {
                result = false;
            }

            // Readings below LowerSpeed never trigger, whatever the distance.
            if (val < LowerSpeed)
            {
                result = false;
            }

            return result;
        }
    }
}
