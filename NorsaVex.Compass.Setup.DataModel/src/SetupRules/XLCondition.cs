/*
 * Evaluates a rule formula whose unknown names refer to parameter or element properties, and
 * reports when its result changes. CreateReferences runs the formula once with CollectProperties
 * handling unknown names, which fills a table of property objects keyed by the variable text.
 * ActivateCondition activates those properties and subscribes to their ValueChanged events. Each
 * change re-evaluates through CurrentState, which resolves names through PropertyValue, and
 * StateChanged fires only when the result differs from the last one. CreateReferences must run
 * before activation; ReleaseReferences empties the table.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using NorsaVex.Common.Formula;
using NorsaVex.Compass.Setup;
using log4net;

namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
	public class XLCondition : ISetupRuleCondition
	{
		internal static readonly ILog _Log = LogManager.GetLogger("SetupRule");

		protected FormulaInterpreter _Interpr;
		protected Hashtable _Properties;

		/// <summary>
		/// Splits at the last dot: group 1 is everything before it, group 2 the tail with no dot or
		/// backslash, e.g. "A.B" gives "A" and "B", ".B" gives "" and "B".
		/// </summary>
		private static Regex _Regex = new Regex("^(.*)\\.([^.\\\\]*)$",
			RegexOptions.Compiled);


		/// <summary>
		/// Free form description of this condition
		/// </summary>
		public string Description;
		public string Formula;

		protected XLSetupRule _Rule;
		protected CLElementBase _Owner;
		protected bool _IsActive = false;
		/// <summary>
		/// Starts false, so a first evaluation of true raises StateChanged while a first false does
		/// not.
		/// </summary>
		protected bool _PreviousState = false;


		public XLCondition()
		{
			Initialize();
		}
		public override string ToString()
		{
			return string.Format("Condition");
		}

		protected void Initialize()
		{
			_Interpr = new FormulaInterpreter();
			_Interpr.CurrentNumberFormat = CLNumberFormatter.NeutralNumberFormat;
			_Properties = new Hashtable();
		}

		public virtual void CreateReferences(XLSetupRule rule, CLElementBase root)
		{
			_Rule = rule;
			// With the same root as before the formula is not parsed again, so repeated calls
			// leave the table as it is.
			if (_Owner!= root)
			{
				_Owner = root;
				try
				{
					// Attached only for this pass and removed in finally, so later evaluations
					// resolve names through PropertyValue instead.
					_Interpr.FormulaUnknownParameter += CollectProperties;
					// Errors are reported through ErrorHandler, not rethrown.
					_Interpr.ComputeExpression(Formula, true);
				}
				catch (FormulaException fe)
				{
					ErrorHandler.GetInstance().Error("Formula Error\n" + Formula, fe);
				}
				catch (Exception ex)
				{
					ErrorHandler.GetInstance().Error("FormulaInterpreter Error\n" + Formula, ex);
				}
				finally
				{
					_Interpr.FormulaUnknownParameter -= CollectProperties;
				}
			}
		}

		public virtual void ReleaseReferences()
		{
			foreach (XLPropertyBase property in _Properties.Values)
			{
				property.ReleaseReferences();
			}
			_Properties.Clear();
			// Clearing the owner makes the next CreateReferences parse the formula again.
			_Owner = null;
		}

		public event StateChangedEventHandler StateChanged;

		protected virtual void OnStateChanged(bool newState)
		{
			if (StateChanged != null)
			{
				StateChanged(this, newState);
			}
		}

		public virtual bool ActivateCondition()
		{
			 ShowRuleInfo("Activating {0} (Active was {1})", ToString(), _IsActive);
			 // When already active, handlers stay as they are and only the state is read again.
			 if(_IsActive)
			 {
				 return ReadCurrentState();
			 }
			 _IsActive = true;
			 foreach (XLPropertyBase property in _Properties.Values)
			 {
				 // Removing before adding keeps one PropertyChanged handler per property even
				 // after repeated activation.
				 property.ValueChanged -= PropertyChanged;
				 property.ActivateFunction(false);
				 property.ValueChanged += PropertyChanged;
			 }
			 return ReadCurrentState();
		}
		public virtual void DeactivateCondition()
		{
			 ShowRuleInfo("Deactivating {0} (Active was {1})", ToString(), _IsActive);
			 if (!_IsActive)
			 {
				 return;
			 }
			 _IsActive = false;
			 foreach (XLPropertyBase property in _Properties.Values)
			 {
				 property.ValueChanged -= PropertyChanged;
				 property.DeactivateFunction();
			 }
		}
		protected void PropertyChanged(object sender, EventArgs args)
		{
			XLPropertyBase herkunft = sender as XLPropertyBase;
			if (herkunft != null)
			{
				ShowRuleInfo("Got new value '{2}' in {0} property {1}", ToString(), herkunft.ToString(), herkunft.CurrentValue());
			}
			ReadCurrentState();
		}
		private bool ReadCurrentState()
		{
			bool currentState = CurrentState();
			if (_PreviousState!= currentState)
			{
				ShowRuleInfo("New state {1} in {0}", ToString(), currentState.ToString());
				_PreviousState = currentState;
				OnStateChanged(currentState);
			}
			return currentState;
		}
		public virtual bool CurrentState()
		{
			// A null, empty or whitespace formula always counts as true.
			if (Formula == null || Formula.Trim().Length == 0)
			{
				return true;
			}
			// If evaluation throws, the error is reported and the result stays false.
			bool ret = false;
			try
			{
				_Interpr.FormulaUnknownParameter += PropertyValue;
				ret = _Interpr.ComputeExpression(Formula);
			}
			catch (Exception ex)
			{
				ErrorHandler.GetInstance().Error("Formula Error\n" + Formula, ex);
			}
			finally
			{
				_Interpr.FormulaUnknownParameter -= PropertyValue;
			}
			return ret;
		}
		public Hashtable GetProperties()
		{
			return _Properties;
		}
		public string CollectProperties(string unknownProperty)
		{
			string parameterName = null;
			string propertyName = null;
			ESplitResult result = SplitVariable(unknownProperty, ref parameterName, ref propertyName);
			// "A.B" has both flags and gets a parameter property named "A" with property "B"; "A."
			// has only Parameter and no property name is set.
			if ((result & ESplitResult.Parameter) == ESplitResult.Parameter)
			{
				XLParameterProperty prop = new XLParameterProperty();
				prop.ParameterName = parameterName;
				if ((result & ESplitResult.Property) == ESplitResult.Property)
				{
					XTParameterProperty propX;
					try
					{
						// Names that do not parse fall back to None with a warning.
						propX = (XTParameterProperty)Enum.Parse(typeof(XTParameterProperty), propertyName);
					}
					catch (Exception ex)
					{
						_Log.Warn("Error read parameter: " + propertyName, ex);
						propX = XTParameterProperty.None;
					}
					prop.PropertyName = propX;
				}
				prop.CreateReferences(_Rule, _Owner);

				// An existing entry for the same variable text is kept.
				if (!_Properties.ContainsKey(unknownProperty))
				{
					_Properties.Add(unknownProperty, prop);
				}

				// Links the new parameter property to the first collected Exists property of the
				// same parameter, which can be the new property itself.
				foreach (XLPropertyBase old in _Properties.Values)
				{
					if (old is XLParameterProperty)
					{
						XLParameterProperty oldnew = old as XLParameterProperty;
						if (oldnew.PropertyName == XTParameterProperty.Exists && oldnew.ParameterName == prop.ParameterName)
						{
							prop.ExistProperty = oldnew;
							break;
						}
					}
				}
			}
			else if ((result & ESplitResult.Property) == ESplitResult.Property)
			{
				XLElementProperty prop = new XLElementProperty();
				XTElementProperty propX;
				try
				{
					propX = (XTElementProperty)Enum.Parse(typeof(XTElementProperty), propertyName);
				}
				catch (Exception ex)
				{
					_Log.Warn("Error read parameter: " + propertyName, ex);
					propX = XTElementProperty.None;
				}
				prop.PropertyName = propX;
				prop.CreateReferences(_Rule, _Owner);

				if (!_Properties.ContainsKey(unknownProperty))
				{
					_Properties.Add(unknownProperty, prop);
				}
			}
			// Every name is answered with "0" so the parse can go on.
			return "0";
		}
		public string PropertyValue(string unknownProperty)
		{
			// Names not collected during CreateReferences evaluate as "0".
			XLPropertyBase prop = _Properties[unknownProperty] as XLPropertyBase;
			if (prop == null)
			{
				return "0";
			}
			return prop.CurrentValue();
		}
		public ESplitResult SplitVariable(string variable, ref string parameter, ref string property)
		{
			ESplitResult ret = ESplitResult.None;
			property = null;
			Match m = _Regex.Match(variable);
			// A variable without a dot, e.g. "A", becomes a parameter name with only the Parameter
			// flag.
			if (m.Success && m.Groups.Count == 3)
			{
				parameter = m.Groups[1].ToString();
				if (parameter != null && parameter.Length != 0)
				{
					ret |= ESplitResult.Parameter;
				}
				else
				{
					ret |= ESplitResult.Element;
				}
				property = m.Groups[2].ToString();
				if (property != null && property.Length != 0)
				{
					ret |= ESplitResult.Property;
				}
			}
			else
			{
				parameter = variable;
				ret = ESplitResult.Parameter;
			}
			return ret;
		}
		public void ShowRuleInfo(string format, params object[] list)
		{
			CLDebugger.ShowDebugInfo(_Owner, _Rule, format, list);
		}
	}
}
