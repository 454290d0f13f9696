/*
 * Holds the long and short display names of six machine states, indexed 0 to 5. The constructor
 * fills both tables with default texts, then, when a connector is given and online, reads a
 * configuration file over HTTP from the connector's server and overwrites entries from its '@'
 * lines. The read is repeated on every StateChanged event of the connector. Names and ShortNames
 * turn each index into an enum key through AsEnum and look it up in the tables.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using NorsaVex.Compass.Plugin;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using log4net;
using LogViewMachineState = NorsaVex.Compass.WebServiceDef.LogViewService.MachineState;

namespace NorsaVex.Compass.DataCollector.DataCollector
{
    /// <summary>
    /// Specifies the names of the connected CVM's machine states. It can also partly read
    /// name definitions from the CVM's configuration.
    /// Reference to the static version of this facility (from within the CVM alone) is here 
    /// ServiceComponents -> Compass -> CompassData -> MachineState.
    /// </summary>
    public class MachineState : IMachinestateNames
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(MachineState));
        private readonly CompassConnector connection;
        public const int PrimaryMachineState = 8;
        /// <summary>
        /// Valid indices run from 0 to ClassicNameCount - 1, so Names and ShortNames each return
        /// six entries.
        /// </summary>
        private const int ClassicNameCount = 6;
        /// <summary>
        /// Keyed by LogViewMachineState values, holding display strings; filled first by
        /// Initialize, then partly overwritten by GetUserDefinedNames.
        /// </summary>
        private Hashtable userDefinedNames;
        private Hashtable userShortNames;
        private const string MstateUrl = "/Xplorer/config/mstates";

        public MachineState(CompassConnector compassConnector)
        {
            connection = compassConnector;
            CompassStandarNames = true;
            if (compassConnector != null)
            {
                compassConnector.StateChanged += CompassConnectorOnStateChanged;
            }
            // Initialize must come before GetUserDefinedNames, which writes into the tables
            // Initialize creates.
            Initialize();
            if (connection != null)
            {
                GetUserDefinedNames(connection.Server);
            }
        }

        private void CompassConnectorOnStateChanged(object sender, string s)
        {
            // The tables are not reset before a reload, so names read earlier stay unless the new
            // file overwrites them.
            GetUserDefinedNames(connection.Server);
        }

        /// <summary>
        /// Indicates whether we rely on standar definitions in a .cs file - or whether we can read definitions
        /// from the CVM's configuration.
        /// </summary>
        public bool CompassStandarNames { get; private set; }

        /// <summary>
        /// Defines generic names, but also enables user definitions, if any are available.
        /// </summary>
        private void Initialize() // enables upward compatibility with previous (shorter) enum set
        {
            userDefinedNames = new Hashtable();
            userShortNames = new Hashtable();
            userDefinedNames[LogViewMachineState.XPSTOPPED] = TextRepository.Instance.GetText("MachineState.XPSTOPPED.Text");
            userDefinedNames[LogViewMachineState.XPTURNING] = TextRepository.Instance.GetText("MachineState.XPTURNING.Text");
            userDefinedNames[LogViewMachineState.XPRUNUP] = TextRepository.Instance.GetText("MachineState.XPRUNUP.Text");
            userDefinedNames[LogViewMachineState.XPRUNNING] = TextRepository.Instance.GetText("MachineState.XPRUNNING.Text");
            userDefinedNames[LogViewMachineState.XPCOASTDOWN] = TextRepository.Instance.GetText("MachineState.XPCOASTDOWN.Text");
            userDefinedNames[LogViewMachineState.XPOTHERW] = TextRepository.Instance.GetText("MachineState.XPOTHERW.Text");
            userDefinedNames[LogViewMachineState.Unknown] = "-";
            // the following different, but backward compatible (config_files)-definitions must be done locally:
            userDefinedNames[LogViewMachineState.XPINVALIDSTATE] = "";
            userShortNames[LogViewMachineState.XPSTOPPED] = TextRepository.Instance.GetText("MachineState.XPSTOPPED.Short.Text");
            userShortNames[LogViewMachineState.XPTURNING] = TextRepository.Instance.GetText("MachineState.XPTURNING.Short.Text");
            userShortNames[LogViewMachineState.XPRUNUP] = TextRepository.Instance.GetText("MachineState.XPRUNUP.Short.Text");
            userShortNames[LogViewMachineState.XPRUNNING] = TextRepository.Instance.GetText("MachineState.XPRUNNING.Short.Text");
            userShortNames[LogViewMachineState.XPCOASTDOWN] = TextRepository.Instance.GetText("MachineState.XPCOASTDOWN.Short.Text");
            userShortNames[LogViewMachineState.XPOTHERW] = TextRepository.Instance.GetText("MachineState.XPOTHERW.Short.Text");
            userShortNames[LogViewMachineState.Unknown] = "-";
            userShortNames[LogViewMachineState.XPINVALIDSTATE] = "";
        }
        private bool illegal(int index)
        {
            // For example, 5 is legal, while 6 and -1 are illegal.
            return index < 0 || index >= ClassicNameCount;
        }
        public LogViewMachineState AsEnum(int index)
        {
            // Out-of-range indices give XPINVALIDSTATE; in-range ones are parsed from their
            // decimal text, which Enum.Parse accepts and casts to the enum value, even with no
            // member of that value.
            LogViewMachineState m = LogViewMachineState.XPINVALIDSTATE;
            if (!illegal(index))
            {
                try
                {
                    m = (LogViewMachineState)Enum.Parse(typeof(LogViewMachineState), index.ToString());
                }
                catch
                {
                }
            }
            return m;
        }

        /// <summary>
        /// A list of strings, prefereably obtained from the CVM's configuration files
        /// </summary>
        public List<string> Names
        {
            get
            {
                List<string> ret = new List<string>();
                for (int i = 0; i < ClassicNameCount; i++)
                {
                    // A key with no entry reads as null, and that null is added to the list as it
                    // is.
                    string name = (string)userDefinedNames[AsEnum(i)];
                    ret.Add(name);
                }
                return ret;
            }
        }

        /// <summary>
        /// A list of strings, prefereably obtained from the CVM's configuration files.
        /// </summary>
        public List<string> ShortNames
        {
            get
            {
                List<string> ret = new List<string>();
                for (int i = 0; i < ClassicNameCount; i++)
                {
                    string name = (string)userShortNames[AsEnum(i)];
                    ret.Add(name);
                }
                return ret;
            }
        }

        private void GetUserDefinedNames(string cvm)
        {
            // Located in file e.g. http://localhost/Xplorer/config/mstates

            if (connection.GetState() != ConnectionState.Online)
            {
                // When the connection is not online, the tables and CompassStandarNames are left
                // as they are.
                return;
            }

            int linenumber = 0;
            // The server name from the connector sits between the scheme and the fixed path.
            string url = "http://" + cvm + MstateUrl;
            WebRequest webRequest = WebRequest.Create(url);
            WebResponse webResponse;
            Encoding encode;
            try
            {
                webResponse = webRequest.GetResponse();
            }
            catch (WebException)
            {
                // A WebException, such as an unreachable server or an error status, leaves the
                // names unchanged and CompassStandarNames as it was.
                Log.Debug("The file from " + url + " could not be read.");
                return;
            }
            catch (Exception e)
            {
                Log.Info("Exception message = " + e.Message);
                // Any other failure is logged and passed on to the caller, which during
                // construction makes the constructor throw.
                throw e;
            }

            Stream stream = webResponse.GetResponseStream();
            encode = Encoding.GetEncoding(1252); // 1252 = Western alphabet. This setting is mandatory as non-USascii chars are in file
            using (StreamReader r = new StreamReader(stream, encode))
            {
                string line;
                while ((line = r.ReadLine()) != null)
                {
                    ++linenumber;
                    Log.Debug("line " + linenumber.ToString() + ">" + line + "<");
                    // Only lines whose first character is '@' are parsed; all other lines are only
                    // logged.
                    if (line.Length > 0 && line[0] == '@')
                    { // configuration line starts with '@'
                        // A match needs a digit 0 to 6, a colon, one or more spaces, a quoted long
                        // name that is not empty, a comma, spaces and a quoted short name that may
                        // be empty. For example, 3: "Run", "R" gives msnum 3, mslong Run and
                        // msshort R.
                        Regex regex = new Regex("(?<msnum>[0-6]): +\"(?<mslong>.+)\", +\"(?<msshort>(.*))\"");
                        foreach (Match m in regex.Matches(line))
                        {
                            if (m.Length > 0)
                            {
                                string ml = m.Groups["mslong"].ToString(); // long description of machine state
                                string ms = m.Groups["msshort"].ToString(); // short description of machine state
                                // Only the first character of the digit group is passed, and
                                // Char2Ms turns it into the enum key that the names are stored
                                // under.
                                LogViewMachineState mch = Char2Ms(m.Groups["msnum"].ToString()[0]);
                                Log.Debug(linenumber.ToString() + " ms: " + mch.ToString() + " mslong: >" + ml + "< msshort: >" + ms + "<");
                                if (ml.Length > 0) userDefinedNames[mch] = ml;
                                // An empty short name keeps the default short text for that state.
                                if (ms.Length > 0) userShortNames[mch] = ms;
                            }
                        }
                    }
                }
                r.Close();
            }
            // This is set after the whole file has been read, even when no line matched, and
            // nothing here sets it back to true.
            CompassStandarNames = false;
        }
        private static LogViewMachineState Char2Ms(char c)
        {
            // Characters '0' to '5' each map to one state; the default branch returns XPRUNNING
            // for any other character.
            switch (c)
            {
                case '0': return LogViewMachineState.XPSTOPPED;
                case '1': return LogViewMachineState.XPTURNING;
                case '2': return LogViewMachineState.XPRUNUP;
                case '3': return LogViewMachineState.XPRUNNING;
                case '4': return LogViewMachineState.XPCOASTDOWN;
                case '5': return LogViewMachineState.XPOTHERW;
                default: return LogViewMachineState.XPRUNNING;
            }
        }
    }
}
