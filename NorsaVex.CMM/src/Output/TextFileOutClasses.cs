/*
 * Writes measurement values to a tab-separated text file as they are output, and keeps the
 * system's output blocks in a list that forwards configuration and activation to each block.
 * KTextFileOutputBlock opens its writers in Configure, writes one line per value in OutputData and
 * closes them in Deactivate or Dispose; a null writer turns each write into a no-op.
 */
using System;
using System.CodeDom;
using System.IO;
using System.Xml.Serialization;
using NorsaVex.CMM;
using System.Security.AccessControl;
using NorsaVex.CMM.Values;
using NorsaVex.CMM.Common;

namespace NorsaVex.CMM.Output
{
    /// <summary>
    /// Pairs a measurement value with an index and a handled flag; ToString formats both for
    /// logging.
    /// </summary>
    internal class ValueItem
    {
        public KMeasurementValue Value;
        public int Index = -1;
        public bool Handled;
        public override string ToString()
        {
            return "VI: Idx: " + Index.ToString() + " Val: " + Value.ToString();
        }
    }

    public class KSystemOutputBlockList : System.Collections.CollectionBase
    {
        public KSystemOutputBlockList()
        {
        }
        public KBaseOutputBlock this[int idx]
        {
            get
            {
                // Only an index at or past Count yields null; a negative index is still passed to
                // List.
                if (List.Count > 0 && idx < List.Count)
                    return (List[idx] as KBaseOutputBlock);
                return null;
            }
        }
        public int Add(KBaseOutputBlock block)
        {
            // A null block isn't stored, and -1 is returned in place of an index.
            if (block == null)
                return -1;
            return List.Add(block);
        }
        /// <summary>
        /// Linear search; with duplicate IDs the first block wins.
        /// </summary>
        public KBaseOutputBlock OutputBlockByID(int aID)
        {
            foreach (KBaseOutputBlock oblock in List)
            {
                if (oblock.ID == aID)
                    return oblock;
            }
            return null;
        }

        #region Initialization
        public bool Configure(ILoggable owner)
        {
            if (Count == 0)
                return true;
            bool res = true;
            foreach (KBaseOutputBlock ob in this)
            {
                res &= ob.Configure(owner);
            }
            return res;
        }
        /// <summary>
        /// An empty list returns true; &amp;= keeps activating the rest after a failure.
        /// </summary>
        public bool Activate(KTimestamp activateTime)
        {
            bool res = true;
            foreach (KBaseOutputBlock ob in this)
            {
                res &= ob.Activate(activateTime);
            }
            return res;
        }
        public void Deactivate(KTimestamp deactivateTime)
        {
            foreach (KBaseOutputBlock ob in this)
            {
                ob.Deactivate(deactivateTime);
            }
        }
        #endregion
    }

    /// <summary>
    /// Used for real time output of measurement values to a text file.
    /// </summary>
    public class KTextFileOutputBlock : KBaseOutputBlock, IDisposable
    {
        [XmlElement("Filename")]
        public string FileName
        {
            get {return _FileName;}
            set { _FileName = value; }
        }
        /// <summary>
        /// Used as given by Path.GetDirectoryName and StreamWriter, so a relative name resolves
        /// against the current directory.
        /// </summary>
        string _FileName = "";
        StreamWriter SW = null;

        [XmlElement("ArrayFilename")]
        public string ArrayFileName
        {
            get {return _ArrayFileName;}
            set { _ArrayFileName = value; }
        }
        string _ArrayFileName = "";
        StreamWriter ArraySW = null;

