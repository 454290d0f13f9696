/*
 * Reads a device's logbook over OPC in chunks and adds each parsed entry to the caller's list. For
 * each chunk it sets the start-entry and entry-count items, reads the Logfile item as bytes,
 * splits the text into lines and parses each line into a LogBookItem. One CLOPCDeviceFunctions,
 * bound to the SMM given to the constructor, does every read and write, and both items are written
 * before each Logfile read.
 */
using System;
using System.Collections;
using NorsaVex.Compass.Setup.DataModel;
using log4net;

namespace NorsaVex.Compass.Setup.Controller.OPCConnection
{
    public class CLOPCLogbookReader : ILogbookReader
    {
        private static readonly ILog _log = LogManager.GetLogger("LogbookReader");

        protected const char LogbookEOL = '\n';

        protected const string TLogbookNumEntries = "LOGBOOK/Number entries";
        protected const string TLogfile = "Logfile";
        protected const string TLogfileEntries = "Logfile#Entries";
        protected const string TLogfileStartEntry = "Logfile#Start Entry";

        /// <summary>
        /// Largest number of entries asked for in one Logfile read; it also sets the margin added
        /// when the whole logbook is read.
        /// </summary>
        private const int READ_STEP = 50;

        CLOPCDeviceFunctions _OpcFunction;

        protected CLSMM _SMM;

        public CLOPCLogbookReader(CLSMM smm)
        {
            _SMM = smm;
            _OpcFunction = new CLOPCDeviceFunctions(smm);
        }

        public CLSMM SMM
        {
            get { return _SMM; }
        }

        public int GetTotalEntriesCount()
        {
            return _OpcFunction.ReadInt(TLogbookNumEntries);
        }

        public void ReadLogbook(int start, int length, ArrayList list)
        {
            // A length of zero means the whole logbook: the reported count plus one extra entry
            // per 50 and one more, so 120 entries gives 120 + 2 + 1 = 123.
            if (length == 0)
            {
                length = GetTotalEntriesCount();
                length = length + length / READ_STEP + 1; // some margin, because the documentation is not that clear !!!
            }

            EventParser eventParser = new EventParser(SMM);

            for (int pos = start; ; )
            {
                // The last chunk is cut to what remains. With start 0 and length 123 the chunks
                // are 50, 50 and 23, after which the step is 0 and the loop ends.
                int step = READ_STEP;
                if (pos + step > start + length)
                    step = start + length - pos;

                if (step == 0 || pos + step > start + length)
                    break;

                WriteIfNeeded(TLogfileStartEntry, (uint)pos);
                WriteIfNeeded(TLogfileEntries, (uint)step);

                string entries = BytesToString(_OpcFunction.ReadBytes(TLogfile));
                // An empty read gives one empty line, which the length check skips. The parser
                // gets pos plus the line index as the entry number, so empty lines still use up a
                // number.
                string[] es = entries.Split(LogbookEOL);

                for (int i = 0; i < es.Length; i++)
                {
                    // A line that fails to parse is logged and dropped, and the rest of the lines
                    // are still read.
                    try
                    {
                        string logbookItemString = es[i];
                        if(logbookItemString != null && logbookItemString.Length > 0)
                        {
                            LogBookItem logbook = eventParser.ParseItem(logbookItemString, pos + i);
                            list.Add(logbook);
                        }

                    }
                    catch (Exception ex)
                    {
                        _log.Error(string.Format("CLLogbookReader.SplitItems(): {0}: {1}", ex.GetType().Name, ex.Message), ex);
                    }
                }

                pos += step;
            }
        }

        public string GetComputerName()
        {
            return "";
        }

        void WriteIfNeeded(string url, uint val)
        {
            // The current value is read first, so the item is written only when it differs from
            // the wanted one.
            if (_OpcFunction.ReadUInt(url) != val)
            {
                _OpcFunction.WriteTemp(url, val);
            }
        }

        /// <summary>
		/// convert an ASCII byte-array to a string
		/// </summary>
		/// <param name="bary">byte-array of ascii-codings</param>
		/// <returns>converted string</returns>
		public static string BytesToString(byte[] bary)
        {
            if (bary == null || bary.Length == 0)
                return string.Empty;

            char[] chars = new char[bary.Length];
            for (int i = 0; i < bary.Length; ++i)
                chars[i] = (char)bary[i];

            return new string(chars);
        }
    }
}
