/*
 * Shows messages in the first item of a status strip from any thread, and can clear them after a
 * delay. Each write is marshalled to the strip's UI thread with Invoke when needed. A single
 * one-shot timer is shared between the methods: ShowText and ClearText stop it, ShowTextTimed
 * starts it, and its Elapsed handler clears the text.
 */
namespace NorsaVex.Compass
{
    using System.Threading;
    using System.Windows.Forms;
    using System.Timers;

    using NorsaVex.Compass.Plugin;

    /// <summary>
    /// Summary description for StatusBarService.
    /// </summary>
    public class StatusBarService : IPluginService, IStatusBarService
    {
        StatusStrip _StatusBar;
        System.Timers.Timer _Timer;


        public StatusBarService(StatusStrip statusBar)
        {
            _StatusBar = statusBar;

		    // System.Timers.Timer raises Elapsed on a pool thread, which is why the handler checks
		    // InvokeRequired.
		    _Timer = new System.Timers.Timer();
		    _Timer.Elapsed += new ElapsedEventHandler(ShowTextTimedEvent);
		    // With AutoReset false, Elapsed fires once per start, so a timed message is cleared
		    // only once.
		    _Timer.AutoReset = false;
		    _Timer.Enabled = false;
        }
        #region Delegates
        private delegate void ShowTextDelegate(string text);
        private delegate void ClearTextDelegate();
        #endregion

        #region Implements IPluginService
        public string Name
        {
            get { return typeof(IStatusBarService).FullName; }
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

        #region Implements IStatusBarService interface
        public void ShowText(string text)
        {
            // Stopping the timer first keeps a pending timed message from clearing this new text.
            _Timer.Enabled = false;
            if (_StatusBar == null) return;

            if (_StatusBar.InvokeRequired)
            {
                _StatusBar.Invoke(new ShowTextDelegate(ShowText), new object[] { text });
            }
            else
            {
                _StatusBar.Items[0].Text = text;
            }
        }

        public void ClearText()
        {
            _Timer.Enabled = false;
            if (_StatusBar == null) return;

            if (_StatusBar.InvokeRequired)
            {
                // When called from another thread, this clears the text by marshalling ShowText
                // with an empty string.
                _StatusBar.Invoke(new ShowTextDelegate(ShowText), new object[] { string.Empty });
            }
            else
            {
                _StatusBar.Items[0].Text = string.Empty;
            }
        }

        public void ShowTextTimed(string text, int interval)
        {
            // A null or empty text stops the timer, so no clear is scheduled.
            if (!string.IsNullOrEmpty(text))
            {
                // interval is in seconds: a value of 3 gives 3000 ms before the text is cleared.
                _Timer.Interval = interval * 1000;
                _Timer.Enabled = true;
            }
            else
            {
                _Timer.Enabled = false;
            }

            if (_StatusBar == null) return;

            if (_StatusBar.InvokeRequired)
            {
                // Sets the text only: ShowText would switch the timer off again.
                _StatusBar.Invoke(new ShowTextDelegate(delegate(string t) { _StatusBar.Items[0].Text = t; }), new object[] { text });
            }
            else
            {
                _StatusBar.Items[0].Text = text;
            }
        }

        private void ShowTextTimedEvent(object source, ElapsedEventArgs e)
        {
            _Timer.Enabled = false;
            if (_StatusBar == null) return;

            if (_StatusBar.InvokeRequired)
            {
                // ClearText then runs on the UI thread and stops the timer once more.
                _StatusBar.Invoke(new ClearTextDelegate(ClearText));
            }
            else
            {
                ClearText();
            }
        }
        #endregion
    }
}
