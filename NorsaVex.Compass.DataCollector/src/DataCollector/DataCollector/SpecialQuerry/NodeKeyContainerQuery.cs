/*
 * A server query whose only argument is one NodeKey, tagged with a query type and an action; the
 * two-argument constructor sets the action to ServerQueryAction.Get.
 */
using System.Collections.Generic;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.CompassCore.DataCollectorFacade.Commands;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

namespace NorsaVex.Compass.DataCollector.DataCollector.SpecialQuerry
{
    public class NodeKeyContainerQuery : ServerQuery
    {
        public NodeKeyContainerQuery(NodeKey nodeKey, ConnectionQueryType queryType, ServerQueryAction queryAction)
        {
            QueryAction = queryAction;
            QueryType = queryType;
            ArgList = new List<object>() { nodeKey };
        }

        public NodeKeyContainerQuery(NodeKey nodeKey, ConnectionQueryType queryType)
            : this(nodeKey, queryType, ServerQueryAction.Get)
        {
        }
    }
}
