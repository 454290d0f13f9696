/*
 * Reads and writes one property of the owner element, chosen by PropertyName, as a string for
 * setup rules. Reads format booleans, enums and the index through ToString, and writes accept only
 * the boolean properties Active, ResVisible, HierVisible and Visible. While active, it listens to
 * the owner's Changed event and raises ValueChanged only when the string form differs from the
 * last recorded one, so listening rules see real changes only. An owner type that does not carry
 * the requested property is reported through ErrorHandler.
 */
using System;

namespace NorsaVex.Compass.Setup.DataModel.SetupRules {
    public class XLElementProperty : XLPropertyBase {
        #region Attributes
        [System.Xml.Serialization.XmlAttribute]
        public XTElementProperty PropertyName;
        #endregion Attributes

        #region Operations
        public override string ToString() {
            // Example: owner FullName Ch1 and PropertyName Active gives "Ch1.Active" in double
            // quotes; without an owner the name part is a dash.
            return String.Format("\"{0}.{1}\"", _Owner?.FullName??"-", PropertyName);
        }

        public override void ActivateFunction(bool forceExecute) {
            if ( _IsActive ) {
                return;
            }
            base.ActivateFunction(forceExecute);
            // Unhooking before the immediate call and rehooking afterwards keeps one subscription.
            // The immediate call records the current value and raises ValueChanged when nothing
            // was recorded yet or the value moved.
            if ( _Owner != null ) {
                _Owner.Changed -= new System.EventHandler(this.ElementValueChanged);
                this.ElementValueChanged(_Owner, System.EventArgs.Empty);
                _Owner.Changed += new System.EventHandler(this.ElementValueChanged);
            }
        }

        public override void DeactivateFunction() {
            if ( !_IsActive ) {
                return;
            }
            // Only the Changed handler is unhooked; the recorded previous value survives, so a
            // later activation raises ValueChanged only if the value moved meanwhile.
            if ( _Owner != null ) {
                _Owner.Changed -= new System.EventHandler(this.ElementValueChanged);
            }
            base.DeactivateFunction();
        }

        /// <summary>
        /// Null from CurrentValue is treated as an empty string, so an unreadable property and one
        /// reading empty count as the same value. ValueChanged fires only on the first call or when
        /// the string differs.
        /// </summary>
        protected void ElementValueChanged(object sender, System.EventArgs args) {
            string el = CurrentValue();
            if ( el == null ) {
                el = string.Empty;
            }
            if ( !_PreviousDefined || (el != _PreviousValue) ) {
                _PreviousValue = el;
                _PreviousDefined = true;
                OnValueChanged();
            }
        }

        private void ShowError(String function, String propertyName) {
            NorsaVex.Compass.ErrorHandler.GetInstance().Error(function,
                new Exception(String.Format("SetupRule {0}: The Element {1} has no property '{2}'.", this.ToString(), _Owner.FullName, propertyName)));
        }

