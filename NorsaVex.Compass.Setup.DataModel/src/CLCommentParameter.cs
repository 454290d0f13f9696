/*
 * A parameter kind stored under the CommentParameter XML node. Apart from naming that node, it
 * relies on CLParameterBase for storing, checking and saving its value.
 */
using System;
using System.Xml.Serialization;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using NorsaVex.Compass.Setup.XmlTransmitter;


namespace NorsaVex.Compass.Setup.DataModel
{
    [CLXmlNodeName("CommentParameter")]
    public class CLCommentParameter : CLParameterBase, IValues
    {
        /// <summary>
        /// Constructor 
        /// </summary>
        public CLCommentParameter()
            : base()
        {
            Initialize();
        }

        public CLCommentParameter(string name)
            : base(name)
        {
            Initialize();
        }

        public CLCommentParameter(System.Enum name)
            : base(name)
        {
            Initialize();
        }

        private void Initialize()
        {
        }

        /// <summary>
        /// Returns the same text as the CLXmlNodeName attribute on the class.
        /// </summary>
        public override string GetXmlName()
        {
            return "CommentParameter";
        }
    }
}
