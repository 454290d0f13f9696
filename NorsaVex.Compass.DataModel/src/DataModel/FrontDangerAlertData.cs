/*
 * Works out the light states of a front danger and alert node from its OPC alarm value, building
 * on the state that TrafficData gives. The TrafficInfo getter starts from base.TrafficInfo. When
 * an alarm is attached and its value has been updated, the value becomes a float and then a
 * MeasurementValue. getinternalalarmvalue maps that to a code from 0 to 3, which sets
 * DangerAlarmEx and AlertAlarmEx together. While an alarm is present, SystemAlarmEx follows blue()
 * and the node is enabled; without an alarm the base state comes back unchanged.
 */
using System;
using NorsaVex.Compass.WebServiceDef;

namespace NorsaVex.Compass.DataModel
{
    public class FrontDangerAlertData : TrafficData
    {


        public FrontDangerAlertData(OPCAlarmTag tag, OPCAlarmValueEx alarm)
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
                            // Convert.ToSingle throws if the raw value cannot be converted to a
                            // float, and nothing here catches it.
                            MeasurementValue newValue = new MeasurementValue(Convert.ToSingle(alarm.Value.Value));
                            // An invalid measurement is still mapped when blue() is true;
                            // otherwise the danger and alert states keep what base.TrafficInfo
                            // set.
                            if (!newValue.Invalid || blue())
                            {
                                int internalval = getinternalalarmvalue(newValue);
                                // Both lights always get the same state: for example, code 2 sets
                                // both to On and code 3 sets both to Undefined. Codes outside 0 to
                                // 3 leave them untouched.
                                switch (internalval)
                                {
                                    case 0:
                                        ret.DangerAlarmEx = ret.AlertAlarmEx = TrafficLightInfo.LightState.Off;
                                        break;
                                    case 1:
                                        ret.DangerAlarmEx = ret.AlertAlarmEx = TrafficLightInfo.LightState.Blink;
                                        break;
                                    case 2:
                                        ret.DangerAlarmEx = ret.AlertAlarmEx = TrafficLightInfo.LightState.On;
                                        break;
                                    case 3:
                                        ret.DangerAlarmEx = ret.AlertAlarmEx = TrafficLightInfo.LightState.Undefined;
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                    }
                    // This runs on every read while an alarm is attached, whether or not the value
                    // was updated.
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
    }
}
