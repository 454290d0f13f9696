// Stand-in for NorsaVex.Common.VC6000ComLib (VC6000ComDriver): the rack's binary login/file protocol, which
// cannot be had (no device, no specification). No rack answers this stand-in: every device call reports MSG_NOK.
using System.Collections.Generic;
using System.IO;
using System.Text;
using NorsaVex.Common.VC6000ComLib.VC6000Data;

namespace NorsaVex.Common.VC6000ComLib.VC6000ComDriver
{
    /// <summary>One connection to a rack's communication port.</summary>
    public class VC6000ComInterface
    {
        public VC6000ComInterface(string server, int port)
        {
            Server = server;
            Port = port;
        }

        public string Server { get; private set; }
        public int Port { get; private set; }

        public MSG_ERROR IsBinaryModeSupported() { return MSG_ERROR.MSG_NOK; }

        public MSG_ERROR ReadDeviceParamsSync(bool[] slots, double timeout, ref VC6000Device[] devices)
        {
            devices = null;
            return MSG_ERROR.MSG_NOK;
        }

        public void CancelReadDeviceParams() { }

        public MSG_ERROR Login(int slot, string password) { return MSG_ERROR.MSG_NOK; }

        public MSG_ERROR Logout(int slot, ComDriverCommon.LOGOUTACTION action) { return MSG_ERROR.MSG_NOK; }

        public MSG_ERROR WriteFile(int slot, ComDriverCommon.FILEID fileId, byte[] contents) { return MSG_ERROR.MSG_NOK; }

        public void Close() { }
    }

    /// <summary>The communicator of one rack address and the devices last read through it.</summary>
    public class ConnectionState
    {
        public ConnectionState(VC6000ComInterface com)
        {
            Com = com;
        }

        public VC6000ComInterface Com { get; set; }
        public VC6000Device[] Devices { get; set; }
    }

    /// <summary>Turns parameters and meta entries into the files written to a module: one "name=value" line each.</summary>
    public class FileConverter
    {
        private readonly string m_ClientVersion;

        public FileConverter(string clientVersion)
        {
            m_ClientVersion = clientVersion;
        }

        public byte[] Params2FileStream(string deviceKey, VC6000Params parameters)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("#").Append(deviceKey).Append(" ").Append(m_ClientVersion).Append('\n');
            foreach (VC6000Param p in parameters)
                sb.Append(p.Name).Append('=').Append(p.ValueString).Append('\n');
            return Encoding.UTF8.GetBytes(sb.ToString());
        }

        public byte[] MetaEntries2FileStream(string deviceKey, VC6000MetaEntries entries)
        {
            MemoryStream ms = new MemoryStream();
            byte[] head = Encoding.UTF8.GetBytes("#" + deviceKey + "\n");
            ms.Write(head, 0, head.Length);
            foreach (VC6000MetaEntry e in entries)
            {
                byte[] name = Encoding.UTF8.GetBytes(e.Name + "=");
                ms.Write(name, 0, name.Length);
                if (e.Contents != null)
                    ms.Write(e.Contents, 0, e.Contents.Length);
                ms.WriteByte((byte)'\n');
            }
            return ms.ToArray();
        }
    }
}
