using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using NorsaVex.CMM.ControlPanel.Config;
using NorsaVex.Common.Util;
using log4net;

namespace NorsaVex.CMM.ControlPanel
{
  /// <summary>
  /// Control of the CMM from the panel: its config file (setup keys ServerName, DbName, CmmName,
  /// as the CMM's KApplicationHelper reads them; log4net settings of the appender LogFileAppender),
  /// and the CMM service (start, stop, status).
  /// </summary>
  public class KCMMCtrl
  {
    private static readonly ILog Log = LogManager.GetLogger(typeof(KCMMCtrl));

    /// <summary>Config file of the CMM service, in the AppData folder named by the registry.</summary>
    public const string CMM_CONFIG = "CMM.config";
    /// <summary>Config file of the desktop CMM application, which stands for the service where there is none (Mono).</summary>
    public const string CMM_APP_CONFIG = "CMMApp.config";
    /// <summary>Name of the CMM's Windows service.</summary>
    public const string CMM_SERVICE_NAME = "CMM";
    /// <summary>Process names of the CMM: the service host and the desktop application.</summary>
    private static readonly string[] CmmProcessNames = { "CMM", "CMMApp" };

    private const string LOG_APPENDER = "LogFileAppender";
    private const string SESSION_APPENDER = "SessionFileAppender";

    private static readonly object[] LogLevels = { "OFF", "FATAL", "ERROR", "WARN", "INFO", "DEBUG", "ALL" };
    private static readonly object[] LogFileSizeUnits = { "KB", "MB", "GB" };

    /// <summary>Absolute name of the CMM config file; set by <see cref="Init"/>.</summary>
    public string ConfigFile { get; set; } = string.Empty;

    /// <summary>Status and stop of the CMM service.</summary>
    public CmmServiceController CmmServiceCtrl { get; private set; }

    public KCMMCtrl()
    {
      CmmServiceCtrl = new CmmServiceController(CMM_SERVICE_NAME, this);
    }

    /// <summary>Finds the CMM config file; false with the reason when it cannot be read.</summary>
    public bool Init(out string errMessage)
    {
      ConfigFile = frmCMMPanel.GetAbsoluteAppConfigFilename(HasServiceControl() ? CMM_CONFIG : CMM_APP_CONFIG, out errMessage);
      if(!string.IsNullOrEmpty(errMessage))
        return false;
      errMessage = string.Empty;
      if(!File.Exists(ConfigFile))
      {
        errMessage = KResManager.GetResFormatString("CMM_CONFIG_NOT_EXIST", ConfigFile);
        return false;
      }
      return true;
    }

    #region Setup
    public string LoadSetupServerFromConfig(out string errMessage)
    {
      return KConfigFile.LoadAppSetting(ConfigFile, "ServerName", out errMessage);
    }

    public string LoadSetupDbNameFromConfig(out string errMessage)
    {
      return KConfigFile.LoadAppSetting(ConfigFile, "DbName", out errMessage);
    }

    public string LoadSetupCmmNameFromConfig(out string errMessage)
    {
      return KConfigFile.LoadAppSetting(ConfigFile, "CmmName", out errMessage);
    }

    /// <summary>Saves host, plant and CMM name; stops at the first failure.</summary>
    public void SaveSetupDataToConfig(string serverName, string dbName, string cmmName, out string errMessage)
    {
      KConfigFile.SaveAppSetting(ConfigFile, "ServerName", serverName, out errMessage);
      if(errMessage.Length > 0)
        return;
      KConfigFile.SaveAppSetting(ConfigFile, "DbName", dbName, out errMessage);
      if(errMessage.Length > 0)
        return;
      KConfigFile.SaveAppSetting(ConfigFile, "CmmName", cmmName, out errMessage);
    }
    #endregion

    #region Trace log
    public object[] GetAvailableLogLevels()
    {
      return (object[])LogLevels.Clone();
    }

    public object[] GetAvailableLogFileSizeUnits()
    {
      return (object[])LogFileSizeUnits.Clone();
    }

    public string LoadLogFileFromConfig(out string errMessage)
    {
      return KConfigFile.LoadLogSetting(ConfigFile, LOG_APPENDER, "File", out errMessage);
    }

    public void SaveLogFileToConfig(string logFile, out string errMessage)
    {
      KConfigFile.SaveLogSetting(ConfigFile, LOG_APPENDER, "File", logFile, out errMessage);
    }

    /// <summary>Log file of the current session (appender SessionFileAppender).</summary>
    public string LoadSessionFileFromConfig(out string errMessage)
    {
      return KConfigFile.LoadLogSetting(ConfigFile, SESSION_APPENDER, "File", out errMessage);
    }

    public string LoadLogLevelFromConfig(out string errMessage)
    {
      return KConfigFile.LoadLogSetting(ConfigFile, null, "level", out errMessage);
    }

