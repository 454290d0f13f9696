/*
 * Copies the value of a parameter property into an element or parameter property and keeps it
 * copied while active. Activation activates both properties, runs one copy, then subscribes to the
 * source's ValueChanged so each later change reruns ExecuteFunction. The inherited _PreviousValue
 * and _PreviousDefined fields suppress writes when the source value equals the last recorded
 * destination value. The rule's IsActing flag decides whether a write happens or is only logged.
 */
using System;
using System.Xml.Serialization;

namespace NorsaVex.Compass.Setup.DataModel.SetupRules {
    public class XLCopyProperty : XLFunctionBase {
        #region Attributes
        /// <summary>
        /// XML picks the destination type by element name; the source is always read from a
        /// SourceParameter element as a parameter property.
        /// </summary>
        [XmlElement("ElementProperty",  typeof(XLElementProperty))]
        [XmlElement("ParameterProperty", typeof(XLParameterProperty))]
        public XLPropertyBase DestinationProperty;
        [XmlElement("SourceParameter",typeof(XLParameterProperty))]
        public XLPropertyBase SourceProperty;
        #endregion Attributes

        #region Operations
        public XLCopyProperty() {
        }

        public override string ToString() {
            return String.Format("CopyProperty {0} to {1}", SourceProperty.ToString(), DestinationProperty.ToString());
        }

        public override void CreateReferences(XLSetupRule rule, CLElementBase root) {
            base.CreateReferences(rule, root);
            DestinationProperty.CreateReferences(rule, root);
            SourceProperty.CreateReferences(rule, root);
        }

        public override void ReleaseReferences() {
            DestinationProperty.ReleaseReferences();
            SourceProperty.ReleaseReferences();
            base.ReleaseReferences();
        }

        public override void ActivateFunction(bool forceExecute) {
            ShowRuleInfo("Activating {0} (Active was {1})", ToString(), _IsActive);
            if ( _IsActive ) {
                return;
            }
            base.ActivateFunction(forceExecute);
            // Removing the handler first keeps a repeated subscription from running the copy twice
            // per change.
            SourceProperty.ValueChanged -= new System.EventHandler(this.PropertyChanged);
            DestinationProperty.ActivateFunction(forceExecute);
            SourceProperty.ActivateFunction(forceExecute);

            // Update destination
            if ( forceExecute ) {
                _PreviousDefined = false;
            } else {
                _PreviousValue = DestinationProperty.CurrentValue();
            }
            ExecuteFunction();

            // Register for updates
            SourceProperty.ValueChanged += new System.EventHandler(this.PropertyChanged);
        }

        public override void DeactivateFunction() {
            ShowRuleInfo("Deactivating {0} (Active was {1})", ToString(), _IsActive);
            if ( !_IsActive ) {
                return;
            }
            SourceProperty.ValueChanged -= new System.EventHandler(this.PropertyChanged);
            SourceProperty.DeactivateFunction();
            DestinationProperty.DeactivateFunction();
            base.DeactivateFunction();
        }

        public override void ExecuteFunction() {
            string el = SourceProperty.CurrentValue();

            if ( el == null ) {
                ShowRuleInfo("Executing {0}  got null value!", ToString());
                return;
            }

            // The recorded value is read back from the destination rather than taken from el, so a
            // destination that stores a different form of the value is compared against what it
            // actually holds.
            if ( !_PreviousDefined || (el != _PreviousValue) ) {
                if ( _Rule.IsActing ) {
                    ShowRuleInfo("Setting '{1}' in {0}", ToString(), el);
                    DestinationProperty.ChangeValue(el);
                } else {
                    ShowRuleInfo("Setting '{1}' in {0} blocked, remains '{2}'", ToString(), el, DestinationProperty.CurrentValue());
                }
                _PreviousValue = DestinationProperty.CurrentValue();
                _PreviousDefined = true;
            } else {
                ShowRuleInfo("Setting '{1}' in {0} didn't change value", ToString(), el);
            }
        }

        protected void PropertyChanged(object sender, System.EventArgs args) {
            if ( !_IsActive ) {
                return;
            }
            ExecuteFunction();
        }
        #endregion Operations
    }
}
