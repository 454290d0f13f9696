/*
 * Models a resource group element that serializes as a "ResourceGroup" XML node. It has no owning
 * module and accepts only XLResourceGroup data when loading.
 */
using System.Collections;
using System.Collections.Generic;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.DataModel
{
  [CLXmlNodeName("ResourceGroup")]
  public class CLResourceGroup : CLElementBase
  {
    public CLResourceGroup()
    {
      Initialize();
    }

    private void Initialize()
    {
    }

    public override string GetXmlName()
    {
      return "ResourceGroup";
    }

    public override bool HasUniqueId()
    {
      return true;
    }

    public override bool HasUniqueName()
    {
      return true;
    }

    public override CLModule Module
    {
      get { return null; }
    }

    public override void ReadFromXmlClass(XLSetupBase member)
    {
      if (!(member is XLResourceGroup))
        return;
      base.ReadFromXmlClass(member);
    }

    public override void SaveToXml(CLXmlElement element)
    {
      CLXmlElement thisElement = element.AppendChild(GetXmlName());
      base.SaveToXml(thisElement);
    }

    /// <summary>
    /// CLVim and CLImexNode members both resolve to the same _ElementList, so callers receive one
    /// mixed list. Any other member type falls through to the base lookup.
    /// </summary>
    public override IList ListOf(IMember member)
    {
      if (member is CLVim)
      {
        return _ElementList;
      }
      if (member is CLImexNode)
      {
        return _ElementList;
      }
      else
        return base.ListOf(member);
    }

  }
}
