/*
 * XLElementBase nodes nest through their ElementList, ParameterList, LayoutList and SetupRuleList
 * wrappers. On each wrapper's Items array, XmlElement attributes map an element name to a concrete
 * class. When reading, XmlSerializer picks the class from the tag; when writing, it picks the tag
 * from the object's exact runtime class. Leaf data sits in XT* fields, and optional int attributes
 * are controlled by their paired Specified flags.
 */
using System.Xml.Serialization;
using NorsaVex.Compass.Setup.XmlTransmitter;

// The XL* classes are the XmlSerializer form of the setup and layout files. They stand in the
// global namespace, where the model names them (global::XLElementBase). Element and attribute
// names follow what the model's SaveToXml writes, so a saved setup loads back.

/// <summary>Base of every node of a setup file: elements, parameters, layouts, rule references.</summary>
public class XLSetupBase
{
}

/// <summary>Children of an element: every element kind, by the element name it is saved under.</summary>
public class XLElementList
{
	/// <summary>
	/// Items keeps children in document order, whatever their kind. Writing an object whose exact
	/// class is not listed here makes XmlSerializer throw InvalidOperationException, so any new
	/// element class must be added to this list.
	/// </summary>
	[XmlElement("Plant", typeof(XLPlant))]
	[XmlElement("OPCServer", typeof(XLOPCServer))]
	[XmlElement("VC6000", typeof(XLVC6000))]
	[XmlElement("SMM", typeof(XLSMM))]
	[XmlElement("ResourceGroup", typeof(XLResourceGroup))]
	[XmlElement("Vim", typeof(XLVim))]
	[XmlElement("ImexNode", typeof(XLImexNode))]
	[XmlElement("Module", typeof(XLModule))]
	[XmlElement("Channel", typeof(XLChannel))]
	[XmlElement("Measurement", typeof(XLMeasurement))]
	[XmlElement("PrimaryMeasurement", typeof(XLPrimaryMeasurement))]
	[XmlElement("AdaptedMeasurement", typeof(XLAdaptedMeasurement))]
	[XmlElement("MachineState", typeof(XLMachineState))]
	[XmlElement("CMM", typeof(XLCMM))]
	[XmlElement("MachineGroup", typeof(XLMachineGroup))]
	[XmlElement("Machine", typeof(XLMachine))]
	[XmlElement("MachineStateSetup", typeof(XLMachineStateSetup))]
	[XmlElement("ControllingMeasurement", typeof(XLControllingMeasurement))]
	[XmlElement("MachineStateLimit", typeof(XLMachineStateLimit))]
	public XLElementBase[] Items;
}

/// <summary>Parameters of an element, by the element name each parameter kind is saved under.</summary>
public class XLParameterList
{
	/// <summary>
	/// The "ParameterBase" entry maps the base class itself, so a plain XLParameterBase is saved
	/// under that tag rather than failing to serialize.
	/// </summary>
	[XmlElement("BooleanParameter", typeof(XLBooleanParameter))]
	[XmlElement("CommentParameter", typeof(XLCommentParameter))]
	[XmlElement("ComplexParameter", typeof(XLComplexParameter))]
	[XmlElement("ExpressionParameter", typeof(XLExpressionParameter))]
	[XmlElement("DoubleParameter", typeof(XLDoubleParameter))]
	[XmlElement("FormulaParameter", typeof(XLFormulaParameter))]
	[XmlElement("IntegerParameter", typeof(XLIntegerParameter))]
	[XmlElement("LookupParameter", typeof(XLLookupParameter))]
	[XmlElement("CheckboxParameter", typeof(XLCheckboxParameter))]
	[XmlElement("PhysicalParameter", typeof(XLPhysicalParameter))]
	[XmlElement("ParameterBase", typeof(XLParameterBase))]
	[XmlElement("ReferenceParameter", typeof(XLReferenceParameter))]
	[XmlElement("IndexReferenceParameter", typeof(XLIndexReferenceParameter))]
	[XmlElement("SMMReferenceParameter", typeof(XLSMMReferenceParameter))]
	[XmlElement("ChannelTaskReferenceParameter", typeof(XLChannelTaskReferenceParameter))]
	[XmlElement("MachineReferenceParameter", typeof(XLMachineReferenceParameter))]
	[XmlElement("PlantReferenceParameter", typeof(XLPlantReferenceParameter))]
	[XmlElement("StringParameter", typeof(XLStringParameter))]
	[XmlElement("ValuePairParameter", typeof(XLValuePairParameter))]
	public XLParameterBase[] Items;
}

