using System;
using System.Linq;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using log4net;
using log4net.Core;
using NorsaVex.CMM.Monitoring;
using NorsaVex.CMM.Processing;
using NorsaVex.CMM.SamDataTypes;
using NorsaVex.CMM.SamDataTypes.Types;
using NorsaVex.CMM.SamWrapper;
using NorsaVex.CMM.Values;
using NorsaVex.Common.Util;

namespace NorsaVex.CMM.Common
{
    /// <summary>
    /// Static helpers for the application: locating and reading/writing appSettings in the XML
    /// config, and forwarding sample processor log and dump callbacks to log4net.
    /// </summary>
    public class KApplicationHelper
    {
        #region Methods for static initialisation
        public const string REG_CMM = @"Software\ExampleVendor\3160";
        public const string REG_APPDATA_PATH = "AppData";
        public const string REG_INSTALL_PATH = "InstallPath";

        /// <summary>
        /// Set only by GetAbsoluteAppConfigFilename; stays empty until that succeeds, so
        /// LoadDataGeneratorModeFromConfig reads from an empty path before then and returns false.
        /// </summary>
        public static string AbsoluteConfigPath { get; set; } = string.Empty;

        private static readonly log4net.ILog SamLogger = log4net.LogManager.GetLogger("NorsaVex.CMM.SamDLL");
        private static readonly log4net.ILog dumpLogger = log4net.LogManager.GetLogger("NorsaVex.CMM.SamDLL.DataDump");

        /// <summary>
        /// Initialises a new instance of the <see cref="KApplicationHelper"/> class.
        /// </summary>
        static KApplicationHelper()
        {
            // Run once immediately so the sample processor gets the current level and data
            // generator mode before any configuration change fires.
            LogConfigurationChanged(null, null);
            // Unsubscribe first so the handler is attached exactly once.
            SamLogger.Logger.Repository.ConfigurationChanged -= LogConfigurationChanged;
            SamLogger.Logger.Repository.ConfigurationChanged += LogConfigurationChanged;
        }

        private static void LogConfigurationChanged(object sender, EventArgs e)
        {
            // Level is null when the logger inherits its level rather than setting one; in that
            // case nothing is pushed to the sample processor.
            var samSetting = ((log4net.Repository.Hierarchy.Logger)SamLogger?.Logger)?.Level;
            if (samSetting != null)
            {
                var errMessage = string.Empty;
                // Re-read on every log4net reconfiguration, so the data generator flag follows the
                // config file without a restart; a read error yields false.
                SampleProcessorSingleton.UseDataGenerator = LoadDataGeneratorModeFromConfig(out errMessage);
                SampleProcessorSingleton.SampleProcessor.SetLogLevel(samSetting.Value);  // changes only if necessary
            }
        }
        #endregion

        #region Callbacks

