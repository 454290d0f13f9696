/*
 * Writes the constant's value into an element or parameter property when the function is
 * activated. It mirrors the copy function without a source: activation activates the destination
 * and then runs ExecuteFunction once, with no event subscription afterwards. The rule's IsActing
 * flag decides whether the write happens or is only logged.
 */
using System.Xml.Serialization;

namespace NorsaVex.Compass.Setup.DataModel.SetupRules {
    public class XLSetProperty : XLFunctionBase {
        #region Attributes
        [XmlElement("ElementProperty", typeof(XLElementProperty))]
        [XmlElement("ParameterProperty", typeof(XLParameterProperty))]
        public XLPropertyBase DestinationProperty;
        public XLConstantValue Constant;
        #endregion Attributes

        #region Operations
        public XLSetProperty() {
        }

        public override string ToString() {
            return string.Format("SetProperty {0} to {1}", Constant.ToString(), DestinationProperty.ToString());
        }

        public override void CreateReferences(XLSetupRule rule, CLElementBase root) {
            base.CreateReferences(rule, root);
            DestinationProperty.CreateReferences(rule, root);
        }

        public override void ReleaseReferences() {
            DestinationProperty.ReleaseReferences();
            base.ReleaseReferences();
        }

        public override void ActivateFunction(bool forceExecute) {
            ShowRuleInfo("Activating {0} (Active was {1})", ToString(), _IsActive);
            if ( _IsActive ) {
                return;
            }
            base.ActivateFunction(forceExecute);
            DestinationProperty.ActivateFunction(forceExecute);

            // Update destination
            if ( forceExecute ) {
                _PreviousDefined = false;
            } else {
                _PreviousValue = DestinationProperty.CurrentValue();
            }
            ExecuteFunction();
        }

        public override void DeactivateFunction() {
            ShowRuleInfo("Deactivating {0} (Active was {1})", ToString(), _IsActive);
            if ( !_IsActive ) {
                return;
            }
            // Only the destination is deactivated; the constant has no activation state.
            DestinationProperty.DeactivateFunction();
            base.DeactivateFunction();
        }

        public override void ExecuteFunction() {
            string constantValue = Constant.CurrentValue();
            // Example: constant False against a recorded True differs, so with IsActing the
            // destination Active is set to false, and False is recorded after being read back from
            // the destination.
            if ( !_PreviousDefined || (constantValue != _PreviousValue) ) {
                if ( _Rule.IsActing ) {
                    ShowRuleInfo("Executing {0}", ToString());
                    DestinationProperty.ChangeValue(constantValue);
                } else {
                    ShowRuleInfo("Executing {0} blocked, remains '{1}'", ToString(), DestinationProperty.CurrentValue());
                }
                _PreviousValue = DestinationProperty.CurrentValue();
                _PreviousDefined = true;
            } else {
                ShowRuleInfo("Executing {0} didn't change value", ToString());
            }
        }
        #endregion Operations
    }
}
