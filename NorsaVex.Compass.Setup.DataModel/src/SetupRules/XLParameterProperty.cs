/*
 * Reads and writes one aspect of a parameter (value, unit, lookup fields, limits, quantity,
 * flags), where the parameter is found by navigating ParameterName from the owner element.
 * Activation resolves the parameter once and hooks its ValueChanged and Changed events, plus
 * reference removal for reference parameters, all to ParameterValueChanged. That handler raises
 * this property's ValueChanged only when the string form differs from the last recorded one.
 * CurrentValue also resolves the parameter lazily, while ChangeValue writes only once a parameter
 * has been resolved; Exists is computed on every read and never activates.
 */
using System;

namespace NorsaVex.Compass.Setup.DataModel.SetupRules {
    public class XLParameterProperty : XLPropertyBase {
        #region Attributes
        [System.Xml.Serialization.XmlAttribute]
        public string ParameterName;
        [System.Xml.Serialization.XmlAttribute]
        public XTParameterProperty PropertyName;
        protected CLParameterBase _Parameter;
        XLPropertyBase _ExistProperty;
        #endregion Attributes

        #region Operations
        public XLParameterProperty() {
        }

        public override string ToString() {
            // Example: owner Ch1, ParameterName Gain and PropertyName Val give 'Ch1\Gain.Val'.
            return String.Format("'{0}\\{1}.{2}'", _Owner?.FullName ?? "-", ParameterName, PropertyName.ToString());
        }

        #region Public Properties
        /// <summary>
        /// When set and its current value is the string False, activation is skipped and this
        /// property stays inactive.
        /// </summary>
        public XLPropertyBase ExistProperty {
            get { return _ExistProperty; }
            set { _ExistProperty = value; }
        }
        #endregion

        public override void ActivateFunction(bool forceExecute) {
            if ( _IsActive ) {
                return;
            }
            // Each early return leaves _IsActive false, so DeactivateFunction later does nothing
            // and ParameterValueChanged ignores events.
            if ( PropertyName == XTParameterProperty.Exists ) {
                return;
            }
            if ( _Owner == null ) {
                return;
            }
            if ( ExistProperty != null ) {
                if ( ExistProperty.CurrentValue() == "False" ) {
                    return;
                }
            }
            _Parameter = _Owner.Navigate(CLNavigationPath.Parse(_Owner, ParameterName)) as CLParameterBase;
            if ( _Parameter == null ) {
                return;
            }
            // Unhooking all handlers before hooking them again keeps a single subscription per
            // event.
            _Parameter.ValueChanged -= new System.EventHandler(this.ParameterValueChanged);
            _Parameter.Changed -= new System.EventHandler(this.ParameterValueChanged);

            if ( _Parameter is CLReferenceParameter ) {
                ((CLReferenceParameter)_Parameter).ReferenceRemoved -= Parameter_ReferenceRemoved;
            }
            // Clearing the marker makes the next change evaluation raise ValueChanged even if the
            // value equals the last recorded one.
            if ( forceExecute ) {
                _PreviousDefined = false;
            }
            this.ParameterValueChanged(_Parameter, System.EventArgs.Empty);

            _Parameter.ValueChanged += new System.EventHandler(this.ParameterValueChanged);
            _Parameter.Changed += new System.EventHandler(this.ParameterValueChanged);
            if ( _Parameter is CLReferenceParameter ) {
                ((CLReferenceParameter)_Parameter).ReferenceRemoved += Parameter_ReferenceRemoved;
            }
            // The active flag is set only after the parameter is resolved and hooked.
            base.ActivateFunction(forceExecute);
        }

        /// <summary>
        /// A removed reference is handled like a value change, so listeners re-read the value.
        /// </summary>
        private void Parameter_ReferenceRemoved(object sender, EventArgs e) {
            ParameterValueChanged(sender, e);
        }

        public override void DeactivateFunction() {
            if ( !_IsActive ) {
                return;
            }
            if ( _Parameter != null ) {
                _Parameter.ValueChanged -= new System.EventHandler(this.ParameterValueChanged);
                _Parameter.Changed -= new System.EventHandler(this.ParameterValueChanged);
                if ( _Parameter is CLReferenceParameter ) {
                    ((CLReferenceParameter)_Parameter).ReferenceRemoved -= Parameter_ReferenceRemoved;
                }
                // Dropping the cached parameter makes the next activation or read navigate the
                // path again.
                _Parameter = null;
            }
            base.DeactivateFunction();
        }

        /// <summary>
        /// Null from CurrentValue becomes an empty string before comparing, so a missing parameter
        /// and an empty value count as the same.
        /// </summary>
        protected void ParameterValueChanged(object sender, System.EventArgs args) {
            if ( !_IsActive ) {
                return;
            }
            string el = CurrentValue();
            if ( el == null ) {
                el = string.Empty;
            }
            if(!_PreviousDefined ||(el!=_PreviousValue)) { 
                _PreviousValue = el;
                _PreviousDefined=true;
                OnValueChanged();
            }
        }

