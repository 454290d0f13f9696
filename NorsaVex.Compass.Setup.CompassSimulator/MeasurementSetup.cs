namespace NorsaVex.Compass.Setup.CompassSimulator
{
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ScalarMeasurementSetup))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(res))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(cs))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(rpm))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(bp))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(gdc))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(xh2ma))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(x1ma))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(x1ph))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(x2ma))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(x2ph))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(xxma))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(xxph))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(xyma))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(xyph))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(sv))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(di))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(cm))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ArrayMeasurementSetup))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(autospectrum))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(cpb6))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ThirdOctaveSetup))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(OctaveSetup))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(EnvelopeSetup))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ScalarRangeSetup))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(OrderTrackingSetup))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(FrequencySpectrumSetup))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(OrderSpectrumSetup))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(PolePositionSetup))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(PrimaryMeasurementSetup))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(BCU))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SV))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(RDA))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(RMS))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(MAX))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(MIN))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SMAX))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(MAXXY))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(RES))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(BP))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(DC))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CYDC))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CYPP))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(LV))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(RO))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(X1MA))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(RPM))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(RPMEx))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(X2MA))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(X2PH))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(X3MA))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(X3PH))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(X4MA))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(X4PH))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(XxMA))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(XxPH))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(XyMA))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(XyPH))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(XH2MA))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(PrimaryAuxMeasurementSetup))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(X1PH))]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://norsavex.com/setup")]
    public class MeasurementSetup
    {
        private int channelIdField;

        private string descriptionField;

        private int setupNumberField;

        private float updateRateField;

        private float deadbandField;

        private bool deletePreviousField;

        private string unitField;

        private bool visibleField;

        private bool machineVisibleField;

        private SetupStatus statusField;

        private int measExtensionField;

        private bool enableField;

        private MeasName measnameField;

        private int setupVersionField;

        [System.Runtime.Serialization.IgnoreDataMember]
        [System.Xml.Serialization.XmlIgnore()]
        public GenParameter[] GenericParameters { get; set; }

        public void AddGenericParameter(GenParameter parameter)
        {
            var parameters = GenericParameters != null ? new System.Collections.Generic.List<GenParameter>(GenericParameters) : new System.Collections.Generic.List<GenParameter>();
            parameters.Add(parameter);
            GenericParameters = parameters.ToArray();
        }

        public virtual string Digest
        {
            get
            {
                return string.Format("//{0}/{1}/{2}({3})", ChannelId, 8, SetupNumber, Measname);
            }
        }


        public int ChannelId
        {
            get
            {
                return this.channelIdField;
            }
            set
            {
                this.channelIdField = value;
            }
        }

        public string Description
        {
            get
            {
                return this.descriptionField;
            }
            set
            {
                this.descriptionField = value;
            }
        }

        public int SetupNumber
        {
            get
            {
                return this.setupNumberField;
            }
            set
            {
                this.setupNumberField = value;
            }
        }

        public float UpdateRate
        {
            get
            {
                return this.updateRateField;
            }
            set
            {
                this.updateRateField = value;
            }
        }

        public float Deadband
        {
            get
            {
                return this.deadbandField;
            }
            set
            {
                this.deadbandField = value;
            }
        }

        public bool DeletePrevious
        {
            get
            {
                return this.deletePreviousField;
            }
            set
            {
                this.deletePreviousField = value;
            }
        }

        public string Unit
        {
            get
            {
                return this.unitField;
            }
            set
            {
                this.unitField = value;
            }
        }

        public bool Visible
        {
            get
            {
                return this.visibleField;
            }
            set
            {
                this.visibleField = value;
            }
        }

        public bool MachineVisible
        {
            get
            {
                return this.machineVisibleField;
            }
            set
            {
                this.machineVisibleField = value;
            }
        }

        public SetupStatus Status
        {
            get
            {
                return this.statusField;
            }
            set
            {
                this.statusField = value;
            }
        }

        public int MeasExtension
        {
            get
            {
                return this.measExtensionField;
            }
            set
            {
                this.measExtensionField = value;
            }
        }

        public bool Enable
        {
            get
            {
                return this.enableField;
            }
            set
            {
                this.enableField = value;
            }
        }

        public MeasName Measname
        {
            get
            {
                return this.measnameField;
            }
            set
            {
                this.measnameField = value;
            }
        }

        public int SetupVersion
        {
            get
            {
                return this.setupVersionField;
            }
            set
            {
                this.setupVersionField = value;
            }
        }
    }
}
