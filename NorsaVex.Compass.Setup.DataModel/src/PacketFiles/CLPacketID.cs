using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.DataModel.PacketFiles
{
    /// <summary>
    /// Populates a parameter with its <c>PacketID</c>, which contains the type and position of a signal.
    /// <remarks>There's hardly any way to set the properties. Use the object with caution.</remarks>
    /// </summary>
    public class CLPacketID
    {
        /// <summary>
        /// Constructs an empty <see cref="CLPacketID"/>.
        /// </summary>
        public CLPacketID()
        {
        }

        /// <summary>
        /// Constructs ths CLPacketID.
        /// </summary>
        /// <param name="opcTag">OPCTag validated</param>
        /// <param name="packetType">SyncValue, (SyncBWV, SyncEW)/History, Value, Status</param>
        /// <param name="packetPosition">0 : 127 position of 43 groups of 128 bytes</param>
        public CLPacketID(string opcTag, EPacketType packetType, int packetPosition)
        {
            // The tag, type and position are only set by constructors, CopyFrom and
            // ReadFromXmlClass. There are no public setters.
            _OPCTag = opcTag;
            _PacketType = packetType;
            _PacketPosition = packetPosition;
        }

        /// <summary>
        /// This instance has no tag, so ToString leaves out the "tag-&gt;" prefix.
        /// </summary>
        public CLPacketID(EPacketType packetType, int packetPosition)
        {
            _OPCTag = null;
            _PacketType = packetType;
            _PacketPosition = packetPosition;
        }

        /// <summary>
        /// Copy all properties from <c>source</c>.
        /// </summary>
        /// <param name="source"></param>
        public void CopyFrom(CLPacketID source)
        {
            _OPCTag = source._OPCTag;
            _PacketType = source._PacketType;
            _PacketPosition = source._PacketPosition;
        }
        #region properties

        protected string _OPCTag;
        public string OPCTag
        {
            get { return _OPCTag; }
        }

        protected EPacketType _PacketType;
        public EPacketType PacketType
        {
            get { return _PacketType; }
        }

        /// <summary>
        /// -1 marks an unset position. SaveToXml uses it to decide whether to write anything.
        /// </summary>
        protected int _PacketPosition = -1;
        public int PacketPosition
        { 
            get {
                return _PacketPosition;
            }
        }
        #endregion

        /// <summary>
        /// Load a presaved CLPacketID from the xml file into an empty CLPacketID.
        /// </summary>
        /// <param name="xmlElement"></param>
        public void ReadFromXmlClass( XTPacketID xmlElement)
        {
            if (xmlElement != null)
            {
                try
                {
                    // The value is parsed from its string form, so an XML value with no matching
                    // EPacketType member falls back to None instead of throwing.
                    _PacketType = (EPacketType)System.Enum.Parse(typeof(EPacketType), xmlElement.Type.ToString());
                }
                catch (System.Exception ex)
                {
                    ErrorHandler.GetInstance().Debug("OPCTag::ReadFromXmlClass", ex);
                    _PacketType = EPacketType.None;
                }
                // The position is copied even when the type parse failed.
                _PacketPosition = xmlElement.Position;
            }
        }

        /// <summary>
        /// Saves the properties: <see cref="PacketType"/> and <see cref="PacketPosition"/>
        /// to the xml file
        /// </summary>
        /// <param name="element"></param>
        public void SaveToXml( CLXmlElement element)
        {
            // The element is written if either the type or the position is set. A default
            // instance, with type None and position -1, writes no attributes.
            if (PacketType != EPacketType.None || PacketPosition >= 0)
            {
                element.AppendAttribute("Type", _PacketType.ToString());
                element.AppendAttribute("Position", _PacketPosition.ToString());
            }
        }
        /// <summary>
        /// A compositum of <see cref="OPCTag"/> -> <see cref="PacketType"/> @ <see cref="PacketPosition"/>.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return string.Format("{0}{1}@{2}",
                OPCTag != null ? OPCTag + "->" : "",
                PacketType, PacketPosition);
        }

    }
}