        /// <summary>
        /// Returns null when unowned or when the owner type lacks the property, after reporting it;
        /// None gives an empty string. Booleans come back as True or False from bool.ToString.
        /// </summary>
        public override String CurrentValue() {
            if ( _Owner == null ) {
                return null;
            }

            string retain = null;

            switch (PropertyName ) {
            case XTElementProperty.None:
                retain = String.Empty;
                break;
            case XTElementProperty.Active:
                retain = _Owner.Active.ToString();
                break;
            case XTElementProperty.ResVisible:
                if ( _Owner is CLPrimaryMeasurement ) {
                    retain = (_Owner as CLPrimaryMeasurement).ResVisible.ToString();
                } else {
                    // The error goes through ErrorHandler while retain stays null, so the caller
                    // receives null.
                    ShowError("ElementProperty::CurrentValue - Invalid Property requested: ", PropertyName.ToString());
                }
                break;
            case XTElementProperty.HierVisible:
                if ( _Owner is CLPrimaryMeasurement ) {
                    retain = (_Owner as CLPrimaryMeasurement).HierVisible.ToString();
                } else {
                    ShowError("ElementProperty::CurrentValue - Invalid Property requested: ", PropertyName.ToString());
                }
                break;
            case XTElementProperty.Visible:
                if ( _Owner is CLChannel ) {
                    retain = (_Owner as CLChannel).Visible.ToString();
                } else if ( _Owner is CLAdaptedMeasurement ) {
                    retain = (_Owner as CLAdaptedMeasurement).Visible.ToString();
                } else {
                    ShowError("ElementProperty::CurrentValue - Invalid Property requested: ", PropertyName.ToString());
                }
                break;
            case XTElementProperty.ChannelType:
                if ( _Owner is CLChannel ) {
                    retain = (_Owner as CLChannel).ChannelType.ToString();
                } else if ( _Owner is CLPrimaryMeasurement ) {
                    retain = (_Owner as CLPrimaryMeasurement).ChannelType.ToString();
                } else {
                    ShowError("ElementProperty::CurrentValue - Invalid Property requested: ", PropertyName.ToString());
                }
                break;
            case XTElementProperty.VC6000Only:
                if ( _Owner is CLChannel ) {
                    retain = (_Owner as CLChannel).VC6000Only.ToString();
                } else {
                    ShowError("ElementProperty::CurrentValue - Invalid Property requested: ", PropertyName.ToString());
                }
                break;
            case XTElementProperty.MeasurementType:
                if ( _Owner is CLPrimaryMeasurement ) {
                    retain = (_Owner as CLPrimaryMeasurement).MeasurementType.ToString();
                } else if ( _Owner is CLAdaptedMeasurement ) {
                    retain = (_Owner as CLAdaptedMeasurement).MeasurementType.ToString();
                } else {
                    ShowError("ElementProperty::CurrentValue - Invalid Property requested: ", PropertyName.ToString());
                }
                break;
            // Assigned returns True when the OriginalChannelTask parameter holds a non-empty value
            // and False when it is empty; a missing parameter leaves the result null.
            case XTElementProperty.Assigned:
                if ( _Owner is CLPrimaryMeasurement ) {
                    var param = _Owner.ParameterList[EPrimaryMeasurementParameterNames.OriginalChannelTask];
                    if ( param != null ) {
                        return (param.Val != string.Empty).ToString();
                    }
                } else {
                    ShowError("ElementProperty::CurrentValue - Invalid Property requested: ", PropertyName.ToString());
                }
                break;
            case XTElementProperty.Index:
                // Index is reported one-based: an element with Index 0 reads as 1.
                retain = (_Owner.Index + 1).ToString();
                break;
            // Enum values not listed above throw NotImplementedException rather than returning
            // null.
            default:
                throw new NotImplementedException("ElementProperty::CurrentValue - Unknown Property requested: " + PropertyName.ToString());
            }

            return retain;
        }

        public override void ChangeValue(string newValue) {
            if ( _Owner == null ) {
                return;
            }

            // Null or empty input means true, and text Convert.ToBoolean cannot parse is reported
            // and also treated as true. Examples: False sets false, an empty string sets true, abc
            // logs an error and sets true.
            bool parsedValue = true;
            if ( (newValue != null) && (newValue.Length > 0) ) {
                try {
                    parsedValue = Convert.ToBoolean(newValue);
                } catch ( System.Exception exp ) {
                    NorsaVex.Compass.ErrorHandler.GetInstance().Error("ElementProperty::ChangeValue", exp);
                    parsedValue = true;
                }
            }
            ShowRuleInfo("Setting ElementProperty {0} to '{1}'", ToString(), newValue);

            // Only the four boolean properties can be written; None, ChannelType, Index and the
            // other readable properties fall to the default and throw NotImplementedException.
            switch ( PropertyName ) {
            case XTElementProperty.Active:
                _Owner.Active = parsedValue;
                break;
            case XTElementProperty.ResVisible:
                if ( _Owner is CLPrimaryMeasurement ) {
                    (_Owner as CLPrimaryMeasurement).ResVisible = parsedValue;
                } else {
                    ShowError("ElementProperty::ChangeValue - Invalid Property requested: ", PropertyName.ToString());
                }
                break;
            case XTElementProperty.HierVisible:
                if ( _Owner is CLPrimaryMeasurement ) {
                    (_Owner as CLPrimaryMeasurement).HierVisible = parsedValue;
                } else {
                    ShowError("ElementProperty::ChangeValue - Invalid Property requested: ", PropertyName.ToString());
                }
                break;
            case XTElementProperty.Visible:
                if ( _Owner is CLChannel ) {
                    (_Owner as CLChannel).Visible = parsedValue;
                } else if ( _Owner is CLAdaptedMeasurement ) {
                    (_Owner as CLAdaptedMeasurement).Visible = parsedValue;
                } else {
                    ShowError("ElementProperty::ChangeValue - Invalid Property requested: ", PropertyName.ToString());
                }
                break;
            default:
                throw new NotImplementedException("ElementProperty::ChangeValue - Unknown Property requested: " + PropertyName.ToString());
            }
        }
        #endregion Operations
    }
}
