/*
 * Starts CMMPanel.exe as its own process, through mono when the test runs on Mono, with TMP and
 * TMPDIR pointed at a private folder. It then polls the shared memory file there for up to 30 s,
 * until its first 8 bytes hold a nonzero handle or the process exits. The panel is killed in
 * finally whether or not the handle was found.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace NorsaVex.CMM.ControlPanel.Tests
{
  public class SecondInstanceTests
  {
    /// <summary>A started panel stores its window handle in the shared memory that a second instance reads.</summary>
    [Fact]
    public void FirstInstancePublishesItsWindowHandle()
    {
      PanelEnvironment.Ensure();
      // A temp folder of its own keeps the instance lock and the shared memory file apart.
      string temp = Path.Combine(PanelEnvironment.Root, "instance-tmp");
      Directory.CreateDirectory(temp);
      string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CMMPanel.exe");
      // The type Mono.Runtime exists only under Mono, so this check chooses the launcher.
      bool mono = Type.GetType("Mono.Runtime") != null;
      var info = new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\"" : "") { UseShellExecute = false };
      info.EnvironmentVariables["TMP"] = temp;
      info.EnvironmentVariables["TMPDIR"] = temp;
      string shared = Path.Combine(temp, "Local_sharedMemoryCmmControlPanel");

      using(Process panel = Process.Start(info))
      {
        try
        {
          long handle = 0;
          // 300 passes of 100 ms each give 30 s, and the loop ends early once the panel exits.
          for(int i = 0; i < 300 && handle == 0 && !panel.HasExited; i++)
          {
            Thread.Sleep(100);
            if(File.Exists(shared))
            {
              using(var stream = new FileStream(shared, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
              {
                var bytes = new byte[8];
                // A short read leaves the handle at 0, so the next pass tries again.
                if(stream.Read(bytes, 0, 8) == 8)
                  handle = BitConverter.ToInt64(bytes, 0);
              }
            }
          }
          Assert.NotEqual(0, handle);
        }
        finally
        {
          if(!panel.HasExited)
            panel.Kill();
        }
      }
    }
  }
}
