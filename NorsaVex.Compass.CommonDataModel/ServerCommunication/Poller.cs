using System;
using System.Threading;
using log4net;
using NorsaVex.Compass.CommonDataModel;

namespace NorsaVex.Compass.ServerCommunication
{
    /// <summary>
    /// Base of the servers that fetch data for the registered nodes and hand it on through ServerUpdate.
    /// </summary>
    public abstract class ServerBase
    {
        protected ServerBase(string server)
        {
            Server = server;
        }

        public event GlobalDelegates.CacheObjectDelegate ServerUpdate;

        public string Server { get; private set; }

        protected virtual void OnServerUpdate(Type type, object requests, object e)
        {
            var handler = ServerUpdate;
            if (handler != null)
            {
                handler(type, requests, e);
            }
        }

        /// <summary>Sends what is known of every registered node again.</summary>
        public virtual void Push()
        {
        }

        /// <summary>Sends what is known of the nodes of one database again.</summary>
        public virtual void Push(string database)
        {
        }

        public virtual void Register(NodeKey key)
        {
        }

        public virtual void Unregister(NodeKey key)
        {
        }

        /// <summary>Fetches the data of one node now.</summary>
        public virtual void ForceUpdate(string key)
        {
        }

        /// <summary>Fetches the data of one node now and waits for it.</summary>
        public virtual void SyncUpdate(string key)
        {
        }
    }

    /// <summary>
    /// A server polled periodically: after firstDelay and then every periodicDelay milliseconds
    /// CreateRequest makes a request (none when it returns null), which runs synchronously on the
    /// timer's thread; HandleResult gets it when it is finished. A poll is skipped while the last
    /// one still runs.
    /// </summary>
    public abstract class Poller : ServerBase
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Poller));
        private readonly int firstDelay;
        private readonly int periodicDelay;
        private readonly object timerLock = new object();
        private Timer timer;
        private int polling;

        protected Poller(int firstDelay, int periodicDelay, string server) : base(server)
        {
            this.firstDelay = firstDelay;
            this.periodicDelay = periodicDelay;
        }

        protected abstract Request CreateRequest();

        protected abstract void HandleResult(Request request);

        /// <summary>The type of the objects this server hands on.</summary>
        public abstract Type ResultType();

        public void Start()
        {
            lock (timerLock)
            {
                if (timer == null)
                {
                    timer = new Timer(state => Poll(), null, firstDelay, periodicDelay);
                }
            }
        }

        public void Stop()
        {
            lock (timerLock)
            {
                if (timer != null)
                {
                    timer.Dispose();
                    timer = null;
                }
            }
        }

        /// <summary>Runs one poll now, on the caller's thread.</summary>
        public void Poll()
        {
            if (Interlocked.Exchange(ref polling, 1) == 1)
            {
                return;
            }
            try
            {
                var request = CreateRequest();
                if (request != null)
                {
                    request.FinishedEvent += HandleResult;
                    request.BeginSync();
                }
            }
            catch (Exception ex)
            {
                log.Error(GetType().Name + " (" + Server + "): poll failed", ex);
            }
            finally
            {
                Interlocked.Exchange(ref polling, 0);
            }
        }
    }
}

namespace NorsaVex.Compass.CommonDataModel
{
    using NorsaVex.Compass.ServerCommunication;

    /// <summary>A server that fetches only on demand (Push, ForceUpdate, SyncUpdate); its requests end in HandleResult.</summary>
    public abstract class Pusher : ServerBase
    {
        protected Pusher(string server) : base(server)
        {
        }

        public abstract void HandleResult(Request request);
    }
}
