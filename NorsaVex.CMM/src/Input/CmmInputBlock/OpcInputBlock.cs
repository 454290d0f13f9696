/*
 * Represents one input block fed from an OPC tag. Setting URL parses it with OpcDaParser and
 * stores the item path as OpcTag. OpcDirectAccess.AddItems uses that tag as the subscribed item
 * name and the block's deadband for the item.
 */
using System.Xml.Serialization;
using System.Collections;
using NorsaVex.CMM.Values;
using NorsaVex.Compass.OpcXmlClientLib.XMLService;
using NorsaVex.CMM.Common;
using NorsaVex.CMM.Input.Devices;

namespace NorsaVex.CMM.Input.CmmInputBlock
{
    public class OpcInputBlock : BaseInputBlock
    {
        [XmlIgnore]
        public string OpcTag { get { return opc_tag; } }

        private string opc_tag = "";
        private string url = "";
        public string URL { 
            get { return url; }
            set { 
                url = value; 
                // An unparsable URL leaves the previous tag in place, and a new block's tag stays
                // empty until a URL parses.
                OpcDaParser key = OpcDaParser.Parse(url);
                if (key != null)
                    opc_tag = key.OpcItem;
            } 
        }
        #region Logger implementation
        [XmlIgnore]
		public override string LoggerPrefix { get { return "OPC"; } }
		#endregion Logger implementation
		protected ArrayList Url = new ArrayList();
		public OpcInputBlock() : base() { }
    }
}
