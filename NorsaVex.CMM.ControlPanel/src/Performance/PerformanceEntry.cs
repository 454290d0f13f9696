/*
 * Plain data holder for one collector-set output folder: its path, parsed folder date, log and
 * report file paths, and whether the report existed when the folder was listed.
 */
using System;
namespace NorsaVex.CMM.ControlPanel.Performance
{
    public class PerformanceEntry
    {
        public string Path { 
            get; 
            set; }

        public DateTime TimeStamp { 
            get; 
            set; }

        public bool ReportFileExist {
            get;
            set;
        }

        public string ReportFileName {
            get;
            set;
        }

        public string LogFileName
        {
            get; set;
        }

    }
}
