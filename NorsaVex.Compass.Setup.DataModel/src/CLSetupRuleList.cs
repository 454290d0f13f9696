using NorsaVex.Compass.Setup.XmlTransmitter;
using NorsaVex.Compass.Setup.DataModel.SetupRules;

namespace NorsaVex.Compass.Setup.DataModel
{
    /// <summary>
    /// CLSetupRuleList implements a hash table of Setup Rules attached to a Compass Module.
    /// 
    /// </summary>
    public class CLSetupRuleList : CLListBase
    {
        #region construction
        /// <summary>
        /// Default constructor
        /// </summary>
        public CLSetupRuleList ()
            : base()
        {
            Initialize();
        }

        /// <summary>
        /// Constructor with parent module
        /// </summary>
        /// <param name="owner">owning module</param>
        public CLSetupRuleList (IOwner owner)
          : base(owner)
        {
          Initialize();
        }

        private void Initialize()
        {

        }

        public override string ToString ()
        {
          // The count covers every rule in the list, whether it is active or not.
          return string.Format("({0} active rules)", Count);
        }
        #endregion constructor and destructor

        #region properties
        internal CLSetupRule this[int idx]
        {
          // An index outside 0..Count-1 returns null instead of throwing.
          get 
          {
            // Look up ID
            if ((idx >= 0) && (idx < Count))
              return Htable[idx] as CLSetupRule;
            else
              return null;
          }
        }

        #endregion properties

        #region methods

        /// <summary>
        /// Activation follows list order; a rule whose reference never resolved does nothing.
        /// </summary>
        public void ActivateRules()
        {
            // activate all contained setup rules
            foreach (CLSetupRule member in this)
            {
                member.ActivateRule();
            }
        }

        public void DeactivateRules()
        {
            // deactivate all contained setup rules
            foreach (CLSetupRule member in this)
            {
                member.DeactivateRule();
            }
        }
        #endregion methods
    }
}
