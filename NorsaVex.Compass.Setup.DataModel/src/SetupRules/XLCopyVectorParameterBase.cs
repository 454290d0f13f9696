/*
 * Shared base for rules that keep a fixed set of vector measurement parameters in step between a
 * measurement (the owner) and the owner's parent element. Activation fills MeasParameters from the
 * owner and StateParameters from the parent, both keyed by the names in ParamNames. It also drops
 * Unit or Detector from the measurement side for vector phase or resonance measurements. Derived
 * classes hook one table's ValueChanged events to TriggerRule and copy values into the other table
 * by name. Deactivation clears both tables.
 */
using System;
using System.Collections;
using NorsaVex.Compass;
using NorsaVex.Compass.Setup;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
	public class XLCopyVectorParameterBase : XLBusinessRule
	{
		/// <summary>
		/// Nine names shared by every instance; a name the element lacks is skipped, so either
		/// table can hold fewer entries.
		/// </summary>
		protected static ArrayList ParamNames = new ArrayList
			(
				new string[] 
				{ 
					EMeasurementParameterNames.Unit.ToString(),
					EMeasurementParameterNames.Detector.ToString(),
					EMeasurementParameterNames.MeasTime.ToString(),
					EAdaptedMeasurementParameterNames.LoggingInterval.ToString(),
					EAdaptedMeasurementParameterNames.GearDivider.ToString(),
					EAdaptedMeasurementParameterNames.GearMultiplier.ToString(),
					EAdaptedMeasurementParameterNames.UsedTacho.ToString(),
					EAdaptedMeasurementParameterNames.LoggingTrigger.ToString(),
					EAdaptedMeasurementParameterNames.AmplitudeTrigger.ToString()
				}
			);

		protected Hashtable StateParameters = new Hashtable();
		protected Hashtable MeasParameters = new Hashtable();

		public XLCopyVectorParameterBase () : base()
		{
			ID			= "Copy Vector Measurement Parameters";
			Description	= "Synchronizes Vector Measurement Parameters between Measurements.";
		}

		protected void FillParameterList (CLElementBase elem, Hashtable parameters, ArrayList names)
		{
			// Hashtable.Add throws on a repeated key, so the table must start empty;
			// DeactivateRule clears it before any later activation.
			foreach (string name in names)
			{
				CLParameterBase param = GetParameterBase(elem, name);
				if (param != null)
					parameters.Add (name, param);
			}
		}

		protected void ConnectParameterList (Hashtable parameters)
		{
			// Delegates compare by target and method, so the new EventHandler built in
			// DisconnectParameterList removes the one added here.
			foreach (CLParameterBase param in parameters.Values)
				if (param != null)
					param.ValueChanged += new EventHandler(TriggerRule);
		}

		protected void DisconnectParameterList (Hashtable parameters)
		{
			foreach (CLParameterBase param in parameters.Values)
				if (param != null)
					param.ValueChanged -= new EventHandler(TriggerRule);
		}

		public override void ActivateRule ()
		{
			if (_IsActive)
				return;

			base.ActivateRule ();

			if (!_IsActive)
				return;

			FillParameterList(_Owner, MeasParameters, ParamNames);
			// If the parent is not a CLElementBase, null is passed and StateParameters stays
			// empty.
			FillParameterList(_Owner.Owner as CLElementBase, StateParameters, ParamNames);

			// Special handling for Unit and Vector Phase:
			if (IsVectorPhase())
				// Unit not meaningful for Vector Phase
				MeasParameters.Remove(EMeasurementParameterNames.Unit.ToString());

			// Removals touch only MeasParameters, so for these measurements the derived rules
			// never copy Unit or Detector in either direction.
			if (IsResMeasurement())
				// No Detector for resonances
				MeasParameters.Remove(EMeasurementParameterNames.Detector.ToString());
		}

		protected bool IsFirstVectorMeasurement ()
		{
			// True only when no other measurement in the machine state's ElementList has the
			// vector magnitude or vector phase flag; the owner itself is excluded.
			if (!(_Owner is CLAdaptedMeasurement) || !(_Owner.Owner is CLMachineState))
				return false;

			foreach (CLAdaptedMeasurement am in (_Owner.Owner as CLMachineState).ElementList)
				if (am != null && am != _Owner)
					if (am.MeasurementFlags(EMeasurementFlags.VectorMagRelevant) || am.MeasurementFlags(EMeasurementFlags.VectorPhaseRelevant))
						return false;

			return true;
		}

		protected bool IsFirstVectorMagnitude ()
		{
			if (!(_Owner is CLAdaptedMeasurement) || !(_Owner.Owner is CLMachineState))
				return false;

			CLParameterBase unit = GetParameterBase(_Owner.Owner as CLElementBase, EMeasurementParameterNames.Unit.ToString());
			// True when the machine state has a Unit parameter whose value is null or empty; a
			// missing Unit gives false.
			if (unit == null || !string.IsNullOrEmpty(unit.Val))
				return false;

			return true;
		}

		protected bool IsVectorPhase ()
		{
			if (!(_Owner is CLAdaptedMeasurement))
				return false;

			return (_Owner as CLAdaptedMeasurement).MeasurementFlags(EMeasurementFlags.VectorPhaseRelevant);
		}

		protected bool IsResMeasurement ()
		{
			if (!(_Owner is CLAdaptedMeasurement))
				return false;

			return (_Owner as CLAdaptedMeasurement).MeasurementFlags(EMeasurementFlags.ResMassRelevant);
		}

		public override void DeactivateRule ()
		{
			if (!_IsActive)
				return;

			// Derived classes disconnect their handlers before calling this, since after clearing
			// the parameters could no longer be reached.
			MeasParameters.Clear();
			StateParameters.Clear();

			base.DeactivateRule ();
		}

		public override bool ExecuteRule (object sender, EventArgs args)
		{
			if (!base.ExecuteRule (sender, args))
				return false;

			// Do nothing here, wait for implementing classes to do their jobs

			return true;
		}

	} // class XLCopyVectorParameterBase
} // namespace NorsaVex.Compass.Setup.DataModel.SetupRules
