/*
 * Defines the CMM element of the setup data model, written to XML as a "CMM" node. Every
 * constructor goes through Initialize, which sets the id and name and adds a SetupVersion integer
 * parameter. Machines inserted into it use a reference insert, and ReleaseReferences clears each
 * machine's CMM link before the base release runs. Copying is refused, and XML reading accepts
 * only XLCMM sources.
 */
using System;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.DataModel
{
    [CLXmlNodeName("CMM")]
    public class CLCMM : CLElementBase
    {
        public CLCMM()
        {
            Initialize(-1, null);
        }

        public CLCMM(int id, string name)
        {
            Initialize(id, name);
        }

        public CLCMM(string idstr, string name)
        {
            Initialize(idstr, name);
        }

        #region ElementList

        private void Initialize(string idstr, string name)
        {
            int iid = -1;
            // Convert.ToInt32 turns a null string into 0 but throws on text like "abc" or an
            // out-of-range "99999999999", and those cases fall back to an id of -1.
            try { iid = Convert.ToInt32(idstr); }
            catch (Exception) { iid = -1; }

            Initialize(iid, name);
        }

        private void Initialize(int id, string name)
        {
            this.NodeId = id;
            this.NodeName = name;

            // as a system parameter
            CLIntegerParameter parSetupVersion = new CLIntegerParameter(ECMMParameterNames.SetupVersion.ToString());
            // SetupVersion starts at "0" and is bounded from 0 to Int32.MaxValue, with all values
            // stored as strings.
            parSetupVersion.Val = "0";
            parSetupVersion.Min = "0";
            parSetupVersion.Max = Int32.MaxValue.ToString();
            this.Add(parSetupVersion);
        }

        #endregion ElementList

        #region XMLStuff
        public override string GetXmlName()
        {
            return "CMM";
        }

        #endregion XMLStuff

        #region ImplementationOfInterfaces

        public override bool HasUniqueId()
        {
            return true;
        }
        public override bool HasUniqueName()
        {
            return true;
        }

        public override void CreateReferences()
        {
            base.CreateReferences();
        }

        public override void ReleaseReferences()
        {
            // Each machine's back-link to this CMM is cleared first, and null entries are skipped.
            foreach (CLMachine par in this.ElementList)
            {
                if (par != null)
                {
                    par.CMM = null;
                }
            }

            base.ReleaseReferences();
        }

        #endregion ImplementationOfInterfaces

        public override void ReadFromXmlClass(XLSetupBase member)
        {
            // Any other XML class is ignored, leaving this element unchanged.
            if (!(member is XLCMM))
                return;

            base.ReadFromXmlClass(member);
        }

        public override void SaveToXml(CLXmlElement element)
        {
            // Base content is written inside the new "CMM" child, not into the passed element.
            CLXmlElement child = element.AppendChild("CMM");
            base.SaveToXml(child);
        }

        #region ICopyable
        public override bool CanCopy(CLMemberBase source, out string reason)
        {
            // CMM can not be copied (only set up settings update will keep elements members)
            reason = "Paste Settings disabled: This type can not be copied";
            // Always refused; CopyFrom below likewise does nothing.
            return false;
        }

        public override void CopyFrom(CLMemberBase source)
        {
        }
        #endregion

        public override void Insert(int index, IMember member)
        {
            // CLMachine members go through the list's InsertRef; any other member uses the base
            // Insert.
            if (member is CLMachine)
                this._ElementList.InsertRef(index, member);
            else
                base.Insert(index, member);
        }
    }
}
