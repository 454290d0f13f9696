/*
 * Builds, once per test process, the machine layout the control panel reads. It has a temp root
 * named after the process id, an AppData folder registered under the panel's registry key, a log
 * config that turns logging off, an empty password file and a CMM config with fixed content.
 * Ensure must run before panel code reads any of these, and ResetCmmConfig restores the config
 * between tests. StartCmmProcess keeps a sleeping CMMApp.exe running. Get, Call and IsWindowShown
 * let tests read private members and check X windows.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using NorsaVex.CMM.ControlPanel;
using NorsaVex.Common.Util;

namespace NorsaVex.CMM.ControlPanel.Tests
{
  /// <summary>
  /// A machine as the panel expects it: registry key with the AppData folder (Mono's file-backed
  /// registry in a temp folder), the CMM config, the panel's log config and its password file.
  /// </summary>
  internal static class PanelEnvironment
  {
    /// <summary>
    /// The process id keeps separate test runs on one machine from sharing files and registry.
    /// </summary>
    public static readonly string Root = Path.Combine(Path.GetTempPath(), "cmmpanel-tests-" + Process.GetCurrentProcess().Id);
    public static readonly string AppData = Path.Combine(Root, "appdata");
    /// <summary>
    /// Evaluated on every read, so the file name follows whatever HasServiceControl returns at that
    /// moment.
    /// </summary>
    public static string CmmConfig => Path.Combine(AppData, KCMMCtrl.HasServiceControl() ? KCMMCtrl.CMM_CONFIG : KCMMCtrl.CMM_APP_CONFIG);
    /// <summary>
    /// Set only after every setup step has succeeded, so a step that throws leaves it false and the
    /// next Ensure retries.
    /// </summary>
    private static bool ready;
    private static Process fakeCmm;

    public static void Ensure()
    {
      // Root is a single static string instance, so Ensure and StartCmmProcess lock the same
      // object.
      lock(Root)
      {
        if(ready)
          return;
        Directory.CreateDirectory(AppData);
        // Set before the registry is first used below, so Mono's file-backed registry keeps the
        // panel's key inside the temp root.
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
        using(RegistryKey key = Registry.LocalMachine.CreateSubKey(frmCMMPanel.REG_CMM))
          key.SetValue(frmCMMPanel.REG_APPDATA_PATH, AppData);
        File.WriteAllText(Path.Combine(AppData, "CMMPanel.exe.config"),
          "<configuration><log4net><root><level value=\"OFF\"/></root></log4net></configuration>");
        File.WriteAllText(Path.Combine(AppData, "CMMCtrlPanel.txt"), string.Empty);
        // Needs AppData, which was created above.
        ResetCmmConfig();
        KResManager.AddResourceAssembly(typeof(frmCMMPanel).Assembly, "NorsaVex.CMM.ControlPanel.RessourcenStrings");
        ready = true;
      }
    }

    public static void ResetCmmConfig()
    {
      // Every test starts from the same content: ServerName "old" and a rolling file appender
      // logging at INFO.
      File.WriteAllText(CmmConfig,
        "<configuration><configSections><section name=\"log4net\" type=\"log4net.Config.Log4NetConfigurationSectionHandler, log4net\"/></configSections><appSettings><add key=\"ServerName\" value=\"old\"/></appSettings>" +
        "<log4net><appender name=\"LogFileAppender\" type=\"log4net.Appender.RollingFileAppender\">" +
        "<param name=\"File\" value=\"cmm.log\"/><param name=\"MaximumFileSize\" value=\"10MB\"/></appender>" +
        "<root><level value=\"INFO\"/></root></log4net></configuration>");
    }

    /// <summary>Runs a process named CMMApp.exe, as the desktop CMM would be, so the panel sees a running CMM.</summary>
    public static void StartCmmProcess()
    {
      lock(Root)
      {
        // A process that is still running is reused; one that has exited is started again.
        if(fakeCmm != null && !fakeCmm.HasExited)
          return;
        string exe = Path.Combine(Root, "CMMApp.exe");
        // The compiled executable stays in Root, so only the first call in a process compiles it.
        if(!File.Exists(exe))
        {
          var options = new CompilerParameters { GenerateExecutable = true, OutputAssembly = exe };
          // The program only sleeps 120 seconds and exits, so a later call after that time starts
          // a new one.
          CompilerResults result = CodeDomProvider.CreateProvider("CSharp").CompileAssemblyFromSource(options,
            "class P { static void Main() { System.Threading.Thread.Sleep(120000); } }");
          if(result.Errors.HasErrors)
            throw new InvalidOperationException(result.Errors[0].ToString());
        }
        // Under Mono the executable is launched through the mono command with its path quoted;
        // otherwise it is run directly.
        bool mono = Type.GetType("Mono.Runtime") != null;
        fakeCmm = Process.Start(new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\"" : "") { UseShellExecute = false });
        // Each start adds a handler, but every handler reads fakeCmm when it runs, so the latest
        // process is the one killed. Errors such as an already exited process are swallowed.
        AppDomain.CurrentDomain.ProcessExit += (s, e) => { try { fakeCmm.Kill(); } catch(Exception) { } };
      }
    }

    public static T Get<T>(object target, string field)
    {
      // Looks up public or non-public instance fields on the runtime type. A missing field makes
      // GetField return null, so GetValue throws.
      return (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
    }

    public static object Call(object target, string method, params object[] args)
    {
      // Only non-public instance methods are found; the args must match the parameters that Invoke
      // expects.
      return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
    }

    /// <summary>Whether a top-level window of this title is shown on the X display (where Mono's Windows Forms draw).</summary>
    public static bool IsWindowShown(string title)
    {
      IntPtr display = XOpenDisplay(null);
      try
      {
        // Only direct children of the root window are listed and checked.
        XQueryTree(display, XDefaultRootWindow(display), out IntPtr root, out IntPtr parent, out IntPtr children, out int count);
        for(int i = 0; i < count; i++)
        {
          IntPtr window = Marshal.ReadIntPtr(children, i * IntPtr.Size);
          // The buffer is larger than the native structure so that XGetWindowAttributes can write
          // into it.
          var attributes = new byte[256];
          // map_state of XWindowAttributes (at 92 on 64 bits) is IsViewable (2).
          if(XFetchName(display, window, out IntPtr name) != 0 && Marshal.PtrToStringAnsi(name) == title
            && XGetWindowAttributes(display, window, attributes) != 0 && BitConverter.ToInt32(attributes, 92) == 2)
            return true;
        }
        return false;
      }
      finally
      {
        // Runs on the early return as well, so the display connection is always closed.
        XCloseDisplay(display);
      }
    }

    [DllImport("libX11.so.6")]
    private static extern IntPtr XOpenDisplay(string name);

    [DllImport("libX11.so.6")]
    private static extern int XCloseDisplay(IntPtr display);

    [DllImport("libX11.so.6")]
    private static extern IntPtr XDefaultRootWindow(IntPtr display);

    [DllImport("libX11.so.6")]
    private static extern int XQueryTree(IntPtr display, IntPtr window, out IntPtr root, out IntPtr parent, out IntPtr children, out int count);

    [DllImport("libX11.so.6")]
    private static extern int XFetchName(IntPtr display, IntPtr window, out IntPtr name);

    [DllImport("libX11.so.6")]
    private static extern int XGetWindowAttributes(IntPtr display, IntPtr window, byte[] attributes);
  }
}
