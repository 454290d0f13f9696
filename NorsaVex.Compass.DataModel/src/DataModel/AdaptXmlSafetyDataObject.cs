namespace NorsaVex.Compass.DataModel
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Xml;
    using System.Collections.Generic;
    using System.Linq;



    /// <summary>
    /// Needed for supporting old xml
    /// replaces inside xml data all xml type: NorsaVex.Compass.DataModel.SafetyObjectData
    /// with xml type: NorsaVex.Compass.DataModel.SafetyObjectDataV2
    /// and adds child elements attributes like <type="NorsaVex.Compass.DataModel.ScaleSizeF">
    /// </summary>
    public class AdaptXmlSafetyDataObject
    {
        #region private members

        private readonly string serializedViewObjects;
        private string xsiNamespaceUri;

        //xml attribute of main xml element
        //store namespace of xsi
        private readonly string xsiAttributeName = "xmlns:xsi";

        //v1 safety object data xml element name
        private readonly string sodName = @"SafetyObjectData";

        //v2 safety object data xml elmenet name
        private readonly string sodV2Name = @"SafetyObjectDataV2";

        //own xml element name, which will be added to sod xml
        private readonly string dissplaySettingsName = @"DisplaySettings";

        //xml value which contains namespace of element
        private readonly string xmlns = @"xmlns";

        //namespace of compass model
        private readonly string nameSpaceName = @"NorsaVex.Compass.DataModel";

        #endregion private members

        #region public members

        /// <summary>
        /// constructor
        /// </summary>
        public AdaptXmlSafetyDataObject(string viewObjects)
		{
			this.serializedViewObjects = viewObjects;
		}

        #endregion public members

        #region public methods

        /// <summary>
        /// check if adaption is necessary
        /// </summary>
        public bool AdaptionNeeded()
        {
            // return false if xml contains reference to v2 safetydata object
            if ( this.serializedViewObjects.Contains( this.sodV2Name ) )
            {
                return false;
            }

            //return true if xml contains reference to v1 safetydata object and v2 settings element
            return this.serializedViewObjects.Contains(this.sodName)
                   && this.serializedViewObjects.Contains(this.dissplaySettingsName);
        }

        /// <summary>
        /// if necessary adapts serialized xml safetydataobject with previously at initialisation
        /// submitted serialized viewobject to xml ver 2
        /// </summary>
        /// <returns>serialized, if necessary adopted viewobjects of safetyobject</returns>
        public string AdaptSerializedViewObjects()
        {
            //if not adaption needed return previously submitted serialized viewobjects immediately
            if (!this.AdaptionNeeded())
            {
                return this.serializedViewObjects;
            }

            var xmlViewObjectsDocument = new XmlDocument();
            // No resolver, so loading never fetches external DTDs or entities.
            xmlViewObjectsDocument.XmlResolver = null;
            xmlViewObjectsDocument.LoadXml(this.serializedViewObjects);

            // extract xsi namespace for later use
            foreach (XmlAttribute att in xmlViewObjectsDocument.DocumentElement.Attributes)
            {
                if( att.Name == this.xsiAttributeName )
                {
                    this.xsiNamespaceUri = att.Value;
                    break;
                }
            }

            //xml for xpath matching
            var sodOldNameToCompare = @"//*[contains(name(), '" + this.sodName + @"')]";

            //iterate contained sod elements
            foreach (XmlNode node in xmlViewObjectsDocument.SelectNodes( sodOldNameToCompare ))
            {
                // The node list is built before any replacement; a replaced node is skipped when
                // it has no model xmlns.
                this.AdaptSODElement(node.ParentNode, node);
            }

            //return adapted xml as string
            return xmlViewObjectsDocument.OuterXml;
        }
        #endregion public methods

        #region helper section
        #region private members

        /// <summary>
        /// dictionary employed for matching 
        /// xml sod elements to type xml tags values
        /// </summary>
        private readonly Dictionary<string, string> sodChildAttribs = new Dictionary<string, string>
        {
            {"Manual", @"ScaleSizeF"},
            {"Auto", @"ScaleSizeF"},
            {"DisplayScale", @"ScaleSizeF"},
            {"DisplaySettings", @"ScaleSizeF"},
            {"VisMode", @"SafetyObjectDataV2+Mode"}
        };
        #endregion private members

        /// <summary>
        /// adapts sod xml element
        /// </summary>
        /// <param name="parent">xml sod element parent xml element</param>
        /// <param name="child">xml sod element to adapt</param>
        /// <para>adds v2 sod element, all necessary children and add type attribute to necessary children</para>
        private void AdaptSODElement(XmlNode parent, XmlNode child)
        {
            //if sod element there
            if (child != null)
            {
                //but also xmlns attribute, which is need for rebuilding xml
                var xmlnsAttribute = this.GetXmlns(child);
                // Elements without an xmlns attribute for the model namespace are left as they
                // are.
                if( xmlnsAttribute != null )
                {
                    //prepare element name with namespace, which is needed for adding element
                    var newSdoName = xmlnsAttribute.LocalName + @":" + this.sodV2Name;

                    //create new element with sdo v2 (actual) name
                    var newSodV2 = child.OwnerDocument.CreateElement(newSdoName, xmlnsAttribute.Value);

                    //iterate all children
                    foreach ( XmlNode childNode in child.ChildNodes )
                    {
                        //clone child for adding it to sdo v2 element
                        newSodV2.AppendChild(childNode.Clone());
                    }

                    //iterate sod element attributes
                    foreach (XmlAttribute xmlAttribute in child.Attributes)
                    {
                        //clone attribut for adding it to new sod v2 element
                        newSodV2.Attributes.Append(xmlAttribute.Clone() as XmlAttribute);
                    }

                    //replace sod v1 element though sod v2 element
                    parent.ReplaceChild(newSodV2, child);

                    //iterate sod element children xml elements
                    //and add needed type attribute 
                    this.AddAttributesToElementsOfSOD(newSodV2, xmlnsAttribute);
                }
            }
        }

        /// <summary>
        /// add type attribute to sod child element
        /// </summary>
        private void AddAttributesToElementsOfSOD(XmlNode safetyDataObject, XmlAttribute attrib)
        {
            //iterate through sod child xml elments
            foreach (XmlNode node in safetyDataObject.ChildNodes)
            {
                //pick child element that needs attribs
                if (this.sodChildAttribs.ContainsKey(node.Name))
                {
                    //add xsi type attribute with appropriate namespace to xml element
                    this.AddXmlXsiTypeAttribute(node, attrib.LocalName + ":" + this.sodChildAttribs[node.Name]);

                    //add xmnls attribute to element
                    node.Attributes.Append(attrib.Clone() as XmlAttribute);
                }
            }
        }

        /// <summary>
        /// add xsi type attribute to xml element
        /// </summary>
        private void AddXmlXsiTypeAttribute(XmlNode node, string typeName)
        {
            //is node not xmlelement no further processing necessary
            if( !(node is XmlElement) )
            {
                return;
            }

            //cast node to xml element
            var xmlElement = node as XmlElement;

            //add xsi type attribute to element
            xmlElement.SetAttribute("type", this.xsiNamespaceUri, typeName);
        }

        /// <summary>
        /// get xmlns attribute of model namespace
        /// </summary>
        /// <returns>xsmlns attribute or null if no such attribute</returns>
        private XmlAttribute GetXmlns(XmlNode node)
        {
            //iterate element attributes
            foreach (XmlAttribute nodeAttribute in node.Attributes)
            {
                //check if attribute has namespace of safetyobjectdata v1
                if (nodeAttribute.Name.Contains(this.xmlns) && nodeAttribute.Value.Contains(this.nameSpaceName))
                {
                    return nodeAttribute;
                }
            }
            return null;
        }
        #endregion helper section
    }
}
