using System.IO;
using System.Text.RegularExpressions;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.DataModel.PacketFiles
{
    /// <summary>
    /// This class subjugates all <see cref="CLPacketID"/>s from PacketFiles, which contain
    /// the type and position of all signals. The <see cref="CLPacketID"/>s can be queried
    /// via the <see cref="GetPacketID"/>() method.
    /// </summary>
    public class CLPacketFileProvider:CLProviderBase 
    {
        #region static properties
        /// <summary>
        /// The relative location of PacketFiles.
        /// </summary>
        private static string PacketFilePath = Path.Combine(GlobalSettings.GetSetupPath, PacketFileDirectory);

        /// <summary>
        /// Flags, if the class has been initialized
        /// </summary>
        private static bool IsInitialized = false;

        /// <summary>
        /// StreamReader directory info, to reference all packet files
        /// </summary>
        private static DirectoryInfo PacketFilesDirectoryInfo = null;

        /// <summary>
        /// Cache keyed by application ID and rackbench. Files are read from disk once per pair
        /// until ClearFileBuffer empties it.
        /// </summary>
        private static CLPacketFileList _PacketFiles = new CLPacketFileList();
        #endregion

        #region static members
        const string PacketFileDirectory = "PacketFiles";
        const string PacketFileExt = "_sorted.list";

        private CLPacketFileProvider()
        {
        }

        /// <summary>
        /// Init this class. Should only be called once.
        /// </summary>
        public static void Initialize()
        {
            // Repeat calls return early, so the cache and directory info are only reset on the
            // first call.
            if (IsInitialized)
                return;

            // The flag is set before the logger and directory are set up. If CreateDirectory
            // throws, later calls still skip initialization.
            IsInitialized = true;
            log = log4net.LogManager.GetLogger("PacketFileProvider");
            PacketFilesDirectoryInfo = CreateDirectory(PacketFilePath);
            _PacketFiles.Clear();
        }

        /// <summary>
        /// Fetch a <see cref="CLPacketID"/> object for a <see cref="CLParameter"/>.
        /// If there's no match a <c>new</c> <see cref="CLPacketID"/> object is returned.
        /// That way Scripting can add values to the packet in the PV Setup.
        /// </summary>
        /// <param name="appID"></param>
        /// <param name="rackbench"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public static CLPacketID GetPacketID( string appID, string rackbench, CLParameterBase param )
        {
            if (param == null)
                return null;
            return GetPacketID(appID, rackbench, param.OPCUrl);
        }

        /// <summary>
        /// Fetch a <see cref="CLPacketID"/> object for a opcUrl.
        /// If there's no match a <c>new</c> <see cref="CLPacketID"/> object is returned.
        /// That way Scripting can add values to the packet in the PV Setup.
        /// </summary>
        /// <param name="applicationID"></param>
        /// <param name="rackbench"></param>
        /// <param name="opcUrl"></param>
        /// <returns></returns>
        public static CLPacketID GetPacketID(string applicationID, string rackbench, string opcUrl)
        {
            // validate the input strings
            applicationID = ValidateApplicationID(applicationID);
            if ( applicationID == null) return null;

            // validate the input strings
            rackbench = ValidateRackbench(rackbench);
            if ( rackbench == null) return null;

            // Lookup uses the normalized IDs, so "RB123.45.67" and "RB123_45_xx" share one cache
            // entry.
            CLPacketFile packetFile = _PacketFiles[applicationID, rackbench];
            if ( packetFile == null)
            {
                // not found -> Load the correct sorted file from disc
                packetFile = LoadPacketFile( applicationID, rackbench);
                // If no file is found, an empty packet file is cached in its place. Later lookups
                // for this pair then skip the disk until the buffer is cleared.
                if ( packetFile == null)
                    packetFile = new CLPacketFile(applicationID, rackbench);
                _PacketFiles.AddPacketFile( applicationID, rackbench, packetFile);
            }
            // Returns null when the tag is not in the file. No new CLPacketID is created here.
            return packetFile[opcUrl];
        }

        /// <summary>
        /// Removes all Packet IDs for all PacketFiles in the memory.
        /// </summary>
        public static void ClearFileBuffer()
        {
            _PacketFiles.Clear();
        }

        protected static CLPacketFile LoadPacketFile(string applicationID, string rackbench)
        {
            // The lookup path can reach the loader before Initialize was called. Without the
            // directory info, FindPacketFile would return null every time.
            if (!IsInitialized)
                Initialize();

            string fileName = FindPacketFile( applicationID, rackbench);
            if ( fileName == null)
                return null;

            CLPacketFile packetFile = new CLPacketFile( applicationID, rackbench);
            ReadPacketFile( fileName, packetFile);
            return packetFile;
        }

        protected static string FindPacketFile(string applicationID, string rackbench)
        {
            if (PacketFilesDirectoryInfo == null)
                return null;
            // A missing rackbench subdirectory means no packet file exists for it.
            if (GetDirectory( Path.Combine( PacketFilesDirectoryInfo.FullName, rackbench)) == null)
                return null;
            string[] fileNames = GetFiles( Path.Combine( PacketFilesDirectoryInfo.FullName, rackbench),
                applicationID + "*" + PacketFileExt);
            if (fileNames.Length == 0)
                return null;

            // Of several files matching "<appID>*_sorted.list", the last entry returned by
            // GetFiles is used.
            return fileNames[fileNames.Length - 1];
        }

        protected static bool ReadPacketFile(string fileName, CLPacketFile packetFile)
        {
            FileStream fileStream = OpenFile(fileName);
            if (fileStream == null)
                return false;

            // Every line starts as Value. The first drop in position switches all following lines
            // to Status, and they never switch back.
            EPacketType packetType = EPacketType.Value;
            using (StreamReader packetFileStream = new StreamReader(fileStream))
            {
                string packetFileLine;
                int position;
                int lastPosition = -1;
                while ( ( packetFileLine = packetFileStream.ReadLine()) != null)
                {
                    string opcUrl;
                    if ( ParseLine( packetFileLine, out position, out opcUrl))
                    {
                        // Example: positions 0, 5, 127, then 3. The first three are Value and 3
                        // and the rest are Status.
                        if ( lastPosition >= 0 && position < lastPosition)
                            packetType = EPacketType.Status;
                        packetFile.AddPacketID( opcUrl, packetType, position);
                        lastPosition = position;
                    }
                }
            }
            return true;
        }

        protected static bool ParseLine(string line, out int position, out string opcUrl)
        {
            position = -1;
            opcUrl = string.Empty;
            // Accepts lines like "12;/Path/Tag;..." and takes the digits before the first ";" and
            // the text after "/" up to the next ";".
            Regex re = new Regex(@"^([0-9]+);/([^;]+)", RegexOptions.Compiled | RegexOptions.IgnoreCase);
            Match m = re.Match(line);
            if (!m.Success || m.Groups.Count < 3)
                return false;

            // If TryParse fails, for example on a number too large for int, position becomes 0 and
            // the line is still accepted.
            int.TryParse(m.Groups[1].ToString(), out position);
            opcUrl = m.Groups[2].ToString();

            // Tags are rewritten to the spelling the parameters use, so the hashtable key matches
            // the later lookup by opcUrl.
            if (opcUrl.Contains("(A/B)")) opcUrl = opcUrl.Replace("(A/B)", "(A_B)");
            if (opcUrl.EndsWith("/Cur. danger state")) opcUrl = opcUrl.Replace("/Cur. danger state", "/Cur.danger state");

            return ( position >= 0 && !string.IsNullOrEmpty( opcUrl));
        }

        protected static string ValidateApplicationID(string applicationID)
        {
            // Only the trailing "SM-610-XXX" part is kept. Any prefix is dropped, so differently
            // prefixed IDs share one cache entry and one file.
            Regex re = new Regex(@"(SM-610-([A-Z0-9]{3}))$", RegexOptions.Compiled | RegexOptions.IgnoreCase);
            Match m = re.Match(applicationID);
            if (!m.Success || m.Groups.Count < 2)
            {
                log.Warn(string.Format("Error in PacketFileProvider. ApplicationID {0} is invalid.", applicationID));
                return null;
            }
            // The IgnoreCase match keeps the caller's case. "sm-610-abc" and "SM-610-ABC" give
            // different cache keys.
            return string.Format("{0}", m.Groups[1].ToString());
        }

        protected static string ValidateRackbench(string rackbench)
        {
            // The last two characters are replaced with "xx", so all racks that differ only there
            // share one directory and one packet file.
            Regex re = new Regex(@"RB([0-9]{3})[_.]([0-9]{2})[_.]([0-9xX]{2})$", RegexOptions.Compiled | RegexOptions.IgnoreCase);
            Match m = re.Match(rackbench);
            if (!m.Success || m.Groups.Count < 4)
            {
                log.Warn(string.Format("Error in PacketFileProvider. Rackbench {0} is invalid.", rackbench));
                return null;
            }
            // Example: "RB012.34.56" becomes "RB012_34_xx".
            return string.Format("RB{0}_{1}_xx", m.Groups[1].ToString(), m.Groups[2].ToString());
        }
        #endregion
    }
}
