using System;
using System.Collections.Generic;
using System.Collections;
using System.Xml.Serialization;
using System.Reflection;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.DataModel
{
    [CLXmlNodeName("OPCServer")]
    public class CLOPCServer : CLElementBase
    {
        protected string _OPCServer = null;
        protected string _OPCServerProtocol = null;

        public CLOPCServer()
            : base()
        {
            Initialize();
        }

        public CLOPCServer(int id, string name)
        {
            Initialize();
            this.NodeId = id;
            this.NodeName = name;
        }

        public CLOPCServer(string idstr, string name)
        {
            Initialize();
            int intid = -1;
            // A non-numeric id becomes 0 instead of failing the construction.
            try { intid = Convert.ToInt32(idstr); } catch { intid = 0; }
            this.NodeId = intid;
            this.NodeName = name;
        }

        private void Initialize()
        {
        }

        public override string GetXmlName()
        {
            return "OPCServer";
        }

        public override bool HasUniqueId()
        {
            return true;
        }

        public override bool HasUniqueName()
        {
            return true;
        }

        /// <summary>
        /// Specifies the OPC server IP address/machine name. 
        /// May be Empty if not configured for OPC, but a SERVER is required.
        /// </summary>
        [CLParameterName("OPCServerUrl")]
        public string OPCServer
        {
            get { return _OPCServer; }
            set
            {
                string val = value;
                // When the plant rejects the address, the field is first set to a message and then
                // to empty, so the change check below sees a difference and raises the change.
                if (this.Plant != null)
                {
                    int rc = (int)this.Plant.CheckOpcServerName(this, value);
                    if (rc < 0)
                    {
                        val = string.Empty;
                        _OPCServer = "IP address within plant used already!";
                    }                 
                }
                if (_OPCServer != val)
                {
                    _OPCServer = val;
                    _ModifiedFlag = true;
                    CLParameterNameAttribute.SetParameterOf(this, "OPCServer");
                    OnChanged();
                }
            }
        }

        /// <summary>
        /// Specifies the OPC server protocol. 
        /// May be empty if not configured for OPC or empty valued permitted by SERVER.
        /// </summary>
        [CLParameterName("OPCServerProtocol")]
        public string OPCServerProtocol
        {
            get { return _OPCServerProtocol; }
            set
            {
                string val = value;
                if (_OPCServerProtocol != val)
                {
                    _OPCServerProtocol = val;
                    _ModifiedFlag = true;
                    CLParameterNameAttribute.SetParameterOf(this, "OPCServerProtocol");
                    OnChanged();
                }
            }
        }

        /// <summary>
        /// Base Member that is the Compass parent of the receiver [abstract] 
        /// </summary>
        public override CLModule Module
        {
            get { return null; }
        }

        /// <summary>
        /// ! "Old" Parameter Set [abstract]
        /// Reads the class from an XML stream. 
        /// </summary>

        public override void ReadFromXmlClass(XLSetupBase member)
        {
            if (!(member is XLOPCServer))
                return;

            XLOPCServer opcServer = member as XLOPCServer;
            // An absent or empty host leaves the current address as it is.
            if ((opcServer.IPAddress != null) && (opcServer.IPAddress.Host != null) &&
                (opcServer.IPAddress.Host.Length > 0))
                this.OPCServer = opcServer.IPAddress.Host;

            base.ReadFromXmlClass(member);
        }

        /// <summary>
        /// Creates a node with the Compass-XML save type.
        /// </summary>
        /// <param name="element">Parent.</param>
        public override void SaveToXml(CLXmlElement element)
        {
            CLXmlElement myNode = element.AppendChild(GetXmlName());

            base.SaveToXml(myNode);

            // No IPAddress child is written for a null or empty address, and ReadFromXmlClass then
            // leaves the value unchanged.
            if (_OPCServer != null && _OPCServer.Length > 0)
            {
                CLXmlElement name = myNode.AppendChild("IPAddress");
                name.AppendAttribute("Host", _OPCServer);
            }
        }

        public override void CopyFrom(CLMemberBase source)
        {
            base.CopyFrom(source);
            // Setting a different value first makes the copied address count as a change even when
            // it equals the current one, so the plant check and the change event run.
            this.OPCServer = "changeOnArrival";
            this.OPCServer = (source as CLOPCServer).OPCServer;
        }

        public override IList ListOf(IMember member)
        {
            // A CLVC6000 member is kept in this element's own list.
            if (member is CLVC6000)
                return _ElementList;        // Each module stores an OPC server if present...

            return base.ListOf(member);
        }
    }
}
