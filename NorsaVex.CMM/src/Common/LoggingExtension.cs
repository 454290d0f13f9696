/*
 * Defines extra log4net levels and ILog extension methods that log at them. Each method passes
 * LoggingExtension as the stack boundary type, so log4net reports the location of the code that
 * called the method, not a line in this class.
 */
using log4net;
using log4net.Core;
using System.Reflection;

namespace NorsaVex.CMM.Common
{
    public static class LoggingExtension
    {
        private static readonly ILog ownLogger = LogManager.GetLogger(typeof(LoggingExtension));

        #region define LOG levels
        /// <summary>
        /// log4net's Debug is 30000 and Info is 40000, so DataDump, Performance and Report all rank
        /// between the two: a Debug threshold lets them through, an Info threshold does not.
        /// </summary>
        private static readonly Level PerformanceLevel = new Level(31337, "PERFORMANCE");
        private static readonly Level ReportLevel = new Level(32337, "REPORT");

        /// <summary>
        /// This log level is always writte into the log (just as Fatal).
        /// Therefore its value can be used for const indention to the log file.
        /// </summary>
        public static readonly Level ShowLevel = new Level(999999, "SHOWLEVEL");

        public static readonly Level DataDumpLevel = new Level(30337, "DATADUMP");
        #endregion defined LOG levels

        #region extension methods to log special levels
        public static void Performance(this ILog log, object message)
        {
            // Only Performance checks IsEnabledFor itself; the other methods leave that check to
            // Log.
            if (log.Logger.IsEnabledFor(PerformanceLevel))
            {
                log.Logger.Log(MethodBase.GetCurrentMethod().DeclaringType, PerformanceLevel, message, null);
            }
        }

        public static void Report(this ILog log, object message)
        {
            log.Logger.Log(MethodBase.GetCurrentMethod().DeclaringType, ReportLevel, message, null);
        }

        public static void ShowMessage(this ILog log, object message)
        {
            log.Logger.Log(MethodBase.GetCurrentMethod().DeclaringType, ShowLevel, message, null);
        }

        public static void DataDump(this ILog log, object message)
        {
            log.Logger.Log(MethodBase.GetCurrentMethod().DeclaringType, DataDumpLevel, message, null);
        }
        #endregion extension methods to log special levels
    }
}
