/*
 * Holds the ID of a rule attached to the owner and keeps a link to either a setup rule or a
 * business rule. Which kind it is depends on the XML element that was read. CreateReferences
 * fetches the rule from the matching provider on first use and lets it bind to the owner element.
 * Activation acts only on the rule of the flagged kind, while deactivation and release act on any
 * rule reference that is set. SaveToXml writes a BusinessRule or SetupRule element carrying the
 * ID.
 */
using NorsaVex.Compass.Setup.DataModel.SetupRules;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.DataModel
{
    /// <summary>
    /// CLSetupRule stores and handles setup rule references
    /// and attaches to a Compass Module.
    /// </summary>
    public class CLSetupRule : CLMemberBase, IMember
    {

        #region members
        protected string _RuleID;
        /// <summary>
        /// Set only by ReadFromXmlClass. The default false treats the rule as a setup rule.
        /// </summary>
        protected bool isBusinessRule = false;
        protected XLSetupRule _SetupRuleRef;
        protected XLBusinessRule _BusinessRuleRef;
        #endregion members

        #region properties

        public string RuleID
        {
          get { return _RuleID; }
          set { _RuleID = value; }
        }

        public XLSetupRule SetupRuleRef {
          get { return _SetupRuleRef; } set { _SetupRuleRef = value; }
        }

        public XLBusinessRule BusinessRuleRef {
          get { return _BusinessRuleRef; } set { _BusinessRuleRef = value; }
        }
        #endregion

        #region SetupRule control
        /// <summary>
        /// ActivateRule - change Summary Output Values of MachineState.
        /// </summary>
        public void ActivateRule()
        {
            // A missing rule reference of the flagged kind is skipped silently.
            if (isBusinessRule)
            {
                if (null != BusinessRuleRef)
                    BusinessRuleRef.ActivateRule();
            }
            else
            {
                if (null != SetupRuleRef)
                    SetupRuleRef.ActivateRule();
            }
        }

        /// <summary>
        /// DeactivateRule - change Summary Output Values of MachineState.
        /// </summary>
        public void DeactivateRule()
        {
          // Unlike activation, this ignores isBusinessRule and deactivates every rule reference
          // that is present.
          if (BusinessRuleRef != null)
            BusinessRuleRef.DeactivateRule();
          if (SetupRuleRef != null)
            SetupRuleRef.DeactivateRule();
        }
        #endregion SetupRule control

        #region methods
        /// <summary>
        /// Recursively create references to parameters, etc. 
        /// </summary>
        override public void CreateReferences()
        {
            base.CreateReferences();

            if (isBusinessRule)
            {
                // The provider is asked only while the reference is still null. If it returns
                // null, the lookup repeats on the next call.
                if (BusinessRuleRef == null)
                {
                    BusinessRuleRef = CLBusinessRuleProvider.GetBusinessRule(RuleID);
                }
                if (BusinessRuleRef != null)
                {
                    // If the owner is not a CLElementBase, the rule receives null.
                    BusinessRuleRef.CreateReferences(Owner as CLElementBase);
                }
            }
            else
            {
                if (SetupRuleRef == null)
                {
                    SetupRuleRef = CLSetupRuleProvider.GetSetupRule(RuleID);
                }
                if (SetupRuleRef != null)
                {
                    SetupRuleRef.CreateReferences(Owner as CLElementBase);
                }
            }
        }

        /// <summary>
        /// Recursively release references to parameters, etc.
        /// </summary>
        /// 
        override public void ReleaseReferences()
        {
            // The rule references are released before the base members.
            if (BusinessRuleRef != null)
                BusinessRuleRef.ReleaseReferences();
            if (SetupRuleRef != null)
                SetupRuleRef.ReleaseReferences();
            base.ReleaseReferences();
        }

        override public void ReadFromXmlClass(XLSetupBase member)
        {
            if (member is XLBusinessRuleRef)
            {
                isBusinessRule = true;
                XLBusinessRuleRef rule = member as XLBusinessRuleRef;
                // A null ID keeps the previous RuleID. Member types other than these two leave
                // both the flag and the ID unchanged before the base read.
                if (rule.ID != null) RuleID = rule.ID;
            }
            else if (member is XLSetupRuleRef)
            {
                isBusinessRule = false;
                XLSetupRuleRef rule = member as XLSetupRuleRef;
                if (rule.ID != null) RuleID = rule.ID;
            }
            base.ReadFromXmlClass(member);
        }

        override public void SaveToXml(CLXmlElement element)
        {
            CLXmlElement myeltClient = null;

            if (isBusinessRule)
            {
                myeltClient = element.AppendChild("BusinessRule");
            }
            else
            {
                myeltClient = element.AppendChild("SetupRule");
            }
            // The base members are written into the child element before the ID attribute is
            // added.
            base.SaveToXml(myeltClient);
            myeltClient.AppendAttribute("ID", RuleID);

        }
        #endregion methods
    }
}
