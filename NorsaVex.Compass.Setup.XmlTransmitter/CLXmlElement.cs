using System.Xml;

namespace NorsaVex.Compass.Setup.XmlTransmitter
{
	/// <summary>
	/// Writing side of the setup file: wraps one XmlElement so that SaveToXml can add child
	/// elements and attributes to it. What it writes is read back through the XL* classes.
	/// </summary>
	public class CLXmlElement
	{
		private XmlElement _XmlElement;

		public CLXmlElement(XmlElement xmlElement)
		{
			_XmlElement = xmlElement;
		}

		public XmlElement XmlElement
		{
			get { return _XmlElement; }
		}

		public string LocalName
		{
			get { return _XmlElement.LocalName; }
		}

		/// <summary>
		/// Appends a new child element with the given name and returns it.
		/// </summary>
		public CLXmlElement AppendChild(string name)
		{
			XmlElement child = _XmlElement.OwnerDocument.CreateElement(name);
			_XmlElement.AppendChild(child);
			return new CLXmlElement(child);
		}

		/// <summary>
		/// Sets an attribute; a null value is written as an empty attribute.
		/// </summary>
		public void AppendAttribute(string name, string value)
		{
			_XmlElement.SetAttribute(name, value ?? string.Empty);
		}
	}
}
