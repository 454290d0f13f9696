using System;
using System.Runtime.InteropServices;

namespace BKUtils
{
  /// <summary>
  /// user32 calls used to bring another instance's window to the front and to free icon handles.
  /// Where user32 does not exist (Mono on Linux), the calls do nothing and report false: a window
  /// handle of another process means nothing there.
  /// </summary>
  public static class Win32Imports
  {
    private static readonly bool HasUser32 = Environment.OSVersion.Platform != PlatformID.Unix
                                             && Environment.OSVersion.Platform != PlatformID.MacOSX;

    [DllImport("user32.dll", EntryPoint = "IsIconic")]
    private static extern bool NativeIsIconic(IntPtr hWnd);

    [DllImport("user32.dll", EntryPoint = "ShowWindow")]
    private static extern bool NativeShowWindow(IntPtr hWnd, int nCmdShow);

    [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
    private static extern bool NativeSetForegroundWindow(IntPtr hWnd);

    [DllImport("user32.dll", EntryPoint = "UpdateWindow")]
    private static extern bool NativeUpdateWindow(IntPtr hWnd);

    [DllImport("user32.dll", EntryPoint = "DestroyIcon")]
    private static extern bool NativeDestroyIcon(IntPtr hIcon);

    public static bool IsIconic(IntPtr hWnd)
    {
      return HasUser32 && NativeIsIconic(hWnd);
    }

    public static bool ShowWindow(IntPtr hWnd, int nCmdShow)
    {
      return HasUser32 && NativeShowWindow(hWnd, nCmdShow);
    }

    public static bool SetForegroundWindow(IntPtr hWnd)
    {
      return HasUser32 && NativeSetForegroundWindow(hWnd);
    }

    public static bool UpdateWindow(IntPtr hWnd)
    {
      return HasUser32 && NativeUpdateWindow(hWnd);
    }

    public static bool DestroyIcon(IntPtr hIcon)
    {
      return HasUser32 && NativeDestroyIcon(hIcon);
    }
  }
}
