using System;
using System.ComponentModel;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Windows.Forms;
using log4net;
using System.Runtime.InteropServices;


namespace NorsaVex.Compass.DataModel.Plot
{
  /// <summary>
  /// Temporary selector settings, which is
  /// only valid for one plot. The real selector
  /// settings shall be included in the real
  /// selector later.
  /// </summary>
  [Serializable]
  public class SelectorSettings
  {
    /// <summary>
    /// Timespan of the data.
    /// </summary>
    public DateTime TimeSpanFrom;

    /// <summary>
    /// Timespan of the data
    /// </summary>
    public DateTime TimeSpanTo;

    /// <summary>
    /// Zoom span of the data
    /// </summary>
    public DateTime ZoomSpanFrom;

    /// <summary>
    /// Zoom span of the data
    /// </summary>
    public DateTime ZoomSpanTo;

    /// <summary>
    /// One logger shared by all instances.
    /// </summary>
    private static ILog log = LogManager.GetLogger(typeof(SelectorSettings));

    // Values for serialization.
    private const string Tsf = "SelectorSettings.TimespanFrom.Text";
    private const string Tst = "SelectorSettings.TimespanTo.Text";
    private const string Zsf = "SelectorSettings.ZoomspanFrom.Text";
    private const string Zst = "SelectorSettings.ZoomspanTo.Text";

    public void SendToClipboard()
    {
      // Create the DataObject.
      IDataObject data = new DataObject();

      // Set the selectorsettings.
      // Boolean = false means copy, true means move
      // For effect see: http://msdn.microsoft.com/en-us/library/ms649011.aspx
      data.SetData(SelectorSettingsXmlFormat.Name, false, Serialize());

      // Set the skalar version.
      data.SetData(DataFormats.Text.ToString(), false, this.Format());

      // Put the data on the clipboard.
      try
      {
        // The second argument keeps the data on the clipboard after the application exits.
        Clipboard.SetDataObject(data, true);
      }
      catch (Exception ex)
      {
        // Clipboard access can fail when another process holds it open. The failure is logged and
        // the copy is dropped.
        log.ErrorFormat("Exception sending object to Clipboard. Message: {0}", ex.Message);
      }
    }

    /// <summary>
    /// Copy from bookmark controller.
    /// </summary>
    /// <returns></returns>
    public static SelectorSettings GetElementFromClipboard()
    {
      // Failures are already caught inside GetDataObject, which returns null for them.
      IDataObject data = GetDataObject();
      try
      {
        GetDataObject();
      }
      catch (ExternalException ex)
      {
        log.Error(String.Format("External Exception in Clipboard. Message: {0}", ex.Message));
        data = null;
      }
      if (data == null)
      {
        return null;
      }
      if (!data.GetDataPresent(SelectorSettingsXmlFormat.Name))
      {
        return null;
      }

      try
      {
        // The XML format is checked first, so the text form is never parsed back.
        return Deserialize((string)data.GetData(SelectorSettingsXmlFormat.Name));
      }  
      catch (Exception ex)
      {
        log.Error(String.Format("Exception deserializing : {0}", ex.Message));
        return null;
      }
    }

    /// <summary>
    /// Used to decide whether paste is offered, so it returns false instead of throwing.
    /// </summary>
    public static bool SelectorSettingsAvailableOnClipboard()
    {
      IDataObject data;
      try
      {
        data = GetDataObject();
      }
      catch (ExternalException ex)
      {
        log.Error(String.Format("External Exception in Clipboard. Message: {0}", ex.Message));
        return false;
      }
      if (data == null)
      {
        return false;
      } 
      return data.GetDataPresent(SelectorSettingsXmlFormat.Name);
    }

    /// <summary>
    /// Gets the clipboard data object on the thread of the transfer channel.
    /// </summary>
    /// <returns></returns>
    private static IDataObject GetDataObject()
    {
      try
      {
        // Clipboard calls need an STA thread, so calls from other threads are marshalled to the
        // transfer channel's thread.
        if (GlobalSettings.ThreadTransferChannel.InvokeRequired)
          return (IDataObject)GlobalSettings.ThreadTransferChannel.Invoke((Func<IDataObject>)(() => { return Clipboard.GetDataObject(); }), null);
        else
          return Clipboard.GetDataObject(); 
      }
      catch (ExternalException ex)
      {
        log.Error(String.Format("External Exception in Clipboard. Message: {0}", ex.Message));
        return null;
      }
    }

    /// <summary>
    /// Private format.
    /// </summary>
    private static readonly DataFormats.Format SelectorSettingsXmlFormat 
      = DataFormats.GetFormat(typeof(SelectorSettings).ToString() + ".Text");

    /// <summary>
    /// Serialize to string.
    /// </summary>
    /// <returns></returns>
    private string Serialize()
    {
      XmlSerializer serializer = new XmlSerializer(this.GetType());
      using (StringWriter writer = new StringWriter()) 
      { 
        serializer.Serialize(writer, this);
        return writer.ToString();
      }
    }

    /// <summary>
    /// Deserialize the items.
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    private static SelectorSettings Deserialize(string input)
    {
      XmlSerializer serializer = new XmlSerializer(typeof(SelectorSettings));
      // DTDs and external resolution are turned off while reading clipboard XML.
      using (StringReader reader = new StringReader(input)) 
      using (XmlReader xmlReader = XmlReader.Create(reader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
      { 
        return serializer.Deserialize(xmlReader) as SelectorSettings; 
      }
    }

    public string Format()
    {
      // Uses the current culture because the result is for display only. It is never parsed back.
      string tsf = String.Format("{0}: {1}",
        TextRepository.Instance.GetText(Tsf),
        TimeSpanFrom.ToString(System.Globalization.CultureInfo.CurrentCulture));
      string tst = String.Format("{0}: {1}",
        TextRepository.Instance.GetText(Tst),
        TimeSpanTo.ToString(System.Globalization.CultureInfo.CurrentCulture));
      string zsf = String.Format("{0}: {1}",
        TextRepository.Instance.GetText(Zsf),
        ZoomSpanFrom.ToString(System.Globalization.CultureInfo.CurrentCulture));
      string zst = String.Format("{0}: {1}",
        TextRepository.Instance.GetText(Zst),
        ZoomSpanTo.ToString(System.Globalization.CultureInfo.CurrentCulture));
      // Concatenate the string values
      StringBuilder builder = new StringBuilder();
      builder.AppendLine(tsf);
      builder.AppendLine(tst);
      builder.AppendLine(zsf);
      builder.Append(zst);
      return builder.ToString();
    }
  }
}
