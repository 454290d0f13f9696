/*
 * Defines a grouping node that saves as a MachineGroup XML element. Through ListOf, both nested
 * machine groups and machines go into its own element list, so groups can nest and hold machines.
 * Copying into a group is refused with a reason, and CopyFrom does nothing.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml.Schema;
using NorsaVex.Compass;
using NorsaVex.Compass.Setup;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.DataModel
{
    /// <summary>
    /// Maskingruppering
    /// </summary>
    [CLXmlNodeName("MachineGroup")]
    public class CLMachineGroup : CLElementBase
    {

        /// <summary>
        /// Starts as an unnamed node with NodeId -1.
        /// </summary>
        public CLMachineGroup()
        {
            Initialize(-1, null);
        }



        /// <summary>
        /// Initialier
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        private void Initialize(int id, string name)
        {
            NodeId = id;
            NodeName = name;
        }

        /// <see cref="CLSetupBase.GetXmlName" />
        public override string GetXmlName() { return "MachineGroup"; }
        /// <summary>
        /// NodeIdStyleType
        /// </summary>
        /// <returns></returns>
        public override bool HasUniqueId() { return true; }
        /// <summary>
        /// Returns which nodes should be unique in the active path
        /// </summary>
        /// <returns>true or false</returns>
        public override bool HasUniqueName() { return true; }

        #region Access XML

        /// <see cref="CLSetupBase.Clear" />
        public override void Clear()
        {
            base.Clear();
        }

        /// <see cref="CLSetupBase.SaveToXml" />
        /// 
        public override void SaveToXml(CLXmlElement element)
        {
            // Writes a MachineGroup child under the given element and lets the base fill it.
            CLXmlElement rnode = element.AppendChild("MachineGroup");
            base.SaveToXml(rnode);
        }
        #endregion

        public override bool CanCopy(CLMemberBase source, out string reason)
        {
            reason = "Paste Settings disabled: This type can not be copied";
            return false;
        }

        public override void CopyFrom(CLMemberBase source)
        {
        }

        /// <summary>
        /// Any other member type is resolved by the base class.
        /// </summary>
        public override IList ListOf(IMember member)
        {
            if (member is CLMachineGroup || member is CLMachine)
                return _ElementList;
            
            return base.ListOf(member);
        }
    }
}
