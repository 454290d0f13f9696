using System;
using System.Xml.Serialization;

namespace NorsaVex.Compass.Setup.CompassSimulator
{
    [Serializable]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://norsavex.com/setup")]
    public class SpectrumLimitSetup
    {
        private SpectrumLimit dangerHighField;

        private SpectrumLimit alertHighField;

        private Reference referenceField;

        private SpectrumLimit alertLowField;

        private SpectrumLimit dangerLowField;

        public bool IsEmpty()
        {
            if (AlertHigh != null && AlertHigh.LimitData != null)
                return false;
            if (AlertLow != null && AlertLow.LimitData != null)
                return false;
            if (DangerHigh != null && DangerHigh.LimitData != null)
                return false;
            if (DangerLow != null && DangerLow.LimitData != null)
                return false;
            if (Reference != null && Reference.ReferenceData != null)
                return false;
            return true;
        }

        public SpectrumLimit DangerHigh
        {
            get
            {
                return this.dangerHighField;
            }
            set
            {
                this.dangerHighField = value;
            }
        }

        public SpectrumLimit AlertHigh
        {
            get
            {
                return this.alertHighField;
            }
            set
            {
                this.alertHighField = value;
            }
        }

        public Reference Reference
        {
            get
            {
                return this.referenceField;
            }
            set
            {
                this.referenceField = value;
            }
        }

        public SpectrumLimit AlertLow
        {
            get
            {
                return this.alertLowField;
            }
            set
            {
                this.alertLowField = value;
            }
        }

        public SpectrumLimit DangerLow
        {
            get
            {
                return this.dangerLowField;
            }
            set
            {
                this.dangerLowField = value;
            }
        }
    }

    [Serializable]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://norsavex.com/setup")]
    public class SpectrumLimit
    {
        private bool enableField;

        private float offsetField;

        private float logOffsetField;

        private int smearingFactorField;

        private float[] limitDataField;

        public bool IsEmpty()
        {
            return LimitData == null;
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

        public float Offset
        {
            get
            {
                return this.offsetField;
            }
            set
            {
                this.offsetField = value;
            }
        }

        public float LogOffset
        {
            get
            {
                return this.logOffsetField;
            }
            set
            {
                this.logOffsetField = value;
            }
        }

        public int SmearingFactor
        {
            get
            {
                return this.smearingFactorField;
            }
            set
            {
                this.smearingFactorField = value;
            }
        }

        public float[] LimitData
        {
            get
            {
                return this.limitDataField;
            }
            set
            {
                this.limitDataField = value;
            }
        }
    }

    [Serializable]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://norsavex.com/setup")]
    public class Reference
    {
        private bool enableField;

        private int resolutionField;

        private double unixTimeStampField;

        private float[] referenceDataField;

        public bool IsEmpty()
        {
            return ReferenceData == null;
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

        public int Resolution
        {
            get
            {
                return this.resolutionField;
            }
            set
            {
                this.resolutionField = value;
            }
        }

        public double UnixTimeStamp
        {
            get
            {
                return this.unixTimeStampField;
            }
            set
            {
                this.unixTimeStampField = value;
            }
        }

        public float[] ReferenceData
        {
            get
            {
                return this.referenceDataField;
            }
            set
            {
                this.referenceDataField = value;
            }
        }
    }
}