/// <summary>
/// Layouts of an element or a parameter, keyed by tag just like the other lists.
/// </summary>
public class XLLayoutList
{
	/// <summary>
	/// "LayoutBase" lets a plain XLLayoutBase round-trip as well as its three subclasses.
	/// </summary>
	[XmlElement("SMMLayout", typeof(XLSMMLayout))]
	[XmlElement("PropertyLayout", typeof(XLPropertyLayout))]
	[XmlElement("ViewLayout", typeof(XLViewLayout))]
	[XmlElement("LayoutBase", typeof(XLLayoutBase))]
	public XLLayoutBase[] Items;
}

public class XLSetupRuleList
{
	/// <summary>
	/// Both rule references are typed as XLElementBase, so they also carry Id, Name, Template and
	/// the child lists.
	/// </summary>
	[XmlElement("BusinessRule", typeof(XLBusinessRuleRef))]
	[XmlElement("SetupRule", typeof(XLSetupRuleRef))]
	public XLElementBase[] Items;
}

public class XLMachineStateList
{
	/// <summary>
	/// Only MachineState children are accepted; any other element class in Items makes writing
	/// throw.
	/// </summary>
	[XmlElement("MachineState", typeof(XLMachineState))]
	public XLElementBase[] Items;
}

/// <summary>A node of the setup tree (CLElementBase.SaveToXml).</summary>
public class XLElementBase : XLSetupBase
{
	/// <summary>
	/// Written only when IdSpecified is true.
	/// </summary>
	[XmlAttribute]
	public int Id;

	/// <summary>
	/// XmlSerializer pairs a bool field named &lt;member&gt;Specified with that member. When it is
	/// false, Id is left out of the output; when reading, it is set to true only if the attribute
	/// was present. XmlIgnore stops the flag from being written itself.
	/// </summary>
	[XmlIgnore]
	public bool IdSpecified;

	[XmlAttribute]
	public int Index;

	/// <summary>
	/// Same rule for Index: an absent attribute reads back as 0 with IndexSpecified false.
	/// </summary>
	[XmlIgnore]
	public bool IndexSpecified;

	[XmlAttribute]
	public string Name;

	[XmlAttribute]
	public string Template;

	/// <summary>
	/// XmlSerializer leaves out these reference fields when they are null, so an element only gets
	/// Inactive or a list wrapper when one is set.
	/// </summary>
	public XTEmpty Inactive;
	public XLElementList ElementList;
	public XLParameterList ParameterList;
	public XLLayoutList LayoutList;
	public XLSetupRuleList SetupRuleList;
}

public class XLPlant : XLElementBase
{
	[XmlAttribute]
	public string Database;

	/// <summary>
	/// Kept as a string attribute, so the text is stored as written and is not converted to bool.
	/// </summary>
	[XmlAttribute]
	public string VC6000Only;
}

public class XLOPCServer : XLElementBase
{
	public XTHost IPAddress;
}

/// <summary>A hardware module: rack (VC6000), SMM, VIM or imex node.</summary>
public class XLModule : XLElementBase
{
	/// <summary>
	/// The hardware subclasses inherit these attributes and add their own child elements.
	/// </summary>
	[XmlAttribute]
	public string AppId;

	[XmlAttribute]
	public string Serial;

	[XmlAttribute]
	public string Hardware;
}

public class XLVC6000 : XLModule
{
	/// <summary>
	/// Saved as a child element; the VIM and OPC server classes declare their own field with the
	/// same name.
	/// </summary>
	public XTHost IPAddress;
}

public class XLSMM : XLModule
{
	/// <summary>
	/// SMM modules carry Modbus data instead of an IP address.
	/// </summary>
	public XTModbusData ModbusData;
}

public class XLVim : XLModule
{
	public XTHost IPAddress;
}

public class XLImexNode : XLModule
{
}

public class XLResourceGroup : XLElementBase
{
}

public class XLChannel : XLElementBase
{
	[XmlAttribute]
	public string Type;

	/// <summary>
	/// Same Specified rule for a string: when the flag is false, Type is left out even if it holds
	/// a value.
	/// </summary>
	[XmlIgnore]
	public bool TypeSpecified;

	/// <summary>
	/// Channel-only children, written after the lists inherited from XLElementBase.
	/// </summary>
	public XTChannelNumber ChannelNumber;
	/// <summary>
	/// Uses the list class that accepts only MachineState children.
	/// </summary>
	public XLMachineStateList MachineStateList;
	public XTName Machine;
	public XTName Module;
}

public class XLMeasurement : XLElementBase
{
}

public class XLPrimaryMeasurement : XLMeasurement
{
	/// <summary>
	/// Both kind attributes are plain strings, so any text read from the file is kept.
	/// </summary>
	[XmlAttribute]
	public string Type;

	[XmlAttribute]
	public string ChannelType;
}

public class XLAdaptedMeasurement : XLMeasurement
{
	[XmlAttribute]
	public string Type;
}

public class XLMachineState : XLElementBase
{
}

