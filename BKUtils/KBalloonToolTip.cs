using System.Windows.Forms;

namespace BKUtils
{
  /// <summary>
  /// Shows a balloon tip at a tray icon.
  /// </summary>
  public static class KBalloonToolTip
  {
    public enum BalloonMessageType
    {
      None,
      Info,
      Warning,
      Error
    }

    /// <summary>
    /// Shows <paramref name="text"/> with <paramref name="title"/> at <paramref name="icon"/> for
    /// <paramref name="timeout"/> milliseconds.
    /// </summary>
    public static void NotifyBalloon(NotifyIcon icon, string title, string text, BalloonMessageType type, int timeout)
    {
      if(icon == null)
        return;
      icon.BalloonTipTitle = title ?? string.Empty;
      icon.BalloonTipText = text ?? string.Empty;
      switch(type)
      {
        case BalloonMessageType.Info:
          icon.BalloonTipIcon = ToolTipIcon.Info;
          break;
        case BalloonMessageType.Warning:
          icon.BalloonTipIcon = ToolTipIcon.Warning;
          break;
        case BalloonMessageType.Error:
          icon.BalloonTipIcon = ToolTipIcon.Error;
          break;
        default:
          icon.BalloonTipIcon = ToolTipIcon.None;
          break;
      }
      icon.ShowBalloonTip(timeout);
    }
  }
}
