/*
 * Base class for rule properties that other rule functions read, write and watch. It stores the
 * rule and owner from CreateReferences, the active flag, and the previous-value fields derived
 * properties use to raise ValueChanged only on real changes. The defaults read null and ignore
 * writes, and ToString returns an empty string. XmlInclude lets XmlSerializer build element and
 * parameter properties through this type.
 */
using System;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace NorsaVex.Compass.Setup.DataModel.SetupRules {
    [XmlInclude(typeof(XLParameterProperty))]
    [XmlInclude(typeof(XLElementProperty))]
    public class XLPropertyBase : ISetupRuleFunction, ISetupRuleProperty {
        #region Attributes
        protected XLSetupRule _Rule;
        protected CLElementBase _Owner;
        protected bool _IsActive;
        protected bool _PreviousDefined;
        protected string _PreviousValue = string.Empty;
        #endregion Attributes

        #region Operations
        public XLPropertyBase() {
            _PreviousDefined = false;
        }

        public override string ToString() {
            return string.Empty;
        }

        virtual public void CreateReferences(XLSetupRule rule, CLElementBase root) {
            _Rule = rule;
            _Owner = root;
        }

        virtual public void ReleaseReferences() {
            _Owner = null;
        }

        virtual public void ActivateFunction(bool forceExecute) {
            _IsActive = true;
        }

        virtual public void ExecuteFunction() {

        }

        virtual public void DeactivateFunction() {
            _IsActive = false;
        }
        public event System.EventHandler ValueChanged;
        protected virtual void OnValueChanged() {
            ValueChanged?.Invoke(this, System.EventArgs.Empty);
        }

        virtual public string CurrentValue() {
            return null;
        }

        virtual public void ChangeValue(string newValue) {

        }

        /// <summary>
        /// CallerMemberName supplies the calling method's name, so a call from CurrentValue with
        /// Parameter not found logs Error in CurrentValue: Parameter not found.
        /// </summary>
        protected void ShowRuleError(String mess, [CallerMemberName] string function = null) {
            ShowRuleInfo("Error in " + function + $": {mess}");
        }


        public void ShowRuleInfo(string format, params object[] list) {
            CLDebugger.ShowDebugInfo(_Owner, _Rule, format, list);
        }
        #endregion Operations
    }
}
