using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using NorsaVex.CMM.ControlPanel.ControlService;

namespace NorsaVex.CMM.ControlPanel.StatisticsView
{
  /// <summary>
  /// One row of the statistics view: the service's counters of one measurement plus the rates and
  /// shares computed from them, and the machine state the measurement belongs to.
  /// </summary>
  public class MeasurementStatisticsEx : MeasuremenetStatistics
  {
    public string DisplayName;

    /// <summary>Name of the machine state whose name the measurement name holds; empty if none.</summary>
    public string MachineState = string.Empty;

    /// <summary>Milliseconds the machine was in <see cref="MachineState"/>.</summary>
    public ulong ActiveMachineState;

    /// <summary>Accepted results in percent of all results.</summary>
    public double AcceptedPercentage;

    /// <summary>Results per second between the first and the last result.</summary>
    public double EventsPerSecond;

    /// <summary>Accepted results per second between the first and the last result.</summary>
    public double AcceptedEventsPerSecond;

    /// <summary>Measuring time (Duration) in percent of the time between the first and the last result.</summary>
    public double ActivityTime;

    /// <summary>Seconds between the first and the last result.</summary>
    public double TotalRuntimeInSeconds;

    /// <summary>
    /// Builds the row of <paramref name="stats"/>. The machine state is the one of
    /// <paramref name="machineStates"/> whose machine and state names both occur in the
    /// measurement name (the longest state name wins).
    /// </summary>
    public static MeasurementStatisticsEx FromMeasurementStatistics(MeasuremenetStatistics stats, IEnumerable<MeasurementStatisticsCollectorMachineStateValue> machineStates)
    {
      var ex = new MeasurementStatisticsEx
      {
        Name = stats.Name ?? string.Empty,
        DisplayName = stats.Name ?? string.Empty,
        Started = stats.Started,
        Stopped = stats.Stopped,
        Starts = stats.Starts,
        NumberOfResults = stats.NumberOfResults,
        NumberOfAcceptedResults = stats.NumberOfAcceptedResults,
        NumberOfRejectedResults = stats.NumberOfRejectedResults,
        Duration = stats.Duration,
        AcceptedDuration = stats.AcceptedDuration,
        AmplitudeTrigger = stats.AmplitudeTrigger,
        SpeedTrigger = stats.SpeedTrigger,
        IntervalTrigger = stats.IntervalTrigger,
        MoDTrigger = stats.MoDTrigger
      };

      MeasurementStatisticsCollectorMachineStateValue state = (machineStates ?? Enumerable.Empty<MeasurementStatisticsCollectorMachineStateValue>())
        .Where(ms => !string.IsNullOrEmpty(ms.Name) && ex.Name.Contains(ms.Name)
                     && (string.IsNullOrEmpty(ms.MachineName) || ex.Name.Contains(ms.MachineName)))
        .OrderByDescending(ms => ms.Name.Length)
        .FirstOrDefault();
      if(state != null)
      {
        ex.MachineState = state.Name;
        ex.ActiveMachineState = state.ActiveInMilliseconds;
      }

      // A single result leaves Stopped unset (before Started): no runtime then.
      ex.TotalRuntimeInSeconds = stats.Stopped > stats.Started ? (stats.Stopped - stats.Started).TotalSeconds : 0.0;
      if(stats.NumberOfResults > 0)
        ex.AcceptedPercentage = 100.0 * stats.NumberOfAcceptedResults / stats.NumberOfResults;
      if(ex.TotalRuntimeInSeconds > 0)
      {
        ex.EventsPerSecond = stats.NumberOfResults / ex.TotalRuntimeInSeconds;
        ex.AcceptedEventsPerSecond = stats.NumberOfAcceptedResults / ex.TotalRuntimeInSeconds;
        ex.ActivityTime = 100.0 * (stats.Duration / 1000.0) / ex.TotalRuntimeInSeconds;
      }
      return ex;
    }
  }

  /// <summary>Orders rows by one column, ascending or descending; ties by name.</summary>
  internal class MeasurementStatisticsExComparer : IComparer<MeasurementStatisticsEx>
  {
    public SortByType SortByType { get; set; }

    public SortOrder SortOrder { get; set; }

    public int Compare(MeasurementStatisticsEx x, MeasurementStatisticsEx y)
    {
      if(ReferenceEquals(x, y))
        return 0;
      if(x == null)
        return -1;
      if(y == null)
        return 1;
      int result = CompareBy(x, y);
      if(result == 0 && SortByType != SortByType.Name)
        result = string.Compare(x.Name, y.Name, StringComparison.CurrentCulture);
      return SortOrder == SortOrder.Descending ? -result : result;
    }

    private int CompareBy(MeasurementStatisticsEx x, MeasurementStatisticsEx y)
    {
      switch(SortByType)
      {
        case SortByType.Name:
          return string.Compare(x.Name, y.Name, StringComparison.CurrentCulture);
        case SortByType.DisplayName:
          return string.Compare(x.DisplayName, y.DisplayName, StringComparison.CurrentCulture);
        case SortByType.Results:
          return x.NumberOfResults.CompareTo(y.NumberOfResults);
        case SortByType.Accepted:
          return x.NumberOfAcceptedResults.CompareTo(y.NumberOfAcceptedResults);
        case SortByType.Started:
          return x.Started.CompareTo(y.Started);
        case SortByType.Stopped:
          return x.Stopped.CompareTo(y.Stopped);
        case SortByType.EventsPerSecond:
          return x.EventsPerSecond.CompareTo(y.EventsPerSecond);
        case SortByType.AcceptedEventsPerSecond:
          return x.AcceptedEventsPerSecond.CompareTo(y.AcceptedEventsPerSecond);
        case SortByType.AcceptedPercentage:
          return x.AcceptedPercentage.CompareTo(y.AcceptedPercentage);
        case SortByType.TotalRuntimeInSeconds:
          return x.TotalRuntimeInSeconds.CompareTo(y.TotalRuntimeInSeconds);
        case SortByType.Activity:
          return x.ActivityTime.CompareTo(y.ActivityTime);
        case SortByType.MachineStateTime:
          return x.ActiveMachineState.CompareTo(y.ActiveMachineState);
        case SortByType.IntervalTrigger:
          return x.IntervalTrigger.CompareTo(y.IntervalTrigger);
        case SortByType.AmplitudeTrigger:
          return x.AmplitudeTrigger.CompareTo(y.AmplitudeTrigger);
        case SortByType.MoDTrigger:
          return x.MoDTrigger.CompareTo(y.MoDTrigger);
        case SortByType.SpeedTrigger:
          return x.SpeedTrigger.CompareTo(y.SpeedTrigger);
        default:
          return 0;
      }
    }
  }

  public static class TimeSpanExtension
  {
    /// <summary>Hours (all of them, days included), minutes and seconds, e.g. "26:03:04".</summary>
    public static string FormatTimeSpan(TimeSpan span)
    {
      return string.Format("{0:00}:{1:00}:{2:00}", (long)Math.Floor(span.TotalHours), span.Minutes, span.Seconds);
    }
  }
}