public class XLCMM : XLElementBase
{
}

public class XLMachineGroup : XLElementBase
{
}

public class XLMachine : XLElementBase
{
}

public class XLMachineStateSetup : XLElementBase
{
}

public class XLControllingMeasurement : XLElementBase
{
	[XmlAttribute]
	public string Type;
}

public class XLMachineStateLimit : XLElementBase
{
}

/// <summary>Reference to a compiled business rule (SetupRuleList/BusinessRule).</summary>
public class XLBusinessRuleRef : XLElementBase
{
	/// <summary>
	/// XML names are case-sensitive, so this "ID" string attribute and the inherited int "Id"
	/// attribute can both appear on the same element.
	/// </summary>
	[XmlAttribute]
	public string ID;
}

/// <summary>Reference to a scripted setup rule (SetupRuleList/SetupRule).</summary>
public class XLSetupRuleRef : XLElementBase
{
	/// <summary>
	/// Same as the business-rule reference; only the tag differs.
	/// </summary>
	[XmlAttribute]
	public string ID;
}

/// <summary>One Modbus register assignment of an SMM (ModbusData/ModbusLayout/ModbusLayoutItem).</summary>
public class XLModbusLayout
{
	/// <summary>
	/// Not derived from XLSetupBase and not listed in any wrapper, so it only appears where a field
	/// names it.
	/// </summary>
	public XTOPCAddress OPCAddress;
	public XTModbusSettings ModbusSettings;
	public XTModbusAddress DefaultAddress;
	public XTModbusAddress ConfiguredAddress;
}

/// <summary>A parameter of an element (CLParameterBase.SaveToXml).</summary>
public class XLParameterBase : XLSetupBase
{
	[XmlAttribute]
	public string Name;

	public XTOPCTag OPCTag;
	public XTOPCMovable OPCMovable;
	public XTPath DependsOn;
	public XTNodeTab NodeTab;

	/// <summary>
	/// Written as a NodeTabs wrapper with one NodeTab child per entry, separate from the single
	/// NodeTab field above.
	/// </summary>
	[XmlArrayItem("NodeTab", IsNullable = false)]
	public XTNodeTab[] NodeTabs;

	public XTPrivileges Privileges;
	public XTCheckedValue CheckedValue;
	/// <summary>
	/// Parameters can carry their own layouts, using the same list class as elements.
	/// </summary>
	public XLLayoutList LayoutList;
	public XTName ActionClass;
	public XTName ControlClass;
	public XTName ComparisonClass;
	public XTStorage Storage;
}

/// <summary>
/// These classes add no fields; they exist so each parameter kind keeps its own tag when saved and
/// loaded again.
/// </summary>
public class XLBooleanParameter : XLParameterBase { }
public class XLCommentParameter : XLParameterBase { }
public class XLComplexParameter : XLParameterBase { }
public class XLExpressionParameter : XLParameterBase { }
public class XLDoubleParameter : XLParameterBase { }
public class XLFormulaParameter : XLParameterBase { }
public class XLIntegerParameter : XLParameterBase { }
public class XLLookupParameter : XLParameterBase { }
public class XLCheckboxParameter : XLParameterBase { }
public class XLPhysicalParameter : XLParameterBase { }
public class XLReferenceParameter : XLParameterBase { }
public class XLIndexReferenceParameter : XLParameterBase { }
public class XLSMMReferenceParameter : XLParameterBase { }
public class XLChannelTaskReferenceParameter : XLParameterBase { }
public class XLMachineReferenceParameter : XLParameterBase { }
public class XLPlantReferenceParameter : XLParameterBase { }
public class XLStringParameter : XLParameterBase { }

/// <summary>A curve of points (ValuePairParameter/Interpolation/Point).</summary>
public class XLValuePairParameter : XLParameterBase
{
	/// <summary>
	/// Written as an Interpolation wrapper holding one Point element per entry.
	/// </summary>
	[XmlArrayItem("Point", IsNullable = false)]
	public XTPoint[] Interpolation;
}

/// <summary>Placement and caption style of an element or parameter on a grid (CLLayoutBase).</summary>
public class XLLayoutBase : XLSetupBase
{
	/// <summary>
	/// Every field is an optional child element; a null field is left out.
	/// </summary>
	public XTValue Caption;
	public XTGridLocation GridLocation;
	public XTGridSize GridSize;
	public XTColor CaptionForeColor;
	public XTColor CaptionBackColor;
	public XTValue CaptionVisible;
	public XTBooleanValue ValueEnabled;
}

/// <summary>
/// Empty subclasses that keep each layout kind's tag through a round trip.
/// </summary>
public class XLSMMLayout : XLLayoutBase { }
public class XLPropertyLayout : XLLayoutBase { }
public class XLViewLayout : XLLayoutBase { }
