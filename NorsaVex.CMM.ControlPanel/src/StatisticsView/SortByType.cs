/*
 * Names the columns by which the statistics view can be sorted, each given an explicit integer
 * from 0 to 15.
 */
namespace NorsaVex.CMM.ControlPanel.StatisticsView
{
    using System;

    // Enum to sort the column view
    internal enum SortByType
    {
        Name = 0,
        DisplayName = 1,
        Results = 2,
        Accepted = 3,
        Started = 4,
        Stopped = 5,
        EventsPerSecond = 6,
        AcceptedEventsPerSecond = 7,
        AcceptedPercentage = 8,
        TotalRuntimeInSeconds = 9,
        Activity = 10,
        MachineStateTime = 11,
        IntervalTrigger = 12,
        AmplitudeTrigger = 13,
        MoDTrigger = 14,
        /// <summary>
        /// The values run without gaps from zero, so a new member would take 16 to keep that range
        /// unbroken.
        /// </summary>
        SpeedTrigger = 15
    }
}
