/*
 * Builds and checks the XML setup document: an XML 1.0 declaration with UTF-8 encoding and a root
 * element that carries a layout version attribute. Callers can create an empty document, grade a
 * loaded one by its root name and version, pass it to the layout file provider to get the plant
 * node, or map its first child element to a type by name through CLXmlNodeNameAttribute.
 */
namespace NorsaVex.Compass.Setup.Controller
{
    using NorsaVex.Compass.Setup.DataModel;
    using NorsaVex.Compass.Setup.XmlTransmitter;
    using System;
    using System.Text;
    using System.Xml;

    public class CLXmlHandler
    {
        public const string VersionAttributeName = "LayoutVersion";
        public const string SetupFileRootElementName = "Compass6000Setup";
        public const string LayoutVersion = "2.0";

        public XmlDocument CreateXmlDocument()
        {
            XmlDocument document = new XmlDocument();
            XmlDeclaration newChild = document.CreateXmlDeclaration("1.0", Encoding.UTF8.WebName, null);
            document.AppendChild(newChild);
            XmlElement element = document.CreateElement(SetupFileRootElementName);
            XmlAttribute attribute = document.CreateAttribute(VersionAttributeName);
            attribute.Value = "2.0";
            element.Attributes.Append(attribute);
            document.AppendChild(element);
            return document;
        }

        /// <summary>
        /// Returns -1 for a null document, a missing root, or a root whose name differs from the
        /// expected one when case is ignored. Returns -2 when the version attribute is absent, 0
        /// when it equals "2.0" exactly, and 1 for any other value, such as "1.5".
        /// </summary>
        public int ValidateXmlDocument(XmlDocument xmlDoc)
        {
            if (xmlDoc == null)
            {
                return -1;
            }
            if ((xmlDoc.DocumentElement == null) || (xmlDoc.DocumentElement.Name.ToLower() != SetupFileRootElementName.ToLower()))
            {
                return -1;
            }
            XmlAttribute attribute = xmlDoc.DocumentElement.Attributes[VersionAttributeName];
            if (attribute == null)
            {
                return -2;
            }
            if (attribute.Value == "2.0")
            {
                return 0;
            }
            return 1;
        }

        public global::XLElementBase GetPlantNode(XmlDocument xmlDoc)
        {
            // The as cast yields null when the provider returns something other than an
            // XLElementBase.
            return CLLayoutFileProvider.Instance.ReadLayoutFile(xmlDoc) as global::XLElementBase;
        }

        public CLXmlElement GetFirstChild(XmlDocument xmlDoc)
        {
            if (xmlDoc == null)
            {
                return null;
            }
            // Unlike ValidateXmlDocument, this match on the root name is case-sensitive.
            if ((xmlDoc.DocumentElement == null) || (xmlDoc.DocumentElement.Name != SetupFileRootElementName))
            {
                return null;
            }
            if (xmlDoc.DocumentElement.FirstChild == null)
            {
                return null;
            }
            // If the first child node is not an element, such as a comment, the cast passes null
            // to the CLXmlElement constructor, and GetFirstChildType checks for that.
            return new CLXmlElement(xmlDoc.DocumentElement.FirstChild as XmlElement);
        }

        public Type GetFirstChildType(XmlDocument xmlDoc)
        {
            CLXmlElement firstChild = this.GetFirstChild(xmlDoc);
            if ((firstChild == null) || (firstChild.XmlElement == null))
            {
                return null;
            }
            string name = firstChild.XmlElement.Name;
            // Scans every type in the assembly that defines CLXmlNodeNameAttribute and returns the
            // first one whose XML name matches the element name when case is ignored, or null if
            // none does.
            Type[] types = typeof(CLXmlNodeNameAttribute).Assembly.GetTypes();
            if ((types != null) && (types.Length != 0))
            {
                foreach (Type type in types)
                {
                    string xmlName = CLXmlNodeNameAttribute.GetXmlName(type);
                    if ((xmlName != null) && (xmlName.ToLower() == name.ToLower()))
                    {
                        return type;
                    }
                }
            }
            return null;
        }
    }
}
