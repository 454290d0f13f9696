/*
 * Reads test signals from a semicolon-separated file into groups of Rows lines, each line holding
 * Cols numbers, and hands the groups out in a repeating cycle. Rows and Cols must be set before
 * ReadCsv is called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NorsaVex.CMM.Common;

namespace NorsaVex.CMM.Input.CmmInputBlock
{
    class TestSignalReader
    {
        private KLogger logger;

        public KLogger Logger
        {
            get { return logger; }
            // Assigning null falls back to the default logger.
            protected set { logger = value ?? KLogger.DefaultLogger; }
        }
        
        public TestSignalReader(KLogger log)
        {
            DataPoints = new List<List<Double[]>>();
            Logger = log;
        }

        public int Rows { get; set; }
        public int Cols { get; set; } 

        private List<List<Double[]>> DataPoints { get; set; }

        private int index;

        public List<Double[]> NextDataPoint()
        {
            // Wraps around: with three groups, calls return groups 0, 1, 2 and then 0 again. At
            // least one group must have been read first.
            List<Double[]> data = DataPoints[this.index];
            index = (index + 1) % DataPoints.Count;
            return data;
        }

        public bool ReadCsv(string path)
        {
            try
            {
                using (StreamReader reader = new StreamReader(path))
                {
                    List<Double[]> data = new List<Double[]>();
                    while (reader.Peek() >= 0)
                    {
                        string line = reader.ReadLine();
                        // Lines that start with '#' after trimming are skipped as comments.
                        if (!line.Trim().StartsWith("#"))
                        {
                            string[] split = line.Split(';');
                            // Columns beyond Cols are ignored, while too few columns abort the
                            // whole read through the catch block.
                            if (split.Length < Cols) throw new Exception(String.Format("CSV column count {0} is smaller than expected {1}", split.Length, Cols));
                            Double[] input = new Double[Cols];
                            for (int i = 0; i < Cols; i++)
                            {
                                // Double.Parse uses the current culture, and a value it cannot
                                // read also ends in the catch block.
                                input[i] = Double.Parse(split[i]);
                            }
                            data.Add(input);
                            // A trailing block shorter than Rows is dropped. For example, Rows 4
                            // with 10 data lines stores two groups and discards the last two
                            // lines.
                            if (data.Count == Rows)
                            {
                                DataPoints.Add(data);
                                data = new List<Double[]>();
                            }
                        }
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Groups completed before the failing line stay in DataPoints, and the method
                // returns false.
                this.Logger.Error("ReadCsv(" + path + ") failed: ", ex);
                return false;
            }
        }
    }
}
