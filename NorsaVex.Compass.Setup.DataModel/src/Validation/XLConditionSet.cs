/*
 * Wraps a validation's conditions, serialized as repeated Condition elements.
 */
using System.Xml.Serialization;


namespace NorsaVex.Compass.Setup.DataModel.Validation
{
  public class XLConditionSet
	{
    [XmlElement("Condition")]
		public XLCondition[] Condition;
	}
}
