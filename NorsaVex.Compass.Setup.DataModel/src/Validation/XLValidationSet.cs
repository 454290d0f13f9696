/*
 * Root of a validation file: a ValidationSet element with a description, repeated Validation
 * elements and a ValidationVersion attribute that is checked on load.
 */
using System.Xml.Serialization;

using NorsaVex.Compass.Setup.DataModel.Validation;

namespace NorsaVex.Compass.Setup.DataModel.Validation
{
  [XmlRoot("ValidationSet", Namespace="", IsNullable=false)]
  public class XLValidationSet
	{
    public string Description;

    [XmlElement("Validation")]
    public XLValidation[] Validation;
    [XmlAttribute]
    public string ValidationVersion;
  }
}
