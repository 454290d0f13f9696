/*
 * Reads and writes values under the CMM key in HKEY_LOCAL_MACHINE. Every reader builds on
 * GetCMMRegKey: it opens the key, stops when errMessage is non-empty, then reads one value or
 * subkey and turns a missing entry into a resource message. Errors are reported through errMessage
 * rather than thrown, except in GetVersion, which throws when the Version value is absent.
 * SetCmmRegStringValue opens the key for writing on its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorsaVex.Common.Util;
using Microsoft.Win32;

namespace NorsaVex.CMM.ControlPanel
{
  /// <summary>
  /// Description:
  ///   This class handles and stores the software preferences in the windows system registry.
  /// </summary>
  public class KRegistryHandling
  {
    // *******************************************************************
    // Constant
    // *******************************************************************
    private static readonly string REG_CMM        = @"Software\ExampleVendor\3160";
    private static readonly string REG_APPDATA    = "AppData";

    /// <summary>
    /// Visible to the whole assembly, so other code can read or write the language value by this
    /// name.
    /// </summary>
    protected internal const string REG_LANGUAGE  = "3160Language";
    private const string REG_VERSION_SUBKEY       = "Version";
    private const string REG_PATCH_SUBKEY         = "Patches";

    // *******************************************************************
    // Construction
    // *******************************************************************
    public KRegistryHandling() {}


    // *******************************************************************
    // Methods
    // *******************************************************************
    /// <summary>
    /// Description:
    ///   Retrieves a registry key object for the CMM registry key.
    /// </summary>
    /// <remarks>
    ///   The CMM registry key may be opened with readable 
    ///   or readable and writable access.
    /// </remarks>
    /// <param name="write">
    ///   "true"  to open the CMM registry key with readable and writable access; 
    ///   "false" to open the CMM registry key with readable access or 
    ///           the CMM registry key is read-only, and a read/write key is requested.
    /// </param>
    /// <param name="errMessage">
    ///   Returns "" if an error occured and the error message.
    /// </param>
    /// <returns>
    ///   The CMM key object.
    /// </returns>
    public static RegistryKey GetCMMRegKey(bool write, out string errMessage)
    {
      errMessage = "";

      try
      {
        // OpenSubKey returns null for a missing key; that case, and any exception, both end in a
        // null result with errMessage set.
        RegistryKey CMMRegKey = Registry.LocalMachine.OpenSubKey(REG_CMM, write);
        if (CMMRegKey == null)
        {
          errMessage = KResManager.GetResString("CMM_KEY_NOT_EXIST");
        }
        return CMMRegKey;
      }
      catch (Exception e)
      {
        errMessage = "GetCMMRegKey\n" + e.Message;
      }

      return null;
    }


    /// <summary>
    /// Description:
    ///   Gets the '3160 AppDataFolder' ("AppData") with the daily password file as string.
    /// </summary>
    /// <param name="errMessage">
    ///   Returns "" if an error occured and the error message.
    /// </param>
    /// <returns>
    ///   The '3160 AppDataFolder' ("AppData") as string or if not found "".
    /// </returns>
    public static string GetCMMRegAppDataValue(out string errMessage)
    {
      try
      {
        // errMessage is assigned by GetCMMRegKey, so the out parameter is set on every path.
        RegistryKey CMMRegKey = GetCMMRegKey(false, out errMessage);
        if (errMessage.Length > 0)
        {
          return "";
        }

        // The value is returned through ToString, so a non-string registry value yields its text
        // form, for example a DWORD as its decimal digits.
        object value = CMMRegKey.GetValue(REG_APPDATA);
        if (value == null)
        {
          errMessage = KResManager.GetResFormatString("REG_VALUE_NOT_EXIST", REG_APPDATA);
          return "";
        }

        return value.ToString();
      }
      catch (Exception e)
      {
        errMessage = "GetCMMRegAppDataValue\n" + e.Message;
      }

      return "";
    }


    /// <summary>
    /// Description:
    ///   Gets the '3160Language' ("ShownLanguage") as string.
    /// </summary>
    /// <param name="errMessage">
    ///   Returns "" if an error occured and the error message.
    /// </param>
    /// <returns>
    ///   The '3160Language' ("ShownLanguage") as string or if not found "".
    /// </returns>
    public static string GetCmmRegLanguageValue(out string errMessage)
    {
      try
      {
        RegistryKey cmmRegKey = GetCMMRegKey(false, out errMessage);
        if (errMessage.Length > 0)
        {
          return "";
        }

        // Same lookup pattern as GetCMMRegAppDataValue, reading REG_LANGUAGE instead.
        object value = cmmRegKey.GetValue(REG_LANGUAGE);
        if (value == null)
        {
          errMessage = KResManager.GetResFormatString("REG_VALUE_NOT_EXIST", REG_LANGUAGE);
          return "";
        }

        return value.ToString();
      }      
      catch (Exception e)
      {
        errMessage = "GetCmmRegLanguageValue\n" + e.Message;
      }

      return "";
    }

    /// <summary>
    /// Retrieves installed version number of CMM. 
    /// </summary>
    /// <param name="errMessage">Provides a detailed description, if method fails.</param>
    /// <returns>The installed CMM version</returns>
    /// <exception cref="NullReferenceException">if value 'Version' has not been found in the CMM registry key</exception>
    public static Version GetVersion(out string errMessage)
    {
      var cmmKey = GetCMMRegKey(false, out errMessage);
      // Equals is an exact, case-sensitive match on the value name; cmmKey is null when
      // GetCMMRegKey failed, which also leads to the throw below.
      var key = cmmKey == null ? null : cmmKey.GetValueNames().FirstOrDefault(keys => keys.Equals(REG_VERSION_SUBKEY));
      if (!String.IsNullOrEmpty(key) && cmmKey != null)
      {
        // The string must have two to four numeric parts; any other text makes the Version
        // constructor throw, and that exception is not caught here.
        return new Version((cmmKey.GetValue(REG_VERSION_SUBKEY)).ToString());
      }
      // errMessage may still be empty here, when the key opened but lacked the value.
      throw new NullReferenceException("Value not found for key 'Version'");
    }

    /// <summary>
    /// Description:
    ///   Gets the Installed Patches as string array.
    /// </summary>
    /// <param name="errMessage">
    ///   Returns "" if an error occured and the error message.
    /// </param>
    /// <returns>
    ///   The installed patches as string array.
    /// </returns>
    public static object[] GetCmmRegInstalledPatchesValue(out string errMessage)
    {
      // Stays empty when the Patches subkey has no values, so an empty array means no patches,
      // while an array holding one empty string means an error.
      List<object> installedPatches = new List<object>();

      try
      {
        RegistryKey cmmRegKey = GetCMMRegKey(false, out errMessage);
        if (errMessage.Length > 0)
        {
          return new object[] { "" };
        }

        RegistryKey patchesRegKey = cmmRegKey.OpenSubKey(REG_PATCH_SUBKEY); 
        if (patchesRegKey == null)
        {
          errMessage = KResManager.GetResFormatString("REG_VALUE_NOT_EXIST", REG_PATCH_SUBKEY);
          return new object[] { "" };
        }

        string[] patchNames = patchesRegKey.GetValueNames();
        // The patch names are the value names themselves, sorted with the default string
        // comparison; the value data is never read.
        if (patchNames.Any())
        {
          installedPatches = new List<object>(patchNames);
          installedPatches.Sort();
        }

        return installedPatches.ToArray();
      }
      catch (Exception e)
      {
        errMessage = "GetCmmRegInstalledPatchesValue\n" + e.Message;
      }

      return new object[] { "" };
    }

    /// <summary>
    /// Description:
    ///   Sets a string value into the CMM registry key.
    /// </summary>
    /// <param name="valueName">
    ///   The string name of the value to be set.
    /// </param>
    /// <param name="value">
    ///   The string value to be set.
    /// </param>
    /// <param name="errMessage">
    ///   Contains the error message if an error occurs, otherwise "".
    /// </param>
    /// <returns>
    ///    "true" on success, else "false"
    /// </returns>
    public static bool SetCmmRegStringValue(string valueName, string value, out string errMessage)
    {
      errMessage = "";

      try
      {
        // Opens the key for writing directly instead of through GetCMMRegKey; a missing key is
        // turned into an exception so that the catch builds the message.
        var regKey = Registry.LocalMachine.OpenSubKey(REG_CMM, true);
        if (regKey == null)
        {
          throw new NullReferenceException();
        }
        // Always written as REG_SZ, replacing any existing value of that name whatever its
        // previous kind.
        regKey.SetValue(valueName, value, RegistryValueKind.String);
        return true;
      }
      catch (Exception e)
      {
        // The message includes both the name and the value, to identify which write failed.
        errMessage = "Failed to set CMM registry value ('" + valueName + "->" + value + "'). Error: " + e.Message;
      }

      return false;
    }
  }
}
