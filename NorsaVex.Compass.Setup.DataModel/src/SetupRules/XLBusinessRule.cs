/*
 * Base for setup rules bound to one owner element. CreateReferences sets the owner, ActivateRule
 * and DeactivateRule toggle an active flag, and ExecuteRule acts only while the rule is active,
 * with TriggerRule as the event-handler entry point. Derived rules override these, call the base
 * first and check _IsActive or the returned bool before doing their own part. Protected helpers
 * find parameters by name in the owner's ParameterList and set values, enablement, visibility,
 * units or lookups. They do nothing when the parameter is missing or of the wrong kind. The Show
 * methods trace each step through CLDebugger.
 */
using System;
using NorsaVex.Compass;
using NorsaVex.Compass.Setup;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
	public class XLBusinessRule: ISetupRule, IBusinessRule
	{
		/// <summary>
		/// Set by CreateReferences; the name-based helpers resolve parameters against it, so it
		/// must be set before activation.
		/// </summary>
		protected CLElementBase _Owner;
		/// <summary>
		/// Starts false; only ActivateRule and DeactivateRule change it.
		/// </summary>
		protected bool _IsActive;

		public XLBusinessRule()
		{
			// Auto-properties start as null, so these defaults always apply here; derived
			// constructors run afterwards and overwrite both.
			if (ID == null)
				ID = "Fundamental BusinessRule";
			if (Description == null)
				Description = "This is a base class and should have been overridden";
		}

		public string ID
		{
			get;
			set;
		}

		public string Description
		{
			get;
			set;
		}

		public virtual void CreateReferences(CLElementBase root)
		{
			_Owner = root;
		}

		public virtual void ReleaseReferences()
		{
			_Owner = null;
		}

		public virtual void ActivateRule()
		{
			// Repeated activation does nothing, so the activation trace is written once.
			if(_IsActive)
				return;

			ShowActivating ();
			_IsActive = true;
		}

		public virtual void DeactivateRule()
		{
			if(!_IsActive)
				return;

			ShowDeactivated();
			_IsActive = false;
		}

		public virtual bool ExecuteRule(object sender, EventArgs args)
		{
			// Derived overrides call this first and stop on false, so no rule work happens while
			// the rule is inactive.
			if(!_IsActive)
			{
				ShowCallbackTerminated("Rule not activated");
				return false;
			}

			ShowExecuteCallback (sender);
			// actions which must be defined in in derived classes
			return true;
		}

		/// <summary>
		/// Matches the EventHandler signature so it can be attached to ValueChanged; the bool from
		/// ExecuteRule is discarded.
		/// </summary>
		public void TriggerRule(object sender, EventArgs args)
		{
			ExecuteRule (sender, args);
		}

		protected CLParameterBase GetParameterBase (string name)
		{
			return GetParameterBase(_Owner, name);
		}

		protected CLParameterBase GetParameterBase (CLElementBase elem, string name)
		{
			// A null or empty name, or a null element, gives null instead of reaching the
			// ParameterList indexer.
			if (name == null || name.Length == 0)
				return null;

			if (elem == null)
				return null;

			return elem.ParameterList[name];
		}

		protected CLLookupParameter GetLookupParameter (string name)
		{
			return GetLookupParameter(_Owner, name);
		}

		protected CLLookupParameter GetLookupParameter (CLElementBase elem, string name)
		{
			return GetParameterBase(elem, name) as CLLookupParameter;
		}

		protected void SetParameterEnabled (string name, bool enable)
		{
			SetParameterEnabled (GetParameterBase(_Owner, name), enable);
		}

		protected void SetParameterEnabled (CLParameterBase param, bool enable)
		{
			if (param != null)
				param.IsEnabled = enable;
		}

		protected void SetParameterDisplayed (string name, bool display)
		{
			SetParameterDisplayed (GetParameterBase(_Owner, name), display);
		}

		protected void SetParameterDisplayed (CLParameterBase param, bool display)
		{
			if (param != null)
				param.IsDisplayed = display;
		}

		protected void SetParameterString (string name, string val)
		{
			SetParameterString (GetParameterBase(_Owner, name), val);
		}

		protected void SetParameterString (CLParameterBase param, string val)
		{
			if (param != null)
				param.S = val;
		}

		protected void SetParameterDouble (string name, double val)
		{
			SetParameterDouble (GetParameterBase(_Owner, name), val);
		}

		protected void SetParameterDouble (CLParameterBase param, double val)
		{
			if (param != null)
				param.D = val;
		}

		protected void SetParameterUnit (string name, string unit)
		{
			SetParameterUnit (GetParameterBase(_Owner, name), unit);
		}

		protected void SetParameterUnit (CLParameterBase param, string unit)
		{
			if (param != null)
				param.Unit = unit;
		}

		protected void SetLookupParameter (string name, string list)
		{
			SetLookupParameter (GetLookupParameter(name), list, null, false, false);
		}

		protected void SetLookupParameter (CLParameterBase param, string list)
		{
			SetLookupParameter (param, list, null, false, false);
		}

		protected void SetLookupParameter (string name, string list, string val)
		{
			SetLookupParameter (GetLookupParameter(name), list, val, false, false);
		}

		protected void SetLookupParameter (string name, string list, bool enabled)
		{
			SetLookupParameter (GetLookupParameter(name), list, null, true, enabled);
		}

		protected void SetLookupParameter (string name, string list, string val, bool enabled)
		{
			SetLookupParameter (GetLookupParameter(name), list, val, true, enabled);
		}

		protected void SetLookupParameter (CLParameterBase param, string list, bool enabled)
		{
			SetLookupParameter (param, list, null, true, enabled);
		}

		protected void SetLookupParameter (CLParameterBase param, string list, string val, bool enabled)
		{
			SetLookupParameter (param, list, val, true, enabled);
		}

		protected void SetLookupParameter (CLParameterBase param, string list, string val)
		{
			SetLookupParameter (param, list, val, false, false);
		}

		/// <summary>
		/// setEnabled says whether IsEnabled is touched at all; overloads without a bool pass false
		/// and leave enablement as it is. A null list or val keeps the current LookupName or
		/// LookupId, and a parameter that is not a CLLookupParameter, including null, is ignored.
		/// </summary>
		private void SetLookupParameter (CLParameterBase param, string list, string val, bool setEnabled, bool enabled)
		{
			if (!(param is CLLookupParameter))
				return;

			CLLookupParameter l = param as CLLookupParameter;
			// All changes are made between BeginUpdate and EndUpdate, which must stay paired.
			l.BeginUpdate();

			if (list != null)
				l.LookupName = list;

			if (val != null)
				l.LookupId = val;

			if (setEnabled)
				l.IsEnabled = enabled;

			l.EndUpdate();
		}

		protected void SetParameterPhysical (string name, string unit, double val)
		{
			SetParameterPhysical (GetParameterBase(name), unit, val);
		}

		protected void SetParameterPhysical (CLParameterBase param, string unit, double val)
		{
			if (!(param is CLPhysicalParameter))
				return;

			CLPhysicalParameter p = param as CLPhysicalParameter;
			p.BeginUpdate();

			// A null unit keeps the current unit, but D is always written.
			if (unit != null)
				p.Unit = unit;

			p.D = val;

			p.EndUpdate();
		}

		protected void SetParameterPhysical (string name, string unit, double val, bool enabled)
		{
			SetParameterPhysical (GetParameterBase(name), unit, val, enabled);
		}

		protected void SetParameterPhysical (CLParameterBase param, string unit, double val, bool enabled)
		{
			// SetParameterEnabled accepts any parameter, so enablement is applied even when the
			// parameter is not physical and the value step was skipped.
			SetParameterPhysical (param, unit, val);
			SetParameterEnabled (param, enabled);
		}

		public override string ToString()
		{
			// The owner path and ID are joined by a backslash; the base rule with no owner reads
			// "-\Fundamental BusinessRule".
			return string.Format("{0}\\{1}", _Owner?.FullName ?? "-", ID);
		}

		protected void ShowActivating ()
		{
			CLDebugger.ShowDebugInfo (_Owner, this, "activating.");
		}

		protected void ShowActivateTerminated (string reason)
		{
			CLDebugger.ShowDebugInfo (_Owner, this, "Activation terminated: {0}.", reason);
		}

		protected void ShowDeactivated ()
		{
			CLDebugger.ShowDebugInfo (_Owner, this, "deactivated.");
		}

		protected void ShowExecuteCallback (object sender)
		{
			// A parameter sender is shown with its ToString and an element with its FullName; any
			// other sender, including null, gives a bare "triggered."
			if (sender is CLParameterBase)
				CLDebugger.ShowDebugInfo (_Owner, this, "triggered by <{0}>", sender.ToString());
			else if (sender is CLElementBase)
				CLDebugger.ShowDebugInfo (_Owner, this, "triggered '{0}'", (sender as CLElementBase).FullName);
			else
				CLDebugger.ShowDebugInfo (_Owner, this, "triggered.");
		}

		protected void ShowProgress (string reason)
		{
			CLDebugger.ShowDebugInfo (_Owner, this, "{0}", reason);
		}

		protected void ShowCallbackTerminated (string reason)
		{
			CLDebugger.ShowDebugInfo (_Owner, this, "terminated: {0}", reason);
		}

		protected void ShowCallbackEnded ()
		{
			CLDebugger.ShowDebugInfo (_Owner, this, "finished.");
		}
		
	} // class XLBusinessRule
} // namespace NorsaVex.Compass.Setup.DataModel.SetupRules
