using System;
using System.Collections.Generic;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

namespace NorsaVex.CompassCore.DataCollectorFacade.Commands
{
    /// <summary>A command sent through the connection service to a server's connection.</summary>
    public class ServerCommand
    {
        public ServerCommandType Command { get; set; }

        public ConnectionRequestType Request { get; set; }

        public List<object> ArgList { get; set; }
    }

    /// <summary>A query sent through the connection service; the connection answers it synchronously.</summary>
    public class ServerQuery
    {
        public ServerQuery()
        {
        }

        public ServerQuery(ConnectionQueryType queryType, ServerQueryAction queryAction, List<object> argList)
        {
            QueryType = queryType;
            QueryAction = queryAction;
            ArgList = argList;
        }

        public ConnectionQueryType QueryType { get; set; }

        public ServerQueryAction QueryAction { get; set; }

        public List<object> ArgList { get; set; }
    }

    /// <summary>A request for plot data of a time range, answered through the cache handlers.</summary>
    public class PlotDataCommand
    {
        public PlotRequestType Request { get; set; }

        public List<object> ArgList { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public int Maxevents { get; set; }

        public int Plotresolution { get; set; }
    }
}
