// The hand-written part of the setup types, in the manner of VC6000SetupEx and SMMResource in
// SetupResourceStubs.cs: the generic parameters travel with the whole channel (AllGeneric) and are
// handed to the channel setting and to each measurement by node id, machine state and setup number.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace NorsaVex.Compass.Setup.CompassSimulator
{
    public partial class BaseChannelSetup
    {
        [IgnoreDataMember]
        [XmlIgnore]
        public GenParameter[] GenericParameters { get; set; }

        public void AddGenericParameter(GenParameter parameter)
        {
            var arrList = GenericParameters != null ? new List<GenParameter>(GenericParameters) : new List<GenParameter>();
            arrList.Add(parameter);
            GenericParameters = arrList.ToArray();
        }
    }

    public partial class ChannelSetupDataEx
    {
        private GenParameter[] allGenericField;

        public ChannelSetupDataEx()
        {
        }

        public ChannelSetupDataEx(ChannelSetupData basic)
        {
            Type t = basic.GetType();
            System.Reflection.PropertyInfo[] pl = t.GetProperties();
            foreach (System.Reflection.PropertyInfo pi in pl)
            {
                if (pi.CanWrite)
                    pi.SetValue(this, pi.GetValue(basic, null), null);
            }
            AllGeneric = GetAllGenericParameters();
        }

        /// <summary>
        /// The generic parameters of the channel setting and of every measurement, in that order.
        /// </summary>
        public GenParameter[] GetAllGenericParameters()
        {
            List<GenParameter> genericParameters = new List<GenParameter>();
            if (ChannelSetting != null && ChannelSetting.GenericParameters != null)
                genericParameters.AddRange(ChannelSetting.GenericParameters);
            foreach (MeasurementSetup[] list in new MeasurementSetup[][] { PrimaryMeasurements, ScalarMeasurements, ArrayMeasurements })
            {
                if (list == null)
                    continue;
                foreach (var m in list)
                {
                    if (m.GenericParameters != null)
                        genericParameters.AddRange(m.GenericParameters);
                }
            }
            return genericParameters.ToArray();
        }

        public GenParameter[] AllGeneric
        {
            get
            {
                return this.allGenericField;
            }
            set
            {
                this.allGenericField = value;
            }
        }

        public void AddToAllGenericParameters(ArrayList parameters)
        {
            if (this.allGenericField != null)
                parameters.AddRange(this.allGenericField);
            this.allGenericField = (GenParameter[])parameters.ToArray(typeof(GenParameter));
        }

        /// <summary>
        /// Hands each parameter of AllGeneric to the measurement with its setup number (primary
        /// measurements under machine state GenParameter.MsPrimary, the others under their own
        /// machine state); the rest belongs to the channel setting.
        /// </summary>
        public void DistributeGenericParameters()
        {
            if (AllGeneric == null)
                return;
            foreach (var gp in AllGeneric)
            {
                MeasurementSetup owner = null;
                if (PrimaryMeasurements != null && gp.MachineState == GenParameter.MsPrimary)
                    foreach (var m in PrimaryMeasurements)
                        if (m.SetupNumber == gp.SetupNo) owner = m;
                if (owner == null && ScalarMeasurements != null)
                    foreach (var m in ScalarMeasurements)
                        if (m.SetupNumber == gp.SetupNo && m.MachineState == gp.MachineState) owner = m;
                if (owner == null && ArrayMeasurements != null)
                    foreach (var m in ArrayMeasurements)
                        if (m.SetupNumber == gp.SetupNo && m.MachineState == gp.MachineState) owner = m;
                if (owner != null)
                    owner.AddGenericParameter(gp);
                else if (ChannelSetting != null)
                    ChannelSetting.AddGenericParameter(gp);
            }
        }
    }
}
