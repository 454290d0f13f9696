/*
 * Defines a module node type that is written to and read from XML under the name ImexNode. It is
 * its own Module and claims unique ids and names. Reading, saving and verification build on
 * CLModule; this type adds the wrapper element, a type check on input, and routing of channels
 * into its element list.
 */
namespace NorsaVex.Compass.Setup.DataModel
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using XmlTransmitter;

    [CLXmlNodeName("ImexNode")]
    public class CLImexNode : CLModule, IVerifiable
    {
        public CLImexNode()
            : base()
        {
            Initialize();
        }

        public CLImexNode(int id, string name)
            : base()
        {
            Initialize();
            NodeId = id;
            NodeName = name;
        }

        /// <summary>
        /// Any conversion failure stores 0 as the id, so the initial -1 is never what ends up in
        /// NodeId.
        /// </summary>
        public CLImexNode(string idstr, string name)
            : base()
        {
            Initialize();

            int id = -1;

            try
            {
                id = Convert.ToInt32(idstr);
            }
            catch
            {
                id = 0;
            }

            NodeId = id;
            NodeName = name;
        }

        private void Initialize()
        {
            _ApplicationId = "VI-6080";
        }


        public override string GetXmlName()
        {
            return "ImexNode";
        }

        public override bool HasUniqueId() { return true; }
        public override bool HasUniqueName() { return true; }

        public override CLModule Module
        {
            get { return this; }
        }

        public override void ReadFromXmlClass(XLSetupBase member)
        {
            // Input of any other XML class is ignored and leaves this node unchanged.
            if (member as XLImexNode == null)
                return;

            base.ReadFromXmlClass(member);
        }

        public override void SaveToXml(CLXmlElement element)
        {
            // Base content is written inside a new ImexNode child element rather than directly
            // into element.
            CLXmlElement me = element.AppendChild(GetXmlName());
            base.SaveToXml(me);
        }


        public override IList ListOf(IMember member)
        {
            // Channels are placed in this node's element list; all other members follow the base
            // rule.
            if (member is CLChannel)
                return _ElementList;
            else
                return base.ListOf(member);
        }

        public new DataModel.Validation.XLMessage[] Verify()
        {
            return base.Verify();
        }
    }
}
