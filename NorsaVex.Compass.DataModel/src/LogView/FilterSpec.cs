/*
 * Holds one server's log view filter and stores it through custom serialization. The filter is
 * made of a Filters object from the log view service definitions, a server/database selection,
 * time bounds and a server name. Both constructors run Initialize, so every instance starts from
 * the same defaults before any stored values are applied. GetObjectData writes each field under a
 * string key and the protected constructor reads the same keys back, so the two key lists must
 * stay in step.
 */
namespace NorsaVex.Compass.LogView
{
    using System;
    using System.Runtime.Serialization;
    using NorsaVex.Compass.DataModel;
    using NorsaVex.Compass.WebServiceDef.LogViewService;
    using NorsaVex.Compass.WebServiceDef.PlotServer;
    using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
    using MachineState = NorsaVex.Compass.WebServiceDef.LogViewService.MachineState;

    [Serializable]
    public class FilterSpec : ISerializable
    {
        public FilterSpec()
        {
            Initialize();
        }

        /// <summary>
        /// Sets the defaults. Database, machine state and measurement name arrays start empty, and
        /// the node category flags (online, offline, computed, cmm and the rest) start false.
        /// unackOrActive starts true, and alarm kind, active alarm and acknowledge start at their
        /// ALL values. The FilterTime and FilterBackTime objects and an empty Server are also
        /// created, so none of these properties starts out null.
        /// </summary>
        private void Initialize()
        {
            // The three unidbchar holders have to exist here, because later lines and the
            // deserializing constructor assign to their unichar fields.
            this.SoapFilterSpec = 
                new Filters
                    {
                        nodeName = new unidbchar(),
                        user = new unidbchar(),
                        note = new unidbchar(),
                    };

            var defaultMachineStates = new MachineState[0];

            var defaultMeasureNames = new MeasName[0];

            this.SoapFilterSpec.databaseNames = new string[0];


            this.ServerDatabaseList = new SelectionList();
            this.SoapFilterSpec.nodeName.unichar = string.Empty;
            this.SoapFilterSpec.relayExtra = false;
            this.SoapFilterSpec.machineStates = defaultMachineStates;
            this.SoapFilterSpec.onlineContinuous = false;
            this.SoapFilterSpec.onlineIntermittent = false;
            this.SoapFilterSpec.offline = false;
            this.SoapFilterSpec.computed = false;
            this.SoapFilterSpec.simsPrim = false;
            this.SoapFilterSpec.cmm = false;
            this.SoapFilterSpec.primary = false;
            this.SoapFilterSpec.vimPrim = false;
            this.SoapFilterSpec.vimCmm = false;
            this.SoapFilterSpec.measNames = defaultMeasureNames;
            this.SoapFilterSpec.unackOrActive = true;
            this.SoapFilterSpec.alarmKind = AlarmKind.ALARM_KIND_ALL;
            this.SoapFilterSpec.alarmCode = AlarmCode.NUMBER_OF_LOGVIEW_ALARMS;
            this.SoapFilterSpec.activeAlarm = ActiveAlarm.ACTIVE_ALARM_ALL;
            this.SoapFilterSpec.acknowledge = Acknowledge.ACKNOWLEDGE_ALL;
            this.SoapFilterSpec.user.unichar = string.Empty;

            this.SoapFilterSpec.timeSpec = new TimeSpec();
            // timeSpec is not among the serialized keys, so a deserialized instance also keeps
            // these -1.0 values.
            this.SoapFilterSpec.timeSpec.lowerSearchTime = -1.0;
            this.SoapFilterSpec.timeSpec.upperSearchTime = -1.0;
            this.SoapFilterSpec.timeSpec.backInTime = -1.0;
            // These wrapper objects are what gets stored for the time bounds, separately from
            // timeSpec.
            this.LowerSearchTime = new FilterTime();
            this.UpperSearchTime = new FilterTime();
            this.BackInTime = new FilterBackTime();
            this.Server = string.Empty;
        }

        public SelectionList ServerDatabaseList { get; set; }

        public Filters SoapFilterSpec { get; set; }

        public FilterTime LowerSearchTime { get; set; }

        public FilterTime UpperSearchTime { get; set; }

        public FilterBackTime BackInTime { get; set; }

        public string Server { get; set; }

