/*
 * A parameter kind stored under the BooleanParameter XML node. Each of its constructors runs the
 * same initializer, which starts the value out as the text of false, not as null.
 */
using System;
using System.Xml.Serialization;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.DataModel
{
    [CLXmlNodeName("BooleanParameter")]
    public class CLBooleanParameter : CLParameterBase, IValues
    {
        /// <summary>
        /// Constructor 
        /// </summary>
        public CLBooleanParameter()
            : base()
        {
            Initialize();
        }

        public CLBooleanParameter(string name)
            : base(name)
        {
            Initialize();
        }

        public CLBooleanParameter(System.Enum name)
            : base(name)
        {
            Initialize();
        }

        private void Initialize()
        {
            // bool.ToString yields "False", so a new instance holds that capitalised text in the
            // base value field.
            _Val = false.ToString();
        }

        public override string GetXmlName()
        {
            return "BooleanParameter";
        }
    }

}
