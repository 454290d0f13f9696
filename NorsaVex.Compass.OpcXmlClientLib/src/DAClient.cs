/*
 * Keeps one client per server URL and uses it to subscribe groups of items on an OPC XML-DA web
 * service, poll them and do one-off reads. SubscribeGroup takes the current server time to set a
 * request deadline, cancels any earlier subscription, subscribes the items and passes the first
 * values to the group. It then registers the group with a RequestManager. The RequestManager's
 * timer later calls OnRequest, which polls every group that shares that update rate in a single
 * SubscriptionPolledRefresh call. m_TimeDiff links the local clock to the server clock, and
 * failures set m_Connected false and raise ConnectionChanged once per change.
 */
using System;
using System.Collections;
using System.Net;
using System.Timers;
using System.Threading;


using NorsaVex.Compass.OpcXmlClientLib.XMLService;
using System.Web.Services.Protocols;

namespace NorsaVex.Compass.OpcXmlClientLib
{
    public class DAClient
    {
        private const string XmlService = "OPC/DA";
        /// <summary>
        /// Static cache keyed by the full URL, so repeated CreateInstance calls with the same URL
        /// return the same client and share its subscriptions.
        /// </summary>
        static Hashtable m_ClientList = new Hashtable();
        /// <summary>
        /// Milliseconds; used both as the web service call timeout and as the offset from server
        /// time for each RequestDeadline.
        /// </summary>
        private const int ServiceTimeOut = 20000;
        /// <summary>
        /// Passed as the wait time to Subscribe and SubscriptionPolledRefresh.
        /// </summary>
        private const int WaitTime = 0;

        XMLService.Service m_XMLService;
        RequestManager m_RequestManager;
        /// <summary>
        /// Local time minus the server's ReplyTime, set after each successful subscribe or poll;
        /// ReadGroupList subtracts it to turn local now into server time.
        /// </summary>
        TimeSpan m_TimeDiff;

        private DAClient()
        {
            m_RequestManager = new RequestManager();
        }

        /// <summary>
        /// Set to true by Init before any server call; later changes come only through
        /// OnConnectionChanged.
        /// </summary>
        bool m_Connected = false;

        public delegate void ConnectionChangedEventHandler(object sender);
        public event ConnectionChangedEventHandler ConnectionChanged;

        /// <summary>
        /// Only builds the URL and defers to the URL overload, so it shares that cache.
        /// </summary>
        public static DAClient CreateInstance(string serverName, int port)
        {
            return CreateInstance(string.Format("http://{0}:{1}/{2}", serverName, port, XmlService));
        }

        public static DAClient CreateInstance(string url)
        {
            // A cache hit returns the existing client without calling Init again, so its Url and
            // Timeout stay as first set.
            DAClient comm = m_ClientList[url] as DAClient;
            if (comm == null)
            {
                comm = new DAClient();
                comm.Init(url);
                m_ClientList[url] = comm;
            }
            return comm;
        }

        private void Init(string url)
        {
            m_XMLService = new XMLService.Service();
            m_XMLService.Url = url;
            m_XMLService.Timeout = ServiceTimeOut;

            OutputDebug("Init opc connection for url: " + url);

            // Only the flag changes here: the instance has not been returned yet, so
            // ConnectionChanged can have no handlers.
            OnConnectionChanged(true);
        }

        bool m_ShowDebug = false;
        public bool ShowDebug { get { return m_ShowDebug; } set { m_ShowDebug = value; } }

        /// <summary>
        /// Returns false and reports a disconnect if the server is not running or a WebException
        /// occurs; any other exception is rethrown. Success does not raise a reconnect.
        /// </summary>
        public bool GetStatus(out ServerStatus status)
        {
            OutputDebug("Get status called");
            status = null;

            try
            {
                ReplyBase reply = m_XMLService.GetStatus("en-US", "", out status);
                if (reply.ServerState != serverState.running)
                {
                    OnConnectionChanged(false);
                    return false;
                }
            }
            catch (System.Net.WebException ex)
            {
                OutputDebug(ex.Message, true);
                OnConnectionChanged(false);
                return false;
            }
            catch (System.Exception e)
            {
                OutputDebug(e.Message, true);
                throw e;
            }

            return true;
        }

