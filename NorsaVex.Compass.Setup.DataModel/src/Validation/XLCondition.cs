/*
 * Holds one condition's formula and message, plus an ID taken from the ID attribute.
 */
using System.Xml.Serialization;

namespace NorsaVex.Compass.Setup.DataModel.Validation
{
	public class XLCondition  
	{
		public string Formula;
		public XLMessage Message;
    [XmlAttribute("ID")]
		public string ConditionID;
  } 
}
