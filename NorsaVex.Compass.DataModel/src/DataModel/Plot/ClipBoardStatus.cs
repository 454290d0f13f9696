/*
 * Holds one process-wide event that tells listeners the clipboard status has changed. Listeners
 * attach with Register and detach with Unregister, and RaiseClipBoardStatusChanged calls them
 * synchronously with EventArgs.Empty.
 */
using System;

namespace NorsaVex.Compass.DataModel.Plot
{
  /// <summary>
  /// Information on clip board status, e.g. selector settings 
  /// </summary>
  public class ClipBoardStatus
  {
    private static readonly object syncRoot = new object();
    /// <summary>
    /// Volatile, so the unlocked first null check in Instance sees a fully constructed object; the
    /// second check inside the lock keeps creation to one instance.
    /// </summary>
    private static volatile ClipBoardStatus instance;
    private event EventHandler clipBoardStatusChanged;

    private ClipBoardStatus()
    {
    }
    public static ClipBoardStatus Instance
    {
      get
      {
        if (instance == null)
        {
          lock (syncRoot)
          {
            if (instance == null)
              instance = new ClipBoardStatus();
          }
        }
        return instance;
      }
    }

    public void RaiseClipBoardStatusChanged()
    {
      // With no handlers registered, raising does nothing.
      if (clipBoardStatusChanged != null)
      {
        clipBoardStatusChanged(this, EventArgs.Empty);
      }
    }

    public void Register(EventHandler handler)
    {
      if (handler != null)
      {
        clipBoardStatusChanged += handler;
      }
    }

    public virtual void Unregister(EventHandler handler)
    {
      if (handler != null)
      {
        clipBoardStatusChanged -= handler;
      }
    }
  }
}
