/*
 * Base class for rule functions that act on an owner element. It keeps the rule and owner from
 * CreateReferences, the active flag toggled by ActivateFunction and DeactivateFunction, and the
 * previous-value fields that derived functions use to skip unchanged writes. XmlInclude lets
 * XmlSerializer create copy and set functions from this base type.
 */
using System.Xml.Serialization;

namespace NorsaVex.Compass.Setup.DataModel.SetupRules {
    [XmlInclude(typeof(XLCopyProperty))]
    [XmlInclude(typeof(XLSetProperty))]
    public class XLFunctionBase : ISetupRuleFunction {
        #region Attributes
        public string Description;

        protected XLSetupRule _Rule;
        protected CLElementBase _Owner;
        protected bool _IsActive;
        protected bool _PreviousDefined;
        protected string _PreviousValue = string.Empty;
        #endregion Attributes

        #region Operations
        public XLFunctionBase() {
            _PreviousDefined = false;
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

        public bool IsActive {
            get {
                return _IsActive;
            }
        }

        /// <summary>
        /// Debug output is routed through CLDebugger with the owner and rule attached.
        /// </summary>
        public void ShowRuleInfo(string format, params object[] list) {
            CLDebugger.ShowDebugInfo(_Owner, _Rule, format, list);
        }
        #endregion Operations
    }
}