        #region Initialization
        public override bool Configure(ILoggable owner)
        {
            if (!base.Configure(owner))
                return false;
            bool res = true;
            try
            {
                // A bare filename yields an empty directory, so nothing is created; the
                // StreamWriter constructor overwrites any existing file, and the header is written
                // at once.
                string dir = System.IO.Path.GetDirectoryName(_FileName);
                if (dir != String.Empty && !System.IO.Directory.Exists(dir))
                    System.IO.Directory.CreateDirectory(dir);
                Logger.DebugFormat("Filename:{0}", _FileName);
                SW = new System.IO.StreamWriter(_FileName);
                OutputHeader();
                // The array writer is opened only when a name is given; otherwise ArraySW stays
                // null.
                if (_ArrayFileName != "")
                {
                    Logger.DebugFormat("Array Filename:{0}", _ArrayFileName);
                    ArraySW = new System.IO.StreamWriter(_ArrayFileName);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to create output text file.", ex);
                res = false;
            }
            return EndConfigure(res);
        }
        /// <summary>
        /// Closes both writers under lock(this) and nulls them, so later OutputLine calls return
        /// without writing; exceptions are logged, not thrown.
        /// </summary>
        public override void Deactivate(KTimestamp deactivateTime)
        {
            base.Deactivate(deactivateTime);
            lock (this)
            {
                try
                {
                    if (SW != null)
                    {
                        Logger.Debug("Free textfile for output.");
                        SW.Close();
                        SW = null;
                    }
                    if (ArraySW != null)
                    {
                        Logger.Debug("Free texfile for array output.");
                        ArraySW.Close();
                        ArraySW = null;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("Exception in TextFileOutputBlock:Deactivate", ex);
                }
            }
        }
        #endregion
        
        #region Work Phase
        /// <summary>
        /// Each value is written inside its own try, so one failure is logged and the rest still go
        /// out; the base result is returned unchanged.
        /// </summary>
        protected override bool[] OutputData(KMeasurementValue[] measValues)
        {
            bool[] res = base.OutputData(measValues);
            for (int i = 0; i < measValues.Length; i++)
            {
                KMeasurementValue kmValue = measValues[i];
                try
                {
                    // A value with an error code at or above ECInterface gets an extra SA line
                    // before its type line, so one value can produce two lines.
                    if ((int)kmValue.ErrorCode >= (int)EErrorCode.ECInterface) // basic output
                    {
                        OutputLine("SA", kmValue.ErrorCode.ToString(), kmValue.Timestamp, kmValue.ValueState, kmValue.SystemInputBlockID, kmValue.OutputAddress,
                            "Write system alarm {0} to text file (OutputAddress '{1}'), TimeStamp {2}.");
                    }
                    if (kmValue is KScalarValue)
                    {
                        OutputLine("SC", (kmValue as KScalarValue).NumericValue.ToString(), kmValue.Timestamp, kmValue.ValueState, kmValue.SystemInputBlockID, kmValue.OutputAddress,
                            "Write scalar value {0} to text file (OutputAddress '{1}'), TimeStamp {2}.");
                    }
                    else if (kmValue is KMachineStateValue)
                    {
                        OutputLine("MS", (kmValue as KMachineStateValue).MachineStateValue.ToString(), kmValue.Timestamp, kmValue.ValueState, kmValue.SystemInputBlockID, kmValue.OutputAddress,
                            "Write machine state value {0} to text file (OutputAddress '{1}'), TimeStamp {2}.");
                    }
                    else if (kmValue is KAlarmValue)
                    {
                        KAlarmValue alarmValue = kmValue as KAlarmValue;
                        // The value column joins the change text and the level text with no
                        // separator.
                        string valStr = alarmValue.AlarmChange.GetText() + alarmValue.AlarmLevel.GetText();   
                        OutputLine("AL", valStr, kmValue.Timestamp, kmValue.ValueState, kmValue.SystemInputBlockID, kmValue.OutputAddress,
                            "Write alarm value {0} to text file (OutputAddress '{1}'), TimeStamp {2}.");
                    }
                    else if (kmValue is KArrayValue)
                    {
                    }
                    else
                    {
                        Logger.ErrorFormat("Don't know how to save {0} value to text file.", kmValue.GetType());
                    } 
                }
                catch (Exception ex)
                {
                    Logger.Error(String.Format("Failed to write {0} value to text file.", kmValue.GetType()), ex);
                }
            }
            return res;
        }
        /// <summary>
        /// The column labels line up with the seven fields OutputLine writes.
        /// </summary>
        private void OutputHeader()
        {
            if (SW == null)
                return;
            SW.WriteLine("Typ\tDatum/Uhrzeit        \tTimeStamp           \tWert      \tValueState\tInp\tOutp");
            SW.Flush();
        }
        private void OutputLine(string type, string val, DateTime valStamp, EValueState valState, int inBlock, string outAddress,
            string logFormat)
        {
            if (SW == null)
                return;
            // Columns are type, local write time, value timestamp, value and state each
            // left-aligned to 14 characters, input block ID, and output address with (SA) appended
            // for system alarms.
            SW.WriteLine("{0}\t{1}\t{2}\t{3,-14}\t{4,-14}\t{5}\t{6}", type,
                System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss,fff"), valStamp.ToString("yyyy-MM-dd HH:mm:ss,fff"),
                val, valState, inBlock, (type == "SA") ? (outAddress + "(SA)") : outAddress);
            // Flushing each line keeps the file current for readers while it stays open.
            SW.Flush();
            // The log copy uses a dot before the milliseconds where the file uses a comma.
            Logger.DebugFormat(logFormat, val, outAddress, valStamp.ToString("yyyy-MM-dd HH:mm:ss.fff"));
        }
        #endregion
        #region ILoggable implementation
        [XmlIgnore]
        public override string LoggerPrefix
        { get { return "TFO"; } }
        #endregion

        #region IDispose implementation
        /// <summary>
        /// Null-safe and repeatable; it closes only writers still open, without taking the lock
        /// Deactivate uses.
        /// </summary>
        public void Dispose()
        {
            if (SW != null)
            {
                SW.Close();
                SW = null;
            }
            if (ArraySW != null)
            {
                ArraySW.Close();
                ArraySW = null;
            }
        }
        #endregion
    }
}
