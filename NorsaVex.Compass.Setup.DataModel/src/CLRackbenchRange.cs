/*
 * Holds four CLRackbench bounds (CI minimum and maximum, SM minimum and maximum) and checks
 * whether the current CI and SM rackbench values fall inside them. IsTransferred and IsDisplayed
 * are cached flags. They are recomputed only when CIRackbench or SMRackbench is assigned or
 * ReadFromXmlClass finishes. Changing a bound or DontHide directly does not recompute them.
 * ReadFromXmlClass and SaveToXml form the XML round trip, in which empty bounds and a false
 * DontHide are left out as absent attributes.
 */
#region
using NorsaVex.Compass.Setup.XmlTransmitter;
#endregion

namespace NorsaVex.Compass.Setup.DataModel
{
    public class CLRackbenchRange
    {
        public bool DontHide;
        public CLRackbench MinCI = new CLRackbench();
        public CLRackbench MaxCI = new CLRackbench();
        public CLRackbench MinSM = new CLRackbench();
        public CLRackbench MaxSM = new CLRackbench();
        protected CLRackbench _CIRackbench = new CLRackbench();
        protected CLRackbench _SMRackbench = new CLRackbench();
        /// <summary>
        /// Both flags start true, so a range that has never been evaluated counts as transferred
        /// and displayed.
        /// </summary>
        protected bool _IsTransferred = true;
        protected bool _IsDisplayed = true;

        public CLRackbenchRange()
        {
        }

        /// <summary>
        /// Copies into the existing CLRackbench objects rather than sharing the source's
        /// references. The current values are reached through the getters, so no setter runs, and
        /// the flags and DontHide keep this instance's values.
        /// </summary>
        public void CopyFrom(CLRackbenchRange source)
        {
            MinCI.CopyFrom(source.MinCI);
            MaxCI.CopyFrom(source.MaxCI);
            MinSM.CopyFrom(source.MinSM);
            MaxSM.CopyFrom(source.MaxSM);
            CIRackbench.CopyFrom(source.CIRackbench);
            SMRackbench.CopyFrom(source.SMRackbench);
        }


        public CLRackbench CIRackbench
        {
            get { return _CIRackbench; }
            set
            {
                _CIRackbench = value;
                RecalculateFlags();
            }
        }

        public CLRackbench SMRackbench
        {
            get { return _SMRackbench; }
            set
            {
                _SMRackbench = value;
                RecalculateFlags();
            }
        }

        private void RecalculateFlags()
        {
            // All four checks must pass. A single failing bound for either the CI or the SM value
            // makes the range not transferred.
            _IsTransferred = MinCI.IsLowerEqual(CIRackbench) &&
                            MaxCI.IsHigherEqual(CIRackbench) &&
                            MinSM.IsLowerEqual(SMRackbench) &&
                            MaxSM.IsHigherEqual(SMRackbench);
            // DontHide forces display. With DontHide true and a CI value above MaxCI,
            // IsTransferred is false but IsDisplayed stays true.
            _IsDisplayed = DontHide || _IsTransferred;
        }

        public bool IsValid
        {
            // True as soon as any one bound is valid, so a range with only MinCI set still counts
            // as valid.
            get { return (MinCI.IsValid || MaxCI.IsValid || MinSM.IsValid || MaxSM.IsValid); }
        }

        public bool IsTransferred
        {
            get { return _IsTransferred; }
        }

        public bool IsDisplayed
        {
            get { return _IsDisplayed; }
        }

        public virtual void ReadFromXmlClass(XTRackbenchRange member)
        {
            // A null attribute leaves the existing bound untouched instead of clearing it.
            if (null != member.MinCI)
            {
                MinCI.Value = member.MinCI;
            }
            if (null != member.MaxCI)
            {
                MaxCI.Value = member.MaxCI;
            }
            if (null != member.MinSM)
            {
                MinSM.Value = member.MinSM;
            }
            if (null != member.MaxSM)
            {
                MaxSM.Value = member.MaxSM;
            }
            if (member.DontHideSpecified)
            {
                DontHide = global::System.Convert.ToBoolean(member.DontHide.ToString());
            }
            // Recomputes once, after all bounds and DontHide are read, so the flags compare the
            // loaded limits with the current rackbench values.
            RecalculateFlags();
        }

        public virtual void SaveToXml(CLXmlElement element)
        {
            if (!string.IsNullOrEmpty(MinCI.Value))
            {
                element.AppendAttribute("MinCI", MinCI.Value);
            }
            if (!string.IsNullOrEmpty(MaxCI.Value))
            {
                element.AppendAttribute("MaxCI", MaxCI.Value);
            }
            if (!string.IsNullOrEmpty(MinSM.Value))
            {
                element.AppendAttribute("MinSM", MinSM.Value);
            }
            if (!string.IsNullOrEmpty(MaxSM.Value))
            {
                element.AppendAttribute("MaxSM", MaxSM.Value);
            }
            // Only true is written, so a false DontHide shows up as a missing attribute, which
            // ReadFromXmlClass leaves unchanged.
            if (DontHide)
            {
                element.AppendAttribute("DontHide", DontHide.ToString());
            }
        }
    }
}
