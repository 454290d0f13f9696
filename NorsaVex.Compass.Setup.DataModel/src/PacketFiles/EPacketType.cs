namespace NorsaVex.Compass.Setup.DataModel.PacketFiles
{
    /// <summary>
    /// Packet file type enumeration. None represents user-defined packet, Status a read-only 
    /// status packet, and Value a read-write value packet.
    /// </summary>
    public enum EPacketType
    {
        /// <summary>
        /// The default value 0 is None, the user-defined packet. An uninitialised field therefore
        /// reads as user-defined.
        /// </summary>
        None,
        Status,
        Value,
    }
}
