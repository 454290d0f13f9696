using System;
using System.IO;
using System.Xml;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace NorsaVex.Compass.Setup.Controller
{
	/// <summary>
	/// This class encapsulates access of data to the windows clipboard. 
	/// </summary>
	public class CLClipboardHandler
	{
		static private readonly log4net.ILog log = log4net.LogManager.GetLogger("ClipboardHandler");

		/// <summary>
		/// Lets GetDataObject marshal Clipboard.GetDataObject onto the thread that owns
		/// ThreadTransferChannel when called from another thread.
		/// </summary>
		private delegate IDataObject GetDataObjectDElegate();

		/// <summary>
		/// Indicates if an object of the desired type is present in the clipboard
		/// </summary>
		/// <param name="typ">The desired type</param>
		/// <returns>If an element is available</returns>
		public bool IsElementPresent (System.Type typ)
		{
			string clipboardFormatName = TypeToClipboardFormat (typ);
			if (clipboardFormatName == null)
			{
				log.Error (string.Format("Invalid clipboard type: {0}", typ));
				return false;
			}

			// Any failure to reach the clipboard is treated as "nothing present", so callers can
			// use this to enable or disable paste without catching exceptions.
			IDataObject clipboardData;
			try
			{
				clipboardData = GetDataObject ();
			}
			catch (ExternalException ex)
			{
				log.Error(string.Format("External Exception in Clipboard. Message: {0}", ex.Message));
				clipboardData = null;
			}

			if (clipboardData == null)
			{
				return false;
			}

			// GetDataPresent can throw when another process holds the clipboard; that case also
			// yields false.
			try
			{
				if (clipboardData.GetDataPresent (clipboardFormatName))
				{
					return true;
				}
			}
			catch (System.Exception ex)
			{
				log.Error (string.Format ("External Exception in Clipboard. Message: {0}", ex.Message));
			}
			return false;
		}

		/// <summary>
		/// Indicates if the clipboard contains an object of the given type
		/// </summary>
		public bool IsElementPresent(System.Type[] types)
		{
			// An empty or null list never matches; otherwise the first type found on the clipboard
			// ends the search.
			if (types == null || types.Length == 0)
				return false;

			for (int i = 0; i < types.Length; i++)
				if (IsElementPresent(types[i]))
					return true;
            
			return false;
		}

		/// <summary>
		/// Indicates if a string element is present in the clipboard
		/// </summary>
		/// <returns>Wether a string is present in the clipboard or not</returns>
		public bool IsStringElementPresent ()
		{
			if (GetString () != null)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns an object of the desired type from the clipboard
		/// </summary>
		/// <param name="typ">The desired type</param>
		/// <returns>An object of desired type from the clipboard</returns>
		public DataModel.CLElementBase GetElementFromClipboard (System.Type typ)
		{
			// Stays null when the type has no clipboard format, nothing of that format is present,
			// or the XML could not be read.
			DataModel.CLElementBase element = null;

			CLController controller = CLController.Instance;
			if (IsElementPresent (typ))
			{
				XmlDocument xmlDoc = GetXmlDocument(typ);
				if (xmlDoc != null)
				{
					// Only the first child of the document is turned into an element, so the XML
					// is expected to hold exactly one root node.
					element = DataModel.CLDataModel.CreateElement(controller.XmlHandler.GetFirstChild(xmlDoc)) as DataModel.CLElementBase;
				}
			}

			return element;
		}

		/// <summary>
		/// Returns the string from the clipboard (if it exists)
		/// </summary>
		/// <returns>The string from the clipboard or null</returns>
		public string GetStringFromClipboard ()
		{
			// Reads the clipboard twice, once to test and once to fetch, so the content can change
			// in between; the second read may still return null.
			if (!IsStringElementPresent ())
			{
				return null;
			}
			return GetString();

		}

		/// <summary>
		/// Writes a xmlDocument into the clipboard
		/// </summary>
		/// <param name="xmlDoc">Source xml document</param>
		/// <param name="typ">Type of element</param>
		public void PutElementIntoClipboard (XmlDocument xmlDoc, System.Type typ)
		{
			// Check for valid supported type
			string clipboardFormatName = TypeToClipboardFormat(typ);
			if (clipboardFormatName == null)
			{
				log.Error (string.Format("Invalid clipboard type: {0}", typ));
				return;
			}

			// The document is saved to memory and read back as text because the clipboard entry
			// stores the XML as a string, not as an XmlDocument.
			MemoryStream memStream = new MemoryStream ();
			xmlDoc.Save (memStream);
			// Rewinds after Save, otherwise ReadToEnd starts at the end and returns an empty
			// string.
			memStream.Position = 0;

			StreamReader reader = new StreamReader (memStream);
			string xmlText = reader.ReadToEnd ();

			DataObject dataObject = new DataObject ();
			// autoConvert is false so the XML is offered only under this private format and not as
			// plain text to other applications.
			dataObject.SetData (clipboardFormatName, false, xmlText);
			// copy is true so the data stays on the clipboard after this application exits.
			Clipboard.SetDataObject(dataObject, true);
		}

		/// <summary>
		/// Writes the provided string to the clipboard
		/// </summary>
		/// <param name="text">The text that will be written to the clipboard</param>
		public void PutElementIntoClipboard (string text)
		{
			DataObject dataObject = new DataObject ();
			// Written as Unicode text, the same format GetString reads back.
			dataObject.SetData (StringClipboardFormat.Name, false, text);
			Clipboard.SetDataObject(dataObject, true);
		}

		/// <summary>
		/// Evaluates a given type to an existing clipboard format.
		/// </summary>
		/// <param name="typ">The desired node type.</param>
		/// <returns>The type category as string.</returns>
		private string TypeToClipboardFormat (System.Type typ)
		{
			// Each supported node type maps to its own private format, so a paste only offers
			// nodes of the exact type copied; any other type, including subclasses, returns null.
			string category = null;

			if (typ == typeof(DataModel.CLSMM))
			{
				category = SMMClipboardFormat.Name;
			}
			else if (typ == typeof (DataModel.CLVC6000))
			{
				category = VC6000ClipboardFormat.Name;
			}
			else if (typ == typeof (DataModel.CLResourceGroup))
			{
				category = ResourceGroupClipboardFormat.Name;
			}
			else if (typ == typeof (DataModel.CLVim))
			{
				category = VimClipboardFormat.Name;
			}
			else if (typ == typeof (DataModel.CLImexNode))
			{
				category = ImexNodeClipboardFormat.Name;
			}
			else if (typ == typeof (DataModel.CLChannel))
			{
				category = ChannelContentsClipboardFormat.Name;
			}
			else if (typ == typeof (DataModel.CLPrimaryMeasurement))
			{
				category = PrimaryMeasurementContentsClipboardFormat.Name;
			}
			else if (typ == typeof (DataModel.CLMachineState))
			{
				category = MachineStateClipboardFormat.Name;
			}
			else if (typ == typeof(DataModel.CLAdaptedMeasurement))
			{
				category = AdaptedMeasurementClipboardFormat.Name;
			}
			else if (typ == typeof(DataModel.CLMachine))
			{
				category = MachineClipboardFormat.Name;
			}
			else if (typ == typeof(DataModel.CLMachineGroup))
			{
				category = MachineGroupClipboardFormat.Name;
			}


			return category;
		}

		private IDataObject GetDataObject ()
		{
			try
			{
				// Clipboard access needs an STA thread; calls from other threads are routed
				// through the control's Invoke.
				if (GlobalSettings.ThreadTransferChannel.InvokeRequired)
				{
					return GlobalSettings.ThreadTransferChannel.Invoke(new GetDataObjectDElegate(Clipboard.GetDataObject), null) as IDataObject;
				}
				return Clipboard.GetDataObject ();
			}
			catch (ExternalException ex)
			{
				log.Error (string.Format("External Exception in Clipboard. Message: {0}", ex.Message));
				// A locked or unavailable clipboard is reported as no data rather than an
				// exception.
				return null;
			}
		}

		private XmlDocument GetXmlDocument (System.Type typ)
		{
			string clipboardFormatName = TypeToClipboardFormat (typ);
			if (clipboardFormatName == null)
			{
				log.Error (string.Format("Invalid clipboard type: {0}", typ));
				return null;
			}

			IDataObject clipboardData;
			try
			{
				clipboardData = GetDataObject ();
			}
			catch (ExternalException ex)
			{
				log.Error (string.Format("External Exception in Clipboard. Message: {0}", ex.Message));
				clipboardData = null;
			}

			if (clipboardData == null)
			{
				return null;
			}

			if (!clipboardData.GetDataPresent (clipboardFormatName))
			{
				return null;
			}

			// GetData is only called after GetDataPresent succeeded for the same format, so the
			// value is expected to be the XML string written by PutElementIntoClipboard.
			string xmlText = clipboardData.GetData (clipboardFormatName).ToString();
			XmlDocument xmlDocument = new XmlDocument ();
			// Resolver is cleared so a DTD or external reference inside clipboard XML is not
			// fetched while loading.
			xmlDocument.XmlResolver = null;
			// Malformed XML throws XmlException here; it is not caught in this class.
			xmlDocument.LoadXml (xmlText);

			return xmlDocument;
		}

		private string GetString ()
		{
			IDataObject clipboardData;
			try
			{
				clipboardData = GetDataObject ();
			}
			catch (ExternalException ex)
			{
				log.Error (string.Format("External Exception in Clipboard. Message: {0}", ex.Message));
				clipboardData = null;
			}

			if (clipboardData == null)
			{
				return null;
			}

			if (!clipboardData.GetDataPresent (StringClipboardFormat.Name))
			{
				return null;
			}

			return clipboardData.GetData (StringClipboardFormat.Name).ToString ();
		}

		/// <summary>
		/// GetFormat registers each name with Windows, so the same name yields the same format id
		/// in every process that uses it.
		/// </summary>
		readonly DataFormats.Format VC6000ClipboardFormat = DataFormats.GetFormat ("NorsaVex.Compass.Setup.VC6000");
		readonly DataFormats.Format SMMClipboardFormat = DataFormats.GetFormat("NorsaVex.Compass.Setup.SMM");
		readonly DataFormats.Format ResourceGroupClipboardFormat = DataFormats.GetFormat ("NorsaVex.Compass.Setup.ResourceGroup");
		readonly DataFormats.Format VimClipboardFormat = DataFormats.GetFormat ("NorsaVex.Compass.Setup.Vim");
		readonly DataFormats.Format ImexNodeClipboardFormat = DataFormats.GetFormat ("NorsaVex.Compass.Setup.ImexNode");
		readonly DataFormats.Format ChannelContentsClipboardFormat = DataFormats.GetFormat ("NorsaVex.Compass.Setup.ChannelContents");
		readonly DataFormats.Format PrimaryMeasurementContentsClipboardFormat = DataFormats.GetFormat ("NorsaVex.Compass.Setup.PrimaryMeasurementContents");
		readonly DataFormats.Format MachineStateClipboardFormat = DataFormats.GetFormat ("NorsaVex.Compass.Setup.MachineState");
		readonly DataFormats.Format AdaptedMeasurementClipboardFormat = DataFormats.GetFormat("NorsaVex.Compass.Setup.AdaptedMeasurement");
		readonly DataFormats.Format MachineClipboardFormat = DataFormats.GetFormat("NorsaVex.Compass.Setup.Machine");
		readonly DataFormats.Format MachineGroupClipboardFormat = DataFormats.GetFormat("NorsaVex.Compass.Setup.MachineGroup");
		readonly DataFormats.Format StringClipboardFormat = DataFormats.GetFormat (DataFormats.UnicodeText);
	}
}