    public void SaveLogLevelToConfig(string level, out string errMessage)
    {
      KConfigFile.SaveLogSetting(ConfigFile, null, "level", level, out errMessage);
    }

    public string LoadLogFileRollbacksFromConfig(out string errMessage)
    {
      return KConfigFile.LoadLogSetting(ConfigFile, LOG_APPENDER, "MaxSizeRollBackups", out errMessage);
    }

    public void SaveLogFileRollbacksToConfig(string rollbacks, out string errMessage)
    {
      KConfigFile.SaveLogSetting(ConfigFile, LOG_APPENDER, "MaxSizeRollBackups", rollbacks, out errMessage);
    }

    /// <summary>Maximum log file size split into number and unit, e.g. "10MB" gives { "10", "MB" }.</summary>
    public string[] LoadLogFileSizeFromConfig(out string errMessage)
    {
      string size = KConfigFile.LoadLogSetting(ConfigFile, LOG_APPENDER, "MaximumFileSize", out errMessage).Trim();
      int split = size.Length;
      while(split > 0 && char.IsLetter(size[split - 1]))
        split--;
      return new[] { size.Substring(0, split).Trim(), size.Substring(split).ToUpperInvariant() };
    }

    public void SaveLogFileSizeToConfig(string[] logFileSize, out string errMessage)
    {
      KConfigFile.SaveLogSetting(ConfigFile, LOG_APPENDER, "MaximumFileSize", logFileSize[0] + logFileSize[1], out errMessage);
    }
    #endregion

    #region CMM service
    /// <summary>True while a CMM process (service host or desktop application) runs on this machine.</summary>
    public bool IsCmmRunning()
    {
      return CmmProcessNames.Any(name => Process.GetProcessesByName(name).Length > 0) || IsCmmRunningOnMono();
    }

    /// <summary>
    /// Mono names every managed process after the runtime (mono-sgen); its command line in /proc
    /// tells which program it runs.
    /// </summary>
    private static bool IsCmmRunningOnMono()
    {
      if(!Directory.Exists("/proc"))
        return false;
      foreach(Process process in Process.GetProcessesByName("mono-sgen").Concat(Process.GetProcessesByName("mono")))
      {
        try
        {
          string[] args = File.ReadAllText("/proc/" + process.Id + "/cmdline").Split('\0');
          if(args.Skip(1).Any(arg => CmmProcessNames.Any(name => string.Equals(Path.GetFileName(arg), name + ".exe", StringComparison.OrdinalIgnoreCase))))
            return true;
        }
        catch(Exception)
        {
          // The process ended meanwhile.
        }
      }
      return false;
    }

    /// <summary>False where there is no service control manager (Mono): the CMM runs as the desktop application there.</summary>
    public static bool HasServiceControl()
    {
      try
      {
        ServiceController.GetServices();
        return true;
      }
      catch(NotImplementedException)
      {
        return false;
      }
      catch(Exception)
      {
        return true;
      }
    }

    /// <summary>True when the CMM service is installed here.</summary>
    public bool ExistCmmServiceOnSameMachine()
    {
      try
      {
        return ServiceController.GetServices().Any(s => s.ServiceName == CMM_SERVICE_NAME);
      }
      catch(NotImplementedException)
      {
        // Mono has no service control manager: the CMM runs as a plain process there.
        return IsCmmRunning();
      }
    }

    /// <summary>Starts the CMM service and waits until it runs; null on success, else the error text.</summary>
    public string StartCmmService()
    {
      try
      {
        if(CmmServiceCtrl.Status == ServiceControllerStatus.Running)
          return null;
        CmmServiceCtrl.Start();
        return null;
      }
      catch(Exception e)
      {
        Log.Error("StartCmmService", e);
        return KResManager.GetResFormatString("CMM_SERVICE_START_FAILED", e.Message);
      }
    }
    #endregion

    /// <summary>
    /// The CMM service's controller. Mono has no service control manager (ServiceController throws
    /// NotImplementedException); there the CMM process itself stands for the service.
    /// </summary>
    public class CmmServiceController
    {
      private readonly ServiceController controller;
      private readonly KCMMCtrl owner;

      internal CmmServiceController(string serviceName, KCMMCtrl owner)
      {
        controller = new ServiceController(serviceName);
        this.owner = owner;
      }

      public ServiceControllerStatus Status
      {
        get
        {
          try
          {
            controller.Refresh();
            return controller.Status;
          }
          catch(NotImplementedException)
          {
            return owner.IsCmmRunning() ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;
          }
        }
      }

      public void Start()
      {
        controller.Start();
        controller.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(60));
      }

      public void Stop()
      {
        controller.Stop();
      }
    }
  }
}
