using System;
using System.Collections.Generic;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

namespace NorsaVex.Compass.DataCollector
{
    /// <summary>The servers the client is connected to, as saved in the user's preferences ("_SelectedServers").</summary>
    [Serializable]
    public class ConnectionData
    {
        public ConnectionData()
        {
            ConnectionList = new List<ConnectionServer>();
        }

        public List<ConnectionServer> ConnectionList { get; set; }
    }

    /// <summary>One saved connection: server name and connector type.</summary>
    [Serializable]
    public class ConnectionServer
    {
        public string Name { get; set; }

        public ConnectorType Type { get; set; }
    }

    /// <summary>Database entries are the same when their names are.</summary>
    public class DbEntryEqualityComparer : IEqualityComparer<DbEntry>
    {
        public bool Equals(DbEntry x, DbEntry y)
        {
            return x == null ? y == null : y != null && x.Name == y.Name;
        }

        public int GetHashCode(DbEntry obj)
        {
            return obj == null || obj.Name == null ? 0 : obj.Name.GetHashCode();
        }
    }
}
