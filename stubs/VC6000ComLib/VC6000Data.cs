// Stand-in for NorsaVex.Common.VC6000ComLib (VC6000Data): the rack's binary parameter-file protocol library,
// which cannot be had. Holds only the data types the setup controller (002) uses.
using System;
using System.Collections;

namespace NorsaVex.Common.VC6000ComLib.VC6000Data
{
    /// <summary>Result codes of the rack communication.</summary>
    public enum MSG_ERROR
    {
        MSG_OK = 0,
        MSG_ERROR_SUCCESS = 0,
        MSG_NOK = 1,
        MSG_BAD_CALL = 2,
        MSG_CANCELLED = 3,
    }

    public class ComDriverCommon
    {
        public enum FILEID { FID_ACTUALPARAMS, FID_META, FID_MODBUS_CONFIG }
        public enum LOGOUTACTION { NEW_LOGIN_REQUESTED }
    }

    /// <summary>Address of one module: rack server, port and slot (1..5).</summary>
    public class ConnectionDescriptor
    {
        public ConnectionDescriptor(string server, int port, int slot)
        {
            Server = server;
            Port = port;
            Slot = slot;
        }

        public string Server { get; set; }
        public int Port { get; set; }
        public int Slot { get; set; }

        public override bool Equals(object obj)
        {
            ConnectionDescriptor other = obj as ConnectionDescriptor;
            return other != null && other.Server == Server && other.Port == Port && other.Slot == Slot;
        }

        public override int GetHashCode()
        {
            return (Server ?? "").GetHashCode() ^ Port ^ (Slot << 16);
        }

        public override string ToString()
        {
            return Server + ":" + Port + "/" + Slot;
        }
    }

    public class ConnectionDescriptors : CollectionBase
    {
        public ConnectionDescriptor this[int index] { get { return (ConnectionDescriptor)List[index]; } }
        public int Add(ConnectionDescriptor conDesc) { return List.Add(conDesc); }
        public bool Contains(ConnectionDescriptor conDesc) { return List.Contains(conDesc); }
        public void Remove(ConnectionDescriptor conDesc) { List.Remove(conDesc); }
    }

    /// <summary>One parameter as read from a module.</summary>
    public class VC6000Param
    {
        public VC6000Param(string name, string valueString, byte[] valueBytes)
        {
            Name = name;
            ValueString = valueString;
            ValueBytes = valueBytes;
        }

        public string Name { get; private set; }
        public string ValueString { get; set; }
        public byte[] ValueBytes { get; set; }
    }

    public class VC6000Params : CollectionBase
    {
        public int Add(VC6000Param param) { return List.Add(param); }
    }

    public class VC6000MetaEntry
    {
        public VC6000MetaEntry(string name, byte[] contents)
        {
            Name = name;
            Contents = contents;
        }

        public string Name { get; private set; }
        public byte[] Contents { get; private set; }
    }

    public class VC6000MetaEntries : CollectionBase
    {
        public int Add(VC6000MetaEntry entry) { return List.Add(entry); }
    }

    public class VC6000ModbusConfiguration
    {
        public VC6000ModbusConfiguration(ConnectionDescriptor conDesc, byte[] configuration)
        {
            ConDesc = conDesc;
            Configuration = configuration;
        }

        public ConnectionDescriptor ConDesc { get; private set; }
        public byte[] Configuration { get; private set; }
    }

    /// <summary>A module read from a rack: its address, key and parameters by name.</summary>
    public class VC6000Device
    {
        public VC6000Device(ConnectionDescriptor conDesc, string deviceKey)
        {
            ConDesc = conDesc;
            DeviceKey = deviceKey;
            ParamsByName = new Hashtable();
        }

        public ConnectionDescriptor ConDesc { get; private set; }
        public string DeviceKey { get; private set; }
        public Hashtable ParamsByName { get; private set; }

        public override string ToString()
        {
            return DeviceKey + " (" + ConDesc + ")";
        }
    }
}
