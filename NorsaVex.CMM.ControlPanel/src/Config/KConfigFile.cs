/*
 * Edits the CMM's XML config file in place, one read-modify-write per call. Each public method
 * opens the file through OpenForReading, finds or creates the element it needs, and for the save
 * methods writes the whole document back through Save. Errors never throw; they come back in
 * errMessage, where an empty string means success and any other value is a localized or exception
 * message. Both file operations retry up to 10 times, and a missing file ends reading at once.
 */
using System;
using System.IO;
using System.Threading;
using System.Xml;
using NorsaVex.Common.Util;

namespace NorsaVex.CMM.ControlPanel.Config
{
  /// <summary>
  /// Reads and writes the CMM's XML config file: appSettings entries (the same keys and rules as
  /// the CMM's KApplicationHelper) and the params of its log4net appenders.
  /// </summary>
  internal static class KConfigFile
  {
    /// <summary>Value of appSettings key <paramref name="key"/> (any case); empty when not there.</summary>
    public static string LoadAppSetting(string configFile, string key, out string errMessage)
    {
      XmlDocument xmlDoc = OpenForReading(configFile, out errMessage);
      // The same guard opens every public method: no document, or any error text, ends the call
      // with the error left in errMessage.
      if(xmlDoc == null || errMessage.Length > 0)
        return string.Empty;
      try
      {
        // A file without appSettings throws here, and the catch turns that into the exception's
        // message.
        XmlElement appSettings = xmlDoc.DocumentElement.GetElementsByTagName("appSettings")[0] as XmlElement;
        foreach(XmlNode node in appSettings.ChildNodes)
        {
          var element = node as XmlElement;
          // Keys match without regard to case, so "LogLevel" finds key="loglevel". Elements
          // missing either attribute are skipped, and the first match wins.
          if(element?.Attributes["key"] != null && element.Attributes["value"] != null
             && element.Attributes["key"].Value.ToLower() == key.ToLower())
            return element.Attributes["value"].Value;
        }
      }
      catch(Exception e)
      {
        errMessage = e.Message;
      }
      return string.Empty;
    }

    /// <summary>Sets appSettings key <paramref name="key"/>, adding it when it is missing.</summary>
    public static void SaveAppSetting(string configFile, string key, string value, out string errMessage)
    {
      XmlDocument xmlDoc = OpenForReading(configFile, out errMessage);
      if(xmlDoc == null || errMessage.Length > 0)
        return;
      try
      {
        XmlElement appSettings = xmlDoc.DocumentElement.GetElementsByTagName("appSettings")[0] as XmlElement;
        // Matching follows the same rules as LoadAppSetting, so an entry with a key but no value
        // attribute is not updated; a new add element is appended instead.
        XmlElement found = null;
        foreach(XmlNode node in appSettings.ChildNodes)
        {
          var element = node as XmlElement;
          if(element?.Attributes["key"] != null && element.Attributes["value"] != null
             && element.Attributes["key"].Value.ToLower() == key.ToLower())
          {
            found = element;
            break;
          }
        }
        if(found == null)
        {
          found = xmlDoc.CreateElement("add");
          found.SetAttribute("key", key);
          appSettings.AppendChild(found);
        }
        found.SetAttribute("value", value);
      }
      catch(Exception e)
      {
        errMessage = e.Message;
        return;
      }
      // Runs only when finding or adding the entry succeeded; on error the file is not touched.
      Save(configFile, xmlDoc, out errMessage);
    }

    /// <summary>
    /// Value of param <paramref name="param"/> of the log4net appender <paramref name="appender"/>
    /// (both any case), or of the root logger's level when <paramref name="appender"/> is null.
    /// </summary>
    public static string LoadLogSetting(string configFile, string appender, string param, out string errMessage)
    {
      XmlDocument xmlDoc = OpenForReading(configFile, out errMessage);
      if(xmlDoc == null || errMessage.Length > 0)
        return string.Empty;
      // Passes create = false, so a missing appender or param leaves an error and an empty result.
      XmlElement element = FindLogElement(xmlDoc, configFile, appender, param, false, out errMessage);
      return element == null ? string.Empty : element.GetAttribute("value");
    }

