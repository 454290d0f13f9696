using System;
using System.IO;

namespace NorsaVex.CMM.ControlPanel
{
  /// <summary>
  /// Single-instance check where named mutexes do not reach other processes (Mono on Linux): an
  /// advisory lock on a file in the temp folder, held until the process ends.
  /// </summary>
  internal static class InstanceLock
  {
    private static FileStream lockFile;

    /// <summary>True for the first process that asks for <paramref name="name"/>; always true on Windows.</summary>
    public static bool TryAcquire(string name)
    {
      if(Environment.OSVersion.Platform != PlatformID.Unix && Environment.OSVersion.Platform != PlatformID.MacOSX)
        return true;
      var stream = new FileStream(Path.Combine(Path.GetTempPath(), name + ".lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
      try
      {
        stream.Lock(0, 1);
        lockFile = stream;
        return true;
      }
      catch(IOException)
      {
        stream.Dispose();
        return false;
      }
    }
  }
}
