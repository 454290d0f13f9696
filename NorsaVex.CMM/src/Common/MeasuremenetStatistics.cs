/*
 * Holds counters and timestamps for one measurement run as public fields that both
 * DataContractSerializer and XmlSerializer can write. ProcessingTime is left out of both formats,
 * and EntryLog is written only by XmlSerializer.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.Diagnostics;

namespace NorsaVex.CMM.Common
{
    /// <summary>
    /// Handles runtime statistics collected during measurements.
    /// </summary>
    [DataContract()]
    public class MeasuremenetStatistics
    {
        #region Conditions
        [DataMember()]
        public DateTime Started;

        [DataMember()]
        public DateTime Stopped;

        [DataMember()]
        public string Name;
        #endregion Conditions

        #region PartResults
        [DataMember()]
        public ulong Starts;

        [DataMember()]
        public ulong NumberOfResults;

        [DataMember()]
        public ulong NumberOfAcceptedResults;

        [DataMember()]
        public ulong NumberOfRejectedResults;
        #endregion PartResults

        #region PartRuntimes
        [DataMember()]
        public ulong Duration;

        [DataMember()]
        public ulong AcceptedDuration;
        #endregion PartRuntimes

        #region PartCauses
        [DataMember()]
        public ulong AmplitudeTrigger;

        [DataMember()]
        public ulong SpeedTrigger;

        [DataMember()]
        public ulong IntervalTrigger;

        [DataMember()]
        public ulong MoDTrigger;
        #endregion PartCauses

        #region Internal
        /// <summary>
        /// Excluded from XML by XmlIgnore, and from the data contract because it has no DataMember
        /// attribute.
        /// </summary>
        [XmlIgnore()]
        public Stopwatch ProcessingTime;

        [IgnoreDataMember()]
        [XmlArray()]
        public List<string> EntryLog;
        #endregion Internal

        #region Member function [ctor]
        /// <summary>
        /// Only EntryLog is created here, and ProcessingTime stays null until it is assigned.
        /// DataContractSerializer does not run constructors, so an instance it deserializes has a
        /// null EntryLog.
        /// </summary>
        public MeasuremenetStatistics()
            : base()
        {
            EntryLog = new List<string>();
        }
        #endregion Member function [ctor]
    }
}
