/*
 * Describes one validation: its description, precondition and condition set, plus the ID and
 * Target attributes by which the provider indexes and filters it.
 */
using System.Xml.Serialization;

using NorsaVex.Compass.Setup.DataModel.Validation;

namespace NorsaVex.Compass.Setup.DataModel.Validation
{	
	public class XLValidation  
	{
    public string Description;
    public XLPrecondition    Precondition;
    public XLConditionSet    ConditionSet;
    
    [XmlAttribute]
    public string            ID;
    [XmlAttribute]
    public XTValidationTarget Target;
  } 
}
