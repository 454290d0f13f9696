/*
 * Supplies a fixed string from the XML attribute Value as a rule property, so a rule can use it
 * where a property value is expected. CreateReferences stores the rule and owner element, and
 * ReleaseReferences clears only the owner.
 */
using System;
using System.Xml.Serialization;

namespace NorsaVex.Compass.Setup.DataModel.SetupRules {
    public class XLConstantValue : ISetupRuleProperty {
        #region Attributes
        [XmlAttribute]
        public string Value;
        protected XLSetupRule _Rule;
        protected CLElementBase _Owner;
        #endregion Attributes

        #region Operations
        public XLConstantValue() {
        }
        /// <summary>
        /// Wraps the value in single quotes for debug output, e.g. Value False gives 'False'.
        /// </summary>
        public override string ToString() {
            return String.Format("'{0}'", CurrentValue());
        }
        virtual public void CreateReferences(XLSetupRule rule, CLElementBase root) {
            _Rule = rule;
            _Owner = root;
        }
        virtual public void ReleaseReferences() {
            _Owner = null;
        }
        public event System.EventHandler ValueChanged;
        protected virtual void OnValueChanged() {
            if ( ValueChanged != null ) {
                ValueChanged(this, System.EventArgs.Empty);
            }
        }

        virtual public string CurrentValue() {
            return Value;
        }
        virtual public void ChangeValue(string newValue) {

        }
        #endregion Operations
    }
}
