using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.TreeInternals;
using NorsaVex.Compass.WebServiceDef.LogViewService;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

namespace NorsaVex.Compass.DataModel
{
    /// <summary>
    /// Holds information about one alarm.
    /// </summary>
    public class Alarm
    {
        /// <summary>
        /// Presents an alarm item from the server as a tree element id; server, database and
        /// machine state come from the node key made out of its key.
        /// </summary>
        private class Id : ITreeElementId
        {
            private AlarmItem itemFromServer;
            private NodeKey key;

            public Id(AlarmItem itemFromServer)
            {
                this.itemFromServer = itemFromServer;
                key = new NodeKey(itemFromServer.key);
            }

            public string Server
            {
                get { return key.Server; }
            }

            public string Database
            {
                get { return key.Database; }
            }

            public string NodeName
            {
                get { return itemFromServer.nodeName.unichar; }
            }

            public string MachineStateName
            {
                get { return NorsaVex.Compass.DataModel.MachineState.Instance.AsString(key.MachineState, Server); }
            }

            /// <summary>
            /// Alarm nodes always report false here.
            /// </summary>
            public bool Is6000Node
            {
                get { return false; }
            }

            public MeasurementId Measurement
            {
                get
                {
                    // The node line is always SPE for alarms.
                    return new MeasurementId(key.SetupNo, NorsaVex.Compass.DataModel.MachineState.Instance.AsEnum(key.MachineState), itemFromServer.measName, itemFromServer.monExt, itemFromServer.continuous, NodeLine.SPE);
                }
            }
        }

        private AlarmItem serverItem;
        private Id treeElementId;
        internal Alarm(AlarmItem item)
        {
            serverItem = item;
            this.treeElementId = new Id(item);
        }

        /// <summary>
        /// Gets the running number of the alarm.
        /// </summary>
        public int No
        {
            get { return serverItem.alarmNo; }
        }

        /// <summary>
        /// Gets the kind of the alarm.
        /// </summary>
        public AlarmKind Kind
        {
            get { return serverItem.alarmKind; }
        }

        /// <summary>
        /// Gets the code identifying the alarm.
        /// </summary>
        public AlarmCode Code
        {
            get { return serverItem.alarmCode; }
        }

        /// <summary>
        /// Gets the violation level of the alarm.
        /// </summary>
        public int Violated
        {
            get { return serverItem.violated; }
        }

        /// <summary>
        /// Gets the time when the alarm occurred.
        /// </summary>
        public System.DateTime Time
        {
            // Alarm times come from the server as Unix time.
            get { return UnixTime.ToDateTime(serverItem.alarmTime); }
        }

        /// <summary>
        /// Gets whether the alarm has been acknowledged.
        /// </summary>
        public bool AcknowledgeTimeValid
        {
            // A negative acknowledge time means the alarm has not been acknowledged yet.
            get { return serverItem.acknowledgeTime >= 0; }
        }

        /// <summary>
        /// Gets the time when the alarm was acknowledged. This makes sense only if AcknowledgeTimeValid == true
        /// </summary>
        public System.DateTime AcknowledgeTime
        {
            get { return UnixTime.ToDateTime(serverItem.acknowledgeTime); }
        }

        /// <summary>
        /// Gets whether the alarm is currently active.
        /// </summary>
        public bool Active
        {
            get { return serverItem.alarmActive; }
        }

        /// <summary>
        /// Gets the name of the node on which the alarm occurred.
        /// </summary>
        public string NodeName
        {
            get { return TreeElementId.NodeName; }
        }

        /// <summary>
        /// Gets the name of the server on which the alarm occurred.
        /// </summary>
        public string ServerName
        {
            get { return TreeElementId.Server; }
        }

        /// <summary>
        /// Gets the name of the database on which the alarm occurred.
        /// </summary>
        public string DatabaseName
        {
            get { return TreeElementId.Database; }
        }

        /// <summary>
        /// Gets the name of the machine state on which the alarm occurred.
        /// </summary>
        public string MachineState
        {
            get
            {
                // An empty machine state name is shown as "-".
                if (TreeElementId.MachineStateName == string.Empty)
                    return "-";
                else
                    return TreeElementId.MachineStateName;
            }
        }

        /// <summary>
        /// Gets the name of the measurement.
        /// If a unit is available it will be appended.
        /// </summary>
        public string MeasurementName
        {
            get
            {
                // The unit is appended in brackets only when it is neither null nor empty, for
                // example "M1 (mm/s)".
                if ((serverItem.compPhysPar.unichar != null) && (serverItem.compPhysPar.unichar != ""))
                    return TreeElementId.Measurement.ToString() + " (" + serverItem.compPhysPar.unichar + ")";
                else
                    return TreeElementId.Measurement.ToString();
            }
        }

        /// <summary>
        /// The element corresponding to this alarm, so it can be opened in the plot window
        /// </summary>
        public ITreeElement Element
        {
            get
            {
                // A new element is created on every read; callers get a new object each time.
                var elementCreator = new ElementCreator();
                return elementCreator.CreateElementFromAlarmNode(serverItem);
            }
        }

        /// <summary>
        /// This alarm represented through the ITreeElementId interface
        /// </summary>
        public ITreeElementId TreeElementId
        {
            get { return treeElementId; }
        }

        /// <summary>
        /// Tests whether this Alarm is equal to another Alarm by comparing number and database name
        /// </summary>
        /// <param name="compareThis">Alarm to compare to</param>
        /// <returns>True if both alarms have the same number and database name.</returns>
        public bool Equals(Alarm compareThis)
        {
            return No == compareThis.No && DatabaseName == compareThis.DatabaseName;
        }
    }
}
