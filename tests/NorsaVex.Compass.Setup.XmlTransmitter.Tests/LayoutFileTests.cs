/*
 * Tests for CLLayoutFileProvider and the XL* layout classes. Each shipped template is read into
 * its XL* node, serialized back with XmlSerializer, wrapped in the setup root element and compared
 * with the file after Canonical sorts attributes and drops namespace declarations. The provider's
 * lookup calls must return templates of the requested type, and XML built with CLXmlElement, as
 * the model writes it, must load back with the right *Specified flags set.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using NorsaVex.Compass.Setup.XmlTransmitter;
using Xunit;

public class LayoutFileTests
{
	/// <summary>
	/// One shared provider instance is used; its LayoutPath is where the shipped templates are
	/// searched, subfolders included.
	/// </summary>
	private static readonly CLLayoutFileProvider Provider = CLLayoutFileProvider.Instance;

	// Every shipped template loads through the XL* classes and is written back unchanged.
	[Fact]
	public void EachShippedLayoutLoadsAndWritesBackUnchanged()
	{
		string[] files = Directory.GetFiles(Provider.LayoutPath, "*.xml", SearchOption.AllDirectories);
		Assert.NotEmpty(files);
		foreach (string file in files)
		{
			// The inner call reads the file by path; the outer call turns that result into the XL*
			// node tree.
			XLSetupBase node = Provider.ReadLayoutFile(Provider.ReadLayoutFile(file));
			Assert.True(node != null, file);

			StringWriter text = new StringWriter();
			XmlSerializerNamespaces noNamespaces = new XmlSerializerNamespaces();
			// Mapping the empty prefix to the empty namespace stops the serializer adding xsi and
			// xsd declarations to the root.
			noNamespaces.Add("", "");
			CLLayoutFileProvider.GetSerializer(CLLayoutFileProvider.GetElementName(node.GetType())).Serialize(text, node, noNamespaces);
			// The serialized node is wrapped in the root element with LayoutVersion "2.0", so it
			// has the same outer shape as the file it came from.
			XElement written = new XElement(CLLayoutFileProvider.SetupFileRootElementName,
				new XAttribute("LayoutVersion", "2.0"), XElement.Parse(text.ToString()));

			Assert.True(XNode.DeepEquals(Canonical(XDocument.Load(file).Root), Canonical(written)), file);
		}
	}

	// The creation calls of the model and the controller find a template of the right kind.
	[Fact]
	public void CreationCallsFindTheirTemplates()
	{
		Assert.IsType<XLOPCServer>(Provider.GetLayoutByType(typeof(XLOPCServer)));
		Assert.IsType<XLVC6000>(Provider.GetLayoutByType(typeof(XLVC6000)));
		Assert.IsType<XLVim>(Provider.GetLayoutByType(typeof(XLVim)));
		Assert.IsType<XLImexNode>(Provider.GetLayoutByType(typeof(XLImexNode)));
		Assert.IsType<XLResourceGroup>(Provider.GetLayoutByType(typeof(XLResourceGroup)));
		Assert.IsType<XLChannel>(Provider.GetLayoutByType(typeof(XLChannel)));
		Assert.IsType<XLCMM>(Provider.GetLayoutByType(typeof(XLCMM)));
		Assert.IsType<XLMachine>(Provider.GetLayoutByType(typeof(XLMachine)));
		Assert.IsType<XLMachineState>(Provider.GetLayoutByType(typeof(XLMachineState)));
		Assert.IsType<XLMachineStateSetup>(Provider.GetLayoutByType(typeof(XLMachineStateSetup)));
		// The overload with a variant still returns an XLMachineStateSetup for a machine-state
		// setup type.
		Assert.IsType<XLMachineStateSetup>(Provider.GetLayoutByType(typeof(XLMachineStateSetup), EMachineStateSetupType.CVMHMVSMM));
		// Each measurement- and signal-limit variant, min-value included, must resolve to an
		// XLControllingMeasurement template.
		foreach (Enum variant in new Enum[] { EMeasurementLimitType.Amplitude, EMeasurementLimitType.OrdersAmplitude,
			EMeasurementLimitType._EMeasurementLimitTypeMin, ESignalLimitType.Nominal, ESignalLimitType.ControllingMeasurement, ESignalLimitType.SuperLimitValue })
			Assert.IsType<XLControllingMeasurement>(Provider.GetLayoutByType(typeof(XLControllingMeasurement), variant));
		XLSMM smm = Assert.IsType<XLSMM>(Provider.GetSMMLayout("SM-610-A01"));
		Assert.Equal("SM-610-A01", smm.AppId);
		// The SMM template for that AppId lists exactly two channels.
		Assert.Equal(2, smm.ElementList.Items.OfType<XLChannel>().Count());
		Assert.IsType<XLPrimaryMeasurement>(Provider.GetPrimMeasLayout("Process"));
		Assert.Equal("Autospectrum", Assert.IsType<XLAdaptedMeasurement>(Provider.GetAdaptedMeasurementLayout(EAdaptedMeasurementType.Autospectrum)).Type);
		Assert.IsType<XLAdaptedMeasurement>(Provider.GetVirtualAdaptedMeasurementLayout(EAdaptedMeasurementType.AdaptedVirtual));
		// An unknown AppId gives null instead of throwing.
		Assert.Null(Provider.GetSMMLayout("SM-610-XXX"));
	}

	// What the model's SaveToXml writes (through CLXmlElement) loads back into the XL* classes.
	[Fact]
	public void SavedElementLoadsBack()
	{
		XmlDocument document = new XmlDocument();
		document.AppendChild(document.CreateElement(CLLayoutFileProvider.SetupFileRootElementName));
		CLXmlElement channel = new CLXmlElement(document.DocumentElement).AppendChild("Channel");
		channel.AppendAttribute("Id", "7");
		channel.AppendAttribute("Name", "Channel 1A");
		channel.AppendChild("Inactive");
		CLXmlElement parameter = channel.AppendChild("ParameterList").AppendChild("PhysicalParameter");
		parameter.AppendAttribute("Name", "Sensitivity");
		CLXmlElement value = parameter.AppendChild("CheckedValue");
		CLXmlElement numeric = value.AppendChild("Numeric");
		numeric.AppendAttribute("Unit", "mV/Unit");
		numeric.AppendAttribute("Conversion", "None");
		value.AppendChild("Value").AppendAttribute("Value", "100");
		CLXmlElement flags = value.AppendChild("Flags");
		flags.AppendAttribute("ReadOnly", "True");
		channel.AppendChild("MachineStateList").AppendChild("MachineState").AppendAttribute("Name", "Running");
		// Type is appended after the children, since attribute order does not matter to the
		// reader.
		channel.AppendAttribute("Type", "Vibration");

		XLChannel loaded = Assert.IsType<XLChannel>(Provider.ReadLayoutFile(document));
		// Id was written, so IdSpecified is true; Index was not, so IndexSpecified stays false.
		Assert.True(loaded.IdSpecified && loaded.Id == 7 && !loaded.IndexSpecified);
		Assert.NotNull(loaded.Inactive);
		Assert.True(loaded.TypeSpecified);
		Assert.Equal("Vibration", loaded.Type);
		Assert.Equal("Running", loaded.MachineStateList.Items.Single().Name);
		XLPhysicalParameter physical = Assert.IsType<XLPhysicalParameter>(loaded.ParameterList.Items.Single());
		Assert.True(physical.CheckedValue.Numeric.ConversionSpecified);
		Assert.True(physical.CheckedValue.Flags.ReadOnlySpecified && physical.CheckedValue.Flags.ReadOnly == XTBoolean.True);
		// Only attributes present in the XML set their Specified flag, so absent DontCopy stays
		// false.
		Assert.False(physical.CheckedValue.Flags.DontCopySpecified);
		Assert.Equal("100", physical.CheckedValue.Value.Value);
	}

	/// <summary>
	/// Keeps element names, non-namespace attributes sorted by name, and child elements,
	/// recursively; text content is not carried over, so it is not part of the comparison.
	/// </summary>
	private static XElement Canonical(XElement element)
	{
		return new XElement(element.Name,
			element.Attributes().Where(a => !a.IsNamespaceDeclaration).OrderBy(a => a.Name.ToString()),
			element.Elements().Select(Canonical));
	}
}
