using System;
using System.Xml.Serialization;

namespace NorsaVex.Compass.Setup.CompassSimulator
{
    [Serializable]
    [XmlInclude(typeof(res))]
    [XmlInclude(typeof(cs))]
    [XmlInclude(typeof(rpm))]
    [XmlInclude(typeof(bp))]
    [XmlInclude(typeof(gdc))]
    [XmlInclude(typeof(xh2ma))]
    [XmlInclude(typeof(x1ma))]
    [XmlInclude(typeof(x1ph))]
    [XmlInclude(typeof(x2ma))]
    [XmlInclude(typeof(x2ph))]
    [XmlInclude(typeof(xxma))]
    [XmlInclude(typeof(xxph))]
    [XmlInclude(typeof(xyma))]
    [XmlInclude(typeof(xyph))]
    [XmlInclude(typeof(sv))]
    [XmlInclude(typeof(di))]
    [XmlInclude(typeof(cm))]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://norsavex.com/setup")]
    public class ScalarMeasurementSetup : MeasurementSetup
    {
        private int machineStateField;

        private TrendLimit trendField;

        private ScalarLimit limitsField;

        public override string Digest
        {
            get
            {
                return string.Format("//{0}/{1}/{2}({3})", ChannelId, MachineState, SetupNumber, Measname);
            }
        }
        public int MachineState
        {
            get
            {
                return machineStateField;
            }
            set
            {
                machineStateField = value;
            }
        }

        public TrendLimit Trend
        {
            get
            {
                return trendField;
            }
            set
            {
                trendField = value;
            }
        }

        public ScalarLimit Limits
        {
            get
            {
                return limitsField;
            }
            set
            {
                limitsField = value;
            }
        }
    }
}
