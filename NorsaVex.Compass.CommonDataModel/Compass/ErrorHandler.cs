using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using log4net;
using log4net.Appender;
using log4net.Core;

namespace NorsaVex.Compass
{
    /// <summary>Exception of the Compass client, with an optional error code.</summary>
    [Serializable]
    public class BaseException : Exception
    {
        public BaseException(string message) : base(message)
        {
        }

        public BaseException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public BaseException(Exception innerException, int errorCode, string message) : base(message, innerException)
        {
            Code = errorCode;
        }

        public int Code { get; private set; }
    }

    /// <summary>
    /// Collects the errors of the client (the "black box"): what the client logs at ERROR and above
    /// reaches it through BlackBoxAppender (registered in Log4Net.config), and ShowView shows those kept.
    /// </summary>
    public class ErrorHandler
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ErrorHandler));
        private static readonly ErrorHandler instance = new ErrorHandler();
        private const int MaxEntries = 200;
        private readonly List<string> entries = new List<string>();

        private ErrorHandler()
        {
        }

        public static ErrorHandler GetInstance()
        {
            return instance;
        }

        /// <summary>The errors kept, oldest first.</summary>
        public string[] Entries
        {
            get { lock (entries) { return entries.ToArray(); } }
        }

        public void Debug(Exception ex)
        {
            log.Debug(ex.Message, ex);
        }

        public void Debug(string message, Exception ex)
        {
            log.Debug(message, ex);
        }

        public void Error(string message, Exception ex)
        {
            log.Error(message, ex);
        }

        public void FatalError(string message, Exception ex)
        {
            log.Fatal(message, ex);
        }

        internal void Keep(string level, string message, Exception ex)
        {
            lock (entries)
            {
                entries.Add(string.Format("{0:u} {1}: {2}{3}", DateTime.Now, level, message, ex == null ? "" : " (" + ex.Message + ")"));
                if (entries.Count > MaxEntries)
                {
                    entries.RemoveAt(0);
                }
            }
        }

        /// <summary>Shows the errors kept.</summary>
        public void ShowView()
        {
            var text = Entries.Length == 0 ? "No errors." : string.Join(Environment.NewLine, Entries.Reverse().Take(30));
            MessageBox.Show(text, "Compass", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }

    /// <summary>Hands the events logged through log4net to the black box.</summary>
    public class BlackBoxAppender : AppenderSkeleton
    {
        protected override void Append(LoggingEvent loggingEvent)
        {
            NorsaVex.Compass.ErrorHandler.GetInstance().Keep(loggingEvent.Level.Name, loggingEvent.RenderedMessage, loggingEvent.ExceptionObject);
        }
    }

    /// <summary>Debug trace of the setup controller, by category.</summary>
    public static class CompassDebugger
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(CompassDebugger));

        public static void Debug(string category, string format, params object[] args)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug(category + ": " + (args == null || args.Length == 0 ? format : string.Format(format, args)));
            }
        }
    }
}
