/*
 * Record for one parsed logbook line, set once by its constructor: EventParser.ParseItem supplies
 * the caller's index, local timestamp, source name, alarm group and message.
 */
using System;

namespace NorsaVex.Compass.Setup.Controller
{
    internal class LogBookItem
    {
        public LogBookItem(uint index, DateTime dateTime, string source, uint groupInfo, string description)
        {
            Index = index;
            DateTime = dateTime;
            Source = source;
            GroupInfo = groupInfo;
            Description = description;
        }

        /// <summary>
        /// Uniquely identifies an Entry in the LogBook.
        /// </summary>
        public uint Index { get; private set; }
        public DateTime DateTime { get; private set; }
        public string Source { get; private set; }
        /// <summary>
        /// Three-bit group from the identifier with 6 and 7 folded to 0, so 0–5.
        /// </summary>
        public uint GroupInfo { get; private set; }
        public string Description { get; private set; }
    }
}