        /// <summary>
        /// Rebuilds an instance from a stream written by GetObjectData. Initialize runs first so
        /// that the text holders exist, and so that fields absent from the stream (note,
        /// databaseNames, timeSpec) keep their defaults. Every key read here must be present:
        /// SerializationInfo throws a SerializationException for a missing key, so a stream
        /// without, say, "simsPrim" cannot be loaded.
        /// </summary>
        protected FilterSpec(SerializationInfo info, StreamingContext context)
        {
            Initialize();

            // Keys are case-sensitive and must match GetObjectData exactly. For example,
            // "lowerSearchTime" starts lowercase while "ServerDatabaseList" and "Server" are
            // capitalised.
            this.SoapFilterSpec.nodeName.unichar = info.GetString("nodeName");
            this.SoapFilterSpec.relayExtra = info.GetBoolean("relayExtra");
            // Arrays and enums come back through GetValue with an explicit type and a cast.
            // Booleans and strings use the typed getters.
            this.SoapFilterSpec.machineStates = (MachineState[])info.GetValue("machineStates", typeof(MachineState[]));
            this.SoapFilterSpec.onlineContinuous = info.GetBoolean("onlineContinuous");
            this.SoapFilterSpec.onlineIntermittent = info.GetBoolean("onlineIntermittent");
            this.SoapFilterSpec.offline = info.GetBoolean("offline");
            this.SoapFilterSpec.computed = info.GetBoolean("computed");
            this.SoapFilterSpec.undefined = info.GetBoolean("undefined");
            this.SoapFilterSpec.measNames = (MeasName[])info.GetValue("measNames", typeof(MeasName[]));
            this.SoapFilterSpec.alarmKind = (AlarmKind)info.GetValue("alarmKind", typeof(AlarmKind));
            this.SoapFilterSpec.alarmCode = (AlarmCode)info.GetValue("alarmCode", typeof(AlarmCode));
            this.SoapFilterSpec.unackOrActive = info.GetBoolean("unackOrActive");
            this.SoapFilterSpec.activeAlarm = (ActiveAlarm)info.GetValue("activeAlarm", typeof(ActiveAlarm));
            this.SoapFilterSpec.acknowledge = (Acknowledge)info.GetValue("acknowledge", typeof(Acknowledge));
            this.SoapFilterSpec.user.unichar = info.GetString("user");
            this.SoapFilterSpec.@lock = info.GetBoolean("lock");
            this.SoapFilterSpec.sound = info.GetBoolean("sound");
            this.ServerDatabaseList =
                (SelectionList)info.GetValue("ServerDatabaseList", typeof(SelectionList));

            this.LowerSearchTime =
                (FilterTime)info.GetValue("lowerSearchTime", typeof(FilterTime));
            this.UpperSearchTime =
                (FilterTime)info.GetValue("upperSearchTime", typeof(FilterTime));
            this.BackInTime =
                (FilterBackTime)info.GetValue("backInTime", typeof(FilterBackTime));

            this.SoapFilterSpec.simsPrim = info.GetBoolean("simsPrim");
            this.SoapFilterSpec.cmm = info.GetBoolean("cmm");
            this.SoapFilterSpec.primary = info.GetBoolean("primary");
            this.SoapFilterSpec.vimPrim = info.GetBoolean("vimPrim");
            this.SoapFilterSpec.vimCmm = info.GetBoolean("vimCmm");
            this.Server = info.GetString("Server");
        }

        /// <summary>
        /// Writes every stored field under the key the protected constructor reads, plus the
        /// preference version. With SerializationInfo only the key names matter, not the order of
        /// the AddValue calls.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Skapar ett attribut som Visar att objektet är från en senare Preferensversion(se Serialisering)
            info.AddValue("preferenceVersion", this.preferenceVersion);

            info.AddValue("nodeName", this.SoapFilterSpec.nodeName.unichar);
            info.AddValue("relayExtra", this.SoapFilterSpec.relayExtra);
            info.AddValue("machineStates", this.SoapFilterSpec.machineStates);
            info.AddValue("onlineContinuous", this.SoapFilterSpec.onlineContinuous);
            info.AddValue("onlineIntermittent", this.SoapFilterSpec.onlineIntermittent);
            info.AddValue("offline", this.SoapFilterSpec.offline);
            info.AddValue("computed", this.SoapFilterSpec.computed);
            info.AddValue("simsPrim", this.SoapFilterSpec.simsPrim);
            info.AddValue("cmm", this.SoapFilterSpec.cmm);
            info.AddValue("primary", this.SoapFilterSpec.primary);
            info.AddValue("vimPrim", this.SoapFilterSpec.vimPrim);
            info.AddValue("vimCmm", this.SoapFilterSpec.vimCmm);
            info.AddValue("undefined", this.SoapFilterSpec.undefined);
            info.AddValue("measNames", this.SoapFilterSpec.measNames);
            info.AddValue("alarmKind", this.SoapFilterSpec.alarmKind);
            info.AddValue("alarmCode", this.SoapFilterSpec.alarmCode);
            info.AddValue("unackOrActive", this.SoapFilterSpec.unackOrActive);
            info.AddValue("activeAlarm", this.SoapFilterSpec.activeAlarm);
            info.AddValue("acknowledge", this.SoapFilterSpec.acknowledge);
            info.AddValue("user", this.SoapFilterSpec.user.unichar);
            info.AddValue("lock", this.SoapFilterSpec.@lock);
            info.AddValue("sound", this.SoapFilterSpec.sound);
            info.AddValue("ServerDatabaseList", this.ServerDatabaseList);
            info.AddValue("lowerSearchTime", this.LowerSearchTime);
            info.AddValue("upperSearchTime", this.UpperSearchTime);
            info.AddValue("backInTime", this.BackInTime);
            info.AddValue("Server", this.Server);
        }

        /// <summary>
        /// Returns 0 when no user preference service is registered, otherwise that service's
        /// current preference version.
        /// </summary>
        private int preferenceVersion 
        {
            get
            {
                if (DataModelSubsystem.UserPreferenceService == null)
                {
                    return 0;
                }

                return DataModelSubsystem.UserPreferenceService.CurrentPreferenceVersion;
            }
        }
    }
}