        /// <summary>
        /// Exists returns True or False depending on whether the path resolves to a parameter now,
        /// and it never caches. For other properties a null parameter is reported and null
        /// returned; null property values otherwise come back as empty strings.
        /// </summary>
        public override String CurrentValue() {
            // Special case exists
            if ( PropertyName == XTParameterProperty.Exists ) {
                // Exists resolves the path from the owner element itself, as does the fallback
                // lookup below.
                return _Owner.Navigate(CLNavigationPath.Parse(_Owner, ParameterName)) as CLParameterBase != null ? "True" : "False";
            }

            // Look for linkage, again
            if ( _Parameter == null ) {
                _Parameter = _Owner.Navigate(CLNavigationPath.Parse(_Owner, ParameterName)) as CLParameterBase;
            }
            if ( _Parameter == null ) {
                ShowRuleError("Parameter not found");
                return null;
            }

            string retain = null;
            switch ( PropertyName ) {
                case XTParameterProperty.None:
                    // None on a lookup parameter is reported but still returns Val.
                    if ( _Parameter is CLLookupParameter ) {
                        ShowRuleError("Property invalid for this parameter type.");
                    }
                    retain = _Parameter.Val;
                    break;
                case XTParameterProperty.Val:
                    retain = _Parameter.Val;
                    break;
                case XTParameterProperty.Unit:
                    retain = _Parameter.Unit;
                    break;
                // LookupName returns null on a non-lookup parameter, while an unsupported LookupId
                // below returns an empty string after the error.
                case XTParameterProperty.LookupName:
                    if ( _Parameter is CLLookupParameter ) {
                        retain = (_Parameter as CLLookupParameter).LookupName;
                    } else {
                        ShowRuleError("Property invalid for this parameter type.");
                        return null;
                    }
                    break;
                case XTParameterProperty.LookupId:
                    if ( _Parameter is CLLookupParameter ) {
                        retain = (_Parameter as CLLookupParameter).LookupId;
                    } else if ( _Parameter is CLChannelTaskReferenceParameter ) {
                        retain = (_Parameter as CLChannelTaskReferenceParameter).LookupId;
                    } else {
                        ShowRuleError("Property invalid for this parameter type.");
                    }
                    break;
                case XTParameterProperty.Min:
                    retain = _Parameter.Min;
                    break;
                case XTParameterProperty.Max:
                    retain = _Parameter.Max;
                    break;
                case XTParameterProperty.Quantity:
                    retain = _Parameter.Quantity;
                    break;
                case XTParameterProperty.Enabled:
                    retain = _Parameter.IsEnabled.ToString();
                    break;
                case XTParameterProperty.Displayed:
                    retain = _Parameter.IsDisplayed.ToString();
                    break;
                case XTParameterProperty.ErrorCode:
                    retain = _Parameter.ErrorCode.ToString();
                    break;
                // Supported reports the parameter's IsTransferred flag.
                case XTParameterProperty.Supported:
                    retain = _Parameter.IsTransferred.ToString();
                    break;
                // Exists is handled earlier, so only unlisted values reach this branch and yield
                // an empty string.
                default:
                    ShowRuleError("Property invalid for this parameter type.");
                    break;
            }
            if ( retain == null ) {
                retain = string.Empty;
            }
            return retain;
        }

        /// <summary>
        /// Writes nothing until a parameter has been resolved by activation or an earlier
        /// CurrentValue call.
        /// </summary>
        public override void ChangeValue(String newValue) {
            if ( _Parameter == null ) {
                return;
            }

            ShowRuleInfo("Setting ParameterProperty {0} to '{1}'", ToString(), newValue);

            switch ( PropertyName ) {
                case XTParameterProperty.None:
                    _Parameter.Val = newValue;
                    break;
                case XTParameterProperty.Val:
                    // For the two transfer input parameters, CLProcessTransferFunction.Execute
                    // runs on the parameter before the new value is stored.
                    if ( _Parameter.Name == EChannelParameterNames.Transfer_Input1.ToString() || _Parameter.Name == EChannelParameterNames.Transfer_Input2.ToString() ) {
                        CLProcessTransferFunction.Execute(_Parameter);
                    }
                    _Parameter.Val = newValue;
                    break;
                case XTParameterProperty.Unit:
                    _Parameter.Unit = newValue;
                    break;
                case XTParameterProperty.LookupName:
                    if ( _Parameter is CLLookupParameter ) {
                        (_Parameter as CLLookupParameter).LookupName = newValue;
                    } else {
                        ShowRuleError("Property invalid for this parameter type.");
                    }
                    break;
                case XTParameterProperty.LookupId:
                    if ( _Parameter is CLLookupParameter ) {
                        (_Parameter as CLLookupParameter).LookupId = newValue;
                    } else {
                        ShowRuleError("Property invalid for this parameter type.");
                    }
                    break;
                case XTParameterProperty.Min:
                    _Parameter.Min = newValue;
                    break;
                case XTParameterProperty.Max:
                    _Parameter.Max = newValue;
                    break;
                case XTParameterProperty.Quantity:
                    _Parameter.Quantity = newValue;
                    break;
                case XTParameterProperty.Displayed:
                    // bool.TryParse accepts True or False in any letter case; other text is
                    // reported and leaves IsDisplayed unchanged.
                    if(bool.TryParse(newValue, out bool res)) {
                        _Parameter.IsDisplayed = res;
                    } else {
                        ShowRuleError("Invalid value for parameter property.");
                    }
                    break;
                case XTParameterProperty.Enabled:
                    if(bool.TryParse(newValue, out bool resp)) {
                        _Parameter.IsEnabled = resp;
                    } else {
                        // Unlike Displayed, an unparsable value for Enabled is reported and the
                        // parameter is enabled.
                        ShowRuleError("Invalid value for parameter property.");
                        _Parameter.IsEnabled = true;
                    }
                    break;
                // ErrorCode, Supported, Exists and any other unlisted property cannot be written;
                // the attempt is only reported.
                default:
                    ShowRuleError("Property invalid for this parameter type.");
                    break;
            }
        }
        #endregion Operations
    }
}