        #region Implementing SampleProcessor callbacks
        /// <summary>
        /// Callback for samlogger
        /// </summary>
        /// <param name="LogLevel">The log level.</param>
        /// <param name="logMessage">The log message.</param>
        public static void LogCallback(Int32 LogLevel, string logMessage)
        {
            try
            {
                // The native side sends numeric levels; the known codes map to log4net calls and
                // any other code is logged as a custom "SAMDLL" level with that number.
                switch (LogLevel)
                {
                    case 30000:
                        SamLogger.Debug(logMessage);
                        break;
                    case 30337:
                        SamLogger.DataDump(logMessage);
                        break;
                    case 31337:
                        SamLogger.Performance(logMessage);
                        break;
                    case 40000:
                        SamLogger.Info(logMessage);
                        break;
                    case 60000:
                        SamLogger.Warn(logMessage);
                        break;
                    case 70000:
                        SamLogger.Error(logMessage);
                        break;
                    case 111337:
                        SamLogger.ShowMessage(logMessage);
                        break;
                    default:
                        SamLogger.Logger.Log(SampleProcessorSingleton.SampleProcessor.GetType(),
                            new Level(LogLevel, "SAMDLL"), logMessage, null);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are caught so nothing propagates back into the native caller.
                SamLogger.Error($"LogCallback(LogLevel: {LogLevel}, logMessage: {logMessage})", ex);
            }
        }

        /// <summary>
        /// Callback for data dumper
        /// </summary>
        /// <param name="info">Dump info.</param>
        /// <param name="result">Sam result.</param>
        public static void DataDumpCallback(string info, SamResult result)
        {
            SamLogger.ShowMessage("Data Dump called");
            var val = new KMultiArrayValue();
            try
            {
                bool dummy;
                // With SoE active the sample's own timestamp is used, otherwise the arrival time
                // in UTC.
                if (CmmApplication.SoEActive) { val.Timestamp = KTimestamp.FromSamLong(result.TimeStamp, out dummy); val.Timestamp.CorrectTimestamp(); }
                else { val.Timestamp = DateTime.UtcNow; }
                // NumericValue has result.Length elements and later receives a copy of channel 0
                // only.
                val.NumericValue = new double[result.Length];
                val.ErrorCode = EErrorCode.Valid;

                IntPtr ptr = result.Data;
                IntPtr ptrToDims = result.Dimension;
                // Every channel block is assumed to hold exactly result.Length floats.
                int actualResultLen = result.Length;

                //channel data
                for (int i = 0; i < result.Channels; i++)
                {
                    float[] values = new float[actualResultLen];
                    // Channels sit back to back in native memory; after each copy the pointer
                    // advances by one block, e.g. 1024 samples * 4 bytes = 4096 bytes.
                    Marshal.Copy(ptr, values, 0, actualResultLen);
                    ptr += Marshal.SizeOf(typeof (float))*actualResultLen;

                    double[] dblvalues = values.Select( item => (double)item).ToArray();
                    val.ChannelData.Add(dblvalues);
                    int[] dims = new int[1];
                    // ptrToDims is never advanced, so every channel gets the dimension stored in
                    // the first int.
                    Marshal.Copy(ptrToDims, dims, 0, 1);
                    val.ChannelDimensions.Add((EDimensions)dims[0]);
                }
                // Throws when Channels is 0, because ChannelData is then empty; the catch logs it
                // and rethrows.
                val.ChannelData[0].CopyTo(val.NumericValue, 0);
            }
            catch (Exception ex)
            {
                SamLogger.Error("Exception while dumping measurement data", ex);
                // Rethrown after logging, so nothing is dumped when the conversion fails.
                throw;
            }

            dumpLogger.DataDump($"---------- {info} ----------");
            for (int c = 0; c < val.ChannelData.Count; c++)
            {
                StringBuilder sb = new StringBuilder();
                foreach (double d in val.ChannelData[c])
                {
                    // insert Tab character to separate data
                    sb.Append("\t");
                    sb.Append(d);
                }
                dumpLogger.DataDump($"Channel #{c}: {sb.ToString()}");
            }
        }

        #endregion

        #endregion

        #region Methods related to settings
        /// <summary>
        /// Gets the absolute path to the app config.
        /// </summary>
        /// <param name="appCfgFileName">Name of the app config file.</param>
        /// <param name="errMessage">Error message</param>
        /// <returns>
        /// The absolute path.
        /// </returns>
        public static string GetAbsoluteAppConfigFilename(string appCfgFileName, out string errMessage)
        {
            errMessage = string.Empty;
            try
            {
                var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(REG_CMM, false);
                if (key == null)
                {
                    errMessage = KResManager.GetResFormatString("REG_CMM_KEY_NOT_EXIST", @"HKLM\" + REG_CMM);
                    return string.Empty;
                }
                var alternatePath = key.GetValue(REG_APPDATA_PATH) as string;
                if (string.IsNullOrEmpty(alternatePath))
                {
                    errMessage = KResManager.GetResFormatString("REG_VALUE_NOT_EXIST", REG_APPDATA_PATH);
                    return string.Empty;
                }
                // Make sure the relative folder ends in a separator before the file name is
                // appended.
                if (alternatePath[alternatePath.Length - 1] != Path.DirectorySeparatorChar) alternatePath += Path.DirectorySeparatorChar;

                // The registry value is a folder relative to the common application data folder;
                // if it is rooted, Path.Combine uses it as it stands.
                AbsoluteConfigPath =  Path.Combine(
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), alternatePath),
                    appCfgFileName);
                return AbsoluteConfigPath;
            }
            catch (Exception e)
            {
                errMessage = e.Message;
            }
            return string.Empty;
        }

        private static XmlDocument OpenConfigFileForReading(String appCfgFile, out string errMessage)
        {
            errMessage = string.Empty;
            // Up to 10 attempts spaced 500 ms apart (about 5 s) in case the file is briefly
            // locked; returns null once all attempts fail, with the last error in errMessage.
            for (int i = 0; i < 10; ++i)
            {
                // Cleared on each try, so a successful attempt never returns a stale error.
                errMessage = string.Empty;
                XmlDocument xmlDoc = new XmlDocument();
                FileStream fs = null;
                try
                {
                    fs = File.OpenRead(appCfgFile);
                    xmlDoc.Load(fs);
                    fs.Close();
                    fs = null;
                    return xmlDoc;
                }
                catch (UnauthorizedAccessException)
                {
                    errMessage = KResManager.GetResString("READ_ACCESS_DENIED_APP_CFG");
                }
                catch (Exception e)
                {
                    errMessage = e.Message;
                    if (fs != null)
                        fs.Close();
                }
                Thread.Sleep(500);
            }
            return null;
        }

        private static void OpenConfigFileForWriting(String appCfgFile, XmlDocument xmlDoc, out string errMessage)
        {
            errMessage = string.Empty;
            // Up to 10 attempts with no delay; FileMode.Create truncates the file, and errMessage
            // keeps the last failure if every attempt fails.
            for (int i = 0; i < 10; ++i)
            {
                errMessage = string.Empty;
                FileStream fs = null;
                try
                {
                    fs = new FileStream(appCfgFile, FileMode.Create, FileAccess.Write);
                    xmlDoc.Save(fs);
                    fs.Close();
                    fs = null;
                    break;
                }
                catch (UnauthorizedAccessException)
                {
                    errMessage = KResManager.GetResString("WRITE_ACCESS_DENIED_APP_CFG");
                    continue;
                }
                catch (Exception e)
                {
                    errMessage = e.Message;
                    continue;
                }
                finally
                {
                    if (fs != null)
                        fs.Close();
                }
            }
        }

