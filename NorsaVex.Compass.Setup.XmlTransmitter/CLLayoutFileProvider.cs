using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace NorsaVex.Compass.Setup.XmlTransmitter
{
	/// <summary>
	/// Reads setup and layout files into the XL* classes. A file holds one node under the root
	/// "Compass6000Setup" (the form the model saves); the node's element name tells its XL* type.
	/// New elements are made from layout templates in LayoutPath:
	/// &lt;Kind&gt;.xml (GetLayoutByType), &lt;Kind&gt;_&lt;Variant&gt;.xml (GetLayoutByType with a variant),
	/// SMM/&lt;ApplicationId&gt;.xml, PrimaryMeasurement/&lt;LayoutName&gt;.xml,
	/// AdaptedMeasurement/&lt;Type&gt;.xml and VirtualAdaptedMeasurement/&lt;Type&gt;.xml.
	/// A missing template gives null.
	/// </summary>
	public class CLLayoutFileProvider : CLProviderBase
	{
		public const string SetupFileRootElementName = "Compass6000Setup";
		public const string LayoutFileExt = ".xml";

		private static readonly CLLayoutFileProvider _Instance = new CLLayoutFileProvider();

		/// <summary>Element name → XL* type, as the model saves each node kind.</summary>
		private static readonly Dictionary<string, Type> _NodeTypes = new Dictionary<string, Type>
		{
			{ "Plant", typeof(XLPlant) },
			{ "OPCServer", typeof(XLOPCServer) },
			{ "VC6000", typeof(XLVC6000) },
			{ "SMM", typeof(XLSMM) },
			{ "ResourceGroup", typeof(XLResourceGroup) },
			{ "Vim", typeof(XLVim) },
			{ "ImexNode", typeof(XLImexNode) },
			{ "Module", typeof(XLModule) },
			{ "Channel", typeof(XLChannel) },
			{ "Measurement", typeof(XLMeasurement) },
			{ "PrimaryMeasurement", typeof(XLPrimaryMeasurement) },
			{ "AdaptedMeasurement", typeof(XLAdaptedMeasurement) },
			{ "MachineState", typeof(XLMachineState) },
			{ "CMM", typeof(XLCMM) },
			{ "MachineGroup", typeof(XLMachineGroup) },
			{ "Machine", typeof(XLMachine) },
			{ "MachineStateSetup", typeof(XLMachineStateSetup) },
			{ "ControllingMeasurement", typeof(XLControllingMeasurement) },
			{ "MachineStateLimit", typeof(XLMachineStateLimit) },
			{ "BooleanParameter", typeof(XLBooleanParameter) },
			{ "CommentParameter", typeof(XLCommentParameter) },
			{ "ComplexParameter", typeof(XLComplexParameter) },
			{ "ExpressionParameter", typeof(XLExpressionParameter) },
			{ "DoubleParameter", typeof(XLDoubleParameter) },
			{ "FormulaParameter", typeof(XLFormulaParameter) },
			{ "IntegerParameter", typeof(XLIntegerParameter) },
			{ "LookupParameter", typeof(XLLookupParameter) },
			{ "CheckboxParameter", typeof(XLCheckboxParameter) },
			{ "PhysicalParameter", typeof(XLPhysicalParameter) },
			{ "ParameterBase", typeof(XLParameterBase) },
			{ "ReferenceParameter", typeof(XLReferenceParameter) },
			{ "IndexReferenceParameter", typeof(XLIndexReferenceParameter) },
			{ "SMMReferenceParameter", typeof(XLSMMReferenceParameter) },
			{ "ChannelTaskReferenceParameter", typeof(XLChannelTaskReferenceParameter) },
			{ "MachineReferenceParameter", typeof(XLMachineReferenceParameter) },
			{ "PlantReferenceParameter", typeof(XLPlantReferenceParameter) },
			{ "StringParameter", typeof(XLStringParameter) },
			{ "ValuePairParameter", typeof(XLValuePairParameter) },
			{ "SMMLayout", typeof(XLSMMLayout) },
			{ "PropertyLayout", typeof(XLPropertyLayout) },
			{ "ViewLayout", typeof(XLViewLayout) },
			{ "LayoutBase", typeof(XLLayoutBase) },
			{ "BusinessRule", typeof(XLBusinessRuleRef) },
			{ "SetupRule", typeof(XLSetupRuleRef) },
		};

		private static readonly Dictionary<string, XmlSerializer> _Serializers = new Dictionary<string, XmlSerializer>();

		private string _LayoutPath;

		private CLLayoutFileProvider()
		{
			// CodeBase is where the assembly was loaded from, also when it runs from a shadow copy.
			string assemblyPath = new Uri(typeof(CLLayoutFileProvider).Assembly.CodeBase).LocalPath;
			_LayoutPath = Path.Combine(Path.Combine(Path.GetDirectoryName(assemblyPath), "Setup"), "Layout");
		}

		public static CLLayoutFileProvider Instance
		{
			get { return _Instance; }
		}

		/// <summary>Directory of the layout templates (default: Setup/Layout beside this assembly).</summary>
		public string LayoutPath
		{
			get { return _LayoutPath; }
			set { _LayoutPath = value; }
		}

		/// <summary>
		/// The element name a node of this XL* type is saved under, or null.
		/// </summary>
		public static string GetElementName(Type type)
		{
			foreach (KeyValuePair<string, Type> entry in _NodeTypes)
			{
				if (entry.Value == type)
					return entry.Key;
			}
			return null;
		}

		/// <summary>
		/// The serializer for a node saved under elementName, or null for an unknown name.
		/// </summary>
		public static XmlSerializer GetSerializer(string elementName)
		{
			Type type;
			if (elementName == null || !_NodeTypes.TryGetValue(elementName, out type))
				return null;
			lock (_Serializers)
			{
				XmlSerializer serializer;
				if (!_Serializers.TryGetValue(elementName, out serializer))
				{
					XmlRootAttribute root = new XmlRootAttribute(elementName);
					root.Namespace = "";
					serializer = new XmlSerializer(type, root);
					_Serializers.Add(elementName, serializer);
				}
				return serializer;
			}
		}

		/// <summary>
		/// Loads a setup or layout file. Throws when the file is missing or no XML.
		/// </summary>
		public XmlDocument ReadLayoutFile(string path)
		{
			XmlDocument document = new XmlDocument();
			document.Load(path);
			return document;
		}

		/// <summary>
		/// The node a setup document holds: the first element under Compass6000Setup (or the
		/// document element itself when it is a node). Null for an empty document; an unknown
		/// element name throws.
		/// </summary>
		public XLSetupBase ReadLayoutFile(XmlDocument document)
		{
			if (document == null || document.DocumentElement == null)
				return null;
			XmlElement node = document.DocumentElement;
			if (node.Name == SetupFileRootElementName)
			{
				node = null;
				foreach (XmlNode child in document.DocumentElement.ChildNodes)
				{
					if (child is XmlElement)
					{
						node = (XmlElement)child;
						break;
					}
				}
				if (node == null)
					return null;
			}
			XmlSerializer serializer = GetSerializer(node.Name);
			if (serializer == null)
				throw new InvalidOperationException(string.Format("Unknown setup element '{0}'.", node.Name));
			using (XmlNodeReader reader = new XmlNodeReader(node))
			{
				return serializer.Deserialize(reader) as XLSetupBase;
			}
		}

		public XLSetupBase GetLayoutByType(Type type)
		{
			return ReadTemplate(GetElementName(type));
		}

		/// <summary>
		/// The template of this kind for one variant (e.g. a limit type): &lt;Kind&gt;_&lt;Variant&gt;.xml.
		/// </summary>
		public XLSetupBase GetLayoutByType(Type type, Enum variant)
		{
			string name = GetElementName(type);
			if (name == null)
				return null;
			return ReadTemplate(name + "_" + variant);
		}

		/// <summary>The rack module template of an SMM application (e.g. "SM-610-A04").</summary>
		public XLSetupBase GetSMMLayout(string applicationId)
		{
			if (string.IsNullOrEmpty(applicationId))
				return null;
			return ReadTemplate(Path.Combine("SMM", applicationId));
		}

		/// <summary>A primary measurement template by layout name (lookup "MeasurementType", OPC value).</summary>
		public XLSetupBase GetPrimMeasLayout(string layoutName)
		{
			if (string.IsNullOrEmpty(layoutName))
				return null;
			return ReadTemplate(Path.Combine("PrimaryMeasurement", layoutName));
		}

		public XLSetupBase GetAdaptedMeasurementLayout(EAdaptedMeasurementType type)
		{
			return ReadTemplate(Path.Combine("AdaptedMeasurement", type.ToString()));
		}

		/// <summary>By the name of an EAdaptedMeasurementType member.</summary>
		public XLSetupBase GetAdaptedMeasurementLayout(string type)
		{
			if (string.IsNullOrEmpty(type))
				return null;
			return ReadTemplate(Path.Combine("AdaptedMeasurement", type));
		}

		public XLSetupBase GetVirtualAdaptedMeasurementLayout(EAdaptedMeasurementType type)
		{
			return ReadTemplate(Path.Combine("VirtualAdaptedMeasurement", type.ToString()));
		}

		private XLSetupBase ReadTemplate(string name)
		{
			if (name == null)
				return null;
			string path = Path.Combine(_LayoutPath, name + LayoutFileExt);
			if (!File.Exists(path))
			{
				log.Warn(string.Format("Layout file {0} not found.", path));
				return null;
			}
			return ReadLayoutFile(ReadLayoutFile(path));
		}
	}
}
