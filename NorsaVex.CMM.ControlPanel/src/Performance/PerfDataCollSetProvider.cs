/*
 * Lists the output folders of a Windows performance data collector set as PerformanceEntry
 * objects. The constructor loads the named set through the PLA library. For each folder, the set's
 * root path, its first collector's file name and its report file name are then read from that set.
 * GetDataCollection requires the performance counter category to exist and skips the current day's
 * folder while its report is still missing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using log4net;

using PlaLibrary;

namespace NorsaVex.CMM.ControlPanel.Performance
{
  public class PerfDataCollSetProvider
  {
    private readonly ILog Log = LogManager.GetLogger(typeof(PerfDataCollSetProvider));

    private readonly string _perfCntCategoryName;
    private readonly string _dataCollectorSetName;
    private readonly IDataCollectorSet _dataCollectorSet = new DataCollectorSetClass();

    private string LogFileName {
      get {
        using (log4net.ThreadContext.Stacks["Property"].Push("LogFileName")) {
          // Only the first data collector is used, and it must be a performance counter collector;
          // the log file name is its FileName with .blg appended.
          if ((_dataCollectorSet.DataCollectors).Count > 0) {
            IPerformanceCounterDataCollector pcdc = ((object) _dataCollectorSet.DataCollectors[0]) as IPerformanceCounterDataCollector;

            if (pcdc != null) {
              string fileName = pcdc.FileName;
              return string.Format("{0}.blg", fileName);
            }
            else {
              Log.Error("Data Collector Set includes no Data Collector type of Performance.");
              return null;
            }
          }
          Log.Error("Data Collector Set has no entry.");
          return null;
        }
      }
    }

    private string ReportFileName {
      get {
        return _dataCollectorSet.DataManager.ReportFileName;
      }
    }

    public bool IsValid {
      get {
        DirectoryInfo dir = new DirectoryInfo(Environment.ExpandEnvironmentVariables(_dataCollectorSet.RootPath));
        return dir.Exists;
      }
    }

    public PerfDataCollSetProvider(string perfCntCategoryName, string dataCollectorSetName) {
      _perfCntCategoryName = perfCntCategoryName;
      _dataCollectorSetName = dataCollectorSetName;

      // A null server name queries the set on the local computer.
      _dataCollectorSet.Query(_dataCollectorSetName, null);
    }

    public IEnumerable<PerformanceEntry> GetDataCollection() {
      using (log4net.ThreadContext.Stacks["Method"].Push("GetDataCollection")) {
        if (!PerformanceCounterCategory.Exists(_perfCntCategoryName)) {
          Log.ErrorFormat("Error. Could not find category ({0}) that includes the performance counter.", _perfCntCategoryName);
          return null;
        }

        if (_dataCollectorSet.DataCollectors.Count < 0) {
          Log.ErrorFormat("Error. Could not find the data collector set ({0}) that includes the performance counter.", _dataCollectorSetName);
          return null;
        }

        List<PerformanceEntry> perfEntries = new List<PerformanceEntry>();

        foreach (string directory in Directory.GetDirectories(Environment.ExpandEnvironmentVariables(_dataCollectorSet.RootPath))) {
          string folderName = Path.GetFileName(directory);
          // The regex keeps only the digit run between an underscore and the final hyphen, which
          // must be exactly eight digits in yyyyMMdd form; any other folder name makes ParseExact
          // throw out of this method.
          DateTime folderDateTime = DateTime.ParseExact(new Regex(@".*_(?<date>\d{8,})-\d+").Replace(folderName, "${date}"), "yyyyMMdd", CultureInfo.InvariantCulture);
          // LogFileName returns null after logging when the set has no suitable collector, and
          // Path.Combine then throws.
          string logFile = Path.Combine(directory, LogFileName);
          string reportFile = Path.Combine(directory, ReportFileName);

          // An entry is added unless the folder is dated today and has no report yet.
          if (!(DateTime.Now.Date == folderDateTime.Date && !new FileInfo(reportFile).Exists)) {
            var perfEntry = new PerformanceEntry {
              TimeStamp = folderDateTime,
              Path = directory,
              LogFileName = logFile,
              ReportFileName = reportFile,
              ReportFileExist = File.Exists(reportFile)
            };
            perfEntries.Add(perfEntry);
          }
        }

        return perfEntries;
      }
    }
  }
}