        public bool SubscribeGroup(Subscribtion group)
        {
            return SubscribeGroup(group, false);
        }

        public int HoldTime { get { return m_HoldTime; } set { m_HoldTime = value; } }
        /// <summary>
        /// Milliseconds added to the estimated server time to form the hold deadline for each poll.
        /// </summary>
        int m_HoldTime = 600;
        public bool SubscribeGroup(Subscribtion group, bool refresh)
        {
            // An empty group is refused before any server call, so its state and handle stay
            // unchanged.
            if (group.ItemList.Items == null || group.ItemList.Items.Length == 0)
            {
                OutputDebug("Subscribe group with empty items attempt, not proceed!");
                return false;
            }

            DateTime now;
            try
            {
                ServerStatus status;
                // Server receive time, not local time, is the deadline base; with RcvTime
                // 10:00:00.000 the deadline becomes 10:00:20.000.
                now = m_XMLService.GetStatus("en-US", "", out status).RcvTime;
            }
            catch (System.Exception e)
            {
                OutputDebug(e.Message, true);
                return false;
            }

            XMLService.RequestOptions opt = new RequestOptions();
            opt.RequestDeadline = now + TimeSpan.FromMilliseconds(ServiceTimeOut);
            opt.RequestDeadlineSpecified = true;
            opt.ReturnErrorText = true;
            opt.ReturnItemName = true;
            opt.ReturnItemTime = true;

            // A group that still holds a handle is cancelled first, so resubscribing does not
            // leave the old server subscription polled; cancel errors are only logged.
            if (group.Handle != null)
            {
                try
                {
                    UnsubscribeGroup(group);
                }
                catch (System.Exception e)
                {
                    OutputDebug(e.Message, true);
                }
            }

            string text = string.Format("Subscribe group with items count: {0}   and Updaterate: {1}", group.ItemList.Items.Length, group.UpdateRate);
            OutputDebug(text);

            group.OnStateChanged(SubscriptionState.Init);

            // The one-off read's return value does not affect subscribing.
            if (refresh)
                ReadGroup(opt, group);
          

            try
            {
                // The new handle is written straight into group.Handle, so any later failure below
                // must clear it again.
                ReplyBase rb = m_XMLService.Subscribe(opt, group.ItemList, true, WaitTime, out SubscribeReplyItemList subscribeReplyItemList, out OPCError[] replyErrors, out group.Handle);

                // No handle means no subscription; the group keeps the Init state set above.
                if (group.Handle == null)
                {
                    return false;
                }

                if (rb.ServerState != serverState.running)
                {
                    OnConnectionChanged(false);
                    return false;
                }

                // Any reply error rejects the whole group: failing items are logged, then
                // UnsubscribeGroup cancels on the server and sets the state to Stopped.
                if (replyErrors != null && replyErrors.Length > 0)
                {
                    foreach (SubscribeItemValue sv in subscribeReplyItemList.Items)
                    {
                        if (sv.ItemValue.ResultID != null)
                        {
                            string t = string.Format("Group Subscribe problems: {0} -> {1} ",
                                sv.ItemValue.ItemName, sv.ItemValue.ResultID.Name);
                            OutputDebug(t);
                        }
                    }
                    UnsubscribeGroup(group);
                    group.Handle = null;
                    return false;
                }

                // For example, a local time of 12:00:05 and a server ReplyTime of 12:00:02 give a
                // difference of 3 seconds.
                m_TimeDiff = System.DateTime.Now - rb.ReplyTime;

                // The values returned with the subscribe reply become the group's first
                // DataChanged event and set LastPullTime to the server receive time.
                if(subscribeReplyItemList != null && subscribeReplyItemList.Items != null)
                {
                    ItemValue[] valueList = new ItemValue[subscribeReplyItemList.Items.Length];
                    for (int i = 0; i < subscribeReplyItemList.Items.Length; i++)
                    {
                        valueList[i] = subscribeReplyItemList.Items[i].ItemValue;
                    }
                    group.OnDataChanged(rb.RcvTime, valueList, ShowDebug);
                }
            }
            catch (System.Net.WebException ex)
            {
                OutputDebug("SubscribeGroup: " + ex.Message, true);
                group.Handle = null;
                OnConnectionChanged(false);
                return false;
            }
            catch (SoapHeaderException ex)
            {
                OutputDebug("SubscribeGroup: " + ex.Message, true);
                group.Handle = null;
                OnConnectionChanged(false);
                return false;
            }
            catch (System.Exception e)
            {
                OutputDebug("SubscribeGroup: " + e.Message, true);
                group.Handle = null;
                throw e;
            }

            // Only reached on full success; from here the group's update-rate timer drives
            // OnRequest polling.
            m_RequestManager.AddRequest(group, new System.EventHandler(OnRequest));

            group.OnStateChanged(SubscriptionState.Running);
            OnConnectionChanged(true);
            return true;
        }

