/*
 * Wraps log4net loggers so that each message starts with a hierarchical block key showing where
 * the writing object sits in an owner tree. Init archives the previous log file and then
 * configures log4net from an XML file that it keeps watching. The GetLogger overloads create
 * instances. An ILoggable gets a key built from its owner's key, its LoggerPrefix and its
 * LoggerIndex, while the Type and object overloads and DefaultLogger get root keys. Every logging
 * method puts the instance's key in front of the message or format string and hands the result to
 * the wrapped ILog.
 */
using System;
using System.IO;
using log4net;
using System.Text;
using System.Xml;
using System.Diagnostics;
using log4net.Config;

namespace NorsaVex.CMM.Common
{
    /// <summary>
    /// Wraps the static log4net logger with a version that supports hierarchical object structers.
    /// </summary>
    public class KLogger
    {
        #region Init and GetLogger

        /// <summary>
        /// Set by the first Init call whether that call succeeded or failed, so any later call
        /// returns true at once without reading the file again.
        /// </summary>
        private static bool initialized = false;

        /// <summary>
        /// On an exception, returns false with the exception message in errMessage; otherwise
        /// errMessage stays empty. The old log file is moved before log4net is configured, so it is
        /// out of the way before log4net opens that path again.
        /// </summary>
        public static bool Init(string configFilename, out string errMessage)
        {
            errMessage = string.Empty;

            if (initialized == true)
                return true;

            try
            {
                // Hack to restructure log file on startup
                var configDocument = new XmlDocument();
                // With no resolver, loading does not fetch external DTDs or entities referenced by
                // the configuration file.
                configDocument.XmlResolver = null;
                configDocument.Load(configFilename);
                // Archiving is attempted only when a log4net element exists; the configuration
                // step below runs either way.
                if (configDocument.GetElementsByTagName("log4net").Count > 0)
                {
                    // Finds appender elements at any depth below the root; the name match ignores
                    // case.
                    foreach (XmlNode appender in configDocument.DocumentElement.GetElementsByTagName("appender"))
                    {
                        // Look for line logFileAppender...
                        if (appender != null && appender.Attributes != null && appender.Attributes["name"] != null
                            && appender.Attributes["name"].Value.ToLower() == "logfileappender")
                        {
                            // Look for line <param name="File" value="Logs\CmmApplication.log" />
                            foreach (XmlNode param in appender.ChildNodes)
                            {
                                // Only direct children of the appender are checked. The first
                                // child named "file" (in any case) that has a value attribute
                                // decides the path. The break ends the search in this appender
                                // only, so a second matching appender would be archived as well.
                                if (param != null && param.Attributes != null && param.Attributes["name"] != null &&
                                    param.Attributes["name"].Value.ToLower() == "file")
                                {
                                    var xmlAttribute = param.Attributes["value"];
                                    if (xmlAttribute != null)
                                    {
                                        var logFilePath = xmlAttribute.Value;
                                        ArchiveLogFile(logFilePath);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                // Applies the configuration and keeps watching the file, so later edits take
                // effect without calling Init again.
                XmlConfigurator.ConfigureAndWatch(new FileInfo(configFilename));
            }
            catch (Exception e)
            {
                // Because initialized is set here too, only this first call can report the
                // failure.
                errMessage = e.Message;
                initialized = true;
                return false;
            }

            initialized = true;
            return true;
        }

        /// <summary>
        /// Every exception is caught and dropped, so a failed archive never stops Init. For a path
        /// with no directory part, such as "app.log", GetDirectoryName gives an empty string,
        /// creating the DirectoryInfo throws, and nothing is moved.
        /// </summary>
        private static void ArchiveLogFile(string logFileName)
        {
            try
            {
                // Move the current log file into a result folder (named after last write results)...
                if (File.Exists(logFileName))
                {
                    var logFileDir = Path.GetDirectoryName(logFileName);
                    var logFileBase = Path.GetFileNameWithoutExtension(logFileName);
                    var logFileInfo = new FileInfo(logFileName);

                    // The subfolder is named from the file's last write time in the
                    // yyyyMMdd_HHmmss form.
                    var targetDirName = logFileInfo.LastWriteTime.ToString("yyyyMMdd_HHmmss");
                    var rootDir = new DirectoryInfo(logFileDir);
                    var targetDir = rootDir.CreateSubdirectory(targetDirName);    //..\Logs\{yyyyMMdd_HHmmss}\            

                    // The pattern is the base name plus "*". For "Logs\app.log", every file in
                    // Logs whose name starts with "app" is moved, including rolled files such as
                    // "app.log.1" and any other file with that start.
                    foreach (var f in rootDir.GetFiles(string.Format("{0}*", logFileBase)))
                    {
                        var target = Path.Combine(targetDir.FullName, f.Name);
                        // MoveTo throws if the target already exists; the catch then ends the
                        // loop, and the remaining files stay in place.
                        f.MoveTo(target);
                    }
                }
            }
            catch (Exception)
            {
                // nothing to do
            }
        }

        /// <summary>
        /// Wraps logger object using its type name as an identifier.
        /// </summary>
        /// <param name="typ"></param>
        public static ILog GetLogger(Type typ)
        {
            // These overloads and GetRootLogger return plain log4net loggers, so messages written
            // through them carry no block key.
            return LogManager.GetLogger(typ);
        }

        /// <summary>
        /// Wraps logger object using the provided string as an identifier.
        /// </summary>
        /// <param name="name"></param>
        public static ILog GetLogger(string name)
        {
            return LogManager.GetLogger(name);
        }

        public static ILog GetRootLogger()
        {
            return LogManager.GetLogger("root");
        }

        #endregion Init and GetLogger

        #region Internal KLogger
        /// <summary>
        /// The wrapped log4net logger: the "root" logger for the default instance, otherwise one
        /// named after the full type name.
        /// </summary>
        public ILog Logger { get; private set; }
        #endregion Internal KLogger

        #region Hierarchical logger interface
        public static String Method = "Method";     //< defines the fix block size for indention

        /// <summary>
        /// These pieces build a block key. For example, "&lt;" + "FIFO" + ":003" + "&gt; " gives
        /// "&lt;FIFO:003&gt; ".
        /// </summary>
        static readonly string keyPrefix = "<";
        static readonly string keySeparator = "/";
        static readonly string keySuffix = "> ";
        static readonly string keyFormat = ":{0:D3}";

        /// <summary>
        /// Set once at construction, so the key does not follow later changes to the element's
        /// prefix, index or owner.
        /// </summary>
        string blockKey; //< block element key built from all owner keys and this elements [prefix and index]. 

        int childCount = 0;

        public string BlockKey
        {
            get { return blockKey; }
        }
        /// <summary>
        /// Each read increments the count first, so the first child gets 1 and the next gets 2. Any
        /// other read also uses up a number.
        /// </summary>
        public int NextChildIndex
        {
            get { return ++childCount; }
        }

        static KLogger defaultLogger = null;
        /// <summary>
        /// Created on first read and shared after that; GetLogger(ILoggable) returns it for a null
        /// element.
        /// </summary>
        public static KLogger DefaultLogger
        {
            get
            {
                if (defaultLogger == null)
                { defaultLogger = new KLogger(); }

                return defaultLogger;
            }
        }

        private KLogger()
        {
            Logger = LogManager.GetLogger("root");
            // A null owner key opens with "<" and index -1 adds no number, so the key is
            // "<DEFAULT> ".
            blockKey = FormatBlockKey(null, "DEFAULT", -1);
        }

        // create a new KLogger out of a System.Type and an optional name
        public static KLogger GetLogger(Type type, string loggerPrefix)
        {
            return new KLogger(type, loggerPrefix);
        }

        // create a new KLogger out of an object instance and an optional name
        public static KLogger GetLogger(object element, string loggerPrefix)
        {
            // GetType on a null element throws here, while GetLogger(ILoggable) falls back to
            // DefaultLogger instead.
            return new KLogger(element.GetType(), loggerPrefix);
        }

        private KLogger(Type type, string prefix)
        {
            Logger = LogManager.GetLogger(type.FullName);

            // The key has no owner part and no index, giving "<prefix> ", or "<> " for a null or
            // empty prefix.
            blockKey = FormatBlockKey(string.Empty, prefix, -1);
        }

        /// <summary>
        /// create a new KLogger for this ILoggable branch 
        /// </summary>
        public static KLogger GetLogger(ILoggable element)
        {
            if (element == null)
                return DefaultLogger;
            else
                return new KLogger(element);
        }

        /// <summary>
        /// Reads the element's prefix, index and owner at this moment. Example: with owner key
        /// "&lt;COLL&gt; ", prefix "FIFO" and index -1, the key is "&lt;COLL/FIFO&gt; "; with index
        /// 0, as the owner's first such child, it is "&lt;COLL/FIFO:001&gt; ".
        /// </summary>
        private KLogger(ILoggable element)
        {
            Logger = LogManager.GetLogger(element.GetType().FullName);

            string prefix = element.LoggerPrefix;
            int index = element.LoggerIndex;

            string ownerKey = string.Empty;
            ILoggable owner = element.Owner;
            if (owner != null && owner.Logger != null)
            {
                // The owner's logger must already be set up. KFIFO, for example, starts with
                // DefaultLogger, which would give "<DEFAULT/FIFO> " and use up one of the default
                // logger's child numbers.
                ownerKey = owner.Logger.blockKey;

                // Only index 0 asks for an automatic number. A positive index is kept as given,
                // and a negative one adds no number. Without an owner, 0 stays 0 and shows as
                // ":000".
                if (index == 0)
                    index = owner.Logger.NextChildIndex;
            }

            blockKey = FormatBlockKey(ownerKey, prefix, index);
        }

        // Helper private function
        private string FormatBlockKey(string ownerKey, string prefix, int index)
        {
            StringBuilder sb = new StringBuilder();

            if (string.IsNullOrEmpty(ownerKey))
            {
                sb.Append(keyPrefix);
            }
            else
            {
                // Removing "> " turns the owner's closed key "<COLL> " into the open "<COLL", so
                // nesting keeps a single pair of brackets, as in "<A/B/C:002> ". Every "> " in the
                // owner key is removed, not only the last one.
                sb.Append(ownerKey.Replace(keySuffix, string.Empty)); //< remove keySuffix at the prefix part (first part of new created block key).                
                sb.Append(keySeparator);
            }

            if (!string.IsNullOrEmpty(prefix))
            {
                sb.Append(prefix);
            }

            if (index >= 0)
            {
                // keyFormat pads to at least three digits: 5 gives ":005" and 1234 gives ":1234".
                sb.AppendFormat(keyFormat, index);
            }

            sb.Append(keySuffix);

            return sb.ToString();
        }

        #endregion Hierarchical logger interface

        #region Logging SHOW message to logfile always

        /// <summary>
        /// Show messages are always written into the logfile (regardless of logging level).
        /// Use to write indention to logfile with fix size.
        /// </summary>
        /// <param name="message">The message to log.</param>
        public void Show(string message)
        {
            // ShowMessage logs at LoggingExtension.ShowLevel, which ranks above Fatal, so these
            // lines pass any threshold short of turning logging off.
            Logger.ShowMessage(blockKey + message);
        }

        public void ShowFormat(IFormatProvider provider, string format, params object[] args)
        {
            // The key is joined into the format string itself, so any brace in a prefix is parsed
            // as a format item.
            Logger.ShowMessage(string.Format(provider, blockKey + format, args));
        }

        public void ShowFormat(string format, params object[] args)
        {
            Logger.ShowMessage(string.Format(blockKey + format, args));
        }

        #endregion Logging SHOW message to logfile always

        #region Logging methods wrapper

        #region Debug
        public void Debug(string message, Exception exception)
        {
            // This wrapper and the ones after it add the key in the same way and leave level
            // filtering to log4net.
            Logger.Debug(blockKey + message, exception);
        }

        /// <summary>
        /// Logs the specified message.
        /// </summary>
        /// <param name="message">The message to log.</param>
        public void Debug(string message)
        {
            Logger.Debug(blockKey + message);
        }

        public void DebugFormat(IFormatProvider provider, string format, params object[] args)
        {
            Logger.DebugFormat(provider, blockKey + format, args);
        }

        public void DebugFormat(string format, params object[] args)
        {
            Logger.DebugFormat(blockKey + format, args);
        }
        #endregion Debug

        #region Error
        public void Error(string message, Exception exception)
        {
            Logger.Error(blockKey + message, exception);
        }

        public void Error(string message)
        {
            Logger.Error(blockKey + message);
        }

        public void ErrorFormat(IFormatProvider provider, string format, params object[] args)
        {
            Logger.ErrorFormat(provider, blockKey + format, args);
        }

        public void ErrorFormat(string format, params object[] args)
        {
            Logger.ErrorFormat(blockKey + format, args);
        }
        #endregion Error

        #region Fatal
        public void Fatal(string message, Exception exception)
        {
            Logger.Fatal(blockKey + message, exception);
        }

        public void Fatal(string message)
        {
            Logger.Fatal(blockKey + message);
        }

        public void FatalFormat(IFormatProvider provider, string format, params object[] args)
        {
            Logger.FatalFormat(provider, blockKey + format, args);
        }

        public void FatalFormat(string format, params object[] args)
        {
            Logger.FatalFormat(blockKey + format, args);
        }
        #endregion Fatal

        #region Info
        public void Info(string message, Exception exception)
        {
            Logger.Info(blockKey + message, exception);
        }

        public void Info(string message)
        {
            Logger.Info(blockKey + message);
        }

        public void InfoFormat(IFormatProvider provider, string format, params object[] args)
        {
            Logger.InfoFormat(provider, blockKey + format, args);
        }

        public void InfoFormat(string format, params object[] args)
        {
            Logger.InfoFormat(blockKey + format, args);
        }
        #endregion Info

        #region Warn
        public void Warn(string message, Exception exception)
        {
            Logger.Warn(blockKey + message, exception);
        }

        public void Warn(string message)
        {
            Logger.Warn(blockKey + message);
        }

        public void WarnFormat(IFormatProvider provider, string format, params object[] args)
        {
            Logger.WarnFormat(provider, blockKey + format, args);
        }

        public void WarnFormat(string format, params object[] args)
        {
            Logger.WarnFormat(blockKey + format, args);
        }
        #endregion Warn

        #region Is logging checks
        /// <summary>
        /// These pass straight through to the wrapped logger, so callers can skip building messages
        /// for levels that are disabled.
        /// </summary>
        public bool IsDebugEnabled
        {
            get { return Logger.IsDebugEnabled; }
        }

        public bool IsErrorEnabled
        {
            get { return Logger.IsErrorEnabled; }
        }

        public bool IsFatalEnabled
        {
            get { return Logger.IsFatalEnabled; }
        }

        public bool IsInfoEnabled
        {
            get { return Logger.IsInfoEnabled; }
        }

        public bool IsWarnEnabled
        {
            get { return Logger.IsWarnEnabled; }
        }
        #endregion Is logging checks          

        #endregion Logging methods wrapper
    }
}
