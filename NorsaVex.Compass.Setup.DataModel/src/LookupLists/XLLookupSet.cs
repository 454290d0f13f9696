/*
 * Defines the XML shape of a .vc6lookup file: a LookupSet root with a version attribute and an
 * ordered mix of LookupList and LookupBase elements.
 */
using System.Collections;
using System.Xml;
using System.Xml.Serialization;
using NorsaVex.Compass.Setup;

namespace NorsaVex.Compass.Setup.DataModel.LookupLists
{
	[XmlRoot("LookupSet")]
	public class XLLookupSet
	{
		[XmlElement("LookupList",typeof(XLLookupList))]
		[XmlElement("LookupBase",typeof(XLLookupBase))]
		public ArrayList				Items;

		[XmlAttribute]
		public string					LookupSetVersion;

		public XLLookupSet()
		{
		}
	}
}