        /// <summary>
        /// Raises ConnectionChanged only on a real transition, so repeated failures notify once.
        /// </summary>
        void OnConnectionChanged(bool connected)
        {
            if (connected == m_Connected) return;
            m_Connected = connected;

            if (ConnectionChanged != null)
                ConnectionChanged(this);
        }

        /// <summary>
        /// Removes the group from polling before cancelling, so a timer tick cannot poll a handle
        /// that is being cancelled.
        /// </summary>
        public void UnsubscribeGroup(Subscribtion group)
        {
            // Does nothing unless the group holds a handle.
            if (group == null || group.Handle == null) return;

            string text = string.Format("Unsubscribe group with items count: {0}   and Updaterate: {1}", group.ItemList.Items.Length, group.UpdateRate);
            OutputDebug(text);

            if (m_RequestManager.IsRequested(group))
                m_RequestManager.RemoveRequest(group);

            try
            {
                string returnValues = "";
                // Copied into a local before the call, so the cancel uses the handle as read here.
                string tempHandle = group.Handle;
                if (tempHandle != null)
                    m_XMLService.SubscriptionCancel(tempHandle, ref returnValues);
            }
            catch (SoapHeaderException)
            {
                // A SOAP header fault is dropped without logging, but the finally block still
                // clears the handle.
                return;
            }
            catch (System.Net.WebException ex)
            {
                OutputDebug("UnsubscribeGroup: " + ex.Message, true);
                OnConnectionChanged(false);

                return;
            }
            catch (System.Exception e)
            {
                OutputDebug("UnsubscribeGroup: " + e.Message, true);
                throw e;
            }
            finally
            {
                // Runs on every path, including rethrown exceptions, so after this call the group
                // never keeps its handle and is Stopped.
                group.Handle = null;
                group.OnStateChanged(SubscriptionState.Stopped);
            }
        }

