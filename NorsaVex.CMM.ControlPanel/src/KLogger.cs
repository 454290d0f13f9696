namespace NorsaVex.CMM.ControlPanel
{
    using System;
    using System.IO;
    using System.Text;
    using System.Xml;
    using log4net;
    using log4net.Config;

    /// <summary>
    /// The logger class.
    /// Note, the syntax for the different log levels Debug,Info,Warn,ErrorFormat of different overloads are defined in the 
    /// log4net nuget package and the definitions can be found there.
    /// </summary>
    public class KLogger
    {
        #region "Default logger"

        #region "Static private properties"

        /// <summary>
        /// The default logger instance. This logger must be valid all the time.
        /// </summary>
        private static KLogger defaultLogger;

        /// <summary>
        /// Boolean flag indicating that the loggger has been initialized already.
        /// We need this variable to avoid readind the config file again and again while we instantiate more and more log classes.
        /// </summary>
        private static bool initialized;
        #endregion

        #region "Static public methods"

        /// <summary>
        /// Initializes the logger instances by reading a log4net config file.
        /// This has to be done only once. It is insensitive against multiple calls.
        /// </summary>
        /// <returns>Returns flag indicating if the logger could be initialized. 
        /// If an error during file reading occured, the method returns false and
        /// after that the only valid logger is the default logger which can be accessed but which uses
        /// the stringbuilder log4net appender.
        /// </returns>
        public static bool Init(string configFilename, out string errMessage)
        {
            errMessage = string.Empty;
            // After the first call, even a failed one, every call returns true and errMessage
            // stays empty.
            if (initialized)
            {
                return true;
            }

            try
            {
                var document = new XmlDocument();
                // With no resolver, the load fetches no external resources named in the file.
                document.XmlResolver = null;
                document.Load(configFilename);

                // The appender search runs only when the file has a log4net element. Only an
                // appender named "LogFileAppender" (any case) is examined, looking for a child
                // element whose name attribute is "file" (any case).
                if (document.GetElementsByTagName("log4net").Count > 0)
                {
                    //// The extended log4net config file does contain the elements log4net.
                    foreach (XmlNode appender in document.DocumentElement.GetElementsByTagName("appender"))
                    {
                        if (appender != null)
                        {
                            if (appender.Attributes != null)
                            {
                                if (appender.Attributes["name"] != null)
                                {
                                    if (appender.Attributes["name"].Value.ToLower() == "logfileappender")
                                    {
                                        //// Logfile appender
                                        foreach (XmlNode node in appender.ChildNodes)
                                        {
                                            if (node != null)
                                            {
                                                if (node.Attributes != null)
                                                {
                                                    if (node.Attributes["name"] != null)
                                                    {
                                                        if (node.Attributes["name"].Value.ToLower() == "file")
                                                        {
                                                            XmlAttribute attrib = node.Attributes["value"];
                                                            if (attrib != null)
                                                            {
                                                                string logFileName = attrib.Value;
                                                                // Archiving happens before ConfigureAndWatch, so the
                                                                // old file is moved away before log4net opens it,
                                                                // and the appender then starts a new file. The break
                                                                // stops at the first "file" entry of this appender
                                                                // only; any other appenders are still scanned.
                                                                KLogger.ArchiveLogFile(logFileName);
                                                                break;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    
                                    }
                                }
                            }
                        }
                    }
                }

                //// Configure logging and watch config file for modifications.
                XmlConfigurator.ConfigureAndWatch(new FileInfo(configFilename));
            }
            catch (System.Exception e)
            {
                errMessage = e.Message;
                // The flag is set on failure too, so the config file is not read again on later
                // calls.
                initialized = true;
                return false;
            }

            initialized = true;
            return true;
        }

        private static void ArchiveLogFile(string logFileName)
        {
            try
            {
                if (File.Exists(logFileName))
                {
                    // A bare file name gives an empty directory, and DirectoryInfo rejects it, so
                    // nothing is archived in that case.
                    string logPath = Path.GetDirectoryName(logFileName);
                    string logName = Path.GetFileNameWithoutExtension(logFileName);
                    var logInfo = new FileInfo(logFileName);
                    // The archive folder is named after the file's last write time in the pattern
                    // yyyyMMdd_HHmmss.
                    var creationTime = logInfo.LastWriteTime;

                    var dateStr = creationTime.ToString("yyyyMMdd_HHmmss");
                    var dirInfo = new DirectoryInfo(logPath);
                    var firstLevelPath = dirInfo.CreateSubdirectory(dateStr);
                    // Every file in the folder whose name starts with the log name without its
                    // extension is moved, including rolled copies such as "app.log.1".
                    var logFiles = dirInfo.GetFiles(string.Format("{0}*", logName));
                    foreach (var src in logFiles)
                    {
                        string destFile = Path.Combine(firstLevelPath.FullName, src.Name);
                        // A move onto an existing file throws. Any failure ends archiving quietly,
                        // and files already moved stay in the new folder.
                        src.MoveTo(destFile);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Method to obtain the logger for a class. The argument of this method is the class type.
        /// </summary>
        /// <returns>The logger object or null if the logger could not be instantiated.</returns>
        public static ILog GetLogger(Type typ)
        {
            return LogManager.GetLogger(typ);
        }

        /// <summary>
        /// Method to obtain the logger for an object. The argument of this method is the name of the logger handle as defined in the config file.
        /// </summary>
        /// <returns>The logger object or null if the logger could not be instantiated.</returns>
        public static ILog GetLogger(string name)
        {
            return LogManager.GetLogger(name);
        }

        /// <summary>
        /// Method to obtain the root logger.
        /// </summary>
        /// <returns>The logger object or null if the logger could not be instantiated.</returns>
        public static ILog GetRootLogger()
        {
            return LogManager.GetLogger("root");
        }

        /// <summary>
        /// The logger instance this object holds.
        /// </summary>
        public ILog Logger { get; private set; }
        #endregion

        #endregion

        #region "Advanced features available"

        /// <summary>
        /// Predefined string for method names.
        /// </summary>
        public static string Method = "Method";
        #endregion

        #region Private members
        private static readonly string keyPrefix = "<";
        private static readonly string keySeparator = "/";
        private static readonly string keySuffix = "> ";
        private static readonly string keyFormat = ":{0:D3}";
        private string blockKey;
        #endregion

        #region Properties
        public string BlockKey
        {
            get { return this.blockKey; }
        }
        #endregion

        #region Public members

        private int childCount;

        /// <summary>
        /// Examples: (null, "DEFAULT", -1) gives "&lt;DEFAULT&gt; "; ("&lt;A&gt; ", "B", 7) gives
        /// "&lt;A/B:007&gt; ". An empty owner starts a new "&lt;" key. Negative indexes are
        /// omitted. D3 pads to three digits but does not cut longer numbers (1234 gives ":1234").
        /// </summary>
        private string FormatBlockKey(string ownerKey, string prefix, int index)
        {
            StringBuilder sb = new StringBuilder();

            if (!string.IsNullOrEmpty(ownerKey))
            {
                // Every "> " in the owner key is removed so that the owner key can be nested
                // inside the new key.
                sb.Append(ownerKey.Replace(KLogger.keySuffix, string.Empty));
                sb.Append(KLogger.keySeparator);
            }
            else
            {
                sb.Append(KLogger.keyPrefix);
            }

            if (!string.IsNullOrEmpty(prefix))
            {
                sb.Append(prefix);
            }

            if (index >= 0)
            {
                sb.AppendFormat(KLogger.keyFormat, index);
            }

            sb.Append(KLogger.keySuffix);

            return sb.ToString();
        }

        public int NextChildIndex
        {
            // Each read advances the counter, so the first read returns 1 and no value is
            // repeated.
            get
            {
                this.childCount += 1;
                return this.childCount;
            }
        }
        #endregion

        #region Public properties

        /// <summary>
        /// Public property to access the default logger.
        /// </summary>
        public static KLogger DefaultLogger
        {
            get
            {
                if (defaultLogger == null)
                {
                    defaultLogger = new KLogger();
                }

                return defaultLogger;
            }
        }
        #endregion

        #region Default logger construction

        /// <summary>
        /// private no parameter constructor to obtain a valid base logger. This one uses the root logger.
        /// </summary>
        private KLogger()
        {
            // The default logger has the fixed key "<DEFAULT> ".
            this.Logger = LogManager.GetLogger("root");
            this.blockKey = FormatBlockKey(null, "DEFAULT", -1);
        }
        #endregion

        #region Logger construction

        /// <summary>
        /// Method to obtain a instance of the logger class that outputs the appender configured with the class.
        /// </summary>
        /// <param name="type">the type of the class calling this method.</param>
        /// <returns>A logger instance.</returns>
        public static KLogger GetLogger(Type type, string loggerPrefix)
        {
            return new KLogger(type, loggerPrefix);
        }

        /// <summary>
        /// Method to obtain logger instance by transmitting a object.
        /// </summary>
        /// <param name="element">The object requesting the log instance.</param>
        /// <returns>Log instance.</returns>
        public static KLogger GetLogger(object element, string loggerPrefix)
        {
            // The element must not be null; its runtime type names the logger.
            return new KLogger(element.GetType(), loggerPrefix);
        }

        /// <summary>
        /// the private constructor to obtain an instance of the KLogger class.
        /// </summary>
        private KLogger(Type type, string prefix)
        {
            // The logger is named by the type's full name, so log4net configuration applies per
            // class.
            this.Logger = LogManager.GetLogger(type.FullName);
            this.blockKey = FormatBlockKey(string.Empty, prefix, -1);
        }
        #endregion

        #region Logging methods: debug
        public void Debug(string message, Exception exception)
        {
            this.Logger.Debug(this.blockKey + message, exception);
        }

        public void Debug(string message)
        {
            this.Logger.Debug(this.blockKey + message);
        }

        public void DebugFormat(IFormatProvider provider, string format, params object[] args)
        {
            // In the Format overloads the key becomes part of the format string, so a prefix
            // containing braces would be read as placeholders.
            this.Logger.DebugFormat(provider, this.blockKey + format, args);

        }

        public void DebugFormat(string format, params object[] args)
        {
            this.Logger.DebugFormat(this.blockKey + format, args);
        }
        #endregion

        #region Logging methods: error
        public void Error(string message, Exception exception)
        {
            this.Logger.Error(this.blockKey + message, exception);
        }

        public void Error(string message)
        {
            this.Logger.Error(this.blockKey + message);
        }

        public void ErrorFormat(IFormatProvider provider, string format, params object[] args)
        {
            this.Logger.ErrorFormat(provider, this.blockKey + format, args);
        }

        public void ErrorFormat(string format, params object[] args)
        {
            this.Logger.ErrorFormat(this.blockKey + format, args);
        }
        #endregion

        #region Logging methods: fatal
        public void Fatal(string message, Exception exception)
        {
            this.Logger.Fatal(this.blockKey + message, exception);
        }

        public void Fatal(string message)
        {
            this.Logger.Fatal(this.blockKey + message);
        }

        public void FatalFormat(IFormatProvider provider, string format, params object[] args)
        {
            this.Logger.FatalFormat(provider, this.blockKey + format, args);
        }

        public void FatalFormat(string format, params object[] args)
        {
            this.Logger.FatalFormat(this.blockKey + format, args);
        }
        #endregion

        #region Logging methods: info
        public void Info(string message, Exception exception)
        {
            this.Logger.Info(this.blockKey + message, exception);
        }

        public void Info(string message)
        {
            this.Logger.Info(this.blockKey + message);
        }

        public void InfoFormat(IFormatProvider provider, string format, params object[] args)
        {
            this.Logger.InfoFormat(provider, this.blockKey + format, args);
        }

        public void InfoFormat(string format, params object[] args)
        {
            this.Logger.InfoFormat(this.blockKey + format, args);
        }
        #endregion

        #region Logging methods: warn
        public void Warn(string message, Exception exception)
        {
            this.Logger.Warn(this.blockKey + message, exception);
        }

        public void Warn(string message)
        {
            this.Logger.Warn(this.blockKey + message);
        }

        public void WarnFormat(IFormatProvider provider, string format, params object[] args)
        {
            this.Logger.WarnFormat(provider, this.blockKey + format, args);
        }

        public void WarnFormat(string format, params object[] args)
        {
            this.Logger.WarnFormat(this.blockKey + format, args);
        }
        #endregion

        #region Methods: access properties
        public bool IsDebugEnabled
        {
            get
            {
                return this.Logger.IsDebugEnabled;
            }
        }

        public bool IsErrorEnabled
        {
            get
            {
                return this.Logger.IsErrorEnabled;
            }
        }

        public bool IsFatalEnabled
        {
            get
            {
                return this.Logger.IsFatalEnabled;
            }
        }

        public bool IsInfoEnabled
        {
            get
            {
                return this.Logger.IsInfoEnabled;
            }
        }

        public bool IsWarnEnabled
        {
            get
            {
                return this.Logger.IsWarnEnabled;
            }
        }
        #endregion
    }
}
