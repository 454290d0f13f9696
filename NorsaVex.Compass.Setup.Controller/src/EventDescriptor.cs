/*
 * Holds the fixed facts for one device event code: its text, the block name used to find its
 * source, and whether the source comes from a probe or socket reference instead of that block
 * name.
 */
namespace NorsaVex.Compass.Setup.Controller
{
    internal class EventDescriptor
    {
        public EventDescriptor(uint eventCode, string eventDescription, string blockName, bool isSocketNumber, SourceReference sourceRef)
        {
            EventCode = eventCode;
            EventDescription = eventDescription;
            BlockName = blockName;
            IsSocketNumber = isSocketNumber;
            SourceRef = sourceRef;
        }

        /// <summary>
        /// Shorthand for events located by block name: the socket flag is false and the reference
        /// is Unknown, so EventParser searches parameters by block name.
        /// </summary>
        public EventDescriptor(uint eventCode, string eventDescription, string sourceName)
            : this(eventCode, eventDescription, sourceName, false, SourceReference.Unknown)
        {
        }

        public uint EventCode{get; private set;}
        public string EventDescription { get; private set; }
        public string BlockName { get; private set; }
        public bool IsSocketNumber { get; private set; }
        public SourceReference SourceRef { get; private set; }
    }
}
