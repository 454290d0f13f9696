/*
 * Root of a rule file: a version attribute, a description and the rules, written as repeated
 * SetupRule elements without a wrapper.
 */
using System.Xml.Serialization;


namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{

  #region --- Class XLSetupRuleSet ---

  [XmlRoot("SetupRuleSet", Namespace = "", IsNullable = false)]
  public class XLSetupRuleSet
	{
    [XmlAttribute]
    public string RuleVersion;

    public string Description;

    [XmlElement("SetupRule")]
    public XLSetupRule[] SetupRule;
  }
  #endregion

}
