using System;

namespace NorsaVex.CMM.Input.CmmInputBlock
{
    /// <summary>
    /// Schlüssel ist immer
    /// opcProtocol://komputerName/Servername/path#Property   (explizite Angabe)
    /// http://komputerName/Servername/path#Property
    /// opcda://localhost/Servername/path#Property
    /// opcda:///path#Property
    /// opc://localhost/Servername/path#Property
    /// opc:///path#Property
    /// </summary>
    public class OpcDaParser
    {
        #region Schlüsselverwaltung
        private const string OPC_XML_PROTOCOL = "http://";
        private const string OPC_DA_PROTOCOL = "opcda://";
        private const string OPC_DACOM_PROTOCOL = "opc://"; // wird in "opcda://" übersetzt
        private const string LOCALHOST = "localhost";

        /// <summary>
        /// Path-Separator
        /// </summary>
        public const char NS_SEPARATOR = '/';
        /// <summary>
        /// Property-Separator
        /// </summary>
        public const char PROP_SEPARATOR = '#';

        private string OPC_PROTOCOL = OPC_DA_PROTOCOL;
        private string _Computer = "";
        private string _OpcServer = "";
        private string _OpcItem = "";
        private bool ComputerIsLocalhost = false;

        /// <summary>
        /// Der Computer
        /// </summary>
        public string Computer
        {
            get { return _Computer; }
            set { _Computer = value; }
        }

        /// <summary>
        /// 1. Namensbestandteil (Server)
        /// </summary>
        public string OpcServer
        {
            get { return _OpcServer; }
            set { _OpcServer = value; }
        }

        /// <summary>
        /// 2. Namensbestandteil (Parameter)
        /// </summary>
        public string OpcItem
        {
            get { return _OpcItem; }
            set { _OpcItem = value; }
        }

        /// <summary>
        /// Den vollen URL holen
        /// </summary>
        public string Url
        {
            get
            {
                if (!ComputerIsLocalhost && _OpcServer == string.Empty)
                {
                    return string.Empty;
                }
                // The computer part already begins with the protocol when it came from parsing, so
                // the protocol is only added when it is missing.
                string url = _Computer.StartsWith(OPC_PROTOCOL, StringComparison.Ordinal) ? _Computer : OPC_PROTOCOL + _Computer;
                if (_OpcServer != string.Empty)
                {
                    url += "" + NS_SEPARATOR + _OpcServer;
                    if (_OpcItem != string.Empty)
                    {
                        url += "" + NS_SEPARATOR + _OpcItem;
                    }
                }
                else if (ComputerIsLocalhost)
                {
                    url += NS_SEPARATOR;
                }
                return url;
            }
            set
            {
                if (!InternalParseUrl(value))
                {
                    ComputerIsLocalhost = false;
                    _Computer = "";
                    _OpcServer = "";
                    _OpcItem = "";
                }
            }
        }

        /// <summary>
        /// Den URL parsen und den Key erzeugen
        /// </summary>
        public static OpcDaParser Parse(string url)
        {
            OpcDaParser op = new OpcDaParser();
            if (op.InternalParseUrl(url))
                return op;
            else
                return null;
        }

        /// <summary>
        /// klassenexternes Parsen verhindern
        /// </summary>
        private bool InternalParseUrl(string url)
        {
            // Vorinit
            ComputerIsLocalhost = false;
            _Computer = "";
            _OpcServer = "";
            _OpcItem = "";
            // Leading and trailing whitespace is ignored, and the protocol is matched
            // case-insensitively at the very start.
            url = url.Trim();

            // Protokoll verifizieren
            if (url.ToLower().IndexOf(OpcDaParser.OPC_XML_PROTOCOL) == 0)
            {
                OPC_PROTOCOL = OpcDaParser.OPC_XML_PROTOCOL; // so lassen
            }
            else if (url.ToLower().IndexOf(OpcDaParser.OPC_DA_PROTOCOL) == 0)
            {
                OPC_PROTOCOL = OpcDaParser.OPC_DA_PROTOCOL; // so lassen
            }
            else if (url.ToLower().IndexOf(OpcDaParser.OPC_DACOM_PROTOCOL) == 0)
            {
                OPC_PROTOCOL = OpcDaParser.OPC_DACOM_PROTOCOL; // umleiten nach OPC_DA_PROTOCOL
            }
            else
            {
                return false;
            }
            url = url.Substring(OPC_PROTOCOL.Length);

            string[] urlsplit = url.Split(NS_SEPARATOR);
            if (urlsplit.Length < 2)
            {
                return false;
            }
            if (OPC_PROTOCOL == OpcDaParser.OPC_DACOM_PROTOCOL)
            {
                OPC_PROTOCOL = OpcDaParser.OPC_DA_PROTOCOL;
            }
            _Computer = OPC_PROTOCOL + urlsplit[0];
            if (urlsplit[0] == "." || urlsplit[0] == "")
            {
                ComputerIsLocalhost = true;
            }
            if (OPC_PROTOCOL == OpcDaParser.OPC_XML_PROTOCOL)
            {
                // For http URLs the server spans two path segments. With fewer than three
                // segments, the URL cannot be parsed.
                if (urlsplit.Length < 3)
                {
                    return false;
                }
                _OpcServer = urlsplit[1] + NS_SEPARATOR + urlsplit[2];
            }
            else
            {
                _OpcServer = urlsplit[1];
            }
            int startIndex = 2;
            if (OPC_PROTOCOL == OpcDaParser.OPC_XML_PROTOCOL)
            {
                startIndex = 3;
            }
            _OpcItem = "";
            for (int i = startIndex; i < urlsplit.Length; i++)
            {
                _OpcItem += urlsplit[i];
                if (i < urlsplit.Length - 1)
                {
                    _OpcItem += "" + NS_SEPARATOR;
                }
            }
            return true;
        }

        #endregion Schlüsselverwaltung


    }
}
