/*
 * Keeps a running count of the server requests in progress for the plug-in framework. Each
 * RequestStarted or RequestFinished call changes the count atomically, shows the new count in a
 * label it adds to the given status strip, and passes the request to ActiveRequestsEvent
 * subscribers. The label text is set on the strip's UI thread; the event is raised on the caller's
 * thread.
 */
namespace NorsaVex.Compass
{
    using System.Threading;
    using System.Windows.Forms;

    using NorsaVex.Compass.Plugin;
    using NorsaVex.Compass.ServerCommunication;

    /// <summary>
    /// Counts the server requests under way (IWebRequestService): each Request reports its start
    /// and end, ActiveRequestsEvent is raised with it, and the count is shown in the status bar.
    /// </summary>
    public class WebRequestService : IWebRequestService
    {
        private readonly StatusStrip statusStrip;

        private readonly ToolStripStatusLabel requestsLabel = new ToolStripStatusLabel();

        private int activeRequests;

        public WebRequestService(StatusStrip statusStrip)
        {
            this.statusStrip = statusStrip;
            requestsLabel.Name = "requestsLabel";
            statusStrip.Items.Add(requestsLabel);
        }

        public event Request.DelegateForRequest ActiveRequestsEvent;

        #region IPluginService

        public string Name
        {
            get { return typeof(IWebRequestService).FullName; }
        }

        public string Description
        {
            get { return Name; }
        }

        public string ServiceType
        {
            get { return Name; }
        }

        #endregion

        public int ActiveRequests
        {
            get { return activeRequests; }
        }

        public void RequestStarted(Request request)
        {
            // Passes on the value Interlocked returns rather than re-reading the field, so two
            // threads calling at once each report the count their own change produced.
            Changed(request, Interlocked.Increment(ref activeRequests));
        }

        public void RequestFinished(Request request)
        {
            Changed(request, Interlocked.Decrement(ref activeRequests));
        }

        private void Changed(Request request, int count)
        {
            // At a count of 0 the label is cleared; otherwise the localized format text is filled
            // in with the count.
            string text = count > 0 ? string.Format(TextRepository.Instance.GetText("ApplicationWindow.ActiveRequests.Text"), count) : string.Empty;
            if (statusStrip.InvokeRequired)
            {
                // BeginInvoke queues the update on the strip's thread and does not wait, so labels
                // can catch up a little after the event fires.
                statusStrip.BeginInvoke((MethodInvoker)delegate { requestsLabel.Text = text; });
            }
            else
            {
                requestsLabel.Text = text;
            }
            // Copies the delegate first, so a subscriber leaving between the null check and the
            // call cannot cause a null call.
            Request.DelegateForRequest handler = ActiveRequestsEvent;
            if (handler != null)
            {
                handler(request);
            }
        }
    }
}
