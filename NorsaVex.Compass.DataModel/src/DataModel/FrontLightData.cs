/*
 * Works out the danger light of a front light node from its OPC alarm value, building on the state
 * that TrafficData gives. When an alarm is attached and holds a valid, updated value,
 * getinternalalarmvalue gives a code that GetLightState turns into DangerAlarmEx; invalid values
 * are always skipped. Whenever an alarm is present, SystemAlarmEx follows blue() and the node is
 * enabled. Only DangerAlarmEx is set here, unlike FrontDangerAlertData, which also sets
 * AlertAlarmEx.
 */
using System;
using NorsaVex.Compass.WebServiceDef;

namespace NorsaVex.Compass.DataModel
{
    public class FrontLightData : TrafficData
    {


        public FrontLightData(OPCAlarmTag tag, OPCAlarmValueEx alarm)
            : base(tag, alarm)
        {

        }


        public override NodeStateEx TrafficInfo
        {
            get
            {
                NodeStateEx ret = base.TrafficInfo;

                if (alarm != null)
                {
                    if (alarm.Value != null)
                    {
                        if (alarm.Value.Updated)
                        {
                            MeasurementValue newValue = new MeasurementValue(Convert.ToSingle(alarm.Value.Value));
                            if (!newValue.Invalid)
                            {
                                ret.DangerAlarmEx = GetLightState(getinternalalarmvalue(newValue));
                            }
                        }
                    }
                    if (blue())
                    {
                        ret.SystemAlarmEx = TrafficLightInfo.LightState.On;
                    }
                    else
                    {
                        ret.SystemAlarmEx = TrafficLightInfo.LightState.Off;
                    }
                    ret.enable = true;
                }

                return ret;
            }

        }
        /// <summary>
        /// Maps 0 to Off, 1 to Blink and 2 to On. Every other code, 3 included, falls back to Off,
        /// so this class never shows Undefined.
        /// </summary>
        TrafficLightInfo.LightState GetLightState(int val)
        {
            switch (val)
            {
                case 0:
                    return TrafficLightInfo.LightState.Off;
                case 1:
                    return TrafficLightInfo.LightState.Blink;
                case 2:
                    return TrafficLightInfo.LightState.On;
                default:
                    return TrafficLightInfo.LightState.Off;

            }
        }

    }
}