        /// <summary>
        /// Loads the flag if the SamPacketQueue is enabled
        /// </summary>
        /// <param name="appConfigFilename">The filepath of the configuration file.</param>
        /// <param name="err">The error message during loading.</param>
        /// <returns>
        /// The flag.
        /// </returns>
        public static bool LoadSamPacketQueueFlag(String appConfigFilename, out string err)
        {
            bool flag = false;
            var filename = GetAbsoluteAppConfigFilename(appConfigFilename, out err);

            // A failed path lookup returns false with the lookup error left in err.
            if (!string.IsNullOrEmpty(err))
            {
                return flag;
            }

            string value = LoadFromFile(filename, "SamPacketQueueEnabled", out err);
            // A missing or empty key counts as false with no error; only text that fails to parse
            // sets err.
            if (string.IsNullOrEmpty(value) || !string.IsNullOrEmpty(err))
                return flag;
            if (!Boolean.TryParse(value, out flag))
                err = "LoadSamPacketQueueFlag: Unable to parse string '" + value + "' as a boolean";

            return flag;
        }

        /// <summary>
        /// Loads the name of the setup file name from configuration.
        /// </summary>
        /// <param name="errMessage">The error message.</param>
        /// <returns>The setup file name.</returns>
        public static string LoadSetupFileNameFromConfig(String appCfgFile, out string errMessage)
        {
            return LoadFromFile(appCfgFile, "setupfile", out errMessage);
        }

        /// <summary>
        /// Loads the host name from configuration.
        /// </summary>
        /// <param name="errMessage">The error message.</param>
        /// <returns>The name of the host</returns>
        public static string LoadSetupServerNameFromConfig(String appCfgFile, out string errMessage)
        {
            return LoadFromFile(appCfgFile, "ServerName", out errMessage);
        }

        /// <summary>
        /// Loads the name of the plant from configuration.
        /// </summary>
        /// <param name="errMessage">The error message.</param>
        /// <returns>The name of the plant.</returns>
        public static string LoadSetupDbNameFromConfig(String appCfgFile, out string errMessage)
        {
            return LoadFromFile(appCfgFile, "DbName", out errMessage);
        }

        /// <summary>
        /// Loads the CMM name from configuration.
        /// </summary>
        /// <param name="appCfgFile">The app CFG file.</param>
        /// <param name="errMessage">The error message.</param>
        /// <returns>Cmm name</returns>
        public static string LoadSetupCmmNameFromConfig(String appCfgFile, out string errMessage)
        {
            return LoadFromFile(appCfgFile, "CmmName", out errMessage);
        }

        /// <summary>
        /// Loads the last tab from configuration.
        /// </summary>
        /// <param name="errMessage">The error message.</param>
        /// <returns>The index of the last tab.</returns>
        public static string LoadLastTabFromConfig(String appCfgFile, out string errMessage)
        {
            try
            {
                var result = LoadFromFile(appCfgFile, "LastTab", out errMessage);
                // A missing or empty value falls back to tab index "0".
                return string.IsNullOrEmpty(result) ? "0" : result;
            }
            catch (Exception e)
            {
                errMessage = e.Message;
                return "0";
            }
        }

        /// <summary>
        /// Loads the start-measuring-on-start state from configuration.
        /// </summary>
        /// <param name="errMessage">The error message.</param>
        /// <returns>The state.</returns>
        public static bool LoadStartMeasuringOnStartStateFromConfig(String appCfgFile, out string errMessage)
        {
            errMessage = string.Empty;
            try
            {
                // A missing key gives an empty string, which Convert.ToBoolean rejects, so this
                // throws instead of defaulting; the message is appended before the rethrow.
                return Convert.ToBoolean(LoadFromFile(appCfgFile, "startmeasuringonstart", out errMessage));
            }
            catch (Exception e)
            {
                errMessage += Environment.NewLine + e.Message;
                throw;
            }
        }

        /// <summary>
        /// Loads the statistics collection state from configuration.
        /// </summary>
        /// <param name="errMessage">The error message.</param>
        /// <returns>The state.</returns>
        public static bool LoadStatististicsCollectionFromConfig(String appCfgFile, out string errMessage)
        {
            errMessage = string.Empty;
            try
            {
                var result = LoadFromFile(appCfgFile, "StatisticsCollection", out errMessage);
                // Any missing or malformed value ends up as false, with the exception text in
                // errMessage.
                return Convert.ToBoolean(result);
            }
            catch (Exception e)
            {
                errMessage = e.ToString();
                return false;
            }
        }
        /// <summary>
        /// Loads the DataGenerator from configuration.
        /// </summary>
        /// <param name="errMessage">The error message.</param>
        /// <returns>True if the data generator mode is enabled.</returns>
        public static bool LoadDataGeneratorModeFromConfig(out string errMessage)
        {
            errMessage = string.Empty;
            try
            {
                // Uses the path cached by GetAbsoluteAppConfigFilename instead of a parameter.
                var result = LoadFromFile(AbsoluteConfigPath, "DataGeneratorMode", out errMessage);
                return Convert.ToBoolean(result);
            }
            catch (Exception e)
            {
                errMessage = e.ToString();
                return false;
            }
        }

        private static string LoadFromFile(String appCfgFile, String key, out string errMessage)
        {
            errMessage = string.Empty;

            // Open the config file for reading.
            XmlDocument xmlDoc = OpenConfigFileForReading(appCfgFile, out errMessage);

            // No document, or a read error, gives an empty string; callers cannot tell this apart
            // from an empty value except through errMessage.
            if (xmlDoc == null || errMessage.Length > 0)
            {
                return string.Empty;
            }

            return LoadAppSettingFromXmlDocument(xmlDoc, key, out errMessage);
        }

