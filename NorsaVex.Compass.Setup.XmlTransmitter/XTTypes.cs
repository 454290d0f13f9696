using System;
using System.Xml.Serialization;

namespace NorsaVex.Compass.Setup.XmlTransmitter
{
	/// <summary>
	/// A boolean as the setup file writes it ("True"/"False", from bool.ToString()).
	/// </summary>
	public enum XTBoolean
	{
		False,
		True,
	}

	/// <summary>
	/// Kind of element a reference parameter points at (CheckedValue/Reference/@Type). The file
	/// holds the name of an EReferenceType value, so the names of both enums are the same.
	/// </summary>
	public enum XTElementReferenceType
	{
		None,
		LOGICAL,
		PHYSICAL,
		TACH_CHANNEL,
		ADAPTED_MEASURMENT,
		CHANNEL,
		STATIC_VALUE,
		Random,
		ChannelContentType,
		ChannelRefConfig,
		MeasurementParamRef,
		ChannelList,
		ChannelReference,
		Complex,
		TaskResource,
		MachineState,
		RuleLookUp,
		MachineStateSource,
		ChannelTask,
		ConnectionPoint,
		ChannelTaskOutput,
		Resource,
		MachineStateSetupElement,
		Machine,
		MachineSetupElement,
		Plant,
	}

	/// <summary>An element that only marks something by being there (e.g. Inactive).</summary>
	public class XTEmpty
	{
	}

	public class XTValue
	{
		[XmlAttribute]
		public string Value;
	}

	public class XTName
	{
		[XmlAttribute]
		public string Name;
	}

	public class XTPath
	{
		[XmlAttribute]
		public string Path;
	}

	public class XTHost
	{
		[XmlAttribute]
		public string Host;
	}

	public class XTBooleanValue
	{
		[XmlAttribute]
		public XTBoolean Value;
	}

	public class XTNodeTab
	{
		[XmlAttribute]
		public int Number;

		[XmlAttribute]
		public int Index;

		[XmlIgnore]
		public bool IndexSpecified;
	}

	public class XTPrivileges
	{
		[XmlAttribute]
		public string Required;
	}

	public class XTStorage
	{
		[XmlAttribute]
		public EXLStorageType Type;
	}

	public class XTMovablePair
	{
		[XmlAttribute]
		public string Target;

		[XmlAttribute]
		public string Name;
	}

	public class XTOPCMovable
	{
		[XmlAttribute]
		public string Target;

		[XmlElement("Targets")]
		public XTMovablePair[] Targets = new XTMovablePair[0];
	}

	/// <summary>CheckedValue/Flags: ReadOnly and DontCopy, each only when set.</summary>
	public class XTValueFlags
	{
		[XmlAttribute]
		public XTBoolean ReadOnly;

		[XmlIgnore]
		public bool ReadOnlySpecified;

		[XmlAttribute]
		public XTBoolean DontCopy;

		[XmlIgnore]
		public bool DontCopySpecified;
	}

	/// <summary>CheckedValue/Numeric of double and physical parameters (neutral number format).</summary>
	public class XTNumeric
	{
		[XmlAttribute]
		public string Unit;

		[XmlAttribute]
		public string Min;

		[XmlAttribute]
		public string Max;

		[XmlAttribute]
		public string Quantity;

		[XmlAttribute]
		public string Conversion;

		[XmlIgnore]
		public bool ConversionSpecified;
	}

	public class XTRange
	{
		[XmlAttribute]
		public string Min;

		[XmlAttribute]
		public string Max;
	}

	public class XTReference
	{
		[XmlAttribute]
		public XTElementReferenceType Type;

		[XmlAttribute]
		public string Path;

		[XmlAttribute]
		public int Index;

		[XmlIgnore]
		public bool IndexSpecified;
	}

	/// <summary>
	/// The value part of a parameter. Which children are there depends on the parameter kind:
	/// Numeric (double, physical), Range (integer), LookupName (lookup), Reference (references).
	/// </summary>
	public class XTCheckedValue
	{
		public XTNumeric Numeric;
		public XTRange Range;
		public XTValue LookupName;
		public XTReference Reference;
		public XTValue Value;
		public XTValueFlags Flags;
	}

	public class XTOPCUrl
	{
		[XmlAttribute]
		public string Value;
	}

	public class XTMetafile
	{
		[XmlAttribute]
		public int Index;
	}

	/// <summary>OPCActions: "True"/"False" per action, as written by CLOPCTag.</summary>
	public class XTOPCActions
	{
		[XmlAttribute]
		public string Read;

		[XmlAttribute]
		public string Write;

		[XmlAttribute]
		public string Compare;
	}

	/// <summary>Hardware/firmware versions (rackbench) a parameter applies to.</summary>
	public class XTRackbenchRange
	{
		[XmlAttribute]
		public string MinCI;

		[XmlAttribute]
		public string MaxCI;

		[XmlAttribute]
		public string MinSM;

		[XmlAttribute]
		public string MaxSM;

		[XmlAttribute]
		public XTBoolean DontHide;

		[XmlIgnore]
		public bool DontHideSpecified;
	}

	/// <summary>Position of a parameter in a device packet file.</summary>
	public class XTPacketID
	{
		[XmlAttribute]
		public string Type;

		[XmlAttribute]
		public int Position;
	}

	public class XTOPCTag
	{
		public XTOPCUrl OPCUrl;
		public XTMetafile Metafile;
		public XTOPCActions OPCActions;
		public XTRackbenchRange RackbenchRange;
		public XTPacketID PacketID;
	}

	public class XTPoint
	{
		[XmlAttribute]
		public int Index;

		[XmlAttribute]
		public double X;

		[XmlAttribute]
		public double Y;
	}

	public class XTGridLocation
	{
		[XmlAttribute]
		public int X;

		[XmlAttribute]
		public int Y;
	}

	public class XTGridSize
	{
		[XmlAttribute]
		public int W;

		[XmlAttribute]
		public int H;
	}

	/// <summary>A colour by name (Value) or by R, G and B.</summary>
	public class XTColor
	{
		[XmlAttribute]
		public string Value;

		[XmlAttribute]
		public string R;

		[XmlAttribute]
		public string G;

		[XmlAttribute]
		public string B;
	}

	public class XTChannelNumber
	{
		[XmlAttribute]
		public string Value;
	}

	public class XTOPCAddress
	{
		[XmlAttribute]
		public string BlockName;

		[XmlAttribute]
		public string ParameterName;
	}

	public class XTModbusSettings
	{
		[XmlAttribute]
		public int NoOfRegisters;

		[XmlAttribute]
		public int NoOfBits;

		[XmlAttribute]
		public string Writable;
	}

	public class XTModbusAddress
	{
		[XmlAttribute]
		public int Address01;

		[XmlAttribute]
		public int Address02;

		[XmlAttribute]
		public int Address03;
	}

	public class XTModbusLayoutList
	{
		[XmlElement("ModbusLayoutItem")]
		public XLModbusLayout[] ModbusLayoutItem;
	}

	public class XTModbusData
	{
		[XmlAttribute]
		public int StartRegister;

		[XmlAttribute]
		public int EndRegister;

		public XTModbusLayoutList ModbusLayout;
	}
}