    /// <summary>Sets what <see cref="LoadLogSetting"/> reads.</summary>
    public static void SaveLogSetting(string configFile, string appender, string param, string value, out string errMessage)
    {
      XmlDocument xmlDoc = OpenForReading(configFile, out errMessage);
      if(xmlDoc == null || errMessage.Length > 0)
        return;
      XmlElement element = FindLogElement(xmlDoc, configFile, appender, param, true, out errMessage);
      if(element == null)
        return;
      element.SetAttribute("value", value);
      Save(configFile, xmlDoc, out errMessage);
    }

    private static XmlElement FindLogElement(XmlDocument xmlDoc, string configFile, string appender, string param, bool create, out string errMessage)
    {
      errMessage = string.Empty;
      XmlElement parent = null;
      if(appender == null)
      {
        // With no appender the target is the root logger, and param is forced to "level", so the
        // caller's param is ignored.
        parent = xmlDoc.DocumentElement.GetElementsByTagName("root")[0] as XmlElement;
        param = "level";
      }
      else
      {
        // Does not stop at the first hit, so when several appenders share a name, the last one in
        // document order is used.
        foreach(XmlElement candidate in xmlDoc.DocumentElement.GetElementsByTagName("appender"))
          if(candidate.GetAttribute("name").ToLower() == appender.ToLower())
            parent = candidate;
      }
      if(parent == null)
      {
        errMessage = KResManager.GetResFormatString("LOG_SETTING_NOT_FOUND", appender ?? "root", configFile);
        return null;
      }
      // A child matches either as a param element whose name attribute equals param, or as an
      // element whose own name equals param, both without regard to case. For example, param
      // "File" finds a param element with name="file" or an element named file.
      foreach(XmlNode node in parent.ChildNodes)
      {
        var element = node as XmlElement;
        if(element == null)
          continue;
        // <param name="File" value=".."/> or <file value=".."/>; the root's level is <level value=".."/>.
        if((element.Name == "param" && element.GetAttribute("name").ToLower() == param.ToLower())
           || element.Name.ToLower() == param.ToLower())
          return element;
      }
      // Only SaveLogSetting reaches the code below, and a newly created element comes back with
      // errMessage still empty.
      if(!create)
      {
        errMessage = KResManager.GetResFormatString("LOG_SETTING_NOT_FOUND", param, configFile);
        return null;
      }
      XmlElement added;
      // The root gets a bare level element; an appender gets a param element named after param.
      // The caller then sets the value.
      if(appender == null)
        added = xmlDoc.CreateElement("level");
      else
      {
        added = xmlDoc.CreateElement("param");
        added.SetAttribute("name", param);
      }
      parent.AppendChild(added);
      return added;
    }

    private static XmlDocument OpenForReading(string configFile, out string errMessage)
    {
      errMessage = string.Empty;
      // Up to 10 tries 500 ms apart, as the CMM itself may be writing the file.
      for(int i = 0; i < 10; ++i)
      {
        // Cleared at the start of each try, so after the loop errMessage holds only the last
        // failure.
        errMessage = string.Empty;
        try
        {
          var xmlDoc = new XmlDocument();
          using(FileStream fs = File.OpenRead(configFile))
            xmlDoc.Load(fs);
          return xmlDoc;
        }
        catch(UnauthorizedAccessException)
        {
          errMessage = KResManager.GetResString("READ_ACCESS_DENIED_APP_CFG");
        }
        catch(FileNotFoundException)
        {
          errMessage = KResManager.GetResFormatString("CMM_CONFIG_NOT_EXIST", configFile);
          // A missing file cannot appear by waiting, so this case returns at once instead of
          // retrying.
          return null;
        }
        catch(Exception e)
        {
          errMessage = e.Message;
        }
        // Every failed try waits 500 ms, including the last one, so a file that stays locked holds
        // the caller for about 10 × 500 = 5000 ms before null comes back.
        Thread.Sleep(500);
      }
      return null;
    }

    private static void Save(string configFile, XmlDocument xmlDoc, out string errMessage)
    {
      errMessage = string.Empty;
      for(int i = 0; i < 10; ++i)
      {
        errMessage = string.Empty;
        try
        {
          // FileMode.Create empties an existing file before the document is written, so the whole
          // file is replaced. After 10 failed tries the method returns, with the last error in
          // errMessage.
          using(var fs = new FileStream(configFile, FileMode.Create, FileAccess.Write))
            xmlDoc.Save(fs);
          return;
        }
        catch(UnauthorizedAccessException)
        {
          errMessage = KResManager.GetResString("WRITE_ACCESS_DENIED_APP_CFG");
        }
        catch(Exception e)
        {
          errMessage = e.Message;
        }
      }
    }
  }
}
