using System.Collections;

namespace NorsaVex.Compass.Setup.DataModel.PacketFiles
{
    public class CLPacketFile
    {
        #region Local Fields
        protected string _ApplicationID;
        protected string _Rackbench;
        /// <summary>
        /// Keyed by OPC tag. The indexer returns null for unknown tags and does not throw.
        /// </summary>
        protected Hashtable _PacketIDs = new Hashtable(); // O(1) access
        #endregion

        public CLPacketFile()
        {
        }

        public CLPacketFile(string applicationID, string rackbench)
        {
            _ApplicationID = applicationID;
            _Rackbench = rackbench;
        }

        #region Properties

        public string ApplicationID
        {
            get { return _ApplicationID; }
        }

        public string Rackbench
        {
            get { return _Rackbench; }
        }

        #endregion

        /// <summary>
        /// Add the application name and rackbench name seperated by "at" (similar to an Email-Address)
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return string.Format("{0}@{1}",
                ApplicationID,
                Rackbench);
        }

        /// <summary>
        /// Finds the <see cref="CLPacketID"/> for a given opcTag.
        /// </summary>
        /// <param name="opcTag"></param>
        /// <returns></returns>
        public CLPacketID this[string opcTag] { get { 
            return _PacketIDs[opcTag] as CLPacketID; 
        }}

        /// <summary>
        /// Add an entry from the packet file 'line by line'
        /// </summary>
        /// <param name="opcTag"></param>
        /// <param name="packetType"></param>
        /// <param name="packetPosition"></param>
        public CLPacketID AddPacketID( string opcTag, EPacketType packetType, int packetPosition)
        {
            // The first entry wins. A later line with the same tag is ignored and the existing
            // entry is returned.
            if ( _PacketIDs[ opcTag] == null)
                _PacketIDs.Add(opcTag, new CLPacketID( opcTag, packetType, packetPosition));
            return _PacketIDs[ opcTag] as CLPacketID;
        }
    }
}
