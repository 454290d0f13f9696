using System;
using System.Collections.Generic;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.CompassCore.DataCollectorFacade.Interfaces;

namespace NorsaVex.CompassCore.DataCollectorFacade.DataModel
{
    /// <summary>
    /// Key of an entry of the client's data cache: the type of the item and the node key (or another
    /// argument) it belongs to, written "type*argument".
    /// </summary>
    [Serializable]
    public class CacheKey
    {
        public const string Divider = "*";

        private readonly string arg1;

        public CacheKey(Type itemType, string arg1)
        {
            ItemType = itemType;
            this.arg1 = arg1 ?? string.Empty;
        }

        public CacheKey(Type itemType, NodeKey nodeKey) : this(itemType, nodeKey == null ? string.Empty : nodeKey.ToString())
        {
        }

        public CacheKey(Type itemType) : this(itemType, string.Empty)
        {
        }

        public Type ItemType { get; private set; }

        /// <summary>The argument of the key, usually a node key string.</summary>
        public string NodeKey
        {
            get { return arg1; }
        }

        public string KeyAsString
        {
            get { return ItemType + Divider + arg1; }
        }

        /// <summary>Seconds an entry lives in the cache; 0 keeps it until it is removed.</summary>
        public int Timeout { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as CacheKey;
            return other != null && other.KeyAsString == KeyAsString;
        }

        public override int GetHashCode()
        {
            return KeyAsString.GetHashCode();
        }

        public override string ToString()
        {
            return KeyAsString;
        }
    }

    public delegate void DelegateForCacheKey(CacheKey cacheKey);

    /// <summary>
    /// Server time stamps (seconds since 1970) under the facade's name; the one implementation is
    /// NorsaVex.Compass.UnixTime (007's UnixTime.cs, built in this assembly).
    /// </summary>
    public static class UnixTime
    {
        public static DateTime ToDateTime(double time)
        {
            return NorsaVex.Compass.UnixTime.ToDateTime(time);
        }

        public static double FromDateTime(DateTime time)
        {
            return NorsaVex.Compass.UnixTime.FromDateTime(time);
        }

        public static string Format2String(DateTime dt)
        {
            return NorsaVex.Compass.UnixTime.Format2String(dt);
        }

        public static string Format2String(double ticks)
        {
            return NorsaVex.Compass.UnixTime.Format2String(ticks);
        }

        public static string Format2String(DateTime dt, string formatstring)
        {
            return NorsaVex.Compass.UnixTime.Format2String(dt, formatstring);
        }

        public static string Format2String(double ticks, string formatstring)
        {
            return NorsaVex.Compass.UnixTime.Format2String(ticks, formatstring);
        }

        public static string Format2LineString(DateTime dt)
        {
            return NorsaVex.Compass.UnixTime.Format2LineString(dt);
        }

        public static string Format2LineString(double ticks)
        {
            return NorsaVex.Compass.UnixTime.Format2LineString(ticks);
        }
    }

    /// <summary>Raised when a connection is added to or removed from the connection service.</summary>
    public class ConnectionListChangedArgs : EventArgs
    {
        public ConnectionListChangedArgs(IServerConnection connection, bool added)
        {
            Connection = connection;
            Added = added;
        }

        public IServerConnection Connection { get; private set; }

        public bool Added { get; private set; }
    }

    /// <summary>Raised when the state of a server's connection changes.</summary>
    public class ConnectionStateChangedArgs : EventArgs
    {
        public ConnectionStateChangedArgs(string serverName, ConnectionState state)
        {
            ServerName = serverName;
            State = state;
        }

        public string ServerName { get; private set; }

        public ConnectionState State { get; private set; }
    }

    /// <summary>A backend server with the databases (plants) the user selected on it.</summary>
    [Serializable]
    public class CvmServer
    {
        public CvmServer()
        {
            DatabaseList = new List<DbEntry>();
        }

        public string Name { get; set; }

        public List<DbEntry> DatabaseList { get; set; }
    }

    /// <summary>A backend server in a log view filter, and whether the filter includes it.</summary>
    [Serializable]
    public class CvmServerSelect : CvmServer
    {
        public bool Selected { get; set; }
    }

    /// <summary>The user-defined names of the machine states of a server.</summary>
    public interface IMachinestateNames
    {
        List<string> Names { get; }

        List<string> ShortNames { get; }
    }
}

namespace NorsaVex.Compass.CommonDataModel
{
    /// <summary>A database (plant) of a backend server and whether it is selected.</summary>
    [Serializable]
    public class DbEntry
    {
        public string Name { get; set; }

        public bool Selected { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
