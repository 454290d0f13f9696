/*
 * Checks that a layout with empty caption colours still has empty colours after it is saved under
 * the setup file's root element and read back through CLLayoutFileProvider.
 */
using System.Drawing;
using System.Xml;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.XmlTransmitter;
using Xunit;

// Caption colours of a layout saved to the setup XML and read back.
public class LayoutColorTests
{
	/// <summary>
	/// Builds a document whose root element has the provider's setup root name, writes the layout
	/// into it, and reads it back into a new layout.
	/// </summary>
	private static CLViewLayout SaveAndReload(CLViewLayout layout)
	{
		XmlDocument document = new XmlDocument();
		document.AppendChild(document.CreateElement(CLLayoutFileProvider.SetupFileRootElementName));
		layout.SaveToXml(new CLXmlElement(document.DocumentElement));
		CLViewLayout reloaded = new CLViewLayout();
		reloaded.ReadFromXmlClass(CLLayoutFileProvider.Instance.ReadLayoutFile(document));
		return reloaded;
	}

	[Fact]
	public void EmptyCaptionColoursReloadEmpty()
	{
		CLViewLayout layout = new CLViewLayout();
		layout.Clear();
		layout.GridSize = new Size(4, 1);

		CLViewLayout reloaded = SaveAndReload(layout);

		Assert.Equal(Color.Empty, reloaded.CaptionForeColor);
		Assert.Equal(Color.Empty, reloaded.CaptionBackColor);
	}
}