        private static string LoadAppSettingFromXmlDocument(XmlDocument xmlDoc, string appSettingName, out string errMessage)
        {
            errMessage = string.Empty;

            // The retry repeats the same in-memory lookup, so an exception such as a missing
            // appSettings element happens again on every pass.
            for (int retryCount = 0; retryCount < 10; retryCount++)
            {
                errMessage = string.Empty;
                try
                {
                    // Go through the document for a setting with the specified name.
                    XmlElement appSettingsElement =
                        xmlDoc.DocumentElement.GetElementsByTagName("appSettings")[0] as XmlElement;
                    string appSettingValue = string.Empty;
                    foreach (XmlNode xNode in appSettingsElement.ChildNodes)
                    {
                        if (xNode is XmlElement)
                        {
                            XmlElement element = xNode as XmlElement;
                            if (element.Attributes["key"] != null && element.Attributes["value"] != null)
                            {
                                // Compare
                                if (element.Attributes["key"].Value.ToLower() == appSettingName.ToLower())
                                {
                                    appSettingValue = element.Attributes["value"].Value;
                                    break;
                                }
                            }
                        }
                    }

                    // A key that is not found returns empty with no error.
                    return appSettingValue;
                }
                catch (Exception e)
                {
                    errMessage = e.Message;
                    continue;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Saves the name of the setup file.
        /// </summary>
        /// <param name="setupFileName">Name of the setup file.</param>
        public static void SaveSetupFileNameToConfig(String appCfgFile, String setupFileName, out string errMessage)
        {
            SaveToFile(appCfgFile, "setupfile", setupFileName, out errMessage);
        }

        /// <summary>
        /// Saves the name of the host.
        /// </summary>
        /// <param name="hostName">Name of the host.</param>
        public static void SaveHostnameToConfig(String appCfgFile, String hostName, out string errMessage)
        {
            SaveToFile(appCfgFile, "ServerName", hostName, out errMessage);
        }

        /// <summary>
        /// Saves the name of the plant.
        /// </summary>
        /// <param name="plantName">Name of the plant.</param>
        public static void SavePlantNameToConfig(String appCfgFile, String plantName, out string errMessage)
        {
            SaveToFile(appCfgFile, "DbName", plantName, out errMessage);
        }

        /// <summary>
        /// Saves the name of the CMM name.
        /// </summary>
        /// <param name="cmmName">Name of the CMM.</param>
        public static void SaveCmmNameToConfig(String appCfgFile, String cmmName, out string errMessage)
        {
            SaveToFile(appCfgFile, "CmmName", cmmName, out errMessage);
        }

        /// <summary>
        /// Saves the start-measuring-on-start state.
        /// </summary>
        /// <param name="state">The state.</param>
        public static void SaveStartMeasuringOnStartStateToConfig(String appCfgFile, bool state, out string errMessage)
        {
            SaveToFile(appCfgFile, "startmeasuringonstart", state.ToString(), out errMessage);
        }

        /// <summary>
        /// Saves Statistics Collection to Config File.
        /// </summary>
        /// <param name="state">Statistics Collection State</param>
        public static void SaveStatististicsCollectionToConfig(String appCfgFile, bool state, out string errMessage)
        {
            SaveToFile(appCfgFile, "StatisticsCollection", state.ToString(), out errMessage);
        }

        /// <summary>
        /// Saves the last tab index.
        /// </summary>
        /// <param name="tabIndex">Index of the tab.</param>
        public static void SaveLastTabToConfig(String appCfgFile, int tabIndex, out string errMessage)
        {
            SaveToFile(appCfgFile, "LastTab", tabIndex.ToString(), out errMessage);
        }

        private static void SaveToFile(String appCfgFile, String key, String value, out string errMessage)
        {
            errMessage = string.Empty;

            // Open the config file for reading.
            var xmlDoc = OpenConfigFileForReading(appCfgFile, out errMessage);

            if (xmlDoc == null || errMessage.Length > 0)
            {
                return;
            }

            // Update the setting.
            SaveAppSettingToXmlDocument(xmlDoc, key, value, out errMessage);
            if (errMessage.Length > 0)
            {
                return;
            }

            OpenConfigFileForWriting(appCfgFile, xmlDoc, out errMessage);
        }

        private static void SaveAppSettingToXmlDocument(XmlDocument xmlDoc, string appSettingName, string appSettingValue, out string errMessage)
        {
            errMessage = string.Empty;
            errMessage = string.Empty;
            try
            {
                // Go through the document for a setting with the specified name.
                XmlElement appSettingsElement =
                    xmlDoc.DocumentElement.GetElementsByTagName("appSettings")[0] as XmlElement;
                // Updates the first key match, case-insensitively, and keeps that element's
                // original key spelling.
                foreach (XmlNode xNode in appSettingsElement.ChildNodes)
                {
                    if (xNode is XmlElement)
                    {
                        XmlElement element = xNode as XmlElement;
                        if (element.Attributes["key"] != null && element.Attributes["value"] != null)
                        {
                            // Compare
                            if (element.Attributes["key"].Value.ToLower() == appSettingName.ToLower())
                            {
                                element.Attributes["value"].Value = appSettingValue;
                                return;
                            }
                        }
                    }
                }

                // New keys go only into a direct child appSettings of the root; if none exists,
                // nothing is added and no error is reported.
                XmlElement node = xmlDoc.DocumentElement["appSettings"];

                if (node != null)
                {
                    XmlElement newElement = xmlDoc.CreateElement("add");
                    newElement.SetAttribute("key", appSettingName);
                    newElement.SetAttribute("value", appSettingValue);

                    node.AppendChild(newElement);
                }
            }
            catch (Exception e)
            {
                errMessage = e.Message;
            }
        }


        #endregion
    }

    #region CmmBaseBlock and related stuff

    #region CmmBaseBlock
    /// <summary>
    /// Base class for all functional parts of the measurement process.
    /// </summary>
    [XmlRoot("CmmBaseBlock", Namespace = "", IsNullable = false)]
    public class CmmBaseBlock : IControllable, ILoggable
    {
        /// <summary>
        /// Gets or sets the <see cref="KMachineMonitor"/> for this CmmBaseBlock.
        /// </summary>
        /// <value>
        /// The <see cref="KMachineMonitor"/> for this CmmBaseBlock.
        /// </value>
        [XmlIgnore]
        public KMachineMonitor MachineMonitor { get; protected set; }

        /// <summary>
        /// Util method to look for the <see cref="KMachineMonitor"/>.
        /// </summary>
        /// <param name="element">Starting element.</param>
        /// <returns>The machine object or null on error.</returns>
        public static KMachineMonitor GetMachineMonitor(ILoggable element)
        {
            // Walk up the Owner chain until a KMachineMonitor is found or the chain ends.
            while ((element != null) && (element as KMachineMonitor == null))
            {
                element = element.Owner;
            }
            return element as KMachineMonitor;
        }

        /// <summary>
        /// Util method to look for the <see cref="KProcessingSequence"/>.
        /// </summary>
        /// <param name="element">Starting element.</param>
        /// <returns>The machine object or null on error.</returns>
        public static KProcessingSequence GetProcessingSequence(ILoggable element)
        {
            while ((element != null) && (element as KProcessingSequence == null))
            {
                element = element.Owner;
            }
            return element as KProcessingSequence;
        }

        /// <summary>
        /// Gets whether this CmmBaseBlock was configured correctly.
        /// </summary>
        /// <value>
        /// A value indicating whether this CmmBaseBlock was configured correctly.
        /// </value>
        [XmlIgnore]
        public virtual bool Configured { get; protected set; }

        /// <summary>
        /// Performs a basic configuration for this CmmBaseBlock.
        /// </summary>
        /// <param name="owner">The owner.</param>
        /// <returns>
        /// True, if configuration was successful, otherwise false.
        /// </returns>
        public virtual bool Configure(ILoggable owner)
        {
            // Owner and Logger are set before the guards, so a rejected call still rebinds them.
            Owner = owner;
            Logger = KLogger.GetLogger(this);

            if (Configured)
            {
                Logger.Warn("Duplicate call to Configure().");
                return false;
            }

            if (Active)
            {
                Logger.Warn("Configure() called, but block is active.");
                return false;
            }

            Logger.Debug("Configure() called.");

            // Resolved through the Owner chain just set, so Owner has to be in place before this
            // lookup.
            MachineMonitor = CmmBaseBlock.GetMachineMonitor(this);

            // Configuration is done in implementation blocks.
            Configured = true;

            return Configured;
        }

        /// <summary>
        /// Indicates a failed configuration attempt.
        /// </summary>
        /// <param name="mess">Error message.</param>
        /// <returns>False.</returns>
        public virtual bool EndConfigure(string mess)
        {
            Configured = false;
            Logger.ErrorFormat("Configure() failed: {0}", mess);
            return Configured;
        }

        /// <summary>
        /// Finalizes the configuration process and indicates the outcome..
        /// </summary>
        /// <param name="result">Result of the configuration process.</param>
        /// <returns>The configuration result.</returns>
        public virtual bool EndConfigure(bool result) // Added for easier descendant syntax
        {
            Configured = result;
            // The flag is stored first; the parameterless overload then logs the outcome.
            return this.EndConfigure();
        }

        /// <summary>
        /// Finalizes the configuration process and indicates the outcome.
        /// </summary>
        /// <returns>The configuration result.</returns>
        public virtual bool EndConfigure()
        {
            if (Configured)
            {
                Logger.Debug("Successfully configured.");
            }
            else
            {
                Logger.Error("Configure() failed.");
            }
            return Configured;
        }

        /// <summary>
        /// Gets whether this CmmBaseBlock is currently active (in the sense of processing data).
        /// </summary>
        /// <value>
        /// A value indicating whether this CmmBaseBlock is currently active 
        /// (in the sense of processing data).
        /// </value>
        [XmlIgnore]
        public virtual bool Active { get; protected set; }

        /// <summary>
        /// Indicates the point in time at which this CmmBaseBlock was activated.
        /// </summary>
        [XmlIgnore]
        public KTimestamp ActivateTime { get; protected set; }

        /// <summary>
        /// Performs the activation for this CmmBaseBlock.
        /// </summary>
        /// <param name="activateTime">Time of the activation.</param>
        /// <returns>
        /// True, if activation was successful. Otherwise, false.
        /// </returns>
        public virtual bool Activate(KTimestamp activateTime)
        {
            // The order is configured first, then not already active; each failure returns false
            // without changing state.
            if (!Configured)
            {
                Logger.Error("Activate() called, but block is not configured.");
                return false;
            }

            if (Active)
            {
                Logger.Warn("Unexpected duplicate call to Activate().");
                return false;
            }

            Logger.Debug("Activate() called.");

            ActivateTime = activateTime;

            Active = true;

            return Active;
        }

        /// <summary>
        /// Performs the deactivation of this CmmBaseBlock.
        /// </summary>
        public virtual void Deactivate(KTimestamp dectivateTime)
        {
            Logger.Debug("Deactivate() called.");

            // No guard here: this works in any state and does not clear Configured, so the block
            // can be activated again.
            Active = false;
        }

        /// <summary>
        /// Holds the Logger for this CmmBaseBlock.
        /// </summary>
        private KLogger _Logger = KLogger.DefaultLogger;

        /// <summary>
        /// Gets or sets the owner for this CmmBaseBlock.
        /// </summary>
        [XmlIgnore]
        public virtual ILoggable Owner { get; set; }

        /// <summary>
        /// Gets or sets the logger for this CmmBaseBlock.
        /// </summary>
        [XmlIgnore]
        public KLogger Logger
        {
            get { return _Logger; }
            // Null falls back to the default logger, so Logger is never null.
            protected set { _Logger = value ?? KLogger.DefaultLogger; }
        }

        /// <summary>
        /// Gets the logger prefix for this CmmBaseBlock.
        /// </summary>
        [XmlIgnore]
        public virtual string LoggerPrefix
        {
            get { return "xxB"; }
        }

        /// <summary>
        /// Gets the logger index for this CmmBaseBlock.
        /// </summary>
        [XmlIgnore]
        public virtual int LoggerIndex
        {
            get { return 0; }
        }
    }
    #endregion
    #endregion //CmmBaseBlock


    public class CmmExceptionHandler
    {
        /// <summary>
        /// Null until CreateInstance runs; Handler returns null before that.
        /// </summary>
        private static CmmExceptionHandler handler;
        private const int max_invalid_count = 30;
        private int invalid_count;
        private const int max_outOfMem_count = 30;
        private int outOfMem_count;
        private DateTime lastErrorTimeStamp = DateTime.Now;
        private static KLogger _Logger = KLogger.GetLogger(typeof(CmmExceptionHandler), "ExceptionHandler");

        public CmmExceptionHandler()
        {
            invalid_count = 0;
            outOfMem_count = 0;
        }

        public static CmmExceptionHandler Handler
        {
            get { return handler; }
        }

        public static void CreateInstance()
        {
            handler = new CmmExceptionHandler();
        }

        /// <summary>
        /// Holds the associated CMM application.
        /// </summary>
        public CmmApplication CMM { get; set; }

        public virtual bool HandleException(Exception ex)
        {
            // Only out-of-memory and invalid-operation exceptions are absorbed (true); everything
            // else returns false for the caller to handle.
            if (ex is System.OutOfMemoryException || ex is System.InvalidOperationException)
            {
                // A repeat within the same clock tick as the last counted error is absorbed
                // without being counted.
                if (lastErrorTimeStamp == DateTime.Now)
                {
                    return true;
                }
                // Short pause before counting, which gives pressure time to ease between bursts.
                System.Threading.Thread.Sleep(100);
                if (ex is System.OutOfMemoryException)
                {
                    // A gap of more than 5 minutes since the last error restarts the count; the
                    // 31st error inside that window triggers a restart, and every error after it
                    // triggers another.
                    if ((DateTime.Now - lastErrorTimeStamp).TotalMinutes > 5.0)
                    {
                        outOfMem_count = 0;
                    }
                    outOfMem_count++;
                    if (outOfMem_count > max_outOfMem_count)
                    {
                        // Needs CMM set beforehand, otherwise this throws.
                        CMM.OnRestartService(null);
                    }
                    lastErrorTimeStamp = DateTime.Now;
                }
                else if (ex is System.InvalidOperationException)
                {
                    // Both counters share lastErrorTimeStamp, so an error of either kind holds off
                    // the reset of the other.
                    if ((DateTime.Now - lastErrorTimeStamp).TotalMinutes > 5.0)
                    {
                        invalid_count = 0;
                    }
                    invalid_count++;
                    if (invalid_count > max_invalid_count)
                    {
                        CMM.OnRestartService(null);
                    }
                    lastErrorTimeStamp = DateTime.Now;
                }
                Logger.WarnFormat("INFO: invalid_count = {0}    outOfMem_count = {1}", invalid_count, outOfMem_count);
                return true; //no MessageBox for "out of memory"
            }
            return false;
        }

        /// <summary>
        /// gets the class logger.
        /// </summary>
        [XmlIgnore]
        public KLogger Logger
        {
            get { return _Logger; }
        }


    }

    public class CommonQueue <T>: ICommonQueue<T>
    {
        /// <summary>
        /// Not enforced: Enqueue never limits the size.
        /// </summary>
        private const int QueueSize = 20000;
        private readonly System.Collections.Concurrent.ConcurrentQueue<T> Queue = new System.Collections.Concurrent.ConcurrentQueue<T>();
        private readonly object QueueLockObject = new object();
        private KLogger _Logger = KLogger.DefaultLogger;


        /// <summary>
        /// Indicates the current number of items in this CommonQueue.
        /// </summary>
        public int Count
        {
            get { return Queue.Count; }
        }

        /// <summary>
        /// Dequeues an item from this CommonQueue.
        /// </summary>
        /// <returns>A previously enqueued item.</returns>
        public T Dequeue()
        {
            T item = default(T);

            try
            {
                // An empty queue, or losing a race to another consumer, returns default(T);
                // callers cannot tell this apart from a stored default value.
                if ((Queue.Count > 0 && !Queue.TryDequeue(out item)))
                {
                    return default(T);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Error dequeuing new item of type <{0}>", typeof(T)), ex);
            }

            return item;
        }

        /// <summary>
        /// Adds a new item to this CommonQueue.
        /// </summary>
        /// <param name="obj">The object.</param>
        public void Enqueue(T obj)
        {
            try
            {
                Queue.Enqueue(obj);
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Error enqueuing new item of type <{0}>", typeof(T)), ex);
            }
        }

        /// <summary>
        /// Clears this CommonQueue of its contents.
        /// </summary>
        public void Clear()
        {
            try
            {
                // Drains item by item; items added during the loop may be removed too.
                while (!Queue.IsEmpty)
                {
                    T temp;
                    Queue.TryDequeue(out temp);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error clearing the internal queue.", ex);
            }
        }

        /// <summary>
        /// Gets or sets the logger for this CommonQueue.
        /// </summary>
        [XmlIgnore]
        public KLogger Logger
        {
            get { return _Logger; }
            private set { _Logger = value ?? KLogger.DefaultLogger; }
        }

        /// <summary>
        /// Gets the owner for this CommonQueue.
        /// </summary>
        [XmlIgnore]
        public ILoggable Owner { get; private set; }

        /// <summary>
        /// Gets the logger prefix for this CommonQueue.
        /// </summary>
        [XmlIgnore]
        public virtual string LoggerPrefix
        {
            get { return "CFQ"; }
        }

        /// <summary>
        /// Gets the logger index for this CommonQueue.
        /// </summary>
        [XmlIgnore]
        public virtual int LoggerIndex
        {
            get { return -1; }
        }

        /// <summary>
        /// Configures this CommonQueue.
        /// </summary>
        /// <param name="owner">The owner for this CommonQueue.</param>
        /// <returns>True if success, otherwise false.</returns>
        public virtual bool Configure(ILoggable owner)
        {
            return true;
        }
    }

    /// <summary>
    /// Class describes the device status.
    /// </summary>
    public class DeviceStatus
    {
        public StatusFlags Setup;       // Setup configured and connected.
        public StatusFlags Time;        // System time.
        public StatusFlags Ntp;         // NTP server.

        /// <summary>
        /// Neither flag is set or copied anywhere in this class; the copy constructor and the |
        /// operator leave them false.
        /// </summary>
        public bool TimeValid;          // True if valid and only changes in this case.
        public bool NtpValid;           // True if time valid and only changes in this case.

        public bool ActiveAlarm;        // True if report was activated.

        /// <summary>
        /// Constructor
        /// </summary>
        public DeviceStatus()
        {
            this.Setup = StatusFlags.Undefined;
            this.Time = StatusFlags.Undefined;
            this.Ntp = StatusFlags.Undefined;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>

        public DeviceStatus( DeviceStatus that)
        {
            // Copies only the three status flags; TimeValid, NtpValid and ActiveAlarm are reset to
            // false.
            this.Setup = that.Setup;
            this.Time = that.Time;
            this.Ntp = that.Ntp;
        }

        /// <summary>
        /// Convert to string
        /// </summary>
        /// <returns>The status as text.</returns>
        public override string ToString()
        {
            return String.Format( "Setup [{0}] Time [{1} ({2})] Ntp [{3} ({4})] Alarm ({5})", Setup, Time, TimeValid, Ntp, NtpValid, ActiveAlarm);
        }

        /// <summary>
        /// Compute OR
        /// </summary>
        /// <returns>The combined status.</returns>
        public static DeviceStatus operator | (DeviceStatus one, DeviceStatus two)
        {
            // Only the flag fields are ORed; the bool fields in the result stay false.
            DeviceStatus or = new DeviceStatus();

            or.Setup = one.Setup | two.Setup;
            or.Time = one.Time | two.Time;
            or.Ntp = one.Ntp | two.Ntp;

            return or;
        }
    }

    #region ServerConnectionState
    [Serializable]
    public class ServerConnectionStateChangeEventArgs : EventArgs
    {
        private ServerConnectionState serverConnectionState;

        public ServerConnectionStateChangeEventArgs(ServerConnectionState serverConnectionState)
        {
            this.serverConnectionState = serverConnectionState;
        }

        public ServerConnectionState ServerConnectionState
        {
            get { return serverConnectionState; }
        }
    }
    #endregion

    #region KStatusMonitor
    /// <summary>
    /// Debounces a boolean condition: a change is reported as final only after it is confirmed by
    /// later calls or, for good to bad, once Delay has passed.
    /// </summary>
    public class KStatusMonitor
    {
        private TimeSpan Delay;
        private DateTime Timeout;
        private log4net.ILog Logger;
        private string Message;

        /// <summary>
        /// Hide class.
        /// </summary>
        private KStatusMonitor()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="delay"></param>
        public KStatusMonitor(TimeSpan delay)
        {
            this.Delay = delay;

            Logger = KLogger.GetLogger(typeof(KStatusMonitor));
        }

        /// <summary>
        /// Update status monitor.
        /// </summary>
        /// <param name="newState"></param>
        /// <param name="status"></param>
        public StatusFlags UpdateStatus( bool newState, ref StatusFlags status)
        {
            // Remember old status.
            StatusFlags oldStatus = status;

            // Alarm.
            StatusFlags alarm = StatusFlags.None;

            Message = String.Empty;

            // side effects.
            switch( status & StatusFlags.Mask)
            {
                // Start at invalid and valid state, signal changes only after comfirmation.
                case StatusFlags.Undefined:

                    if (newState)
                    {
                        // At startup the interim flags are the opposite of the observation; a
                        // second matching observation confirms it, while an opposite one flips the
                        // interim state.
                        status = StatusFlags.Invalid | StatusFlags.Undefined | StatusFlags.Changing;
                        alarm = StatusFlags.Changing;
                        Message = "is good at startup, waiting for comfirmation";
                    }
                    else
                    {
                        status = StatusFlags.Valid | StatusFlags.Undefined | StatusFlags.Changing;
                        alarm = StatusFlags.Changing;
                        Message = "is bad at startup, waiting for confirmation";
                    }
                    break;

                case StatusFlags.Valid | StatusFlags.Undefined | StatusFlags.Changing:
                    if (newState)
                    {
                        status = StatusFlags.Invalid | StatusFlags.Undefined | StatusFlags.Changing;
                        alarm = StatusFlags.Changing;
                        Message = "is good, waiting for confirmation";
                    }
                    else
                    {
                        status = StatusFlags.Invalid;
                        alarm = StatusFlags.Invalid | StatusFlags.Changing;
                        Message = "is bad at startup";
                    }
                    break;

                case StatusFlags.Invalid | StatusFlags.Undefined | StatusFlags.Changing:
                    if (newState)
                    {
                        status = StatusFlags.Valid;
                        alarm = StatusFlags.Valid | StatusFlags.Changing;
                        Message = "is good at startup";
                    }
                    else
                    {
                        status = StatusFlags.Valid | StatusFlags.Undefined | StatusFlags.Changing;
                        alarm = StatusFlags.Changing;
                        Message = "is bad, waiting for confirmation";
                    }
                    break;

                case StatusFlags.Valid:
                    if (!newState)
                    {
                        // Start timeout.
                        Timeout = KTimestamp.UtcNow + Delay;

                        status = StatusFlags.Valid | StatusFlags.Changing;
                        alarm = StatusFlags.Changing;
                        Message = "turned bad, started delay";
                    }
                    break;

                case StatusFlags.Valid | StatusFlags.Changing:
                    if (newState)
                    {
                        status = StatusFlags.Valid;
                        alarm = StatusFlags.Changing;
                        Message = "turned good again";
                    }
                    else if (!(Timeout > DateTime.UtcNow))
                    {
                        status = StatusFlags.Invalid;
                        alarm = StatusFlags.Invalid | StatusFlags.Changing;
                        Message = "finally is bad";
                    }
                    break;

                case StatusFlags.Invalid:
                    if (newState)
                    {
                        // Going good needs only one more good reading and has no delay.
                        status = StatusFlags.Invalid | StatusFlags.Changing;
                        alarm = StatusFlags.Changing;
                        Message = "turned good, waiting for confirmation";
                    }
                    break;

                case StatusFlags.Invalid | StatusFlags.Changing:
                    if (newState)
                    {
                        status = StatusFlags.Valid;
                        alarm = StatusFlags.Valid | StatusFlags.Changing;
                        Message = "finally is good";
                    }
                    else
                    {
                        status = StatusFlags.Invalid | StatusFlags.Changing;
                        alarm = StatusFlags.Changing;
                        Message = "turned bad again";
                    }
                    break;

                // The Mask state is absorbing: whatever the input, it stays there and reports
                // Mask.
                case StatusFlags.Mask:
                    if (newState)
                    {
                        status = StatusFlags.Mask;
                        alarm = StatusFlags.Mask;
                        Message = "";
                    }
                    else
                    {
                        status = StatusFlags.Mask;
                        alarm = StatusFlags.Mask;
                        Message = "";
                    }
                    break;

                default:
                    // Status is left unchanged for unknown combinations.
                    alarm = StatusFlags.Undefined;
                    Message = "had an unknown value.";
                    break;
            }

            // Logging ...
            if (Logger.IsDebugEnabled)
            {
                if (oldStatus != status)
                {
                    Logger.DebugFormat("UpdateStatus(): New state is {0}. Old status [{1}], new status [{2}]. Message '{3}'",
                        newState, oldStatus, status, Message);
                }
                else
                {
                    // The format uses indices 0, 1 and 3, so the status argument at index 2 is
                    // ignored.
                    Logger.DebugFormat("UpdateStatus(): New state is {0}. Status [{1}], unchanged. Message '{3}'",
                        newState, oldStatus, status, Message);
                }
            }

            // The alarm carries Changing on every transition and adds Valid or Invalid only when a
            // state is finally reached; None means nothing happened.
            return alarm;
        }
        
        /// <summary>
        /// Get last message.
        /// </summary>
        /// <returns>The last message.</returns>
        public string GetLastMessage()
        {
            return Message;
        }
    }
    #endregion
}
