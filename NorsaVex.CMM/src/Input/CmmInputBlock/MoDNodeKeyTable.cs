/*
 * Maps OPC node keys and machine keys, read from XML, to input block IDs. Configure shortens every
 * stored key by dropping everything before its first slash. FindInputBlocks shortens the command
 * the same way, so matching compares only the path from the first slash onward. Configure has to
 * run before lookups, or the stored keys keep their prefix and may not match.
 */
using System.Xml.Serialization;
using System.Collections;
using System.Collections.Generic;
using NorsaVex.CMM.Common;

namespace NorsaVex.CMM.Input.CmmInputBlock
{
    /// <summary>
    /// One row of the table, serialized as XML attributes; its ID can be found through either key.
    /// </summary>
    public class NodeKeyItem
    {
        [XmlAttributeAttribute]
        public int ItemID { get; set; }

        [XmlAttributeAttribute]
        public string NodeKey { get; set; }

        [XmlAttributeAttribute]
        public string MachineKey { get; set; }
    }

    [XmlRoot("MoDNodeKeyTable", Namespace="", IsNullable=false)]
    public class MoDNodeKeyTable : CmmBaseBlock
    {
        #region Logger implementation
        [XmlIgnore]
        public override string LoggerPrefix { get { return "MKT"; } }
        [XmlIgnore]
        public override int LoggerIndex {get { return -1; } }
        #endregion Logger implementation

        /// <summary>
        /// Starts as an empty array, so XML without any NodeKeyItem elements gives an empty table.
        /// The setter can still assign null, which both loops check for.
        /// </summary>
        private NodeKeyItem[] nodeKeyItem = new NodeKeyItem[0];
		[XmlElement("NodeKeyItem")]
		public NodeKeyItem[] NodeKeyItem
		{
			get { return nodeKeyItem;}
			set { nodeKeyItem = value;}
		}

		/// <summary>
		/// Defaults to 1000 when the XML has no PollInterval attribute.
		/// </summary>
		private int pollInterval = 1000;
		[XmlAttributeAttribute]
		public int PollInterval
		{
			get { return pollInterval; }
			set { pollInterval = value; }
		}

        public override bool Configure(ILoggable owner)
        {
            if(!base.Configure(owner))
                return false;
            Configured = true;
            if (this.NodeKeyItem != null)
            {
	            foreach (NodeKeyItem item in this.NodeKeyItem)
		            {
		            // A null key stays null and never equals a non-null command in
		            // FindInputBlocks.
		            if (item.NodeKey != null)
		                item.NodeKey = StripServerName(item.NodeKey);
		            if (item.MachineKey != null)
		                item.MachineKey = StripServerName(item.MachineKey);
		            }
            }
            Logger.DebugFormat("Successfully configured");
            return true;
		}
		
		public IEnumerable<int> FindInputBlocks(string command)
		{
		    command = StripServerName(command);
            if (this.NodeKeyItem != null)
            {
	            foreach (NodeKeyItem item in this.NodeKeyItem)
		            {
                    // Several rows can match. Their IDs are yielded lazily in table order, so an
                    // ID appears more than once when rows repeat it.
                    if (item.NodeKey == command || item.MachineKey == command)
                            {	
							yield return item.ItemID;
                            }
                    }
                }
		}
		
		/// <summary>
		/// Only the node itself is relevant, so eliminate everything before "/"
		/// </summary>
		/// <param name="nodekey">Source</param>
		/// <returns>Stripped nodekey</returns>
		private string StripServerName(string nodekey)
		{
			// For example, "Srv/Area/Tag" becomes "/Area/Tag", keeping the slash, and a key
			// without a slash is returned unchanged. Stripping again is harmless, because the
			// index is then 0 and nothing is removed.
			int Start = nodekey.IndexOf("/");
			if (Start < 0)
				return nodekey;
			return nodekey.Remove(0, Start);
		}
    }

}
