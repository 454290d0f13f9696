using System;
using System.Threading;
using log4net;
using NorsaVex.Compass.Plugin;

namespace NorsaVex.Compass.ServerCommunication
{
    /// <summary>
    /// A call to a server run synchronously (BeginSync) or on a worker thread (BeginAsync). DoRequest
    /// does the call; its outcome is kept in FinishedResult and FinishedEvent is raised.
    /// </summary>
    public abstract class Request
    {
        public delegate void DelegateForRequest(Request request);

        private static readonly ILog log = LogManager.GetLogger(typeof(Request));

        public enum FinishedResults
        {
            NotFinished,
            OK,
            Error,
            Ok = OK, Valid = OK, success = OK, successful = OK, Success = OK, AllFine = OK, Done = OK, RequestOK = OK
        }

        protected Request(string server)
        {
            Server = server;
            FinishedResult = FinishedResults.NotFinished;
        }

        protected Request() : this(null)
        {
        }

        public event DelegateForRequest FinishedEvent;

        public string Server { get; protected set; }

        /// <summary>The shell's service that counts the requests under way.</summary>
        public IWebRequestService RequestService { get; set; }

        public FinishedResults FinishedResult { get; protected set; }

        /// <summary>The exception DoRequest threw, if any.</summary>
        public Exception Error { get; private set; }

        protected abstract void DoRequest();

        public void BeginSync()
        {
            Run();
        }

        public void BeginAsync()
        {
            ThreadPool.QueueUserWorkItem(state => Run());
        }

        private void Run()
        {
            if (RequestService != null) RequestService.RequestStarted(this);
            try
            {
                DoRequest();
                FinishedResult = FinishedResults.OK;
            }
            catch (Exception ex)
            {
                Error = ex;
                FinishedResult = FinishedResults.Error;
                log.Warn(GetType().Name + " on " + Server + " failed: " + ex.Message);
            }
            finally
            {
                if (RequestService != null) RequestService.RequestFinished(this);
            }
            var finished = FinishedEvent;
            if (finished != null)
            {
                finished(this);
            }
        }
    }
}
