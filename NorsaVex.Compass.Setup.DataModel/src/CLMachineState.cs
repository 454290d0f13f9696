/*
 * Represents one machine state under a channel, identified by its Index and holding adapted
 * measurements. Its displayed name and Active flag come from a CLMachineStateSetup. It subscribes
 * to that setup's name and change events and raises its own when they fire. The Index serves both
 * as the state number for name lookup and as part of the node key. Create builds a new state from
 * the layout for XLMachineState; a state without a setup takes one in CreateReferences from the
 * owning channel's machine.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using NorsaVex.Compass;
using NorsaVex.Compass.Setup;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.DataModel
{
    /// <summary>
    /// Machine state of a channel
    /// </summary>
    [CLXmlNodeName("MachineState")]
    public class CLMachineState : CLElementBase
    {
        #region Static methods

        /// <summary>
        /// Throws BaseException when the layout is missing or does not produce a CLMachineState;
        /// otherwise the new state gets the given setup and is marked loaded.
        /// </summary>
        public static CLMachineState Create(CLMachineStateSetup machineStateSetup)
        {
            XLSetupBase machineStateLayoutFile = CLLayoutFileProvider.Instance.GetLayoutByType(typeof(XLMachineState));
            if (machineStateLayoutFile == null)
                throw new BaseException("Layoutfile for MachineState is missing!");

            CLMachineState machineState = CLXmlSetup.CreateElement(machineStateLayoutFile) as CLMachineState;
            if (machineState == null)
                throw new BaseException("Error creating MachineState element!");

            machineState.MachineStateSetup = machineStateSetup;
            machineState.IsLoaded = true;

            return machineState;
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Setup whose events this state handles; assign it only through MachineStateSetup so that
        /// the subscriptions move with it.
        /// </summary>
        protected CLMachineStateSetup _MachineStateSetup;

        public CLMachineState()
        {
        }

        public CLMachineState(CLMachineStateSetup state)
        {
            Initialize(state);
        }

        #endregion

        #region Initializition
        /// <summary>
        /// Initialier of all member
        /// </summary>
        /// <param name="state">Machine state setup</param>
        private void Initialize(CLMachineStateSetup state)
        {
            MachineStateSetup = state;
        }
        #endregion

        /// <see cref="CLSetupBase.GetXmlName" />
        public override string GetXmlName() { return "MachineState"; }

        public override bool HasGeneratedNodeName()
        {
            return true;
        }

        public virtual CLMachineStateSetup MachineStateSetup
        {
            get
            {
                return _MachineStateSetup;
            }
            set
            {
                // Reassigning the same setup does nothing. Otherwise the handlers move from the
                // old setup to the new one, and name and change notifications are raised, because
                // NodeName and Active depend on the setup.
                if (_MachineStateSetup != value)
                {
                    if (_MachineStateSetup != null)
                    {
                        _MachineStateSetup.NodeNameChanged -= _MachineStateRefChangedName;
                        _MachineStateSetup.Changed -= _MachineStateRefChanged;
                    }

                    _MachineStateSetup = value;

                    if (_MachineStateSetup != null)
                    {
                        _MachineStateSetup.NodeNameChanged += _MachineStateRefChangedName;
                        _MachineStateSetup.Changed += _MachineStateRefChanged;
                    }

                    OnNodeNameChanged();
                    OnChanged();
                }
            }
        }

        /// <summary>
        /// If the refered CLMachineStateSetup
        /// is modified then this machinestate has been modified
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="args">The arguments passed with the event</param>
        private void _MachineStateRefChanged(Object sender, EventArgs args)
        {
            // Only events from the setup currently held are forwarded; a sender that is no longer
            // the current setup is ignored.
            if (sender is CLMachineStateSetup && sender == _MachineStateSetup)
                this.OnChanged();
        }

        /// <summary>
        /// If the refered CLMachineStateSetup oviride it name then we should 
        /// use that value for this name
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="args">The arguments passed with the event</param>
        private void _MachineStateRefChangedName(Object sender, EventArgs args)
        {
            if (sender is CLMachineStateSetup && sender == _MachineStateSetup)
                this.OnNodeNameChanged();
        }

        /// <summary>
        /// The name is looked up in the setup by this state's index and is null without a setup.
        /// The setter discards any value, so the name cannot be overridden.
        /// </summary>
        public override string NodeName
        {
            get
            {
                if (_MachineStateSetup != null)
                    return _MachineStateSetup.GetMachineStateName(MachineStateIndex);
                return null;
            }
            set { }
        }


        public override string FullName
        {
            get
            {
                // Example: an owner whose full name is M\Ch1, with no name available and Index 2,
                // gives M\Ch1\2. A non-element owner contributes "-".
                return string.Format("{0}\\{1}", Owner is CLElementBase ? (Owner as CLElementBase).FullName : "-", (NodeName != null ? NodeName : Index.ToString()));
            }
        }

        protected override void UpdateNodeKey(object sender, EventArgs args)
        {
            // Keys are built from the index rather than the name, since the name depends on the
            // setup. For example, an owner key K and Index 3 give K/3, and a missing element owner
            // gives -1/3.
            _NodeKey = string.Format("{0}/{1}", Owner is CLElementBase ? (Owner as CLElementBase).NodeKey : "-1", Index);
            _LocalKey = string.Format("//{0}/{1}", Owner is CLElementBase ? (Owner as CLElementBase).NodeId : -1, Index);
        }

        public override Boolean Active
        {
            // Follows the setup's Active flag and is false without a setup; assignments are
            // ignored.
            get 
            {
                if (_MachineStateSetup == null)
                    return false;

                return _MachineStateSetup.Active;
            }

            set
            {
            }
        }

        public int MachineStateIndex
        {
            // Same value as Index, which doubles as the machine state number.
            get { return Index; }
        }

        public bool HasVirtualAdaptedMeasurements
        {
            get
            {
                // Returns true at the first measurement with the Virtual flag; null entries are
                // skipped.
                foreach (CLAdaptedMeasurement measurement in ElementList)
                {
                    if (measurement != null && measurement.MeasurementFlags(EMeasurementFlags.Virtual))
                        return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Returns the first adapted measurement whose kind is Vector, or null.
        /// </summary>
        public CLAdaptedMeasurement GetVectorMeasurement()
        {
            foreach (var entry in ElementList)
            {
                var measurement = entry as CLAdaptedMeasurement;
                if (measurement != null && measurement.MeasurementKind == EMeasurementKind.Vector)
                    return measurement;
            }

            return null;
        }

        /// <summary>
        /// Returns true when any adapted measurement has the given type.
        /// </summary>
        public bool HasMeasurementOfType(EAdaptedMeasurementType type)
        {
            foreach (var entry in ElementList)
            {
                var measurement = entry as CLAdaptedMeasurement;
                if (measurement != null && measurement.MeasurementType == type)
                    return true;
            }

            return false;
        }

        #region References

        /// <see cref="CLMemberBase.CreateReferences" />
        public override void CreateReferences()
        {
            // The node key is refreshed first. A state without a setup and with a non-negative
            // Index takes the setup of its channel's machine, which is the controlling SMM's setup
            // when that machine has one.
            UpdateNodeKey(this, EventArgs.Empty);

            if (MachineStateSetup == null && Index >= 0)
            {
                if (Owner is CLChannel && (Owner as CLChannel).Machine != null)
                    MachineStateSetup = (Owner as CLChannel).Machine.MachineStateSetup;
            }

            base.CreateReferences();
        }

        /// <see cref="CLMemberBase.ReleaseReferences" />
        public override void ReleaseReferences()
        {
            base.ReleaseReferences();
        }
        #endregion

        #region Access XML
        /// <see cref="CLSetupBase.SaveToXml" />
        /// 
        public override void SaveToXml(CLXmlElement element)
        {
            CLXmlElement rnode = element.AppendChild("MachineState");
            base.SaveToXml(rnode);
        }
        #endregion


        #region Cut & Paste

        /// <see cref="CLElementBase.CanCopy" />
        public override bool CanCopy(CLMemberBase source, out string reason)
        {
            reason = null;

            // A state that has an owner refuses a source whose Index differs, returning false with
            // a null reason; otherwise the base decides.
            if (Owner != null && Index != source.Index)
                return false;

            return base.CanCopy(source, out reason);
        }

        /// <see cref="CLElementBase.CopyFrom" />
        public override void CopyFrom(CLMemberBase source)
        {
            base.CopyFrom(source);
        }
        #endregion

        #region IEditable


        public override IList ListOf(IMember member)
        {
            // Adapted measurements are placed in this state's own element list; other types are
            // resolved by the base.
            if (member is CLAdaptedMeasurement)
                return _ElementList;

            return base.ListOf(member);
        }

        #endregion
    }
}