        /// <summary>
        /// On success, replaces the caller's array with the server's reply items, which need not be
        /// the same array or order. On failure, returns false and leaves values unchanged. errors
        /// is non-empty only when the server reports errors, each formatted as "ID - Text".
        /// </summary>
        public bool Read(ref ItemValue[] values, out string[] errors)
        {
            errors = new string[0];
            try
            {
                XMLService.RequestOptions opt = GetRequestOptions();

                XMLService.ReadRequestItemList list = new ReadRequestItemList();
                list.Items = new ReadRequestItem[values.Length];

                for (int i = 0; i < values.Length; i++)
                {
                    list.Items[i] = new ReadRequestItem();
                    list.Items[i].ClientItemHandle = values[i].ClientItemHandle;
                    list.Items[i].ItemName = values[i].ItemName;
                    list.Items[i].ItemPath = values[i].ItemPath;

                }

                XMLService.OPCError[] replyErrors;
                XMLService.ReplyItemList rl;
                ReplyBase rb = m_XMLService.Read(opt, list, out rl, out replyErrors);

                // A server that is not running gives false here without changing the connection
                // state.
                if (rb.ServerState != serverState.running)
                {
                    return false;
                }

                if (replyErrors != null && replyErrors.Length > 0)
                {
                    errors = new string[replyErrors.Length];
                    for (int i = 0; i < replyErrors.Length; i++)
                    {
                        errors[i] = string.Format("{0} - {1}", replyErrors[i].ID, replyErrors[i].Text);
                    }

                    return false;
                }

                values = rl.Items;

                list.Items = null;

            }
            catch (System.Exception e)
            {
                OutputDebug(e.Message, true);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs on a thread-pool thread queued by Request; the group list is a snapshot taken at
        /// this moment.
        /// </summary>
        void OnRequest(object sender, System.EventArgs e)
        {
            Request request = sender as Request;
            OutputDebug("OnRequest start for UpdateRate: " + request.UpdateRate);
            
            Subscribtion[] groups = request.GetGroupList();
            if (groups.Length == 0)
            {
                OutputDebug("No group found!!!");
                return;
            }

            ReadGroupList(groups);
            OutputDebug("OnRequest end for UpdateRate: " + request.UpdateRate);
        }

        /// <summary>
        /// Polls every group that shares one update rate in a single call, then routes each reply
        /// list back to its group by handle.
        /// </summary>
        bool ReadGroupList(Subscribtion[] groups)
        {
            try
            {

                XMLService.RequestOptions opt = new RequestOptions();
                opt.ReturnErrorText = false;
                opt.ReturnItemName = true;
                opt.ReturnItemTime = true;

                ArrayList list = new ArrayList();
                foreach (Subscribtion g in groups)
                {
                    list.Add(g.Handle);
                }
                string[] handles = (string[])list.ToArray(typeof(string));

                string[] invalidHandles;
                XMLService.SubscribePolledRefreshReplyItemList[] plList;
                XMLService.OPCError[] errors;
                bool dataBufferOverflow;

                // Estimated server time plus HoldTime: local 12:00:05.000, a difference of 3 s and
                // HoldTime 600 give 12:00:02.600.
                DateTime holdDeadling = DateTime.Now - m_TimeDiff + System.TimeSpan.FromMilliseconds(HoldTime);                
                ReplyBase rb = m_XMLService.SubscriptionPolledRefresh(opt, handles, holdDeadling, true, WaitTime, false,
                    out invalidHandles, out plList, out errors, out dataBufferOverflow);

                if (rb.ServerState != serverState.running)
                {
                    OnConnectionChanged(false);
                    return false;
                }

                DateTime time = rb.RcvTime;
                // Refreshed on each successful poll, so the next hold deadline follows clock
                // drift.
                m_TimeDiff = System.DateTime.Now - rb.ReplyTime;

                OutputDebug(string.Format("Times: RcvTime: {0}   |   ReplyTime: {1}",
                    rb.RcvTime.ToString("HH-mm-ss-ffff"), rb.ReplyTime.ToString("HH-mm-ss-ffff")));
            
                // Groups with handles the server no longer knows lose the handle, stop polling and
                // become ConnectionBroken; the poll then returns false without delivering data for
                // the other groups in this reply.
                if (invalidHandles.Length > 0)
                {
                    foreach (string h in invalidHandles)
                    {
                        Subscribtion group = GroupFromHandle(h, groups);
                        if (group != null)
                        {
                            group.Handle = null;
                            m_RequestManager.RemoveRequest(group);
                            group.OnStateChanged(SubscriptionState.ConnectionBroken);
                        }
                        

                    }
                    OutputDebug("SubscriptionPolledRefresh: outdated handles, need new subscription", true);
                    return false;
                }
                
                

                // An empty reply still raises DataChanged with no values on every group, so
                // LastPullTime advances even when nothing changed.
                if (plList.Length == 0)
                {
                    foreach (Subscribtion g in groups)
                    {
                        g.OnDataChanged(time, ShowDebug);
                    }
                }

                // Reply lists whose handle matches no group in this snapshot are skipped.
                foreach (XMLService.SubscribePolledRefreshReplyItemList p in plList)
                {
                    Subscribtion group = GroupFromHandle(p.SubscriptionHandle, groups);
                    if (group != null)
                    {
                        group.OnDataChanged(time, p.Items, ShowDebug);
                    }
                }
            }
            catch (System.Net.WebException ex)
            {
                OutputDebug("ReadGroupList: " + ex.Message, true);
                // A transport failure stops polling for the whole update rate; groups keep their
                // handles but are marked ConnectionBroken.
                foreach (Subscribtion g in groups)
                {
                    m_RequestManager.RemoveRequest(g);
                    if (g.Handle != null)
                    {
                        g.OnStateChanged(SubscriptionState.ConnectionBroken);
                    }
                }
                
                OnConnectionChanged(false);
                return false;
            }
            catch (System.Exception e)
            {
                OutputDebug("ReadGroupList: " + e.Message, true);
                OnConnectionChanged(false);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds the same options as SubscribeGroup, with the deadline set from server time;
        /// returns null if the status call fails.
        /// </summary>
        XMLService.RequestOptions GetRequestOptions()
        {
            XMLService.RequestOptions opt;
            try
            {
                DateTime now;
                try
                {
                    ServerStatus status;
                    now = m_XMLService.GetStatus("en-US", "", out status).RcvTime;
                }
                catch (System.Exception e)
                {
                    OutputDebug(e.Message, true);
                    return null;
                }

                opt = new RequestOptions();
                opt.RequestDeadline = now + TimeSpan.FromMilliseconds(ServiceTimeOut);
                opt.RequestDeadlineSpecified = true;
                opt.ReturnErrorText = true;
                opt.ReturnItemName = true;
                opt.ReturnItemTime = true;
            }
            catch (System.Exception e)
            {
                OutputDebug(e.Message, true);
                return null;
            }

            return opt;
        }

        /// <summary>
        /// Linear search with string value equality; a null handle matches nothing.
        /// </summary>
        private Subscribtion GroupFromHandle(string handle, Subscribtion[] groups)
        {
            if (handle == null) return null;
            foreach (Subscribtion group in groups)
            {
                if (group.Handle == handle) return group;
            }
            return null;
        }

        private void OutputDebug(string text)
        {
            OutputDebug(text, false);
        }

        private void OutputDebug(string text, bool error)
        {
            // All debug and error output from an instance is dropped unless ShowDebug is set.
            if (!ShowDebug) return;
            OutputDebugInternal(text, error);


        }

        internal static void OutputDebugInternal(string text, bool error)
        {
            
            WriteDebugString(
                string.Format(
                    "{0}  {1}:   {2}", 
                    error ? "E" : "I", 
                    System.DateTime.Now.ToString("HH-mm-ss-ffff"), text));
        }

        /// <summary>
        /// Reads every item of the group once with the given options and the list-level ItemPath;
        /// the reply values are not used, and only success or failure is returned.
        /// </summary>
        private bool ReadGroup(XMLService.RequestOptions opt, Subscribtion group)
        {
            try
            {
                XMLService.ReadRequestItemList list = new ReadRequestItemList();
                list.Items = new ReadRequestItem[group.ItemList.Items.Length];

                for (int i = 0; i < group.ItemList.Items.Length; i++)
                {
                    list.Items[i] = new ReadRequestItem();
                    list.Items[i].ClientItemHandle = group.ItemList.Items[i].ClientItemHandle;
                    list.Items[i].ItemName = group.ItemList.Items[i].ItemName;
                    list.Items[i].ItemPath = group.ItemList.Items[i].ItemPath;
                }
                list.ItemPath = group.ItemList.ItemPath;

                XMLService.ReplyItemList rl;
                XMLService.OPCError[] replyErrors;

                ReplyBase rb = m_XMLService.Read(opt, list, out rl, out replyErrors);

                if (rb.ServerState != serverState.running)
                {
                    return false;
                }

                if (replyErrors != null && replyErrors.Length > 0)
                {
                    return false;
                }

                list.Items = null;
                list = null;
            }

            catch (System.Exception e)
            {
                OutputDebug(e.Message, true);
                return false;
            }

            return true;
        }

        private static void WriteDebugString(string text)
        {

        }
    }
}
