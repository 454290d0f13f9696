/*
 * A lookup parameter stored under the CheckboxParameter XML node. It adds no state of its own and
 * inherits all value handling from CLLookupParameter, supplying only its node name.
 */
using System;
using System.Xml.Serialization;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using NorsaVex.Compass.Setup.XmlTransmitter;


namespace NorsaVex.Compass.Setup.DataModel
{
    [CLXmlNodeName("CheckboxParameter")]
    public class CLCheckboxParameter : CLLookupParameter, IValues
    {
        /// <summary>
        /// Constructor 
        /// </summary>
        public CLCheckboxParameter()
            : base()
        {
            Initialize();
        }

        public CLCheckboxParameter(string name)
            : base(name)
        {
            Initialize();
        }

        public CLCheckboxParameter(System.Enum name)
            : base(name)
        {
            Initialize();
        }

        private void Initialize()
        {
        }

        /// <summary>
        /// Returns the same text as the CLXmlNodeName attribute on the class, so the saved and
        /// declared node names agree.
        /// </summary>
        public override string GetXmlName()
        {
            return "CheckboxParameter";
        }
    }
}
